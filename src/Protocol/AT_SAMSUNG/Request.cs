using System;

namespace TULP2G.Protocol.AT_SAMSUNG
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
		/// The command is encoded as UTF-16 first and then converted to ASCII.
		/// </summary>
		private System.Text.Encoding unicode = System.Text.Encoding.Unicode;
		private System.Text.Encoding ascii = System.Text.Encoding.ASCII;
		/// <summary>
		/// The command that needs to be executed
		/// </summary>
		public string Command
		{
			get { return cmd; }
			set{ cmd = value; }
		}

		/// <summary>
		/// Sends the command to the phone with the communication of the Protocol object.
		/// </summary>
		/// <param name="p">The protocol reference</param>
		/// <returns>Boolean: True when the command was sent, false when there was nothing to send.
		/// </returns>
		public bool Execute(Protocol p)
		{
			// The CRLF that ends the command is appended here, so the check below is never true
			// once the CRLF is added.
			string cmdstr =  cmd + "\r\n";
			char[] curr = cmdstr.ToCharArray();
			if(curr.GetLength(0) < 1)
			{
				return false;
			}
 
			byte[] bar = this.unicode.GetBytes(cmdstr);
			// Characters outside ASCII become the encoding's replacement character, so only ASCII
			// commands reach the phone unchanged.
			byte[] asciiBytes = System.Text.Encoding.Convert(this.unicode, this.ascii,bar);
			
			//Send the command to the phone with the driver
			p.Communication.Send(asciiBytes);

			return true;
		}
	}
}
