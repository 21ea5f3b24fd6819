using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TULP2G.Protocol.AT_ETSI
{
	/// <summary>
	/// The Response object: the phone's reply to the last request, read until a final result
	/// code.
	/// </summary>
	public class Response
	{
		/// <summary>
		/// A final result code on a line of its own at the end of the reply.
		/// </summary>
		private static readonly Regex FinalResult = new Regex(
			@"(^|\n)(OK|ERROR|\+CM[ES] ERROR:[^\r\n]*|NO CARRIER|BUSY|NO ANSWER|NO DIALTONE)\r?\n$");

		private MemoryStream received = new MemoryStream();
		private int retry;
		private int timeout;
		private bool paged;

		/// <summary>
		/// Whether the phone answers in pages: a page that ends without a final result code is
		/// complete when no more comes, and the next is asked for with "##>".
		/// </summary>
		public bool Paged
		{
			get { return paged; }
			set { paged = value; }
		}

		/// <summary>
		/// How many times an empty read is tried again.
		/// </summary>
		public int Retry
		{
			get { return retry; }
			set { retry = value; }
		}

		/// <summary>
		/// The wait before each new try, in milliseconds.
		/// </summary>
		public int Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		/// <summary>
		/// The reply as text, one character a byte.
		/// </summary>
		public string Data
		{
			get { return Encoding.GetEncoding("ISO-8859-1").GetString(received.ToArray()); }
		}

		/// <summary>
		/// The reply as the phone sent it.
		/// </summary>
		public byte[] BinaryData
		{
			get { return received.ToArray(); }
		}

		public bool HasData()
		{
			return received.Length > 0;
		}

		public void Clear()
		{
			received.SetLength(0);
		}

		/// <summary>
		/// Reads through the communication plug-in until the reply ends in a final result code, or
		/// a page has come; an empty read waits Timeout and is tried again, Retry times.
		/// </summary>
		/// <returns>True when a final result code came.</returns>
		public bool Execute(Protocol p)
		{
			int tries = 0;
			while (true)
			{
				byte[] part = null;
				p.Communication.Receive(ref part, 4096);
				if (part != null && part.Length > 0)
				{
					received.Write(part, 0, part.Length);
					if (FinalResult.IsMatch(Data))
						return true;
				}
				else if (paged && received.Length > 0)
					return true;
				else if (tries++ < retry)
					Thread.Sleep(timeout);
				else
					return false;
			}
		}
	}
}
