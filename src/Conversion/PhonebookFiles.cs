using System;
using System.Collections.Generic;
using System.Text;
using TULP2G.Protocol;
using TULP2G.Toolkit;

namespace TULP2G.Conversion
{
	/// <summary>
	/// The codings of the phonebook records (TS 31.102, 4.4.2; TS 51.011 annex B).
	/// </summary>
	static class SimCoding
	{
		/// <summary>
		/// An alpha field: UCS2 (first byte 80), UCS2 on a base half-page (81: one base byte; 82:
		/// two) or the GSM default alphabet, up to the FF filler.
		/// </summary>
		internal static string Alpha(byte[] record, int start, int length)
		{
			if (length <= 0 || start >= record.Length)
				return String.Empty;
			length = Math.Min(length, record.Length - start);
			byte coding = record[start];
			if (coding == 0x80)
			{
				int end = start + 1;
				while (end + 1 < start + length && !(record[end] == 0xFF && record[end + 1] == 0xFF))
					end += 2;
				return Encoding.BigEndianUnicode.GetString(record, start + 1, end - start - 1);
			}
			if ((coding == 0x81 || coding == 0x82) && length > 3)
			{
				int count = record[start + 1];
				int basePointer = coding == 0x81 ? record[start + 2] << 7 : (record[start + 2] << 8) | record[start + 3];
				int first = start + (coding == 0x81 ? 3 : 4);
				StringBuilder text = new StringBuilder();
				for (int i = first; i < first + count && i < start + length; i++)
				{
					if (record[i] < 0x80)
						text.Append(ConvertBits.GSMToUnicode(new byte[] { record[i] }));
					else
						text.Append((char)(basePointer + (record[i] & 0x7F)));
				}
				return text.ToString();
			}
			byte[] gsm = new byte[length];
			Array.Copy(record, start, gsm, 0, length);
			return ConvertBits.GSMToUnicode(gsm);
		}

		/// <summary>
		/// A dialling number: the BCD length (TON/NPI byte included), TON/NPI, then BCD digits,
		/// the F filler left out; an international number gets its "+".
		/// </summary>
		internal static string Number(byte[] record, int start)
		{
			int length = record[start];
			if (length == 0xFF || length < 1)
				return String.Empty;
			StringBuilder number = new StringBuilder();
			if ((record[start + 1] & Constant.TonBits) == Constant.InternationalNumber)
				number.Append("+");
			number.Append(Digits(record, start + 2, Math.Min(length - 1, 10)));
			return number.ToString();
		}

		/// <summary>
		/// BCD digits, low nibble first, up to the F filler.
		/// </summary>
		internal static string Digits(byte[] record, int start, int count)
		{
			StringBuilder digits = new StringBuilder();
			for (int i = start; i < start + count && i < record.Length; i++)
			{
				if (ConvertBits.LSNibble(record[i]) == 0x0F)
					break;
				digits.Append(ConvertBits.ExtBCDDec[ConvertBits.LSNibble(record[i])]);
				if (ConvertBits.MSNibble(record[i]) == 0x0F)
					break;
				digits.Append(ConvertBits.ExtBCDDec[ConvertBits.MSNibble(record[i])]);
			}
			return digits.ToString();
		}

		internal static bool IsEmpty(byte[] record)
		{
			return Array.TrueForAll(record, delegate(byte b) { return b == 0xFF; });
		}
	}

	/// <summary>
	/// EF-ADN: alpha identifier, dialling number, and the EXT1 record that continues it.
	/// </summary>
	class AdnFile
	{
		public string AlphaIdentifier;
		public int RecordNumber;
		public string DiallingNumberSscString;
		public bool HasExtension1;
		public int Extension1Record;

		/// <summary>
		/// The used records; an empty record is left out, the others keep their number.
		/// </summary>
		public static List<AdnFile> Parse(PhonebookFile file)
		{
			List<AdnFile> files = new List<AdnFile>();
			List<byte[]> records = PhonebookParser.GetRecords(file);
			for (int i = 0; i < records.Count; i++)
			{
				byte[] r = records[i];
				if (SimCoding.IsEmpty(r))
					continue;
				int x = r.Length - 14;
				AdnFile adn = new AdnFile();
				adn.RecordNumber = i + 1;
				adn.AlphaIdentifier = SimCoding.Alpha(r, 0, x);
				adn.DiallingNumberSscString = SimCoding.Number(r, x);
				adn.HasExtension1 = r[x + 13] != 0xFF;
				adn.Extension1Record = r[x + 13];
				files.Add(adn);
			}
			return files;
		}
	}

	/// <summary>
	/// EF-EXT1: further digits of a number (record type 2) and the next record of the chain.
	/// </summary>
	class Ext1File
	{
		public string ExtensionData;
		public bool HasNextRecord;
		public int NextRecord;

		public static List<Ext1File> Parse(PhonebookFile file)
		{
			List<Ext1File> files = new List<Ext1File>();
			foreach (byte[] r in PhonebookParser.GetRecords(file))
			{
				Ext1File ext = new Ext1File();
				ext.ExtensionData = (Ext1FileRecordType)r[0] == Ext1FileRecordType.AdditionalData && r[1] != 0xFF
					? SimCoding.Digits(r, 2, Math.Min((int)r[1], 10)) : String.Empty;
				ext.HasNextRecord = r[12] != 0xFF;
				ext.NextRecord = r[12];
				files.Add(ext);
			}
			return files;
		}
	}

	/// <summary>
	/// EF-EMAIL: an e-mail address (a Type 2 record ends with the ADN's SFI and record).
	/// </summary>
	class EmailFile
	{
		public string EmailAddress;

		public static List<EmailFile> Parse(PhonebookFile file)
		{
			return PhonebookParser.GetRecords(file).ConvertAll(delegate(byte[] r) { EmailFile email = new EmailFile(); email.EmailAddress = SimCoding.Alpha(r, 0, r.Length); return email; });
		}
	}

	/// <summary>
	/// EF-IAP: for each Type 2 file of the phonebook, in the order EF-PBR names them, the record
	/// of that file that belongs to the ADN record.
	/// </summary>
	class IapFile
	{
		public Dictionary<PhonebookFileKind, int> IndexAdministration = new Dictionary<PhonebookFileKind, int>();

		public static List<IapFile> Parse(Phonebook phonebook, PhonebookFile file)
		{
			List<IapFile> files = new List<IapFile>();
			foreach (byte[] r in PhonebookParser.GetRecords(file))
			{
				IapFile iap = new IapFile();
				for (int i = 0; i < phonebook.Type2Files.Count && i < r.Length; i++)
				{
					if (r[i] != 0xFF && !iap.IndexAdministration.ContainsKey(phonebook.Type2Files[i]))
						iap.IndexAdministration.Add(phonebook.Type2Files[i], r[i]);
				}
				files.Add(iap);
			}
			return files;
		}
	}

	/// <summary>
	/// EF-SNE: a second name.
	/// </summary>
	class SneFile
	{
		public string SecondName;

		public static List<SneFile> Parse(PhonebookFile file)
		{
			return PhonebookParser.GetRecords(file).ConvertAll(delegate(byte[] r) { SneFile sne = new SneFile(); sne.SecondName = SimCoding.Alpha(r, 0, r.Length); return sne; });
		}
	}

	/// <summary>
	/// EF-ANR: the AAS record of its type, an additional number and its EXT1 record.
	/// </summary>
	class AnrFile
	{
		public string AdditionalNumberSscContents;
		public bool HasExtension1;
		public int Extension1Record;
		public byte AdditionalNumberTypeDescriptionRecordIdentifier;

		public static List<AnrFile> Parse(PhonebookFile file)
		{
			List<AnrFile> files = new List<AnrFile>();
			foreach (byte[] r in PhonebookParser.GetRecords(file))
			{
				AnrFile anr = new AnrFile();
				anr.AdditionalNumberTypeDescriptionRecordIdentifier = r[0];
				anr.AdditionalNumberSscContents = SimCoding.Number(r, 1);
				anr.HasExtension1 = r[14] != 0xFF;
				anr.Extension1Record = r[14];
				files.Add(anr);
			}
			return files;
		}
	}

	/// <summary>
	/// EF-AAS: the text of an additional number type.
	/// </summary>
	class AasFile
	{
		public string AlphaText;

		public static List<AasFile> Parse(PhonebookFile file)
		{
			return PhonebookParser.GetRecords(file).ConvertAll(delegate(byte[] r) { AasFile aas = new AasFile(); aas.AlphaText = SimCoding.Alpha(r, 0, r.Length); return aas; });
		}
	}

	/// <summary>
	/// EF-GAS: the name of a group.
	/// </summary>
	class GasFile
	{
		public string GroupName;

		public static List<GasFile> Parse(PhonebookFile file)
		{
			return PhonebookParser.GetRecords(file).ConvertAll(delegate(byte[] r) { GasFile gas = new GasFile(); gas.GroupName = SimCoding.Alpha(r, 0, r.Length); return gas; });
		}
	}

	/// <summary>
	/// EF-GRP: the GAS records of the groups of the entry.
	/// </summary>
	class GrpFile
	{
		public byte[] GroupNameIdentifier;

		public static List<GrpFile> Parse(PhonebookFile file)
		{
			return PhonebookParser.GetRecords(file).ConvertAll(delegate(byte[] r) { GrpFile grp = new GrpFile(); grp.GroupNameIdentifier = r; return grp; });
		}
	}

	/// <summary>
	/// EF-PBC: the entry control and the hidden information (the application that hides it).
	/// </summary>
	class PbcFile
	{
		public bool IsHiddenEntry;

		public static List<PbcFile> Parse(PhonebookFile file)
		{
			return PhonebookParser.GetRecords(file).ConvertAll(delegate(byte[] r) { PbcFile pbc = new PbcFile(); pbc.IsHiddenEntry = r[1] != 0x00 && r[1] != 0xFF; return pbc; });
		}
	}
}
