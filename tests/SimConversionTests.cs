/*
 * Checks that the SIM conversion plug-in turns items read from a card image into XML reports.
 * Converted reads the image through the protocol tests' Run with PIN 1234, takes the named item
 * and passes it to the loaded SimConversionPlugin, and Text reads one node's inner text by XPath.
 * One test checks the decoded headers of an EF and a DF on the GSM card; the other loads a USIM
 * phonebook image from the test output folder and checks the entries built from several files.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using TULP2G;
using TULP2G.Conversion;
using TULP2G.Output;
using Xunit;

namespace TULP2G.Tests
{
	public class SimConversionTests
	{
		/// <summary>
		/// Reads the card with ProtocolSIM and converts the item of the name with the SIM
		/// conversion plug-in, as the framework's conversion step does.
		/// </summary>
		private static XmlElement Converted(string image, string name)
		{
			// The image's own PIN line must accept 1234, or Run throws before any item exists.
			Hashtable items = SimProtocolTests.Run(image, "1234");
			Assert.True(items.ContainsKey(name), name + " missing");
			return IrmcConversionTests.ReportItem(ObexTests.Loaded<SimConversionPlugin>(PluginTypes.Conversion), (InvItem)items[name]);
		}

		private static string Text(XmlNode node, string path)
		{
			// SelectSingleNode returns null for a missing node, so a missing element fails the
			// test with a NullReferenceException rather than an assertion.
			return node.SelectSingleNode(path).InnerText;
		}

		[Fact]
		public void GsmHeadersAreDecoded()
		{
			XmlElement adn = Converted(SimProtocolTests.GsmCard, "TULP2G.Protocol.SIM.FileData.3F00/7F10/6F3A");
			Assert.Equal("6F3A", Text(adn, "Decoded/FileId"));
			Assert.Equal("EF", Text(adn, "Decoded/FileType"));
			Assert.Equal("LINEAR_FIXED", Text(adn, "Decoded/FileStructure"));
			Assert.Equal("CHV1", Text(adn, "Decoded/Read"));
			Assert.Equal("ADM1", Text(adn, "Decoded/Update"));
			Assert.Equal("NOT_INVALIDATED_NOT_READABLE_OR_UPDATABLE", Text(adn, "Decoded/FileStatus"));
			// 30 is the record length given by the LINEAR 30 line of the GSM image.
			Assert.Equal("30", Text(adn, "Decoded/RecordLength"));
			// The content starts with the first bytes of the Adn constant.
			Assert.StartsWith("4A6F686E", Text(adn, "Decoded/Content"));

			XmlElement df = Converted(SimProtocolTests.GsmCard, "TULP2G.Protocol.SIM.FileData.3F00/7F20");
			Assert.Equal("DF", Text(df, "Decoded/FileType"));
			// The tries counts come from the image's PIN line (3) and PUK line (10).
			Assert.Equal("ENABLED", Text(df, "Decoded/CHV1"));
			Assert.Equal("INITIALISED", Text(df, "Decoded/CHV1Status"));
			Assert.Equal("3", Text(df, "Decoded/CHV1TriesLeft"));
			Assert.Equal("10", Text(df, "Decoded/UnblockCHV1TriesLeft"));
		}

		[Fact]
		public void PhonebooksGiveTheirEntries()
		{
			// The image is read relative to the test assembly's folder, so the data file has to be
			// copied to the build output.
			string image = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/usim-phonebook.txt"));
			XmlNodeList entries = Converted(image, "TULP2G.Protocol.SIM.Phonebook").SelectNodes("Decoded/Entry");
			Assert.Equal(4, entries.Count);

			// Type 1: the files line up with EF-ADN; the number continues in EXT1.
			Assert.Equal("John", Text(entries[0], "Name"));
			Assert.Equal("Johnny", Text(entries[0], "SecondName"));
			Assert.Equal("06123456789012", Text(entries[0], "Number"));
			Assert.Equal("0123456789", Text(entries[0], "AdditionalNumber"));
			Assert.Equal("Work", ((XmlElement)entries[0].SelectSingleNode("AdditionalNumber")).GetAttribute("Type"));
			Assert.Equal("Family", Text(entries[0], "Group"));
			Assert.Equal("False", Text(entries[0], "Hidden"));

			Assert.Equal("+31201234567", Text(entries[1], "Number"));
			Assert.Equal("Annie", Text(entries[1], "SecondName"));
			Assert.Equal(2, entries[1].SelectNodes("Group").Count);
			Assert.Equal("True", Text(entries[1], "Hidden"));

			// Type 2: through EF-IAP.
			Assert.Equal("Piet", Text(entries[2], "Name"));
			Assert.Equal("Pete", Text(entries[2], "SecondName"));
			Assert.Equal("piet@example.org", Text(entries[2], "Email"));
			Assert.Equal("Kay", Text(entries[3], "SecondName"));
			// An entry with no email still gets an empty Email element; Text returns an empty
			// string instead of failing.
			Assert.Equal("", Text(entries[3], "Email"));
		}
	}
}
