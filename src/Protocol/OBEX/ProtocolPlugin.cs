/*
 * An input plug-in that, when run, opens the transport, starts an OBEX session through CommandObex
 * with a fixed target UUID, stores the device's folder tree, then disconnects. For socket
 * transports, the Service option picks which service-class Guid is set before connecting.
 * Framework must be set before Initialize, which uses it for localized strings. Initialize reads
 * the plug-in directory from the registry, builds the options in enOptions order, and points
 * CustomResolver.dtdUri at the DTD file. TestConnection performs the same connect and disconnect
 * without the walk and reports the result in the Status option.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using TULP2G;
using TULP2G.Input;
using TULP2G.Communication;
using Microsoft.Win32;
using TULP2G.Toolkit.OBEX;
using TULP2G.Toolkit;

namespace TULP2G.Protocol.OBEX
{
	/// <summary>
	/// Summary description for ProtocolPlugin.
	/// </summary>
	[Plugin(PluginTypes.Input, false)]
	public class ProtocolPlugin: IProtocolPlugin
	{
		/// <summary>
		/// Created in Initialize and shared with CommandObex through CurrentProgress for status
		/// text, step counts and the Cancel flag.
		/// </summary>
		private Progress progress;
		/// <summary>
		/// Indexed by enOptions, so its order in Initialize must match that enum.
		/// </summary>
		private Option[] options;
		private IFrameworkFacade framework;
		/// <summary>
		/// Set through CommunicationPlugin; CommandObex sends and receives through it.
		/// </summary>
		protected internal ICommunicationPlugin comm;

		/// <summary>
		/// Only applied to SocketPort transports, chosen by the Service option.
		/// </summary>
		readonly Guid OBEXFileTransferServiceClass_UUID = new Guid(0x1106,0,0x1000,0x80,0,0,0x80,0x5f,0x9b,0x34,0xfb);
		readonly Guid OBEXObjectPushServiceClass_UUID = new Guid(0x1105,0,0x1000,0x80,0,0,0x80,0x5f,0x9b,0x34,0xfb);

		/// <summary>
		/// Passed to CommandObex.Connect, which requires the device to echo these bytes back.
		/// </summary>
		readonly string uuid = "F9EC7BC4953C11D2984E525400DC9E09";

		/// <summary>
		/// Each value is an index into the options array built in Initialize.
		/// </summary>
		public enum enOptions:int
		{
			TESCONNECT=0,
			STATUS=1,
			SERVICES=2,
			BROWSE=3,
			DTDLOCATION=4
		}

		/// <summary>
		/// Values match list positions from Enum.GetNames in the Service option, whose EnteredValue
		/// is cast to this type.
		/// </summary>
		private enum enServices:int
		{
			OBEXFTP=0,
			OBEXOBJECTPUSH=1
		}

		public ProtocolPlugin()
		{
		}
		~ProtocolPlugin()
		{
		}
		public bool UsesCommunicationPlugin
		{
			get
			{
				return true;
			}
		}
		public ICommunicationPlugin CommunicationPlugin
		{
			set
			{
				comm=value;
			}
		}
		/// <summary>
		/// Resets progress, checks prerequisites, selects the service Guid, then connects the
		/// transport, the OBEX session and the walk in that order. A cancelled walk only changes
		/// the status message; Disconnect is still sent. Other exceptions are wrapped as
		/// HIGH-severity FrameworkExceptions, and finally closes the transport whenever one is set.
		/// </summary>
		public void Run()
		{
			progress.CurrentStep=0;
			progress.MaxSteps=0;
			progress.SetStatusMessage("","");
			try
			{
				if(framework==null)
					throw new FrameworkException("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.framework","Framework isn't present.",TULP2G.Output.ErrorClass.CODE,TULP2G.Output.ErrorSeverity.HIGH);
				if(comm==null)
					throw new FrameworkException("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.comm","Communication error.",TULP2G.Output.ErrorClass.NOTIFICATION,TULP2G.Output.ErrorSeverity.MEDIUM);
				// The transport is recognised by its type name. Other transports connect without a
				// Guid, as does a Service value that matches no case.
				if(comm.ToString().Equals("TULP2G.Communication.SocketPort"))
				{
					CurrentProgress.SetStatusMessage("","Connecting");
					switch((enServices)options[(int) enOptions.SERVICES].EnteredValue)
					{
						case enServices.OBEXFTP:
							((SocketPort)comm).GUID=OBEXFileTransferServiceClass_UUID;
							break;
						case enServices.OBEXOBJECTPUSH:
							((SocketPort)comm).GUID=OBEXObjectPushServiceClass_UUID;
							break;
					}
				}
				comm.Connect();
				CommandObex obex=new CommandObex(comm,this);
				if(!obex.Connect(uuid))
					throw new FrameworkException("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.Unable","Unable to connect to the Obex service", TULP2G.Output.ErrorClass.NOTIFICATION, TULP2G.Output.ErrorSeverity.MEDIUM);
				if(!obex.GetFileStruct())
					progress.SetStatusMessage("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.ProcessCancelled","Process cancelled");
				obex.Disconnect();
				// Completion is reported only when the run was not cancelled.
				if(!progress.Cancel)
				{
					progress.CurrentStep=progress.MaxSteps;
					progress.SetStatusMessage("Protocol.OBEX.ProtocolPlugin.Status.Completed","Completed");
				}
			}
			catch(FrameworkException exp)
			{
				throw exp;
			}
			catch(Exception exp)//wouldn't expect to ever go here!
			{
				throw new FrameworkException("", exp.Message,TULP2G.Output.ErrorClass.CODE,TULP2G.Output.ErrorSeverity.HIGH);//might have unhandled error, something wrong!
			}
			finally
			{
				if(comm!=null)
					comm.Disconnect();
			}
		}

		/// <summary>
		/// Sets the Status label back to Unknown; needs Initialize and Framework first.
		/// </summary>
		public void Reset()
		{
			options[(int)enOptions.STATUS].EnteredValue=framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Status.Unknown","Unknown");
		}
		public bool IsReset
		{
			get
			{
				return true;
			}
		}
		public string DisplayName
		{
			get
			{
				return framework.GetLocalizedString("TULP2G.Protocol.OBEX.DisplayName","OBEX phone protocol plug-in");
			}
		}
		public Option[] Settings
		{
			get
			{
				return options;
			}
			set 
			{
				options = value;
			}
		}
		public Progress CurrentProgress
		{
			get
			{
				return progress;
			}
		}
		public void Initialize()
		{
			// The default DTD path is the plug-in directory read from the local-machine registry
			// plus the listing DTD file name.
			RegistryKey myKey=Registry.LocalMachine.OpenSubKey("Software\\DRADENOR\\TULP2G");
			
			string dir=(string) myKey.GetValue("PluginDirectory");
			myKey.Close();
			dir+="\\obex-folder-listing.dtd";

			progress = new Progress();
			options= new Option[5]
						 {
							 new Option(framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Options.TestConnection","Test Connection"),OptionType.BUTTON,null, new ControlHandler(TestConnection)),
							 new Option(framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Options.Status","Status"), OptionType.LABEL, "Unknown", null),
							 new Option(framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Options.Service","Service"),OptionType.LIST,0,new ControlHandler(StatusUpdate),Enum.GetNames(typeof(enServices))),
							 new Option(framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Options.Browse","Browse..."),OptionType.BUTTON,null, new ControlHandler(Browse)),
							 new Option(framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Options.DTDFile","DTD file"),OptionType.TEXT,dir,null)
						 };
			// dtdUri is static, so every later listing parse in the process uses this file.
			CustomResolver.dtdUri = new Uri((string) Settings[(int)enOptions.DTDLOCATION].EnteredValue);
		}
		/// <summary>
		/// Wired to the Service list, so changing the service discards a shown test result. Returns
		/// false like the other handlers.
		/// </summary>
		private bool StatusUpdate () 
		{
			Settings[(int)enOptions.STATUS].EnteredValue=framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Options.Status.Unknown","Unknown");
			return false;
		}

		public IFrameworkFacade Framework 
		{
			get 
			{
				return framework;
			}
			set 
			{
				framework = value;
			}
		}
		/// <summary>
		/// Method which launches Open file dialog and registeres data file selected by the user
		/// </summary>
		/// <returns>False (if returned true, the user choice is always overwritten by machine)</returns>
		protected bool Browse () 
		{
			// The dialog opens in the folder of the current DTD path. On OK, both the option and
			// the static resolver path change, so the next parse uses the new file.
			OpenFileDialog dlg=new OpenFileDialog();
			dlg.Filter="dtd files (*.dtd)|*.dtd";
			dlg.InitialDirectory=System.IO.Path.GetDirectoryName((string)Settings[(int)enOptions.DTDLOCATION].EnteredValue);
			if(DialogResult.OK==dlg.ShowDialog())
			{
				Settings[(int)enOptions.DTDLOCATION].EnteredValue=dlg.FileName;
				CustomResolver.dtdUri = new Uri((string)Settings[(int)enOptions.DTDLOCATION].EnteredValue);
			}
			StatusUpdate();
			return false;
		}

		public void DisplaySettings()
		{
			StatusUpdate ();
		}
		public bool CloseSettings(DialogResult dialogResult)
		{
			return true;
		}

		/// <summary>
		/// Runs Run's steps up to the OBEX connect, then disconnects at once. Any exception,
		/// FrameworkException included, becomes the Status text instead of propagating. The
		/// transport is closed and the cursor restored in finally, and the method always returns
		/// false.
		/// </summary>
		protected internal bool TestConnection()
		{
			Cursor.Current=Cursors.WaitCursor;
			try
			{
				if(framework==null)
					throw new FrameworkException("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.framework","Framework isn't present.",TULP2G.Output.ErrorClass.CODE,TULP2G.Output.ErrorSeverity.HIGH);
				if(comm==null)
					throw new FrameworkException("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.comm","Communication error.",TULP2G.Output.ErrorClass.NOTIFICATION,TULP2G.Output.ErrorSeverity.MEDIUM);
				if(comm.ToString().Equals("TULP2G.Communication.SocketPort"))
				{
					CurrentProgress.SetStatusMessage("","Connecting");
					switch((enServices)options[(int) enOptions.SERVICES].EnteredValue)
					{
						case enServices.OBEXFTP:
							((SocketPort)comm).GUID=OBEXFileTransferServiceClass_UUID;
							break;
						case enServices.OBEXOBJECTPUSH:
							((SocketPort)comm).GUID=OBEXObjectPushServiceClass_UUID;
							break;
					}
				}
				comm.Connect();
				CommandObex obex=new CommandObex(comm,this);
				if(!obex.Connect(uuid))
					throw new FrameworkException("Protocol.OBEX.ProtocolPlugin.Run.FrameworkException.Unable","Unable to connect to the Obex service", TULP2G.Output.ErrorClass.NOTIFICATION, TULP2G.Output.ErrorSeverity.MEDIUM);
				obex.Disconnect();
				Settings[(int)enOptions.STATUS].EnteredValue=framework.GetLocalizedString("Protocol.OBEX.ProtocolPlugin.Status.OK","Ok");
			}
			catch(Exception exp)
			{				
				// An empty key with the exception message as default text shows the message
				// itself.
				Settings[(int)enOptions.STATUS].EnteredValue=framework.GetLocalizedString("",exp.Message);
			}
			finally
			{
				if(comm!=null)
					comm.Disconnect();
				Cursor.Current=Cursors.Default;
			}
			return false;
		}
	}
}
