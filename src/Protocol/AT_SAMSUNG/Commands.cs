/*
 * Reads a phone's stores by sending AT command strings through a Protocol object and saving the
 * replies as items under the plugin's root node. Execute first picks a character set through
 * SetCharCodec and GetPrefCh, keeps it in charCodec, and hands it to the protocol. For the PHONE
 * store it then runs the readers in a fixed order. Apart from GetFiles, which hands the directory
 * walk to FileCommands, each reader first asks CommandAvailable and writes a minor error item when
 * that says no. Otherwise CommandExecute (text) or CommandExecuteBinary (bytes) sends the commands
 * and joins the replies. Cancellation is checked between commands and raised as
 * AppCancelException.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using TULP2G.Toolkit;

namespace TULP2G.Protocol.AT_SAMSUNG
{
	/// <summary>
	/// The class that defines the main commands.
	/// </summary>
	public class Commands : ICommand
	{
		/// <summary>
		/// Constant for the datatype.
		/// </summary>
		private const string datatype = "AT_SAMSUNG";

		/// <summary>
		/// The Protocol plugin object
		/// </summary>
		private ProtocolPlugin protocolPlugin;

		/// <summary>
		/// The char codec to be used
		/// </summary>
		private string charCodec = null;

		/// <summary>
		/// Initializes this object by setting the plugin
		/// </summary>
		/// <param name="protocolPlugin">Reference to the plugin</param>
		public Commands(ProtocolPlugin protocolPlugin)
		{
			// The plugin supplies the settings, the progress object and the Framework that every
			// method here reads or writes.
			this.protocolPlugin = protocolPlugin;
		}
		/// <summary>
		/// Sets the encoding set to be used.
		/// </summary>
		/// <param name="p">The Protocol object</param>
		/// <returns>Returns wether or not the char codec was supported </returns>
		public bool SetCharCodec(Protocol p)
		{
			// Any ApplicationException thrown inside this block is rethrown as a
			// FrameworkException that keeps only the message.
			try
			{
			// With a null list the method succeeds but charCodec stays null, so p.Codec becomes
			// null and the next Execute runs SetCharCodec again.
			IList cs = p.GetCharacterSets();
			//cs == null is possible when the phone doens't support char codec setting.
			if(cs == null) 
			{
				return true;
			}
			do
			{
				// GetPrefCh gives the codec fixed by the setting, or the best of GSM, UCS2 and HEX
				// still in cs; null means none of these is left.
				charCodec = GetPrefCh(cs);
				if(charCodec == null)  
				{
					throw new TULP2G.Interface.AppCodecException("Codec not found");
				}
				// For example, "GSM" sends AT+CSCS="GSM"; the phone's reply decides whether the
				// codec is kept.
				p.request.Command = "AT+CSCS=\"" + charCodec + "\"";
				//Clear the protocol, leaving only BinaryData field.
				p.response.Clear();
				//Execute the command on the protocol
				p.Execute();
				if(p.response.HasData() == true) 
				{
					// The phone accepts the codec only when the reply has OK with whitespace on
					// both sides, as in "\r\nOK\r\n".
					Regex rErr = new Regex( @"\s+OK\s+");
					if(rErr.IsMatch(p.response.Data))
						return true;
				}
				// A codec the phone accepts ends the method with success. A refused codec that the
				// settings name is kept; with the setting "AUTO" it is removed from the list and the
				// choice repeated.
				if(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].Values[int.Parse(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].EnteredValue.ToString())].Equals("AUTO") == false)
					return true;
				// Removing the refused codec lets the next GetPrefCh call pick the next
				// preference. For example, with {GSM, UCS2} a refused GSM is dropped and UCS2 is
				// tried. Under AUTO, GetPrefCh only returns entries of cs, so the entry is always
				// found.
				for(int i = 0; i < cs.Count; i++) 
				{
					if(charCodec.Equals(cs[i]) == true) 
					{
						cs.RemoveAt(i);
						break;
					}
				}
			}while(cs.Count > 0 );

			}
			catch(ApplicationException ex)
			{
				throw new TULP2G.FrameworkException("", ex.Message);
			}
			// Reached only under AUTO, after every codec in the list was refused; Execute turns
			// this false into a CodecNotFound exception.
			return false;
		}


		/// <summary>
		/// Executes all the commands.
		/// </summary>
		/// <param name="st">The store type to read</param>
		/// <param name="p">Reference to the Protocol object</param>
		/// <returns>Boolean. False = Cancelled, True = NoCancel</returns>
		public bool Execute(StoresType st, Protocol p)
		{
			// A cancel raised before any work returns false, and no command is sent.
			if (protocolPlugin.CurrentProgress.Cancel)
				return false;
			//Set the char codecs
			if((charCodec == null) && (!SetCharCodec(p)))
			{
				// Thanks to the short-circuit, the codec is negotiated only while charCodec is
				// null. Later calls reuse the stored choice without asking the phone again.
				throw new TULP2G.FrameworkException("CodecNotFound", "Codec not found", TULP2G.Output.ErrorClass.Communication, TULP2G.Output.ErrorSeverity.Serious);
			}

			//Set the char codec for the protocol object
			p.Codec = charCodec;

			// Only PHONE reads anything; the default branch returns true with no command sent.
			switch(st)
			{
				case StoresType.PHONE:
				{
					// The readers share one protocol and one progress object and run one after
					// another. A reader whose command is missing only adds an error item, so the
					// rest still run. A cancel exception from any of them stops all the later
					// ones.
					GetUPLU(p);
					GetFiles(p);
					GetVCards(p);
					GetTodos(p);
					GetAnniversaries(p);
					GetLOXR(p);
					GetCalendars(p);
					GetSchedular(p);
					GetINFO(p);
					break;
				}
				default :
					break;
			}
			return true;
		}


		/// <summary>
		/// Sends each command in order and appends every non-empty reply, prefixed with "command::"
		/// when AddCmd is set. The joined text comes back through strResponse. For example,
		/// {"AT+X","AT+Y"} with AddCmd gives "AT+X::r1AT+Y::r2". When bstore is set, the whole text
		/// becomes one string item under ROOTNODE_NAME.nodeName, and progress advances one step.
		/// </summary>
		private void CommandExecute(Protocol p, string nodeName, string[] cmd, string name, string message, out string strResponse, bool bstore, bool AddCmd)  
		{
			strResponse = "";

			// Preconditions: a protocol, at least one command and a node name.
			if(p == null || cmd.GetLength(0) < 1 || nodeName == null)
				throw new System.ArgumentException("The protocol can't be null, cmd array can't be empty and node Name can't be null");

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			protocolPlugin.CurrentProgress.SetStatusMessage(name, message);

			for(int i = 0; i < cmd.GetLength(0); i++)
			{
				string command = cmd[i];
				p.request.Command = command;
				//Clear the protocol, leaving only BinaryData field.
				p.response.Clear();
				//Execute the command on the protocol
				p.Execute();
				
				if(p.response.HasData() == true) 
				{
					if(AddCmd)
						sb.Append(command + "::");
					sb.Append(p.response.Data);
				}
				// Cancel is checked after each command has finished, so the reply is dropped and
				// no item is stored.
				if (protocolPlugin.CurrentProgress.Cancel)
					throw new TULP2G.Interface.AppCancelException("Cancel");
			}
			strResponse = sb.ToString();

			//Only store it when we want the data to be returned.
			if(bstore == true) 
			{
				protocolPlugin.Framework.CreateItem(ProtocolPlugin.ROOTNODE_NAME + "." + nodeName, strResponse, "SAMSUNGAT", TULP2G.Output.StorageTypes.String, TULP2G.Output.ItemTypes.Configuration);
				// The cap stops CurrentStep from passing MaxSteps, for instance when more entries
				// are read than the steps an earlier reader set.
				if(protocolPlugin.CurrentProgress.CurrentStep < protocolPlugin.CurrentProgress.MaxSteps)
				{
					protocolPlugin.CurrentProgress.CurrentStep += 1;
				}
			}
		}

		/// <summary>
		/// Binary twin of CommandExecute: joins the BinaryData of every reply that has data and
		/// stores nothing itself. binaryResponse is null when no command returned data.
		/// </summary>
		private void CommandExecuteBinary(Protocol p, string nodeName, string[] cmd, string name, string message, out byte[] binaryResponse)  
		{
			if(p == null || cmd.GetLength(0) < 1 || nodeName == null)
				throw new System.ArgumentException("The protocol can't be null, cmd array can't be empty and node Name can't be null");
			
			byte[] result = null;
			
			protocolPlugin.CurrentProgress.SetStatusMessage(name, message);

			for(int i = 0; i < cmd.GetLength(0); i++)
			{
				string command = cmd[i];
				p.request.Command = command;
				//Clear the protocol, leaving only BinaryData field.
				p.response.Clear();
				//Execute the command on the protocol
				p.Execute();
				
				if(p.response.HasData() == true) 
				{
					// The buffer grows by copying. For example, an existing 10-byte result plus a
					// 4-byte reply gives 14 bytes, with the old bytes at 0..9 and the new ones at
					// 10..13.
					int currLength = 0;
					byte[] buffer;
					if(result != null)
					{
						currLength = result.Length; //save current length
						buffer = new byte[p.response.BinaryData.Length + currLength];
						result.CopyTo(buffer,0);
					}
					else 
					{
						buffer = new byte[p.response.BinaryData.Length];
					}
					p.response.BinaryData.CopyTo(buffer,currLength);
					result = buffer;
				}
				if (protocolPlugin.CurrentProgress.Cancel)
					throw new TULP2G.Interface.AppCancelException("Cancel");
			}

			binaryResponse = result;
		}

		/// <summary>
		/// Only when the PROBE setting's entered value is "True" does this send cmd + "=?" and
		/// return true on an OK reply, or false on no reply, no OK or an ApplicationException.
		/// Otherwise it returns true without contacting the phone. Cancel is checked in both cases.
		/// </summary>
		private bool CommandAvailable(Protocol p, string cmd)
		{
			bool bval = true;
			if(protocolPlugin.Settings[(int)ProtocolPlugin.enOptions.PROBE].EnteredValue.ToString().Equals("True")) 
			{
				bval = false;
				if(p == null && cmd == null)
					throw new System.ArgumentException("The protocol can't be null, cmd array can't be empty and node Name can't be null");

				p.request.Command = cmd + "=?";
				//Clear the protocol, leaving only BinaryData field.
				p.response.Clear();
				try
				{
					//Execute the command on the protocol
					p.Execute();
					if(p.response.HasData() == true) 
					{
						// The pattern matches any reply that contains "OK" anywhere, for example
						// "+INFO: x\r\nOK".
						Regex regex = new Regex(".*\\s*OK\\s*");
						Match match = regex.Match(p.response.Data);
						if (match.Success) 
						{
							bval =true;
						}
					}
				}
				catch(ApplicationException)
				{
					bval = false;
				}
			}
			if (protocolPlugin.CurrentProgress.Cancel)
				throw new TULP2G.Interface.AppCancelException("Cancel");
			return bval;
		}

		/// <summary>
		/// The CHARSET setting's entered value is parsed as an index into its Values. A fixed GSM,
		/// UCS2 or HEX choice is returned even when the phone's list lacks it. Otherwise the order
		/// is GSM, then UCS2, then HEX, whatever the list order. For example, {"HEX","UCS2"} gives
		/// "UCS2", and a list with none of the three gives null.
		/// </summary>
		private string GetPrefCh(IList charSet) 
		{
			if(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].Values[int.Parse(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].EnteredValue.ToString())].Equals("GSM"))  
			{
				return "GSM";

			}  

			if(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].Values[int.Parse(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].EnteredValue.ToString())].Equals("UCS2")) 
			{
				return "UCS2";

			}

			if(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].Values[int.Parse(protocolPlugin.Settings[(int)AT_ETSI.ProtocolPlugin.enOptions.CHARSET].EnteredValue.ToString())].Equals("HEX")) 
			{
				return "HEX";
			}
			foreach(string cs in charSet)
			{
				if(cs.Equals("GSM")) 
					return cs;
			}
			foreach(string cs in charSet)
			{
				if(cs.Equals("UCS2")) 
					return cs;
			}
			foreach(string cs in charSet)
			{
				if(cs.Equals("HEX")) 
					return cs;
			}
			return null;
		}


		/// <summary>
		/// A single AT+INFO reply is stored as one string item under the INFO node.
		/// </summary>
		private void GetINFO(Protocol p)
		{
			if(CommandAvailable(p, "AT+INFO") == true) 
			{
				//Initializing variables
				string strResponse;
				string[] cmd = new string[1] {"AT+INFO"};

				CommandExecute(p, ProtocolPlugin.INFO_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.INFO_NODE_NAME, "Gathering phone information", out strResponse, true, false);
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.INFO_NODE_NAME + "_Failed", "Gathering phone information failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}

		/// <summary>
		/// Like GetINFO, but stores the AT+UPLL reply under the UPLL node.
		/// </summary>
		private void GetUPLL(Protocol p)
		{
			if (CommandAvailable(p, "AT+UPLL") == true) 
			{
				//Initializing variables
				string strResponse;
				string[] cmd = new string[1] {"AT+UPLL"};

				CommandExecute(p, ProtocolPlugin.UPLL_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.UPLL_NODE_NAME, "Browse files", out strResponse, true, false);
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem(  ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.UPLL_NODE_NAME + "_Failed", "Browsing files failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}
		/// <summary>
		/// Reads one binary item per file name the protocol reports. Progress is reset to one step
		/// per file, and each failure adds its own error item without stopping the rest.
		/// </summary>
		private void GetUPLU(Protocol p)
		{
			if (CommandAvailable(p, "AT+UPLU") == true) 
			{
				//Initializing variables
				byte[] binaryResponse;

				string[] cmd = new string[1] {"AT+UPLU"};
			
				string[] names = p.GetFileNames();
				if(names != null)
				{
                    // Setting MaxSteps and CurrentStep here resets any progress left by an earlier
                    // reader.
                    protocolPlugin.CurrentProgress.MaxSteps = names.Length;
                    protocolPlugin.CurrentProgress.CurrentStep = 0;

					// The phone numbers files from 1, so file i pairs with names[i-1]. Three names
					// send AT+UPLU=1, =2 and =3.
					for(int i = 1; i <= names.Length;i++)
					{
						cmd[0] = "AT+UPLU=" + i;
						CommandExecuteBinary(p, ProtocolPlugin.UPLU_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.UPLU_NODE_NAME, "Gathering files", out binaryResponse);

						// A file the phone sends nothing for gives an error item, and the next file
						// is read.
						if(binaryResponse == null)
						{
							protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.UPLU_NODE_NAME + "_Failed", "Gather file " + names[i-1], TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
							protocolPlugin.CurrentProgress.CurrentStep += 1;
							continue;
						}
						// The item holds the file name and CRLF, then the file bytes.
						byte[] name =  System.Text.Encoding.ASCII.GetBytes(names[i-1] + "\r\n");
						// For example, "a.jpg\r\n" gives 7 bytes; with a 100-byte reply the item
						// is 107 bytes.
						byte[] namedData = new byte[name.Length + binaryResponse.Length];
						name.CopyTo(namedData, 0);
						binaryResponse.CopyTo(namedData, name.Length);
						binaryResponse = namedData;

						protocolPlugin.Framework.CreateItem(  string .Concat(ProtocolPlugin.ROOTNODE_NAME, ".", ProtocolPlugin.UPLU_NODE_NAME),
							binaryResponse,
							"SAMSUNGAT",
							TULP2G.Output.StorageTypes.Binary,
							TULP2G.Output.ItemTypes.Configuration);

                        protocolPlugin.CurrentProgress.CurrentStep += 1;
					}
				}
				else
				{
					protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.UPLU_NODE_NAME + "_Failed", "Gather files", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
				}
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.UPLU_NODE_NAME + "_Failed", "Gather files", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}
		/// <summary>
		/// The walk starts at "/" with no availability probe, and FileCommands writes its own items
		/// and error items.
		/// </summary>
		private void GetFiles(Protocol p)
		{
            FileCommands fileCommands = new FileCommands(protocolPlugin, p);
			fileCommands.GetFiles("/");
		}

		private void GetVCards(Protocol p)
		{
			if (CommandAvailable(p, "AT+RCXR") == true)
			{
				string strResponse;		//Initializing variables

				// GetCount is evaluated again on every pass. Entries are numbered from 1, and each
				// reply is stored as a separate item. A count of 0 stores nothing and adds no
				// error item.
				for(int i = 1; i <= p.GetCount("RCXR"); i++)
				{
					string[] cmd = new string[1] {"AT+RCXR=" + i};
					CommandExecute(p, ProtocolPlugin.RCXR_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.RCXR_NODE_NAME, "Retrieve the VCards", out strResponse, true, false);
				}
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.RCXR_NODE_NAME + "_Failed", "Retrieving the VCards failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}

		private void GetAnniversaries(Protocol p)
		{
			if (CommandAvailable(p, "AT+ANXR") == true) 
			{
				string strResponse;		//Initializing variables

				// Same 1-based loop as the vCards, keyed by "ANXR".
				for(int i = 1; i <= p.GetCount("ANXR"); i++)
				{
					string[] cmd = new string[1] {"AT+ANXR=" + i};
					CommandExecute(p, ProtocolPlugin.ANXR_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.ANXR_NODE_NAME, "Retrieve the Anniversaries", out strResponse, true, false);
				}

			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.ANXR_NODE_NAME + "_Failed", "Retrieving the Anniversaries failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}

		private void GetLOXR(Protocol p)
		{
			if (CommandAvailable(p, "AT+LOXR") == true) 
			{
				string strResponse;		//Initializing variables

				// Same 1-based loop, keyed by "LOXR".
				for(int i = 1; i <= p.GetCount("LOXR"); i++)
				{
					string[] cmd = new string[1] {"AT+LOXR=" + i};
					CommandExecute(p, ProtocolPlugin.LOXR_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.LOXR_NODE_NAME, "Retrieve the LOXR", out strResponse, true, false);
				}

			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.LOXR_NODE_NAME + "_Failed", "Retrieve the VCards", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}

		private void GetCalendars(Protocol p)
		{
			if (CommandAvailable(p, "AT+SCXR") == true)
			{
				string strResponse;		//Initializing variables

				// Same 1-based loop, keyed by "SCXR".
				for(int i = 1; i <= p.GetCount("SCXR"); i++)
				{
					string[] cmd = new string[1] {"AT+SCXR=" + i};
					CommandExecute(p, ProtocolPlugin.SCXR_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.SCXR_NODE_NAME, "Retrieve the Calendars", out strResponse, true, false);
				}
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.SCXR_NODE_NAME + "_Failed", "Retrieving the Calendars failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}

		private void GetTodos(Protocol p)
		{
			if (CommandAvailable(p, "AT+TOXR") == true)
			{
				string strResponse;		//Initializing variables

				// Same 1-based loop, keyed by "TOXR".
				for(int i = 1; i <= p.GetCount("TOXR"); i++)
				{
					string[] cmd = new string[1] {"AT+TOXR=" + i};
					CommandExecute(p, ProtocolPlugin.TOXR_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.TOXR_NODE_NAME, "Retrieve the TODO's", out strResponse, true, false);
				}
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.TOXR_NODE_NAME + "_Failed", "Retrieving the Todo's failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}

		private void GetSchedular(Protocol p)
		{
			if (CommandAvailable(p, "AT+SCHL") == true)
			{
				string strResponse;		//Initializing variables

				// Sent once with no index; the reply is stored as a single item.
				string[] cmd = new string[1] {"AT+SCHL"};

				CommandExecute(p, ProtocolPlugin.SCHL_NODE_NAME, cmd, ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.SCHL_NODE_NAME, "Retrieve the Schedular", out strResponse, true, false);
			}
			else
			{
				protocolPlugin.Framework.CreateErrorItem( ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.SCHL_NODE_NAME + "_Failed", "Retrieving the Schedular failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor );
			}
		}
	}
}
