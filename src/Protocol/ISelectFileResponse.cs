using System;

namespace TULP2G.Protocol
{
    /// <summary>
    /// Interface for a select file response
    /// </summary>
    public interface ISelectFileResponse
    {
        /// <summary>
        /// Gets the file size value.  If the file structure is 'cyclic' or 'linear fixed'
        /// the value contains the record length, otherwise the file size in bytes.
        /// </summary>
        int FileSize
        {
            // For linear fixed and cyclic files this property holds the record length, not the
            // total size. Callers must check the structure before they treat it as a byte count.
            get;
        }
        /// <summary>
        /// Gets the record length.
        /// </summary>
        int RecordLength
        {
            // Callers use this to cut file data into records. A zero or wrong value gives empty or
            // truncated records.
            get;
        }
        /// <summary>
        /// Gets the file identifier value.
        /// </summary>
        Byte[] FileIdentifier
        {
            get;
        }
        /// <summary>
        /// Gets the raw value of the response.
        /// </summary>
        Byte[] Value
        {
            get;
        }
        /// <summary>
        /// Gets the file status.
        /// </summary>
        FileStatus FileStatus
        {
            get;
        }
    }
}
