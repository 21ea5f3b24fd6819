/*
 * Checks the AT_ETSI conversion plug-in by feeding it the stored text of one AT command and
 * reading back the XML report item it makes. That stored text is the command, "::", then the
 * phone's reply lines. Convert builds each item from a command name, such as CCLK or CMGL.SM, and
 * the tests query the item's Decoded and Meaning nodes with XPath. The last test checks that an
 * item of another data type gets no report at all.
 */
using System;
using System.Xml;
using TULP2G;
using TULP2G.Conversion.AT_ETSI;
using TULP2G.Output;
using Xunit;

namespace TULP2G.Tests
{
	public class AtEtsiConversionTests
	{
		/// <summary>
		/// Wraps the content in an AT_ETSI string data item named by the command after the fixed
		/// prefix, and returns the report element that the loaded conversion plug-in makes of it.
		/// </summary>
		private static XmlElement Convert(string command, string content)
		{
			return IrmcConversionTests.ReportItem(ObexTests.Loaded<ConversionPlugin>(PluginTypes.Conversion),
				new InvItem("Protocol.AT_ETSI.ProtocolPlugin.AT_ETSI." + command, content, "AT_ETSI", StorageTypes.String, ItemTypes.Data));
		}

		[Fact]
		public void ClockGivesDateAndTimeWithTheTwoDigitYearRule()
		{
			// The clock reply is yy/MM/dd with a zone suffix. The expected decoded date is
			// reversed to dd/MM/yy, so 04/03/07 gives 07/03/04 and a Meaning date of 7 March 2004,
			// and the +04 zone does not show in the time.
			XmlElement item = Convert("CCLK", "AT+CCLK?::\r\n+CCLK: \"04/03/07,10:15:00+04\"\r\n\r\nOK\r\n");
			Assert.Equal("07/03/04", item.SelectSingleNode("Decoded/Date").InnerText);
			Assert.Equal("10:15:00", item.SelectSingleNode("Decoded/Time").InnerText);
			Assert.Equal(new DateTime(2004, 3, 7).ToLongDateString(), item.SelectSingleNode("Meaning/Date").InnerText);
			// The two-digit year 99 must give 1999, while 04 above gave 2004.
			item = Convert("CCLK", "AT+CCLK?::\r\n+CCLK: \"99/12/31,23:59:58\"\r\n\r\nOK\r\n");
			Assert.Equal(new DateTime(1999, 12, 31).ToLongDateString(), item.SelectSingleNode("Meaning/Date").InnerText);
			// A negative zone suffix, here -20, must also be left out of the decoded time.
			item = Convert("CCLK", "AT+CCLK?::\r\n+CCLK: \"24/03/01,08:20:45-20\"\r\n\r\nOK\r\n");
			Assert.Equal("01/03/24", item.SelectSingleNode("Decoded/Date").InnerText);
			Assert.Equal("08:20:45", item.SelectSingleNode("Decoded/Time").InnerText);
		}

		[Fact]
		public void LocksGiveTheStatusPerClass()
		{
			// Three queries: SC with one status line, AO with two status lines that each name a
			// class, and PS answered ERROR. Only the first two may give a facility.
			XmlElement item = Convert("CLCK", "AT+CLCK=\"SC\",2::\r\n+CLCK: 1\r\n\r\nOK\r\n"
				+ "AT+CLCK=\"AO\",2::\r\n+CLCK: 0,1\r\n\r\n+CLCK: 1,4\r\n\r\nOK\r\n"
				+ "AT+CLCK=\"PS\",2::\r\nERROR\r\n");
			XmlNodeList facilities = item.SelectNodes("Decoded/*");
			Assert.Equal(2, facilities.Count);
			// Without a class the status holds for voice, data and fax; with one, for that class.
			Assert.Equal(3, facilities[0].SelectNodes(".//*[text()='lock']").Count);
			// In AO, status 1 with a class gives one lock and status 0 with a class gives one
			// unlock, each for its class alone.
			Assert.Single(facilities[1].SelectNodes(".//*[text()='lock']"));
			Assert.Single(facilities[1].SelectNodes(".//*[text()='unlock']"));
		}

		[Fact]
		public void SmsListingGivesAddressesTextsAndParts()
		{
			// The CPMS and CMGF exchanges come before the listing and must give no SMS node.
			// Exactly six come out, one for each +CMGL line.
			XmlElement item = Convert("CMGL.SM", "AT+CPMS=\"SM\"::\r\n+CPMS: 4,20\r\n\r\nOK\r\nAT+CMGF=0::\r\nOK\r\nAT+CMGL=4::\r\n"
				+ "+CMGL: 1,1,,28\r\n07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37\r\n"
				+ "+CMGL: 2,3,,23\r\n0011000B916407281553F80000AA0AE8329BFD4697D9EC37\r\n"
				+ "+CMGL: 3,0,,29\r\n07911326040000F0040B911346610089F60008993092516195800A0047007200FC00DF0065\r\n"
				+ "+CMGL: 4,1,,33\r\n07911326040000F0440B911346610089F60000993092516195800F050003CC0201A061391DF4769701\r\n"
				+ "+CMGL: 5,1,,24\r\n07917283010010F5040BD0CDBC30EC5E0300009930925161958005C8329BFD06\r\n"
				+ "+CMGL: 6,3,,28\r\n0051000B916407281553F80000AA1006080412340201D0B09C0EA2DFDF\r\n\r\nOK\r\n");
			XmlNodeList sms = item.SelectNodes("Decoded/SMS");
			Assert.Equal(6, sms.Count);

			Assert.Equal("SMS_DELIVER", sms[0].SelectSingleNode("Type").InnerText);
			Assert.Equal("27838890001", sms[0].SelectSingleNode("Sender").InnerText);
			Assert.Equal("hellohello", sms[0].SelectSingleNode("Text").InnerText);
			// Only checks that the timestamp holds 99, leaving its format free.
			Assert.Contains("99", sms[0].SelectSingleNode("ServiceCentreTimeStamp").InnerText);

			Assert.Equal("SMS_SUBMIT", sms[1].SelectSingleNode("Type").InnerText);
			Assert.Equal("+46708251358", sms[1].SelectSingleNode("Recipient").InnerText);
			Assert.Equal("hellohello", sms[1].SelectSingleNode("Text").InnerText);

			Assert.Equal("+31641600986", sms[2].SelectSingleNode("Sender").InnerText);
			// Non-ASCII letters must survive the decoding into the report text.
			Assert.Equal("Grüße", sms[2].SelectSingleNode("Text").InnerText);

			Assert.Equal("Part one", sms[3].SelectSingleNode("Text").InnerText);
			// A part of a concatenated message carries its reference, part number and total in
			// separate nodes: here reference 204, part 1 of 2.
			Assert.Equal("204", sms[3].SelectSingleNode("ConcatNumber").InnerText);
			Assert.Equal("1", sms[3].SelectSingleNode("ConcatPart").InnerText);
			Assert.Equal("2", sms[3].SelectSingleNode("ConcatTotal").InnerText);

			// An alphanumeric sender; a sent message without service centre, after a 7-octet header.
			Assert.Equal("MyBank", sms[4].SelectSingleNode("Sender").InnerText);
			Assert.Equal("Hello", sms[4].SelectSingleNode("Text").InnerText);
			Assert.Equal("", sms[5].SelectSingleNode("ServiceCentre").InnerText);
			Assert.Equal("+46708251358", sms[5].SelectSingleNode("Recipient").InnerText);
			Assert.Equal("Part two", sms[5].SelectSingleNode("Text").InnerText);
		}

		[Fact]
		public void SmsListingGivesValidityInWeeksEightBitDataAndTheRecipientOfACommand()
		{
			// The listing stands alone here, with no CPMS or CMGF exchange before it.
			XmlElement item = Convert("CMGL.SM", "AT+CMGL=4::\r\n"
				+ "+CMGL: 1,3,,23\r\n0011000B916407281553F80000C50AE8329BFD4697D9EC37\r\n"
				+ "+CMGL: 2,1,,26\r\n00440B911346610089F600049930925161958008050003CC02014142\r\n"
				+ "+CMGL: 3,1,,22\r\n00040B911346610089F600F49930925161958003000102\r\n"
				+ "+CMGL: 4,3,,17\r\n0002050001070B916407281553F803414243\r\n\r\nOK\r\n");
			XmlNodeList sms = item.SelectNodes("Decoded/SMS");
			// The validity period must come out in weeks, as a number followed by wks.
			Assert.Equal("5 wks", sms[0].SelectSingleNode("ValidityPeriod").InnerText);
			// 8-bit data after a header; data of the data coding/message class group, not text.
			Assert.Equal("4142", sms[1].SelectSingleNode("Text").InnerText);
			Assert.Equal("00 01 02", sms[2].SelectSingleNode("Text").InnerText);
			// A command message is expected to have a Recipient shown as an international number.
			Assert.Equal("SMS_COMMAND", sms[3].SelectSingleNode("Type").InnerText);
			Assert.Equal("+46708251358", sms[3].SelectSingleNode("Recipient").InnerText);
		}

		[Fact]
		public void IdentityComesThroughAsItsReplyAndOtherDataTypesAreLeft()
		{
			XmlElement item = Convert("CGMI", "AT+CGMI::\r\nNokia\r\n\r\nOK\r\n");
			// An identity command is not decoded: Commando holds the command name and Decoded
			// holds the stored text unchanged.
			Assert.Equal("CGMI", item.SelectSingleNode("Commando").InnerText);
			Assert.Equal("AT+CGMI::\r\nNokia\r\n\r\nOK\r\n", item.SelectSingleNode("Decoded").InnerText);

			string type = "XML_REPORT_ITEM";
			XmlElement input = new XmlDocument().CreateElement("Item");
			// A data type the plug-in does not convert, here IRMC, gives null instead of a report
			// item.
			Assert.Null(ObexTests.Loaded<ConversionPlugin>(PluginTypes.Conversion).Convert("IRMC", input, ref type));
		}
	}
}
