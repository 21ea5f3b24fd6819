/*
 * Declares internal enumerations for the conversion code; six of the eight reserve 255 as an NA
 * value outside their regular range.
 */
namespace TULP2G.Conversion
{
	internal enum CodeStatus
	{
		NOT_INITIALISED = 0,
		INITIALISED = 128,
		NA = 255
	}
	internal enum Ext1FileRecordType : byte
	{
		Unknown = 0,
		CalledPartySubAddress = 1,
		AdditionalData = 2
	}
	internal enum FileAccessConditions
	{
		ALW,
		CHV1,
		CHV2,
		RFU,
		ADM1,
		ADM2,
		ADM3,
		ADM4,
		ADM5,
		ADM6,
		ADM7,
		ADM8,
		ADM9,
		ADM10,
		ADM11,
		NEV,
		NA = 255
	}
	internal enum FileCharCHV1
	{
		ENABLED,
		DISABLED,
		NA = 255
	}
	internal enum FileCharClockStop
	{
		/// <summary>
		/// Allowed members have odd values (1, 3, 5) and not-allowed members even ones (0, 2, 4),
		/// so the lowest bit separates the groups.
		/// </summary>
		ALLOWED_NO_PREFERRED_LEVEL = 1,
		ALLOWED_HIGH_LEVEL_PREFERRED = 3,
		ALLOWED_LOW_LEVEL_PREFERRED = 5,
		NOT_ALLOWED = 0,
		NOT_ALLOWED_UNLESS_AT_LOW_LEVEL = 4,
		NOT_ALLOWED_UNLESS_AT_HIGH_LEVEL = 2,
		NA = 255
	}
	internal enum FileStatus
	{
		INVALIDATED_NOT_READABLE_OR_UPDATABLE,
		NOT_INVALIDATED_NOT_READABLE_OR_UPDATABLE,
		INVALIDATED_READABLE_OR_UPDATABLE,
		NOT_INVALIDATED_READABLE_OR_UPDATABLE,
		NA = 255
	}
	internal enum FileStructure
	{
		/// <summary>
		/// TRANSPARANT takes the implicit value 0; value 2 has no member.
		/// </summary>
		TRANSPARANT,
		LINEAR_FIXED = 1,
		CYCLIC = 3,
		NA = 255
	}
	internal enum FileType
	{
		RFU,
		MF,
		DF,
		EF = 4
	}
}
