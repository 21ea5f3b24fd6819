namespace TULP2G.Conversion
{
	/// <summary>
	/// A file read from a SIM or USIM: its content, size and record length.
	/// </summary>
	abstract class Uicc
	{
		internal abstract byte[] Data { get; }
		internal abstract int FileSize { get; }

		/// <summary>
		/// The record length, or -1 where the file has no records.
		/// </summary>
		internal abstract int FileLengthOfRecord { get; }
	}
}
