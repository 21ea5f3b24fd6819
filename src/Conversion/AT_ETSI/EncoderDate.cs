using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using TULP2G.Interface;


namespace TULP2G.Conversion.AT_ETSI
{
	/// <summary>
	/// Summary description for EncoderDate.
	/// </summary>
	public class EncoderDate : IEncoder
	{
		#region Constructors
		public EncoderDate()
		{ }
		#endregion


		#region Private region
		//Class to store the decoded data in before it is placed in the XML structure
		protected class DateElement
		{
			// Store te exact time line
			private DateTime dt;
			public DateTime PhoneClock
			{
				get { return dt; }
				set { dt = value; }
			}

			//Store CCLK commands' arguments parts
			private String rawDate;
			public String RawDate
			{
				set{rawDate = value;}
				get {return rawDate;}
			}

			private String rawTime;
			public String RawTime
			{
				set{rawTime = value;}
				get {return rawTime;}
			}
		} //end class DateElement
		
		#endregion


		#region IEncoder Members
		/// <summary>
		/// Only the first +CCLK reply in the input is used, so the list holds zero or one
		/// DateElement. The time-zone suffix is matched but thrown away.
		/// </summary>
		public IList Encode(string strEncoded)
		{
			IList listBackup = new ArrayList();
			
			string strPattern = "\\s*\\+(CCLK|cclk):\\ \"?(?<year>[0-9]+)/(?<mnd>[0-9]+)/(?<day>[0-9]+),(?<hour>[0-9]+):(?<min>[0-9]+):(?<sec>[0-9]+)[+-]?[0-9]*\"?\\s*OK\\s*";
			Regex reg = new Regex(strPattern,RegexOptions.Multiline);
			//search AT+CCLK line
			Match match = reg.Match(strEncoded);
			if(match.Success)
			{
				DateElement dateElement = new DateElement();

				// recall cclk: parse year
				Int32 year = Int32.Parse(match.Groups["year"].Value);
				// Two-digit year pivot: 81 to 99 becomes 1981 to 1999, and 0 to 80 becomes 2000 to
				// 2080. A four-digit year such as 2024 is above 80 and would become 3924.
				if(year>80)
				{
					year+=1900;
				} else
				{
					year+=2000;
				} //end if...else
	
				//Calculate date and store it
				DateTime clockTime = new DateTime(year,
					Int32.Parse(match.Groups["mnd"].Value),
					Int32.Parse(match.Groups["day"].Value),
					Int32.Parse(match.Groups["hour"].Value),
					Int32.Parse(match.Groups["min"].Value),
					Int32.Parse(match.Groups["sec"].Value));
				
				dateElement.PhoneClock = clockTime;

				//Needed for XML-output
				dateElement.RawDate = 
					(match.Groups["day"].Value + 
					"/" + match.Groups["mnd"].Value +
					"/" + match.Groups["year"].Value);

				dateElement.RawTime = 
					(match.Groups["hour"].Value + 
					":" + match.Groups["min"].Value +
					":" + match.Groups["sec"].Value);

				//Add stored dateElement to arrayList (internal backup)
				listBackup.Add(dateElement);
			}//end if match.Success
			
			return listBackup;
		} // end Encode

		// function to make a new element in an existing xml-node (curElement)
		public XmlElement SetReportElement(XmlElement curElement, string name, string header, string dataType, System.Collections.IList listDecoded, string meaning)
		{
			//watch out: the datecreated is created HERE, and not while reading ie. the signal
			return SetReportElement(curElement, name, header, dataType, System.DateTime.Now.ToString(), listDecoded, meaning);
		} // end SetReportElement
		
		public XmlElement SetReportElement(XmlElement curElement, string name, string header, 
			string dataType, string dateCreated, System.Collections.IList listDecoded, string meaning)
		{
			// maak een XML element met attributen Name, Heading, DataType, DateCreated en Decoded
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			
			//Name
			XmlElement NameChild    = curElement.OwnerDocument.CreateElement("Name");
			NameChild.InnerText = name;
		
			//Heading
			XmlElement HeadingChild = curElement.OwnerDocument.CreateElement("Heading");
			HeadingChild.InnerText = header;
		
			//DataType
			XmlElement DataTypeChild = curElement.OwnerDocument.CreateElement("DataType");
			DataTypeChild.InnerText = dataType;
			
			// DateCreated
			DateTime dtCreated = DateTime.Parse(dateCreated);
			
			XmlElement DateChild	= curElement.OwnerDocument.CreateElement("DateCreated");
			DateChild.InnerText = dtCreated.ToLongDateString();
			
			XmlElement TimeChild	= curElement.OwnerDocument.CreateElement("TimeCreated");
			TimeChild.InnerText = dtCreated.ToLongTimeString();
			
			//AT_ETSI command name (AT+CCLK)
			Regex reg = new Regex("Protocol.AT_ETSI.ProtocolPlugin.");
			String commandoStr = reg.Replace(name, "");
			XmlElement CommandoChild = curElement.OwnerDocument.CreateElement("Commando");
			CommandoChild.InnerText = commandoStr;

			//meaning
			XmlElement MeaningChild = curElement.OwnerDocument.CreateElement("Meaning");
			MeaningChild.InnerText = meaning;
			
			//Decoded
			XmlElement DecodedChild = curElement.OwnerDocument.CreateElement("Decoded");

			//add listDecoded-information to the XML tags (time and date)
			curElement.AppendChild(NameChild);
			curElement.AppendChild(HeadingChild);
			curElement.AppendChild(DataTypeChild);
			curElement.AppendChild(CommandoChild);
			curElement.AppendChild(MeaningChild);
			curElement.AppendChild(DecodedChild);
			// The creation date and time come after Decoded in the element order.
			curElement.AppendChild(DateChild);
			curElement.AppendChild(TimeChild);

			//add Raw and Calculated data to Decoded- and Meaning-element
			foreach (DateElement dateElement in listDecoded)
			{
				XmlElement DecodedChildDateElement = DecodedChild.OwnerDocument.CreateElement("Date");
				XmlElement DecodedChildTimeElement = DecodedChild.OwnerDocument.CreateElement("Time");
				// Meaning gets both the caller's text and, from here on, the interpreted Date and
				// Time child elements.
				XmlElement MeaningChildDateElement = MeaningChild.OwnerDocument.CreateElement("Date");
				XmlElement MeaningChildTimeElement = MeaningChild.OwnerDocument.CreateElement("Time");

				MeaningChildDateElement.InnerText = dateElement.PhoneClock.ToLongDateString();
				MeaningChildTimeElement.InnerText = dateElement.PhoneClock.ToLongTimeString();
				DecodedChildDateElement.InnerText = dateElement.RawDate;
				DecodedChildTimeElement.InnerText = dateElement.RawTime;

				DecodedChild.AppendChild(DecodedChildDateElement);
				DecodedChild.AppendChild(DecodedChildTimeElement);

				MeaningChild.AppendChild(MeaningChildDateElement);
				MeaningChild.AppendChild(MeaningChildTimeElement);
			}//end foreach date

			return curElement;
		}
		
		public void SetCodec(string strCodec)
		{ }
		#endregion
	}//end class EncoderDate
}//end namespace TULP2G.Conversion.AT_ETSI
