using System;
using System.Collections;
using System.Text.RegularExpressions;
using TULP2G.Input;
using TULP2G.Interface;

namespace TULP2G.Protocol.AT_SAMSUNG
{
	/// <summary>
	/// The AT protocol of the ETSI part, with this part's Request, answers that come in pages, and
	/// the Samsung queries for the file list and the size of a store.
	/// </summary>
	public class Protocol : AT_ETSI.Protocol
	{
		private Request samsungRequest = new Request();

		public Protocol(ProtocolPlugin p, ICommunicationPlugin c, int retry, int timeout, int resend)
			: base(p, c, retry, timeout, resend)
		{
			response.Paged = true;
		}

		public new Request request
		{
			get { return samsungRequest; }
		}

		/// <summary>
		/// Sends the command with this part's Request; when no answer comes, the ETSI part's
		/// Execute sends it again, with its resends.
		/// </summary>
		public new void Execute()
		{
			if (!request.Execute(this))
				throw new AppSendException("Request error at command " + request.Command);
			if (!response.Execute(this))
			{
				base.request.Command = request.Command;
				base.Execute();
			}
		}

		/// <summary>
		/// The names in the phone's file list (AT+UPLL: "+UPLL:number,date,"name""), in their
		/// order; null when there are none.
		/// </summary>
		public string[] GetFileNames()
		{
			request.Command = "AT+UPLL";
			response.Clear();
			Execute();
			ArrayList names = new ArrayList();
			foreach (Match m in new Regex("\\+UPLL:\\s*\\d+,[^,\\r\\n]*,\"(?<name>[^\"]*)\"").Matches(response.Data))
				names.Add(m.Groups["name"].Value);
			return names.Count > 0 ? (string[])names.ToArray(typeof(string)) : null;
		}

		/// <summary>
		/// The number of entries of a store, from the phone's answer to its count query
		/// ("AT+RCXR?" answered "+RCXR: 12"); 0 when it gives none.
		/// </summary>
		public int GetCount(string command)
		{
			request.Command = "AT+" + command + "?";
			response.Clear();
			Execute();
			Match m = new Regex("\\+" + command + ":\\s*(?<count>\\d+)").Match(response.Data);
			return m.Success ? int.Parse(m.Groups["count"].Value) : 0;
		}
	}
}
