/*
 * Runs AT command exchanges with a phone over an ICommunicationPlugin. Every method shares one
 * Request and one Response object: each query sets request.Command, clears the response, calls
 * Execute, then matches regular expressions against response.Data. Execute sends through
 * Request.Execute and reads through Response.Execute. When no reply arrives it resends after an
 * ATZ reset, checking the plugin's progress for a cancel. Because the command and its reply live
 * in shared fields, calls must not overlap.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using TULP2G.Input;
using TULP2G.Toolkit;
using TULP2G.Interface;

namespace TULP2G.Protocol.AT_ETSI
{
	public class Protocol
	{
		private ICommunicationPlugin comm;
		private Response resp;
		private Request req;
		private int timeout;
		private int retry;
		private int resend;
		private int curSend;
		private string codecChar;
		private ProtocolPlugin protocolPlugin;

		/// <summary>
		/// Retry and timeout are copied into the response here. The Retry and Timeout setters later
		/// change only this object's fields, not resp.
		/// </summary>
		public Protocol(ProtocolPlugin p, ICommunicationPlugin c, int retry, int timeout, int resend)
		{
			this.resend = resend;
			protocolPlugin = p;
			this.retry = retry;
			this.timeout = timeout;
			this.comm = c;
			resp = new Response();
			req = new Request();
			resp.Retry = retry;
			resp.Timeout = timeout;
		}
		public ICommunicationPlugin Communication
		{
			get
			{
				return comm;
			}
			set
			{
				comm = value;
			}
		}
		public string Codec
		{
			get
			{
				return this.codecChar;
			}
			set
			{
				this.codecChar = value;
			}
		}
		public Request request
		{
			get
			{
				return req;
			}
		}
		public void Execute()
		{
			// Reset on each call, so every command gets the full resend budget.
			curSend = 0;
			if (!req.Execute(this)) throw new AppSendException("Request error at command " + req.Command);
			if (!(resp.Execute(this)))
			{
				// The loop runs while curSend is below resend, so there are resend extra attempts.
				// For example, resend = 2 gives one first try plus two resends.
				while (curSend  < resend)
				{
					if (protocolPlugin.CurrentProgress.Cancel)
						throw new AppCancelException("Cancel Operation");

					// The Resending note is added to the status only once, on the first resend.
					if (curSend == 0)
						protocolPlugin.CurrentProgress.SetStatusMessage("", protocolPlugin.CurrentProgress.StatusMessage + " \nResending");

					curSend ++;
					// Each resend is preceded by ATZ. ResetPhone restores req.Command afterwards,
					// so the same command goes out again; the reply to ATZ is not part of its reply.
					ResetPhone();
					resp.Clear();
					if (!req.Execute(this)) throw new AppSendException("Request error at command " + req.Command);
					if (resp.Execute(this))
						return;
				}
				// The setting RESENDERROR decides whether running out of resends throws. When it is
				// not "True", Execute returns normally and callers see an empty or partial response.
				if (protocolPlugin.Settings[(int)ProtocolPlugin.enOptions.RESENDERROR].EnteredValue.ToString().Equals("True"))
					throw new AppTimeOutException("Response timeout at command " + req.Command);
			}
		}
		public Response response
		{
			get
			{
				return resp;
			}
		}
		public int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}
		public int ReSend
		{
			get
			{
				return resend;
			}
			set
			{
				resend = value;
			}
		}
		public int Retry
		{
			get
			{
				return retry;
			}
			set
			{
				retry = value;
			}
		}
		public IList GetCharacterSets()
		{
			ResetPhone();
			if (protocolPlugin.CurrentProgress.Cancel)
				throw new AppCancelException("Cancel Operation");

			this.request.Command = "AT+CSCS=?";
			this.response.Clear();
			Execute();
            
			if (this.response.HasData()) 
			{
				IList ret = new ArrayList();
				// Collects each quoted name made of capital letters and digits. A reply of +CSCS:
				// ("GSM","UCS2") gives GSM and UCS2. With no reply the method returns null; a
				// reply without quoted names gives an empty list.
				Regex r = new Regex("\"(?<set>[A-Z0-9]+)\"",RegexOptions.Multiline);
				MatchCollection c = r.Matches(this.response.Data);
				foreach (Match m in c)
				{
					ret.Add(m.Groups["set"].Value);
				}
				return ret;
			}
			return null;
		}
		public int GetPhoneBookSize(string type)
		{
			// ATZ goes through Execute here, so unlike ResetPhone it is resent on failure and can
			// throw.
			this.request.Command = "ATZ";
			this.response.Clear();
			Execute();
			this.request.Command = "AT+CPBS=\"" + type + "\"";
			this.response.Clear();
			Execute();

			if (this.response.HasData()) {
				// OK needs whitespace on both sides, so a bare OK at the very start or end of the
				// data does not count.
				Regex r = new Regex(@"\s+OK\s+");
				if (r.IsMatch(this.response.Data)) 
				{
					this.request.Command = "AT+CPBR=?";
					this.response.Clear();
					Execute();
					if (this.response.HasData()) 
					{
						// Returns the upper bound of the index range: +CPBR: (1-250),40,18 gives
						// 250. Any failed step returns 0.
						Regex cr = new Regex(@"\+CPBR:\ ?\(?(?<min>[0-9]+)-(?<max>[0-9]+)\)?");
						Match m = cr.Match(this.response.Data);
						if (m.Success)
							return Int32.Parse(m.Groups["max"].Value);
						else return 0;
					}
				}
			}
			return 0;
		}
		public bool IsPhoneTypeValid(string type)
		{
			this.request.Command = "AT+CPBS=\"" + type + "\"";
			this.response.Clear();
			Execute();

			if (this.response.HasData()) 
			{
				Regex r = new Regex(@"\s+OK\s+");
				if (r.IsMatch(this.response.Data)) 
					return true;
			}
			return false;
		}

		public ProtocolPlugin ProcPlugin
		{
			get
			{
				return protocolPlugin;
			}
			set
			{
				protocolPlugin = value;
			}
		}

		public bool ResetPhone()
		{
			// Saves the caller's command and restores it on every return path. Request and
			// Response are called directly, with no resends and no cancel checks. Returns true
			// only when the ATZ reply contains OK, and that reply stays in the response.
			string strCur = req.Command;
			this.req.Command = "ATZ";
			this.resp.Clear();
			if (!req.Execute(this))
			{
				this.req.Command = strCur;
				return false;
			}
			if (!(this.resp.Execute(this)))
			{
				this.req.Command = strCur;
				return false;
			}
			if (this.response.HasData()) 
			{
				Regex r = new Regex(@"\s+OK\s+");
				if (r.IsMatch(this.response.Data)) 
				{
					this.req.Command = strCur;
					return true;
				}
			}
			this.req.Command = strCur;
			return false;
		}

		public bool TriggerPhone()
		{
			this.request.Command = "AT";
			this.response.Clear();
			Execute();

			if (this.response.HasData()) 
			{
				Regex r = new Regex(@"\s+OK\s+");
				if (r.IsMatch(this.response.Data)) 
					return true;
			}
			return false;
		}

		public string GetSMSRetrieveType()
		{
			this.request.Command = "AT+CMGL=?";
			this.response.Clear();
			Execute();

			if (this.response.HasData()) 
			{
				// Any case form of ALL in the reply returns ALL. Otherwise, including when there
				// is no reply, the value 4 is returned.
				Regex r = new Regex(@"ALL|all|All");
				if (r.IsMatch(this.response.Data)) 
					return "ALL";
			}
			return "4";
		}

		public bool IsSMSMemoryExisting(string type)
		{
			this.request.Command = "AT+CPMS=?";
			this.response.Clear();
			Execute();

			if (this.response.HasData()) 
			{
				// The type is used as a regex pattern and matched anywhere in the reply, so SM
				// matches +CPMS: ("ME","SM").
				Regex r = new Regex(type);
				if (r.IsMatch(this.response.Data)) 
					return true;
			}
			return false;
		}

	}
}
