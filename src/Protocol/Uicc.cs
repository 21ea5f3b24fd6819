using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using TULP2G.Toolkit;
using TULP2G.Input;
using TULP2G.Output;

using Timer = System.Timers.Timer;

namespace TULP2G.Protocol
{
	#region Uicc
	/// <summary>Common base class for operations on Sim Card and Usim Card</summary>
	[Plugin(PluginTypes.Protocol)]
	public abstract class Uicc
	{

		private const int ChunkSize = 200;
		private const string EfDir = "3F00/2F00";


		#region Abstract Members: DataType; SelectFile; FileExists; ReadFile; ReadAllFiles

		/// <summary>Data type of the returned result from ReadFile.</summary>
		public abstract string DataType { get; }

		/// <summary>Selecting the wanted MF, DF, or EF by it´s id, gives back the data if succesfull otherwise gives back error.</summary>
		public abstract void SelectFile(byte[] fileId, ref ISelectFileResponse selectFileResponse);
		/// <summary>Checks wheter the file exists on the device or not.</summary>
		/// <param name="fileId"><para>fileId is in the format for example: 0x2F05 for a EF and 0x7F20 for a DF.</para><para>In deep files: "MF/somthing/file".</para></param>
		protected abstract bool FileExists(byte[] fileId);
		protected abstract byte GetClassByte(Ins instruction);
		/// <summary>Reads the content of a file into a byte[], and optionally creates the file header.</summary>
		protected abstract void ReadFile(Progress progress, string fileId, ref byte[] fileData, ref byte[] fileHeader, DeviceHash deviceHash);

		#endregion Abstract Members: DataType; SelectFile; FileExists; ReadFile; ReadAllFiles



		private ApplicationType _applicationType;
		/// <summary>Application type that has been selected. (default 2G)</summary>
		public ApplicationType ApplicationType
		{
			get
			{
				return _applicationType;
			}
			set
			{
				_applicationType = value;
			}
		}



		#region Protected Members: CommunicationPlugin; Framework; CurrentDf

		/// <summary>Communication mechanism object that defines connection parameters.</summary>
		protected ICommunicationPlugin _communicationPlugin;
		private int _connectionCount;


		private byte[] _currentDf = { 0x3F, 0x00 };
		protected byte[] CurrentDf
		{
			get
			{
				return _currentDf;
			}
			set
			{
				_currentDf = value;
			}
		}


		private IFrameworkFacade _framework;
		/// <summary>A facade object to the TULP2G framework.</summary>
		public IFrameworkFacade Framework
		{
			protected get
			{
				return _framework;
			}
			set
			{
				_framework = value;
			}
		}

		#endregion Protected Members: CommunicationPlugin; Framework; CurrentDf



		private Hashtable _uiccFiles = new Hashtable();
		/// <summary>The files on the Uicc</summary>
		public Hashtable UiccFiles
		{
			get
			{
				return _uiccFiles;
			}
		}

		/// <summary>Creates the list of Uicc fileIds</summary>
		public Uicc()
		{
			CreateFileList();
		}

		/// <summary>
		/// Copy constructor sharing the source's communication plugin; an open link is reset so the
		/// new instance starts from a fresh card session.
		/// </summary>
		internal Uicc(Uicc uicc)
		{
			// The selected-DF bytes are copied rather than shared, so each instance tracks its own
			// current directory.
			lock(this)
			{
				_applicationType = uicc._applicationType;
				_communicationPlugin = uicc._communicationPlugin;
				if (_communicationPlugin.CurrentStatus == CommunicationStatus.Connected)
				{
					_communicationPlugin.Disconnect();
					_communicationPlugin.Connect();
				}
				_connectionCount = uicc._connectionCount;
				_framework = uicc._framework;
				uicc._currentDf.CopyTo(_currentDf, 0);
				CreateFileList();
				_cardType = uicc._cardType;
			}
		}


		/// <summary>Gives back wheter or not a file exists</summary>
		/// <param name="fileId"><para>fileId is in the format for example: 0x2F05 for a EF and 0x7F20 for a DF.</para><para>In deep files: 3F00/7F20/5F31/5F31/6F3E separated by forward slashes</para></param>
		public bool FileExists(string fileId)
		{
			// Path is split into four-hex-digit components, e.g. "3F00/7F20/6F07".
			string[] array = fileId.Split('/');

			if (array.GetLength(0) > 1)
			{
				byte[] df = ConvertBits.HexString2HexBytes(array[array.GetLength(0) - 2]);
				// Only when the parent DF differs from the current one is the parent path checked
				// first, recursively.
				if (_currentDf[0] != df[0] || _currentDf[1] != df[1])
				{
					// Drops the trailing "/XXXX" (five characters), so every component must be
					// exactly four hex digits.
					bool exists = FileExists(fileId.Substring(0, fileId.Length - 5));
					if (!exists)
						return false;
				}
			}

			return FileExists(ConvertBits.HexString2HexBytes(array[array.GetLength(0) - 1]));
		}

		#region SIM / USIM identification tests: GetCardType; ReadUsimApplicationList
		private CardType _cardType = CardType.Unknown;

		/// <summary>Gives back the type and the card size.</summary>
		/// <remarks>Checks the presence of GSM_SIM and USIM at the same time.</remarks>
		public CardType GetCardType()
		{
			// try to read EF-DIR
			if (_cardType == CardType.Unknown)
			{
				// if USIM DF is present then set the Sim type to USIM
				List<Aid> aid = ReadUsimApplicationList();
				// A null list (EF-DIR missing or a read error) is treated as a GSM card.
				if (aid != null && aid.Count > 0)
				{
					_cardType = CardType.UmtsSim;
				}
				else
				{
					_cardType = CardType.GsmSim;
				}
			}

			return _cardType;
		}

		/// <summary>Sets the type of the card.</summary>
		public CardType CardType
		{
			set
			{
				_cardType = value;
			}
		}

		/// <summary>Gives back a list of AID value in map data item with the children of AID length and AID value.</summary>
		public List<Aid> ReadUsimApplicationList()
		{
			try
			{
				// Balanced by the Disconnect in finally; the counter keeps an outer connection
				// open.
				Connect();
				if (FileExists(EfDir))
				{
					ISelectFileResponse dir = null;
					SelectFile(EfDir, ref dir);
					byte[] result = null;
					ReadFile(new Progress(), Uicc.EfDir, ref result, null);

					List<Aid> Aids = new List<Aid>();
					int i = 0;

					// Walks the records, each tag 0x61 plus a length byte plus content, padded with
					// 0xFF to the record length; stops at the first record that does not start
					// with 0x61.
					while (result != null && i < result.Length && result[i] == 0x61)
					{
						byte length = result[i + 1];
						// Each copy holds tag, length and content, e.g. length 0x10 gives an
						// 18-byte template.
						byte[] template = new byte[length + 2];

						int a;
						for (a = 0; a < length + 2; a++)
						{
							template[a] = result[i++];
						}
						// Skips the padding after each template, so the next template is expected at
						// the start of the next record.
						i += dir.RecordLength - (length + 2);

						Aid aid = Aid.Parse(template);
						// Only USIM applications are kept; other AIDs in EF-DIR are ignored.
						if (aid.ApplicationCode == ApplicationCode.ThreeGppUsim)
						{
							Aids.Add(aid);
						}
					}
					return Aids;
				}
			}
			catch (FrameworkException ex)
			{
				// Parse and read errors are shown to the user and end in a null return, not an
				// exception.
				MessageBox.Show(ex.Message, DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			finally
			{
				Disconnect();
			}
			return null;
		}
		#endregion SIM / USIM identification tests: GetCardType; ReadUsimApplicationList

		#region Proprietary functionality: SelectFile; ActivateAdnInCaseAdnHasBeenDeactivated; DataType; UiccFiles;
		/// <summary>Selects a File on the Uicc</summary>
		/// <param name="fileId"><para>fileId is in the format for example: 0x2F05 for a EF and 0x7F20 for a DF.</para><para>In deep files: 0x3F002F0E separated by forward slashes</para></param>
		public void SelectFile(string fileId, ref ISelectFileResponse selectFileResponse)
		{
			string[] array = fileId.Split('/');

			if (array.GetLength(0) > 1)
			{
				byte[] df = ConvertBits.HexString2HexBytes(array[array.GetLength(0) - 2]);
				if (_currentDf[0] != df[0] || _currentDf[1] != df[1])
				{
					// Selects the parent path first, recursively, so the card's relative selection
					// lands in the correct DF.
					SelectFile(fileId.Substring(0, fileId.Length - 5), ref selectFileResponse);
				}
			}
			SelectFile(ConvertBits.HexString2HexBytes(array[array.GetLength(0) - 1]), ref selectFileResponse);
		}

		public void ActivateAdnFile(string fileId, Progress progress, ref ISelectFileResponse selectFileResponse)
		{
			SelectFile(fileId, ref selectFileResponse);
			if (selectFileResponse.FileStatus == FileStatus.NotActivated)
			{
				progress.SetStatusMessage("TULP2G.Protocol.SIM.RehabilitatingADN", "Rehabilitating EFadn...");

				// Activate file
				byte[] command = new byte[]{GetClassByte(Ins.ActivateFile),(byte)Ins.ActivateFile,0x00,0x00,0x00}, activateFileResponse = new byte[2];

				try
				{
					_communicationPlugin.Send(command);
					_communicationPlugin.Receive(ref activateFileResponse, 2);

					// checks for sucessful completion
					if (!(activateFileResponse[0] == 0x90 || activateFileResponse[0] == 0x91))
						_framework.CreateItem("TULP2G.Protocol.SIM.ADNRehabilitated", "false", this.DataType, StorageTypes.Database, ItemTypes.Single);
					else
						_framework.CreateItem("TULP2G.Protocol.SIM.ADNRehabilitated", "true", this.DataType, StorageTypes.Database, ItemTypes.Single);

				}
				catch (FrameworkException ex)
				{
					// The exception is swallowed only when the card had already answered with
					// success and the error is not critical.
					if (ex.Severity == ErrorSeverity.Critical || (!(activateFileResponse[0] == 0x90 || activateFileResponse[0] == 0x91))) throw;
				}
			}
		}

		/// <summary>Activates the application with the given AID by selecting it.</summary>
		public void ApplicationSessionActivation(Aid aid)
		{
			try
			{
				ISelectFileResponse selectFileResponse = null;
				SelectFile(aid.Value, ref selectFileResponse);
			}
			catch (Exception)
			{
				throw new FrameworkException("TULP2G.Protocol.SIM.ApplicationSessionActivationError", "Failed to activate the USIM application. Value of AID='" + ConvertBits.HexBytes2HexString(aid.Value) + "'.", ErrorClass.Device, ErrorSeverity.Critical);
			}
		}

		/// <summary>
		/// Intentionally has no effect.
		/// </summary>
		public void ApplicationSessionTermination(Aid aid)
		{
		}

		public bool UsesCommunicationPlugin
		{
			get
			{
				return true;
			}
		}

		public ICommunicationPlugin CommunicationPlugin
		{
			get
			{
				return _communicationPlugin;
			}
			set
			{
				_communicationPlugin = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return _framework.GetLocalizedString("TULP2G.Protocol.SIM.DisplayName", "SIM/USIM chip card data extraction");
			}
		}
		#endregion Proprietary functionality: SelectFile; ActivateAdnInCaseAdnHasBeenDeactivated; DataType; GetUiccFileId; UiccFiles;

		#region Private Members: ReadFile; CreateFileList; Read...; %IsConnected%
		/// <summary>Gives back wheter or not the connection counter says the communication port is connected.</summary>
		internal bool IsConnected
		{
			get
			{
				if (_connectionCount <= 0)
					return false;
				return true;
			}
		}

		/// <summary>Connects with the Uicc</summary>
		public void Connect()
		{
			// Reference-counted: only the first Connect opens the link and resets the current DF
			// to the MF, since the card restarts at the MF.
			if (_connectionCount++ == 0)
			{
				_communicationPlugin.Connect();
				_currentDf[0] = 0x3F; _currentDf[1] = 0x00;
			}
		}

		internal void DisconnectAndResetConnectionCount()
		{
			_communicationPlugin.Disconnect();
			_connectionCount = 0;
		}

		/// <summary>Disconnects from the Uicc</summary>
		public void Disconnect()
		{
			// Only the last matching Disconnect closes the link; extra calls clamp the count at
			// zero.
			if (--_connectionCount == 0)
			{
				_communicationPlugin.Disconnect();				
			}
			if (_connectionCount < 0)
				_connectionCount = 0;
		}

		/// <summary>Adds a file to the list of uiccfiles</summary>
		protected void AddToUiccFiles(string fileName, string fileId)
		{
			// Hashtable.Add throws on a duplicate name, so each name may be registered only once.
			_uiccFiles.Add(fileName, fileId);
		}

		/// <summary>Returns the fileId of the provided fileName</summary>
		public string GetUiccFileId(string fileName)
		{
			return (string)_uiccFiles[fileName];
		}

		/// <summary>List structuring all the UICC file IDs</summary>
		protected virtual void CreateFileList()
		{
			//MF:3F00
			AddToUiccFiles("MF", "3F00");

			//MF - directories:
			//EFICCID:3F00/2FE2
			AddToUiccFiles("EFICCID", "3F00/2FE2");

			//ETSI
			//DFGSM:3F00/7F20
			AddToUiccFiles("DFGSM", "3F00/7F20");

			//DFIRIDIUM:3F00/7F20/5F30
			AddToUiccFiles("DFIRIDIUM", "3F00/7F20/5F30");
			//DFGLOBST:3F00/7F20/5F31
			AddToUiccFiles("DFGLOBST", "3F00/7F20/5F31");
			//DFICO:3F00/7F20/5F32
			AddToUiccFiles("DFICO", "3F00/7F20/5F32");
			//DFACeS:3F00/7F20/5F33
			AddToUiccFiles("DFACeS", "3F00/7F20/5F33");
			//DFEIA/TIA-553:3F00/7F20/5F40
			AddToUiccFiles("DFEIA/TIA-553", "3F00/7F20/5F40");
			//DFCTS:3F00/7F20/5F60
			AddToUiccFiles("DFCTS", "3F00/7F20/5F60");
			//DFSoLSA:3F00/7F20/5F70
			AddToUiccFiles("DFSoLSA", "3F00/7F20/5F70");
			//EFSAI:3F00/7F20/5F70/4F30
			AddToUiccFiles("EFSAI", "3F00/7F20/5F70/4F30");
			//EFSLL:3F00/7F20/5F70/4F31
			AddToUiccFiles("EFSLL", "3F00/7F20/5F70/4F31");
			// DFMExE:3F00/7F20/5F3C
			AddToUiccFiles("DFMExE", "3F00/7F20/5F3C");
			//EFMExE-ST:3F00/7F20/5F3C/4F40
			AddToUiccFiles("EFMExE-ST", "3F00/7F20/5F3C/4F40");
			//EFORPK:3F00/7F20/5F3C/4F41
			AddToUiccFiles("EFORPK", "3F00/7F20/5F3C/4F41");
			//EFARPK:3F00/7F20/5F3C/4F42
			AddToUiccFiles("EFARPK", "3F00/7F20/5F3C/4F42");
			//EFTPRPK:3F00/7F20/5F3C/4F43
			AddToUiccFiles("EFTPRPK", "3F00/7F20/5F3C/4F43");

			//EFLP:3F00/7F20/6F05
			AddToUiccFiles("EFLP", "3F00/7F20/6F05");
			//EFIMSI:3F00/7F20/6F07
			AddToUiccFiles("EFIMSI", "3F00/7F20/6F07");
			//EFKc:3F00/7F20/6F20
			AddToUiccFiles("EFKc", "3F00/7F20/6F20");
			//EFDCK:3F00/7F20/6F2C
			AddToUiccFiles("EFDCK", "3F00/7F20/6F2C");
			//EFPLMNsel:3F00/7F20/6F30
			AddToUiccFiles("EFPLMNsel", "3F00/7F20/6F30");
			//EFHPPLMN:3F00/7F20/6F31
			AddToUiccFiles("EFHPPLMN", "3F00/7F20/6F31");
			//EFCNL:3F00/7F20/6F32
			AddToUiccFiles("EFCNL", "3F00/7F20/6F32");
			//EFACMm:3F00/7F20/6F37
			AddToUiccFiles("EFACMm", "3F00/7F20/6F37");
			//EFSST:3F00/7F20/6F38
			AddToUiccFiles("EFSST", "3F00/7F20/6F38");
			//EFACM:3F00/7F20/6F39
			AddToUiccFiles("EFACM", "3F00/7F20/6F39");
			//EFGID1:3F00/7F20/6F3E
			AddToUiccFiles("EFGID1", "3F00/7F20/6F3E");
			//EFGID2:3F00/7F20/6F3F
			AddToUiccFiles("EFGID2", "3F00/7F20/6F3F");
			//EFPUCT:3F00/7F20/6F41
			AddToUiccFiles("EFPUCT", "3F00/7F20/6F41");
			//EFCBMI:3F00/7F20/6F45
			AddToUiccFiles("EFCBMI", "3F00/7F20/6F45");
			//EFSPN:3F00/7F20/6F46
			AddToUiccFiles("EFSPN", "3F00/7F20/6F46");
			//EFCBMID:3F00/7F20/6F48
			AddToUiccFiles("EFCBMID", "3F00/7F20/6F48");
			//EFBCCH:3F00/7F20/6F74
			AddToUiccFiles("EFBCCH", "3F00/7F20/6F74");
			//EFACC:3F00/7F20/6F78
			AddToUiccFiles("EFACC", "3F00/7F20/6F78");
			//EFFPLMN:3F00/7F20/6F7B
			AddToUiccFiles("EFFPLMN", "3F00/7F20/6F7B");
			//EFLOCI:3F00/7F20/6F7E
			AddToUiccFiles("EFLOCI", "3F00/7F20/6F7E");
			//EFAD:3F00/7F20/6FAD
			AddToUiccFiles("EFAD", "3F00/7F20/6FAD");
			//EFPHASE:3F00/7F20/6FAE
			AddToUiccFiles("EFPHASE", "3F00/7F20/6FAE");

			//EFVGCS:3F00/7F20/6FB1
			AddToUiccFiles("EFVGCS", "3F00/7F20/6FB1");
			//EFVGCSS:3F00/7F20/6FB2
			AddToUiccFiles("EFVGCSS", "3F00/7F20/6FB2");
			//EFVBS:3F00/7F20/6FB3
			AddToUiccFiles("EFVBS", "3F00/7F20/6FB3");
			//EFVB:3F00/7F20/6FB4
			AddToUiccFiles("EFVB", "3F00/7F20/6FB4");
			//EFeMLPP:3F00/7F20/6FB5
			AddToUiccFiles("EFeMLPP", "3F00/7F20/6FB5");
			//EFAAeM:3F00/7F20/6FB6
			AddToUiccFiles("EFAAeM", "3F00/7F20/6FB6");
			//EFECC:3F00/7F20/6FB7
			AddToUiccFiles("EFECC", "3F00/7F20/6FB7");
			//EFCBMIR:3F00/7F20/6F50
			AddToUiccFiles("EFCBMIR", "3F00/7F20/6F50");
			//EFNIA:3F00/7F20/6F51
			AddToUiccFiles("EFNIA", "3F00/7F20/6F51");
			//EFKcGPRS:3F00/7F20/6F52
			AddToUiccFiles("EFKcGPRS", "3F00/7F20/6F52");
			//EFLOCIGPRS:3F00/7F20/6F53
			AddToUiccFiles("EFLOCIGPRS", "3F00/7F20/6F53");
			//EFSUME:3F00/7F20/6F54
			AddToUiccFiles("EFSUME", "3F00/7F20/6F54");

			//EFPLMNwAcT/3F00/7F20/6F60
			AddToUiccFiles("EFPLMNwAcT", "3F00/7F20/6F60");
			//EFOPLMNwAcT:3F00/7F20/6F61
			AddToUiccFiles("EFOPLMNwAcT", "3F00/7F20/6F61");
			//EFHPLMNAcT:3F00/7F20/6F62
			AddToUiccFiles("EFHPLMNAcT", "3F00/7F20/6F62");
			//EFCPBC:
			AddToUiccFiles("EFCPBC", "3F00/7F20/6F63");
			//EFINVSCAN:
			AddToUiccFiles("EFINVSCAN", "3F00/7F20/6F64");

			//EFPNN:3F00/7F20/6FC5
			AddToUiccFiles("EFPNN", "3F00/7F20/6FC5");
			//EFOPL:3F00/7F20/6FC6
			AddToUiccFiles("EFOPL", "3F00/7F20/6FC6");
			//EFMBDN:3F00/7F20/6FC7
			AddToUiccFiles("EFMBDN", "3F00/7F20/6FC7");
			//EFEXT6:3F00/7F20/6FC8
			AddToUiccFiles("EFEXT6", "3F00/7F20/6FC8");
			//EFMBI:3F00/7F20/6FC9
			AddToUiccFiles("EFMBI", "3F00/7F20/6FC9");
			//EFMWIS:3F00/7F20/6FCA
			AddToUiccFiles("EFMWIS", "3F00/7F20/6FCA");
			//EFCFIS:3F00/7F20/6FCB
			AddToUiccFiles("EFCFIS", "3F00/7F20/6FCB");
			//EFEXT7:3F00/7F20/6FCC
			AddToUiccFiles("EFEXT7", "3F00/7F20/6FCC");
			//EFSPDI:3F00/7F20/6FCD
			AddToUiccFiles("EFSPDI", "3F00/7F20/6FCD");
			//EFMMSN:3F00/7F20/6FCE
			AddToUiccFiles("EFMMSN", "3F00/7F20/6FCE");
			//EFEXT8:3F00/7F20/6FCF
			AddToUiccFiles("EFEXT8", "3F00/7F20/6FCF");
			//EFMMSICP:3F00/7F20/6FD0
			AddToUiccFiles("EFMMSICP", "3F00/7F20/6FD0");
			//EFMMSUP:3F00/7F20/6FD1
			AddToUiccFiles("EFMMSUP", "3F00/7F20/6FD1");
			//EFMMSUCP:3F00/7F20/6FD2
			AddToUiccFiles("EFMMSUCP", "3F00/7F20/6FD2");
		}


		internal void ReadFile(Progress progress, string fileId, ref byte[] fileData, DeviceHash deviceHash)
		{
			byte[] fileHeader = null;
			ReadFile(progress, fileId, ref fileData, ref fileHeader, deviceHash);
		}

		internal void ReadFile(Progress progress, string fileId, DeviceHash deviceHash)
		{
			byte[] fileHeader = null;
			byte[] fileData = null;
			ReadFile(progress, fileId, ref fileData, ref fileHeader, deviceHash);
		}

		/// <summary>Writes the filedata and fileheader to the database</summary>
		protected void WriteData(string fileId, byte[] fileHeader, byte[] fileData, DeviceHash deviceHash)
		{
			int headerLength = fileHeader == null ? 0 : fileHeader.Length;
			int dataLength = fileData == null ? 0 : fileData.Length;
			// Header and data are stored and hashed as one block, header first; either may be
			// null.
			byte[] completeFile = new byte[headerLength + dataLength];
			if (fileHeader != null)
				Array.Copy(fileHeader, 0, completeFile, 0, headerLength);
			if (fileData != null)
				Array.Copy(fileData, 0, completeFile, headerLength, dataLength);
			_framework.CreateItem("TULP2G.Protocol.SIM.FileData." + fileId, completeFile, DataType, StorageTypes.File, ItemTypes.Single);
			// The hash covers exactly the bytes written, in the order the files are written.
			if (deviceHash != null)
				deviceHash.Transform(completeFile);
		}

		/// <summary>Creates the fileheader that is needed to interpret the file</summary>
		protected byte[] CreateFileHeader(string fileId, ISelectFileResponse selectFileResponse)
		{
			byte[] fileHeader = new Byte[selectFileResponse.Value.Length];
			selectFileResponse.Value.CopyTo(fileHeader, 0);
			return fileHeader;
		}

		/// <summary>Reads all records in a cyclic file</summary>
		protected void ReadCyclicFile(Progress progress, string fileId, ref byte[] fileData, string oldstatus, int fileSize, byte recordLength)
		{
			fileData = new Byte[fileSize];
			// Record numbers are bytes, so at most 255 records; P2 0x04 is absolute mode. A zero
			// record length throws DivideByZeroException.
			for (byte i = 1; i <= fileSize / recordLength; i++)
			{
				byte[] record = ReadRecord(fileId, i, 0x04, recordLength);
				progress.SetStatusMessage("TULP2G.Protocol.SIM.Status.ReadRecord", oldstatus + "\n  last updated record + " + i);
				// Record i lands at offset (i-1)*recordLength, e.g. the third 28-byte record
				// starts at 56.
				Array.Copy(record, 0, fileData, (i - 1) * recordLength, record.Length);
			}
		}

		/// <summary>Reads one record of a file</summary>
		private byte[] ReadRecord(string fileId, byte p1, byte p2, byte recordLength)
		{
			return Read(fileId, Ins.ReadRecord, p1, p2, recordLength);
		}

		/// <summary>Reads a block from a file</summary>
		private byte[] ReadBinary(string fileId, byte p1, byte p2, byte chunkSize)
		{
			return Read(fileId, Ins.ReadBinary, p1, p2, chunkSize);
		}

		private byte[] Read(string fileId, Ins instructionCode, byte p1, byte p2, byte recordLength)
		{
			byte[] APDU = new byte[5];
			APDU[0] = GetClassByte(instructionCode);
			APDU[1] = (byte)instructionCode;
			APDU[2] = p1;
			APDU[3] = p2;
			APDU[4] = recordLength;
			_communicationPlugin.Send(APDU);
			// Le plus two status bytes; Le 0 returns only the status word.
			byte[] APDUResponse = new byte[APDU[4] + 2];
			_communicationPlugin.Receive(ref APDUResponse, APDU[4] + 2);
			// checks for sucessful completion
			if (APDUResponse.Length <= APDU[4] || APDUResponse[APDU[4]] != 0x90)
			{
				// Error reported: The localized string point to the error text.
				// the second parameter should be a description of the error for logging purposes
				byte[] statusCondition = new byte[] { APDUResponse[0], APDUResponse[1] };
				UmtsStatusConditionDescription umtsStatusConditionDescription = UmtsStatusConditionDescription.Parse(this.Framework, statusCondition);
				throw new UmtsSimProtocolException("TULP2G.Protocol.SIM.Read.ResponseError",
					umtsStatusConditionDescription.Message + "; File ID=" + fileId,
					umtsStatusConditionDescription.ErrorClass,
					umtsStatusConditionDescription.ErrorSeverity,
					statusCondition);
			}
			else
			{
				// Strips the trailing two status bytes.
				byte[] dataObject = new Byte[APDUResponse.Length - 2];
				Array.Copy(APDUResponse, 0, dataObject, 0, APDUResponse.Length - 2);
				return dataObject;
			}
		}

		/// <summary>Reads a linear fixed file from the Uicc</summary>
		protected void ReadLinearFixedFile(Progress progress, string fileId, ref byte[] fileData, string oldstatus, int fileSize, byte recordLength)
		{
			// Open Selected File
			fileData = new Byte[fileSize];
			// Records are numbered from 1; any trailing fileSize % recordLength bytes stay zero.
			for (int i = 0; i < fileSize / recordLength; i++)
			{
				progress.SetStatusMessage("TULP2G.Protocol.SIM.Status.ReadRecord", oldstatus + "\n  record " + (i + 1));
				byte p1 = (byte)(i + 1);
				byte[] dataObject = ReadRecord(fileId, p1, 0x04, recordLength);
				Array.Copy(dataObject, 0, fileData, i * recordLength, dataObject.Length);
			}
		}

		/// <summary>Reads a transparent file from the Uicc</summary>
		protected void ReadTransparantFile(string fileId, ref byte[] fileData, int fileSize, byte recordLength)
		{
			// Open Selected File
			byte p1 = 0x00, p2 = 0x00;
			fileData = new Byte[fileSize];
			int i;
			for (i = 0; i < fileSize / ChunkSize; i++)
			{
				// Offset goes into P1 (high) and P2 (low), e.g. chunk 3 gives 600 = 0x0258.
				ConvertBits.Int2TwoBytes(ref p1, ref p2, i * ChunkSize);
				byte[] dataObject = ReadBinary(fileId, p1, p2, ChunkSize);
				Array.Copy(dataObject, 0, fileData, i * ChunkSize, dataObject.Length);
			}
			ConvertBits.Int2TwoBytes(ref p1, ref p2, (fileSize / ChunkSize) * ChunkSize);
			// Remainder fits a byte because ChunkSize is 200; 450 bytes gives two full chunks and
			// a 50-byte read at offset 400.
			byte readrest = (byte)(fileSize % ChunkSize);
			if (readrest > 0)
			{
				byte[] dataObject = ReadBinary(fileId, p1, p2, readrest);
				Array.Copy(dataObject, 0, fileData, fileSize - readrest, dataObject.Length);
			}
		}
		#endregion Private Members: ReadFile; CreateFileList; SelectFile; Read...; FileExists; %IsConnected%

	}
	#endregion Uicc
}
