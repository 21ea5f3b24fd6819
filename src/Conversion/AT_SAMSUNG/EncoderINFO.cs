/*
 * Parses an INFO reply into one InfoElement and writes its fields under a report item's Decoded
 * element. Encode runs two separate regular expressions over the same text. The first takes the
 * quoted value right after the "+INFO:" tag; the second takes a pair of quoted, comma-separated
 * values that is followed by OK. SetReportElement then writes Version, Reversion and Type for each
 * element. SetCodec does nothing.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using TULP2G.Toolkit;
using System.Collections;
using System.Xml;


namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decoder INFO
	/// </summary>
	public class EncoderInfo : IEncoder
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EncoderInfo()
		{
			
		}
		#region IEncoder Members

		/// <summary>
		/// decode calendar AT stream
		/// </summary>
		/// <param name="strEncoded"></param>
		/// <returns></returns>
		public IList Encode(string strEncoded)
		{
			IList elements = new ArrayList();
			InfoElement el = new InfoElement();
			// The space after the colon is optional. The version is the run of characters from
			// RegularExpr.ascii_reg_quot after the opening quote, so it ends at the first
			// character outside that class.
			Regex regex = new Regex(@"\+INFO:\ ?""(?<ver>["+RegularExpr.ascii_reg_quot+@"]+)");
			Match m1 = regex.Match(strEncoded);

			// If the tag is not found, the group is empty and Version is set to "".
			el.Version		= m1.Groups["ver"].Value;

			StringBuilder sb1 = new StringBuilder();
			// Type and revision come from two quoted values joined by a comma. The pair must be
			// followed by whitespace, OK and at least one more whitespace character; otherwise
			// both stay empty.
			sb1.Append(@"""(?<type>["+RegularExpr.ascii_reg_quot+@"]+)"",");
			sb1.Append(@"""(?<rev>["+RegularExpr.ascii_reg_quot+@"]+)""");
			sb1.Append(@"\s+OK\s+"); //No lookahead possible due to superbad specification from Samsung
			regex = new Regex(sb1.ToString());
			Match m2 = regex.Match(strEncoded);

			el.Type					= m2.Groups["type"].Value;
			el.Rev					= m2.Groups["rev"].Value;
			elements.Add(el);
			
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
			// curElement only supplies the owner document for the new, unattached XML_REPORT_ITEM
			// that is returned.
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement xName = curElement.OwnerDocument.CreateElement("Name");

			xName.InnerText				= name;
			XmlElement xHeading			= curElement.OwnerDocument.CreateElement("Heading");
			xHeading.InnerText			= header;
			XmlElement xDataType		= curElement.OwnerDocument.CreateElement("DataType");
			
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

			// Each entry must be an InfoElement. Rev is written under the element name
			// "Reversion", and the three children follow in the order Version, Reversion, Type.
			foreach(InfoElement el in listDecoded)
			{
				XmlElement xVer				= curElement.OwnerDocument.CreateElement("Version");
				xVer.InnerText				= el.Version;
				xDecoded.AppendChild(xVer);
				XmlElement xRev				= curElement.OwnerDocument.CreateElement("Reversion");
				xRev.InnerText				= el.Rev;
				xDecoded.AppendChild(xRev);
				XmlElement xType			= curElement.OwnerDocument.CreateElement("Type");
				xType.InnerText				= el.Type;
				xDecoded.AppendChild(xType);
			}
			return curElement;
		}

		/// <summary>
		/// Set Codec
		/// </summary>
		/// <param name="strCodec"></param>
		public void SetCodec(string strCodec)
		{
			// Not applicable
		}

		#endregion
		#region InfoElement

		/// <summary>
		/// Info element
		/// </summary>
		public class InfoElement
		{
			/// <summary>
			/// The fields start empty, so an element that was never set still writes empty text.
			/// </summary>
			private string version		= "";
			private string rev			= "";
			private string type			= "";

			/// <summary>
			/// Constructor
			/// </summary>
			public InfoElement()
			{}
			/// <summary>
			/// Returns version
			/// </summary>
			public string Version
			{
				get
				{
					return version;
				}
				set
				{
					version = value;
				}
			}
			/// <summary>
			/// Returns version number
			/// </summary>
			public string Rev
			{
				get
				{
					return rev;
				}
				set
				{
					rev = value;
				}
			}
			/// <summary>
			/// Returns version type
			/// </summary>
			public string Type
			{
				get
				{
					return type;
				}
				set
				{
					type = value;
				}
			}

		}
		#endregion
	}
}
