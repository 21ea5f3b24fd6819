// Base of the device stand-ins (SocketPort, SerialPhone, CardReader): what a communication
// plug-in offers the framework besides the link itself.
using System.Windows.Forms;
using TULP2G.Input;

namespace TULP2G.Communication
{
	/// <summary>
	/// The settings, progress and state of a stand-in communication plug-in.
	/// </summary>
	public abstract class DeviceStandIn
	{
		protected IFrameworkFacade framework;
		protected Option[] options;
		protected CommunicationStatus status = CommunicationStatus.Disconnected;
		private Progress progress = new Progress();

		public abstract string DisplayName { get; }

		public CommunicationStatus CurrentStatus
		{
			get { return status; }
		}

		public virtual void Disconnect()
		{
			status = CommunicationStatus.Disconnected;
		}

		public Option[] Settings
		{
			get { return options; }
		}

		public Progress CurrentProgress
		{
			get { return progress; }
		}

		public IFrameworkFacade Framework
		{
			set { framework = value; }
		}

		public void Reset()
		{
		}

		public void DisplaySettings()
		{
		}

		public bool CloseSettings(DialogResult dialogResult)
		{
			return true;
		}
	}
}
