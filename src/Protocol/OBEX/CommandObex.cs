/*
 * Drives an OBEX session over a communication plug-in to copy a device's folder tree. Connect must
 * succeed first: it checks that the device echoes the target UUID, then adopts the package size
 * the device reports. GetFileStruct then walks the tree depth first. GetPaths fetches and parses
 * the current folder listing, SetPath steps into each folder, GetFile reads each file (with
 * GetAllPackages for replies sent in several parts), and BackUpPath climbs back once a folder is
 * done. The folder stack stPath and the path set arPaths are shared across the recursion, and each
 * step reports through the plug-in's progress object, whose Cancel flag stops the walk.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using TULP2G;
using TULP2G.Input;
using TULP2G.Communication;
using Microsoft.Win32;
using System.IO;
using TULP2G.Toolkit.OBEX;
using System.Text.RegularExpressions;
using System.Xml;
using TULP2G.Toolkit;

namespace TULP2G.Protocol.OBEX
{
	/// <summary>
	/// Summary description for CommandObex.
	/// </summary>
	public class CommandObex
	{
		/// <summary>
		/// Session state. Connect and Disconnect set it, and GetFileStruct requires CONNECTED. A
		/// failed exchange leaves ERROR, which lets both Connect and Disconnect be called again.
		/// </summary>
		private enum enStatus:int
		{
			CONNECTED=0,
			CONNECTING,
			DISCONNECTING,
			DISCONNECTED,
			ERROR
		}

		private enStatus status=enStatus.DISCONNECTED;
		private ICommunicationPlugin comm;
		/// <summary>
		/// When true, the listing, path and file requests also carry a four-byte connection ID
		/// header.
		/// </summary>
		private bool connectID=true;
		/// <summary>
		/// Receive buffer size. It starts at 8192 and is replaced by the device's reported package
		/// size plus 5 once Connect succeeds; GetFile also divides by it to estimate progress
		/// steps.
		/// </summary>
		private int packageSize=8192;
		private ProtocolPlugin proc;


		/// <summary>
		/// Forwarded to the Get that requests folder listings.
		/// </summary>
		private bool folderBrowsingUCS2;
		/// <summary>
		/// Full paths whose listing item has already been stored, so each listing is saved once.
		/// </summary>
		private System.Collections.ArrayList arPaths;
		/// <summary>
		/// Names of the folders entered, with the current folder on top. It is created by the first
		/// GetFileStruct and set back to null on cancel.
		/// </summary>
		private Stack stPath;

		/// <summary>
		/// Both plug-ins are required; a null for either throws ArgumentException.
		/// </summary>
		public CommandObex(ICommunicationPlugin c, ProtocolPlugin p)
		{
			if(c==null || p==null)
				throw new System.ArgumentException("CommunicationPlugin and ProtocolPlugin can't be null");
			proc=p;
			comm=c;
		}


		public bool FolderBrowsingUCS2
		{
			set
			{
				folderBrowsingUCS2=value;
			}

			get
			{
				return folderBrowsingUCS2;
			}
		}

		public bool ConnectID
		{
			set
			{
				connectID=value;
			}

			get
			{
				return connectID;
			}
		}



		public void Test()
		{
			SetPath("audio");
			GetFile("TempToneDB.db","100");
			GetPaths();
		}
		
				
		/// <summary>
		/// Handles the folder the device is currently in and recurses into subfolders. As soon as
		/// Cancel is seen it returns false and clears the shared stack and path set, so the next
		/// top-level call starts fresh. A folder is entered only if SetPath succeeds; refused
		/// folders are skipped. Returns true after BackUpPath has run.
		/// </summary>
		public bool GetFileStruct()
		{
			if(status!=enStatus.CONNECTED)
				throw new Exception("Not connected");
			XmlNode node=GetPaths();
			if(stPath==null)
			{
				stPath=new Stack();
				arPaths=new ArrayList();
			}
			// node.ParentNode is the listing's root element, so the whole listing is stored once
			// per path.
			if(!arPaths.Contains(GetFullPath(ref stPath)))
			{
				if(node != null)
					proc.Framework.CreateItem("Protocol.OBEX.ProtocolPlugin.OBEXFFILESTRUCT."+GetFullPath(ref stPath), node.ParentNode.OuterXml ,"OBEX",TULP2G.Output.StorageTypes.Storage, TULP2G.Output.ItemTypes.Data);
				arPaths.Add(GetFullPath(ref stPath));
			}
			if(node != null)
			{
				do
				{
					if(proc.CurrentProgress.Cancel)
					{
						stPath=null;
						arPaths=null;
						return false;
					}
					switch(node.NodeType)
					{
						case XmlNodeType.Element:
							switch(node.LocalName)
							{
								case "folder":
									if(SetPath(node.Attributes["name"].Value))
									{
										stPath.Push(node.Attributes["name"].Value);
										// The saved XML is the listing that contains this folder
										// entry, stored under the folder's own full path.
										proc.Framework.CreateItem("Protocol.OBEX.ProtocolPlugin.OBEXFOLDERXML."+GetFullPath(ref stPath), node.ParentNode.OuterXml ,"OBEX",TULP2G.Output.StorageTypes.Storage, TULP2G.Output.ItemTypes.Data);
										proc.CurrentProgress.SetStatusMessage("","Setting path: "+GetFullPath(ref stPath));
										if(!GetFileStruct())
										{
											stPath=null;
											arPaths=null;
											return false;
										}
									}
									break;
								case "file":
									byte[] data=null;
									// The attributes are taken by name; a file listed without its size is
									// read as one of size 0.
									XmlAttribute size=node.Attributes["size"];
									proc.CurrentProgress.SetStatusMessage("","Getting file: "+GetFullPath(ref stPath)+node.Attributes["name"].Value);
									// A null result (error reply or cancel) stores nothing. The
									// item key is the folder path plus the file name, e.g. audio\
									// and tone.mid give audio\tone.mid.
									if((data=GetFile(node.Attributes["name"].Value,size==null ? "0" : size.Value))!=null)
										proc.Framework.CreateItem("Protocol.OBEX.ProtocolPlugin.OBEXFILE."+GetFullPath(ref stPath)+node.Attributes["name"].Value,data,"OBEX",TULP2G.Output.StorageTypes.File, TULP2G.Output.ItemTypes.Data);
									break;
							}
							break;
					}
					XmlNode nextNode=node.NextSibling;
					node=nextNode;
				}
				while(node != null);
			}
			if(proc.CurrentProgress.Cancel)
			{
				stPath=null;
				arPaths=null;
				return false;
			}
			proc.CurrentProgress.SetStatusMessage("","Backup path");
			// The return value is ignored. In the starting folder the stack is empty, so nothing
			// is sent.
			BackUpPath(ref stPath);
			return true;
		}
				

		/// <summary>
		/// Collects a reply sent in several parts. It starts with the data in the first CONTINUE,
		/// then sends an empty Get for each further part and appends that part's data. A final OK
		/// returns the gathered bytes, with the OK's own data appended if present. Cancellation
		/// returns null, as does any reply that is neither CONTINUE nor OK.
		/// </summary>
		private byte[] GetAllPackages(Continue con)
		{
			MemoryStream stream=new MemoryStream();
			if(con.Data!=null)
				stream.Write(con.Data,0,con.Data.GetLength(0));
			Frame response=null;
			Get get;
			Frame frm;
			do
			{
				get=new Get();			
				frm=new Frame(get);
				comm.Send(frm.GetFrame());
				response=new Frame();
				byte[] data=null;
				comm.Receive(ref data,this.packageSize);//response from device;
				response.SetFrame(data);
				// Progress advances one step per part but never past MaxSteps, so a file larger
				// than its listed size waits at MaxSteps until the last part arrives.
				if(proc.CurrentProgress.CurrentStep<proc.CurrentProgress.MaxSteps)
					proc.CurrentProgress.CurrentStep++;
				byte[] res=null;
				if(response.FrameType==Frame.enFrameType.OK_FINAL_BIT_SET)
				{
					res=((Response)response.GetTheFrame()).Data;
					if(res!=null)
					{
						stream.Write(res,0,res.GetLength(0));
						proc.CurrentProgress.CurrentStep=proc.CurrentProgress.MaxSteps;					
						return stream.ToArray();
					}
					else
					{
						proc.CurrentProgress.CurrentStep=proc.CurrentProgress.MaxSteps;					
						return stream.ToArray();
					}
				}
				if(response.FrameType==Frame.enFrameType.CONTINUE)
				{
					res=((Continue)response.GetTheFrame()).Data;
					stream.Write(res,0,res.GetLength(0));
				}
				if(proc.CurrentProgress.Cancel)
					return null;
			}
			// Only a CONTINUE asks for the next part; any other reply, or none, ends the transfer.
			while(response.FrameType==Frame.enFrameType.CONTINUE);
			return null;
		}

		#region Obex Actions
		/// <summary>
		/// A Stack enumerates from top to bottom, so inserting each name at the front gives
		/// outermost-first order: pushing audio then tones yields audio\tones\. An empty stack
		/// gives an empty string.
		/// </summary>
		private string GetFullPath(ref Stack stPath)
		{
			StringBuilder str=new StringBuilder();
			foreach(string elem in stPath)
				str.Insert(0,elem+"\\");
			return str.ToString();
		}

		/// <summary>
		/// Pops the current folder and sends a SetPath with no name. Only on an OK reply does it
		/// re-send SetPath for each remaining name. Stack.ToArray lists the top first, so looping
		/// from the last index replays names from the outermost folder inward. Returns false if the
		/// stack was already empty or the reply is not OK.
		/// </summary>
		private bool BackUpPath(ref Stack stPath)
		{
			proc.CurrentProgress.CurrentStep=0;
			proc.CurrentProgress.MaxSteps=0;
			if(stPath.Count>0)
			{
				stPath.Pop();
				SetPath package;
				byte[] constants;
				if(!ConnectID)
					package=new SetPath();
				else
				{
					constants=new byte[4];
					package=new SetPath(constants,null);
				}
				Frame frm=new Frame(package);
				comm.Send(frm.GetFrame());
				Frame response=new Frame();
				byte[] data=null;
				comm.Receive(ref data,this.packageSize);//response from device
				response.SetFrame(data);
				if(response.FrameType==Frame.enFrameType.OK_FINAL_BIT_SET)
				{
					object[] pathList=stPath.ToArray();
					for(int cont=pathList.GetLength(0)-1; cont>=0;cont--)
						SetPath(pathList[cont].ToString());
					return true;
				}				
			}
			return false;
		}
		/// <summary>
		/// Requests the folder-listing object for the current folder. A CONTINUE reply is completed
		/// by GetAllPackages, a single OK reply is parsed directly, and anything else yields null.
		/// The node returned is the first child of the listing's root element, so callers walk its
		/// siblings.
		/// </summary>
		private XmlNode GetPaths()
		{
			proc.CurrentProgress.CurrentStep=0;
			proc.CurrentProgress.MaxSteps=0;
			Get package=null;
			if(!ConnectID)
				package=new Get((byte)Frame.enHeaderId.TYPE,"x-obex/folder-listing\0",FolderBrowsingUCS2);
			else
			{
				byte[] constants;
				constants=new byte[4];
				package=new Get((byte)Frame.enHeaderId.CONNECTION_ID,constants,(byte)Frame.enHeaderId.TYPE,"x-obex/folder-listing\0",FolderBrowsingUCS2);
			}
			Frame frm=new Frame(package);
			comm.Send(frm.GetFrame());
			Frame response=new Frame();
			byte[] data=null;
			comm.Receive(ref data,this.packageSize);//response from device
			response.SetFrame(data);
			if(response.FrameType==Frame.enFrameType.CONTINUE)
				return GetXmlDirStruct(GetAllPackages((Continue)response.GetTheFrame()));
			else
				if(response.FrameType==Frame.enFrameType.OK_FINAL_BIT_SET)
				return GetXmlDirStruct(((Response)response.GetTheFrame()).Data);
			else
				return null;
			
		}
		/// <summary>
		/// Sends the name as UTF-16 little-endian with a terminating null. Returns true only for an
		/// OK reply, so UNAUTHORIZED and every other reply count as refusal. Null or empty names
		/// throw ArgumentException.
		/// </summary>
		private bool SetPath(string path)
		{
			if(path==null ||path.Length==0)
				throw new ArgumentException("Path can't be empty");
			proc.CurrentProgress.CurrentStep=0;
			proc.CurrentProgress.MaxSteps=0;
			SetPath package;
			byte[] constants;
			if(!ConnectID)
				package=new SetPath(System.Text.Encoding.Unicode.GetBytes(path+"\0"));
			else
			{
				constants=new byte[4];
				package=new SetPath(constants,System.Text.Encoding.Unicode.GetBytes(path+"\0"));
			}
			Frame frm=new Frame(package);
			comm.Send(frm.GetFrame());
			Frame response=new Frame();
			byte[] data=null;
			comm.Receive(ref data,this.packageSize);//response from device
			response.SetFrame(data);
			if(response.FrameType==Frame.enFrameType.UNAUTHORIZED)
				return false;
			if(response.FrameType==Frame.enFrameType.OK_FINAL_BIT_SET)
				return true;
			return false;
		}


		/// <summary>
		/// size is the decimal size from the listing and feeds progress only: MaxSteps becomes
		/// size/packageSize+1, e.g. 20000 with 8192 gives 2+1=3, while a size of 0 gives 1. A
		/// non-numeric size makes int.Parse throw.
		/// </summary>
		private byte[] GetFile(string file, string size)
		{
			if(file==null || file.Length==0)
				throw new ArgumentException("No file name specified");
			if(size==null ||size.Length==0)
				throw new ArgumentException("No size specified");
			proc.CurrentProgress.CurrentStep=0;
			if(int.Parse(size)>0)
				proc.CurrentProgress.MaxSteps=int.Parse(size)/packageSize+1;
			else
				proc.CurrentProgress.MaxSteps=1;
			Get package=null;
			if(!ConnectID)
				package=new Get((byte)Frame.enHeaderId.NAME,file+"\0",true);
			else
			{
				byte[] constants;
				constants=new byte[4];
				package=new Get((byte)Frame.enHeaderId.CONNECTION_ID,constants,(byte)Frame.enHeaderId.NAME,file+"\0",true);
			}
			Frame frm=new Frame(package);
			comm.Send(frm.GetFrame());
			Frame response=new Frame();		
			// This loop reads again without re-sending. A reply other than CONTINUE, OK or the
			// listed error types triggers another Receive, and a listed error type ends the call
			// with null.
			do
			{
				byte[] data=null;
				comm.Receive(ref data,this.packageSize);//response from device
				response.SetFrame(data);
				if(proc.CurrentProgress.CurrentStep<proc.CurrentProgress.MaxSteps)
					proc.CurrentProgress.CurrentStep++;
				if(response.FrameType==Frame.enFrameType.CONTINUE)
					return GetAllPackages((Continue)response.GetTheFrame());
				if(response.FrameType==Frame.enFrameType.OK_FINAL_BIT_SET)
				{
					proc.CurrentProgress.CurrentStep=proc.CurrentProgress.MaxSteps;					
					return ((Response)response.GetTheFrame()).Data;
				}
			}
			while(response.FrameType!=Frame.enFrameType.BAD_REQUEST &&
				response.FrameType!=Frame.enFrameType.NOT_FOUND && 
				response.FrameType!=Frame.enFrameType.DATABASE_LOCKED && 
				response.FrameType!=Frame.enFrameType.UNAUTHORIZED && 
				response.FrameType!=Frame.enFrameType.FORBIDEN && 
				response.FrameType!=Frame.enFrameType.NOT_IMPLEMEMNTED && 
				response.FrameType!=Frame.enFrameType.ZERO);
			return null;
		}		

		#endregion

		#region xml parsing as DOM
		/// <summary>
		/// Empty so that DTD validation errors are reported here and ignored instead of stopping
		/// the load.
		/// </summary>
		private void Validation(object sender, System.Xml.Schema.ValidationEventArgs args)
		{
		}		
		
		/// <summary>
		/// Replaces only the first '&amp;' in the match, e.g. name="R&amp;B.mp3" becomes
		/// name="R&amp;amp;B.mp3".
		/// </summary>
		private string ReplaceAmp(Match m)
		{
			string escaped=m.Value.Substring(0,m.Value.IndexOf('&'));
			escaped+="&amp;";
			escaped+=m.Value.Substring(m.Value.IndexOf('&')+1);
			return escaped;
		}
		private XmlNode GetXmlDirStruct(byte[] data)	
		{		
			if(data==null)
				return null;

			string listing=System.Text.Encoding.UTF8.GetString(data);
			// Matches a name attribute holding exactly one '&' among word characters, with dots
			// allowed only after it. An existing &amp; never matches, since ';' is outside the
			// allowed characters, so it is not escaped twice.
			Regex expr=new Regex("name=\"(?<name>[\\w\\d]*&[\\.\\w\\d]*)\"");			
			listing=expr.Replace(listing, new MatchEvaluator(this.ReplaceAmp));
			XmlDocument doc=new XmlDocument();
			
			CustomResolver resolver=new CustomResolver();			
			StringReader sr=new StringReader(listing);
			XmlReaderSettings settings=new XmlReaderSettings();
			// DTD parsing and validation go through CustomResolver. With CheckCharacters off,
			// characters that are invalid in XML do not end the load.
			settings.DtdProcessing=DtdProcessing.Parse;
			settings.ValidationType=System.Xml.ValidationType.DTD;
			settings.ValidationEventHandler+=new System.Xml.Schema.ValidationEventHandler(Validation);
			settings.XmlResolver=resolver;
			settings.CheckCharacters=false;
			settings.MaxCharactersFromEntities=10000000;
			XmlReader vr=XmlReader.Create(sr,settings);
			try
			{
				doc.Load(vr);
			}
			catch(Exception exp)
			{				
				// The rethrown error carries the original exception text and the decoded listing.
				throw new FrameworkException("",exp.ToString()+"\n"+listing);
			}
			// Null when the root has no children; GetPaths then returns null and GetFileStruct
			// skips the walk.
			return doc.DocumentElement.FirstChild;
		}
		#endregion 



		#region ConnectionManagement
		/// <summary>
		/// Sends a Connect carrying the target UUID converted from hex. It then requires an OK
		/// reply whose who-data matches those bytes one for one. A missing or different who-data,
		/// or any other reply, sets ERROR and returns false. Throws if already connected.
		/// </summary>
		public bool Connect(String strUUID)
		{
			if(status==enStatus.CONNECTED)
				throw new Exception("Already connected");
			status=enStatus.CONNECTING;
			Connect frm=new Connect((byte)Frame.enOpVersion.VERSION,Frame.MAX_PACKAGE_SIZE+5,ConvertBits.HexString2HexBytes(strUUID));
			Frame frmtosend=new Frame(frm);
			comm.Send(frmtosend.GetFrame());
			Frame response=new Frame();
			byte[] data=null;
			comm.Receive(ref data,this.packageSize);//response from device
			response.SetFrame(data);
			if(response.FrameType == Frame.enFrameType.OK_FINAL_BIT_SET)//response from device
			{
				Response res=(Response)response.GetTheFrame();
				byte[] whodata=res.WhoData;
				byte[] whodataSent=ConvertBits.HexString2HexBytes(strUUID);
				if(whodata==null || whodataSent==null || whodata.GetLength(0)!=whodataSent.GetLength(0))
				{
					status=enStatus.ERROR;
					return false;
				}
				for(int cont=0;cont<whodata.GetLength(0);cont++)
					if(whodata[cont]!=whodataSent[cont])
					{
						status=enStatus.ERROR;
						return false;
					}
				this.packageSize=((Response)response.GetTheFrame()).PackageSize+5;
				proc.CurrentProgress.SetStatusMessage("","Connected");
				status=enStatus.CONNECTED;
				return true;
			}
			else
			{
				status=enStatus.ERROR;
				return false;
			}
		}

		/// <summary>
		/// Sends a fixed request built from a hex string rather than a Frame. OK sets DISCONNECTED,
		/// and any other reply sets ERROR. Throws only when already DISCONNECTED, so it can follow
		/// a failed Connect.
		/// </summary>
		public bool Disconnect()
		{
			if(status==enStatus.DISCONNECTED)
				throw new Exception("Already disconnected");
			status=enStatus.DISCONNECTING;
			comm.Send(ConvertBits.HexString2HexBytes("810003"));
			Frame response=new Frame();
			byte[] data=null;
			comm.Receive(ref data,this.packageSize);//response from device
			response.SetFrame(data);
			if(response.FrameType==Frame.enFrameType.OK_FINAL_BIT_SET)
			{
				status=enStatus.DISCONNECTED;
				return true;
			}
			else
			{
				status=enStatus.ERROR;
				return false;
			}
		}
		#endregion
	}
}
