/*
 * Parses an anniversary reply into one AnniversaryElement and writes it as an Anniversary node
 * under a report item's Decoded element. Encode matches a fixed comma-separated pattern once,
 * keeping the entry number, the date fields and the alarm minute and hour. SetReportElement builds
 * the same report skeleton as the other encoders, then adds Number, Alarm and DateTime for each
 * element of the list. SetCodec does nothing.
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
	/// Decoder Anniversary
	/// </summary>
	public class EncoderAnniversary : IEncoder
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EncoderAnniversary()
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
			StringBuilder sb1 = new StringBuilder();
			// The pattern needs thirteen digit fields, each followed by a comma, including the
			// last. The year must be exactly four digits, and fields 2 and 6 to 11 are matched but
			// not used.
			sb1.Append(@"(?<nr>[\d]+),");
			sb1.Append(@"(?<parm2>[\d]+),");
			sb1.Append(@"(?<day>[\d]+),");
			sb1.Append(@"(?<mnd>[\d]+),");
			sb1.Append(@"(?<year>[\d]{4}),");
			sb1.Append(@"(?<parm6>[\d]+),");
			sb1.Append(@"(?<parm7>[\d]+),");
			sb1.Append(@"(?<parm8>[\d]+),");
			sb1.Append(@"(?<parm9>[\d]+),");
			sb1.Append(@"(?<parm10>[\d]+),");
			sb1.Append(@"(?<parm11>[\d]+),");
			sb1.Append(@"(?<armin>[\d]+),");
			sb1.Append(@"(?<arhour>[\d]+),");

			Regex regex = new Regex(sb1.ToString());
			// Only the first match is used, so one reply gives one element. With no match every
			// group's Value is empty, which gives Number "", a stored date of "//" and Alarm ":".
			Match m1 = regex.Match(strEncoded);

			AnniversaryElement el = new AnniversaryElement();
			el.Number					= m1.Groups["nr"].Value;
			// Example: fields "5,0,25,12,2004," give the stored date "2004/12/25"; the Date getter
			// passes it through DateConvert.GetFullDate.
			el.Date						= m1.Groups["year"].Value + "/" + m1.Groups["mnd"].Value + "/" + m1.Groups["day"].Value;
			// Minutes come before hours in the reply, so "...,30,7," gives the Alarm "7:30"; the
			// values are not zero-padded.
			el.Alarm					= m1.Groups["arhour"].Value + ":"+m1.Groups["armin"].Value;
		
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
			// As in Convert.SetReportElement, curElement only supplies the owner document, and the
			// new item is returned unattached.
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

			// Every list entry must be an AnniversaryElement or the foreach cast throws; the
			// entries become children of Decoded in list order.
			foreach(AnniversaryElement el in listDecoded)
			{
				XmlElement xAnniv		= xDecoded.OwnerDocument.CreateElement("Anniversary");
				xDecoded.AppendChild(xAnniv);
				XmlElement xNum		= xAnniv.OwnerDocument.CreateElement("Number");
				xNum.InnerText			= el.Number;
				xAnniv.AppendChild(xNum);
				XmlElement xAlarm		= xAnniv.OwnerDocument.CreateElement("Alarm");
				xAlarm.InnerText			= el.Alarm;
				xAnniv.AppendChild(xAlarm);
				XmlElement xDateTime	= xAnniv.OwnerDocument.CreateElement("DateTime");
				xDateTime.InnerText		= el.Date;
				xAnniv.AppendChild(xDateTime);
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
		#region AnniversaryElement

		/// <summary>
		/// Anniversary element
		/// </summary>
		public class AnniversaryElement
		{
			private string number		= "";
			/// <summary>
			/// Unlike the other fields, Alarm starts as null until Encode sets it.
			/// </summary>
			private string alarm;
			private string date			= "";
			/// <summary>
			/// Constructor
			/// </summary>
			public AnniversaryElement()
			{}
			/// <summary>
			/// Returns number
			/// </summary>
			public string Number
			{
				get
				{
					return number;
				}
				set
				{
					number = value;
				}
			}
			/// <summary>
			/// Returns alarm
			/// </summary>
			public string Alarm
			{
				get
				{
					return alarm;
				}
				set
				{
					alarm = value;
				}
			}
			/// <summary>
			/// Returns date
			/// </summary>
			public string Date
			{
				get
				{
					return DateConvert.GetFullDate(date);
				}
				set
				{
					date = value;
				}
			}
		}
		#endregion
	}
}
