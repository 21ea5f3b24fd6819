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
			FileStream fs = null;
			try
			{
				// CreateNew throws if the file already exists. An existing file is never
				// overwritten, and that throw is swallowed below; any other failure is thrown on.
				fs = new FileStream(filename,FileMode.CreateNew);
				fs.Write(bBinary,0,bBinary.Length);
				fs.Flush();
			}
			catch(IOException) when (fs == null && System.IO.File.Exists(filename))
			{
			}
			finally
			{
				// The stream is closed whether the write succeeds or fails.
				if (fs != null)
					fs.Close();
			}
		}

	}
}
