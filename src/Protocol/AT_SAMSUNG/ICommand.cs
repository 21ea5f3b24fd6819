using System;

namespace TULP2G.Protocol.AT_SAMSUNG
{
	/// <summary>
	/// The stores of the phone that can be read.
	/// </summary>
	public enum StoresType
	{
		PHONE
	}

	/// <summary>
	/// Reads a store of the phone with its commands.
	/// </summary>
	public interface ICommand
	{
		/// <summary>
		/// Reads the store; false when cancelled.
		/// </summary>
		bool Execute(StoresType st, Protocol p);

		/// <summary>
		/// Chooses the character set; false when none could be set.
		/// </summary>
		bool SetCharCodec(Protocol p);
	}
}
