/*
 * Tests for the IrMC protocol plug-in. Run sets the plug-in's level, serves a temporary folder
 * tree through the socket communication plug-in, and collects the investigation items by name.
 * Level 2 reads whole store files, level 3 reads numbered per-record objects, and level 4 reads
 * change counters and logs under luid. Stores absent from the folder, such as cal and msg/out in
 * the level-2 test, show up as error items keyed by their message. The level-3 test then passes
 * the same investigation to the IrMC conversion plug-in to check the whole chain.
 */
using System;
using System.Collections;
using System.Xml;
using TULP2G;
using TULP2G.Output;
using TULP2G.Protocol.IRMC;
using Xunit;

namespace TULP2G.Tests
{
	public class IrmcProtocolTests
	{
		/// <summary>
		/// These contents must come back byte for byte in the items, because Assert.Equal compares
		/// them whole.
		/// </summary>
		private const string Card = "BEGIN:VCARD\r\nVERSION:2.1\r\nN:Doe;John\r\nTEL;CELL:+31612345678\r\nEND:VCARD\r\n";
		private const string Calendar = "BEGIN:VCALENDAR\r\nVERSION:1.0\r\nBEGIN:VEVENT\r\nSUMMARY:Dentist\r\nDTSTART:20040307T093000\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
		private const string Note = "BEGIN:VNOTE\r\nVERSION:1.1\r\nBODY:Buy milk\r\nEND:VNOTE\r\n";
		private const string Message = "BEGIN:VMSG\r\nVERSION:1.1\r\nX-IRMC-BOX:INBOX\r\nBEGIN:VENV\r\nBEGIN:VBODY\r\nHello\r\nEND:VBODY\r\nEND:VENV\r\nEND:VMSG\r\n";
		private const string Info = "Total-Records:1\r\nMaximum-Records:500\r\n";

		/// <summary>
		/// The files argument alternates path and content, as ObexTests.Phone expects. The plug-in
		/// instance is the loader's own, so the level set here stays on it and each test must set
		/// it.
		/// </summary>
		private static Hashtable Run(int level, params string[] files)
		{
			ProtocolPlugin irmc = ObexTests.Loaded<ProtocolPlugin>(PluginTypes.Protocol);
			irmc.Settings[0].EnteredValue = level;
			return ObexTests.Run(irmc, ObexTests.Socket(ObexTests.Phone(files)));
		}

		private static string Content(Hashtable items, string name)
		{
			// The assertion names the absent item, so a failure points at the store that was not
			// read.
			Assert.True(items.ContainsKey("Protocol.IRMC.ProtocolPlugin." + name), name + " missing");
			return ((IInvItem)items["Protocol.IRMC.ProtocolPlugin." + name]).StringContent;
		}

		[Fact]
		public void Level2ReadsEveryStoreAndReportsTheMissingOne()
		{
			// The cal and msg/out stores are left out of the folder, so reading their info.log
			// fails and produces the two error items checked below.
			Hashtable items = Run((int)CommandIRMC.enIRMC_LEVEL.LEVEL2,
				"telecom/devinfo.txt", "MANU:Nokia\r\nMOD:6310i\r\n",
				"telecom/pb/info.log", Info, "telecom/pb.vcf", Card,
				"telecom/nt/info.log", Info, "telecom/nt.vnt", Note,
				"telecom/msg/in/info.log", Info, "telecom/inmsg.vmg", Message,
				"telecom/msg/sent/info.log", Info, "telecom/sentmsg.vmg", Message);

			Assert.Equal("MANU:Nokia\r\nMOD:6310i\r\n", Content(items, "DeviceInfo"));
			Assert.Equal(Card, Content(items, "VCARD.pb"));
			Assert.Equal(Info, Content(items, "InfoLog.PB"));
			Assert.Equal(Note, Content(items, "VNOTE"));
			// Messages from msg/in and msg/sent share the VMSG name and are told apart by the
			// suffixes msgin and msgsent.
			Assert.Equal(Message, Content(items, "VMSG.msgin"));
			Assert.Equal(Message, Content(items, "VMSG.msgsent"));
			Assert.True(items.ContainsKey("Error: Failed reading Infolog entry telecom/cal"));
			Assert.True(items.ContainsKey("Error: Failed reading Infolog entry telecom/msg/out"));
		}

		[Fact]
		public void Level4ReadsTheChangeCountersAndLogsWithoutFailures()
		{
			// The phone-book logs sit under telecom/pb/luid, but the inbox logs sit under
			// telecom/in/luid rather than telecom/msg/in.
			Hashtable items = Run((int)CommandIRMC.enIRMC_LEVEL.LEVEL4,
				"telecom/pb/info.log", Info, "telecom/pb/luid/cc.log", "17", "telecom/pb/luid/0.log", "SN:1\r\n",
				"telecom/msg/in/info.log", Info, "telecom/in/luid/cc.log", "4", "telecom/in/luid/0.log", "SN:1\r\n");

			Assert.Equal("17", Content(items, "VCARD.CC.pb"));
			Assert.Equal("SN:1\r\n", Content(items, "VCARD.LOG"));
			Assert.Equal("4", Content(items, "VMSG.CC.in"));
			Assert.Equal("SN:1\r\n", Content(items, "VMSG.LOG.in"));
			// No record files are served in this test, and these two error items still do not
			// appear.
			Assert.False(items.ContainsKey("Error: Failed reading phonebook"));
			Assert.False(items.ContainsKey("Error: Failed reading inbox message"));
		}

		[Fact]
		public void Level3ReadsOneObjectPerRecordAndTheReportDecodesThem()
		{
			// Record objects are numbered files in the store folder, such as pb/0.vcf and
			// cal/1.vcs; both phone-book records turn up later in the report.
			Hashtable items = Run((int)CommandIRMC.enIRMC_LEVEL.LEVEL3,
				"telecom/devinfo.txt", "MANU:Nokia\r\n",
				"telecom/pb/info.log", Info, "telecom/pb/0.vcf", Card, "telecom/pb/1.vcf", Card.Replace("Doe;John", "Roe;Jane"),
				"telecom/cal/info.log", Info, "telecom/cal/1.vcs", Calendar,
				"telecom/nt/info.log", Info, "telecom/nt/0.vnt", Note,
				"telecom/msg/in/info.log", Info, "telecom/in/0.vmg", Message);

			Assert.Equal(Calendar, Content(items, "VCAL"));
			Assert.Equal(Note, Content(items, "VNOTE"));
			Assert.Equal(Message, Content(items, "VMSG.in"));

			// The loop keeps the last investigation, the one Run just created, because the case
			// also holds investigations from earlier runs.
			Investigation inv = null;
			foreach (Investigation i in Framework.GetFramework().CurrentCase.Investigations)
				inv = i;
			IConversionPlugin conversion = ObexTests.Loaded<TULP2G.Conversion.IRMC.ConversionPlugin>(PluginTypes.Conversion);
			Framework.GetFramework().CreateReport(new IConversionPlugin[] { conversion }, new Investigation[] { inv });
			XmlDocument report = new XmlDocument();
			foreach (IInvItem itm in Framework.GetFramework().CurrentCase.CaseItems)
				if (itm.Name == "Report")
					report.LoadXml(itm.StringContent);
			XmlNodeList names = report.SelectNodes("//VCARD/N");
			Assert.Equal(2, names.Count);
			// names[1] is the record from pb/1.vcf, so the records keep the order of their
			// numbered files.
			Assert.Equal("Roe;Jane", names[1].InnerText);
			Assert.Equal("Dentist", report.SelectSingleNode("//VCAL/Summary").InnerText);
			// The decoded device info holds more text after the manufacturer, so only the start of
			// the trimmed text is compared.
			Assert.Equal("Nokia", report.SelectSingleNode("//XML_REPORT_ITEM[Name='Protocol.IRMC.ProtocolPlugin.DeviceInfo']/Decoded").InnerText.Trim().Substring(0, 5));
		}
	}
}
