/*
 * Checks the framework side: plug-in loading, export of a case to XML with its hashes, locking of
 * an investigation, and building a report from conversion plug-ins. Find walks the loader's
 * plug-ins of one type for an exact runtime type. ReportOf asks the framework for a report and
 * reads back the case item named Report. The tests work on the single framework that GetFramework
 * returns and on its current case.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using TULP2G;
using TULP2G.Conversion;
using TULP2G.Output;
using TULP2G.SystemPlugins;
using Xunit;

namespace TULP2G.Tests
{
	public class FrameworkTests
	{
		private static IPlugin Find(PluginTypes type, Type pluginType)
		{
			// The match is on the exact runtime type, so a subclass of pluginType is not found.
			// The result is null when no plug-in of this type is loaded.
			foreach (Plugin p in Framework.GetFramework().PluginLoader.GetPlugins(new PluginTypes[] { type }))
			{
				if (p.Reference.GetType() == pluginType)
					return p.Reference;
			}
			return null;
		}

		[Fact]
		public void LoaderFindsExportAndConversionPluginsAndSkipsAbstractClasses()
		{
			Assert.IsType<XmlExport>(Find(PluginTypes.Export, typeof(XmlExport)));
			Assert.IsType<TagValue>(Find(PluginTypes.DataConversion, typeof(TagValue)));
			// A plug-in is listed only under its own type, so TagValue does not show up as an
			// export plug-in.
			Assert.Null(Find(PluginTypes.Export, typeof(TagValue)));

			// A loader over the test assembly alone finds MarkingConversion as its only conversion
			// plug-in.
			PluginLoader loader = new PluginLoader(Framework.GetFramework(), typeof(TestPluginBase).Assembly);
			ArrayList found = loader.GetPlugins(new PluginTypes[] { PluginTypes.Conversion });
			Assert.Single(found);
			Assert.IsType<MarkingConversion>(((Plugin)found[0]).Reference);
			// Each GetPlugins call builds a new list.
			Assert.NotSame(found, loader.GetPlugins(new PluginTypes[] { PluginTypes.Conversion }));
		}

		[Fact]
		public void ExportWritesCaseInvestigationItemsAndHashes()
		{
			Framework fw = Framework.GetFramework();
			fw.CurrentCase.Name = "Case 1";
			fw.CurrentCase.Creator = "Examiner";
			Investigation inv = fw.StartInvestigation("Export test", "Examiner");
			// The text holds XML special characters and a CDATA end marker, and the export must
			// still give it back intact inside CDATA.
			fw.CreateItem("Text", "a <b> & c]]>d", "REPORT_READY_TAG_VALUE", StorageTypes.String, ItemTypes.Data);
			fw.CreateItem("Bytes", new byte[] { 1, 2, 255 }, "RAW", StorageTypes.Binary, ItemTypes.BINARY);
			fw.CreateErrorItem("Test.Error", "It failed", ErrorClass.Communication, ErrorSeverity.Serious);
			// Ending the investigation locks it, and the error item's text shows up in
			// CurrentErrorText.
			fw.EndInvestigation();
			Assert.True(inv.isLocked);
			Assert.Contains("It failed", fw.CurrentErrorText);

			string file = Path.GetTempFileName();
			IExportPlugin export = (IExportPlugin)Find(PluginTypes.Export, typeof(XmlExport));
			export.Export(file, fw.CurrentCase, new IConversionPlugin[0]);

			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			XmlElement c = doc.DocumentElement;
			Assert.Equal("Case", c.Name);
			Assert.Equal("Case 1", c.GetAttribute("Name"));
			Assert.Equal("Examiner", c.GetAttribute("Creator"));
			// The case carries a SHA1 attribute and the investigation an MD5 attribute, each the
			// base64 of the hash the object itself holds.
			Assert.Equal(Convert.ToBase64String(fw.CurrentCase.SHA1Hash), c.GetAttribute("SHA1"));
			XmlElement i = (XmlElement)c.SelectSingleNode("Investigation[@Name='Export test']");
			Assert.Equal("Examiner", i.GetAttribute("Investigator"));
			Assert.Equal(Convert.ToBase64String(inv.MD5Hash), i.GetAttribute("MD5"));

			XmlElement text = (XmlElement)i.SelectSingleNode("Item[@Name='Text']");
			Assert.Equal("String", text.GetAttribute("StorageType"));
			Assert.Equal("Data", text.GetAttribute("ItemType"));
			Assert.Null(text.Attributes["ErrorClass"]);
			Assert.Equal(XmlNodeType.CDATA, text.FirstChild.NodeType);
			Assert.Equal("a <b> & c]]>d", text.InnerText);
			// A string item's MD5 is over its UTF-8 bytes. A binary item is written as base64,
			// with a SHA1 over its raw bytes.
			Assert.Equal(Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("a <b> & c]]>d"))), text.GetAttribute("MD5"));

			XmlElement bytes = (XmlElement)i.SelectSingleNode("Item[@Name='Bytes']");
			Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 255 }), bytes.InnerText);
			Assert.Equal(Convert.ToBase64String(SHA1.Create().ComputeHash(new byte[] { 1, 2, 255 })), bytes.GetAttribute("SHA1"));

			XmlElement error = (XmlElement)i.SelectSingleNode("Item[@Name='Test.Error']");
			// Error items carry ErrorClass and ErrorSeverity attributes, which the data item above
			// lacks.
			Assert.Equal("Error", error.GetAttribute("ItemType"));
			Assert.Equal("Communication", error.GetAttribute("ErrorClass"));
			Assert.Equal("Serious", error.GetAttribute("ErrorSeverity"));
			Assert.Equal("It failed", error.InnerText);
		}

		[Fact]
		public void LockingFixesTheInvestigationHashes()
		{
			Investigation inv = new Investigation("Lock test", "Examiner");
			inv.Add(new InvItem("One", "1", "T", StorageTypes.String, ItemTypes.Data));
			// Adding an item after Lock must leave SHA1Hash as it was before the lock.
			byte[] before = inv.SHA1Hash;
			inv.Lock();
			inv.Add(new InvItem("Two", "2", "T", StorageTypes.String, ItemTypes.Data));
			Assert.Equal(before, inv.SHA1Hash);
		}

		private static string ReportOf(IConversionPlugin[] plugins, Investigation inv)
		{
			Framework fw = Framework.GetFramework();
			fw.CreateReport(plugins, new Investigation[] { inv });
			// The report is the case item named Report, with data type XML_REPORT. The method
			// gives null when there is none.
			foreach (IInvItem itm in fw.CurrentCase.CaseItems)
			{
				if (itm.Name == "Report")
				{
					Assert.Equal("XML_REPORT", itm.DataType);
					return itm.StringContent;
				}
			}
			return null;
		}

		[Fact]
		public void ConversionMakesTheReportItemWithTheFirstPluginThatConverts()
		{
			Investigation inv = new Investigation("Report test", "Examiner");
			inv.Add(new InvItem("Model", "Model: 6310i", "REPORT_READY_TAG_VALUE", StorageTypes.String, ItemTypes.Data));
			inv.Add(new InvItem("Raw", new byte[] { 7 }, "REPORT_READY_TAG_VALUE", StorageTypes.Binary, ItemTypes.Data));
			inv.Add(new InvItem("Other", "x", "OTHER", StorageTypes.String, ItemTypes.Data));
			IConversionPlugin tagValue = (IConversionPlugin)Find(PluginTypes.Conversion, typeof(TagValue));
			IConversionPlugin marking = new MarkingConversion();

			XmlDocument report = new XmlDocument();
			// Each item goes through the plug-ins in this order. Model is taken by TagValue and
			// Raw by the marking plug-in, while the OTHER item is converted by none, so two report
			// items come out.
			report.LoadXml(ReportOf(new IConversionPlugin[] { new RefusingConversion(), tagValue, marking }, inv));
			Assert.Equal("XML_REPORT", report.DocumentElement.Name);
			XmlNodeList items = report.DocumentElement.SelectNodes("XML_REPORT_ITEM");
			Assert.Equal(2, items.Count);
			Assert.Equal("Model", ((XmlElement)items[0]).GetAttribute("Name"));
			Assert.Equal("Model: 6310i", items[0].InnerText);
			// TagValue takes only String items: the binary one goes on to the next plug-in.
			Assert.Equal("marked", ((XmlElement)items[1]).GetAttribute("Name"));

			report.LoadXml(ReportOf(new IConversionPlugin[] { marking, tagValue }, inv));
			// With the marking plug-in first, it takes both Model and Raw, so TagValue never gets
			// either.
			Assert.Equal(2, report.DocumentElement.SelectNodes("XML_REPORT_ITEM[@Name='marked']").Count);

			int reports = 0;
			foreach (IInvItem itm in Framework.GetFramework().CurrentCase.CaseItems)
				if (itm.Name == "Report") reports++;
			// A second report replaces the case's Report item instead of adding another one.
			Assert.Equal(1, reports);

			// A plug-in that fails gives an error item, and the report is still made.
			report.LoadXml(ReportOf(new IConversionPlugin[] { new FailingConversion(), tagValue }, inv));
			// After the failure, Model is not passed on to TagValue, so the report has no items,
			// and the error text holds Model: broken.
			Assert.Empty(report.DocumentElement.ChildNodes);
			Assert.Contains("Model: broken", Framework.GetFramework().CurrentErrorText);
		}
	}
}
