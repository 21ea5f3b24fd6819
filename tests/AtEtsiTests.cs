/*
 * Runs the AT_ETSI protocol plug-in against a scripted serial phone. It checks the items stored,
 * the error items, cancelling, the parsing helpers and the search for port and baud rate. Script
 * is the phone's side: PORT and BAUD lines, then each "> " command followed by the lines it
 * answers. Phone writes a script to a temporary file and sets it together with a port index and a
 * baud index. Plugin ties such a phone to a protocol plug-in with no retries or resends and a
 * timeout of 10. The tests then run that plug-in or call its handlers.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TULP2G;
using TULP2G.Communication;
using TULP2G.Output;
using TULP2G.Protocol.AT_ETSI;
using Xunit;

namespace TULP2G.Tests
{
	public class AtEtsiTests
	{
		/// <summary>
		/// AT+CGMR answers ERROR, AT+CIMI gets no answer lines and AT+CPMS="ME" is refused, so one
		/// run meets each kind of failure. The answers end in bare "\n", unlike the "\r\n" of the
		/// stored items.
		/// </summary>
		internal const string Script = "# ETSI AT phone\nPORT COM3\nBAUD 115200\n"
			+ "> AT\nOK\n> ATZ\nOK\n> AT+CSCS=?\n+CSCS: (\"GSM\",\"UCS2\",\"IRA\")\nOK\n> AT+CSCS=\"GSM\"\nOK\n"
			+ "> AT+CGMI\nNokia\nOK\n> AT+CGMM\n6310i\nOK\n> AT+CGMR\nERROR\n> AT+CGSN\n350123456789012\nOK\n> AT+CIMI\n"
			+ "> AT+CCLK?\n+CCLK: \"04/03/07,10:15:00+04\"\nOK\n"
			+ "> AT+CLCK=\"SC\",2\n+CLCK: 1\nOK\n> AT+CLCK=\"AO\",2\n+CLCK: 0,1\n+CLCK: 1,4\nOK\n"
			+ "> AT+CPBS=\"SM\"\nOK\n> AT+CPBR=?\n+CPBR: (1-250),20,14\nOK\n"
			+ "> AT+CPBR=1,250\n+CPBR: 1,\"0612345678\",129,\"John\"\n+CPBR: 2,\"+31201234567\",145,\"Office\"\nOK\n"
			+ "> AT+CMGF=0\nOK\n> AT+CMGL=?\n+CMGL: (0-4)\nOK\n> AT+CPMS=?\n+CPMS: (\"SM\",\"ME\"),(\"SM\"),(\"SM\")\nOK\n"
			+ "> AT+CPMS=\"SM\"\n+CPMS: 1,20,1,20,1,20\nOK\n> AT+CPMS=\"ME\"\nERROR\n"
			+ "> AT+CMGL=4\n+CMGL: 1,1,,28\n07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37\nOK\n";

		/// <summary>
		/// The stand-in on a script, on the given port and baud rate (indexes of its lists).
		/// </summary>
		internal static SerialPhone Phone(string script, int port, int baud)
		{
			SerialPhone phone = ObexTests.Loaded<SerialPhone>(PluginTypes.Communication);
			// The first setting takes the path of the script file. The second and third take list
			// indexes, not a port name or a rate.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, script);
			phone.Settings[0].EnteredValue = file;
			phone.Settings[1].EnteredValue = port;
			phone.Settings[2].EnteredValue = baud;
			return phone;
		}

		private static ProtocolPlugin Plugin(bool resendError)
		{
			ProtocolPlugin etsi = ObexTests.Loaded<ProtocolPlugin>(PluginTypes.Protocol);
			// With no retries or resends and a short timeout, the unanswered AT+CIMI costs one
			// wait. resendError decides whether that silence becomes an error item.
			etsi.Settings[(int)ProtocolPlugin.enOptions.RETRY].EnteredValue = "0";
			etsi.Settings[(int)ProtocolPlugin.enOptions.TIMEOUT].EnteredValue = "10";
			etsi.Settings[(int)ProtocolPlugin.enOptions.RESEND].EnteredValue = "0";
			etsi.Settings[(int)ProtocolPlugin.enOptions.RESENDERROR].EnteredValue = resendError;
			// Port index 2 and baud index 4 are the ones that FindSettings later reports as COM3
			// and 115200, the values in the script's PORT and BAUD lines.
			etsi.CommunicationPlugin = Phone(Script, 2, 4);
			return etsi;
		}

		private static string Item(Hashtable items, string name)
		{
			// Items are keyed by the root node name, a dot and the command. Per-storage commands
			// get the storage appended, as in CPBR.SM. The message names the missing key.
			Assert.True(items.ContainsKey(ProtocolPlugin.ROOTNODE_NAME + "." + name), name + " missing");
			return ((IInvItem)items[ProtocolPlugin.ROOTNODE_NAME + "." + name]).StringContent;
		}

		[Fact]
		public void RunStoresEachCommandWithItsReply()
		{
			Hashtable items = RunWithScript(true);
			// A stored item is the command, "::", then each answer line ending in "\r\n", with an
			// empty line before OK.
			Assert.Equal("AT+CGMI::\r\nNokia\r\n\r\nOK\r\n", Item(items, "CGMI"));
			Assert.Equal("AT+CCLK?::\r\n+CCLK: \"04/03/07,10:15:00+04\"\r\n\r\nOK\r\n", Item(items, "CCLK"));
			// CLCK holds more than this one query, so only containment is checked.
			Assert.Contains("AT+CLCK=\"AO\",2::\r\n+CLCK: 0,1\r\n+CLCK: 1,4\r\n\r\nOK\r\n", Item(items, "CLCK"));
			Assert.Contains("AT+CPBR=1,250::\r\n+CPBR: 1,\"0612345678\",129,\"John\"\r\n", Item(items, "CPBR.SM"));
			Assert.Contains("AT+CMGL=4::\r\n+CMGL: 1,1,,28\r\n07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37", Item(items, "CMGL.SM"));
			Assert.Equal("AT_ETSI", ((IInvItem)items[ProtocolPlugin.ROOTNODE_NAME + ".CGMI"]).DataType);
			// The phone refuses to select ME: an error item, and no listing of it.
			Assert.True(items.ContainsKey("Error: The phone answered ERROR to AT+CPMS=\"ME\"."));
			Assert.False(items.ContainsKey(ProtocolPlugin.ROOTNODE_NAME + ".CMGL.ME"));

			// AT+CGMR answered ERROR: an error item, and the run went on.
			Assert.True(items.ContainsKey("Error: The phone answered ERROR to AT+CGMR."));
			Assert.Equal("AT+CGSN::\r\n350123456789012\r\n\r\nOK\r\n", Item(items, "CGSN"));
			// AT+CIMI has no answer: with the resend-error flag on, a timeout error.
			Assert.True(items.ContainsKey("Error: Response timeout at command AT+CIMI"));
			// Even after the timeout, a CIMI item exists with empty content.
			Assert.Equal("", Item(items, "CIMI"));
		}

		private static Hashtable RunWithScript(bool resendError)
		{
			return ObexTests.Run(Plugin(resendError), ObexTests.Loaded<SerialPhone>(PluginTypes.Communication));
		}

		[Fact]
		public void NoAnswerWithoutTheResendErrorFlagIsAnEmptyReply()
		{
			Hashtable items = RunWithScript(false);
			// Without the flag, the missing answer leaves no error item, but the CIMI item is
			// still stored empty.
			Assert.False(items.ContainsKey("Error: Response timeout at command AT+CIMI"));
			Assert.Equal("", Item(items, "CIMI"));
		}

		[Fact]
		public void CancelStopsTheRun()
		{
			ProtocolPlugin etsi = Plugin(true);
			// With Cancel set before the run, the run must end in a FrameworkException of severity
			// CommandCanceled. The finally clears the flag whether or not the asserts hold, so it
			// does not stay set.
			etsi.CurrentProgress.Cancel = true;
			try
			{
				FrameworkException ex = Assert.Throws<FrameworkException>(delegate { RunWithScriptOf(etsi); });
				Assert.Equal(ErrorSeverity.CommandCanceled, ex.Severity);
			}
			finally
			{
				etsi.CurrentProgress.Cancel = false;
			}
		}

		private static void RunWithScriptOf(ProtocolPlugin etsi)
		{
			ObexTests.Run(etsi, ObexTests.Loaded<SerialPhone>(PluginTypes.Communication));
		}

		[Fact]
		public void ProtocolParsesCharacterSetsAndPhonebookSize()
		{
			ProtocolPlugin etsi = Plugin(true);
			SerialPhone phone = ObexTests.Loaded<SerialPhone>(PluginTypes.Communication);
			// The phone is connected directly so that the Protocol methods can be called one at a
			// time, outside a run.
			phone.Connect();
			TULP2G.Protocol.AT_ETSI.Protocol p = new TULP2G.Protocol.AT_ETSI.Protocol(etsi, phone, 0, 10, 0);
			// The character sets are the +CSCS=? list, in its order.
			Assert.Equal(new object[] { "GSM", "UCS2", "IRA" }, new ArrayList(p.GetCharacterSets()).ToArray());
			// SM gives the upper bound of the (1-250) range. FD, for which the script holds no
			// exchange, gives 0.
			Assert.Equal(250, p.GetPhoneBookSize("SM"));
			Assert.Equal(0, p.GetPhoneBookSize("FD"));
			// Expected to be 4, the top of the (0-4) range that the script gives for AT+CMGL=?.
			Assert.Equal("4", p.GetSMSRetrieveType());
		}

		[Fact]
		public void FindSettingsFindsThePortAndBaudRateAndStopsOnCancel()
		{
			ProtocolPlugin etsi = Plugin(true);
			// Both indexes start at 0, so FindSettings must search. The asserts expect indexes 2
			// and 4 written back, with the status naming COM3 and 115200.
			SerialPhone phone = Phone(Script, 0, 0);
			etsi.Settings[(int)ProtocolPlugin.enOptions.FINDSETTINGS].Handler();
			Assert.Equal(2, phone.Settings[1].EnteredValue);
			Assert.Equal(4, phone.Settings[2].EnteredValue);
			Assert.Equal("Found: COM3, 115200", etsi.Settings[(int)ProtocolPlugin.enOptions.STATUS].EnteredValue);

			phone = Phone(Script, 0, 0);
			// Every 50 ms this Windows Forms timer clicks Cancel on each open MessageBoxThr form,
			// so the second search is cancelled through that form.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form is MessageBoxThr)
						((MessageBoxThr)form).btnCancel.PerformClick();
			};
			timer.Start();
			etsi.Settings[(int)ProtocolPlugin.enOptions.TIMEOUT].EnteredValue = "100";
			etsi.Settings[(int)ProtocolPlugin.enOptions.FINDSETTINGS].Handler();
			timer.Stop();
			// A cancelled search reports no phone and leaves the port index at 0.
			Assert.Equal("No phone found", etsi.Settings[(int)ProtocolPlugin.enOptions.STATUS].EnteredValue);
			Assert.Equal(0, phone.Settings[1].EnteredValue);
		}
	}
}
