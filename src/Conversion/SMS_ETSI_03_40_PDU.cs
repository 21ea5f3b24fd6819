/*
 * Decodes a raw SMS PDU, which is a service-centre address followed by a transfer-layer PDU, into
 * readable header fields and message text. A constructor takes the PDU as hex text or as bytes,
 * together with a storage label that fixes the transfer direction. An unrecognised label makes
 * GuessDirection decode the same bytes once per direction and score both results. Decode must then
 * be called. It reads the message type from the first TPDU octet, finds each field at an offset
 * derived from the address lengths, and fills the private fields that the read-only properties
 * return. MessageType and PDU are computed from the bytes on demand, so they also work before
 * Decode.
 */
using System;
using TULP2G.Toolkit;

namespace TULP2G.Conversion
{
    /// <summary>
    /// Every index into mTPDU counts from octet 0, which holds the service-centre address length L
    /// in octets. The first TPDU octet therefore sits at L + 1, and nearly every offset in Decode
    /// is built from that.
    /// </summary>
    public class SMS_ETSI_03_40_PDU
    {
        // Message
        byte[] mTPDU;
        // Decoded message
        Address mSCA = new Address();
        /// <summary>
        /// Set by SetDirection at construction. MTI uses it to read the two message-type bits,
        /// because the same bit values name different PDU types for the two directions.
        /// </summary>
        enumDirection mDirection;
        /// <summary>
        /// Decode assigns this once, but its own branches read the MTI property again rather than
        /// this field.
        /// </summary>
        enumTP_MTI mMTI;
        /// <summary>
        /// The flag fields from here on hold readable text rather than bits. Each stays empty when
        /// the current message type does not define that flag.
        /// </summary>
        string mMMS = "";
        string mRP = "";
        /// <summary>
        /// Holds "Present" or "Absent" only for SMS-DELIVER and SMS-SUBMIT, otherwise it stays
        /// empty. Decode compares these exact strings to decide whether to parse a user data
        /// header.
        /// </summary>
        string mUDHI = "";
        string mSR = "";
        /// <summary>
        /// Its text is compared literally later to work out the validity period length (7, 1 or 0
        /// octets), so those strings must stay identical to the ones written here.
        /// </summary>
        string mVPF = "";
        string mRD = "";
        string mMR = "";
        /// <summary>
        /// Originator address, decoded only for SMS-DELIVER. The address fields below likewise keep
        /// their initial empty Address for types that lack them.
        /// </summary>
        Address mOA = new Address();
        Address mDA = new Address();
        string mPID = "";
        string mPIDlong = "";
        string mDCSgroup = "";
        string mDCSmeaning = "";
        /// <summary>
        /// The raw data coding octet is kept so the user data step can pick an alphabet from its
        /// bits 0x0C.
        /// </summary>
        byte mDCS;
        string mSCTS = "";
        string mVP = "";
        string mDT = "";
        Address mRA = new Address();
        string mST = "";
        string mSTlong = "";
        string mCT = "";
        string mFCS = "";
        string mFCSlong = "";
        /// <summary>
        /// Raw user data length octet. For 7-bit text it is passed straight to the unpacker as the
        /// character count.
        /// </summary>
        int mUDL;
        /// <summary>
        /// Written with the status report qualifier text, but the user data header walk also writes
        /// concatenation or special-message text here. ReportQualifier returns whichever was
        /// written last.
        /// </summary>
        string mSRQ = "";
        int mConcatNumber;
        /// <summary>
        /// Defaults mean that a message without a concatenation element reports number 0, part 1 of
        /// 1.
        /// </summary>
        int mConcatPart = 1;
        int mConcatTotal = 1;
        /// <summary>
        /// Command data length, read only for SMS-COMMAND and used to size the copy of the command
        /// data.
        /// </summary>
        int mCDL;
        int mMN;
        /// <summary>
        /// Built as a list such as "TP-UDL; TP-PID; " and later searched with IndexOf for "PID",
        /// "DCS" and "UDL" to decide which optional report fields to read.
        /// </summary>
        string mPI = "";
        string mCD = "";
        string mUDH = "";
        string mUD = "";
        /// <summary>
        /// First user data octet when a header is present. It excludes itself, so the header
        /// occupies mUDHL + 1 octets together with this length octet.
        /// </summary>
        int mUDHL;

        /// <summary>
        /// mTPDU must be assigned before SetDirection runs, because guessing the direction decodes
        /// mTPDU.
        /// </summary>
        public SMS_ETSI_03_40_PDU(string tpdu, string external_type)
        {
            // An odd digit count is padded with a trailing F so that the hex converts to whole
            // octets; for example, "07911" becomes "07911F".
            if (tpdu.Length % 2 == 1)
            {
                tpdu = tpdu + "F";
            }
            // Read in as hex
            mTPDU = ConvertBits.HexString2HexBytes(tpdu);

            // set the direction. In ETSI PDUs no from to designator is
            // present so hence this hack
            SetDirection(external_type);
        }

        /// <summary>
        /// Stores the caller's array reference as is. GuessDirection builds helper instances
        /// through this constructor with fixed labels, so they read the same bytes and never guess
        /// again themselves.
        /// </summary>
        public SMS_ETSI_03_40_PDU(byte[] tpdu, string external_type)
        {
            mTPDU = tpdu;

            // set the direction. In ETSI PDUs no from to designator is
            // present so hence this hack
            SetDirection(external_type);
        }

        /// <summary>
        /// Renders the whole array as hex, including the service-centre part and any F pad added by
        /// the string constructor.
        /// </summary>
        public string PDU
        {
            get
            {
                return ConvertBits.HexBytes2HexString(mTPDU);
            }
        }

        /// <summary>
        /// Recomputed from the bytes and mDirection on every read, so it is valid before Decode
        /// runs.
        /// </summary>
        public enumTP_MTI MessageType
        {
            get
            {
                return MTI;
            }
        }

        /// <summary>
        /// Filled only when Decode sees SMS-DELIVER.
        /// </summary>
        public string SenderAddress
        {
            get { return mOA.Value; }
        }

        /// <summary>
        /// Filled for SMS-SUBMIT and SMS-COMMAND.
        /// </summary>
        public string DestinationAddress
        {
            get { return mDA.Value; }
        }
        /// <summary>
        /// Filled for SMS-STATUS-REPORT.
        /// </summary>
        public string RecipientAddress
        {
            get { return mRA.Value; }
        }
        /// <summary>
        /// Status report discharge time in the "DD-MM-YY HH:MM:SS GMT±hh" form produced by
        /// DecodeTimeStamp.
        /// </summary>
        public string DischargeTimestamp
        {
            get { return mDT; }
        }
        /// <summary>
        /// Returns the readable status text; the raw octet as hex is kept separately in mST.
        /// </summary>
        public string ReportStatus
        {
            get { return mSTlong; }
        }
        public string ReportQualifier
        {
            get { return mSRQ; }
        }

        /// <summary>
        /// Decoded for every message type, since the service-centre address precedes the TPDU in
        /// all of them.
        /// </summary>
        public string ServiceCentreAddress
        {
            get { return mSCA.Value; }
        }
        /// <summary>
        /// Filled for SMS-DELIVER, SMS-SUBMIT-REPORT and SMS-STATUS-REPORT.
        /// </summary>
        public string ServiceCentreTimeStamp
        {
            get { return mSCTS; }
        }
        /// <summary>
        /// Filled for SMS-SUBMIT only when the validity period format is relative or absolute.
        /// </summary>
        public string ValidityPeriod
        {
            get { return mVP; }
        }
        /// <summary>
        /// The three concatenation values come from a user data header concatenation element, if
        /// Decode found one.
        /// </summary>
        public int ConcatNumber
        {
            get { return mConcatNumber; }
        }
        public int ConcatPart
        {
            get { return mConcatPart; }
        }
        public int ConcatTotal
        {
            get { return mConcatTotal; }
        }

        /// <summary>
        /// Direction chosen at construction, either from the label or by GuessDirection.
        /// </summary>
        public enumDirection Source
        {
            get
            {
                return mDirection;
            }
        }

        /** @brief reconstructs decoded message */
        public string MessageText
        {
            // Decoded user data: text when the bytes unpack to printable 7-bit characters,
            // otherwise a hex rendering. It stays empty until Decode runs for a type that carries
            // user data.
            get { return mUD; }
        }

        /** @brief Set up correct direction */
        private void SetDirection(string external_type)
        {
            // Matching is exact and case-sensitive. A null label, like any unlisted one, reaches
            // the default branch.
            switch (external_type)
            {
                case "read":
                case "to be read":
                case "incoming":
                    // Stored as read or to be read means the message travelled from the service
                    // centre to the mobile.
                    mDirection = enumDirection.SC2MS;
                    break;
                case "sent":
                case "to be sent":
                case "outgoing":
                    mDirection = enumDirection.MS2SC;
                    break;
                default:
                    // Runs inside the constructor. It relies only on mTPDU, which both
                    // constructors assign first.
                    mDirection = GuessDirection();
                    break;
            }
        }

        /** @brief Read the PDU and determine the message type for the current direction
         */
        public enumTP_MTI MTI
        {
            get
            {
                // The two low bits of the first TPDU octet are the type indicator. Example: with L
                // = 7 the octet is mTPDU[8]; a value of 0x04 gives 0, read as SMS-DELIVER for
                // SC2MS but SMS-DELIVER-REPORT for MS2SC.
                int LTN = mTPDU[mTPDU[0] + 1] & 3;
                // Only MS2SC is tested, so any other direction value uses the
                // service-centre-to-mobile table.
                if (mDirection == enumDirection.MS2SC)
                {
                    switch (LTN)
                    {
                        case 0:
                            return enumTP_MTI.SMS_DELIVER_REPORT;
                        case 1:
                            return enumTP_MTI.SMS_SUBMIT;
                        case 2:
                            return enumTP_MTI.SMS_COMMAND;
                        case 3:
                            return enumTP_MTI.RESERVED;
                        default:
                            return enumTP_MTI.UNKNOWN;
                    }
                }
                else // direction == enumDirection.SC2MS
                {
                    switch (LTN)
                    {
                        case 0:
                            return enumTP_MTI.SMS_DELIVER;
                        case 1:
                            return enumTP_MTI.SMS_SUBMIT_REPORT;
                        case 2:
                            return enumTP_MTI.SMS_STATUS_REPORT;
                        case 3:
                            return enumTP_MTI.RESERVED;
                        default:
                            return enumTP_MTI.UNKNOWN;
                    }
                }
            }
        }

        /// <summary>
        /// input[0] is a length, input[1] the type-of-address octet, and digits start at input[2].
        /// If Lnible is false the length counts octets including the type octet (service-centre
        /// form); if true it counts digits (TPDU address form). Callers pass a buffer at least as
        /// long as the address needs.
        /// </summary>
        private Address DecodePhoneNumberLTV(byte[] input, bool Lnible)
        {
            Address addr = new Address();
            int length;
            // A length of 0 returns a fresh Address without reading further, so an absent
            // service-centre address encoded as 00 decodes without error.
            if (input[0] == 0) return addr; // an address of length 0 is empty

            //input[1] significs the Type of Number and Numbering Plan Identification

            switch (input[1] & 0x70)
            {
                // Bits 6-4 of the type-of-address octet select the number type. Bit 7 is masked
                // off and ignored.
                case 0x00:
                    addr.Type = "Unknown";
                    break;
                case 0x10:
                    addr.Type = "International number";
                    break;
                case 0x20:
                    addr.Type = "National number";
                    break;
                case 0x30:
                    addr.Type = "Network specific number";
                    break;
                case 0x40:
                    addr.Type = "Subscriber number";
                    break;
                case 0x50:
                    addr.Type = "Alphanumeric";
                    break;
                case 0x60:
                    addr.Type = "Abbreviated number";
                    break;
                case 0x70:
                    addr.Type = "Reserved for extension";
                    break;
            }
            // The low nibble selects the numbering plan, and any value not listed is reported as
            // reserved.
            switch (input[1] & 0x0F)
            {
                case 0x00:
                    addr.NPI = "Unknown";
                    break;
                case 0x01:
                    addr.NPI = "ISDN/telephone numbering plan";
                    break;
                case 0x03:
                    addr.NPI = "Data numbering plan";
                    break;
                case 0x04:
                    addr.NPI = "Telex numbering plan";
                    break;
                case 0x08:
                    addr.NPI = "National numbering plan";
                    break;
                case 0x09:
                    addr.NPI = "Private numbering plan";
                    break;
                case 0x0A:
                    addr.NPI = "ERMES numbering plan";
                    break;
                default:
                    addr.NPI = "Reserved for extension";
                    break;
            }

            // Reset here because the digits below are appended with +=.
            addr.Value = "";
            if (!Lnible)
            {
                // Example: a service-centre length of 07 means one type octet plus 6 digit octets.
                length = input[0] - 1; // Include TOA, exclude length
            }
            else
            {
                // Example: 11 digits need (11 + 1) / 2 = 6 octets, and the last octet carries a
                // 0xF filler nibble that the loop skips.
                length = (input[0] + 1) / 2;  // Do not include TOA, include length. Number of octets
            }

            // Alphanumeric addresses are 7-bit packed. length * 8 / 7 characters are unpacked, so
            // 7 octets (56 bits) give 8 characters, and the method returns before any "+" prefix
            // or digit loop.
            if ((input[1] & 0x70) == 0x50)
            {
                // Alphanummeric!!
                byte[] unpack;
                unpack = new byte[length];
                Array.Copy(input, 2, unpack, 0, length);

                addr.Value = ConvertBits.UnCompresAscii7(unpack, length * 8 / 7);
                return addr;
            }

            // International numbers get a leading "+" before the digits.
            if ((input[1] & 0x70) == 0x10)
            {
                addr.Value += "+";
            }

            // Each octet carries two digits with the low nibble first, both looked up in
            // ConvertBits.ExtBCDDec. A nibble of 0xF is filler and adds nothing, so a digit string
            // ends cleanly on an odd count.
            for (int i = 0; i < length; i++)
            {
                if (ConvertBits.LSNibble(input[i + 2]) != 0x0F)
                {
                    addr.Value += ConvertBits.ExtBCDDec[ConvertBits.LSNibble(input[i + 2])];
                }

                if (ConvertBits.MSNibble(input[i + 2]) != 0x0F)
                {
                    addr.Value += ConvertBits.ExtBCDDec[ConvertBits.MSNibble(input[i + 2])];
                }
            }
            return addr;
        }

        /** @brief Decode TimeStamp 
        * 
        * @param input timestamp to decode
        */
        private string DecodeTimeStamp(byte[] input)
        {
            // The string is built in octet order as "YY-MM-DD HH:MM:SS GMT±hh" and reordered at
            // the end. The caller must supply at least seven octets.
            string result = "";

            for (int i = 0; i < 7; i++)
            {
                // Separators are placed before octets 1 to 5 so that the fixed positions used by
                // the final reordering line up.
                if ((i == 1) || (i == 2))
                {
                    result += "-";
                }
                if (i == 3)
                {
                    result += " ";
                }
                if ((i == 4) || (i == 5))
                {
                    result += ":";
                }

                if (i == 6)
                {
                    result += " GMT";
                    // The zone is appended only if some bit other than 0x08 is set. A zero offset,
                    // or a sign bit alone, leaves a bare " GMT".
                    if ((input[6] & 0xF7) != 0)
                    {
                        // Bit 0x08 of the zone octet is the sign.
                        result += (input[6] & 0x08) == 0x08 ? "-" : "+"; // 0000 1000
                        // The zone counts quarter hours: the low nibble without the sign bit gives
                        // the tens, the high nibble the units, and integer division by 4 gives
                        // whole hours. Example: 0x80 gives 8 / 4, so "+02"; 0x2A gives tens 2 and
                        // units 2, so 22 / 4 = "-05".
                        result += String.Format("{0,2:d2}", ((ConvertBits.LSNibble((byte)(input[i] & 0xF7)) * 10 + ConvertBits.MSNibble(input[i])) / 4));
                    }
                }
                else
                {
                    // input[i] directly
                    result += ConvertBits.ExtBCDDec[ConvertBits.LSNibble(input[i])];
                    // Each octet is written as two digits with the low nibble first, so 0x21
                    // becomes "12".
                    result += ConvertBits.ExtBCDDec[ConvertBits.MSNibble(input[i])];
                }
            }

            // Positions 0-1 hold the year, 3-4 the month and 6-7 the day. They are swapped into
            // day-month-year, and Substring(8) keeps the text from the space before the hour
            // onward.
            result = result.Substring(6, 2) + "-" + result.Substring(3, 2) + "-" + result.Substring(0, 2) + result.Substring(8);
            return result;
        }

        /** @brief Decode Validity Period
        * 
        * @param input TimeStamp to decode
        */
        private string DecodeValidityPeriod(byte[] input, bool absolute)
        {
            string result = "";

            // An absolute period uses the same seven-octet layout as a timestamp.
            if (absolute)
            {
                result = DecodeTimeStamp(input);
            }
            else
            {
                // A relative period is one octet split into four disjoint ranges, so exactly one
                // branch appends text. No space is put between "h" and the minutes: 11 gives (11 +
                // 1) * 5 = 60 minutes, so "1 h0 m", and 143 gives "12 h0 m".
                if ((input[0] >= 0) && (input[0] <= 143))
                {
                    int timebyte = (input[0] + 1) * 5;
                    int hours = timebyte / 60;
                    result = result + Convert.ToString(hours, 10) + " h";
                    timebyte = timebyte % 60;
                    result = result + Convert.ToString(timebyte, 10) + " m";
                }
                if ((input[0] >= 144) && (input[0] <= 167))
                {
                    // Past 12 hours the steps are 30 minutes: 144 gives 750 minutes, "12 h30 m",
                    // and 167 gives 1440 minutes, "24 h0 m".
                    int timebyte = 720 + (input[0] - 143) * 30;
                    int hours = timebyte / 60;
                    result = result + Convert.ToString(hours, 10) + " h";
                    timebyte = timebyte % 60;
                    result = result + Convert.ToString(timebyte, 10) + " m";

                }
                if ((input[0] >= 168) && (input[0] <= 196))
                {
                    // Whole days: 168 gives "2 days" and 196 gives "30 days".
                    result = result + Convert.ToString(input[0] - 166, 10) + " days";
                }
                if ((input[0] >= 197) && (input[0] <= 255))
                {
                    // Whole weeks: 197 gives "5 wks" and 255 gives "63 wks".
                    result = result + Convert.ToString(input[0] - 192, 10) + " wks";
                }
            }

            return result;
        }

        /** @brief Check if input is a phone number
         * 
         * @param An SMS header entry
         * 
         * @return true if input is a phone number, false otherwise */
        private bool IsPhoneNumber(string input)
        {
            // GuessDirection uses this test to score decoded addresses. A null input throws when
            // its Length is read.
            bool result = true;

            int i = 0;
            while (i < input.Length)
            {
                if (!char.IsDigit(input[i]))
                {
                    // A non-digit is accepted only when it is a '+' at index 0, so "+31" passes,
                    // "3+1" fails, and "+" on its own passes.
                    if ((i != 0) || (input[0] != '+')) // + at start allowed
                    {
                        result = false;
                        break;
                    }
                }
                i++;
            }
            // An empty string counts as not a phone number.
            if (i == 0) result = false; // allow for silly @SMS filter errors
            return result;
        }

        /** @brief general decoding function of SMS header
         */
        public void Decode()
        {
            // Ends up as the index of the first user data octet, which is the header length octet
            // when a header is present.
            int PDUType3Addition = 0;     // Diversion beyond index 11 from the expected
            // For the types that carry TP-PID this becomes its index. SMS-STATUS-REPORT leaves it
            // at 0 and computes its own positions instead.
            int pointer = 0;

            // ----- Service Centre Address -----
            // Service Centre Address LTV. ETSI Format
            mSCA = DecodePhoneNumberLTV(mTPDU, false);


            // ----- First octet -----
            // Message type identifier
            mMTI = MTI;

            // Every flag test below reads the first TPDU octet at mTPDU[0] + 1 and is done only
            // for types whose first octet defines that bit. Here bit 0x04 set means no more
            // messages are waiting.
            if (MTI == enumTP_MTI.SMS_DELIVER || MTI == enumTP_MTI.SMS_STATUS_REPORT)
            {
                if ((mTPDU[mTPDU[0] + 1] & 0x04) == 0x04)
                {
                    mMMS = "No more messages are waiting for the MS in this SC";
                }
                else
                {
                    mMMS = "More messages are waiting for the MS in this SC";
                }
            }
            // Bit 0x80 is the reply path flag.
            if (MTI == enumTP_MTI.SMS_DELIVER || MTI == enumTP_MTI.SMS_SUBMIT)
            {
                if ((mTPDU[mTPDU[0] + 1] & 0x80) == 0x80)
                {
                    mRP = "Set";
                }
                else
                {
                    mRP = "Not Set";
                }
            }
            // In SMS-DELIVER, bit 0x20 says whether a status report will be returned.
            if (MTI == enumTP_MTI.SMS_DELIVER)
            {
                if ((mTPDU[mTPDU[0] + 1] & 0x20) == 0x20)
                {
                    mSR = "Will be returned to the SME";
                }
                else
                {
                    mSR = "Will not be returned to the SME";
                }
            }
            // In SMS-SUBMIT, the same bit 0x20 requests a status report.
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                if ((mTPDU[mTPDU[0] + 1] & 0x20) == 0x20)
                {
                    mSR = "Is requested";
                }
                else
                {
                    mSR = "Is not requested";
                }
            }
            // Bits 4-3 give the validity period format: 0x10 relative (one octet), 0x08 absolute
            // (seven octets).
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {

                switch (mTPDU[mTPDU[0] + 1] & 0x18)
                {
                    case 0x00: mVPF = "Not present"; break;
                    case 0x10: mVPF = "Integer represented (relative)"; break;
                    case 0x08: mVPF = "Semi-octet represented (absolute)"; break;
                    case 0x18: mVPF = "Reserved"; break;
                }
            }
            // Bit 0x40 says a user data header precedes the text.
            if (MTI == enumTP_MTI.SMS_DELIVER || MTI == enumTP_MTI.SMS_SUBMIT)
            {
                if ((mTPDU[mTPDU[0] + 1] & 0x40) == 0x40)
                {
                    mUDHI = "Present";
                }
                else
                {
                    mUDHI = "Absent";
                }
            }

            // For SMS-SUBMIT, bit 0x04 is reject duplicates, the same position that means more
            // messages for SMS-DELIVER.
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                if ((mTPDU[mTPDU[0] + 1] & 0x04) == 0x04)
                {
                    mRD = "Yes";
                }
                else
                {
                    mRD = "No";
                }

            }

            // Message Reference
            if ((MTI == enumTP_MTI.SMS_SUBMIT) || (MTI == enumTP_MTI.SMS_COMMAND))
            {
                // The message reference is the octet directly after the first octet.
                mMR = String.Format("{0}", (mTPDU[mTPDU[0] + 1 + 1])); // Octet 1 + 1, the index starts at zero of mTPUD[0]
            }

            // Session: ETSI originating / destination address
            // --- originator / destination 
            if (MTI == enumTP_MTI.SMS_DELIVER)
            {
                // The tail starting at the originator length octet is copied into a zero-filled
                // buffer the size of the whole PDU, so the address decoder can index from 0
                // without running off the end. With L = 7 the copy starts at index 9.
                byte[] input;   // Octet 1+ and further.
                input = new byte[mTPDU.Length];
                Array.Copy(mTPDU, mTPDU[0] + 2, input, 0, mTPDU.Length - (mTPDU[0] + 2));

                mOA = DecodePhoneNumberLTV(input, true);
            }
            // ----- TP-PI: parameter indicator -----
            if (MTI == enumTP_MTI.SMS_DELIVER_REPORT || MTI == enumTP_MTI.SMS_SUBMIT_REPORT)
            {
                // The parameter indicator is tested at fixed indexes 1 and 2 rather than from L,
                // with 0xFF at index 2 meaning no indicator. Each test needs bit 0x80 as well as
                // the field bit, so 0x85 yields "TP-UDL; TP-PID; ".
                if (mTPDU[2] != 0xFF)
                {
                    mPI = "";
                    if ((mTPDU[1] & 0x84) == 0x84)
                    {
                        mPI += "TP-UDL; ";
                    }
                    if ((mTPDU[1] & 0x82) == 0x82)
                    {
                        mPI += "TP-DCS; ";
                    }
                    if ((mTPDU[1] & 0x81) == 0x81)
                    {
                        mPI += "TP-PID; ";
                    }
                }
            }

            // Reset so that types without a PID field leave it at 0.
            pointer = 0;
            if (MTI == enumTP_MTI.SMS_DELIVER)
            {
                // SMS-DELIVER layout is first octet, originator length, type octet, digits, then
                // TP-PID. Example: L = 7 and an 11-digit originator give 7 + 1 + 1 + 6 + 1 + 1 =
                // 17.
                pointer = mTPDU[0] + 1 + 1 + (mTPDU[mTPDU[0] + 2] + 1) / 2 + 1 + 1;
            }
            if ((MTI == enumTP_MTI.SMS_DELIVER_REPORT) && (mTPDU[2] != 0xFF))
            {
                // Reports carrying a parameter indicator put the pointer at the fixed offset L +
                // 9, whatever the indicator says.
                pointer = mTPDU[0] + 1 + 1 + 7;
            }
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                // SMS-SUBMIT has an extra message reference octet before the destination, whose
                // digit count is read at L + 3. Example: L = 7 and 10 digits give 7 + 3 + 5 + 2 =
                // 17.
                pointer = mTPDU[0] + 1 + 1 + 1 + (mTPDU[mTPDU[0] + 3] + 1) / 2 + 1 + 1;
            }

            if ((MTI == enumTP_MTI.SMS_SUBMIT_REPORT) && (mTPDU[2] != 0xFF))
            {
                // submit report with cause
                pointer = mTPDU[0] + 1 + 1 + 7;
            }
            if (MTI == enumTP_MTI.SMS_COMMAND)
            {
                // SMS-COMMAND has only the first octet and message reference before TP-PID.
                pointer = mTPDU[0] + 1 + 1 + 1;
            }

            // ----- Nr. 12/13: TP-PID ----- case-by-case
            if ((MTI == enumTP_MTI.SMS_DELIVER) || ((MTI == enumTP_MTI.SMS_DELIVER_REPORT)
                && ((mTPDU[2] != 0xFF) && (mPI.IndexOf("PID") != -1))) || (MTI == enumTP_MTI.SMS_SUBMIT)
                || ((MTI == enumTP_MTI.SMS_SUBMIT_REPORT)
                    && ((mTPDU[2] != 0xFF) && (mPI.IndexOf("PID") != -1))) || (MTI == enumTP_MTI.SMS_COMMAND))
            {
                // Reached for SMS-DELIVER, SMS-SUBMIT, SMS-COMMAND and reports whose indicator
                // lists PID. mPID keeps the raw octet as two hex digits.
                mPID = String.Format("{0:X2}", (mTPDU[pointer]));
                // Bits 7-6 of 00 with bit 5 set select the telematic interworking table indexed by
                // the low five bits. Bits 7-6 of 00 with bit 5 clear leave mPIDlong unchanged.
                if ((mTPDU[pointer] & 0xC0) == 0x00 && ((mTPDU[pointer] & 0x20) == 0x20))
                {
                    switch (mTPDU[pointer] & 0x1F)
                    {
                        case 0x00: mPIDlong = "Implicit"; break;
                        case 0x01: mPIDlong = "Telex"; break;
                        case 0x02: mPIDlong = "Group 3 telefax"; break;
                        case 0x03: mPIDlong = "Group 4 telefax"; break;
                        case 0x04: mPIDlong = "Voice telephone"; break;
                        case 0x05: mPIDlong = "ERMES"; break;
                        case 0x06: mPIDlong = "National paging system"; break;
                        case 0x07: mPIDlong = "Videotex (T.100/T.101)"; break;
                        case 0x08: mPIDlong = "Teletex, carrier unspecified"; break;
                        case 0x09: mPIDlong = "Teletex, in PSPDN"; break;
                        case 0x0A: mPIDlong = "Teletex, in CSPDN"; break;
                        case 0x0B: mPIDlong = "Teletex, in analogue PSTN"; break;
                        case 0x0C: mPIDlong = "Teletex, in digital ISDN"; break;
                        case 0x0D: mPIDlong = "UCI"; break;
                        case 0x0E: mPIDlong = "Reserved"; break;
                        case 0x0F: mPIDlong = "Reserved"; break;
                        case 0x10: mPIDlong = "A message handling facility"; break;
                        case 0x11: mPIDlong = "Any public X.400 based message handling facility"; break;
                        case 0x12: mPIDlong = "Internet electronic mail"; break;
                        case 0x13: mPIDlong = "Reserved"; break;
                        case 0x14: mPIDlong = "Reserved"; break;
                        case 0x15: mPIDlong = "Reserved"; break;
                        case 0x16: mPIDlong = "Reserved"; break;
                        case 0x17: mPIDlong = "Reserved"; break;
                        case 0x18: mPIDlong = "SC specific"; break;
                        case 0x19: mPIDlong = "SC specific"; break;
                        case 0x1A: mPIDlong = "SC specific"; break;
                        case 0x1B: mPIDlong = "SC specific"; break;
                        case 0x1C: mPIDlong = "SC specific"; break;
                        case 0x1D: mPIDlong = "SC specific"; break;
                        case 0x1E: mPIDlong = "SC specific"; break;
                        case 0x1F: mPIDlong = "A GSM mobile station"; break;
                    }
                }

                // GSM specific protocols
                if ((mTPDU[pointer] & 0xC0) == 0x40)
                {
                    // With bits 7-6 of 01, the low six bits fall into disjoint ranges, so one text
                    // is chosen. Example: 0x41 gives "Replace short message type  1" and 0x7F
                    // gives "SIM data download". Values with bit 7 set leave mPIDlong unchanged.
                    if ((mTPDU[pointer] & 0x3F) == 0x00) mPIDlong = "Short message type 0";
                    if (((mTPDU[pointer] & 0x3F) > 0x00) && ((mTPDU[pointer] & 0x3F) < 0x08)) mPIDlong = "Replace short message type  " + (mTPDU[pointer] & 0x1F).ToString();
                    if (((mTPDU[pointer] & 0x3F) > 0x07) && ((mTPDU[pointer] & 0x3F) < 0x1F)) mPIDlong = "Reserved";
                    if ((mTPDU[pointer] & 0x3F) == 0x1F) mPIDlong = "Return call message";
                    if (((mTPDU[pointer] & 0x3F) > 0x1F) && ((mTPDU[pointer] & 0x3F) < 0x3F)) mPIDlong = "Reserved";
                    if ((mTPDU[pointer] & 0x3F) == 0x3F) mPIDlong = "SIM data download";
                }
            }

            // ----- Nr. 14/15: TP-DA ETSI 8 octets -----
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                // The destination length octet follows the first octet and message reference at L
                // + 3.
                byte[] input;   // Octet 1+ and further.
                input = new byte[mTPDU.Length];
                Array.Copy(mTPDU, mTPDU[0] + 3, input, 0, mTPDU.Length - (mTPDU[0] + 3));

                mDA = DecodePhoneNumberLTV(input, true);
            }

            if (MTI == enumTP_MTI.SMS_COMMAND)
            {
                // In a command, the destination address follows TP-PID, command type and message
                // number at pointer + 3.
                byte[] input;   // Octet 1+ and further.
                input = new byte[mTPDU.Length];
                Array.Copy(mTPDU, (pointer + 1 + 1 + 1), input, 0,
                    mTPDU.Length - (pointer + 1 + 1 + 1));

                mDA = DecodePhoneNumberLTV(input, true);
            }

            // ----- Nr. 16: TP-DCS -----
            if ((MTI == enumTP_MTI.SMS_DELIVER) || ((MTI == enumTP_MTI.SMS_DELIVER_REPORT)
                && ((mTPDU[2] != 0xFF) && (mPI.IndexOf("DCS") != -1))) || (MTI == enumTP_MTI.SMS_SUBMIT)
                || ((MTI == enumTP_MTI.SMS_SUBMIT_REPORT)
                    && ((mTPDU[2] != 0xFF) && (mPI.IndexOf("DCS") != -1))) || (MTI == enumTP_MTI.SMS_COMMAND))
            {
                // The coding octet follows TP-PID at pointer + 1, and its high nibble picks the
                // group. Example: 0x08 gives "General data coding" with "Class 0, UCS2 alphabet".
                // In this group the class text is added from bits 1-0 whatever bit 4 holds.
                mDCS = mTPDU[pointer + 1];
                if (((mTPDU[pointer + 1] & 0xF0) >= 0x00) && ((mTPDU[pointer + 1] & 0xF0) < 0x40))
                {
                    mDCSgroup = "General data coding";
                    mDCSmeaning = "Class ";
                    switch (mTPDU[pointer + 1] & 0x03)
                    {
                        case 0x00: mDCSmeaning = mDCSmeaning + "0"; break;
                        case 0x01: mDCSmeaning = mDCSmeaning + "1, ME-specific"; break;
                        case 0x02: mDCSmeaning = mDCSmeaning + "2, SIM-specific"; break;
                        case 0x03: mDCSmeaning = mDCSmeaning + "3, TE-specific"; break;
                    }
                    switch (mTPDU[pointer + 1] & 0x0C)
                    {
                        case 0x00: mDCSmeaning = mDCSmeaning + ", default alphabet"; break;
                        case 0x04: mDCSmeaning = mDCSmeaning + ", 8 bit alphabet"; break;
                        case 0x08: mDCSmeaning = mDCSmeaning + ", UCS2 alphabet"; break;
                        case 0x0C: mDCSmeaning = mDCSmeaning + ", reserved alphabet"; break;
                    }
                }
                // High nibbles 4 to B are reported as reserved, and mDCSmeaning is left as it was.
                if (((mTPDU[pointer + 1] & 0xF0) >= 0x40) && ((mTPDU[pointer + 1] & 0xF0) < 0xC0))
                {
                    mDCSgroup = "Reserved";
                }
                if ((mTPDU[pointer + 1] & 0xF0) == 0xC0)
                {
                    mDCSgroup = "Message waiting indication: discard message";
                }
                if ((mTPDU[pointer + 1] & 0xF0) == 0xD0)
                {
                    mDCSgroup = "Message waiting indication: store message";
                }
                if ((mTPDU[pointer + 1] & 0xF0) == 0xE0)
                {
                    mDCSgroup = "Message waiting indication: store message, UCS2";
                }
                // In the three message-waiting groups, bit 3 is the indication flag and bits 1-0
                // give the kind. Example: 0xD8 gives "Indication active, voicemail message
                // waiting".
                if ((mTPDU[pointer + 1] & 0xF0) == 0xC0 || (mTPDU[pointer + 1] & 0xF0) == 0xD0 || (mTPDU[pointer + 1] & 0xF0) == 0xE0)
                {
                    if ((mTPDU[pointer + 1] & 0x08) == 0x08)
                    {
                        mDCSmeaning = "Indication active";
                    }
                    else
                    {
                        mDCSmeaning = "Indication inactive";
                    }
                    switch (mTPDU[pointer + 1] & 0x03)
                    {
                        case 0x00: mDCSmeaning = mDCSmeaning + ", voicemail message waiting"; break;
                        case 0x01: mDCSmeaning = mDCSmeaning + ", fax message waiting"; break;
                        case 0x02: mDCSmeaning = mDCSmeaning + ", electronic mail waiting"; break;
                        case 0x03: mDCSmeaning = mDCSmeaning + ", other message waiting"; break;
                    }
                }
                // Group F text is compared literally in the user data step to choose a separate
                // decoding path. Example: 0xF1 gives "Default alphabet, class 1, ME-specific".
                if ((mTPDU[pointer + 1] & 0xF0) == 0xF0)
                {
                    mDCSgroup = "Data coding/message class";
                    if ((mTPDU[pointer + 1] & 0x04) == 0x04)
                    {
                        mDCSmeaning = "8 bit data";
                    }
                    else
                    {
                        mDCSmeaning = "Default alphabet";
                    }
                    switch (mTPDU[pointer + 1] & 0x03)
                    {
                        case 0x00: mDCSmeaning = mDCSmeaning + ", class 0"; break;
                        case 0x01: mDCSmeaning = mDCSmeaning + ", class 1, ME-specific"; break;
                        case 0x02: mDCSmeaning = mDCSmeaning + ", class 2, SIM-specific"; break;
                        case 0x03: mDCSmeaning = mDCSmeaning + ", class 3, TE-specific"; break;
                    }
                }

            }


            // ----- Nr. 17: TP-SCTS = timestamp -----
            if (MTI == enumTP_MTI.SMS_DELIVER)
            {
                // The timestamp follows TP-PID and the coding octet. The whole tail is passed, and
                // DecodeTimeStamp reads only its first seven octets.
                byte[] input;
                input = new byte[mTPDU.Length - (pointer + 2)];
                Array.Copy(mTPDU, (pointer + 2), input, 0, mTPDU.Length - (pointer + 2));

                mSCTS = DecodeTimeStamp(input);
            }


            // ----- Nr. 17: TP-SCTS = timestamp -----
            if (MTI == enumTP_MTI.SMS_SUBMIT_REPORT)
            {
                // Here the start index is the value stored in octet 2, not a fixed offset.
                byte[] input;
                input = new byte[mTPDU.Length - mTPDU[2]];
                Array.Copy(mTPDU, mTPDU[2], input, 0, mTPDU.Length - mTPDU[2]);

                mSCTS = DecodeTimeStamp(input);

            }

            // ----- Nr. 17: TP-SCTS = timestamp -----
            if (MTI == enumTP_MTI.SMS_STATUS_REPORT)
            {
                // The status report timestamp follows the first octet, message reference,
                // recipient length, type octet and recipient digits. Example: L = 7 and 11 digits
                // give 7 + 3 + 6 + 2 = 18.
                int position = mTPDU[0] + 1 + 1 + 1 + (mTPDU[mTPDU[0] + 1 + 1 + 1] + 1) / 2 + 1 + 1;
                byte[] input;
                input = new byte[mTPDU.Length - position];
                Array.Copy(mTPDU, position, input, 0, mTPDU.Length - position);

                mSCTS = DecodeTimeStamp(input);

            }

            // ----- Nr. 18 : TP-VP = only when VPF is present -----
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                // A validity period is read only for format 0x08 (absolute, seven octets) or 0x10
                // (relative, one octet), starting after TP-PID and the coding octet.
                if ((mTPDU[mTPDU[0] + 1] & 0x18) == 0x08 || (mTPDU[mTPDU[0] + 1] & 0x18) == 0x10)
                {
                    byte[] input;
                    input = new byte[mTPDU.Length - (pointer + 2)];
                    Array.Copy(mTPDU, (pointer + 2), input, 0, mTPDU.Length - (pointer + 2));

                    mVP = DecodeValidityPeriod(input, ((mTPDU[mTPDU[0] + 1] & 0x18) == 0x08));
                }
            }
            // ----- Nr. 18 : TP-DT = TimeStamp -----
            if (MTI == enumTP_MTI.SMS_STATUS_REPORT)
            {
                // The discharge time is the seven octets right after the service-centre timestamp.
                int position = mTPDU[0] + 1 + 1 + 1 + (mTPDU[mTPDU[0] + 1 + 1 + 1] + 1) / 2 + 1 + 1 + 7;

                byte[] input;
                input = new byte[mTPDU.Length - position];
                Array.Copy(mTPDU, position, input, 0, mTPDU.Length - position);

                mDT = DecodeTimeStamp(input);
            }
            // ----- Nr. 19 : TP-RA -----
            if (MTI == enumTP_MTI.SMS_STATUS_REPORT)
            {
                // The recipient address length octet follows the first octet and message reference
                // at L + 3.
                int position = mTPDU[0] + 1 + 1 + 1;

                byte[] input;   // Octet 1+ and further.
                input = new byte[mTPDU.Length - position];
                Array.Copy(mTPDU, position, input, 0, mTPDU.Length - position);

                mRA = DecodePhoneNumberLTV(input, true);
            }

            // ----- Nr. 20: TP-ST -----
            if (MTI == enumTP_MTI.SMS_STATUS_REPORT)
            {
                // The status octet follows both seven-octet timestamps, 14 octets past the
                // timestamp position computed above.
                int position = mTPDU[0] + 1 + 1 + 1 + (mTPDU[mTPDU[0] + 1 + 1 + 1] + 1) / 2 + 1 + 1 + 7 + 7;

                byte ST = mTPDU[position];
                // Bit 7 set is reported as reserved. Otherwise the value falls into one of four
                // bands of 0x20, and each band writes a prefix and then appends a detail.
                if (((ST & 0x80) == 0x80))
                {
                    mSTlong = "Reserved";
                }
                else
                {
                    // Prefix and detail are joined without a space, so 0x00 gives "Short message
                    // transaction completed.Short message received by the SME".
                    if ((ST >= 0x00) && (ST < 0x03))
                    {
                        mSTlong = "Short message transaction completed.";
                        switch (ST)
                        {
                            case 0x00: mSTlong = mSTlong + "Short message received by the SME"; break;
                            case 0x01: mSTlong = mSTlong + "Short message forwarded by the SC to the SME but the SC is unable to confirm delivery"; break;
                            case 0x02: mSTlong = mSTlong + "Short message replaced by the SME"; break;
                        }
                    }
                    // 0x03-0x0F append "Reserved" and 0x10-0x1F append "Values specific to each
                    // SC".
                    if ((ST >= 0x03) && (ST < 0x20))
                    {
                        mSTlong = "Reserved values. ";
                        if ((ST >= 0x03) && (ST < 0x10)) mSTlong = mSTlong + "Reserved";
                        if ((ST >= 0x10) && (ST <= 0x20)) mSTlong = mSTlong + "Values specific to each SC";
                    }
                    // Example: 0x22 gives "Temporary error, SC still trying to transfer SM. No
                    // response from SME".
                    if ((ST >= 0x20) && (ST < 0x40))
                    {
                        mSTlong = "Temporary error, SC still trying to transfer SM. ";
                        switch (ST)
                        {
                            case 0x20: mSTlong = mSTlong + "Congestion"; break;
                            case 0x21: mSTlong = mSTlong + "SME busy"; break;
                            case 0x22: mSTlong = mSTlong + "No response from SME"; break;
                            case 0x23: mSTlong = mSTlong + "Service rejected"; break;
                            case 0x24: mSTlong = mSTlong + "Quality of service not available"; break;
                            case 0x25: mSTlong = mSTlong + "Error in SME"; break;
                        }
                        if ((ST >= 0x26) && (ST < 0x30)) mSTlong = mSTlong + "Reserved";
                        if ((ST >= 0x30) && (ST <= 0x40)) mSTlong = mSTlong + "Values specific to each SC";
                    }
                    // Example: 0x46 gives the permanent-error prefix followed by "SM validity
                    // period expired".
                    if ((ST >= 0x40) && (ST < 0x60))
                    {
                        mSTlong = "Permanent error, SC is not making any more stranfer attempts. ";
                        switch (ST)
                        {
                            case 0x40: mSTlong = mSTlong + "Remote procedure error"; break;
                            case 0x41: mSTlong = mSTlong + "Incompatible destination"; break;
                            case 0x42: mSTlong = mSTlong + "Connection rejected by SME"; break;
                            case 0x43: mSTlong = mSTlong + "Not obtainable"; break;
                            case 0x44: mSTlong = mSTlong + "Quality of service not available"; break;
                            case 0x45: mSTlong = mSTlong + "No interworking available"; break;
                            case 0x46: mSTlong = mSTlong + "SM validity period expired"; break;
                            case 0x47: mSTlong = mSTlong + "SM deleted by originating SME"; break;
                            case 0x48: mSTlong = mSTlong + "SM deleted by SC administration"; break;
                            case 0x49: mSTlong = mSTlong + "SM does not exist (anymore)"; break;
                        }
                        if ((ST >= 0x4A) && (ST < 0x50)) mSTlong = mSTlong + "Reserved";
                        if ((ST >= 0x50) && (ST <= 0x60)) mSTlong = mSTlong + "Values specific to each SC";
                    }
                    // This prefix ends without a separator, so 0x63 gives "...transfer
                    // attemptsService rejected".
                    if ((ST >= 0x60) && (ST < 0x80))
                    {
                        mSTlong = "Temporary error, SC is not making any more stranfer attempts";
                        switch (ST)
                        {
                            case 0x60: mSTlong = mSTlong + "Congestion"; break;
                            case 0x61: mSTlong = mSTlong + "SME busy"; break;
                            case 0x62: mSTlong = mSTlong + "No response from SME"; break;
                            case 0x63: mSTlong = mSTlong + "Service rejected"; break;
                            case 0x64: mSTlong = mSTlong + "Quality of service not available"; break;
                            case 0x65: mSTlong = mSTlong + "Error in SME"; break;
                        }
                        if ((ST >= 0x66) && (ST < 0x70)) mSTlong = mSTlong + "Reserved";
                        if ((ST >= 0x70) && (ST <= 0x80)) mSTlong = mSTlong + "Values specific to each SC";
                    }
                }
                // The raw status is also kept as two upper-case hex digits.
                mST = String.Format("{0:X2}", mTPDU[position]);
            }

            // ----- Nr. 21: UDL -----
            if (MTI == enumTP_MTI.SMS_DELIVER)
            {
                // SMS-DELIVER user data length follows TP-PID, the coding octet and the
                // seven-octet timestamp: pointer + 9.
                mUDL = mTPDU[pointer + 1 + 7 + 1];
            }
            // Reports whose indicator lists UDL have it two octets past the pointer.
            if ((MTI == enumTP_MTI.SMS_DELIVER_REPORT) && (mTPDU[2] != 0xFF) && (mPI.IndexOf("UDL") != -1))
            {
                mUDL = mTPDU[pointer + 1 + 1];
            }
            // The validity period length is derived from the mVPF text: 7 for absolute, 1 for
            // relative, 0 otherwise. Example: pointer 17 with a relative period reads index 20.
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                // Validity Period
                mUDL = mTPDU[pointer + 1 + (mVPF == "Semi-octet represented (absolute)" ? 7 : (mVPF == "Integer represented (relative)" ? 1 : 0)) + 1];
            }
            if ((MTI == enumTP_MTI.SMS_SUBMIT_REPORT) && (mTPDU[2] != 0xFF) && (mPI.IndexOf("UDL") != -1))
            {
                mUDL = mTPDU[pointer + 1 + 1];
            }
            if (MTI == enumTP_MTI.SMS_COMMAND)
            {
                // Command data length follows TP-PID, command type, message number, destination
                // length, type octet and digits. Example: pointer 10 with 4 digits reads index 10
                // + 2 + 2 + 3 = 17.
                mCDL = mTPDU[pointer + 1 + 1 + (mTPDU[pointer + 3] + 1) / 2 + 1 + 1 + 1];
            }


            // ----- Nr. 22: TP-MN -----
            if (MTI == enumTP_MTI.SMS_COMMAND)
            {
                // The message number follows the command type at pointer + 2.
                mMN = mTPDU[pointer + 1 + 1];
            }

            // ----- Nr. 23: CT -----
            if (MTI == enumTP_MTI.SMS_COMMAND)
            {
                // The command type directly follows TP-PID.
                byte CT = mTPDU[pointer + 1];

                // The ranges are disjoint, so one text is chosen: 0x00-0x03 are named commands,
                // 0x04-0x1F reserved, and 0x20 upward service-centre specific.
                if ((CT >= 0x04) && (CT < 0x20)) mCT = "Reserved";
                if ((CT >= 0x20) && (CT <= 0xFF)) mCT = "values specific for each SC";
                if (CT == 0x00) mCT = "Enquiry relating to previously submitted short message";
                if (CT == 0x01) mCT = "Cancel status report relating to previously submitted short message";
                if (CT == 0x02) mCT = "Delete previously submitted short message";
                if (CT == 0x03) mCT = "enable status report request relating to previously submitted short message";
            }

            // ----- Nr. 25: TP-FCS -----
            if ((MTI == enumTP_MTI.SMS_DELIVER_REPORT | MTI == enumTP_MTI.SMS_SUBMIT_REPORT) && (mTPDU[2] != 0xFF))
            {
                // The failure cause is read from fixed index 1 and kept as lower-case hex such as
                // "0x8f". The single | evaluates both comparisons, which gives the same result as
                // ||.
                mFCS = string.Format("0x{0:x2}", mTPDU[1]);
                // Bands: below 0x80 reserved, 0x80 PID, 0x90 DCS, 0xA0 command, 0xB0 unsupported
                // TPDU, 0xC0 service centre, 0xD0 SIM, 0xE0-0xFE application, 0xFF unspecified.
                // Example: 0xC5 gives "SM rejected duplicate SM".
                if ((mTPDU[1] >= 0x00) && (mTPDU[1] < 0x80))
                {
                    mFCSlong = "Reserved";
                }
                if ((mTPDU[1] >= 0x80) && (mTPDU[1] < 0x90))
                {
                    mFCSlong = "TP-PID error: ";
                    switch (mTPDU[1])
                    {
                        case 0x80: mFCSlong = mFCSlong + "telematic interworking not supported"; break;
                        case 0x81: mFCSlong = mFCSlong + "short message type 0 not supported"; break;
                        case 0x82: mFCSlong = mFCSlong + "cannot replace short message"; break;
                        case 0x8F: mFCSlong = mFCSlong + "unspecified TP-PID error"; break;
                        default: mFCSlong = mFCSlong + "reserved"; break;
                    }
                }
                if ((mTPDU[1] >= 0x90) && (mTPDU[1] < 0xA0))
                {
                    mFCSlong = "TP-DCS error: ";
                    switch (mTPDU[1])
                    {
                        case 0x90: mFCSlong = mFCSlong + "data coding scheme (alphabet) not supported"; break;
                        case 0x91: mFCSlong = mFCSlong + "short message type 0 not supported"; break;
                        case 0x92: mFCSlong = mFCSlong + "message class not supported"; break;
                        case 0x9F: mFCSlong = mFCSlong + "unspecified TP-DCSD error"; break;
                        default: mFCSlong = mFCSlong + "reserved"; break;
                    }
                }
                if ((mTPDU[1] >= 0xA0) && (mTPDU[1] < 0xB0))
                {
                    mFCSlong = "TP-Command error: ";
                    switch (mTPDU[1])
                    {
                        case 0xA0: mFCSlong = mFCSlong + "command cannot be actioned"; break;
                        case 0xA1: mFCSlong = mFCSlong + "command unsupported"; break;
                        case 0xAF: mFCSlong = mFCSlong + "unspecified TP-PID error"; break;
                        default: mFCSlong = mFCSlong + "reserved"; break;
                    }
                }
                if ((mTPDU[1] >= 0xB1) && (mTPDU[1] < 0xC0))
                {
                    mFCSlong = "reseved";
                }
                if (mTPDU[1] == 0xb0)
                {
                    mFCSlong = "TPDU not supported";
                }
                if ((mTPDU[1] >= 0xC0) && (mTPDU[1] < 0xD0))
                {
                    switch (mTPDU[1])
                    {
                        case 0xC0: mFCSlong = "SC busy"; break;
                        case 0xC1: mFCSlong = "command unsupported"; break;
                        case 0xC2: mFCSlong = "SC system failure"; break;
                        case 0xC3: mFCSlong = "invalid SME address"; break;
                        case 0xC4: mFCSlong = "destination SME barred"; break;
                        case 0xC5: mFCSlong = "SM rejected duplicate SM"; break;
                        // Unlisted values append "reserved" to whatever mFCSlong already holds,
                        // which is empty on a first decode.
                        default: mFCSlong = mFCSlong + "reserved"; break;
                    }
                }
                if ((mTPDU[1] >= 0xD0) && (mTPDU[1] < 0xE0))
                {
                    switch (mTPDU[1])
                    {
                        case 0xD0: mFCSlong = "SIM SMS sorage full"; break;
                        case 0xD1: mFCSlong = "no SMS storage capability in SIM"; break;
                        case 0xD2: mFCSlong = "error in SIM"; break;
                        case 0xD3: mFCSlong = "memory capacity exceeded"; break;
                        default: mFCSlong = mFCSlong + "reserved"; break;
                    }
                }
                if ((mTPDU[1] >= 0xE0) && (mTPDU[1] < 0xFF))
                {
                    mFCSlong = mFCSlong + "values specidic to an application";
                }
                if (mTPDU[1] == 0xFF)
                {
                    mFCSlong = mFCSlong + "unspecified error cause";
                }
            }

            // ----- Nr. : SRQ -----
            if (MTI == enumTP_MTI.SMS_STATUS_REPORT)
            {
                // In a status report, bit 0x20 of the first octet says whether it answers a
                // command or a submit.
                mSRQ = ((mTPDU[mTPDU[0] + 1] & 0x20) == 0x20 ? "The SMS-STATUS-REPORT is the result of an SMS-COMMAND  e.g. an enquiry" : "The SMS-STATUS-REPORT is the result of a SMS-SUBMIT");
            }
            // ----- Nr. 26: UD ----
            if (MTI == enumTP_MTI.SMS_DELIVER)
            {
                // SMS-DELIVER user data starts right after the length octet at pointer + 9.
                PDUType3Addition = pointer + 1 + 7 + 1 + 1;
            }
            if (MTI == enumTP_MTI.SMS_DELIVER_REPORT)
            {
                // For a deliver report, the data starts after the octet at pointer + 2.
                PDUType3Addition = pointer + 1 + 1 + 1;
            }
            if (MTI == enumTP_MTI.SMS_SUBMIT)
            {
                // SMS-SUBMIT skips the coding octet, the validity period (7, 1 or 0 octets) and
                // the length octet.
                PDUType3Addition =
                    pointer + 1 +
                    (mVPF == "Semi-octet represented (absolute)" ? 7 : (mVPF == "Integer represented (relative)" ? 1 : 0)) +
                    1 + 1;
            }
            if (MTI == enumTP_MTI.SMS_SUBMIT_REPORT)
            {
                PDUType3Addition = pointer + 1 + 1 + 1;
            }
            if (MTI == enumTP_MTI.SMS_COMMAND)
            {
                // Command data starts right after the command data length octet located above.
                PDUType3Addition = pointer + 1 + 1 + (mTPDU[pointer + 3] + 1) / 2 + 1 + 1 + 1 + 1;
            }

            // UDHI = true
            mUDHL = 0;
            // A header is parsed only when mUDHI is "Present", which Decode sets only for
            // SMS-DELIVER and SMS-SUBMIT. Each element is an identifier at offset t, a length at t
            // + 1 and data from t + 2; t starts at 1 to skip the header length octet.
            if (mUDHI == "Present")
            {
                int t = 1;
                int p = 0;
                mUDHL = mTPDU[PDUType3Addition];
                // The walk stops once t reaches the header length, so every element must start
                // inside the header.
                while (t < mUDHL)
                {
                    p++;

                    // Identifier 0 is concatenation: reference, total, then sequence. Example: a
                    // header 05 00 03 2A 02 01 gives number 42, part 1 of 2, after which t = 6
                    // ends the loop.
                    if (mTPDU[PDUType3Addition + t] == 0x00)
                    {
                        mConcatNumber = mTPDU[PDUType3Addition + t + 2];
                        mConcatPart = mTPDU[PDUType3Addition + t + 4];
                        mConcatTotal = mTPDU[PDUType3Addition + t + 3];
                        mSRQ = String.Format("Conctenated message nr. {0}, part {1} of {2}",
                            mTPDU[PDUType3Addition + t + 2],
                            mTPDU[PDUType3Addition + t + 4],
                            mTPDU[PDUType3Addition + t + 3]);
                    }
                    // Identifier 1 carries a kind in the low seven bits of its first data octet, a
                    // store flag in bit 7, and a message count in the next octet.
                    if (mTPDU[PDUType3Addition + t] == 0x01)
                    {
                        mSRQ = String.Format(
                            "Special SMS message: \"{0}\", {1}, {2} message(s) waiting",
                            ((mTPDU[PDUType3Addition + t + 2] & 0x7F) == 0x00 ? "voice message waiting" :
                            ((mTPDU[PDUType3Addition + t + 2] & 0x7F) == 0x01 ? "fax message waiting" :
                            ((mTPDU[PDUType3Addition + t + 2] & 0x7F) == 0x02 ? "electronic mail message waiting" :
                            ((mTPDU[PDUType3Addition + t + 2] & 0x7F) == 0x03 ? "other message waiting" : "unknown")))),
                            ((mTPDU[PDUType3Addition + t + 2] & 0x80) == 0x80 ? "store" : "discard after updating indication"),
                            mTPDU[PDUType3Addition + t + 3]);
                    }

                    // Advancing by two plus the element length skips identifiers that are not
                    // decoded.
                    t = t + 2 + (mTPDU[PDUType3Addition + t + 1]);
                }
            }


            // Command data of mCDL octets is shown as hex. The header branch drops the header
            // octets first.
            if ((MTI == enumTP_MTI.SMS_COMMAND))
            {
                byte[] input;
                if (mUDHI == "Present")
                {
                    input = new byte[mCDL - (mUDHL + 1)];
                    Array.Copy(mTPDU, PDUType3Addition + mUDHL + 1, input, 0, mCDL - (mUDHL + 1));
                }
                else
                {
                    input = new byte[mCDL];
                    Array.Copy(mTPDU, PDUType3Addition, input, 0, mCDL);
                }
                mCD = ConvertBits.ViewHex(input);
            }
            // User data is decoded for deliver and submit messages, and for reports whose
            // indicator lists UDL.
            if ((MTI == enumTP_MTI.SMS_DELIVER) ||
                 ((MTI == enumTP_MTI.SMS_DELIVER_REPORT) && (((mTPDU[2] != 0xFF) && mPI.IndexOf("UDL") != -1)))
                || (MTI == enumTP_MTI.SMS_SUBMIT) ||
                ((MTI == enumTP_MTI.SMS_SUBMIT_REPORT) && ((mTPDU[2] != 0xFF) && mPI.IndexOf("UDL") != -1)))
            {
                string result;
                byte[] input;   // Octet 1+ and further.
                // The tail runs from the user data start to the end of the PDU and includes the
                // header octets when a header is present.
                input = new byte[mTPDU.Length - PDUType3Addition];
                Array.Copy(mTPDU, PDUType3Addition, input, 0, mTPDU.Length - PDUType3Addition);

                // Outside group F, the alphabet comes from bits 0x0C of the raw coding octet.
                if (mDCSgroup != "Data coding/message class")
                {
                    switch (mDCS & 0x0C)
                    {
                        case 0x00:
                            {
                                // 7-bit: mUDL characters are unpacked from the tail including the
                                // header, then the header's septets are dropped, rounded up.
                                // Example: header length 5 means 6 octets = 48 bits = 6 septets
                                // with 6 bits left over, so 7 characters are skipped.
                                result = ConvertBits.UnCompresAscii7(input, mUDL);

                                if (mUDHI == "Absent")
                                {
                                    mUD = result;
                                }
                                else
                                {
                                    mUD = result.Substring(((mUDHL + 1) * 8) / 7 + (((mUDHL + 1) * 8 % 7) == 0 ? 0 : 1));
                                }
                                break;
                            }
                        case 0x04:
                            {
                                if (mUDHI == "Absent")
                                {
                                    // 8-bit data is shown as one hex string over the whole tail.
                                    // With a header, two hex characters per header octet are cut
                                    // off, which is 12 for header length 5.
                                    mUD = ConvertBits.HexBytes2HexString(input);
                                }
                                else
                                {
                                    mUD = ConvertBits.HexBytes2HexString(input).Substring(2 * (mUDHL + 1));
                                }
                                break;
                            }
                        case 0x08:
                            {
                                // UCS2 data is shown through ViewHex, with the header octets
                                // removed first.
                                if (mUDHI != "Absent")
                                {
                                    byte[] payload = new byte[input.Length - (mUDHL + 1)];
                                    Array.Copy(input, mUDHL + 1, payload, 0, input.Length - (mUDHL + 1));
                                    mUD = ConvertBits.ViewHex(payload);
                                }
                                else
                                {
                                    mUD = ConvertBits.ViewHex(input);
                                }
                                break;
                            }
                        default:
                            {
                                // Reserved alphabet: try 7-bit text and keep it only if printable;
                                // otherwise append a hex view of the whole tail to mUD.
                                result = ConvertBits.UnCompresAscii7(input, mUDL);
                                if (ConvertBits.IsPrintableASCII(result))
                                {
                                    if (mUDHI == "Absent")
                                    {
                                        mUD = result;
                                    }
                                    else
                                    {
                                        mUD = result.Substring(((mUDHL + 1) * 8) / 7 + (((mUDHL + 1) * 8 % 7) == 0 ? 0 : 1));
                                    }
                                }
                                else // default behaviour
                                {
                                    mUD += ConvertBits.ViewHex(input);
                                }
                                break;
                            }

                    }
                }
                else // mDCSgroup == "Data coding/message class"
                {
                    // Group F is always unpacked as 7-bit first, whatever bit 2 says. With a
                    // header, the header octets are removed and mUDL - (mUDHL + 1) characters are
                    // unpacked. Non-printable results fall back to a hex view of the payload
                    // without the header.
                    byte[] payload = input;

                    if (mUDHI != "Present")
                    {
                        result = ConvertBits.UnCompresAscii7(input, mUDL);
                    }
                    else
                    {
                        payload = new byte[input.Length - (mUDHL + 1)];
                        Array.Copy(input, mUDHL + 1, payload, 0, input.Length - (mUDHL + 1));
                        result = ConvertBits.UnCompresAscii7(payload, mUDL - (mUDHL + 1));
                    }

                    if (ConvertBits.IsPrintableASCII(result))
                    {
                        mUD = result;
                    }
                    else
                    {
                        mUD += ConvertBits.ViewHex(payload);
                    }
                }

            }
        }

        /************************************************
         * Guess the direction of the message (in or out)
         ***********************************************/
        private enumDirection GuessDirection()
        {
            // Each score is the sum of weights for fields that decoded to plausible values under
            // one assumed direction.
            int ProbabilityIN = 0;
            int ProbabilityOUT = 0;

            // Weights: 25 for each of four addresses and 50 each for timestamp, validity period
            // and text, so at most 250 per direction.
            int TS = 50;		// TimeStamp
            int VP = 50;		// Validity Period
            int ADDR = 25;		// address
            int UD = 50;		// User Data

            // If Decode throws, this direction scores 0, because the points are added only after
            // Decode returns. An exception while scoring keeps the points already added.
            try
            {
                // Incoming byte assumption done
                SMS_ETSI_03_40_PDU sms2 = new SMS_ETSI_03_40_PDU(mTPDU, "incoming");
                // The helper is built with a fixed label, so its constructor does not call
                // GuessDirection again.
                sms2.Decode();
                if (IsPhoneNumber(sms2.mOA.Value)) ProbabilityIN += ADDR;
                if (IsPhoneNumber(sms2.mDA.Value)) ProbabilityIN += ADDR;
                if (IsPhoneNumber(sms2.mRA.Value)) ProbabilityIN += ADDR;
                // The service-centre address is decoded the same way in both directions, so it
                // adds equal points whenever both decodes complete.
                if (IsPhoneNumber(sms2.mSCA.Value)) ProbabilityIN += ADDR;
                // A text field scores only when it is non-empty and printable ASCII.
                if ((sms2.mSCTS != "") && ConvertBits.IsPrintableASCII(sms2.mSCTS)) ProbabilityIN += TS;
                if ((sms2.mVP != "") && ConvertBits.IsPrintableASCII(sms2.mVP)) ProbabilityIN += VP;
                if ((sms2.mUD != "") && ConvertBits.IsPrintableASCII(sms2.mUD)) ProbabilityIN += UD;
            } catch (Exception) { }
            try
            {
                // Outgoing byte assumption done
                SMS_ETSI_03_40_PDU sms2 = new SMS_ETSI_03_40_PDU(mTPDU, "outgoing");
                sms2.Decode();
                if (IsPhoneNumber(sms2.mOA.Value)) ProbabilityOUT += ADDR;
                if (IsPhoneNumber(sms2.mDA.Value)) ProbabilityOUT += ADDR;
                if (IsPhoneNumber(sms2.mRA.Value)) ProbabilityOUT += ADDR;
                if (IsPhoneNumber(sms2.mSCA.Value)) ProbabilityOUT += ADDR;
                if ((sms2.mSCTS != "") && ConvertBits.IsPrintableASCII(sms2.mSCTS)) ProbabilityOUT += TS;
                if ((sms2.mVP != "") && ConvertBits.IsPrintableASCII(sms2.mVP)) ProbabilityOUT += VP;
                if ((sms2.mUD != "") && ConvertBits.IsPrintableASCII(sms2.mUD)) ProbabilityOUT += UD;

            } catch (Exception) { }

            // Ties, including both scores at 0, are resolved as SC2MS.
            if (ProbabilityOUT > ProbabilityIN)
            {
                return enumDirection.MS2SC;
            }
            else
            {
                return enumDirection.SC2MS;
            }
        }

        const string NEWLINE = "\r\n";
    }
}
