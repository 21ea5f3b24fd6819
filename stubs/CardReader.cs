// Stand-in for a smart-card reader holding a SIM or USIM: a device, which is not rebuilt here.
// The card is a card-image file (its setting) and answers the APDUs of the SIM code as a card
// does: GSM class A0 (GSM 11.11) and, when EF-DIR holds a USIM AID, USIM class 00 (TS 102 221).
using System;
using System.Collections;
using System.IO;
using TULP2G.Input;
using TULP2G.Protocol;
using TULP2G.Toolkit;

namespace TULP2G.Communication
{
	/// <summary>
	/// A card reader holding the card of a card-image file. Each line of the image is a file:
	/// "path kind [record-length] [content in hex] [DEACTIVATED]", kind DF, ADF (the USIM
	/// application, selected as 7FFF, content its AID), TRANSPARENT, LINEAR or CYCLIC; or "PIN
	/// digits tries" and "PUK digits tries" (without a PIN line the PIN is disabled). Files
	/// under a DF other than the MF need the PIN while it is enabled and not verified.
	/// </summary>
	[Plugin(PluginTypes.Communication)]
	public class CardReader : DeviceStandIn, ICommunicationPlugin
	{
		private class CardFile
		{
			public string Path;
			public string Kind;
			public int RecordLength;
			public byte[] Content = new byte[0];
			public bool Activated = true;

			public bool IsDf { get { return Kind == "DF" || Kind == "ADF"; } }
			public string Fid { get { return Path.Substring(Path.Length - 4); } }
		}

		private Hashtable files;
		private string loadedImage;
		private DateTime loadedTime;
		private bool usim;
		private string pin;
		private int pinTries;
		private string puk;
		private int pukTries;
		private bool verified;
		private string currentDf;
		private CardFile currentEf;
		private byte[] pendingResponse = new byte[0];
		private byte[] reply = new byte[0];

		#region ICommunicationPlugin
		/// <summary>
		/// Powers the card: the MF is selected and the PIN not verified. A card image not read
		/// yet, or changed since, is read; the PIN tries last, as on a card, until then.
		/// </summary>
		public void Connect()
		{
			string image = (string)options[0].EnteredValue;
			if (image != loadedImage || File.GetLastWriteTime(image) != loadedTime)
			{
				Load();
				loadedImage = image;
				loadedTime = File.GetLastWriteTime(image);
			}
			currentDf = "3F00";
			currentEf = null;
			verified = false;
			status = CommunicationStatus.Connected;
		}

		private void Load()
		{
			files = new Hashtable();
			pin = puk = null;
			usim = false;
			foreach (string line in File.ReadAllLines((string)options[0].EnteredValue))
			{
				string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 2 || parts[0].StartsWith("#"))
					continue;
				if (parts[0] == "PIN" || parts[0] == "PUK")
				{
					if (parts[0] == "PIN") { pin = parts[1]; pinTries = int.Parse(parts[2]); }
					else { puk = parts[1]; pukTries = int.Parse(parts[2]); }
					continue;
				}
				CardFile file = new CardFile();
				file.Path = parts[0].ToUpper();
				file.Kind = parts[1].ToUpper();
				int next = 2;
				if (file.Kind == "LINEAR" || file.Kind == "CYCLIC")
					file.RecordLength = int.Parse(parts[next++]);
				if (next < parts.Length && parts[next] != "DEACTIVATED")
					file.Content = ConvertBits.HexString2HexBytes(parts[next++]);
				file.Activated = !(next < parts.Length && parts[next] == "DEACTIVATED");
				files[file.Path] = file;
				if (file.Path == "3F00/2F00" && ConvertBits.HexBytes2HexString(file.Content).Contains("A0000000871002"))
					usim = true;
			}
		}

		/// <summary>
		/// Takes one APDU (CLA INS P1 P2 P3 [data]) and makes the card's answer.
		/// </summary>
		public void Send(byte[] apdu)
		{
			bool gsm = apdu[0] == 0xA0;
			if (!gsm && !usim)
			{
				reply = Sw(0x6E, 0x00);
				return;
			}
			byte[] data = new byte[apdu.Length > 5 ? apdu.Length - 5 : 0];
			Array.Copy(apdu, apdu.Length - data.Length, data, 0, data.Length);
			switch ((Ins)apdu[1])
			{
				case Ins.SelectFile: reply = Select(gsm, apdu[2], apdu[3], data); break;
				case Ins.GetResponse: reply = Join(pendingResponse, Sw(0x90, 0x00)); break;
				case Ins.ReadBinary: reply = Read(gsm, false, (apdu[2] << 8) | apdu[3], apdu[4]); break;
				case Ins.ReadRecord: reply = Read(gsm, true, apdu[2], apdu[4]); break;
				case Ins.Verify: reply = Verify(gsm, data); break;
				case Ins.UnblockPin: reply = Unblock(gsm, data); break;
				case Ins.ActivateFile:
					if (currentEf != null)
						currentEf.Activated = true;
					reply = Sw(0x90, 0x00);
					break;
				default: reply = Sw(0x6D, 0x00); break;
			}
		}

		/// <summary>
		/// Gives the card's answer to the last APDU.
		/// </summary>
		public void Receive(ref byte[] data, int maxLength)
		{
			data = reply;
		}
		#endregion

		#region The card
		private static byte[] Sw(int sw1, int sw2)
		{
			return new byte[] { (byte)sw1, (byte)sw2 };
		}

		private static byte[] Join(byte[] a, byte[] b)
		{
			byte[] joined = new byte[a.Length + b.Length];
			a.CopyTo(joined, 0);
			b.CopyTo(joined, a.Length);
			return joined;
		}

		private static string Parent(string path)
		{
			return path.Length > 4 ? path.Substring(0, path.Length - 5) : path;
		}

		/// <summary>
		/// The file a FID names from the current DF: a child, the DF itself, its parent or a
		/// sibling, the MF, or the USIM application (7FFF).
		/// </summary>
		private CardFile Find(string fid)
		{
			string parent = Parent(currentDf);
			foreach (string path in new string[] { currentDf + "/" + fid, currentDf, parent + "/" + fid, parent, fid })
			{
				CardFile file = (CardFile)files[path];
				if (file != null && file.Fid == fid)
					return file;
			}
			return null;
		}

		private byte[] Select(bool gsm, byte p1, byte p2, byte[] data)
		{
			CardFile file = null;
			if (p1 == 0x04)
			{
				CardFile adf = (CardFile)files["7FFF"];
				if (adf != null && ConvertBits.HexBytes2HexString(adf.Content).StartsWith(ConvertBits.HexBytes2HexString(data)))
					file = adf;
			}
			else
				file = Find(ConvertBits.HexBytes2HexString(data));
			if (file == null)
				return gsm ? Sw(0x94, 0x04) : Sw(0x6A, 0x82);
			if (file.IsDf || file.Path == "3F00")
			{
				currentDf = file.Path;
				currentEf = null;
			}
			else
				currentEf = file;
			pendingResponse = gsm ? GsmResponse(file) : Fcp(file);
			if (gsm)
				return Sw(0x9F, pendingResponse.Length);
			return p2 == 0x0C ? Sw(0x90, 0x00) : Sw(0x61, pendingResponse.Length);
		}

		private byte[] Read(bool gsm, bool record, int position, int length)
		{
			if (currentEf == null)
				return gsm ? Sw(0x94, 0x00) : Sw(0x69, 0x86);
			if (pin != null && !verified && (currentEf.Path.StartsWith("7FFF") || currentEf.Path.Split('/').Length > 2))
				return gsm ? Sw(0x98, 0x04) : Sw(0x69, 0x82);
			int offset = record ? (position - 1) * currentEf.RecordLength : position;
			if (offset < 0 || offset >= Math.Max(1, currentEf.Content.Length))
				return gsm ? Sw(0x94, 0x02) : Sw(0x6A, 0x83);
			byte[] bytes = new byte[length];
			for (int i = 0; i < length; i++)
				bytes[i] = offset + i < currentEf.Content.Length ? currentEf.Content[offset + i] : (byte)0xFF;
			return Join(bytes, Sw(0x90, 0x00));
		}

		private static string Digits(byte[] data, int start)
		{
			string digits = "";
			for (int i = start; i < start + 8 && i < data.Length && data[i] != 0xFF; i++)
				digits += (char)data[i];
			return digits;
		}

		/// <summary>
		/// VERIFY: without data the tries left (63Cx), or 9000 when the PIN is disabled or
		/// verified; with a PIN, 9000 or one try less.
		/// </summary>
		private byte[] Verify(bool gsm, byte[] data)
		{
			if (pin == null || (verified && data.Length == 0))
				return Sw(0x90, 0x00);
			if (data.Length == 0)
				return Sw(0x63, 0xC0 | pinTries);
			if (pinTries == 0)
				return gsm ? Sw(0x98, 0x40) : Sw(0x69, 0x83);
			if (Digits(data, 0) == pin)
			{
				verified = true;
				pinTries = 3;
				return Sw(0x90, 0x00);
			}
			pinTries--;
			if (gsm)
				return pinTries == 0 ? Sw(0x98, 0x40) : Sw(0x98, 0x04);
			return Sw(0x63, 0xC0 | pinTries);
		}

		/// <summary>
		/// UNBLOCK PIN: without data the PUK tries left; with the PUK and a new PIN, 9000 and the
		/// new PIN verified, or one PUK try less.
		/// </summary>
		private byte[] Unblock(bool gsm, byte[] data)
		{
			if (data.Length == 0)
				return Sw(0x63, 0xC0 | pukTries);
			if (pukTries == 0)
				return gsm ? Sw(0x98, 0x40) : Sw(0x69, 0x83);
			if (Digits(data, 0) == puk)
			{
				pin = Digits(data, 8);
				pinTries = 3;
				verified = true;
				return Sw(0x90, 0x00);
			}
			pukTries--;
			return gsm ? Sw(0x98, 0x04) : Sw(0x63, 0xC0 | pukTries);
		}

		private int Count(CardFile df, bool dfs)
		{
			int count = 0;
			foreach (CardFile file in files.Values)
			{
				if (file.Path.Length == df.Path.Length + 5 && file.Path.StartsWith(df.Path) && file.IsDf == dfs)
					count++;
			}
			return count;
		}

		/// <summary>
		/// The GSM 11.11 response: for an EF its size, access conditions (read CHV1), status,
		/// structure and record length; for a DF its characteristics and CHV statuses.
		/// </summary>
		private byte[] GsmResponse(CardFile file)
		{
			byte[] fid = ConvertBits.HexString2HexBytes(file.Fid);
			if (file.IsDf || file.Path == "3F00")
				return new byte[] { 0, 0, 0, 0, fid[0], fid[1], (byte)(file.Path == "3F00" ? 1 : 2), 0, 0, 0, 0, 0, 10,
					(byte)(pin == null ? 0x80 : 0x00), (byte)Count(file, true), (byte)Count(file, false), 4, 0,
					(byte)(0x80 | pinTries), (byte)(0x80 | pukTries), 0x83, 0x8A, 0 };
			int structure = file.Kind == "LINEAR" ? 1 : file.Kind == "CYCLIC" ? 3 : 0;
			return new byte[] { 0, 0, (byte)(file.Content.Length >> 8), (byte)file.Content.Length, fid[0], fid[1], 4, 0,
				0x14, 0x00, 0x44, (byte)(file.Activated ? 1 : 0), 2, (byte)structure, (byte)file.RecordLength };
		}

		/// <summary>
		/// The FCP template of TS 102 221: descriptor (with record length and count), identifier,
		/// AID, life cycle, security reference, PIN status (DF) and size.
		/// </summary>
		private byte[] Fcp(CardFile file)
		{
			MemoryStream fcp = new MemoryStream();
			byte[] fid = ConvertBits.HexString2HexBytes(file.Fid);
			int size = file.Content.Length;
			if (file.IsDf || file.Path == "3F00")
				fcp.Write(new byte[] { 0x82, 0x02, 0x78, 0x21 }, 0, 4);
			else if (file.Kind == "TRANSPARENT")
				fcp.Write(new byte[] { 0x82, 0x02, 0x41, 0x21 }, 0, 4);
			else
				fcp.Write(new byte[] { 0x82, 0x05, (byte)(file.Kind == "LINEAR" ? 0x42 : 0x46), 0x21, 0x00,
					(byte)file.RecordLength, (byte)(size / Math.Max(1, file.RecordLength)) }, 0, 7);
			fcp.Write(new byte[] { 0x83, 0x02, fid[0], fid[1] }, 0, 4);
			if (file.Kind == "ADF")
			{
				fcp.WriteByte(0x84);
				fcp.WriteByte((byte)file.Content.Length);
				fcp.Write(file.Content, 0, file.Content.Length);
			}
			fcp.Write(new byte[] { 0x8A, 0x01, (byte)(file.Activated ? 0x05 : 0x04), 0x8B, 0x03, 0x2F, 0x06, 0x01 }, 0, 8);
			if (file.IsDf || file.Path == "3F00")
				fcp.Write(new byte[] { 0xC6, 0x06, 0x90, 0x01, (byte)(pin == null ? 0x00 : 0x80), 0x83, 0x01, 0x01, 0x81, 0x02, 0x10, 0x00 }, 0, 12);
			else
				fcp.Write(new byte[] { 0x80, 0x02, (byte)(size >> 8), (byte)size }, 0, 4);
			return Join(new byte[] { 0x62, (byte)fcp.Length }, fcp.ToArray());
		}
		#endregion

		#region IPlugin
		public override string DisplayName
		{
			get { return framework.GetLocalizedString("TULP2G.Communication.CardReader.DisplayName", "Card reader (stand-in: card image)"); }
		}

		public void Initialize()
		{
			options = new Option[] {
				new Option(framework.GetLocalizedString("TULP2G.Communication.CardReader.Image", "Card image"), OptionType.TEXT, "card.txt", null)
			};
		}
		#endregion
	}
}
