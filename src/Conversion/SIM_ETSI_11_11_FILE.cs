/*
 * Wraps one SIM file entry that is stored as a header followed by optional content, and exposes
 * the header fields as typed properties. The Base64 constructor decodes the blob and splits it
 * into header and content. The other constructors fill only one of the two arrays, so properties
 * that read the missing one throw NullReferenceException. Each getter reads a fixed header offset.
 * Byte 6, the file type, decides whether a field applies: EF-only fields return NA or -1 for
 * DF/MF, and DF/MF-only fields do the same for EF.
 */
using System;
using TULP2G.Toolkit;

namespace TULP2G.Conversion
{
    class SIM_ETSI_11_11_FILE : Uicc
    {
        private byte[] _header;
        private byte[] _data;

        /// <summary>
        /// The header is 13 fixed bytes plus the count stored in byte 12, so h[12] = 10 gives a
        /// 23-byte header. A decoded buffer shorter than that throws during the copy.
        /// </summary>
        public SIM_ETSI_11_11_FILE(string dataBase64) {
            byte[] h = Convert.FromBase64String(dataBase64);
            _header = new byte[13 + h[12]];
            Array.Copy(h, 0, _header, 0, 13 + h[12]);

            // Content is copied for an EF, or whenever byte 12 is below 9 (header under 22 bytes).
            // In every other case _data stays null.
            if (h[6] == (byte)FileType.EF || this._header.Length < 22)
            {	
                // The content length comes from bytes 2 and 3 through ConvertBits.TwoBytes2Int,
                // the same pair that FileSize reads.
                _data = new byte[ConvertBits.TwoBytes2Int(h[2], h[3])];
                // The source offset 12 + h[12] + 1 equals the header length, so the content is
                // taken from the bytes that follow the header.
                Array.Copy(h, 12 + h[12] + 1, _data, 0, ConvertBits.TwoBytes2Int(h[2], h[3]));
            }
        }

        /// <summary>
        /// Builds a header-only instance, so Data returns null.
        /// </summary>
        public SIM_ETSI_11_11_FILE(byte[] headerIn) {
            _header = new byte[13 + headerIn[12]];
            Array.Copy(headerIn, 0, _header, 0, 13 + headerIn[12]);
        }
        
        /// <summary>
        /// Builds a content-only instance, so _header is null and every header-based property
        /// throws.
        /// </summary>
        public SIM_ETSI_11_11_FILE(byte[] dataIn, int offset, int size) {
            _data = new byte[size];
            Array.Copy(dataIn, offset, _data, 0, size);
        }

        public byte[] Header {
            get { return _header; }
        }

        internal override byte[] Data {
            get { return _data; }
        }

        internal override int FileSize {
            get { return ConvertBits.TwoBytes2Int(_header[2],
														_header[2 + 1]); }
        }

        /// <summary>
        /// Bytes 4 and 5 are rendered as a hex string through ConvertBits.HexBytes2HexString.
        /// </summary>
        public string FileId {
            get {
                byte[] l_file_id = new byte[2];
                l_file_id[0] = _header[4];
                l_file_id[1] = _header[5];

                return ConvertBits.HexBytes2HexString(l_file_id);
            }
        }

        public FileType FileType {
            get { return (FileType) _header[6]; }
        }

        public int LengthOfFollowingData {
            get { return _header[12]; }
        }

        /// <summary>
        /// Byte 13 means the structure only for an EF. For a DF or MF the same byte holds the
        /// characteristics bits that FileCharClockStop and FileCharCHV1 decode.
        /// </summary>
        public FileStructure FileStructure {

            get {
                if (FileType == FileType.EF)
                    return (FileStructure) _header[13];
                else
                    return FileStructure.NA;
            }
        }

        /// <summary>
        /// Byte 8 packs two conditions: the high nibble is Read and the low nibble is Update.
        /// </summary>
        public FileAccessConditions Read {
            get {
                if (FileType == FileType.EF)
                    return (FileAccessConditions) ConvertBits.MSNibble(_header[8]);
                else
                    return FileAccessConditions.NA;
            }
        }

        public FileAccessConditions Update {
            get {
                if (FileType == FileType.EF)
                    return (FileAccessConditions) ConvertBits.LSNibble(_header[8]);
                else
                    return FileAccessConditions.NA;
            }
        }

        /// <summary>
        /// Byte 9 supplies Increase from its high nibble only.
        /// </summary>
        public FileAccessConditions Increase {    // only for EF
            get {
                if (FileType == FileType.EF)
                    return (FileAccessConditions)ConvertBits.MSNibble(_header[8 + 1]);
                else
                    return FileAccessConditions.NA;
            }
        }

        /// <summary>
        /// Byte 10 packs Rehabilitate in its high nibble and Invalidate in its low nibble.
        /// </summary>
        public FileAccessConditions Rehabilitate {
            get {
                if (FileType == FileType.EF)
                    return (FileAccessConditions) ConvertBits.MSNibble(_header[8 + 2]);
                else
                    return FileAccessConditions.NA;
            }
        }

        public FileAccessConditions Invalidate {
            get {
                if ( FileType == FileType.EF )
                    return (FileAccessConditions)ConvertBits.LSNibble(_header[8 + 2]);
                else
                    return FileAccessConditions.NA;
            }
        }

        /// <summary>
        /// Only the two lowest bits of byte 11 count, so the value ranges from 0 to 3.
        /// </summary>
        public FileStatus FileStatus {
            get {
                if (FileType == FileType.EF)
                    return (FileStatus)(_header[11] & 0x03);
                else
                    return FileStatus.NA;
            }
        }

        internal override int FileLengthOfRecord { // return < 0 if value not applicable (case: transparent EF, DF or MF)
            get {
                // Byte 14 is a record length only for linear fixed or cyclic EFs. For a DF or MF
                // the same byte is the child DF count.
                if (FileType == FileType.EF) {
                    if (
                        FileStructure == FileStructure.LINEAR_FIXED
                        || FileStructure == FileStructure.CYCLIC
                    ) 
                        return _header[14];
                }
                return -1;
            }
        }

        public FileCharClockStop FileCharClockStop {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF) {
                    // Bits 0, 2 and 3 of byte 13 are packed into a 3-bit value: bit 0 stays in
                    // place and bits 2 and 3 shift down by one. For example, 0x0D gives 1 + 2 + 4
                    // = 7.
                    return (FileCharClockStop)(
												( _header[13] & 0x01)
												+ ((_header[13] & (0x01 << 2)) >> 1)
												+ ((_header[13] & (0x01 << 3)) >> 1)
												);
                }
                else
                    return FileCharClockStop.NA;
            }
        }
    
        public FileCharCHV1 FileCharCHV1 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF) {
                    // Bit 7 of byte 13 is moved down to give 0 or 1.
                    return (FileCharCHV1) ((_header[13] & (0x01 << 7)) >> 7);
                }
                else
                    return FileCharCHV1.NA;
            }
        }

        /// <summary>
        /// Bytes 14, 15 and 16 hold the counts of child DFs, child EFs and codes.
        /// </summary>
        public int NumberOfDirectChildDFs {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[14];
                else
                    return -1;
            }
        }

        public int NumberOfDirectChildEFs {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[15];
                else
                    return -1;
            }
        }

        public int NumberOfCodes {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[16];
                else
                    return -1;
            }
        }

        /// <summary>
        /// Bit 7 is kept in place, so the status value is 0 or 0x80. Bytes 18 to 21 exist only when
        /// the header is at least 22 bytes long; a shorter DF header throws here.
        /// </summary>
        public CodeStatus CodeStatusCHV1 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return (CodeStatus)(_header[18] & 0x80);
                else
                    return CodeStatus.NA;
            }
        }

        /// <summary>
        /// The low nibble gives a remaining count from 0 to 15. For example, byte 18 = 0x83 gives a
        /// status of 0x80 and a count of 3.
        /// </summary>
        public int FalseRepresentationsRemainingCHV1 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[18] & 0x0F;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Byte 19 holds the unblock entry for CHV1 and uses the same bit layout as byte 18.
        /// </summary>
        public CodeStatus CodeStatusUnblockCHV1 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return (CodeStatus)(_header[19] & 0x80);
                else
                    return CodeStatus.NA;
            }
        }

        public int FalseRepresentationsRemainingUnblockCHV1 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[19] & 0x0F;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Byte 20 holds CHV2 and byte 21 holds its unblock entry, with the same layout as bytes 18
        /// and 19.
        /// </summary>
        public CodeStatus CodeStatusCHV2 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return (CodeStatus)(_header[20] & 0x80);
                else
                    return CodeStatus.NA;
            }
        }

        public int FalseRepresentationsRemainingCHV2 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[20] & 0x0F;
                else
                    return -1;
            }
        }

        public CodeStatus CodeStatusUnblockCHV2 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return (CodeStatus)(_header[21] & 0x80);
                else
                    return CodeStatus.NA;
            }
        }

        public int FalseRepresentationsRemainingUnblockCHV2 {
            get {
                if (FileType == FileType.DF || FileType == FileType.MF)
                    return _header[21] & 0x0F;
                else
                    return -1;
            }
        }
	}
}
