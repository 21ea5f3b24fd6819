using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using System.Xml;
using TULP2G.Toolkit;


namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Enoder files.
	/// </summary>
	public class EncoderFiles : IEncoder
	{
		private string path;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="path">path where to store binary data</param>
		public EncoderFiles(string path)
		{
			this.path = path;
		}

		private static bool IsInFolder(string folder, string target)
		{
			try
			{
				string baseFull = Path.GetFullPath(folder + @"\");
				if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
					baseFull += Path.DirectorySeparatorChar;
				return Path.GetFullPath(target).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception)
			{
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

			// The Base64 input is decoded to bytes, then to ASCII one byte per character, so
			// indexes into "decoded" also index "bytes".
			byte[] bytes = System.Convert.FromBase64String(strEncoded);
			string decoded = System.Text.Encoding.ASCII.GetString(bytes);
			
			FileElement fEl = new FileElement();

			// The file name is the first run of allowed characters followed by whitespace.
			Regex regex = new Regex(@"(?<filename>["+RegularExpr.ascii_reg+@"]+)\s+");
			Match m = regex.Match(decoded);
			fEl.FileName = m.Groups["filename"].Value;

			// Only the first "+UPLL" date is taken. It is formatted later by DateTime's getter.
			regex = new Regex(@"\+UPLL:\d+,(?<date>[\d/:]+),");
			m = regex.Match(decoded);
			fEl.DateTime = m.Groups["date"].Value;
			int nextField = 0;
			int nextIndex = 0;

			bool isLast = false;
			while (!isLast && (nextIndex < decoded.Length)) //nextIndex = -1 == last
			{
				// For the first packet nextField is 0, so the search starts at the beginning. If
				// no "+UPLU:" is left, there are no more packets.
				nextField = decoded.IndexOf("+UPLU:",nextField);
				if (nextField == -1)
					break;
				nextIndex = decoded.IndexOf("+UPLU:",(nextField+6));
				if (nextIndex == -1)
				{
					// The last packet ends before the OK, or at the end of a reply without it.
					nextIndex = decoded.IndexOf("\r\nOK",(nextField+6));
					if (nextIndex == -1)
						nextIndex = decoded.Length;
					isLast = true;
				}

				string tmpStr = decoded.Substring(nextField,(nextIndex-nextField));

				regex = new Regex(@"(UPLU|uplu):(?<itemnr>[\d]+),(?<packsize>[\d]+),(?<packnr>[\d]+),""");
				Match m1 = regex.Match(tmpStr);

				// The payload starts after the first double quote of the packet.
				int iIndexQuot = decoded.IndexOf("\"",nextField);

				decoded.Substring(iIndexQuot+1,(tmpStr.Length-3-(iIndexQuot-nextField))) ;

				// Payload length = packet length - 3 trailing bytes - header length up to the
				// quote. For example, a 30-character packet with its quote at offset 14 gives 30 -
				// 3 - 14 = 13 bytes.
				byte[] binData = new byte[tmpStr.Length-3-(iIndexQuot-nextField)];
				for (int i = (iIndexQuot+1); i <= ((iIndexQuot+1)+((tmpStr.Length-3)-(iIndexQuot-nextField))-1); i++)
				{
					//WARNING BOUNDS
					binData[i-(iIndexQuot+1)] =  bytes[i];
				}		
				// ItemNr is overwritten by each packet, so it keeps the item number of the last
				// packet.
				fEl.ItemNr = m1.Groups["itemnr"].Value;
				fEl.AddPackage(new FileElement.Package(binData,m1.Groups["packsize"].Value,m1.Groups["packnr"].Value));						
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
				XmlElement xDateTime	= xDecoded.OwnerDocument.CreateElement("DateTime");
				xDateTime.InnerText		= fEl.DateTime;
				xDecoded.AppendChild(xDateTime);
				XmlElement xBinary		= xDecoded.OwnerDocument.CreateElement("BinaryData");
				//Base64-encoding used, since C# application uses UNICODE while AT commands use ASCII. 
				xBinary.InnerText		= System.Convert.ToBase64String(fEl.BinaryDataInBytes,0,fEl.BinaryDataInBytes.Length);
				XmlElement xPath		= xDecoded.OwnerDocument.CreateElement("Path");
				xPath.InnerText			= this.path;
				xDecoded.AppendChild(xPath);

				// ".jpg" is always appended, whatever the content is, and the name is checked
				// against the folder before writing.
				string target = path+@"\"+fEl.FileName+".jpg";
				if (IsInFolder(path, target))
					Export.File(fEl.BinaryDataInBytes,target);

				// BinaryData is appended after Path, so the child order is Name, DateTime, Path,
				// BinaryData.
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
			private string   datetime = "";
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
			/// Return filename's datetime 
			/// </summary>
			public string DateTime 
			{
				get
				{
					// The getter returns the formatted date, not the raw value that was set.
					return TULP2G.Toolkit.DateConvert.GetFullDate(datetime);
				}
				set
				{
					datetime = value;
				}
			}

			/// <summary>
			/// Return BinaryData
			/// </summary>
			public string BinaryData 
			{
				get
				{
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
