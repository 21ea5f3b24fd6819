using System;
using System.Collections.Generic;

namespace TULP2G.Protocol
{
	/// <summary>
	/// The FCP template (tag 62) a USIM gives for a selected file (TS 102 221, 11.1.1.3).
	/// </summary>
	public class UsimSelectFileResponse : ISelectFileResponse
	{
		private byte[] _value;
		private int _fileSize;
		private int _recordLength;
		private int _numberOfRecords;
		private byte[] _fileIdentifier = new byte[2];
		private FileStatus _fileStatus = FileStatus.Activated;
		private UsimFileType _usimFileType = UsimFileType.Unknown;
		private UsimFileStructure _usimFileStructure = UsimFileStructure.Unknown;
		private List<AccessCondition> _keyReferenceValues = new List<AccessCondition>();

		/// <summary>
		/// Parses an FCP template; the status word after it, if any, is left out. Null when the
		/// data holds no template.
		/// </summary>
		public static UsimSelectFileResponse Parse(byte[] data)
		{
			if (data == null || data.Length < 2 || data[0] != 0x62 || data[1] + 2 > data.Length)
				return null;
			UsimSelectFileResponse response = new UsimSelectFileResponse();
			int end = data[1] + 2;
			response._value = new byte[end];
			Array.Copy(data, response._value, end);

			for (int i = 2; i + 1 < end; i += 2 + data[i + 1])
			{
				int v = i + 2;
				int length = data[i + 1];
				switch ((ResponseTag)data[i])
				{
					case ResponseTag.FileDescriptor:
						response.ParseDescriptor(data, v, length);
						break;
					case ResponseTag.FileIdentifier:
						Array.Copy(data, v, response._fileIdentifier, 0, 2);
						break;
					case ResponseTag.FileSize:
						response._fileSize = Number(data, v, length);
						break;
					case ResponseTag.LiveCycleStatusInteger:
						// Operational: 05 or 07 activated, 04 or 06 deactivated.
						if ((data[v] & 0xFD) == 0x05)
							response._fileStatus = FileStatus.Activated;
						else if ((data[v] & 0xFD) == 0x04)
							response._fileStatus = FileStatus.NotActivated;
						break;
					case ResponseTag.PinStatusTemplateDo:
						response.ParsePinStatus(data, v, length);
						break;
				}
			}
			if (response._fileSize == 0)
				response._fileSize = response._recordLength * response._numberOfRecords;
			return response;
		}

		private static int Number(byte[] data, int start, int length)
		{
			int number = 0;
			for (int i = 0; i < length; i++)
				number = (number << 8) | data[start + i];
			return number;
		}

		/// <summary>
		/// The file descriptor byte: type in bits 6 to 4, structure in bits 3 to 1; then, for
		/// records, the record length (two bytes) and the number of records.
		/// </summary>
		private void ParseDescriptor(byte[] data, int v, int length)
		{
			switch ((data[v] >> 3) & 0x07)
			{
				case 0: _usimFileType = UsimFileType.WorkingEf; break;
				case 1: _usimFileType = UsimFileType.InternalEf; break;
				case 7: _usimFileType = UsimFileType.DfOrAdf; break;
				default: _usimFileType = UsimFileType.Rfu; break;
			}
			if (_usimFileType != UsimFileType.DfOrAdf)
			{
				switch (data[v] & 0x07)
				{
					case 0: _usimFileStructure = UsimFileStructure.NoInformationGiven; break;
					case 1: _usimFileStructure = UsimFileStructure.Transparent; break;
					case 2: _usimFileStructure = UsimFileStructure.LinearFixed; break;
					case 6: _usimFileStructure = UsimFileStructure.Cyclic; break;
					default: _usimFileStructure = UsimFileStructure.Rfu; break;
				}
			}
			if (length >= 5)
			{
				_recordLength = Number(data, v + 2, 2);
				_numberOfRecords = data[v + 4];
			}
		}

		/// <summary>
		/// The PIN status template: the PS_DO (90) marks, bit 8 first, which of the key references
		/// (83) that follow are enabled; those are kept.
		/// </summary>
		private void ParsePinStatus(byte[] data, int v, int length)
		{
			byte[] enabled = new byte[0];
			int key = 0;
			for (int i = v; i + 1 < v + length; i += 2 + data[i + 1])
			{
				if (data[i] == 0x90)
				{
					enabled = new byte[data[i + 1]];
					Array.Copy(data, i + 2, enabled, 0, enabled.Length);
				}
				else if (data[i] == 0x83)
				{
					if (key / 8 < enabled.Length && (enabled[key / 8] & (0x80 >> (key % 8))) != 0)
						_keyReferenceValues.Add((AccessCondition)data[i + 2]);
					key++;
				}
			}
		}

		/// <summary>
		/// The enabled PINs (key references) of the PIN status template.
		/// </summary>
		public List<AccessCondition> KeyReferenceValues { get { return _keyReferenceValues; } }
		public UsimFileType UsimFileType { get { return _usimFileType; } }
		public UsimFileStructure UsimFileStructure { get { return _usimFileStructure; } }
		public int NumberOfRecords { get { return _numberOfRecords; } }

		/// <summary>
		/// The size of the file in bytes (for records: their number times their length).
		/// </summary>
		public int FileSize { get { return _fileSize; } }
		public int RecordLength { get { return _recordLength; } }
		public byte[] FileIdentifier { get { return _fileIdentifier; } }
		public byte[] Value { get { return _value; } }
		public FileStatus FileStatus { get { return _fileStatus; } }
	}
}
