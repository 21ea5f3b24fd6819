namespace TULP2G.Protocol
{
    /// <summary>
    /// The different tags for different sort of data occuring in several
    /// kind of response data
    /// </summary>
    internal enum ResponseTag
    {
        // Tags which can occur in an SIM & USIM response

        FileDescriptor                          = 0x82,
        /// <summary>
        /// Values are cast from raw tag bytes, so each one must keep its exact byte value.
        /// </summary>
        FileIdentifier                          = 0x83,

        // Tags which can occur in an USIM response

        Aid                                     = 0x84,
        /// <summary>
        /// ProprietaryInformation and SecurityAttributeExpanded, at 0xA5 and 0xAB, are constructed
        /// tags that contain nested data objects.
        /// </summary>
        ProprietaryInformation                  = 0xA5,
        LiveCycleStatusInteger                  = 0x8A,
        SecurityAttributeReferenced             = 0x8B,
        SecurityAttributeCompact                = 0x8C,
        SecurityAttributeExpanded               = 0xAB,
        PinStatusTemplateDo                     = 0xC6,
        /// <summary>
        /// FileSize and TotalFileSize, at 0x80 and 0x81, occur only in a USIM response.
        /// </summary>
        FileSize                                = 0x80,
        TotalFileSize                           = 0x81,
        ShortFileIdentifier                     = 0x88,
    }
}
