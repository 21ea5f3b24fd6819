using System;
using System.Windows.Forms;
using TULP2G.Input;
using TULP2G.Interface;
using TULP2G.Output;

namespace TULP2G.Protocol.AT_SAMSUNG
{
	/// <summary>
	/// Reads a Samsung phone with its own AT commands: the phone store (files, vCards, to-dos,
	/// anniversaries, calendar, scheduler, information) and the identity, SIM and network
	/// replies. The settings, the connection test and the port search are the ETSI part's.
	/// </summary>
	[Plugin(PluginTypes.Protocol, false)]
	public class ProtocolPlugin : AT_ETSI.ProtocolPlugin
	{
		public new const string ROOTNODE_NAME = "Protocol.AT_SAMSUNG.ProtocolPlugin";
		public const string INFO_NODE_NAME = "INFO";
		public const string UPLL_NODE_NAME = "UPLL";
		public const string UPLU_NODE_NAME = "UPLU";
		public const string RCXR_NODE_NAME = "RCXR";
		public const string ANXR_NODE_NAME = "ANXR";
		public const string LOXR_NODE_NAME = "LOXR";
		public const string SCXR_NODE_NAME = "SCXR";
		public const string TOXR_NODE_NAME = "TOXR";
		public const string SCHL_NODE_NAME = "SCHL";
		public const string FSFR_NODE_NAME = "FSFR";
		private const string datatype = "SAMSUNGAT";

		/// <summary>
		/// The settings this part gives other meanings than the ETSI part.
		/// </summary>
		public new enum enOptions : int
		{
			PHONE = 7,
			SIM = 8,
			NETWORK = 9,
			PROBE = 10,
			STORE = 11
		}

		private bool Chosen(enOptions option)
		{
			return options[(int)option].EnteredValue.ToString().Equals("True");
		}

		/// <summary>
		/// Reads the chosen replies and the phone store. A command that fails becomes an error
		/// item and the run goes on; Cancel ends it.
		/// </summary>
		public override void Run()
		{
			if (comm == null)
				throw new FrameworkException("Protocol.AT_SAMSUNG.ProtocolPlugin.Run.NoCommunication", "Communication error.", ErrorClass.Communication, ErrorSeverity.Serious);
			CurrentProgress.CurrentStep = 0;
			CurrentProgress.MaxSteps = 1;
			comm.Connect();
			try
			{
				Protocol p = new Protocol(this, comm, Number(AT_ETSI.ProtocolPlugin.enOptions.RETRY),
					Number(AT_ETSI.ProtocolPlugin.enOptions.TIMEOUT), Number(AT_ETSI.ProtocolPlugin.enOptions.RESEND));
				CurrentProgress.SetStatusMessage("Protocol.AT_SAMSUNG.ProtocolPlugin.Status.Connecting", "Connecting");
				if (!p.TriggerPhone())
					throw new FrameworkException("Protocol.AT_SAMSUNG.ProtocolPlugin.Run.NoAnswer", "The phone does not answer.", ErrorClass.Communication, ErrorSeverity.Serious);
				p.ResetPhone();
				if (Chosen(enOptions.PHONE))
					Try(delegate { Store(p, ROOTNODE_NAME + ".PHONE", datatype, new string[] { "AT+CGMI", "AT+CGMM", "AT+CGMR", "AT+CGSN" }); });
				if (Chosen(enOptions.SIM))
					Try(delegate { Store(p, ROOTNODE_NAME + ".SIM", datatype, new string[] { "AT+CIMI" }); });
				if (Chosen(enOptions.NETWORK))
					Try(delegate { Store(p, ROOTNODE_NAME + ".NETWORK", datatype, new string[] { "AT+COPS?", "AT+CREG?", "AT+CSQ" }); });
				if (Chosen(enOptions.STORE))
					new Commands(this).Execute(StoresType.PHONE, p);
				CurrentProgress.CurrentStep = CurrentProgress.MaxSteps;
				CurrentProgress.SetStatusMessage("Protocol.AT_SAMSUNG.ProtocolPlugin.Status.Completed", "Completed");
			}
			catch (AppCancelException)
			{
				throw new FrameworkException("Protocol.AT_SAMSUNG.ProtocolPlugin.Run.Cancelled", "The run was cancelled.", ErrorClass.Communication, ErrorSeverity.CommandCanceled);
			}
			finally
			{
				comm.Disconnect();
			}
		}

		/// <summary>
		/// The port search of the ETSI part, with this part's MessageBoxThr.
		/// </summary>
		protected override bool FindSettings()
		{
			if (comm == null)
				return false;
			MessageBoxThr box = new MessageBoxThr(1);
			return FoundSettings(AT_ETSI.ComPortSearch.Find(comm, Number(AT_ETSI.ProtocolPlugin.enOptions.TIMEOUT), box, box.LbPort, box.LbBaudrate,
				box.SetProcesMax, box.IncProcesBar, delegate { return box.bCancel; }), box.LbPort.Text, box.LbBaudrate.Text);
		}

		public override string DisplayName
		{
			get { return Framework.GetLocalizedString("TULP2G.Protocol.AT_SAMSUNG.DisplayName", "Samsung AT phone protocol plug-in"); }
		}

		/// <summary>
		/// The ETSI part's settings, with this part's character sets (AUTO: as the phone offers
		/// them) and stores, and whether commands are probed with "=?" first.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			string key = "Protocol.AT_SAMSUNG.ProtocolPlugin.Options.";
			options[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET] = new Option(options[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].Name, OptionType.LIST, 3, null, new string[] { "GSM", "UCS2", "HEX", "AUTO" });
			options[(int)enOptions.PHONE] = new Option(Framework.GetLocalizedString(key + "Phone", "Read identity"), OptionType.TEXT, true, null);
			options[(int)enOptions.SIM] = new Option(Framework.GetLocalizedString(key + "SIM", "Read SIM"), OptionType.TEXT, true, null);
			options[(int)enOptions.NETWORK] = new Option(Framework.GetLocalizedString(key + "Network", "Read network"), OptionType.TEXT, true, null);
			options[(int)enOptions.PROBE] = new Option(Framework.GetLocalizedString(key + "Probe", "Probe commands with =? first"), OptionType.TEXT, false, null);
			options[(int)enOptions.STORE] = new Option(Framework.GetLocalizedString(key + "Store", "Read phone store"), OptionType.TEXT, true, null);
		}
	}
}
