using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TULP2G.Output;

namespace TULP2G.Conversion.AT_ETSI
{
	/// <summary>
	/// Decodes the items of the ETSI AT protocol plug-in: the clock, the facility locks, the SMS
	/// listings (PDU mode) and, as they are, the other replies.
	/// </summary>
	[Plugin(PluginTypes.Conversion, false)]
	public class ConversionPlugin : IConversionPlugin
	{
		private const string Prefix = "Protocol.AT_ETSI.ProtocolPlugin.AT_ETSI.";

		/// <summary>
		/// One entry of an AT+CMGL listing in PDU mode: its index, status and PDU.
		/// </summary>
		private static readonly Regex ListEntry = new Regex(@"\+CMGL:\s*(?<index>\d+),(?<stat>\d+),[^\r\n]*\r?\n\s*(?<pdu>[0-9A-Fa-f]+)");

		/// <summary>
		/// The message status of AT+CMGL (0 to 3) as the direction the SMS decoder takes.
		/// </summary>
		private static readonly string[] Status = new string[] { "to be read", "read", "to be sent", "sent" };

		private Progress progress;
		private ArrayList inputTypes = new ArrayList();
		private ArrayList outputTypes = new ArrayList();
		/// <summary>
		/// Static, as in the IrMC plug-in, so that the encoders reach it through GetFramework.
		/// </summary>
		private static IFrameworkFacade framework;

		public static IFrameworkFacade GetFramework()
		{
			return framework;
		}

		#region IConversionPlugin Members
		public string[] InputTypes
		{
			get { return (string[])inputTypes.ToArray(typeof(string)); }
		}

		public string[] OutputTypes
		{
			get { return (string[])outputTypes.ToArray(typeof(string)); }
		}

		/// <summary>
		/// Converts an Item element of data type AT_ETSI by its name: CCLK through EncoderDate,
		/// CLCK through EncoderCLCK, CMGL.* through the SMS decoder, any other as the reply it
		/// holds. Null for another data type.
		/// </summary>
		public object Convert(string DataType, object InputData, ref string OutputType)
		{
			if (!DataType.Equals(inputTypes[0]))
				return null;
			XmlElement item = (XmlElement)InputData;
			string name = item.GetAttribute("Name");
			string command = name.StartsWith(Prefix) ? name.Substring(Prefix.Length) : name;
			OutputType = "XML_REPORT_ITEM";

			IEncoder encoder = null;
			if (command == "CCLK")
				encoder = new EncoderDate();
			else if (command == "CLCK")
				encoder = new EncoderCLCK();
			if (encoder != null)
				return encoder.SetReportElement(item, name, command, DataType, encoder.Encode(item.InnerText), "");

			XmlElement decoded;
			XmlElement report = SetReportElement(item, name, command, DataType, out decoded);
			if (command.StartsWith("CMGL."))
			{
				foreach (Match m in ListEntry.Matches(item.InnerText))
					decoded.AppendChild(Sms(decoded.OwnerDocument, m.Groups["index"].Value, int.Parse(m.Groups["stat"].Value), m.Groups["pdu"].Value));
			}
			else
				decoded.InnerText = item.InnerText;
			return report;
		}

		/// <summary>
		/// A report item with Name, Heading, DataType, Commando, Meaning and an empty Decoded, as
		/// the other AT conversions make them.
		/// </summary>
		private static XmlElement SetReportElement(XmlElement curElement, string name, string heading, string dataType, out XmlElement decoded)
		{
			XmlElement report = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			string[,] fields = new string[,] { { "Name", name }, { "Heading", heading }, { "DataType", dataType }, { "Commando", heading }, { "Meaning", "" } };
			for (int i = 0; i < fields.GetLength(0); i++)
			{
				XmlElement field = report.OwnerDocument.CreateElement(fields[i, 0]);
				field.InnerText = fields[i, 1];
				report.AppendChild(field);
			}
			decoded = report.OwnerDocument.CreateElement("Decoded");
			report.AppendChild(decoded);
			return report;
		}

		/// <summary>
		/// One SMS of the listing, decoded: its direction from the status the phone gives, the
		/// sender or recipient, the time stamps, the text and the concatenation.
		/// </summary>
		private static XmlElement Sms(XmlDocument doc, string index, int stat, string pdu)
		{
			XmlElement sms = doc.CreateElement("SMS");
			sms.SetAttribute("Index", index);
			sms.SetAttribute("Status", stat < Status.Length ? Status[stat] : stat.ToString());
			SMS_ETSI_03_40_PDU message = new SMS_ETSI_03_40_PDU(pdu, stat < Status.Length ? Status[stat] : "");
			string[,] fields;
			try
			{
				message.Decode();
				fields = new string[,] {
					{ "Type", message.MessageType.ToString() },
					{ "Sender", message.SenderAddress },
					{ "Recipient", message.DestinationAddress },
					{ "ServiceCentre", message.ServiceCentreAddress },
					{ "ServiceCentreTimeStamp", message.ServiceCentreTimeStamp },
					{ "ValidityPeriod", message.ValidityPeriod },
					{ "Text", message.MessageText },
					{ "ConcatNumber", message.ConcatNumber.ToString() },
					{ "ConcatPart", message.ConcatPart.ToString() },
					{ "ConcatTotal", message.ConcatTotal.ToString() },
					{ "PDU", pdu } };
			}
			catch (Exception ex)
			{
				fields = new string[,] { { "Error", ex.Message }, { "PDU", pdu } };
			}
			for (int i = 0; i < fields.GetLength(0); i++)
			{
				XmlElement field = doc.CreateElement(fields[i, 0]);
				field.InnerText = fields[i, 1];
				sms.AppendChild(field);
			}
			return sms;
		}
		#endregion

		#region IPlugin Members
		public string DisplayName
		{
			get { return framework.GetLocalizedString("TULP2G.Conversion.AT_ETSI", "ETSI AT phone data conversion"); }
		}

		public Option[] Settings
		{
			get { return null; }
		}

		public Progress CurrentProgress
		{
			get { return progress; }
		}

		public void Initialize()
		{
			progress = new Progress();
			inputTypes.Add("AT_ETSI");
			outputTypes.Add("XML_REPORT_ITEM");
		}

		public IFrameworkFacade Framework
		{
			set { framework = value; }
		}

		public void Reset()
		{
		}

		public bool CloseSettings(DialogResult dialogResult)
		{
			return true;
		}

		public void DisplaySettings()
		{
		}
		#endregion
	}
}
