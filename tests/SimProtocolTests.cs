/*
 * Drives ProtocolSIM on card images written as text, with lines for the PIN and PUK with their
 * tries and for files with their path, kind, record length and hex content. Run writes the image
 * to a temporary file and points the card reader at it. It sets the protocol's PIN and PUK
 * settings and returns the items from ObexTests.Run, keyed by name. Content checks that an item
 * exists and decodes its base64 content. The tests check the items read from GSM and USIM images,
 * PIN handling, and two response parsers that are called directly.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TULP2G;
using TULP2G.Communication;
using TULP2G.Output;
using TULP2G.Protocol;
using Xunit;

namespace TULP2G.Tests
{
	public class SimProtocolTests
	{
		/// <summary>
		/// The 60 bytes make two 30-byte records for the LINEAR 30 lines that use it, and the
		/// second record is all FF.
		/// </summary>
		internal const string Adn = "4A6F686EFFFFFFFFFFFFFFFFFFFFFFFF" + "06811032547698FFFFFFFFFFFFFF" // John, 0123456789
			+ "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
		/// <summary>
		/// The same 16-byte value is used in the EF-DIR record and on the 7FFF ADF line, which
		/// links the application record to 7FFF.
		/// </summary>
		internal const string Aid = "A0000000871002FFFFFFFF8907090000";

		internal const string GsmCard = "PIN 1234 3\nPUK 12345678 10\n3F00 DF\n3F00/2FE2 TRANSPARENT 98132701000000000000\n"
			+ "3F00/7F20 DF\n3F00/7F20/6F07 TRANSPARENT 082940080000000010\n3F00/7F10 DF\n3F00/7F10/6F3A LINEAR 30 " + Adn + " DEACTIVATED\n";

		/// <summary>
		/// The PIN line is a parameter, so tests can set the stored PIN and its tries, for example
		/// PIN 4321 0 for a blocked PIN.
		/// </summary>
		internal static string UsimCard(string pin)
		{
			return pin + "\nPUK 12345678 10\n3F00 DF\n3F00/2FE2 TRANSPARENT 98132701000000000000\n"
				+ "3F00/2F00 LINEAR 32 61124F10" + Aid + "FFFFFFFFFFFFFFFFFFFFFFFF\n"
				+ "7FFF ADF " + Aid + "\n7FFF/6F07 TRANSPARENT 082940080000000020\n7FFF/5F3A DF\n"
				+ "7FFF/5F3A/4F30 LINEAR 20 A80AC0034F3A01C4034F4A02A906C3034F4901FFFF\n"
				+ "7FFF/5F3A/4F3A LINEAR 30 " + Adn + "\n7FFF/5F3A/4F4A LINEAR 17 0381214365FFFFFFFFFFFFFFFFFFFFFFFF\n"
				+ "7FFF/5F3A/4F49 LINEAR 10 4A6FFFFFFFFFFFFFFFFF\n";
		}

		/// <summary>
		/// Runs ProtocolSIM through the card reader on the card image.
		/// </summary>
		internal static Hashtable Run(string image, string pin)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, image);
			CardReader reader = ObexTests.Loaded<CardReader>(PluginTypes.Communication);
			// The reader's first setting is the path of the image file.
			reader.Settings[0].EnteredValue = file;
			ProtocolSIM sim = ObexTests.Loaded<ProtocolSIM>(PluginTypes.Protocol);
			sim.Settings[0].EnteredValue = pin;
			// This PUK matches the PUK line of every image here, so a blocked PIN can be
			// unblocked.
			sim.Settings[1].EnteredValue = "12345678";
			return ObexTests.Run(sim, reader);
		}

		private static byte[] Content(Hashtable items, string name)
		{
			Assert.True(items.ContainsKey(name), name + " missing");
			return Convert.FromBase64String(((IInvItem)items[name]).StringContent);
		}

		[Fact]
		public void GsmSimIsReadWithHeadersAndAdnRehabilitated()
		{
			Hashtable items = Run(GsmCard, "1234");
			byte[] imsi = Content(items, "TULP2G.Protocol.SIM.FileData.3F00/7F20/6F07");
			Assert.Equal("SIM_ETSI_11_11_FILE", ((IInvItem)items["TULP2G.Protocol.SIM.FileData.3F00/7F20/6F07"]).DataType);
			// The GSM header (15 bytes for an EF: size 9, FID 6F07, type EF) and then the content.
			Assert.Equal(15 + 9, imsi.Length);
			Assert.Equal(new byte[] { 0x6F, 0x07, 0x04 }, new byte[] { imsi[4], imsi[5], imsi[6] });
			// Index 23 is the last of the 9 content bytes after the 15-byte header, and it matches
			// the final 10 of the 6F07 content in GsmCard.
			Assert.Equal(0x10, imsi[23]);
			Assert.Equal("true", ((IInvItem)items["TULP2G.Protocol.SIM.ADNRehabilitated"]).StringContent);
			byte[] adn = Content(items, "TULP2G.Protocol.SIM.FileData.3F00/7F10/6F3A");
			// The first content byte after the 15-byte header is the first byte of Adn.
			Assert.Equal(0x4A, adn[15]);
			Assert.Equal(23, Content(items, "TULP2G.Protocol.SIM.FileData.3F00/7F20").Length);
			// 6F46 has no line in the image, so no item is produced for it.
			Assert.False(items.ContainsKey("TULP2G.Protocol.SIM.FileData.3F00/7F20/6F46"));
			// MD5 and SHA-1 digests are 16 and 20 bytes long.
			Assert.Equal(16, Content(items, "TULP2G.Protocol.SIM.DeviceHash.MD5").Length);
			Assert.Equal(20, Content(items, "TULP2G.Protocol.SIM.DeviceHash.SHA1").Length);
		}

		[Fact]
		public void UsimIsReadWithItsApplicationAndPhonebook()
		{
			Hashtable items = Run(UsimCard("PIN 1234 3"), "1234");
			Assert.Equal("ETSI_131_102_FILE", ((IInvItem)items["TULP2G.Protocol.SIM.FileData.7FFF/6F07"]).DataType);
			byte[] imsi = Content(items, "TULP2G.Protocol.SIM.FileData.7FFF/6F07");
			// USIM file items start with the select response, whose first byte is 0x62 as in the
			// parse test below.
			Assert.Equal(0x62, imsi[0]);
			// The last byte is the final 20 of the 7FFF/6F07 content in UsimCard.
			Assert.Equal(0x20, imsi[imsi.Length - 1]);
			byte[] phonebook = Content(items, "TULP2G.Protocol.SIM.Phonebook");
			Assert.Equal(0, phonebook[0]);
			Assert.True(items.ContainsKey("TULP2G.Protocol.SIM.FileData.7FFF/5F3A/4F4A"));
			Assert.True(items.ContainsKey("TULP2G.Protocol.SIM.DeviceHash.SHA1"));
		}

		[Fact]
		public void WrongPinReportsTriesLeftAndBlockedPinIsUnblocked()
		{
			FrameworkException ex = Assert.Throws<FrameworkException>(delegate { Run(GsmCard, "9999"); });
			// The GSM image allows 3 tries, so one wrong PIN leaves 2.
			Assert.Contains("2 tries left", ex.Message);

			// The stored PIN has 0 tries left, yet the read still works through the PUK setting,
			// even though 4321 differs from the PIN that Run enters.
			Hashtable items = Run(UsimCard("PIN 4321 0"), "1234");
			Assert.True(items.ContainsKey("TULP2G.Protocol.SIM.FileData.7FFF/6F07"));

			// The last try of a USIM PIN: the card refuses it with no tries left (its warning box
			// is closed as shown).
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// OpenForms is copied first, because closing a form changes that collection while
				// it is being enumerated.
				foreach (Form form in new ArrayList(Application.OpenForms))
					if (form.Text == "Invalid PIN code")
						form.Close();
			};
			timer.Start();
			ex = Assert.Throws<FrameworkException>(delegate { Run(UsimCard("PIN 1234 1"), "9999"); });
			// Stopping the timer keeps it from closing forms that open in later tests.
			timer.Stop();
			Assert.Contains("0 tries left", ex.Message);
		}

		[Fact]
		public void UsimAfterAnEmptyAndAnIsimEfDirRecordIsReadWithTheImagesOfEfImg()
		{
			// The first 32-byte record is "6100" plus 30 FF bytes. The second is 4 bytes, a
			// 16-byte application id that differs from Aid, and 12 FF bytes, so the reader has to
			// pass both before it reaches the USIM record.
			string isim = "6100" + new string('F', 60) + "61124F10A0000000871004FFFFFFFF8907090000FFFFFFFFFFFFFFFFFFFFFFFF";
			// Both records go in front of the USIM record in 2F00, and the image files under 5F50
			// are appended at the end.
			string image = UsimCard("PIN 1234 3").Replace("2F00 LINEAR 32 ", "2F00 LINEAR 32 " + isim)
				+ "3F00/7F10 DF\n3F00/7F10/5F50 DF\n3F00/7F10/5F50/4F20 LINEAR 19 020808114F0100000004" + "0808114F0200000004\n"
				+ "3F00/7F10/5F50/4F01 TRANSPARENT 01020304\n3F00/7F10/5F50/4F02 TRANSPARENT 05060708\n";
			Hashtable items = Run(image, "1234");
			Assert.Equal("ETSI_131_102_FILE", ((IInvItem)items["TULP2G.Protocol.SIM.FileData.7FFF/6F07"]).DataType);
			byte[] first = Content(items, "TULP2G.Protocol.SIM.FileData.3F00/7F10/5F50/4F01");
			byte[] second = Content(items, "TULP2G.Protocol.SIM.FileData.3F00/7F10/5F50/4F02");
			// 04 and 08 are the last bytes of the 4F01 and 4F02 contents, so both files were read
			// with their content.
			Assert.Equal(new byte[] { 0x04, 0x08 }, new byte[] { first[first.Length - 1], second[second.Length - 1] });
		}

		[Fact]
		public void SelectFileResponsesAreParsed()
		{
			UsimSelectFileResponse ef = UsimSelectFileResponse.Parse(new byte[] {
				0x62, 0x13, 0x82, 0x02, 0x41, 0x21, 0x83, 0x02, 0x6F, 0x07, 0x8A, 0x01, 0x05, 0x8B, 0x03, 0x6F, 0x06, 0x01, 0x80, 0x02, 0x00, 0x09, 0x90, 0x00 });
			Assert.Equal(UsimFileType.WorkingEf, ef.UsimFileType);
			Assert.Equal(UsimFileStructure.Transparent, ef.UsimFileStructure);
			Assert.Equal(9, ef.FileSize);
			Assert.Equal(new byte[] { 0x6F, 0x07 }, ef.FileIdentifier);
			// 21 is the 0x62 tag, its length byte and the 0x13 (19) value bytes, without the
			// trailing 90 00 status.
			Assert.Equal(21, ef.Value.Length);

			UsimSelectFileResponse linear = UsimSelectFileResponse.Parse(new byte[] {
				0x62, 0x12, 0x82, 0x05, 0x42, 0x21, 0x00, 0x1E, 0x0A, 0x83, 0x02, 0x4F, 0x3A, 0x8A, 0x01, 0x04, 0x80, 0x02, 0x01, 0x2C });
			Assert.Equal(UsimFileStructure.LinearFixed, linear.UsimFileStructure);
			// The 0x82 descriptor gives record length 0x001E (30) and 0x0A (10) records, and 0x80
			// gives 0x012C (300), which is 30 × 10.
			Assert.Equal(30, linear.RecordLength);
			Assert.Equal(10, linear.NumberOfRecords);
			// This response has no status word and still parses.
			Assert.Equal(300, linear.FileSize);
			Assert.Equal(FileStatus.NotActivated, linear.FileStatus);

			UsimSelectFileResponse df = UsimSelectFileResponse.Parse(new byte[] {
				0x62, 0x16, 0x82, 0x02, 0x78, 0x21, 0x83, 0x02, 0x3F, 0x00, 0xC6, 0x0C, 0x90, 0x01, 0x40, 0x83, 0x01, 0x01, 0x83, 0x01, 0x81, 0x83, 0x01, 0x0A });
			Assert.Equal(UsimFileType.DfOrAdf, df.UsimFileType);
			// Three 0x83 key references follow in the 0xC6 template, but only one comes out in the
			// list.
			Assert.Equal(new AccessCondition[] { AccessCondition.SecondPinAppl1 }, df.KeyReferenceValues.ToArray());
			// A bare error status with no template gives null.
			Assert.Null(UsimSelectFileResponse.Parse(new byte[] { 0x6A, 0x82 }));
		}

		[Fact]
		public void PhonebookParsesTypeOneAndTypeTwoFiles()
		{
			Phonebook phonebook = Phonebook.Parse(new byte[] {
				0xA8, 0x0A, 0xC0, 0x03, 0x4F, 0x3A, 0x01, 0xC4, 0x03, 0x4F, 0x4A, 0x02,
				0xA9, 0x0A, 0xC3, 0x03, 0x4F, 0x49, 0x03, 0xCA, 0x03, 0x4F, 0x50, 0x04,
				0xAA, 0x03, 0xC2, 0x01, 0x4F, 0xFF, 0xFF });
			Assert.Equal(4, phonebook.PhonebookFiles.Count);
			Assert.Equal(PhonebookFileKind.AdnFile, phonebook.PhonebookFiles[0].PhonebookFileKind);
			Assert.Equal(new byte[] { 0x4F, 0x50 }, phonebook.PhonebookFiles[3].Fid);
			Assert.Equal(PhonebookFileType.GlobalFile, phonebook.GetPhonebookFileType(PhonebookFileKind.AnrFile));
			Assert.Equal(PhonebookFileType.LocalFile, phonebook.GetPhonebookFileType(PhonebookFileKind.EmailFile));
			// The files in the 0xA9 template come back in their order as the type 2 files.
			Assert.Equal(new PhonebookFileKind[] { PhonebookFileKind.SneFile, PhonebookFileKind.EmailFile }, phonebook.Type2Files.ToArray());
		}
	}
}
