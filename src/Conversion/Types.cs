using TULP2G.Toolkit;


namespace TULP2G.Conversion
{
    /// <summary>
    /// Direction of Translation
    /// </summary>
    public enum enumDirection
    {
        /// <summary>SC_2_MS</summary>
        SC2MS = 0,
        /// <summary>MS_2_SC</summary>
        MS2SC = 1,
    }

    /// <summary>
    /// TP_MTI 'Message type Indicator' defined in TS 23.040 9.2.3.1
    /// </summary>
    public enum enumTP_MTI
    {
        /// <summary>Unknown value received from the network</summary>
        UNKNOWN = 0,

        /// <summary>
        /// These numbers are this enum's own codes, not the 2-bit TP-MTI field, whose values repeat
        /// across directions.
        /// </summary>
        SMS_DELIVER = 1,

        SMS_DELIVER_REPORT = 2,

        /// <summary>SC => MS : MT : Sent by the SC to the originating MS to provide a status report after an attempted SM transfer terminates.</summary>
        SMS_STATUS_REPORT = 3,
        
        /// <summary>
        /// Unlike the members around it, this code carries no direction in its comment.
        /// </summary>
        SMS_COMMAND = 4,
        
        SMS_SUBMIT = 5,

        SMS_SUBMIT_REPORT = 6,

        /// <summary>
        /// Ends the range, so a checked value lies between 0 and 7.
        /// </summary>
        RESERVED = 7,
    }
}
