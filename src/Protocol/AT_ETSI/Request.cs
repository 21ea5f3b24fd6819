using System;

namespace TULP2G.Protocol.AT_ETSI
{
	/// <summary>
	/// The Request object
	/// </summary>
	public class Request
	{
		/// <summary>
		/// A reference string to the command that needs to be executed
		/// </summary>
		private string cmd;

		/// <summary>
		/// The command that needs to be executed
		/// </summary>
		public string Command
		{
			get { return cmd; }
			set { cmd = value; }
		}

		/// <summary>
		/// Sends the command, ended by CRLF, to the phone as ASCII with the communication of the
		/// Protocol object.
		/// </summary>
		/// <param name="p">The protocol reference</param>
		/// <returns>True when the command was sent, false when there was no command.</returns>
		public bool Execute(Protocol p)
		{
			if (cmd == null || cmd.Length == 0)
				return false;
			p.Communication.Send(System.Text.Encoding.ASCII.GetBytes(cmd + "\r\n"));
			return true;
		}
	}
}
