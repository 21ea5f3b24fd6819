using System;
using System.IO;


namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Handles exportation of non textual data
	/// </summary>
	public class Export
	{
		/// <summary>
		/// Creates Export object
		/// </summary>
		public Export()
		{

		}

		/// <summary>
		/// Export file.
		/// </summary>
		/// <param name="bBinary"></param>
		/// <param name="filename"></param>
		public static void File(byte[] bBinary, string filename)
		{
			try
			{
				// CreateNew throws if the file already exists. An existing file is never
				// overwritten, and that throw is swallowed below like any other I/O failure.
				FileStream fs = new FileStream(filename,FileMode.CreateNew);
				// The stream is only closed on success. After a failed write the handle is left
				// for the finalizer.
				fs.Write(bBinary,0,bBinary.Length);
				fs.Flush();
				fs.Close();
			}
			catch(Exception)
			{
			}
		}

	}
}
