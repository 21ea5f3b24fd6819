/*
 * Parses a block of KEY:value device-information text into one DevElement and renders it as an XML
 * report item. Encode runs one unanchored regex per key over the whole text, keeps the first match
 * and leaves every field without a match as an empty string; a value ending in a comma is extended
 * by one further run found after whitespace. SetReportElement takes the list Encode returned and
 * writes each DevElement's fields as flat children of a Decoded element. The two calls share no
 * state, so the returned list is the only link between them, and SetCodec has no effect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;

namespace TULP2G.Conversion.IRMC.Encoder
{
    /// <summary>
    /// Implements the encoder contract for device information. It keeps no fields of its own: each
    /// call builds its regexes and XML nodes afresh, so one instance can serve any number of Encode
    /// and SetReportElement calls.
    /// </summary>
    public class DeviceInfo : IEncoder
    {

        #region Device class

        /// <summary>
        /// Holds one parsed value per recognised key, as text. Every backing field starts as an
        /// empty string, so a key absent from the input reads back as empty rather than null; the
        /// three date properties are the only ones whose getter does more than return the stored
        /// field.
        /// </summary>
        public class DevElement
        {
            private string manufacturer = "";
            public string Manufacturer
            {
                get
                {
                    return manufacturer;
                }
                set
                {
                    manufacturer = value;
                }
            }

            private string model = "";
            public string Model
            {
                get
                {
                    return model;
                }
                set
                {
                    model = value;
                }
            }

            private string oem = "";
            public string Oem
            {
                get
                {
                    return oem;
                }
                set
                {
                    oem = value;
                }
            }

            private string firmwareversion = "";
            public string Firmwareversion
            {
                get
                {
                    return firmwareversion;
                }
                set
                {
                    firmwareversion = value;
                }
            }

            /// <summary>
            /// Stores the raw FW-DATE capture exactly as Encode found it; the converted form is
            /// produced only when the property is read.
            /// </summary>
            private string firmwaredate = "";
            public string Firmwaredate
            {
                get
                {
                    // Each read passes the stored text through Toolkit.DateConvert.GetFullDate, so
                    // the value read back can differ from the value that was set, and the
                    // conversion runs again on every read.
                    return Toolkit.DateConvert.GetFullDate(firmwaredate);
                }
                set
                {
                    firmwaredate = value;
                }
            }

            private string softwareversion = "";
            public string Softwareversion
            {
                get
                {
                    return softwareversion;
                }
                set
                {
                    softwareversion = value;
                }
            }

            private string softwaredate = "";
            public string Softwaredate
            {
                get
                {
                    // Same read-time conversion as Firmwaredate, applied to the raw SW-DATE
                    // capture.
                    return Toolkit.DateConvert.GetFullDate(softwaredate);
                }
                set
                {
                    softwaredate = value;
                }
            }

            private string irmcversion = "";
            public string Irmcversion
            {
                get
                {
                    return irmcversion;
                }
                set
                {
                    irmcversion = value;
                }
            }

            private string hardwareversion = "";
            public string Hardwareversion
            {
                get
                {
                    return hardwareversion;
                }
                set
                {
                    hardwareversion = value;
                }
            }

            private string hardwaredate = "";
            public string Hardwaredate
            {
                get
                {
                    // Same read-time conversion, applied to the raw HW-DATE capture;
                    // SetReportElement reads this getter, so the report carries the converted
                    // text.
                    return Toolkit.DateConvert.GetFullDate(hardwaredate);
                }
                set
                {
                    hardwaredate = value;
                }
            }

            private string serialnumber = "";
            public string Serialnumber
            {
                get
                {
                    return serialnumber;
                }
                set
                {
                    serialnumber = value;
                }
            }

            private string pbtypetx = "";
            public string Pbtypetx
            {
                get
                {
                    return pbtypetx;
                }
                set
                {
                    pbtypetx = value;
                }
            }

            private string pbtyperx = "";
            public string Pbtyperx
            {
                get
                {
                    return pbtyperx;
                }
                set
                {
                    pbtyperx = value;
                }
            }

            private string calendartypetx = "";
            public string Calendartypetx
            {
                get
                {
                    return calendartypetx;
                }
                set
                {
                    calendartypetx = value;
                }
            }

            private string calendartyperx = "";
            public string Calendartyperx
            {
                get
                {
                    return calendartyperx;
                }
                set
                {
                    calendartyperx = value;
                }
            }

            private string messagetypetx = "";
            public string Messagetypetx
            {
                get
                {
                    return messagetypetx;
                }
                set
                {
                    messagetypetx = value;
                }
            }

            private string messagetyperx = "";
            public string Messagetyperx
            {
                get
                {
                    return messagetyperx;
                }
                set
                {
                    messagetyperx = value;
                }
            }

            private string notetypetx = "";
            public string Notetypetx
            {
                get
                {
                    return notetypetx;
                }
                set
                {
                    notetypetx = value;
                }
            }

            private string notetyperx = "";
            public string Notetyperx
            {
                get
                {
                    return notetyperx;
                }
                set
                {
                    notetyperx = value;
                }
            }

            private string bkmtyperx = "";
            public string Bkmtyperx
            {
                get
                {
                    return bkmtyperx;
                }
                set
                {
                    bkmtyperx = value;
                }
            }

            private string inboxcapability = "";
            public string Inboxcapability
            {
                get
                {
                    return inboxcapability;
                }
                set
                {
                    inboxcapability = value;
                }
            }

            private string msgsentbox = "";
            public string Msgsentbox
            {
                get
                {
                    return msgsentbox;
                }
                set
                {
                    msgsentbox = value;
                }
            }

            private string extension = "";
            public string Extension
            {
                get
                {
                    return extension;
                }
                set
                {
                    extension = value;
                }
            }

            /// <summary>
            /// Filled from IAS-PARAMETERS and possibly joined from two separate runs; see the
            /// continuation step in Encode.
            /// </summary>
            private string iasparam = "";
            public string IASparam
            {
                get
                {
                    return iasparam;
                }
                set
                {
                    iasparam = value;
                }
            }

            /// <summary>
            /// Filled from the X-ERI-MELODY-TYPE-RX key and written to the report under that full
            /// key name rather than the property name.
            /// </summary>
            private string x_eri_m_rx = "";
            public string X_ERI_M_RX
            {
                get
                {
                    return x_eri_m_rx;
                }
                set
                {
                    x_eri_m_rx = value;
                }
            }

            private string x_eri_m_tx = "";
            public string X_ERI_M_TX
            {
                get
                {
                    return x_eri_m_tx;
                }
                set
                {
                    x_eri_m_tx = value;
                }
            }

            private string xtext = "";
            public string XText
            {
                get
                {
                    return xtext;
                }
                set
                {
                    xtext = value;
                }
            }

            private string xpoc = "";
            public string XPoc
            {
                get
                {
                    return xpoc;
                }
                set
                {
                    xpoc = value;
                }
            }
        }
        #endregion

        #region IEncoder Members

        /// <summary>
        /// Returns a list holding exactly one DevElement, even when nothing matches, in which case
        /// every field is empty. Each key uses its own pattern: the key and colon, one or more
        /// characters from the Toolkit.RegularExpr.name_reg class, then whitespace. The search is
        /// case-sensitive and unanchored and keeps only the first occurrence, so a repeated key
        /// yields its earliest value. A value needs at least one whitespace character after it, so
        /// one at the very end of the text is read as empty. A null input throws from Regex.Match.
        /// </summary>
        public IList Encode(string strEncoded)
        {
            // An IList is returned to fit the encoder contract that SetReportElement iterates; it
            // holds only the one element built below.
            IList theList = new ArrayList();
            // All fields start empty, and each assignment below overwrites one field with its
            // capture.
            DevElement tempDevInfo = new DevElement();

            //Manufacturer
            Regex r_Manufacturer = new Regex("MANU:(?<manufacturer>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            // Match does not throw when the key is absent; it returns an unsuccessful match whose
            // named group Value is an empty string, and that empty string is what gets stored.
            Match m_Manufacturer = r_Manufacturer.Match(strEncoded);
            tempDevInfo.Manufacturer = m_Manufacturer.Groups["manufacturer"].Value;

            //Model
            Regex r_Model = new Regex("MOD:(?<model>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_Model = r_Model.Match(strEncoded);
            tempDevInfo.Model = m_Model.Groups["model"].Value;

            //HardwareVersion
            Regex r_HardwareVersion = new Regex("HW-VERSION:(?<hardwareversion>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_HardwareVersion = r_HardwareVersion.Match(strEncoded);
            tempDevInfo.Hardwareversion = m_HardwareVersion.Groups["hardwareversion"].Value;
                        
            //HardwareDate
            Regex r_HardwareDate = new Regex("HW-DATE:(?<hardwaredate>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_HardwareDate = r_HardwareDate.Match(strEncoded);
            // The date is stored exactly as captured; the conversion happens later, in the
            // Hardwaredate getter.
            tempDevInfo.Hardwaredate = m_HardwareDate.Groups["hardwaredate"].Value;

            //SoftwareVersion
            Regex r_SoftwareVersion = new Regex("SW-VERSION:(?<softwareversion>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_SoftwareVersion = r_SoftwareVersion.Match(strEncoded);
            tempDevInfo.Softwareversion = m_SoftwareVersion.Groups["softwareversion"].Value;
            
            //SoftwareDate
            Regex r_SoftwareDate = new Regex("SW-DATE:(?<softwaredate>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_SoftwareDate = r_SoftwareDate.Match(strEncoded);
            tempDevInfo.Softwaredate = m_SoftwareDate.Groups["softwaredate"].Value;

            //FirmwareVersion
            Regex r_FirmwareVersion = new Regex("FW-VERSION:(?<firmwareversion>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_FirmwareVersion = r_FirmwareVersion.Match(strEncoded);
            tempDevInfo.Firmwareversion = m_FirmwareVersion.Groups["firmwareversion"].Value;

            //FirmwareDate
            Regex r_FirmwareDate = new Regex("FW-DATE:(?<firmwaredate>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_FirmwareDate = r_FirmwareDate.Match(strEncoded);
            tempDevInfo.Firmwaredate = m_FirmwareDate.Groups["firmwaredate"].Value;

            //Serialnumber
            Regex r_Serialnumber = new Regex("SN:(?<serialnumber>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_Serialnumber = r_Serialnumber.Match(strEncoded);
            tempDevInfo.Serialnumber = m_Serialnumber.Groups["serialnumber"].Value;

            //Oem
            Regex r_Oem = new Regex("OEM:(?<oem>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_Oem = r_Oem.Match(strEncoded);
            tempDevInfo.Oem = m_Oem.Groups["oem"].Value;

            //irmcVersion
            Regex r_IrmcVer = new Regex("IRMC-VERSION:(?<irmcversion>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_IrmcVer = r_IrmcVer.Match(strEncoded);
            tempDevInfo.Irmcversion = m_IrmcVer.Groups["irmcversion"].Value;

            //PBtypeTX
            Regex r_PbTypeTX = new Regex("PB-TYPE-TX:(?<pbtypetx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_PbTypeTX = r_PbTypeTX.Match(strEncoded);
            tempDevInfo.Pbtypetx = m_PbTypeTX.Groups["pbtypetx"].Value;

            //PBtypeRX
            Regex r_PbTypeRX = new Regex("PB-TYPE-RX:(?<pbtyperx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_PbTypeRX = r_PbTypeRX.Match(strEncoded);
            tempDevInfo.Pbtyperx = m_PbTypeRX.Groups["pbtyperx"].Value;

            //CalendarTypeRX
            Regex r_CalTypeRX = new Regex("CAL-TYPE-RX:(?<calendartyperx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_CalTypeRX = r_CalTypeRX.Match(strEncoded);
            tempDevInfo.Calendartyperx = m_CalTypeRX.Groups["calendartyperx"].Value;

            //CalendarTypeTX
            Regex r_CalTypeTX = new Regex("CAL-TYPE-TX:(?<calendartypetx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_CalTypeTX = r_CalTypeTX.Match(strEncoded);
            tempDevInfo.Calendartypetx = m_CalTypeTX.Groups["calendartypetx"].Value;

            //InboxCapabilities
            Regex r_InboxCapability = new Regex("INBOX:(?<inboxcapability>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_InboxCap = r_InboxCapability.Match(strEncoded);
            tempDevInfo.Inboxcapability = m_InboxCap.Groups["inboxcapability"].Value;

            //MessageTypeTX
            Regex r_MsgTypeTX = new Regex("MSG-TYPE-TX:(?<messagetypetx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_MsgTypeTX = r_MsgTypeTX.Match(strEncoded);
            tempDevInfo.Messagetypetx= m_MsgTypeTX.Groups["messagetypetx"].Value;

            //MessageTypeRX
            Regex r_MsgTypeRX = new Regex("MSG-TYPE-RX:(?<messagetyperx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_MsgTypeRX = r_MsgTypeRX.Match(strEncoded);
            tempDevInfo.Messagetyperx = m_MsgTypeRX.Groups["messagetyperx"].Value;

            //MessageSentBoxCapability
            Regex r_MsgSentBox = new Regex("MSG-SENT-BOX:(?<msgsentbox>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_MsgSentBox = r_MsgSentBox.Match(strEncoded);
            tempDevInfo.Msgsentbox = m_MsgSentBox.Groups["msgsentbox"].Value;

            //NoteTypeTX
            Regex r_NoteTypeTX = new Regex("NOTE-TYPE-TX:(?<notetypetx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_NoteTypeTX = r_NoteTypeTX.Match(strEncoded);
            tempDevInfo.Notetypetx = m_NoteTypeTX.Groups["notetypetx"].Value;

            //NoteTypeRX
            Regex r_NoteTypeRX = new Regex("NOTE-TYPE-RX:(?<notetyperx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_NoteTypeRX = r_NoteTypeRX.Match(strEncoded);
            tempDevInfo.Notetyperx = m_NoteTypeRX.Groups["notetyperx"].Value;

            //IAS
            Regex r_ImplicitAdressingService = new Regex("IAS-PARAMETERS:(?<iasparam>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            // An IAS-PARAMETERS value may continue past a whitespace break that follows a comma,
            // so the first capture is kept in a builder and extended once when needed.
            Match m_ImplicitAdressingService = r_ImplicitAdressingService.Match(strEncoded);
            StringBuilder sbIasParam = new StringBuilder();
            sbIasParam.Append(m_ImplicitAdressingService.Groups["iasparam"].Value);
            // A trailing comma is taken to mean the list goes on after the whitespace; without
            // one, the first capture is the whole value.
            if (m_ImplicitAdressingService.Groups["iasparam"].Value.EndsWith(","))
            {
                // The second pattern begins with the first capture inserted as pattern text, so it
                // finds the same place and captures the next run after the whitespace. Example: a
                // first capture V1 followed by a comma, then a line break, then a run V2 and
                // whitespace, gives V1,V2 with the break dropped.
                r_ImplicitAdressingService = new Regex(sbIasParam.ToString() +"\\s+(?<iasparam>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
                m_ImplicitAdressingService = r_ImplicitAdressingService.Match(strEncoded);
                // Only one continuation is followed; if the second pattern finds nothing, its
                // empty group is appended and the stored value keeps its trailing comma.
                sbIasParam.Append(m_ImplicitAdressingService.Groups["iasparam"].Value);
            }
            tempDevInfo.IASparam = sbIasParam.ToString();

            //X-ERI-MELODY-TYPE-TX
            Regex r_XERIMELODYTYPETX = new Regex("X-ERI-MELODY-TYPE-TX:(?<xeritx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_XERIMELODYTYPETX = r_XERIMELODYTYPETX.Match(strEncoded);
            tempDevInfo.X_ERI_M_TX = m_XERIMELODYTYPETX.Groups["xeritx"].Value;

            //X-ERI-MELODY-TYPE-RX
            Regex r_XERIMELODYTYPERX = new Regex("X-ERI-MELODY-TYPE-RX:(?<xerirx>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_XERIMELODYTYPERX = r_XERIMELODYTYPERX.Match(strEncoded);
            tempDevInfo.X_ERI_M_RX = m_XERIMELODYTYPERX.Groups["xerirx"].Value;

            //X-TEXT
            Regex r_XText = new Regex("X-TEXT:(?<xtext>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_XText = r_XText.Match(strEncoded);
            tempDevInfo.XText = m_XText.Groups["xtext"].Value;

            //X-POC
            Regex r_XPoc = new Regex("X-POC:(?<xpoc>["+Toolkit.RegularExpr.name_reg+"]+)\\s+");
            Match m_XPoc = r_XPoc.Match(strEncoded);
            tempDevInfo.XPoc = m_XPoc.Groups["xpoc"].Value;

            // The single element is added whether or not anything matched, so callers always get a
            // Count of one.
            theList.Add(tempDevInfo);
            return theList;
        }

        /// <summary>
        /// Builds a new XML_REPORT_ITEM element from the decoded list and returns it without
        /// inserting it anywhere, so the caller must append it. The curElement argument is used
        /// only to reach its OwnerDocument and is then replaced, so the passed-in element itself is
        /// never changed. The name is written twice: unchanged as Name, and with the
        /// protocol-plugin prefix removed as Command. Every entry in listDecoded must be a
        /// DevElement, or the foreach cast throws InvalidCastException.
        /// </summary>
        public System.Xml.XmlElement SetReportElement(System.Xml.XmlElement curElement, string name, string header, string dataType, System.Collections.IList listDecoded, string meaning)
        {
            curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");

            XmlElement NAME = curElement.OwnerDocument.CreateElement("Name");
            NAME.InnerText = name;

            XmlElement HEADING = curElement.OwnerDocument.CreateElement("Heading");
            HEADING.InnerText = header;

            XmlElement DATATYPE = curElement.OwnerDocument.CreateElement("DataType");
            DATATYPE.InnerText = dataType;

            // Every dot in this pattern is a regex wildcard, so each one matches any single
            // character, not only a literal dot.
            Regex r_pluginPrefix = new Regex("Protocol.IRMC.ProtocolPlugin.");
            // Replace removes every occurrence, not just a leading one. Example:
            // TULP2G.Protocol.IRMC.ProtocolPlugin.DevInfo becomes TULP2G.DevInfo; a name without
            // the prefix is copied unchanged.
            string commandName = r_pluginPrefix.Replace(name, "");

            XmlElement COMMAND = curElement.OwnerDocument.CreateElement("Command");
            COMMAND.InnerText = commandName;

            XmlElement MEANING = curElement.OwnerDocument.CreateElement("Meaning");
            MEANING.InnerText = meaning;

            // All decoded values go under this one element, which is filled before it is appended
            // to the item.
            XmlElement DECODED = curElement.OwnerDocument.CreateElement("Decoded");

            //Erstelle die Decoded-Eintraege
            foreach (DevElement elem in listDecoded)
            {
                // Each DevElement adds its fields as flat siblings, in a fixed order that differs
                // from the property declaration order. With more than one DevElement, the groups
                // would follow one another under Decoded with no wrapper between them; Encode only
                // ever produces one.
                XmlElement MANUFACTURER = DECODED.OwnerDocument.CreateElement("Manufacturer");
                MANUFACTURER.InnerText = elem.Manufacturer;
                DECODED.AppendChild(MANUFACTURER);

                XmlElement MODEL = DECODED.OwnerDocument.CreateElement("Model");
                MODEL.InnerText = elem.Model;
                DECODED.AppendChild(MODEL);

                XmlElement HWVERSION = DECODED.OwnerDocument.CreateElement("Hardwareversion");
                HWVERSION.InnerText = elem.Hardwareversion;
                DECODED.AppendChild(HWVERSION);

                XmlElement HWDATE = DECODED.OwnerDocument.CreateElement("Hardwaredate");
                // Reading Hardwaredate runs the getter's date conversion, so the report holds
                // converted text, not the raw HW-DATE capture.
                HWDATE.InnerText = elem.Hardwaredate;
                DECODED.AppendChild(HWDATE);

                XmlElement SWVERSION = DECODED.OwnerDocument.CreateElement("Softwareversion");
                SWVERSION.InnerText = elem.Softwareversion;
                DECODED.AppendChild(SWVERSION);

                XmlElement SWDATE = DECODED.OwnerDocument.CreateElement("Softwaredate");
                SWDATE.InnerText = elem.Softwaredate;
                DECODED.AppendChild(SWDATE);

                XmlElement SERIALNUMBER = DECODED.OwnerDocument.CreateElement("Serialnumber");
                SERIALNUMBER.InnerText = elem.Serialnumber;
                DECODED.AppendChild(SERIALNUMBER);

                XmlElement CALTYPERX = DECODED.OwnerDocument.CreateElement("Calendartyperx");
                CALTYPERX.InnerText = elem.Calendartyperx;
                DECODED.AppendChild(CALTYPERX);

                XmlElement CALTYPETX = DECODED.OwnerDocument.CreateElement("Calendartypetx");
                CALTYPETX.InnerText = elem.Calendartypetx;
                DECODED.AppendChild(CALTYPETX);

                XmlElement EXTENSION = DECODED.OwnerDocument.CreateElement("Extension");
                EXTENSION.InnerText = elem.Extension;
                DECODED.AppendChild(EXTENSION);

                XmlElement FWDATE = DECODED.OwnerDocument.CreateElement("Firmwaredate");
                FWDATE.InnerText = elem.Firmwaredate;
                DECODED.AppendChild(FWDATE);

                XmlElement FWVERSION = DECODED.OwnerDocument.CreateElement("Firmwareversion");
                FWVERSION.InnerText = elem.Firmwareversion;
                DECODED.AppendChild(FWVERSION);

                XmlElement IASPARAM = DECODED.OwnerDocument.CreateElement("IASparam");
                IASPARAM.InnerText = elem.IASparam;
                DECODED.AppendChild(IASPARAM);

                XmlElement INBOXCAP = DECODED.OwnerDocument.CreateElement("Inboxcapability");
                INBOXCAP.InnerText = elem.Inboxcapability;
                DECODED.AppendChild(INBOXCAP);

                XmlElement IRMCVERSION = DECODED.OwnerDocument.CreateElement("Irmcversion");
                IRMCVERSION.InnerText = elem.Irmcversion;
                DECODED.AppendChild(IRMCVERSION);

                XmlElement MSGTYPERX = DECODED.OwnerDocument.CreateElement("Messagetyperx");
                MSGTYPERX.InnerText = elem.Messagetyperx;
                DECODED.AppendChild(MSGTYPERX);

                XmlElement MSGTYPETX = DECODED.OwnerDocument.CreateElement("Messagetypetx");
                MSGTYPETX.InnerText = elem.Messagetypetx;
                DECODED.AppendChild(MSGTYPETX);

                XmlElement MSGSENTBOX = DECODED.OwnerDocument.CreateElement("Msgsentbox");
                MSGSENTBOX.InnerText = elem.Msgsentbox;
                DECODED.AppendChild(MSGSENTBOX);

                XmlElement NOTETYPERX = DECODED.OwnerDocument.CreateElement("Notetyperx");
                NOTETYPERX.InnerText = elem.Notetyperx;
                DECODED.AppendChild(NOTETYPERX);

                XmlElement NOTETYPETX = DECODED.OwnerDocument.CreateElement("Notetypetx");
                NOTETYPETX.InnerText = elem.Notetypetx;
                DECODED.AppendChild(NOTETYPETX);

                XmlElement OEM = DECODED.OwnerDocument.CreateElement("Oem");
                OEM.InnerText = elem.Oem;
                DECODED.AppendChild(OEM);

                XmlElement PBTYPERX = DECODED.OwnerDocument.CreateElement("Pbtyperx");
                PBTYPERX.InnerText = elem.Pbtyperx;
                DECODED.AppendChild(PBTYPERX);

                XmlElement PBTYPETX = DECODED.OwnerDocument.CreateElement("Pbtypetx");
                PBTYPETX.InnerText = elem.Pbtypetx;
                DECODED.AppendChild(PBTYPETX);

                // Unlike the other children, which are named after the properties, these two are
                // named after the input keys.
                XmlElement XERITX = DECODED.OwnerDocument.CreateElement("X-ERI-MELODY-TYPE-TX");
                XERITX.InnerText = elem.X_ERI_M_TX;
                DECODED.AppendChild(XERITX);

                XmlElement XERIRX = DECODED.OwnerDocument.CreateElement("X-ERI-MELODY-TYPE-RX");
                XERIRX.InnerText = elem.X_ERI_M_RX;
                DECODED.AppendChild(XERIRX);

                XmlElement XTEXT = DECODED.OwnerDocument.CreateElement("XText");
                XTEXT.InnerText = elem.XText;
                DECODED.AppendChild(XTEXT);

                XmlElement XPOC= DECODED.OwnerDocument.CreateElement("XPoc");
                XPOC.InnerText = elem.XPoc;
                DECODED.AppendChild(XPOC);
            }

            // Children are appended in this fixed order, Name first and Decoded last, once Decoded
            // has been filled.
            curElement.AppendChild(NAME);
            curElement.AppendChild(HEADING);
            curElement.AppendChild(DATATYPE);
            curElement.AppendChild(COMMAND);
            curElement.AppendChild(MEANING);
            curElement.AppendChild(DECODED);

            return curElement;
        }

        /// <summary>
        /// Part of the encoder contract. The argument is ignored and no state changes, so calling
        /// it has no effect on Encode or SetReportElement.
        /// </summary>
        public void SetCodec(string strCodec)
        {
            // Do nothing , no codec here
        }
        #endregion
    }
}
