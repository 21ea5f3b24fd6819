using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using TULP2G.Toolkit;

namespace TULP2G.Protocol.AT_SAMSUNG
{
	/// <summary>
	/// Reads the directories and files of the phone's file system.
	/// </summary>
	public class FileCommands
	{
		/// <summary>
		/// The plugin whose responsibility is to create the Item nodes
		/// </summary>
		private ProtocolPlugin procPlugin;

		/// <summary>
		/// Sends the file-system commands and receives their replies; every command reuses its
		/// request and response.
		/// </summary>
		private Protocol p;

		/// <summary>
		/// Initializes this object by setting the plugin and the protocol object.
		/// </summary>
		/// <param name="procPlugin">The protocol plugin</param>
		/// <param name="p">The protocol object</param>
		public FileCommands(ProtocolPlugin procPlugin, Protocol p)
		{
			this.procPlugin = procPlugin;
			this.p                   = p;
		}

		/// <summary>
		/// Depth-first walk: first the files of rootPath are read, then each subdirectory is walked
		/// in turn. Directory names are joined with a single '/', e.g. "/" + "a" gives "/a" and
		/// "/a" + "b" gives "/a/b".
		/// </summary>
		public void GetFiles(string rootPath)
		{
			
			//Gets a list of directories in the root path
			string[] strDirectories = ListPath(rootPath);
			//Gets a list of files in the root path
			string[] strFiles = ListFiles(rootPath);
			//If files were found in the root path
			if (strFiles != null)
			{
				//read the files
				ReadFiles(rootPath, strFiles);
			}
			//If no directories were found in the root path
			if (strDirectories == null)
			{
				//Return
				return;
			}
			//Loop through all the directories
			foreach(string path in strDirectories)
			{
				// Cancellation is checked once per subdirectory, so a large file already being
				// read still finishes first.
				if (procPlugin.CurrentProgress.Cancel)
					throw new TULP2G.Interface.AppCancelException("Cancel");
				//if the rootpath ends with the '/' char
				if(rootPath.EndsWith("/") == true)
				{
					//Get the files for the joined path. Which means the concatenation of the root path and the sub directory path.
					GetFiles(rootPath + path);
					//because the current directory was deleted with with the last GetFiles(), add the directory again.
					ListPath(rootPath);
				}
				else //rootpath doesn't end with the '/' char
				{
					//Get the files for the joined path. Which means the concatenation of the root path and the sub directory path.
					GetFiles(rootPath + "/" + path);
					//because the current directory was deleted with with the last GetFiles(), add the directory again.
					ListPath(rootPath);
				}
			}
			return;
		}


		/// <summary>
		/// Returns the file names listed under path, or null when none were found, so callers must
		/// check for null. A reply can arrive in several pages: "##&gt;" asks for the next page
		/// until a page ends in OK or ERROR.
		/// </summary>
		private string[] ListFiles(string path)
		{
			ArrayList strFiles =  new ArrayList();

			p.request.Command = "AT+FSDL=\"" + path + "\"";
			//Clear the protocol, leaving only BinaryData field.
			p.response.Clear();
			//Execute the command on the protocol
			p.Execute();

			if(p.response.HasData() == true)
			{
				do
				{

					StringBuilder replyPattern = new StringBuilder();
					replyPattern.Append(@"\+FSDL:\ ?(?<parm1>[\d]*),""(?<name>[");
					replyPattern.Append(RegularExpr.name_reg);
					replyPattern.Append(@"]*)"",");
					replyPattern.Append(@"(?<parm3>[\d]*),""(?<parm4>[" + RegularExpr.name_reg + @"]*)"",");
					replyPattern.Append(@"(?<parm5>[\d]*),(?<parm6>[\d]*),(?<parm7>[\d]*),(?<parm8>[\d]*),");
					replyPattern.Append(@"""(?<parm9>["+RegularExpr.name_reg+@"]*)"",""(?<parm10>["+RegularExpr.name_reg+@"]*)"",""(?<parm11>["+RegularExpr.name_reg+@"]*)""");

					Regex replyRegex = new Regex(replyPattern.ToString());
					MatchCollection mcnlist = replyRegex.Matches(p.response.Data);
					foreach(Match rm in mcnlist)
					{
						strFiles.Add(rm.Groups["name"].Value);
					}
					// The terminator needs whitespace on both sides, so an OK with no trailing
					// whitespace does not end the loop.
					Regex rOK = new Regex(@"\s+OK\s+|\s+ERROR\s+");

					if(rOK.IsMatch(p.response.Data) == true) 
					{
						break;
					}
					else
					{
						if(mcnlist.Count > 0)
						{
							p.request.Command = "##>";
							//Clear the protocol, leaving only BinaryData field.
							p.response.Clear();
							//Execute the command on the protocol
							p.Execute();
						}
						// A page with no file and no OK or ERROR ends the list.
						else
							break;
					}
				}while(p.response.HasData() == true);
			}
			// An empty list becomes null rather than an empty array.
			if(strFiles.Count > 0)
			{
				return (string[])strFiles.ToArray(typeof(string));
			}
			else
				return null;
		}

		/// <summary>
		/// Returns the subdirectory names under path, or null when none were found. This reply is
		/// read as a single page.
		/// </summary>
		private string[] ListPath(string path)
		{
			ArrayList strPaths =  new ArrayList();
			p.request.Command = "AT+FSDI=\"" + path + "\"";
			//Clear the protocol, leaving only BinaryData field.
			p.response.Clear();
			//Execute the command on the protocol
			p.Execute();

			if(p.response.HasData() == true)
			{
					StringBuilder replyPattern = new StringBuilder();
					replyPattern.Append(@"\+FSDI:\ ?(?<parm1>[\d]*),""(?<name>[");
					replyPattern.Append(RegularExpr.name_reg);
					replyPattern.Append(@"]*)"",");
					replyPattern.Append(@"(?<parm3>[\d]*),""(?<parm4>[" + RegularExpr.name_reg + @"]*)"",");
					replyPattern.Append(@"(?<parm5>[\d]*),(?<parm6>[\d]*),(?<parm7>[\d]*),");
					replyPattern.Append(@"""(?<parm8>["+RegularExpr.name_reg+"]*)\",");
					replyPattern.Append(@"(?<parm9>[\d]*),(?<parm10>[\d]*),(?<parm11>[\d]*),");
					replyPattern.Append(@"""(?<parm12>["+RegularExpr.name_reg+@"]*)"",""(?<parm13>["+RegularExpr.name_reg+@"]*)"",""(?<parm14>["+RegularExpr.name_reg+@"]*)"",");
					replyPattern.Append(@"(?<parm15>[\d]*),(?<parm16>[\d]*),");
					// The trailing \s+ needs whitespace after the last field, so a record at the
					// very end of the data is not matched.
					replyPattern.Append(@"""(?<parm17>["+RegularExpr.name_reg+@"]*)""\s+");

					Regex replyRegex = new Regex(replyPattern.ToString());
					MatchCollection mcnlist = replyRegex.Matches(p.response.Data);
					foreach(Match rm in mcnlist)
					{
						strPaths.Add(rm.Groups["name"].Value);
					}
			}
			if(strPaths.Count > 0)
			{
				return (string[])strPaths.ToArray(typeof(string));
			}
			else
				return null;
		}

		/// <summary>
		/// Copies each file into its own binary item. Data from every page is appended in order.
		/// </summary>
		private void ReadFiles(string path, string[] files)
		{
			foreach(string file in files)
			{
				procPlugin.CurrentProgress.SetStatusMessage("", file);

				ArrayList bufferList = new ArrayList();
				p.request.Command = "AT+FSFR=0,\"" + file + "\"";
				//Clear the protocol, leaving only BinaryData field.
				p.response.Clear();
				//Execute the command on the protocol
				p.Execute();
				// A file with no reply is skipped, and the next file in this directory is read.
				if(p.response.HasData() == false) 
				{
					continue;
				}
				StringBuilder replyPattern = new StringBuilder();
				replyPattern.Append(@"\+FSFR:\ ?(?<parm1>[\d]*),""(?<name>[");
				replyPattern.Append(RegularExpr.name_reg);
				replyPattern.Append(@"]*)"",");
				replyPattern.Append(@"(?<parm3>[\d]*),""(?<parm4>[" + RegularExpr.name_reg + @"]*)"",");
				replyPattern.Append(@"(?<parm5>[\d]*),(?<parm6>[\d]*),(?<parm7>[\d]*),");
				replyPattern.Append(@"""(?<parm8>["+RegularExpr.name_reg+@"]*)"",""(?<parm9>["+RegularExpr.name_reg+@"]*)"",""(?<parm10>["+RegularExpr.name_reg+@"]*)"",(?<parm11>[\d]*)");

				Regex reg = new Regex(replyPattern.ToString());

				Match m = reg.Match(p.response.Data);
				// A reply without the header, such as an ERROR, gives an error item, and the next
				// file is read.
				if(!m.Success)
				{
					procPlugin.Framework.CreateErrorItem(ProtocolPlugin.ROOTNODE_NAME + "." + ProtocolPlugin.FSFR_NODE_NAME + "_Failed", "Reading file " + file + " failed", TULP2G.Output.ErrorClass.Supportability, TULP2G.Output.ErrorSeverity.Minor);
					continue;
				}
				// Progress gets one step per 512 bytes of the size field, e.g. 1300 bytes gives 2
				// steps; the step count is capped below.
				procPlugin.CurrentProgress.MaxSteps = int.Parse(m.Groups["parm6"].Value)/512;
				procPlugin.CurrentProgress.CurrentStep = 0;
				while(p.response.HasData() == true) 
				{
					if (p.response.HasData() == true) 
					{
						bufferList.AddRange(p.response.BinaryData);
						if(procPlugin.CurrentProgress.CurrentStep < procPlugin.CurrentProgress.MaxSteps)
						{
							procPlugin.CurrentProgress.CurrentStep += 1;
						}
					}
					Regex rOK = new Regex(@"\s+OK\s+|\s+ERROR\s+");

					// Stops after the page that carries OK or ERROR; that page's bytes have
					// already been added.
					if(rOK.IsMatch(p.response.Data) == true) 
						break;

					p.request.Command = "##>";
					//Clear the protocol, leaving only BinaryData field.
					p.response.Clear();
					//Execute the command on the protocol
					p.Execute();
				}
				procPlugin.Framework.CreateItem(  string .Concat(ProtocolPlugin.ROOTNODE_NAME, ".", ProtocolPlugin.FSFR_NODE_NAME),
					(byte[])bufferList.ToArray(typeof(byte)),
					"SAMSUNGAT",
					TULP2G.Output.StorageTypes.Binary,
					TULP2G.Output.ItemTypes.Configuration);
			}
		}
	}
}
