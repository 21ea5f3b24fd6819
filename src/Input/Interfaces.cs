namespace TULP2G.Input
{
	/// <summary>
	/// The state of the link to a device.
	/// </summary>
	public enum CommunicationStatus
	{
		Disconnected,
		Connected
	}

	/// <summary>
	/// The link to a device: a protocol plug-in talks to the device through it.
	/// </summary>
	public interface ICommunicationPlugin : IPlugin
	{
		CommunicationStatus CurrentStatus { get; }
		void Connect();
		void Disconnect();
		void Send(byte[] data);

		/// <summary>
		/// Receives at most maxLength bytes into data, which it fills or replaces.
		/// </summary>
		void Receive(ref byte[] data, int maxLength);
	}

	/// <summary>
	/// Reads a device, through a communication plug-in where it uses one, into items.
	/// </summary>
	public interface IProtocolPlugin : IPlugin
	{
		bool UsesCommunicationPlugin { get; }
		ICommunicationPlugin CommunicationPlugin { set; }
		void Run();

		/// <summary>
		/// Whether the plug-in is ready for a new run without a Reset.
		/// </summary>
		bool IsReset { get; }
	}
}
