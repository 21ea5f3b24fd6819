using System;
using TULP2G.Output;
using TULP2G.Toolkit;

namespace TULP2G.Protocol
{
	/// <summary>
	/// The GSM response to SELECT (GSM 11.11, 9.2.1): file size, identifier, type, access
	/// conditions, status and, for an EF, structure and record length; for a DF or the MF its
	/// characteristics and CHV statuses.
	/// </summary>
	public class SimSelectFileResponse : ISelectFileResponse
	{
		private byte[] _value;

		public SimSelectFileResponse(byte[] value)
		{
			_value = value;
		}

		/// <summary>
		/// 1: MF, 2: DF, 4: EF.
		/// </summary>
		public byte FileType { get { return _value[6]; } }

		/// <summary>
		/// For an EF: 0 transparent, 1 linear fixed, 3 cyclic.
		/// </summary>
		public byte Structure { get { return _value[13]; } }

		/// <summary>
		/// Whether CHV1 is enabled (a DF or the MF: bit 8 of its characteristics is 0).
		/// </summary>
		public bool Chv1Enabled { get { return (_value[13] & 0x80) == 0; } }

		/// <summary>
		/// The false presentations CHV1 (or, with unblock, UNBLOCK CHV1) has left.
		/// </summary>
		public int Chv1TriesLeft(bool unblock)
		{
			return _value[unblock ? 19 : 18] & 0x0F;
		}

		public int FileSize { get { return ConvertBits.TwoBytes2Int(_value[2], _value[3]); } }
		public int RecordLength { get { return _value.Length > 14 ? _value[14] : 0; } }
		public byte[] FileIdentifier { get { return new byte[] { _value[4], _value[5] }; } }
		public byte[] Value { get { return _value; } }

		/// <summary>
		/// An EF whose status has bit 1 clear is invalidated.
		/// </summary>
		public FileStatus FileStatus
		{
			get { return FileType == 4 && (_value[11] & 0x01) == 0 ? FileStatus.NotActivated : FileStatus.Activated; }
		}
	}

	/// <summary>
	/// Provides access to the files of a GSM SIM (class A0, GSM 11.11), as Usim does for a USIM.
	/// </summary>
	public class GsmSim : Uicc
	{
		internal GsmSim(Uicc uicc) : base(uicc)
		{
		}

		public GsmSim()
		{
		}

		public override string DataType { get { return "SIM_ETSI_11_11_FILE"; } }

		/// <summary>
		/// The UICC files and those of DF-TELECOM.
		/// </summary>
		protected override void CreateFileList()
		{
			base.CreateFileList();
			AddToUiccFiles("DFTELECOM", "3F00/7F10");
			AddToUiccFiles("EFADN", "3F00/7F10/6F3A");
			AddToUiccFiles("EFFDN", "3F00/7F10/6F3B");
			AddToUiccFiles("EFSMS", "3F00/7F10/6F3C");
			AddToUiccFiles("EFCCP", "3F00/7F10/6F3D");
			AddToUiccFiles("EFMSISDN", "3F00/7F10/6F40");
			AddToUiccFiles("EFSMSP", "3F00/7F10/6F42");
			AddToUiccFiles("EFSMSS", "3F00/7F10/6F43");
			AddToUiccFiles("EFLND", "3F00/7F10/6F44");
			AddToUiccFiles("EFSDN", "3F00/7F10/6F49");
			AddToUiccFiles("EFEXT1", "3F00/7F10/6F4A");
			AddToUiccFiles("EFEXT2", "3F00/7F10/6F4B");
			AddToUiccFiles("EFEXT3", "3F00/7F10/6F4C");
			AddToUiccFiles("EFBDN", "3F00/7F10/6F4D");
			AddToUiccFiles("EFEXT4", "3F00/7F10/6F4E");
		}

		protected override byte GetClassByte(Ins instruction)
		{
			return 0xA0;
		}

		/// <summary>
		/// Sends an APDU and returns the answer, the status word last.
		/// </summary>
		private byte[] Transmit(byte[] command, int expected)
		{
			byte[] response = new byte[expected + 2];
			_communicationPlugin.Send(command);
			_communicationPlugin.Receive(ref response, expected + 2);
			return response;
		}

		/// <summary>
		/// Selects a file (answer 9Fxx) and gets its response with GET RESPONSE; a DF or the MF
		/// becomes the current DF.
		/// </summary>
		public override void SelectFile(byte[] fileId, ref ISelectFileResponse selectFileResponse)
		{
			byte[] sw = Transmit(new byte[] { 0xA0, (byte)Ins.SelectFile, 0x00, 0x00, 0x02, fileId[0], fileId[1] }, 0);
			if (sw[0] != 0x9F)
			{
				UmtsStatusConditionDescription sce = UmtsStatusConditionDescription.Parse(Framework, sw);
				throw new UmtsSimProtocolException("TULP2G.Protocol.SIM.SelectionError", sce.Message + "; File ID=" + ConvertBits.HexBytes2HexString(fileId), sce.ErrorClass, sce.ErrorSeverity, sw);
			}
			byte[] response = Transmit(new byte[] { 0xA0, (byte)Ins.GetResponse, 0x00, 0x00, sw[1] }, sw[1]);
			byte[] value = new byte[response.Length - 2];
			Array.Copy(response, value, value.Length);
			SimSelectFileResponse simResponse = new SimSelectFileResponse(value);
			if (simResponse.FileType != 4)
				CurrentDf = simResponse.FileIdentifier;
			selectFileResponse = simResponse;
		}

		protected override bool FileExists(byte[] fileId)
		{
			try
			{
				ISelectFileResponse response = null;
				SelectFile(fileId, ref response);
				return true;
			}
			catch (UmtsSimProtocolException ex)
			{
				if (ex.Severity == ErrorSeverity.CommandCanceled)
					throw;
				return false;
			}
		}

		/// <summary>
		/// Reads an EF as its structure is, and writes it with its header; a DF or the MF gives its
		/// header alone. A file that cannot be read is left out.
		/// </summary>
		protected override void ReadFile(Progress progress, string fileId, ref byte[] fileData, ref byte[] fileHeader, DeviceHash deviceHash)
		{
			try
			{
				ISelectFileResponse selectFileResponse = null;
				SelectFile(fileId, ref selectFileResponse);
				SimSelectFileResponse response = (SimSelectFileResponse)selectFileResponse;
				fileHeader = CreateFileHeader(fileId, response);
				string statusMessage = progress.StatusMessage;
				if (response.FileType == 4)
				{
					switch (response.Structure)
					{
						case 0:
							ReadTransparantFile(fileId, ref fileData, response.FileSize, (byte)response.RecordLength);
							break;
						case 1:
							ReadLinearFixedFile(progress, fileId, ref fileData, statusMessage, response.FileSize, (byte)response.RecordLength);
							break;
						case 3:
							ReadCyclicFile(progress, fileId, ref fileData, statusMessage, response.FileSize, (byte)response.RecordLength);
							break;
					}
				}
				WriteData(fileId, fileHeader, fileData, deviceHash);
			}
			catch (FrameworkException fex)
			{
				if (fex.Severity == ErrorSeverity.CommandCanceled)
					throw;
			}
		}

		/// <summary>
		/// VERIFY CHV1 with the PIN (padded with FF); true when the card accepts it.
		/// </summary>
		public bool VerifyChv1(byte[] pin)
		{
			byte[] command = new byte[13] { 0xA0, (byte)Ins.Verify, 0x00, 0x01, 0x08, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
			Array.Copy(pin, 0, command, 5, Math.Min(8, pin.Length));
			return Transmit(command, 0)[0] == 0x90;
		}

		/// <summary>
		/// UNBLOCK CHV1 with the unblock key and the new PIN; true when the card accepts them.
		/// </summary>
		public bool UnblockChv1(byte[] unblockKey, byte[] newPin)
		{
			byte[] command = new byte[21];
			byte[] header = new byte[] { 0xA0, (byte)Ins.UnblockPin, 0x00, 0x00, 0x10 };
			header.CopyTo(command, 0);
			for (int i = 5; i < 21; i++)
				command[i] = 0xFF;
			Array.Copy(unblockKey, 0, command, 5, Math.Min(8, unblockKey.Length));
			Array.Copy(newPin, 0, command, 13, Math.Min(8, newPin.Length));
			return Transmit(command, 0)[0] == 0x90;
		}
	}
}
