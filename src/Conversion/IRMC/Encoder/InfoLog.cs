/*
 * Wraps an info-log text in a single ElementInfoLog and renders a list of them as an XML report
 * item. Encode does no parsing itself, because the ElementInfoLog constructor decodes every field.
 * SetReportElement builds a Name, Heading, DataType, Command and Meaning header and then writes
 * one INFOLOG element per decoded item, with one child element per field.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;

namespace TULP2G.Conversion.IRMC.Encoder
{
	public class InfoLog : TULP2G.Conversion.IRMC.Encoder.IEncoder
	{
		public InfoLog()
		{
		}

		#region IEncoder Member
		public IList Encode(string strEncoded)
		{
			// Always returns exactly one element, whatever the input contains.
			ArrayList arElements = new ArrayList();
			ElementInfoLog elInfoLog = new ElementInfoLog(strEncoded);
			arElements.Add(elInfoLog);
			return arElements;
		}

		public System.Xml.XmlElement SetReportElement(System.Xml.XmlElement curElement, string name, string header, string dataType, IList listDecoded, string meaning)
		{
			// The passed element supplies only the owner document. The new XML_REPORT_ITEM is
			// returned unattached, and the caller must append it.
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement elNameValue = curElement.OwnerDocument.CreateElement("Name");
			elNameValue.InnerText = name;
			XmlElement elHeading = curElement.OwnerDocument.CreateElement("Heading");
			elHeading.InnerText = header;
			XmlElement elDataType = curElement.OwnerDocument.CreateElement("DataType");
			elDataType.InnerText = dataType;
			// Drops this prefix from name to form the command; the dots match any character, and a
			// name without the prefix stays unchanged.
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
	
			// Items must be ElementInfoLog objects, as Encode produces; any other type throws
			// InvalidCastException.
			foreach(ElementInfoLog el in listDecoded)
			{
				XmlElement elInfoLog = elDecoded.OwnerDocument.CreateElement("INFOLOG");
				elDecoded.AppendChild(elInfoLog);
				// Child names mirror the keys in the input text, but their order differs from the
				// parse order in ElementInfoLog. A field that was not found still produces an
				// element, with empty text.
				XmlElement elTRecords = elInfoLog.OwnerDocument.CreateElement("Total-Records");
				elTRecords.InnerText = el.TotalRecords;
				elInfoLog.AppendChild(elTRecords);
				XmlElement elLUIndex = elInfoLog.OwnerDocument.CreateElement("Last-Used-Index");
				elLUIndex.InnerText = el.LastUsedIndex;
				elInfoLog.AppendChild(elLUIndex);
				XmlElement elMRecords = elInfoLog.OwnerDocument.CreateElement("Maximum-Records");
				elMRecords.InnerText = el.MaximumRecords;
				elInfoLog.AppendChild(elMRecords);
				XmlElement elIEL = elInfoLog.OwnerDocument.CreateElement("IEL");
				elIEL.InnerText = el.IEL;
				elInfoLog.AppendChild(elIEL);
				XmlElement elHD = elInfoLog.OwnerDocument.CreateElement("HD");
				elHD.InnerText = el.HD;
				elInfoLog.AppendChild(elHD);
				XmlElement elSAT = elInfoLog.OwnerDocument.CreateElement("SAT");
				elSAT.InnerText = el.SAT;
				elInfoLog.AppendChild(elSAT);
				XmlElement elSAI= elInfoLog.OwnerDocument.CreateElement("SAI");
				elSAI.InnerText = el.SAI;
				elInfoLog.AppendChild(elSAI);
				XmlElement elSAU= elInfoLog.OwnerDocument.CreateElement("SAU");
				elSAU.InnerText = el.SAU;
				elInfoLog.AppendChild(elSAU);
				XmlElement elDID = elInfoLog.OwnerDocument.CreateElement("DID");
				elDID.InnerText = el.DID;
				elInfoLog.AppendChild(elDID);
				// Holds the whole text captured between <Begin> and <End>, including its
				// whitespace.
				XmlElement elXIrmcFields= elInfoLog.OwnerDocument.CreateElement("X-IRMC-Fields");
				elXIrmcFields.InnerText = el.XIRMCFields;
				elInfoLog.AppendChild(elXIrmcFields);
				
				XmlElement elICL = elInfoLog.OwnerDocument.CreateElement("ICL");
				elICL.InnerText = el.ICL;
				elInfoLog.AppendChild(elICL);
				XmlElement elOCL = elInfoLog.OwnerDocument.CreateElement("OCL");
				elOCL.InnerText = el.OCL;
				elInfoLog.AppendChild(elOCL);
				XmlElement elMCL = elInfoLog.OwnerDocument.CreateElement("MCL");
				elMCL.InnerText = el.MCL;
				elInfoLog.AppendChild(elMCL);
				XmlElement elMMHL = elInfoLog.OwnerDocument.CreateElement("MMHL");
				elMMHL.InnerText = el.MMHL;
				elInfoLog.AppendChild(elMMHL);
			}
			return curElement;
		}

		public void SetCodec(string strCodec)
		{
		}

		#endregion
	}
}
