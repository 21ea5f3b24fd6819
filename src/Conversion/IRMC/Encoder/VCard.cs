/*
 * Splits a text holding any number of vCards into one ElementVCard per BEGIN:VCARD ... END:VCARD
 * block. It renders a list of them as an XML report item whose Decoded node is handed to each
 * card's ExportToXml.
 */
using System;
using System.Xml;
using System.Collections;
using TULP2G.Toolkit;
namespace TULP2G.Conversion.IRMC.Encoder
{
	public class VCard : TULP2G.Conversion.IRMC.Encoder.IEncoder
	{
		public VCard()
		{
		}

		#region IEncoder Member 

		public IList Encode(string strEncoded)
		{
			IList arElements = new ArrayList();

			int pos;
			int posEnd;
			// Removing each extracted block lets the next IndexOf find the following card, and
			// text outside the blocks is ignored. An END marker before the first BEGIN makes the
			// length negative, so Substring throws.
			while (-1 != (pos = strEncoded.IndexOf("BEGIN:VCARD")) && -1 != (posEnd = strEncoded.IndexOf("END:VCARD")))
			{
				// 9 is the length of END:VCARD, so the slice includes the end marker.
				posEnd += 9;
				string strVCard = strEncoded.Substring(pos, posEnd - pos);
				strEncoded = strEncoded.Remove(pos, posEnd - pos);
				ElementVCard elVCard = new ElementVCard(strVCard);
				arElements.Add(elVCard);
			}

			return arElements;

		}

		public System.Xml.XmlElement SetReportElement(System.Xml.XmlElement curElement, string name, string header, string dataType, IList listDecoded, string meaning)
		{
			// Only the owner document of the passed element is used, and the new item is returned
			// unattached.
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement elNameValue = curElement.OwnerDocument.CreateElement("Name");
			elNameValue.InnerText = name;
			XmlElement elHeading = curElement.OwnerDocument.CreateElement("Heading");
			elHeading.InnerText = header;
			XmlElement elDataType = curElement.OwnerDocument.CreateElement("DataType");
			elDataType.InnerText = dataType;
			System.Text.RegularExpressions.Regex rCmd = new System.Text.RegularExpressions.Regex("Protocol.IRMC.ProtocolPlugin.");
			string cmd = rCmd.Replace(name,"");
			XmlElement elCommand = curElement.OwnerDocument.CreateElement("Command");
			elCommand.InnerText = cmd; 
			XmlElement elMeaning = curElement.OwnerDocument.CreateElement("Meaning");
			elMeaning.InnerText = meaning;
			XmlElement elDecoded = curElement.OwnerDocument.CreateElement("Decoded");

			curElement.AppendChild(elNameValue);
			curElement.AppendChild(elHeading);
			curElement.AppendChild(elDataType);
			curElement.AppendChild(elCommand);
			curElement.AppendChild(elMeaning);
			curElement.AppendChild(elDecoded);
	
			// Items must be ElementVCard objects, as Encode produces.
			foreach(ElementVCard el in listDecoded)
			{
				el.ExportToXml(elDecoded);
			}

			return curElement;
		}
		#endregion

		#region IEncoder Member


		public void SetCodec(string strCodec)
		{
		}

		#endregion
	}
}
