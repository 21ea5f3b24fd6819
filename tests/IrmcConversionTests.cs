/*
 * Tests for the IrMC conversion plug-in. Each test builds an investigation item under the name the
 * IrMC protocol plug-in gives it and runs the framework's report creation with the conversion
 * plug-in. It then reads the resulting XML_REPORT_ITEM back with XPath. The part of the item name
 * after the prefix selects the decoder, and the two unknown names tested yield no report item at
 * all. The last three tests call ConvertBits directly for GSM 7-bit unpacking, BCD digits and
 * quoted-printable decoding.
 */
using System;
using System.Xml;
using TULP2G;
using TULP2G.Conversion.IRMC;
using TULP2G.Output;
using TULP2G.Toolkit;
using Xunit;

namespace TULP2G.Tests
{
	public class IrmcConversionTests
	{
		/// <summary>
		/// Converts one item through the framework's conversion step with the plug-in, and returns
		/// its report item (null when it was not converted).
		/// </summary>
		internal static XmlElement ReportItem(IConversionPlugin plugin, InvItem item)
		{
			// A new investigation that holds only this item keeps items from other tests out of
			// the report built below.
			Investigation inv = new Investigation("Conversion", "Examiner");
			inv.Add(item);
			// CreateReport adds a case item named Report that holds the report XML; the loop
			// returns from the first such item it finds.
			Framework.GetFramework().CreateReport(new IConversionPlugin[] { plugin }, new Investigation[] { inv });
			foreach (IInvItem itm in Framework.GetFramework().CurrentCase.CaseItems)
			{
				if (itm.Name == "Report")
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(itm.StringContent);
					// SelectSingleNode gives null when the report root has no XML_REPORT_ITEM
					// child, which the unknown-name test relies on.
					return (XmlElement)doc.DocumentElement.SelectSingleNode("XML_REPORT_ITEM");
				}
			}
			// Reached only when the case holds no item named Report.
			return null;
		}

		/// <summary>
		/// Converts one item, as CommandIRMC stores it, with the IrMC plug-in.
		/// </summary>
		private static XmlElement Convert(string name, string content)
		{
			// The part after the protocol prefix, such as VCARD.pb, comes back as the report
			// item's Command and decides how the content is decoded.
			return ReportItem(ObexTests.Loaded<ConversionPlugin>(PluginTypes.Conversion),
				new InvItem("Protocol.IRMC.ProtocolPlugin." + name, content, "IRMC", StorageTypes.EXTERNAL_STORAGE, ItemTypes.BINARY));
		}

		private static string Text(XmlElement item, string path)
		{
			// A path that matches nothing makes this throw NullReferenceException, so a missing
			// node fails the test rather than comparing as an empty string.
			return item.SelectSingleNode(path).InnerText;
		}

		[Fact]
		public void VCardGivesNamesNumbersAndCallTimes()
		{
			// The first card's N value is quoted-printable UTF-8 split by a soft line break
			// (=CRLF), so the decoder must join the lines before decoding the bytes; the second
			// card has a plain N line.
			XmlElement item = Convert("VCARD.pb",
				"BEGIN:VCARD\r\nVERSION:2.1\r\nN;CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE:M=C3=BCller;J=\r\nan\r\n"
				+ "TEL;CELL:+31612345678\r\nTEL;TYPE=HOME:0101234567\r\nX-IRMC-LUID:12\r\nX-IRMC-CALL-DATETIME:20040307T101500\r\nEND:VCARD\r\n"
				+ "BEGIN:VCARD\r\nVERSION:2.1\r\nN:Smith;Ann\r\nEND:VCARD\r\n");
			Assert.Equal("VCARD", Text(item, "Heading"));
			Assert.Equal("VCARD.pb", Text(item, "Command"));
			Assert.Equal(2, item.SelectNodes("Decoded/VCARD").Count);
			Assert.Equal("Müller;Jan", Text(item, "Decoded/VCARD[1]/N"));
			// TEL entries are told apart by a Type attribute, taken from the parameter whether it
			// is written bare (CELL) or as TYPE=HOME.
			Assert.Equal("+31612345678", Text(item, "Decoded/VCARD[1]/TEL[@Type='CELL']"));
			Assert.Equal("0101234567", Text(item, "Decoded/VCARD[1]/TEL[@Type='HOME']"));
			// Hyphens in property names become underscores in the element names.
			Assert.Equal("12", Text(item, "Decoded/VCARD[1]/X_IRMC_LUID"));
			// The compact vCard time 20040307T101500 is written as 2004-03-07 10:15:00.
			Assert.Equal("2004-03-07 10:15:00", Text(item, "Decoded/VCARD[1]/X_IRMC_CALL_DATETIME"));
			Assert.Equal("Smith;Ann", Text(item, "Decoded/VCARD[2]/N"));
		}

		[Fact]
		public void VCalendarGivesEventsAndTodos()
		{
			XmlElement item = Convert("VCAL",
				"BEGIN:VCALENDAR\r\nVERSION:1.0\r\nBEGIN:VEVENT\r\nSUMMARY:Meeting room 4\r\nDTSTART:19990412T130000Z\r\n"
				+ "DTEND:19990412T140000Z\r\nLOCATION;CHARSET=ISO-8859-1;ENCODING=QUOTED-PRINTABLE:Caf=E9\r\nEND:VEVENT\r\n"
				+ "BEGIN:VTODO\r\nSUMMARY:Call\r\nDUE:20040307T000000\r\nSTATUS:COMPLETED\r\nEND:VTODO\r\nEND:VCALENDAR\r\n");
			// Each VEVENT or VTODO inside the calendar becomes its own VCAL element, with CalType
			// naming the component and Version taken from the enclosing calendar.
			Assert.Equal("VEVENT", Text(item, "Decoded/VCAL[1]/CalType"));
			Assert.Equal("Meeting room 4", Text(item, "Decoded/VCAL[1]/Summary"));
			// A trailing Z in the date gives the UTC suffix; the VTODO due date has no Z and gets
			// none.
			Assert.Equal("1999-04-12 13:00:00 UTC", Text(item, "Decoded/VCAL[1]/StartDate"));
			// The location is quoted-printable in ISO-8859-1, so one encoded byte yields one
			// accented character.
			Assert.Equal("Café", Text(item, "Decoded/VCAL[1]/Location"));
			Assert.Equal("1.0", Text(item, "Decoded/VCAL[1]/Version"));
			Assert.Equal("VTODO", Text(item, "Decoded/VCAL[2]/CalType"));
			Assert.Equal("2004-03-07 00:00:00", Text(item, "Decoded/VCAL[2]/Due"));
			Assert.Equal("COMPLETED", Text(item, "Decoded/VCAL[2]/Status"));
		}

		[Fact]
		public void VNoteGivesBodyAndDates()
		{
			XmlElement item = Convert("VNOTE",
				"BEGIN:VNOTE\r\nVERSION:1.1\r\nBODY:Buy milk\r\nDCREATED:20040307T101500Z\r\nX-IRMC-LUID:881\r\nEND:VNOTE\r\n");
			Assert.Equal("Buy milk", Text(item, "Decoded/VNOTE/BODY"));
			Assert.Equal("2004-03-07 10:15:00 UTC", Text(item, "Decoded/VNOTE/DCREATED"));
			Assert.Equal("881", Text(item, "Decoded/VNOTE/X_IRMC_LUID"));
		}

		[Fact]
		public void VMessageGivesSenderRecipientAndText()
		{
			// The sender comes from the vCard directly under VMSG and the recipient from the vCard
			// in the outer VENV. The text comes from the VBODY nested in the inner VENV.
			XmlElement item = Convert("VMSG.in",
				"BEGIN:VMSG\r\nVERSION:1.1\r\nX-IRMC-STATUS:READ\r\nX-IRMC-BOX:INBOX\r\n"
				+ "BEGIN:VCARD\r\nVERSION:2.1\r\nN:\r\nTEL:+31612345678\r\nEND:VCARD\r\n"
				+ "BEGIN:VENV\r\nBEGIN:VCARD\r\nVERSION:2.1\r\nTEL:+31687654321\r\nEND:VCARD\r\n"
				+ "BEGIN:VENV\r\nBEGIN:VBODY\r\nDate:2004/03/07,10:15:00\r\nSee you\r\nat eight\r\nEND:VBODY\r\nEND:VENV\r\nEND:VENV\r\nEND:VMSG\r\n");
			Assert.Equal("READ", Text(item, "Decoded/VMSG/Status"));
			Assert.Equal("INBOX", Text(item, "Decoded/VMSG/Box"));
			Assert.Equal("+31612345678", Text(item, "Decoded/VMSG/From"));
			Assert.Equal("+31687654321", Text(item, "Decoded/VMSG/To"));
			// The slash-and-comma Date line inside VBODY is written in the dashed date format and
			// is left out of Body.
			Assert.Equal("2004-03-07 10:15:00", Text(item, "Decoded/VMSG/Date"));
			// The body lines are joined with a bare line feed, not CRLF.
			Assert.Equal("See you\nat eight", Text(item, "Decoded/VMSG/Body"));

			// A message that ends with its END:VMSG, without a line break after it.
			item = Convert("VMSG.in", "BEGIN:VMSG\r\nVERSION:1.1\r\nX-IRMC-BOX:INBOX\r\nEND:VMSG");
			Assert.Equal("INBOX", Text(item, "Decoded/VMSG/Box"));
		}

		[Fact]
		public void InfoLogGivesItsRecordCounts()
		{
			XmlElement item = Convert("InfoLog.PB",
				"Total-Records:12\r\nMaximum-Records:500\r\nLast-Used-Index:13\r\nIEL:0x02\r\nSAI:YES\r\nSAU:NO\r\nDID:1234\r\n");
			Assert.Equal("InfoLog", Text(item, "Heading"));
			Assert.Equal("YES", Text(item, "Decoded/INFOLOG/SAI"));
			Assert.Equal("NO", Text(item, "Decoded/INFOLOG/SAU"));
			// The counts are only searched for as text within Decoded, so this test fixes no
			// element names for them.
			Assert.Contains("12", item.SelectSingleNode("Decoded").InnerXml);
			Assert.Contains("500", item.SelectSingleNode("Decoded").InnerXml);
		}

		[Fact]
		public void DeviceInfoGivesTheDevice()
		{
			XmlElement item = Convert("DeviceInfo",
				"MANU:Sony Ericsson\r\nMOD:T610\r\nSN:350123456789012\r\nIRMC-VERSION:1.1\r\nSW-DATE:20030506\r\n"
				+ "HW-DATE:20020304\r\nFW-VERSION:R1A\r\nFW-DATE:20030102\r\n");
			string decoded = item.SelectSingleNode("Decoded").InnerXml;
			Assert.Contains(">Sony Ericsson<", decoded);
			Assert.Contains(">T610<", decoded);
			Assert.Contains(">350123456789012<", decoded);
			// SW-DATE 20030506 becomes 2003-05-06; the // steps find the fields at any depth under
			// Decoded.
			Assert.Contains(">2003-05-06<", decoded);
			Assert.Equal("2002-03-04", Text(item, "Decoded//Hardwaredate"));
			Assert.Equal("R1A", Text(item, "Decoded//Firmwareversion"));
			Assert.Equal("2003-01-02", Text(item, "Decoded//Firmwaredate"));
		}

		[Fact]
		public void ChangeLogGivesTheChangesAndTheCounter()
		{
			// A change-counter item, named with .CC., decodes to its bare content as
			// ChangeCounter.
			Assert.Equal("17", Text(Convert("VCARD.CC.pb", "17"), "Decoded/ChangeCounter"));

			XmlElement item = Convert("VCARD.LOG",
				"SN:350123456789012\r\nDID:1234\r\nTotal-Records:2\r\nMaximum-Records:500\r\n*\r\nM:12:20040307T101500:5\r\nD:13:20040307T101600:6\r\n");
			Assert.Equal("ChangeLog", Text(item, "Heading"));
			string decoded = item.SelectSingleNode("Decoded").InnerXml;
			Assert.Contains(">350123456789012<", decoded);
			Assert.Contains(">1234<", decoded);
			Assert.Contains("20040307T101600", decoded);
		}

		[Fact]
		public void UnknownItemNameGivesNoReportItem()
		{
			// Neither name is decoded, so ReportItem returns null for both.
			Assert.Null(Convert("VBOOKMARK", "BEGIN:VBKM\r\nEND:VBKM\r\n"));
			Assert.Null(Convert("RTC", "MjAwNDAzMDdUMTAxNTAw"));
		}

		[Fact]
		public void ConvertBitsUnpacksGsmSevenBitWithNonAsciiCharacters()
		{
			// The second argument counts septets. The euro sign takes two of them in GSM 7-bit (an
			// escape and its code), so the nine characters of the first string need ten.
			Assert.Equal("Grüße 10€", ConvertBits.UnCompresAscii7(ConvertBits.HexString2HexBytes("47B9DF5306C5609B32"), 10));
			Assert.Equal("hellohello", ConvertBits.UnCompresAscii7(ConvertBits.HexString2HexBytes("E8329BFD4697D9EC37"), 10));
		}

		[Fact]
		public void ConvertBitsBcdDigitsSkipTheFiller()
		{
			string digits = "";
			foreach (byte b in ConvertBits.HexString2HexBytes("1316325476F8BA"))
				digits += ConvertBits.ExtBCDDec[ConvertBits.LSNibble(b)] + ConvertBits.ExtBCDDec[ConvertBits.MSNibble(b)];
			Assert.Equal("31612345678*#", digits);
		}

		[Fact]
		public void ConvertBitsDecodesQuotedPrintableInItsCharset()
		{
			Assert.Equal("Grüße", ConvertBits.DecodedData("UTF-8", "QUOTED-PRINTABLE", "Gr=C3=BC=C3=9Fe"));
			// The =CRLF soft break is removed while the space after it stays, which gives the
			// single space in the result.
			Assert.Equal("été à", ConvertBits.DecodedData("ISO-8859-1", "QUOTED-PRINTABLE", "=E9t=E9=\r\n =E0"));
			// With the 8BIT encoding the text is returned unchanged, so =41 stays as it is.
			Assert.Equal("=41", ConvertBits.DecodedData("", "8BIT", "=41"));
		}
	}
}
