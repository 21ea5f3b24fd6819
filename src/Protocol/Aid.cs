using System;
using TULP2G.Output;
using TULP2G.Toolkit;

namespace TULP2G.Protocol
{

	/// <summary>
	/// Holds one application identifier from EF-DIR or a SELECT response; RID, application code and
	/// PIX are derived from the raw value on first use and cached.
	/// </summary>
	public class Aid
	{
		/// <summary>[10.3.1.2 / TS 131 102 Annex E.2] RID is 5 bytes long.</summary>
		private const byte ridLength = 5;

		/// <summary>The actual AID value read from the IC-Card's USIM application (refer to §10.3.1 of TS 131 102).
		/// <para>The AID is a string of 9 to 16 bytes. The first five bytes identify the resource provider (RID), and the remaining eleven bytes are allocated by the resource provider itself.</para>
		/// </summary>
		private byte[] _aid;
		private string _applicationLabel;
		private Rid _rid;
		private byte[] _pix;
		private ApplicationCode _applicationCode = ApplicationCode.Unknown;


		/// <summary>The actual AID value read from the IC-Card's USIM application (refer to §10.3.1 of TS 131 102).
		/// <para>The AID is a string of 9 to 16 bytes. The first five bytes identify the resource provider (RID), and the remaining eleven bytes are allocated by the resource provider itself.</para>
		/// </summary>
		public byte[] Value { get { return _aid; } }

		/// <summary>[TS 102 565 v6.15.0: 7.3]<para>RID is allocated by ETSI and its value can be queried at the ETSI's webpage: http://portal.etsi.org/cgi-bin/etsi_web_applications/4xx_sk_call_center.pl</para></summary>
		public Rid Rid
		{
			get
			{
				// Unknown doubles as "not yet computed", so a RID that fails to map is retried on
				// every read; without a Value it stays Unknown.
				if (_rid == Rid.Unknown && _aid != null)
				{
					try
					{
						// The first five bytes are packed big-endian into a long, e.g. A0 00 00 00
						// 87 gives 0xA000000087, which does not fit in an int.
						_rid = (Rid)(bytesToLongEnum(typeof(Rid), _aid, 0, Aid.ridLength));
					}
					catch (FrameworkException ex)
					{
						// Only critical errors propagate; an unlisted RID leaves the property at
						// Unknown.
						if (ex.Severity == ErrorSeverity.Critical) throw;
					}
				}
				return _rid;
			}
		}
		/// <summary>[TS 102 565 v6.15.0: 7.3]<para>Application Code is allocated by RID provider and its value can be queried at the RID provider's webpage.</para></summary>
		public ApplicationCode ApplicationCode
		{
			get
			{
				// As with Rid, Unknown means "not yet resolved", so an unmapped code is recomputed
				// on each access; without a Value it stays Unknown.
				if (_applicationCode == ApplicationCode.Unknown && _aid != null)
				{
					try
					{
						// The application code is the first two PIX bytes, i.e. AID bytes 5 and 6,
						// read big-endian.
						_applicationCode = (ApplicationCode)(bytesToEnum(typeof(ApplicationCode), Pix, 0, 2));
					}
					catch(FrameworkException ex)
					{
						if (ex.Severity == ErrorSeverity.Critical) throw;
					}
				}
				return _applicationCode;
			}
		}
		/// <summary>[TS 102 565 v6.15.0: 7.3]<para>PIX stands for Proprietary Information for Application Provider.</para></summary>
		public byte[] Pix
		{
			get
			{
				if (_pix == null)
				{
					// Get PIX plus RFU bytes
					byte pixLength = (byte)(_aid.Length - Aid.ridLength);
					// An AID of 16 bytes gives an 11-byte PIX; Value must be set and at least five
					// bytes long, or this throws.
					_pix = new byte[pixLength];
					for (byte i = Aid.ridLength, k = 0; k < pixLength; i++, k++)
						_pix[k] = _aid[i];
				}
				return _pix;
			}
		}
		/// <summary>Letters and symbols that identify the application that defines the value of the AID. Usually used by the manufacturer to identify their own application.</summary>
		public string ApplicationLabel
		{
			get
			{
				return _applicationLabel;
			}
		}


		/// <summary>Parses binary data and returns the corresponding SIM Application Identifier object.</summary>
		/// <param name="data">Raw response data from SELECT FILE command, or any record of EF-DIR file.</param>
		/// <exception cref="FrameworkException">Thrown in the event that the first element of raw data is not equal to 0x61, or the third element of raw data is not equal to 0x4F. Reason: inavlid response from command</exception>
		public static Aid Parse(byte[] data)
		{
			// A fresh instance has a null Value, so Pix throws until Parse fills it.
			Aid aidResponse = new Aid();
			aidResponse._rid = Rid.Unknown;
			// Inputs shorter than four bytes hold no AID length byte; the result keeps a null
			// Value, and its Rid and ApplicationCode are Unknown.
			if (data.Length < 4)
			{
				// rid and apllicatin code unknown
				return aidResponse;
			}
			// [8.7, TS 102 221]
			if (data[0] != 0x61)
				throw new FrameworkException("TULP2G.Protocol.SIM.ParseAidError.FirstElementNotCorrect", "Value of first element in data to parse (aka Application Template Tag) should be equal to 0x61; actual value is: " + data[0].ToString("X2"), ErrorClass.Protocol, ErrorSeverity.Warning);
			// [8.7, TS 102 221]
			if (data[2] != 0x4F)
				throw new FrameworkException("TULP2G.Protocol.SIM.ParseAidError.ThirdElementNotCorrect", "Value of third element in data to parse (aka Application Identifier Tag) should be equal to 0x4F; actual value is: " + data[2].ToString("X2"), ErrorClass.Protocol, ErrorSeverity.Warning);
			// The declared length is trusted; a length longer than the remaining data throws
			// IndexOutOfRangeException in the copy below.
			byte aidLength = data[3];
			aidResponse._aid = new byte[aidLength];
			int i = 4;
			for (byte e = 0; e < aidLength; e++, i++)
			{
				aidResponse._aid[e] = data[i];
			}

			// if app. label is there then get it
			byte appTempLength = (byte)(data[3] + 4);
			// Index arithmetic is byte-sized: tag 0x50 is expected right after the AID, e.g. AID
			// length 16 gives tag at 20, length at 21, label from 22.
			byte appLabelLength = (byte)(appTempLength + 1);
			byte appLabelStart = (byte)(appTempLength+2);
			// Only the label's first byte is bounds-checked; its length byte is trusted for the
			// copy.
			if ((appLabelStart < data.Length) && (data[appTempLength]==0x50))
			{
				byte length = data[appLabelLength];
				byte[] appLabel = new byte[length];
				for (byte i0 = 0; i0 < length; i0++)
				{
					appLabel[i0] = data[appLabelStart++];
				}
				aidResponse._applicationLabel = ConvertBits.GSMToUnicode(appLabel);
			}
			return aidResponse;
		}

		/// <summary>
		/// Folds bytes big-endian into an int, so at most four bytes are meaningful; throws an
		/// Info-severity error if the value is not a defined member.
		/// </summary>
		private int bytesToEnum(Type enumType, byte[] bytes, byte startIndex, byte numberOfBytes)
		{
			int result = 0;
			for (byte a = 0; a < numberOfBytes; a++)
			{
				result <<= 8;
				result += bytes[a+startIndex];
			}
			if (!Enum.IsDefined(enumType, result))
				throw new FrameworkException("TULP2G.Protocol.SIM.ConversionToEnumError", "unknown enumeration value of '" + result + "' for enum '" + enumType + "'", ErrorClass.Protocol, ErrorSeverity.Info);
			return result;
		}

		/// <summary>
		/// Long variant of bytesToEnum, needed for the five-byte RID.
		/// </summary>
		private long bytesToLongEnum(Type enumType, byte[] bytes, byte startIndex, byte numberOfBytes)
		{
			long result = 0;
			for (byte a = 0; a < numberOfBytes; a++)
			{
				result <<= 8;
				result += bytes[a+startIndex];
			}
			if (!Enum.IsDefined(enumType, result))
				throw new FrameworkException("TULP2G.Protocol.SIM.ConversionToLongEnumError", "Unknown enumeration value of '" + result + "' for enum '" + enumType + "'", ErrorClass.Protocol, ErrorSeverity.Info);
			return result;
		}
	}
}
