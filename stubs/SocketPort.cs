// Stand-in for the Bluetooth socket to a phone's OBEX server: a device, which is not rebuilt
// here. The phone's objects are the files and folders of a folder on disk (its setting); it
// answers the OBEX packets the protocol plug-ins send as a phone's server does.
using System;
using System.IO;
using System.Text;
using TULP2G.Input;
using TULP2G.Toolkit;
using TULP2G.Toolkit.OBEX;

namespace TULP2G.Communication
{
	/// <summary>
	/// The link to a phone's OBEX server, whose objects are a folder on disk. It serves the folder
	/// browsing target (with its Who header and a Connection ID) and the IrMC sync target: GET of
	/// a file by name or path, or of x-obex/folder-listing; SETPATH down, up and to the root;
	/// DISCONNECT and ABORT. A reply longer than the agreed packet size goes in CONTINUE packets.
	/// </summary>
	[Plugin(PluginTypes.Communication)]
	public class SocketPort : DeviceStandIn, ICommunicationPlugin
	{
		/// <summary>
		/// The largest packet this phone takes.
		/// </summary>
		private const int OwnPacketSize = 1024;
		private const string FolderBrowsing = "F9EC7BC4953C11D2984E525400DC9E09";
		private const string IrmcSync = "IRMC-SYNC";
		private static readonly Guid ObjectPushService = new Guid(0x1105, 0, 0x1000, 0x80, 0, 0, 0x80, 0x5f, 0x9b, 0x34, 0xfb);

		private Guid service = Guid.Empty;
		private int connections;
		private bool connected;
		private int packetSize = OwnPacketSize;
		private string currentFolder = "";
		private byte[] pending;
		private int pendingOffset;
		private byte[] reply;

		/// <summary>
		/// The Bluetooth service the link opens; the Object Push service has no folder browsing.
		/// </summary>
		public Guid GUID
		{
			set { service = value; }
		}

		#region ICommunicationPlugin
		public void Connect()
		{
			if (!Directory.Exists((string)options[0].EnteredValue))
				throw new DirectoryNotFoundException("No phone answers: the phone folder " + options[0].EnteredValue + " does not exist");
			status = CommunicationStatus.Connected;
			connected = false;
			currentFolder = "";
			pending = null;
		}

		/// <summary>
		/// Takes one request packet and makes the phone's reply to it.
		/// </summary>
		public void Send(byte[] data)
		{
			byte opcode = data[0];
			int headers = opcode == 0x80 ? 7 : opcode == 0x85 ? 5 : 3;
			switch (opcode)
			{
				case 0x80:
					reply = ConnectReply(data);
					break;
				case 0x81:
					connected = false;
					reply = Frame.Packet((byte)Frame.enFrameType.SUCCESS, new byte[0], new byte[0]);
					break;
				case 0xFF:
					pending = null;
					reply = Frame.Packet((byte)Frame.enFrameType.SUCCESS, new byte[0], new byte[0]);
					break;
				case 0x85:
					reply = Frame.Packet(SetPath(data[3], Frame.FindHeader(data, headers, (byte)Frame.enHeaderId.NAME)), new byte[0], new byte[0]);
					break;
				case 0x03:
				case 0x83:
					reply = GetReply(Frame.FindHeader(data, headers, (byte)Frame.enHeaderId.NAME),
						Frame.FindHeader(data, headers, (byte)Frame.enHeaderId.TYPE));
					break;
				default:
					reply = Frame.Packet((byte)Frame.enFrameType.NOT_IMPLEMENTED, new byte[0], new byte[0]);
					break;
			}
		}

		/// <summary>
		/// Gives the reply to the last request, once; nothing when there is none.
		/// </summary>
		public void Receive(ref byte[] data, int maxLength)
		{
			data = reply == null ? new byte[0] : reply;
			reply = null;
		}
		#endregion

		#region The phone's OBEX server
		private byte[] ConnectReply(byte[] request)
		{
			byte[] target = Frame.FindHeader(request, 7, (byte)Frame.enHeaderId.TARGET);
			string name = target == null ? "" : Encoding.ASCII.GetString(target);
			bool browsing = target != null && ConvertBits.HexBytes2HexString(target) == FolderBrowsing;
			if ((!browsing && name != IrmcSync && target != null) || (browsing && service == ObjectPushService))
				return Frame.Packet((byte)Frame.enFrameType.SERVICE_UNAVAILABLE, new byte[0], new byte[0]);

			connected = true;
			currentFolder = "";
			packetSize = Math.Min(OwnPacketSize, (request[5] << 8) | request[6]);
			byte[] connectionId = new byte[] { 0, 0, 0, (byte)connections++ };
			return Frame.Packet((byte)Frame.enFrameType.SUCCESS, new byte[] { (byte)Frame.enOpVersion.VERSION, 0x00, (byte)(packetSize >> 8), (byte)packetSize },
				target == null ? new byte[0] : Frame.Join(
					Frame.Header((byte)Frame.enHeaderId.CONNECTION_ID, connectionId),
					Frame.Header((byte)Frame.enHeaderId.WHO, target)));
		}

		/// <summary>
		/// The folder or file a path names, relative to the current folder.
		/// </summary>
		private string Resolve(string path)
		{
			return Path.Combine(Path.Combine((string)options[0].EnteredValue, currentFolder), path);
		}

		private byte SetPath(byte flags, byte[] name)
		{
			string folder = name == null ? "" : Encoding.BigEndianUnicode.GetString(name).TrimEnd('\0');
			if (!connected)
				return (byte)Frame.enFrameType.FORBIDDEN;
			if ((flags & 0x01) != 0)
			{
				if (currentFolder.Length == 0)
					return (byte)Frame.enFrameType.NOT_FOUND;
				currentFolder = Path.GetDirectoryName(currentFolder);
			}
			else if (folder.Length == 0)
				currentFolder = "";
			else if (Directory.Exists(Resolve(folder)))
				currentFolder = Path.Combine(currentFolder, folder);
			else
				return (byte)Frame.enFrameType.NOT_FOUND;
			return (byte)Frame.enFrameType.SUCCESS;
		}

		/// <summary>
		/// Starts the reply to a GET of a name or of the folder listing, or goes on with the
		/// object being sent when the request names nothing.
		/// </summary>
		private byte[] GetReply(byte[] name, byte[] type)
		{
			if (!connected)
				return Frame.Packet((byte)Frame.enFrameType.FORBIDDEN, new byte[0], new byte[0]);
			if (type != null && Encoding.ASCII.GetString(type).TrimEnd('\0') == "x-obex/folder-listing")
			{
				pending = Encoding.UTF8.GetBytes(Listing());
				pendingOffset = 0;
			}
			else if (name != null)
			{
				string file = Resolve(Encoding.BigEndianUnicode.GetString(name).TrimEnd('\0'));
				if (!File.Exists(file))
					return Frame.Packet((byte)Frame.enFrameType.NOT_FOUND, new byte[0], new byte[0]);
				pending = File.ReadAllBytes(file);
				pendingOffset = 0;
			}
			else if (pending == null)
				return Frame.Packet((byte)Frame.enFrameType.BAD_REQUEST, new byte[0], new byte[0]);

			int part = Math.Min(pending.Length - pendingOffset, packetSize - 6);
			byte[] body = new byte[part];
			Array.Copy(pending, pendingOffset, body, 0, part);
			pendingOffset += part;
			if (pendingOffset < pending.Length)
				return Frame.Packet((byte)Frame.enFrameType.CONTINUE, new byte[0], Frame.Header((byte)Frame.enHeaderId.BODY, body));
			pending = null;
			return Frame.Packet((byte)Frame.enFrameType.SUCCESS, new byte[0], Frame.Header((byte)Frame.enHeaderId.END_OF_BODY, body));
		}

		/// <summary>
		/// The OBEX folder listing of the current folder: its folders and files with their sizes.
		/// </summary>
		private string Listing()
		{
			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version=\"1.0\"?>\n<!DOCTYPE folder-listing SYSTEM \"obex-folder-listing.dtd\">\n");
			xml.Append("<folder-listing version=\"1.0\">");
			if (currentFolder.Length > 0)
				xml.Append("<parent-folder/>");
			string folder = Resolve("");
			foreach (string sub in Directory.GetDirectories(folder))
				xml.Append("<folder name=\"" + System.Security.SecurityElement.Escape(Path.GetFileName(sub)) + "\" size=\"0\"/>");
			foreach (string file in Directory.GetFiles(folder))
				xml.Append("<file name=\"" + System.Security.SecurityElement.Escape(Path.GetFileName(file)) + "\" size=\"" + new FileInfo(file).Length + "\"/>");
			xml.Append("</folder-listing>\n");
			return xml.ToString();
		}
		#endregion

		#region IPlugin
		public override string DisplayName
		{
			get { return framework.GetLocalizedString("TULP2G.Communication.SocketPort.DisplayName", "OBEX socket (stand-in: phone folder)"); }
		}

		public void Initialize()
		{
			options = new Option[] {
				new Option(framework.GetLocalizedString("TULP2G.Communication.SocketPort.Folder", "Phone folder"), OptionType.TEXT, "phone", null)
			};
		}
		#endregion
	}
}
