using System;
using System.Collections.Generic;

namespace TULP2G.Protocol
{
	/// <summary>
	/// The files of a phonebook, by the tags of EF-PBR (TS 31.102, 4.4.2.1).
	/// </summary>
	public enum PhonebookFileKind
	{
		AdnFile,
		Ext1File,
		EmailFile,
		IapFile,
		SneFile,
		AnrFile,
		AasFile,
		GrpFile,
		GasFile,
		PbcFile
	}

	/// <summary>
	/// How a phonebook file is linked to EF-ADN: Type 1 (tag A8, record for record; also Type 3,
	/// tag AA, reached by its own references) or Type 2 (tag A9, through EF-IAP).
	/// </summary>
	public enum PhonebookFileType
	{
		GlobalFile,
		LocalFile
	}

	/// <summary>
	/// One file of a phonebook: its identifier and kind, and once read its header and data.
	/// </summary>
	[Serializable]
	public class PhonebookFile
	{
		private byte[] _fid;
		private PhonebookFileKind _kind;
		private byte[] _fileData;
		private byte[] _fileHeader;

		public PhonebookFile(PhonebookFileKind kind, byte[] fid)
		{
			_kind = kind;
			_fid = fid;
		}

		public byte[] Fid { get { return _fid; } }
		public PhonebookFileKind PhonebookFileKind { get { return _kind; } }
		public byte[] FileData { get { return _fileData; } set { _fileData = value; } }
		public byte[] FileHeader { get { return _fileHeader; } set { _fileHeader = value; } }
	}

	/// <summary>
	/// One phonebook: the files one EF-PBR record names, with their types.
	/// </summary>
	[Serializable]
	public class Phonebook
	{
		/// <summary>
		/// The file kinds by their tags C0 to CA; UID (C9) is not read.
		/// </summary>
		private static readonly Dictionary<byte, PhonebookFileKind> Kinds = new Dictionary<byte, PhonebookFileKind>() {
			{ 0xC0, PhonebookFileKind.AdnFile }, { 0xC1, PhonebookFileKind.IapFile }, { 0xC2, PhonebookFileKind.Ext1File },
			{ 0xC3, PhonebookFileKind.SneFile }, { 0xC4, PhonebookFileKind.AnrFile }, { 0xC5, PhonebookFileKind.PbcFile },
			{ 0xC6, PhonebookFileKind.GrpFile }, { 0xC7, PhonebookFileKind.AasFile }, { 0xC8, PhonebookFileKind.GasFile },
			{ 0xCA, PhonebookFileKind.EmailFile } };

		private List<PhonebookFile> _files = new List<PhonebookFile>();
		private Dictionary<PhonebookFileKind, PhonebookFileType> _types = new Dictionary<PhonebookFileKind, PhonebookFileType>();
		private List<PhonebookFileKind> _type2Order = new List<PhonebookFileKind>();

		/// <summary>
		/// Parses an EF-PBR record: constructed A8, A9 and AA objects, each holding file tags with
		/// the file identifier (and a short file identifier). The record is copied, not kept.
		/// </summary>
		public static Phonebook Parse(byte[] pbrRecord)
		{
			Phonebook phonebook = new Phonebook();
			for (int i = 0; i + 1 < pbrRecord.Length && pbrRecord[i] != 0xFF; i += 2 + pbrRecord[i + 1])
			{
				PhonebookFileType type = pbrRecord[i] == 0xA9 ? PhonebookFileType.LocalFile : PhonebookFileType.GlobalFile;
				int end = Math.Min(pbrRecord.Length, i + 2 + pbrRecord[i + 1]);
				for (int j = i + 2; j + 3 < end; j += 2 + pbrRecord[j + 1])
				{
					PhonebookFileKind kind;
					if (!Kinds.TryGetValue(pbrRecord[j], out kind) || pbrRecord[j + 1] < 2)
						continue;
					phonebook._files.Add(new PhonebookFile(kind, new byte[] { pbrRecord[j + 2], pbrRecord[j + 3] }));
					if (!phonebook._types.ContainsKey(kind))
						phonebook._types.Add(kind, type);
					if (type == PhonebookFileType.LocalFile)
						phonebook._type2Order.Add(kind);
				}
			}
			return phonebook;
		}

		public List<PhonebookFile> PhonebookFiles { get { return _files; } }

		/// <summary>
		/// The Type 2 files in the order of their tags, which is the order of their record
		/// numbers in an EF-IAP record.
		/// </summary>
		public List<PhonebookFileKind> Type2Files { get { return _type2Order; } }

		public PhonebookFileType GetPhonebookFileType(PhonebookFileKind kind)
		{
			PhonebookFileType type;
			return _types.TryGetValue(kind, out type) ? type : PhonebookFileType.GlobalFile;
		}
	}
}
