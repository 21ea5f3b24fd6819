using System;
using System.IO;
using System.Text;

namespace TULP2G.Toolkit.OBEX
{
	/// <summary>
	/// An OBEX packet: a request built from a Get, SetPath or Connect, or a response parsed with
	/// SetFrame. A packet is its opcode or response code, its length (two bytes, big endian) and
	/// its headers; a CONNECT and its response also carry the version, the flags and the maximum
	/// packet length, a SETPATH its flags and constants.
	/// </summary>
	public class Frame
	{
		/// <summary>
		/// The largest packet the program asks for, less the five bytes of packet and body
		/// header.
		/// </summary>
		public const int MAX_PACKAGE_SIZE = 0x4001;

		/// <summary>
		/// The response codes, with the final bit. Some have two spellings.
		/// </summary>
		public enum enFrameType
		{
			NONE = 0x00,
			ZERO = NONE,
			CONTINUE = 0x90,
			SUCCESS = 0xA0,
			OK_FINAL_BIT_SET = SUCCESS,
			NOT_MODIFIED = 0xB4,
			BAD_REQUEST = 0xC0,
			UNAUTHORIZED = 0xC1,
			FORBIDDEN = 0xC3,
			FORBIDEN = FORBIDDEN,
			NOT_FOUND = 0xC4,
			SERVER_ERROR = 0xD0,
			NOT_IMPLEMENTED = 0xD1,
			NOT_IMPLEMEMNTED = NOT_IMPLEMENTED,
			SERVICE_UNAVAILABLE = 0xD3,
			DATABASE_LOCKED = 0xE1,
			ABORT = 0xFF
		}

		/// <summary>
		/// Header identifiers: the two high bits give the kind of value (00 UTF-16 text, 01 bytes,
		/// both with a two-byte length; 10 one byte; 11 four bytes).
		/// </summary>
		public enum enHeaderId
		{
			NAME = 0x01,
			TYPE = 0x42,
			TARGET = 0x46,
			BODY = 0x48,
			END_OF_BODY = 0x49,
			WHO = 0x4A,
			CONNECTION_ID = 0xCB
		}

		public enum enOpVersion
		{
			VERSION = 0x10
		}

		private byte[] frame;

		public Frame()
		{
		}

		public Frame(Get get)
		{
			frame = get.Packet;
		}

		public Frame(SetPath setPath)
		{
			frame = setPath.Packet;
		}

		public Frame(Connect connect)
		{
			frame = connect.Packet;
		}

		public byte[] GetFrame()
		{
			return frame;
		}

		/// <summary>
		/// Takes a received packet; null or empty is no packet (NONE).
		/// </summary>
		public void SetFrame(byte[] data)
		{
			frame = data;
		}

		public enFrameType FrameType
		{
			get { return frame == null || frame.Length == 0 ? enFrameType.NONE : (enFrameType)frame[0]; }
		}

		/// <summary>
		/// The Response of a SUCCESS packet, the Continue of a CONTINUE packet, else null.
		/// </summary>
		public object GetTheFrame()
		{
			if (FrameType == enFrameType.SUCCESS)
				return new Response(frame);
			if (FrameType == enFrameType.CONTINUE)
				return new Continue(frame);
			return null;
		}

		public Frame GetDisconnect()
		{
			Frame disconnect = new Frame();
			disconnect.frame = Packet(0x81, new byte[0], new byte[0]);
			return disconnect;
		}

		public Frame GetAbort()
		{
			Frame abort = new Frame();
			abort.frame = Packet(0xFF, new byte[0], new byte[0]);
			return abort;
		}

		#region Packets and headers
		/// <summary>
		/// A packet of the opcode, its length, the fields that follow the length, and the headers.
		/// </summary>
		public static byte[] Packet(byte opcode, byte[] fields, byte[] headers)
		{
			int length = 3 + fields.Length + headers.Length;
			byte[] packet = new byte[length];
			packet[0] = opcode;
			packet[1] = (byte)(length >> 8);
			packet[2] = (byte)length;
			fields.CopyTo(packet, 3);
			headers.CopyTo(packet, 3 + fields.Length);
			return packet;
		}

		/// <summary>
		/// One header: the identifier, then the length and the bytes, one byte, or four bytes as
		/// its kind is.
		/// </summary>
		public static byte[] Header(byte id, byte[] value)
		{
			if ((id & 0xC0) >= 0x80)
			{
				byte[] fixedHeader = new byte[1 + value.Length];
				fixedHeader[0] = id;
				value.CopyTo(fixedHeader, 1);
				return fixedHeader;
			}
			byte[] header = new byte[3 + value.Length];
			header[0] = id;
			header[1] = (byte)(header.Length >> 8);
			header[2] = (byte)header.Length;
			value.CopyTo(header, 3);
			return header;
		}

		/// <summary>
		/// The value of the first header of the identifier in a packet, whose headers start at the
		/// offset; null when there is none.
		/// </summary>
		public static byte[] FindHeader(byte[] packet, int offset, byte id)
		{
			int end = Math.Min(packet.Length, (packet[1] << 8) | packet[2]);
			while (offset < end)
			{
				byte current = packet[offset];
				int start = offset + 1;
				int length;
				if ((current & 0xC0) == 0x80)
					length = 1;
				else if ((current & 0xC0) == 0xC0)
					length = 4;
				else
				{
					length = ((packet[offset + 1] << 8) | packet[offset + 2]) - 3;
					start = offset + 3;
				}
				if (current == id)
				{
					byte[] value = new byte[length];
					Array.Copy(packet, start, value, 0, length);
					return value;
				}
				offset = start + length;
			}
			return null;
		}

		/// <summary>
		/// Joins header values.
		/// </summary>
		internal static byte[] Join(params byte[][] parts)
		{
			MemoryStream joined = new MemoryStream();
			foreach (byte[] part in parts)
			{
				if (part != null)
					joined.Write(part, 0, part.Length);
			}
			return joined.ToArray();
		}
		#endregion
	}

	/// <summary>
	/// A GET request (final bit set). Without headers it asks for the next part of an object.
	/// </summary>
	public class Get
	{
		internal byte[] Packet;

		public Get()
		{
			Packet = Frame.Packet(0x83, new byte[0], new byte[0]);
		}

		/// <param name="headerId">The header that names the object, such as Name (0x01) or Type (0x42).</param>
		/// <param name="name">The name, with its terminating null.</param>
		/// <param name="unicode">Whether the name goes as UTF-16 (big endian), else as ASCII.</param>
		public Get(byte headerId, string name, bool unicode)
		{
			Packet = Frame.Packet(0x83, new byte[0], NameHeader(headerId, name, unicode));
		}

		/// <summary>
		/// A GET with a Connection ID header first.
		/// </summary>
		public Get(byte connectionIdHeaderId, byte[] connectionId, byte headerId, string name, bool unicode)
		{
			Packet = Frame.Packet(0x83, new byte[0], Frame.Join(
				Frame.Header(connectionIdHeaderId, connectionId), NameHeader(headerId, name, unicode)));
		}

		private static byte[] NameHeader(byte headerId, string name, bool unicode)
		{
			return Frame.Header(headerId, unicode ? Encoding.BigEndianUnicode.GetBytes(name) : Encoding.ASCII.GetBytes(name));
		}
	}

	/// <summary>
	/// A SETPATH request: down into the named folder, or to the root without a name.
	/// </summary>
	public class SetPath
	{
		internal byte[] Packet;

		/// <summary>
		/// To the root.
		/// </summary>
		public SetPath() : this(null, null)
		{
		}

		/// <param name="name">The folder name as UTF-16 in the byte order of .NET's Unicode
		/// encoding, with its terminating null; it goes out big endian, as OBEX has it.</param>
		public SetPath(byte[] name) : this(null, name)
		{
		}

		/// <summary>
		/// With a Connection ID header first; a null name goes to the root.
		/// </summary>
		public SetPath(byte[] connectionId, byte[] name)
		{
			byte[] wireName = null;
			if (name != null)
			{
				wireName = Encoding.BigEndianUnicode.GetBytes(Encoding.Unicode.GetString(name));
			}
			// Flags: do not create the folder; constants: none.
			Packet = Frame.Packet(0x85, new byte[] { 0x02, 0x00 }, Frame.Join(
				connectionId == null ? null : Frame.Header((byte)Frame.enHeaderId.CONNECTION_ID, connectionId),
				wireName == null ? null : Frame.Header((byte)Frame.enHeaderId.NAME, wireName)));
		}
	}

	/// <summary>
	/// A CONNECT request to the service the target names.
	/// </summary>
	public class Connect
	{
		internal byte[] Packet;

		public Connect(byte version, short maxPacketLength, byte[] target)
		{
			Packet = Frame.Packet(0x80, new byte[] { version, 0x00, (byte)(maxPacketLength >> 8), (byte)maxPacketLength },
				Frame.Header((byte)Frame.enHeaderId.TARGET, target));
		}
	}

	/// <summary>
	/// A SUCCESS response: its body and, for a CONNECT, the maximum packet length and the Who
	/// header.
	/// </summary>
	public class Response
	{
		private byte[] data;
		private int packageSize;
		private byte[] whoData;

		public Response(byte[] frame)
		{
			int offset = 3;
			// A CONNECT response has the version (0x10, not a header identifier) first.
			if (frame.Length >= 7 && frame[3] == (byte)Frame.enOpVersion.VERSION)
			{
				packageSize = (frame[5] << 8) | frame[6];
				offset = 7;
			}
			whoData = Frame.FindHeader(frame, offset, (byte)Frame.enHeaderId.WHO);
			data = Frame.Join(Frame.FindHeader(frame, offset, (byte)Frame.enHeaderId.BODY),
				Frame.FindHeader(frame, offset, (byte)Frame.enHeaderId.END_OF_BODY));
		}

		public byte[] Data
		{
			get { return data; }
		}

		public int PackageSize
		{
			get { return packageSize; }
		}

		public byte[] WhoData
		{
			get { return whoData; }
		}
	}

	/// <summary>
	/// A CONTINUE response: one part of the body.
	/// </summary>
	public class Continue
	{
		private byte[] data;

		public Continue(byte[] frame)
		{
			data = Frame.Join(Frame.FindHeader(frame, 3, (byte)Frame.enHeaderId.BODY));
		}

		public byte[] Data
		{
			get { return data; }
		}
	}
}
