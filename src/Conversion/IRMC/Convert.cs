using System;
using System.Xml;
using TULP2G.Conversion.IRMC.Encoder;

namespace TULP2G.Conversion.IRMC
{
	/// <summary>
	/// Converter. Picks the encoder for an IrMC item by the item name CommandIRMC gives it.
	/// </summary>
	public class Convert
	{
		private const string Prefix = "Protocol.IRMC.ProtocolPlugin.";

		public Convert()
		{
		}

		/// <summary>
		/// Converts an Item element: the change counters and logs (.CC, .LOG) through ChangeLog, a
		/// counter also as ChangeCounter; VCARD, VCAL, VNOTE, VMSG, InfoLog and DeviceInfo items
		/// through their encoders.
		/// </summary>
		/// <param name="InputData">The Item element.</param>
		/// <param name="OutputType">Set to XML_REPORT_ITEM.</param>
		/// <param name="OutputData">The XML_REPORT_ITEM, or null for an item it does not know.</param>
		/// <returns>Whether the item was converted.</returns>
		public bool ConvertData(object InputData, ref string OutputType, out object OutputData)
		{
			XmlElement item = (XmlElement)InputData;
			string name = item.GetAttribute("Name");
			string[] parts = (name.StartsWith(Prefix) ? name.Substring(Prefix.Length) : name).Split('.');
			IEncoder encoder;
			string heading = parts[0];
			OutputData = null;

			if (Array.IndexOf(parts, "CC") > 0 || Array.IndexOf(parts, "LOG") > 0)
			{
				encoder = new ChangeLog();
				heading = "ChangeLog";
			}
			else
			{
				switch (parts[0])
				{
					case "VCARD":
						encoder = new VCard();
						break;
					case "VCAL":
						encoder = new VCalendar();
						break;
					case "VNOTE":
						encoder = new VNote();
						break;
					case "VMSG":
						encoder = new VMsg();
						break;
					case "InfoLog":
						encoder = new InfoLog();
						break;
					case "DeviceInfo":
						encoder = new DeviceInfo();
						break;
					default:
						return false;
				}
			}

			OutputData = encoder.SetReportElement(item, name, heading, item.GetAttribute("DataType"),
				encoder.Encode(item.InnerText), "");
			if (Array.IndexOf(parts, "CC") > 0)
				((XmlElement)OutputData)["Decoded"].AppendChild(item.OwnerDocument.CreateElement("ChangeCounter")).InnerText = item.InnerText.Trim();
			OutputType = "XML_REPORT_ITEM";
			return true;
		}
	}
}
