using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using TULP2G.Input;
using TULP2G.Output;

namespace TULP2G.Protocol
{
	/// <summary>
	/// Reads a SIM or USIM card: finds its type, opens it with the PIN of the settings (or
	/// unblocks the PIN with the PUK when no tries are left), rehabilitates EF-ADN when it is not
	/// activated, and reads every known file, with the MD5 and SHA1 of all it read.
	/// </summary>
	[Plugin(PluginTypes.Protocol)]
	public class ProtocolSIM : IProtocolPlugin
	{
		private IFrameworkFacade framework;
		private Progress progress;
		private Option[] options;
		private ICommunicationPlugin comm;
		private Usim reader;

		/// <summary>
		/// The name of a PIN of a USIM, as the user knows it.
		/// </summary>
		public static string UsimPinName(AccessCondition accessCondition)
		{
			byte key = (byte)accessCondition;
			if (key >= 0x01 && key <= 0x08)
				return "PIN" + key;
			if (key >= 0x81 && key <= 0x88)
				return "PIN2 (" + (key - 0x80) + ")";
			if (accessCondition == AccessCondition.UniversalPin)
				return "Universal PIN";
			return accessCondition.ToString();
		}

		/// <summary>
		/// Identifies the card and reads it.
		/// </summary>
		public void Run()
		{
			if (comm == null)
				throw new FrameworkException("TULP2G.Protocol.SIM.NoCommunication", "Communication error.", ErrorClass.Device, ErrorSeverity.Critical);
			progress.CurrentStep = 0;
			progress.MaxSteps = 1;
			Usim usim = new Usim();
			usim.Framework = framework;
			usim.CommunicationPlugin = comm;
			DeviceHash deviceHash = new DeviceHash();
			usim.Connect();
			try
			{
				progress.SetStatusMessage("TULP2G.Protocol.SIM.Status.CardType", "Identifying the card");
				Uicc card = usim;
				if (usim.GetCardType() == CardType.UmtsSim)
				{
					OpenUsim(usim);
					ActivateAdn(usim);
					progress.MaxSteps = usim.UiccFiles.Count + usim.UmtsFiles.Count;
					usim.ReadFiles(usim.UiccFiles, progress, deviceHash);
					usim.ReadUiccXxFiles(progress, deviceHash);
					foreach (Aid aid in usim.ReadUsimApplicationList())
					{
						usim.ApplicationSessionActivation(aid);
						usim.ReadFiles(usim.UmtsFiles, progress, deviceHash);
						usim.ReadUsimXxFiles(progress, deviceHash);
						usim.ApplicationSessionTermination(aid);
					}
				}
				else
				{
					GsmSim sim = new GsmSim(usim);
					card = sim;
					OpenGsmSim(sim);
					ActivateAdn(sim);
					progress.MaxSteps = sim.UiccFiles.Count;
					foreach (DictionaryEntry file in sim.UiccFiles)
					{
						if (progress.Cancel)
							break;
						progress.CurrentStep++;
						string fileId = (string)file.Value;
						progress.SetStatusMessage("TULP2G.Protocol.SIM.ReadFiles", "Reading " + fileId + " (" + file.Key + ")");
						if (sim.FileExists(fileId))
							sim.ReadFile(new Progress(), fileId, deviceHash);
					}
				}
				if (progress.Cancel)
					throw new FrameworkException("TULP2G.Protocol.SIM.Cancelled", "The run was cancelled.", ErrorClass.Device, ErrorSeverity.CommandCanceled);
				framework.CreateItem("TULP2G.Protocol.SIM.DeviceHash.MD5", deviceHash.Md5Hash, card.DataType, StorageTypes.Database, ItemTypes.Info);
				framework.CreateItem("TULP2G.Protocol.SIM.DeviceHash.SHA1", deviceHash.Sha1Hash, card.DataType, StorageTypes.Database, ItemTypes.Info);
				progress.CurrentStep = progress.MaxSteps;
				progress.SetStatusMessage("TULP2G.Protocol.SIM.Status.Completed", "Completed");
			}
			finally
			{
				usim.DisconnectAndResetConnectionCount();
			}
		}

		private byte[] Setting(int index)
		{
			return Encoding.ASCII.GetBytes((string)options[index].EnteredValue);
		}

		private static FrameworkException PinRefused(string pinName, int triesLeft)
		{
			return new FrameworkException("TULP2G.Protocol.SIM.PinNotAccepted",
				"The card did not accept the " + pinName + "; " + triesLeft + " tries left.", ErrorClass.Protocol, ErrorSeverity.Critical);
		}

		/// <summary>
		/// Verifies each enabled PIN with the PIN of the settings, or unblocks it with the PUK when
		/// no tries are left; a PIN the card then does not take as verified is refused.
		/// </summary>
		private void OpenUsim(Usim usim)
		{
			foreach (AccessCondition pin in usim.GetKeyReferenceValues())
			{
				if (usim.GetNumberOfVerifyPinRetriesLeft(pin) > 0)
					usim.VerifyPin(pin, Setting(0));
				else
					usim.UnblockPin(false, pin, Setting(0), Setting(1));
				if (!Verified(pin))
					throw PinRefused(UsimPinName(pin), usim.GetNumberOfVerifyPinRetriesLeft(pin));
			}
		}

		/// <summary>
		/// Whether the card needs the PIN no more: VERIFY without data answers 9000, where a PIN
		/// still to be given answers 63Cx even with no tries left.
		/// </summary>
		private bool Verified(AccessCondition pin)
		{
			byte[] reply = null;
			comm.Send(new byte[] { 0x00, (byte)Ins.Verify, 0x00, (byte)pin, 0x00 });
			comm.Receive(ref reply, 2);
			return reply[0] == 0x90;
		}

		/// <summary>
		/// Verifies CHV1, when it is enabled, with the PIN of the settings, or unblocks it with the
		/// PUK when no tries are left.
		/// </summary>
		private void OpenGsmSim(GsmSim sim)
		{
			ISelectFileResponse response = null;
			sim.SelectFile(sim.GetUiccFileId("DFGSM"), ref response);
			SimSelectFileResponse gsm = (SimSelectFileResponse)response;
			if (!gsm.Chv1Enabled)
				return;
			bool opened = gsm.Chv1TriesLeft(false) > 0
				? sim.VerifyChv1(Setting(0))
				: sim.UnblockChv1(Setting(1), Setting(0));
			if (!opened)
			{
				sim.SelectFile(sim.GetUiccFileId("DFGSM"), ref response);
				throw PinRefused("PIN", ((SimSelectFileResponse)response).Chv1TriesLeft(false));
			}
		}

		/// <summary>
		/// Rehabilitates EF-ADN when it is not activated; a card without it is left as it is.
		/// </summary>
		private void ActivateAdn(Uicc card)
		{
			try
			{
				ISelectFileResponse response = null;
				card.ActivateAdnFile(card.GetUiccFileId("EFADN"), progress, ref response);
			}
			catch (FrameworkException ex)
			{
				if (ex.Severity == ErrorSeverity.CommandCanceled || ex.Severity == ErrorSeverity.Critical)
					throw;
			}
		}

		#region IPlugin
		public bool UsesCommunicationPlugin
		{
			get { return reader.UsesCommunicationPlugin; }
		}

		public ICommunicationPlugin CommunicationPlugin
		{
			set { comm = value; }
		}

		public bool IsReset
		{
			get { return true; }
		}

		public string DisplayName
		{
			get { return reader.DisplayName; }
		}

		/// <summary>
		/// [0] the PIN, [1] the PUK (unblock key).
		/// </summary>
		public Option[] Settings
		{
			get { return options; }
		}

		public Progress CurrentProgress
		{
			get { return progress; }
		}

		public void Initialize()
		{
			progress = new Progress();
			reader = new Usim();
			reader.Framework = framework;
			options = new Option[] {
				new Option(framework.GetLocalizedString("TULP2G.Protocol.SIM.Options.Pin", "PIN"), OptionType.TEXT, "", null),
				new Option(framework.GetLocalizedString("TULP2G.Protocol.SIM.Options.Puk", "PUK (unblock key)"), OptionType.TEXT, "", null)
			};
		}

		public IFrameworkFacade Framework
		{
			set { framework = value; }
		}

		public void Reset()
		{
		}

		public void DisplaySettings()
		{
		}

		public bool CloseSettings(DialogResult dialogResult)
		{
			return true;
		}
		#endregion
	}
}
