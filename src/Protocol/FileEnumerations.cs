namespace TULP2G.Protocol
{
    /// <summary>
    /// The SIM/USIM file status.
    /// </summary>
    public enum FileStatus
    {
        /// <summary>
        /// Invalidated file and operational file.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Not Invalidated file and not operational file
        /// </summary>
        NotActivated = 1,
        /// <summary>
        /// Not Invalidated file or operational file.
        /// </summary>
        Activated = 2,
    }

    /// <summary>
    /// The possible security attribute formats. Indicates whether an expanded 
    /// format or a referenced format is contained in the File Response.
    /// </summary>
    public enum SecurityAttributeFormat
    {
        /// <summary>
        /// No valid security attribute format
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// A compact security attribute format
        /// </summary>
        Compact = 0x01,

        /// <summary>
        /// An expanded security attribute format
        /// </summary>
        Expanded = 0x02,

        /// <summary>
        /// A referenced security attribute format
        /// </summary>
        Referenced = 0x03,
    }

    /// <summary>
    /// The possible file structures contained in a Select File Response file characteristics tag.
    /// </summary>
    public enum UsimFileStructure
    {
        /// <summary>
        /// No valid file structure
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// No information given
        /// </summary>
        NoInformationGiven = 0x01,

        /// <summary>
        /// Transparent
        /// </summary>
        Transparent = 0x02,

        /// <summary>
        /// Linear fixed
        /// </summary>
        LinearFixed = 0x03,

        /// <summary>
        /// Cyclic
        /// </summary>
        Cyclic = 0x04,

        /// <summary>
        /// BER-TLV
        /// </summary>
        BerTlv = 0x05,

        /// <summary>
        /// Reserved for future use (or Invalid)
        /// </summary>
        Rfu = 0x06,
    }

    /// <summary>
    /// The possible file accessibilities
    /// </summary>
    public enum UsimFileAccessibility
    {
        /// <summary>
        /// Undefined state
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Not a shareable file
        /// </summary>
        NotShareableFile = 1,

        /// <summary>
        /// Shareable file
        /// </summary>
        ShareableFile = 2,

        /// <summary>
        /// Reserved for future use
        /// </summary>
        Rfu = 3,
    }

    /// <summary>
    /// The possible USim file types
    /// </summary>
    public enum UsimFileType
    {
        /// <summary>
        /// No valid usim file type
        /// </summary>
        Unknown = 0,
        
        /// <summary>
        /// Working EF
        /// </summary>
        WorkingEf = 1,
        
        /// <summary>
        /// Internal EF
        /// </summary>
        InternalEf = 2,
        
        /// <summary>
        /// Reserved for future use
        /// </summary>
        Rfu = 3,
        
        /// <summary>
        /// Dedicated File or Application Dedicated File
        /// </summary>
        DfOrAdf = 4,
    }

    /// <summary>
    /// Values of access condition in access conditions data object.
    /// </summary>
    public enum AccessCondition : byte
    {
        /// <summary>
        /// These values are cast from raw access-condition bytes. Unknown is 0x00, and 0x0F, 0x10
        /// and any byte above 0xA0 have no name.
        /// </summary>
        Unknown = 0x00,
        PinAppl1 = 0x01,
        PinAppl2 = 0x02,
        PinAppl3 = 0x03,
        PinAppl4 = 0x04,
        PinAppl5 = 0x05,
        PinAppl6 = 0x06,
        PinAppl7 = 0x07,
        PinAppl8 = 0x08,
        Rfu0x09 = 0x09,
        Adm1 = 0x0A,
        Adm2 = 0x0B,
        Adm3 = 0x0C,
        Adm4 = 0x0D,
        Adm5 = 0x0E,
        UniversalPin = 0x11,
        RfuGlobal0x12 = 0x12,
        RfuGlobal0x13 = 0x13,
        RfuGlobal0x14 = 0x14,
        RfuGlobal0x15 = 0x15,
        RfuGlobal0x16 = 0x16,
        RfuGlobal0x17 = 0x17,
        RfuGlobal0x18 = 0x18,
        RfuGlobal0x19 = 0x19,
        RfuGlobal0x1A = 0x1A,
        RfuGlobal0x1B = 0x1B,
        RfuGlobal0x1C = 0x1C,
        RfuGlobal0x1D = 0x1D,
        RfuGlobal0x1E = 0x1E,
        /// <summary>
        /// The 0x81 to 0x8E range mirrors 0x01 to 0x0E with the high bit set.
        /// </summary>
        SecondPinAppl1 = 0x81,
        SecondPinAppl2 = 0x82,
        SecondPinAppl3 = 0x83,
        SecondPinAppl4 = 0x84,
        SecondPinAppl5 = 0x85,
        SecondPinAppl6 = 0x86,
        SecondPinAppl7 = 0x87,
        SecondPinAppl8 = 0x88,
        Rfu0x89 = 0x89,
        Adm6 = 0x8A,
        Adm7 = 0x8B,
        Adm8 = 0x8C,
        Adm9 = 0x8D,
        Adm10 = 0x8E,
        RfuLocal0x90 = 0x90,
        RfuLocal0x91 = 0x91,
        RfuLocal0x92 = 0x92,
        RfuLocal0x93 = 0x93,
        RfuLocal0x94 = 0x94,
        RfuLocal0x95 = 0x95,
        RfuLocal0x96 = 0x96,
        RfuLocal0x97 = 0x97,
        RfuLocal0x98 = 0x98,
        RfuLocal0x99 = 0x99,
        RfuLocal0x9A = 0x9A,
        RfuLocal0x9B = 0x9B,
        RfuLocal0x9C = 0x9C,
        RfuLocal0x9D = 0x9D,
        RfuLocal0x9E = 0x9E,
        /// <summary>
        /// Always and Never are the codes that need no PIN check, so they sit outside the PIN and
        /// ADM ranges.
        /// </summary>
        Always = 0x9F,
        Never = 0xA0,
    }
}
