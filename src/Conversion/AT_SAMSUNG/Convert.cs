/*
 * Turns one AT_SAMSUNG protocol element into an XML report item. ConvertData reads the element's
 * Name attribute and inner text and picks a path by that name. For some names it copies the text
 * unchanged into a report item built by SetReportElement here. For the others it hands the text to
 * an IEncoder, whose Encode parses it into a list and whose own SetReportElement writes that list
 * out. The file encoders take their output folder from the plugin's second setting, so that
 * setting must exist before those names arrive.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Converter. Strips AT from AT packages and sends data if necessairy to appropriate decoder.
	/// </summary>
	public class Convert
	{
		/// <summary>
		/// Plugin whose Settings are read by ConvertData; only index 1 is used, as the folder given
		/// to the file encoders.
		/// </summary>
		private ConversionPlugin convPlugin;

		/// <summary>
		/// Creates Convert object
		/// </summary>
		public Convert(ConversionPlugin c)
		{
			this.convPlugin = c;
		}

		/// <summary>
		/// Get codec from incoming AT data
		/// </summary>
		/// <param name="strEncoded"></param>
		/// <returns></returns>
		protected string GetCodecFromStr(ref string strEncoded)
		{
			// Scans for the first '\n'. The codec is the text before it, and the string passed by
			// ref is cut down to what follows it.
			string codec = "NONE";
			for (int i=0;i<strEncoded.Length;i++)
			{
				if(strEncoded[i].Equals('\n'))
				{
					// The codec is the text before "\r\n". The i-1 drops the "\r"; a line that
					// starts with "\n" gives an empty codec.
					codec = strEncoded.Substring(0,Math.Max(i-1,0));

					// Example: "UCS2\r\nDATA" has its '\n' at i=5, so the codec is "UCS2", and
					// removing 6 characters leaves "DATA" for the caller.
					strEncoded = strEncoded.Remove(0,(i+1));
					return codec;
				}
			}
			// Without a newline there is no codec: "NONE".
			return codec;
		}

		/// <summary>
		/// Convert data
		/// </summary>
		/// <param name="InputData">Input data</param>
		/// <param name="OutputType">Output type</param>
		/// <param name="OutputData">Output data</param>
		/// <returns>Returns success</returns>
		public bool ConvertData(Object InputData, ref String OutputType, out Object OutputData)
		{
			// Both casts throw InvalidCastException if the input is not an XmlElement; the inner
			// text is the raw AT payload handed on below.
			string strEncoded = ((XmlElement)InputData).InnerText;
			string strName = ((XmlElement)InputData).GetAttribute("Name");
			// Preset so that an unknown name returns false with the input passed back unchanged.
			OutputData = InputData;

			switch(strName)
			{
				// SIM, NETWORK and PHONE put the raw text into the report with an empty heading;
				// LOXR and UPLL do the same but use their own name as the heading.
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.SIM":
					OutputData = SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"",
						((XmlElement)InputData).GetAttribute("DataType"),
						strEncoded,"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.NETWORK":
					OutputData = SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"",
						((XmlElement)InputData).GetAttribute("DataType"),
						strEncoded,"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.PHONE":
					OutputData = SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"",
						((XmlElement)InputData).GetAttribute("DataType"),
						strEncoded,"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.INFO":
					// A new encoder is made for each call. Encode runs first, as an argument, and
					// its list feeds the same encoder's SetReportElement.
					IEncoder encoderi = new EncoderInfo();
					OutputData = encoderi.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"INFO",
						((XmlElement)InputData).GetAttribute("DataType"),
						encoderi.Encode(strEncoded),"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.TOXR":
					IEncoder encodert = new EncoderTodo();
					OutputData = encodert.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"TOXR",
						((XmlElement)InputData).GetAttribute("DataType"),
						encodert.Encode(strEncoded),"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.SCHL":
					IEncoder encoders = new EncoderSchedular();
					OutputData = encoders.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"SCHL",
						((XmlElement)InputData).GetAttribute("DataType"),
						encoders.Encode(strEncoded),"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.SCXR":
					IEncoder encoderc = new EncoderCalendar();
					OutputData = encoderc.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"SCXR",
						((XmlElement)InputData).GetAttribute("DataType"),
						encoderc.Encode(strEncoded),"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.LOXR":
					OutputData = SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"LOXR",
						((XmlElement)InputData).GetAttribute("DataType"),
						strEncoded,"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.ANXR":
					IEncoder encodera = new EncoderAnniversary();
					OutputData = encodera.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"ANXR",
						((XmlElement)InputData).GetAttribute("DataType"),
						encodera.Encode(strEncoded),"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.UPLL":
					OutputData = SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"UPLL",
						((XmlElement)InputData).GetAttribute("DataType"),
						strEncoded,"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.UPLU":
					// The folder is cast from the second plugin setting, and a value that is not a
					// string throws here. This encoder's Encode expects base64 text.
					IEncoder encoderf = new EncoderFiles((String)convPlugin.Settings[1].EnteredValue);
					OutputData = encoderf.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"UPLL",
						((XmlElement)InputData).GetAttribute("DataType"),
						encoderf.Encode(strEncoded),"");
					break;
				case "Protocol.AT_SAMSUNG.ProtocolPlugin.FSFR":
					// FSFR uses the same folder setting as UPLU, but its encoder writes the file
					// under the parsed name with no extension added.
					IEncoder encoderff = new EncoderFilesFSFR((String)convPlugin.Settings[1].EnteredValue);
					OutputData = encoderff.SetReportElement((XmlElement)InputData,
						((XmlElement)InputData).GetAttribute("Name"),
						"UPLL",
						((XmlElement)InputData).GetAttribute("DataType"),
						encoderff.Encode(strEncoded),"");
					break;

					
				// Any other name is left unconverted and reported as false.
				default:
					return false;

			}
			return true;
		}
		/// <summary>
		/// Convert strips text from "OK" and "ERROR"
		/// </summary>
		/// <param name="regex">regex Samsung commando</param>
		/// <param name="inputData">raw data</param>
		/// <param name="outputData">decoded data</param>
		/// <returns></returns>
		protected bool ConvertCmd(Regex regex,string inputData, ref string outputData)
		{
			StringBuilder outdata = new StringBuilder();
			
			bool success = false;

			// The regex splits the raw reply into pieces. Pieces that are exactly "OK" or "ERROR"
			// are left out, and all others are joined in order into outputData.
			foreach(string strData in regex.Split(inputData))
			{
				if (strData == "OK") success=true;
				else if (strData == "ERROR") {}
				else outdata.Append(strData);
			}
			outputData = outdata.ToString();
			return (!success);
		}

		/// <summary>
		/// Set's node data of xml element
		/// </summary>
		/// <param name="curElement"></param>
		/// <param name="name"></param>
		/// <param name="heading"></param>
		/// <param name="dataType"></param>
		/// <param name="strEncoded"></param>
		/// <param name="meaning"></param>
		/// <returns></returns>
		protected XmlElement SetReportElement(XmlElement curElement, string name, string heading, string dataType, string strEncoded,string meaning)
		{
			// curElement is only used for its owner document. The new XML_REPORT_ITEM is created
			// in that document but not attached to any parent, so the caller must insert it.
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement xName = curElement.OwnerDocument.CreateElement("Name");

			xName.InnerText		= name;
			XmlElement xHeading		= curElement.OwnerDocument.CreateElement("Heading");
			xHeading.InnerText		= heading;
			XmlElement xDataType	= curElement.OwnerDocument.CreateElement("DataType");

			xDataType.InnerText				= dataType;

			// Strips the protocol prefix from the name, e.g.
			// "Protocol.AT_SAMSUNG.ProtocolPlugin.LOXR" gives the Commando "LOXR".
			Regex regex						= new Regex(@"Protocol.AT_SAMSUNG.ProtocolPlugin.");
			string commando					= regex.Replace(name,"");
			XmlElement xCommand				= curElement.OwnerDocument.CreateElement("Commando");
			xCommand.InnerText				= commando;
			XmlElement xDecoded				= curElement.OwnerDocument.CreateElement("Decoded");
			xDecoded.InnerText				= strEncoded;
			XmlElement xMeaning				= curElement.OwnerDocument.CreateElement("Meaning");
			xMeaning.InnerText				= meaning;
			
			

			// Children go in the order Name, Heading, DataType, Commando, Meaning, Decoded, the
			// same order the encoders use; Decoded holds the text exactly as given.
			curElement.AppendChild(xName);			
			curElement.AppendChild(xHeading);
			curElement.AppendChild(xDataType);
			curElement.AppendChild(xCommand);
			curElement.AppendChild(xMeaning);
			curElement.AppendChild(xDecoded);
			return curElement;
		}
	}
}
