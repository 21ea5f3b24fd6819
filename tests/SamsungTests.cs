/*
 * Tests for the AT_SAMSUNG protocol plug-in and its conversion plug-in. Run sets the plug-in's
 * settings, plays the phone script from data/samsung.txt through AtEtsiTests.Phone, and returns
 * the newest investigation of the case. Items picks that investigation's items by name and turns
 * Binary ones back into ASCII text. Script lines starting with > carry a command and the lines
 * after them carry its reply, so tests vary a run by replacing text in the script or by appending
 * lines. The conversion tests check the report XML and the files written to the folder held in
 * Settings[1].
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using TULP2G;
using TULP2G.Output;
using TULP2G.Protocol.AT_SAMSUNG;
using Xunit;

namespace TULP2G.Tests
{
	public class SamsungTests
	{
		/// <summary>
		/// Read once, when the class is first used, from the data folder next to the test binaries.
		/// </summary>
		private static readonly string Script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/samsung.txt"));

		/// <summary>
		/// Runs the Samsung plug-in against the stand-in on the script, on COM1 at 115200, and
		/// returns the new investigation.
		/// </summary>
		private static Investigation Run(string script, bool probe)
		{
			// Settings 4 to 6 and PROBE are set on every run, since the loader's instance keeps
			// the values from earlier tests.
			ProtocolPlugin samsung = ObexTests.Loaded<ProtocolPlugin>(PluginTypes.Protocol);
			samsung.Settings[4].EnteredValue = "0";
			samsung.Settings[5].EnteredValue = "10";
			samsung.Settings[6].EnteredValue = "0";
			samsung.Settings[(int)ProtocolPlugin.enOptions.PROBE].EnteredValue = probe;
			// ObexTests.Run keys items by name and would merge the several FSFR items, so its
			// result is dropped and the investigation is taken from the case instead.
			ObexTests.Run(samsung, AtEtsiTests.Phone(script, 0, 4));
			Investigation last = null;
			foreach (Investigation inv in Framework.GetFramework().CurrentCase.Investigations)
				last = inv;
			return last;
		}

		/// <summary>
		/// The contents of the items of the name, bytes read as text.
		/// </summary>
		private static ArrayList Items(Investigation inv, string name)
		{
			ArrayList contents = new ArrayList();
			foreach (IInvItem itm in inv.InvItems)
			{
				if (itm.Name == ProtocolPlugin.ROOTNODE_NAME + "." + name)
					contents.Add(itm.StorageType == StorageTypes.Binary ? Encoding.ASCII.GetString(Convert.FromBase64String(itm.StringContent)) : itm.StringContent);
			}
			return contents;
		}

		[Fact]
		public void RunReadsTheFilesAndTheStores()
		{
			Investigation inv = Run(Script, false);
			ArrayList files = Items(inv, "FSFR");
			Assert.Equal(3, files.Count);
			// The first file arrives in two pages, each ended by # and the last by #OK#, and the
			// item keeps the raw reply.
			Assert.Contains("+FSFR: 10, 1,HELLO\r\n#\r\n\r\n+FSFR: 10, 2,WORLD\r\n#OK#\r\n", (string)files[0]);
			Assert.Contains("ONE", (string)files[1]);
			Assert.Contains("TWO", (string)files[2]);
			Assert.StartsWith("pic\r\n\r\n+UPLL:1,2004/03/07:12:30,", (string)Items(inv, "UPLU")[0]);
			Assert.Equal(2, Items(inv, "RCXR").Count);
			Assert.Contains("Jane", (string)Items(inv, "RCXR")[1]);
			// Each of these stores gives exactly one item.
			foreach (string store in new string[] { "TOXR", "ANXR", "LOXR", "SCXR", "SCHL", "INFO" })
				Assert.Single(Items(inv, store));
			Assert.Contains("AT+CGMM::\r\nSGH-E700\r\n", (string)Items(inv, "PHONE")[0]);
			Assert.Contains("204081234567890", (string)Items(inv, "SIM")[0]);
			Assert.Contains("NL KPN", (string)Items(inv, "NETWORK")[0]);
		}

		[Fact]
		public void FilesThePhoneSendsNothingOrAnErrorForDoNotStopTheRun()
		{
			string script = Script.Replace("> AT+UPLU=1\n+UPLL:1,2004/03/07:12:30,\n+UPLU:1,5,1,\"HELLO\n+UPLU:1,5,2,\"WORLD\nOK\n", "> AT+UPLU=1\n")
				.Replace("> AT+FSDL=\"/\"\n+FSDL: 1,\"a.txt\",0,\"\",0,10,0,0,\"\",\"\",\"\"\nOK\n", "> AT+FSDL=\"/\"\n+FSDL: BUSY\n")
				.Replace("+FSFR: 0,\"s1.mid\",0,\"\",0,3,0,\"\",\"\",\"\",0\n+FSFR: 3, 1,ONE\n#OK#\nOK\n", "")
				.Replace("+FSFR: 0,\"s2.mid\",0,\"\",0,3,0,\"\",\"\",\"\",0\n+FSFR: 3, 1,TWO\n#OK#\nOK\n", "ERROR\n");
			// No reply for the UPLU file and for s1.mid, where no reply is not an error; a page
			// without files or end in the root listing; and ERROR for s2.mid.
			ProtocolPlugin samsung = ObexTests.Loaded<ProtocolPlugin>(PluginTypes.Protocol);
			// RESENDERROR is switched off only for this run and restored in finally, because the
			// loaded instance keeps it.
			samsung.Settings[(int)TULP2G.Protocol.AT_ETSI.ProtocolPlugin.enOptions.RESENDERROR].EnteredValue = false;
			Investigation inv;
			try
			{
				inv = Run(script, false);
			}
			finally
			{
				samsung.Settings[(int)TULP2G.Protocol.AT_ETSI.ProtocolPlugin.enOptions.RESENDERROR].EnteredValue = true;
			}
			// The silent UPLU reply gives a _Failed item instead of content. Of the files, only
			// the ERROR for s2.mid gives FSFR_Failed, and no FSFR item is stored.
			Assert.Single(Items(inv, "UPLU_Failed"));
			Assert.Empty(Items(inv, "UPLU"));
			Assert.Empty(Items(inv, "FSFR"));
			Assert.Single(Items(inv, "FSFR_Failed"));
			// The file failures do not stop the run from reading the stores that follow.
			Assert.Equal(2, Items(inv, "RCXR").Count);
			Assert.Single(Items(inv, "INFO"));
		}

		[Fact]
		public void ProbingGivesTheFailedItemOfAMissingCommand()
		{
			string probes = "";
			// Every probe except LOXR is answered with OK, so with PROBE on, LOXR is not read and
			// only its _Failed item appears.
			foreach (string command in new string[] { "UPLU", "RCXR", "TOXR", "ANXR", "SCXR", "SCHL", "INFO" })
				probes += "> AT+" + command + "=?\nOK\n";
			Investigation inv = Run(Script + probes, true);
			Assert.Empty(Items(inv, "LOXR"));
			Assert.Single(Items(inv, "LOXR_Failed"));
			Assert.Single(Items(inv, "TOXR"));
			Assert.Single(Items(inv, "INFO"));
		}

		[Fact]
		public void CancelStopsTheRun()
		{
			ProtocolPlugin samsung = ObexTests.Loaded<ProtocolPlugin>(PluginTypes.Protocol);
			samsung.CurrentProgress.Cancel = true;
			try
			{
				// Cancelling surfaces as a FrameworkException with the CommandCanceled severity;
				// ObexTests.Run still ends the investigation in its finally block.
				FrameworkException ex = Assert.Throws<FrameworkException>(delegate { Run(Script, false); });
				Assert.Equal(ErrorSeverity.CommandCanceled, ex.Severity);
			}
			finally
			{
				samsung.CurrentProgress.Cancel = false;
			}
		}

		[Fact]
		public void ConversionGivesEachReportItemAndWritesTheFilesOnce()
		{
			Investigation inv = Run(Script, false);
			// Hand-made items: a UPLL string reply, and an FSFR reply whose file name points at
			// the parent folder.
			inv.Add(new InvItem(ProtocolPlugin.ROOTNODE_NAME + ".UPLL", "\r\n+UPLL:1,2004/03/07:12:30,\"pic\"\r\n\r\nOK\r\n", "SAMSUNGAT", StorageTypes.String, ItemTypes.Configuration));
			inv.Add(new InvItem(ProtocolPlugin.ROOTNODE_NAME + ".FSFR", Encoding.ASCII.GetBytes(
				"\r\n+FSFR: 0,\"../evil.txt\",0,\"\",0,3,0,\"\",\"\",\"\",0\r\n+FSFR: 3, 1,BAD\r\n#OK#\r\n\r\nOK\r\n"), "SAMSUNGAT", StorageTypes.Binary, ItemTypes.Configuration));
			TULP2G.Conversion.AT_SAMSUNG.ConversionPlugin conversion = ObexTests.Loaded<TULP2G.Conversion.AT_SAMSUNG.ConversionPlugin>(PluginTypes.Conversion);
			// The target is a files subfolder of a new GUID folder, so the parent can be checked
			// for a stray write.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "files");
			conversion.Settings[1].EnteredValue = folder;

			XmlDocument report = new XmlDocument();
			// The report is built twice and the XML is read from the second pass; the file count
			// checked below shows the second pass adds no files.
			for (int i = 0; i < 2; i++)
			{
				Framework.GetFramework().CreateReport(new IConversionPlugin[] { conversion }, new Investigation[] { inv });
				foreach (IInvItem itm in Framework.GetFramework().CurrentCase.CaseItems)
					if (itm.Name == "Report")
						report.LoadXml(itm.StringContent);
			}
			foreach (string name in new string[] { "INFO", "TOXR", "SCHL", "SCXR", "ANXR", "LOXR", "UPLL", "UPLU", "FSFR", "SIM", "NETWORK", "PHONE" })
				Assert.NotNull(report.SelectSingleNode("//XML_REPORT_ITEM[Name='" + ProtocolPlugin.ROOTNODE_NAME + "." + name + "']"));

			Assert.Equal("SGH-E700", report.SelectSingleNode("//Decoded/Type").InnerText);
			Assert.Equal("Call the bank", report.SelectSingleNode("//Todo/Text").InnerText);
			Assert.Equal("2004-03-07", report.SelectSingleNode("//Todo/DueDate").InnerText);
			Assert.Equal(2, report.SelectNodes("//Schedule").Count);
			// [1] selects the second Schedule entry.
			Assert.Equal("2004-03-09 14:00", report.SelectNodes("//Schedule/DateTime")[1].InnerText);
			Assert.Equal("2004-03-08 10:00", report.SelectSingleNode("//Calendar/End").InnerText);
			Assert.Equal("Dentist", report.SelectSingleNode("//Calendar/Text").InnerText);

			Assert.Equal("HELLOWORLD", File.ReadAllText(Path.Combine(folder, "a.txt")));
			// The UPLU file is named after the first line of its reply plus .jpg.
			Assert.Equal("HELLOWORLD", File.ReadAllText(Path.Combine(folder, "pic.jpg")));
			Assert.Equal("ONE", File.ReadAllText(Path.Combine(folder, "s1.mid")));
			// Nothing is written to the parent folder, and the output folder ends with four files.
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(folder), "evil.txt")));
			Assert.Equal(4, Directory.GetFiles(folder).Length);
		}

		[Fact]
		public void ConversionWritesEmptyAndUnterminatedFilesAndReportsAFailedWrite()
		{
			// Hand-made replies cover an empty file and one cut off before its final OK, in both
			// the UPLU and FSFR forms. A fifth reply, d.txt, has its target blocked by a folder.
			Investigation inv = new Investigation("Files", "Examiner");
			string[] replies = new string[] {
				"UPLU", "empty\r\n\r\n+UPLL:1,2004/03/07:12:30,\r\n\r\nOK\r\n",
				"UPLU", "cut\r\n\r\n+UPLL:2,2004/03/07:12:30,\r\n+UPLU:2,5,1,\"HELLO\r\n+UPLU:2,5,2,\"WORLD\r\n",
				"FSFR", "\r\n+FSFR: 0,\"e.txt\",0,\"\",0,0,0,\"\",\"\",\"\",0\r\n\r\nOK\r\n",
				"FSFR", "\r\n+FSFR: 0,\"c.txt\",0,\"\",0,10,0,\"\",\"\",\"\",0\r\n+FSFR: 10, 1,HELLO\r\n#\r\n\r\n+FSFR: 10, 2,WORLD\r\n#OK#\r\n",
				"FSFR", "\r\n+FSFR: 0,\"d.txt\",0,\"\",0,3,0,\"\",\"\",\"\",0\r\n+FSFR: 3, 1,ONE\r\n#OK#\r\n\r\nOK\r\n" };
			for (int i = 0; i < replies.Length; i += 2)
				inv.Add(new InvItem(ProtocolPlugin.ROOTNODE_NAME + "." + replies[i], Encoding.ASCII.GetBytes(replies[i + 1]), "SAMSUNGAT", StorageTypes.Binary, ItemTypes.Configuration));
			TULP2G.Conversion.AT_SAMSUNG.ConversionPlugin conversion = ObexTests.Loaded<TULP2G.Conversion.AT_SAMSUNG.ConversionPlugin>(PluginTypes.Conversion);
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			conversion.Settings[1].EnteredValue = folder;
			// A folder where d.txt should be written: the write fails.
			Directory.CreateDirectory(Path.Combine(folder, "d.txt"));
			// Cleared so the check below sees only the errors of this report.
			Framework.GetFramework().CurrentErrorText = "";

			Framework.GetFramework().CreateReport(new IConversionPlugin[] { conversion }, new Investigation[] { inv });
			Assert.Equal("", File.ReadAllText(Path.Combine(folder, "empty.jpg")));
			// A reply without its closing OK is still written in full.
			Assert.Equal("HELLOWORLD", File.ReadAllText(Path.Combine(folder, "cut.jpg")));
			Assert.Equal("", File.ReadAllText(Path.Combine(folder, "e.txt")));
			Assert.Equal("HELLOWORLD", File.ReadAllText(Path.Combine(folder, "c.txt")));
			// The failed write of d.txt is recorded in CurrentErrorText under the FSFR item's
			// name, while the other files are still written.
			Assert.Contains(ProtocolPlugin.ROOTNODE_NAME + ".FSFR", Framework.GetFramework().CurrentErrorText);
		}
	}
}
