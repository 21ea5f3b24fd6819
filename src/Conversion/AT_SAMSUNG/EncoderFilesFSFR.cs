using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using System.Xml;


namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Enoder files.
	/// </summary>
	public class EncoderFilesFSFR : IEncoder
	{
		private string path;
		public EncoderFilesFSFR(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// Returns true only when the full form of target lies under the full form of folder. This
		/// stops a file name from the phone that holds ".." or a rooted path from escaping the
		/// export folder.
		/// </summary>
		private static bool IsInFolder(string folder, string target)
		{
			try
			{
				// The extra backslash and the separator check make the prefix end in a separator,
				// so a folder "C:\out" does not match a target in "C:\outer".
				string baseFull = Path.GetFullPath(folder + @"\");
				if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
					baseFull += Path.DirectorySeparatorChar;
				// The comparison ignores case, as Windows paths do.
				return Path.GetFullPath(target).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception)
			{
				// A path that GetFullPath rejects (bad characters, too long) counts as outside, so
				// the file is never written.
				return false;
			}
		}
		#region IEncoder Members

		/// <summary>
		/// Add package
		/// </summary>
		/// <param name="strEncoded"></param>
		/// <returns></returns>
		public IList Encode(string strEncoded)
		{					
			IList elements = new ArrayList();
			// The input is Base64 of the raw answer. Byte offsets in "bytes" match character
			// offsets in "decoded" because ASCII decoding maps one byte to one character, and the
			// copy loop below depends on this.
			byte[] bytes = System.Convert.FromBase64String(strEncoded);
			string decoded = System.Text.Encoding.ASCII.GetString(bytes);
			FileElement fEl = new FileElement();

			StringBuilder sb1 = new StringBuilder();
			// Only the filename group of this header pattern is used. If the pattern does not
			// match, FileName is an empty string.
			sb1.Append(@"\+FSFR:\ ?(?<parm1>[\d]*),""(?<filename>["+TULP2G.Toolkit.RegularExpr.name_reg+@"]*)"",");
			sb1.Append(@"(?<parm3>[\d]*),""(?<parm4>["+TULP2G.Toolkit.RegularExpr.name_reg+@"]*)"",");
			sb1.Append(@"(?<parm5>[\d]*),(?<size>[\d]*),(?<parm7>[\d]*),");
			sb1.Append(@"""(?<parm8>["+TULP2G.Toolkit.RegularExpr.name_reg+@"]*)"",""(?<parm9>["+TULP2G.Toolkit.RegularExpr.name_reg+@"]*)"",""(?<parm10>["+TULP2G.Toolkit.RegularExpr.name_reg+@"]*)"",(?<parm11>[\d]*)");	

			Regex regex1 = new Regex(sb1.ToString());
			Match m = regex1.Match(decoded);
			fEl.FileName = m.Groups["filename"].Value;

			// If no "+FSFR: " is present, IndexOf returns -1 and nextField becomes 5.
			int nextField = decoded.IndexOf("+FSFR: ",0);
			nextField += 6;
			int nextIndex = decoded.IndexOf("+FSFR: ",(nextField+6));
			//next index is sometimes == -1, but still data must be taken from the stream

			bool isLast = false;
			// Each pass takes one packet from one "+FSFR: " up to the next one, or up to "\r\nOK"
			// for the last packet.
			while (!isLast && (nextIndex < decoded.Length)) //nextIndex = -1 == last
			{
				// An answer without packets, as for an empty file, ends here.
				nextField = decoded.IndexOf("+FSFR: ",nextField);
				if (nextField == -1)
					break;
				nextIndex = decoded.IndexOf("+FSFR: ",(nextField+6));
				if (nextIndex == -1)
				{
					// The last packet ends before the OK, or at the end of an answer without it.
					nextIndex = decoded.IndexOf("\r\nOK",(nextField+6));
					if (nextIndex == -1)
						nextIndex = decoded.Length;
					isLast = true;
				}
				string tmpStr = decoded.Substring(nextField,(nextIndex-nextField));

				Regex regex = new Regex(@"\+FSFR:\ +(?<packsize>[\d]+),\ *(?<packnr>[\d]+),");
				Match m1 = regex.Match(tmpStr);
				// The payload starts after the second comma of the packet, following the size and
				// number fields.
				int iIndexQuot = decoded.IndexOf(@",",nextField);
				iIndexQuot = decoded.IndexOf(@",",(iIndexQuot+1));

				// The trailing bytes dropped from the packet are 8, or 9 when the packet holds
				// "#OK#\r\n".
				int difference = 8;
				regex = new Regex(@"#OK#\r\n");
				if ((regex.IsMatch(tmpStr))) difference = 9;

				decoded.Substring(iIndexQuot+1,(tmpStr.Length-difference-(iIndexQuot-nextField))) ;

				// Payload length = packet length - trailer - header length up to the second comma.
				// For example, a 40-character packet with its second comma at offset 12 and an
				// 8-byte trailer gives 40 - 8 - 12 = 20 bytes, copied from offset 13.
				byte[] binData = new byte[tmpStr.Length-difference-(iIndexQuot-nextField)];
				for (int i = (iIndexQuot+1); i <= ((iIndexQuot+1)+((tmpStr.Length-difference)-(iIndexQuot-nextField))-1); i++)
				{
					//WARNING BOUNDS
					binData[i-(iIndexQuot+1)] =  bytes[i];
				}		
				// Packets are kept in stream order. The size and number fields are stored as text
				// and are not used to reorder them.
				fEl.AddPackage(new FileElement.Package(binData,m1.Groups["packsize"].Value,m1.Groups["packnr"].Value));						
				// Moving past the current marker makes the next IndexOf find the following packet.
				nextField+=6;
			}
			elements.Add(fEl);
			
			return elements;
		}

		/// <summary>
		/// Set's node data of xml element
		/// </summary>
		/// <param name="curElement"></param>
		/// <param name="name"></param>
		/// <param name="header"></param>
		/// <param name="dataType"></param>
		/// <param name="listDecoded"></param>
		/// <param name="meaning"></param>
		/// <returns></returns>
		public XmlElement SetReportElement(XmlElement curElement, string name,string header, string dataType, IList listDecoded,string meaning)
		{
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement xName = curElement.OwnerDocument.CreateElement("Name");

			xName.InnerText		= name;
			XmlElement xHeading		= curElement.OwnerDocument.CreateElement("Heading");
			xHeading.InnerText		= header;
			XmlElement xDataType	= curElement.OwnerDocument.CreateElement("DataType");

			xDataType.InnerText				= dataType;
			Regex regex						= new Regex(@"Protocol.AT_SAMSUNG.ProtocolPlugin.");
			string commando					= regex.Replace(name,"");
			XmlElement xCommand				= curElement.OwnerDocument.CreateElement("Commando");
			xCommand.InnerText				= commando;
			XmlElement xMeaning				= curElement.OwnerDocument.CreateElement("Meaning");
			xMeaning.InnerText				= meaning;

			XmlElement xDecoded				= curElement.OwnerDocument.CreateElement("Decoded");
			curElement.AppendChild(xName);			
			curElement.AppendChild(xHeading);
			curElement.AppendChild(xDataType);
			curElement.AppendChild(xCommand);
			curElement.AppendChild(xMeaning);
			curElement.AppendChild(xDecoded);

			int i=0;
			foreach(FileElement fEl in listDecoded)
			{
				XmlElement xName2		= xDecoded.OwnerDocument.CreateElement("Name");
				xName2.InnerText			= fEl.FileName;
				xDecoded.AppendChild(xName2);
				XmlElement xPath		= xDecoded.OwnerDocument.CreateElement("Path");
				xPath.InnerText			= this.path;
				xDecoded.AppendChild(xPath);
				XmlElement xBinary		= xDecoded.OwnerDocument.CreateElement("BinaryData");
				//Base64-encoding used, since C# application uses UNICODE while AT commands use ASCII. 
				xBinary.InnerText		= System.Convert.ToBase64String(fEl.BinaryDataInBytes,0,fEl.BinaryDataInBytes.Length);

				// The name comes from the phone, so the target is only written when IsInFolder
				// confirms it stays under path.
				string target = path+@"\"+fEl.FileName;
				if (IsInFolder(path, target))
					Export.File(fEl.BinaryDataInBytes,target);

				xDecoded.AppendChild(xBinary);
				
				i++;
			}
			return curElement;
		}

		/// <summary>
		/// Actually, this method is irrelevant. Files are not encoded 
		/// </summary>
		/// <param name="strCodec"></param>
		public void SetCodec(string strCodec)
		{
		}
		#endregion
		#region Element

		/// <summary>
		/// Class used for File reconstruction, since file comes in packages.
		/// </summary>
		public class FileElement
		{
			private ArrayList arPackages = new ArrayList();
			private string   filename = "";
			private string   itemnr	  = "";

			/// <summary>
			/// Add file package
			/// </summary>
			/// <param name="p"></param>
			public void AddPackage(Package p)
			{
				arPackages.Add(p);
			}

			/// <summary>
			/// Get package with index
			/// </summary>
			public Package this[int index] 
			{
				get
				{
					return (Package)this.arPackages[index];
				}
			}

			/// <summary>
			/// Return filename
			/// </summary>
			public string FileName 
			{
				get
				{
					return filename;
				}
				set
				{
					filename = value;
				}
			}

			/// <summary>
			/// Return BinaryData
			/// </summary>
			public string BinaryData 
			{
				get
				{
					// Returns the bytes read as ASCII.
					return Encoding.ASCII.GetString(BinaryDataInBytes,0,BinaryDataInBytes.Length);
				}
			}

			/// <summary>
			/// itemNr of fs file.
			/// </summary>
			public string ItemNr
			{
				get
				{
					return itemnr;
				}
				set
				{
					itemnr = value;
				}
			}

			/// <summary>
			/// Return BinaryData in Bytes 
			/// </summary>
			public byte[] BinaryDataInBytes
			{
				get
				{
					// An empty file, with no package, gives no bytes.
					byte[] bData = null;
					foreach(Package p in arPackages)
					{
						if (bData == null)
						{
							bData = new byte[p.BinaryData.Length];
							p.BinaryData.CopyTo(bData,0);
						}
						else
						{
							// Each later package is appended by copying the whole buffer again, so
							// the cost grows with the square of the package count.
							byte[] bTemp = new byte[p.BinaryData.Length + bData.Length];
							bData.CopyTo(bTemp,0);
							p.BinaryData.CopyTo(bTemp,bData.Length);
							bData = bTemp;
						}
					}
					return bData == null ? new byte[0] : bData;
				}
			}

			/// <summary>
			/// File stream packages.
			/// </summary>
			public class Package
			{
				private byte[] byteBinary;
				private string size   = "";
				private string nr	  = "";

				/// <summary>
				/// Set stream in package
				/// </summary>
				/// <param name="byteBinary"></param>
				/// <param name="size"></param>
				/// <param name="nr"></param>
				public Package(byte[] byteBinary, string size, string nr)
				{
					this.byteBinary = byteBinary;
					this.nr = nr;
					this.size = size;
				}

				/// <summary>
				/// Return binary data 
				/// </summary>
				public byte[] BinaryData 
				{
					get
					{
						return byteBinary;
					}
					set
					{
						byteBinary = value;
					}
				}
				/// <summary>
				/// Package size
				/// </summary>
				public string Size
				{
					get
					{
						return size;
					}
					set
					{
						size = value;
					}
				}
				/// <summary>
				/// Package number
				/// </summary>
				public string Nr
				{
					get
					{
						return nr;
					}
					set
					{
						nr = value;
					}
				}
			}
		}
		#endregion
	}
}
