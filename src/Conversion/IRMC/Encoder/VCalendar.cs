/*
 * Cuts a calendar text into its VEVENT and VTODO blocks. Each block becomes an ElementVCalendar
 * tagged with its kind and with the version of its enclosing calendar. SetReportElement renders
 * such a list as an XML report item by handing the Decoded node to each element's ExportToXml.
 */
using System;
using System.Xml;
using System.Collections;

using TULP2G.Toolkit;
using System.Text.RegularExpressions;


namespace TULP2G.Conversion.IRMC.Encoder
{
	public class VCalendar : TULP2G.Conversion.IRMC.Encoder.IEncoder
	{
		public VCalendar()
		{
		}

		#region IEncoder 

		public IList Encode(string strEncoded)
		{
			IList arElements = new ArrayList();
			int pos;
			int posEnd;
			// Each pass removes the extracted calendar from strEncoded so IndexOf finds the next
			// one; without the removal the loop would not end. The first END marker must follow
			// the first BEGIN marker, otherwise the length is negative and Substring throws.
			while (-1 != (pos = strEncoded.IndexOf("BEGIN:VCALENDAR")) && -1 != (posEnd = strEncoded.IndexOf("END:VCALENDAR")))
			{
				// 13 is the length of END:VCALENDAR, so the slice includes the end marker.
				posEnd += 13;
				string strVCard = strEncoded.Substring(pos, posEnd - pos);
				strEncoded = strEncoded.Remove(pos, posEnd - pos);

				// VERSION needs whitespace on both sides; without a match every item in this
				// calendar gets an empty version.
				Regex rBuild = new Regex(@"\sVERSION:(?<version>[0-9\.]*)\s");
				Match m = rBuild.Match(strVCard);
				
				// All events are taken before any to-dos, so the output lists events first
				// whatever their order in the calendar.
				while(-1 != (pos = strVCard.IndexOf("BEGIN:VEVENT")) )
				{
					posEnd = strVCard.IndexOf("END:VEVENT");
					if(-1 != posEnd)
					{
						posEnd += 10;
						string strVEVENT = strVCard.Substring(pos,posEnd - pos);
						strVCard = strVCard.Remove(pos,posEnd - pos);
						ElementVCalendar elVCal = new ElementVCalendar(strVEVENT,"VEVENT",m.Groups["version"].Value);
						arElements.Add(elVCal);
					}
					else
					{
						// An event with no end marker stops event extraction for this calendar,
						// but to-dos are still read.
						break;
					}
				}


				while (-1 != (pos = strVCard.IndexOf("BEGIN:VTODO")) && -1 != (posEnd = strVCard.IndexOf("END:VTODO")))
				{
					// 9 is the length of END:VTODO.
					posEnd += 9;
					string strVEVENT = strVCard.Substring(pos, posEnd - pos);
					strVCard = strVCard.Remove(pos, posEnd - pos);
					ElementVCalendar elVCal = new ElementVCalendar(strVEVENT,"VTODO",m.Groups["version"].Value);
					arElements.Add(elVCal);
				}

			}

			return arElements;

		}

		public System.Xml.XmlElement SetReportElement(System.Xml.XmlElement curElement, string name, string header, string dataType, IList listDecoded, string meaning)
		{
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement elNameValue = curElement.OwnerDocument.CreateElement("Name");
			elNameValue.InnerText = name;
			XmlElement elHeading = curElement.OwnerDocument.CreateElement("Heading");
			elHeading.InnerText = header;
			XmlElement elDataType = curElement.OwnerDocument.CreateElement("DataType");
			elDataType.InnerText = dataType;
			Regex rCmd = new Regex("Protocol.IRMC.ProtocolPlugin.");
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

			
			foreach(ElementVCalendar el in listDecoded)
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
