using System;
using System.Globalization;
using System.Text;

namespace TULP2G.Toolkit
{
	/// <summary>
	/// Conversions of bytes, hex strings, nibbles, BCD digits and the GSM alphabet.
	/// </summary>
	public class ConvertBits
	{
		/// <summary>
		/// The extended BCD digits by nibble (GSM 11.11): 0-9, *, #, the DTMF pause p, the wild
		/// value w, the expansion e, and nothing for the F filler.
		/// </summary>
		public static string[] ExtBCDDec = new string[] {
			"0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "#", "p", "w", "e", "" };

		/// <summary>
		/// The GSM 03.38 default alphabet by septet; the escape 0x1B shows as a space.
		/// </summary>
		private const string GsmAlphabet =
			"@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u00A0ÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
			"¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

		/// <summary>
		/// The GSM 03.38 extension table: the septets that may follow the escape, and their
		/// characters.
		/// </summary>
		private const string GsmExtensionCodes = "\x0A\x14\x28\x29\x2F\x3C\x3D\x3E\x40\x65";
		private const string GsmExtension = "\f^{}\\[~]|€";

		public static int TwoBytes2Int(byte msb, byte lsb)
		{
			return (msb << 8) | lsb;
		}

		public static void Int2TwoBytes(ref byte msb, ref byte lsb, int value)
		{
			msb = (byte)((value >> 8) & 0xFF);
			lsb = (byte)(value & 0xFF);
		}

		public static byte MSNibble(byte b)
		{
			return (byte)((b >> 4) & 0x0F);
		}

		public static byte LSNibble(byte b)
		{
			return (byte)(b & 0x0F);
		}

		/// <summary>
		/// "0A1B..." in upper case, two digits a byte.
		/// </summary>
		public static string HexBytes2HexString(byte[] bytes)
		{
			StringBuilder hex = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				hex.Append(b.ToString("X2"));
			return hex.ToString();
		}

		/// <summary>
		/// The bytes of a string of hex digit pairs.
		/// </summary>
		public static byte[] HexString2HexBytes(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return bytes;
		}

		/// <summary>
		/// Unicode text of GSM default-alphabet septets, one a byte, with the extension table after
		/// an escape. An 0xFF byte is padding and ends the text.
		/// </summary>
		public static string GSMToUnicode(byte[] gsm)
		{
			StringBuilder text = new StringBuilder(gsm.Length);
			for (int i = 0; i < gsm.Length && gsm[i] != 0xFF; i++)
			{
				if (gsm[i] == 0x1B && i + 1 < gsm.Length)
				{
					int ext = GsmExtensionCodes.IndexOf((char)gsm[i + 1]);
					if (ext >= 0)
					{
						text.Append(GsmExtension[ext]);
						i++;
						continue;
					}
				}
				text.Append(GsmAlphabet[gsm[i] & 0x7F]);
			}
			return text.ToString();
		}

		/// <summary>
		/// Unpacks GSM 7-bit packed septets (GSM 03.38) and gives their Unicode text.
		/// </summary>
		/// <param name="packed">The packed octets.</param>
		/// <param name="numberOfChars">The number of septets to unpack, as far as the octets go.</param>
		public static string UnCompresAscii7(byte[] packed, int numberOfChars)
		{
			int count = Math.Min(numberOfChars, packed.Length * 8 / 7);
			byte[] septets = new byte[count];
			for (int i = 0; i < count; i++)
			{
				int bit = i * 7;
				int value = packed[bit / 8] >> (bit % 8);
				if (bit % 8 > 1 && bit / 8 + 1 < packed.Length)
					value |= packed[bit / 8 + 1] << (8 - bit % 8);
				septets[i] = (byte)(value & 0x7F);
			}
			return GSMToUnicode(septets);
		}

		/// <summary>
		/// True when every character is printable ASCII or a line break.
		/// </summary>
		public static bool IsPrintableASCII(string s)
		{
			foreach (char c in s)
			{
				if ((c < 0x20 || c > 0x7E) && c != '\r' && c != '\n')
					return false;
			}
			return true;
		}

		/// <summary>
		/// A readable view of raw bytes: their text when they are UCS2 (UTF-16 big endian; a last
		/// odd byte and trailing nulls left out) of printable characters, else their hex digits,
		/// a space between bytes.
		/// </summary>
		public static string ViewHex(byte[] bytes)
		{
			string text = Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length & ~1).TrimEnd('\0');
			bool printable = text.Length > 0;
			foreach (char c in text)
			{
				UnicodeCategory category = char.GetUnicodeCategory(c);
				if ((char.IsControl(c) && c != '\r' && c != '\n') || category == UnicodeCategory.Surrogate
					|| category == UnicodeCategory.PrivateUse || category == UnicodeCategory.OtherNotAssigned)
					printable = false;
			}
			return printable ? text : BitConverter.ToString(bytes).Replace("-", " ");
		}

		/// <summary>
		/// Decodes a vCard or vCalendar value: QUOTED-PRINTABLE or BASE64 bytes read in the
		/// charset (a name such as UTF-8, or a code page number such as 1256; UTF-8 when none is
		/// given). A value of another encoding is returned as it is.
		/// </summary>
		public static string DecodedData(string charset, string encoding, string data)
		{
			byte[] bytes;
			switch (encoding.ToUpper())
			{
				case "QUOTED-PRINTABLE":
					bytes = new byte[data.Length];
					int n = 0;
					for (int i = 0; i < data.Length; i++)
					{
						if (data[i] == '=' && data.Substring(i + 1).StartsWith("\r\n", StringComparison.Ordinal))
							i += 2;
						else if (data[i] == '=' && i + 2 < data.Length && Uri.IsHexDigit(data[i + 1]) && Uri.IsHexDigit(data[i + 2]))
						{
							bytes[n++] = Convert.ToByte(data.Substring(i + 1, 2), 16);
							i += 2;
						}
						else
							bytes[n++] = (byte)data[i];
					}
					Array.Resize(ref bytes, n);
					break;
				case "BASE64":
				case "B":
					bytes = Convert.FromBase64String(data);
					break;
				default:
					return data;
			}

			Encoding codec;
			int codePage;
			try
			{
				if (charset.Length == 0)
					codec = Encoding.UTF8;
				else if (int.TryParse(charset, out codePage))
					codec = Encoding.GetEncoding(codePage);
				else
					codec = Encoding.GetEncoding(charset);
			}
			catch (Exception)
			{
				codec = Encoding.GetEncoding("ISO-8859-1");
			}
			return codec.GetString(bytes);
		}
	}
}
