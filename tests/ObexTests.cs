/*
 * Shared helpers, plus tests for the OBEX protocol plug-in and its Frame parser. Loaded fetches a
 * plug-in from the framework's loader by exact type. Phone writes a temporary folder tree that
 * serves as the phone's content, and Socket points the socket communication plug-in at it. Run
 * drives a protocol plug-in inside a framework investigation and is also used by the other test
 * classes. The tests here check the file and folder-listing items of an OBEX run, cancelling, the
 * connection-test setting and the parsing of response codes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using TULP2G;
using TULP2G.Communication;
using TULP2G.Input;
using TULP2G.Output;
using TULP2G.Toolkit.OBEX;
using Xunit;

namespace TULP2G.Tests
{
	public class ObexTests
	{
		/// <summary>
		/// Matches the exact runtime type, so a subclass of T is not found. The instance returned
		/// is the loader's own, so setting changes stay on it, which is why tests restore them in
		/// finally blocks.
		/// </summary>
		internal static T Loaded<T>(PluginTypes type)
		{
			foreach (Plugin p in Framework.GetFramework().PluginLoader.GetPlugins(new PluginTypes[] { type }))
				if (p.Reference.GetType() == typeof(T))
					return (T)p.Reference;
			throw new InvalidOperationException(typeof(T).Name + " not loaded");
		}

		/// <summary>
		/// A phone folder with the given files (path, content).
		/// </summary>
		internal static string Phone(params string[] files)
		{
			// A new GUID folder under the temp path keeps runs apart; the arguments alternate path
			// and content and must come in pairs.
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			for (int i = 0; i < files.Length; i += 2)
			{
				string file = Path.Combine(root, files[i]);
				// Creates every parent folder of nested paths such as Pictures/Sub/b.txt.
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, files[i + 1]);
			}
			return root;
		}

		/// <summary>
		/// The SocketPort over the folder.
		/// </summary>
		internal static SocketPort Socket(string folder)
		{
			SocketPort socket = Loaded<SocketPort>(PluginTypes.Communication);
			// Settings[0] holds the folder; because the instance is shared, this also changes it
			// for later users.
			socket.Settings[0].EnteredValue = folder;
			return socket;
		}

		/// <summary>
		/// Runs a protocol plug-in through the communication plug-in into a new investigation, as
		/// the main window does, and returns its items by name (error items by message).
		/// </summary>
		internal static Hashtable Run(IProtocolPlugin protocol, ICommunicationPlugin comm)
		{
			// The communication plug-in has to be set before Run, since the protocol reads through
			// it.
			protocol.CommunicationPlugin = comm;
			Framework fw = Framework.GetFramework();
			Investigation inv = fw.StartInvestigation("Run", "Examiner");
			try
			{
				protocol.Run();
			}
			finally
			{
				// EndInvestigation runs even when the protocol throws, so a failed or cancelled
				// run leaves no open investigation behind.
				fw.EndInvestigation();
			}
			Hashtable items = new Hashtable();
			foreach (IInvItem itm in inv.InvItems)
				items[itm.ItemType == ItemTypes.Error ? "Error: " + itm.StringContent : itm.Name] = itm;
			return items;
		}

		private static string Content(Hashtable items, string name)
		{
			IInvItem itm = (IInvItem)items[name];
			Assert.True(itm != null, name + " missing");
			// File-stored items hold Base64 of the bytes, which are turned back into UTF-8 text
			// for comparison.
			return itm.StorageType == StorageTypes.File ? Encoding.UTF8.GetString(Convert.FromBase64String(itm.StringContent)) : itm.StringContent;
		}

		[Fact]
		public void ObexRunReadsTheFolderTreeAndEveryFile()
		{
			// 3000 x characters plus end give 3003 bytes, which is checked as the size in the root
			// listing; the end marker shows that the tail arrives.
			string big = new string('x', 3000) + "end";
			string phone = Phone("Pictures/a.txt", "first", "Pictures/Sub/b.txt", "second", "big.txt", big, "Pictures/Bäume.txt", "third");
			Hashtable items = Run(Loaded<TULP2G.Protocol.OBEX.ProtocolPlugin>(PluginTypes.Input), Socket(phone));

			// File items are named OBEXFILE. plus the path with backslashes. Folder listings are
			// named OBEXFFILESTRUCT. plus the folder path with a trailing backslash, and the
			// root's path is empty.
			Assert.Equal("first", Content(items, "Protocol.OBEX.ProtocolPlugin.OBEXFILE.Pictures\\a.txt"));
			Assert.Equal("second", Content(items, "Protocol.OBEX.ProtocolPlugin.OBEXFILE.Pictures\\Sub\\b.txt"));
			Assert.Equal(big, Content(items, "Protocol.OBEX.ProtocolPlugin.OBEXFILE.big.txt"));
			Assert.Equal("third", Content(items, "Protocol.OBEX.ProtocolPlugin.OBEXFILE.Pictures\\Bäume.txt"));
			string root = Content(items, "Protocol.OBEX.ProtocolPlugin.OBEXFFILESTRUCT.");
			Assert.Contains("<folder name=\"Pictures\"", root);
			Assert.Contains("<file name=\"big.txt\" size=\"3003\"", root);
			Assert.Contains("<file name=\"b.txt\" size=\"6\"", Content(items, "Protocol.OBEX.ProtocolPlugin.OBEXFFILESTRUCT.Pictures\\Sub\\"));
		}

		[Fact]
		public void ObexRunStopsOnCancel()
		{
			TULP2G.Protocol.OBEX.ProtocolPlugin obex = Loaded<TULP2G.Protocol.OBEX.ProtocolPlugin>(PluginTypes.Input);
			// With Cancel set before the run, exactly one item is stored and the status reports
			// the cancel; finally clears Cancel on the shared instance.
			obex.CurrentProgress.Cancel = true;
			try
			{
				Hashtable items = Run(obex, Socket(Phone("a.txt", "first", "Sub/b.txt", "second")));
				Assert.Single(items);
				Assert.Equal("Process cancelled", obex.CurrentProgress.StatusMessage);
			}
			finally
			{
				obex.CurrentProgress.Cancel = false;
			}
		}

		[Fact]
		public void TestConnectionShowsOkForTheFolderAndTheErrorForAWrongServiceOrNoPhone()
		{
			TULP2G.Protocol.OBEX.ProtocolPlugin obex = Loaded<TULP2G.Protocol.OBEX.ProtocolPlugin>(PluginTypes.Input);
			obex.CommunicationPlugin = Socket(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
			try
			{
				// Settings[0].Handler runs the connection test and writes its result text into
				// Settings[1]. Setting Settings[2] to 1 makes the same folder fail with the Obex
				// service message, and finally sets it back to 0.
				obex.Settings[0].Handler();
				Assert.Contains("does not exist", (string)obex.Settings[1].EnteredValue);
				obex.CommunicationPlugin = Socket(Phone("a.txt", "first"));
				obex.Settings[0].Handler();
				Assert.Equal("Ok", obex.Settings[1].EnteredValue);
				obex.Settings[2].EnteredValue = 1;
				obex.Settings[0].Handler();
				Assert.Equal("Unable to connect to the Obex service", obex.Settings[1].EnteredValue);
			}
			finally
			{
				obex.Settings[2].EnteredValue = 0;
			}
		}

		[Fact]
		public void FrameParsesContinueAndSuccessAndRejectsOtherCodes()
		{
			Frame frame = new Frame();
			// As in OBEX, each frame starts with a response code and a two-byte big-endian length,
			// here 8 and 14, matching the arrays.
			frame.SetFrame(new byte[] { 0x90, 0x00, 0x08, 0x48, 0x00, 0x05, 0x41, 0x42 });
			Assert.Equal(Frame.enFrameType.CONTINUE, frame.FrameType);
			Assert.Equal("AB", Encoding.ASCII.GetString(((Continue)frame.GetTheFrame()).Data));

			frame.SetFrame(new byte[] { 0xA0, 0x00, 0x0E, 0x10, 0x00, 0x04, 0x00, 0x4A, 0x00, 0x04, 0x57, 0x49, 0x00, 0x03 });
			Assert.Equal(Frame.enFrameType.OK_FINAL_BIT_SET, frame.FrameType);
			Response response = (Response)frame.GetTheFrame();
			Assert.Equal(0x400, response.PackageSize);
			Assert.Equal(new byte[] { 0x57 }, response.WhoData);
			Assert.Empty(response.Data);

			// GetTheFrame returns null for each of these six codes.
			foreach (byte code in new byte[] { 0xC4, 0xC3, 0xD1, 0xC0, 0xE1, 0xC1 })
			{
				frame.SetFrame(new byte[] { code, 0x00, 0x03 });
				Assert.Null(frame.GetTheFrame());
			}
			// The enum values equal the response codes, so 0xC3 casts to FORBIDEN.
			Assert.Equal(Frame.enFrameType.FORBIDEN, (Frame.enFrameType)0xC3);
			// An empty buffer gives the ZERO type instead of throwing.
			frame.SetFrame(new byte[0]);
			Assert.Equal(Frame.enFrameType.ZERO, frame.FrameType);
		}
	}
}
