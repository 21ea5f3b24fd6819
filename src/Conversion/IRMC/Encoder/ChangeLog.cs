/*
 * Turns a change-log text into one CLElement holding header values and a list of ChLogEntry
 * records, then renders that list as an XML report item. Encode reads each header with its own
 * regex and collects the M, D and H entries, which ChLogEntry splits into type, counter, date and
 * LUID. SetReportElement walks the same two levels, writing header elements and then one Modifier
 * element per entry. A value missing from the input comes through as an empty string, not an
 * error.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using TULP2G.Toolkit;
using System.Windows.Forms;

namespace TULP2G.Conversion.IRMC.Encoder
{
	public class ChangeLog : TULP2G.Conversion.IRMC.Encoder.IEncoder
	{
		public ChangeLog()
		{
		}
		#region IEncoder 
		public IList Encode(string strEncoded)
		{
			// Always ends up holding exactly one CLElement, even when none of the patterns match.
			IList arElements = new ArrayList();
			CLElement elChangeLog = new CLElement();
			Regex rBuild = new Regex("SN:(?<serialnumber>[" + TULP2G.Toolkit.RegularExpr.name_reg +"]+)\\s+");
			// Only the first match is used. A failed match gives an empty group value, so SerialNr
			// is "" when SN: is absent or its value is not followed by whitespace.
			Match m = rBuild.Match(strEncoded);
			elChangeLog.SerialNr = m.Groups["serialnumber"].Value;

			rBuild = new Regex("DID:(?<dbid>[" + TULP2G.Toolkit.RegularExpr.name_reg +"]+)\\s+");
			m = rBuild.Match(strEncoded);
			elChangeLog.DatabaseId = m.Groups["dbid"].Value;

			rBuild = new Regex("Total-Records:(?<totalrec>[" + TULP2G.Toolkit.RegularExpr.name_reg +"]+)\\s+");
			m = rBuild.Match(strEncoded);
			elChangeLog.TotalRecords = m.Groups["totalrec"].Value;

			// The group name totalrec is local to this regex, so the value read here is the
			// Maximum-Records one.
			rBuild = new Regex("Maximum-Records:(?<totalrec>[" + TULP2G.Toolkit.RegularExpr.name_reg +"]+)\\s+");
			m = rBuild.Match(strEncoded);
			elChangeLog.MaximumRecords = m.Groups["totalrec"].Value;

			// An entry counts only when whitespace sits on both sides of it. The captured text
			// keeps its type letter and colon so ChLogEntry can split it again.
			rBuild = new Regex(@"\s(?<mod>(M|D|H):[" + TULP2G.Toolkit.RegularExpr.name_reg +"]*)\\s");
			MatchCollection mc = rBuild.Matches(strEncoded);
			foreach(Match m2 in mc)
			{
				elChangeLog.ChangeLogs.Add(new ChLogEntry(m2.Groups["mod"].Value));
			}

		    arElements.Add(elChangeLog);

			return arElements;
		}

		public XmlElement SetReportElement(XmlElement curElement, string name, string header, string dataType, IList listDecoded, string meaning)
		{
			// The passed element supplies only the owner document. A new XML_REPORT_ITEM is built
			// and returned unattached, so the caller must append it.
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement elNameValue = curElement.OwnerDocument.CreateElement("Name");
			elNameValue.InnerText = name;
			XmlElement elHeading = curElement.OwnerDocument.CreateElement("Heading");
			elHeading.InnerText = header;
			XmlElement elDataType = curElement.OwnerDocument.CreateElement("DataType");
			elDataType.InnerText = dataType;
			// Removes this prefix from name to form the command, with each unescaped dot matching
			// any character. "Protocol.IRMC.ProtocolPlugin.GetLog" gives "GetLog", and a name
			// without the prefix passes through unchanged.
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
	
			// Items must be CLElement objects, as Encode returns; any other type throws
			// InvalidCastException on the cast.
			foreach(CLElement el in listDecoded)
			{
				XmlElement elSN = elDecoded.OwnerDocument.CreateElement("Serialnumber");
				elSN.InnerText = el.SerialNr;
				elDecoded.AppendChild(elSN);
				XmlElement elDB= elDecoded.OwnerDocument.CreateElement("DatabaseID");
				elDB.InnerText = el.DatabaseId;
				elDecoded.AppendChild(elDB);
				XmlElement elTR= elDecoded.OwnerDocument.CreateElement("TotalRecords");
				elTR.InnerText = el.TotalRecords;
				elDecoded.AppendChild(elTR);
				XmlElement elMR = elDecoded.OwnerDocument.CreateElement("MaxRecords");
				elMR.InnerText = el.MaximumRecords;
				elDecoded.AppendChild(elMR);
				
				foreach(ChLogEntry clen in el.ChangeLogs)
				{
					XmlElement elMod = elDecoded.OwnerDocument.CreateElement("Modifier");
					elDecoded.AppendChild(elMod);
					XmlElement elMT = elMod.OwnerDocument.CreateElement("ModifierType");
					elMT.InnerText = clen.Modifier;
					elMod.AppendChild(elMT);
					XmlElement elLUID = elMod.OwnerDocument.CreateElement("LUID");
					elLUID.InnerText = clen.LUID;
					elMod.AppendChild(elLUID);
					XmlElement elDate = elMod.OwnerDocument.CreateElement("Date");
					elDate.InnerText = clen.Date;
					elMod.AppendChild(elDate);
					XmlElement elChLcounter = elMod.OwnerDocument.CreateElement("ChangeLogCounter");
					elChLcounter.InnerText = clen.ChangeLogCounter;
					elMod.AppendChild(elChLcounter);
				}
				

			}
			
			return curElement;
		}

		#endregion

		#region ChangeLogEntry
		/// <summary>
		/// Splits one entry of the form type:counter:date:luid. An entry D:3:x:15, where x is date
		/// text the class accepts, yields Modifier "Soft delete", counter "3" and LUID "15". The
		/// counter may be empty, the LUID needs at least one digit, and with no match all four
		/// values stay empty.
		/// </summary>
		public class ChLogEntry
		{
			private string date = "";
			private string modifier = "";
			private string chCounter = "";
			private string luid = "";
			public ChLogEntry(string chlog)
			{
				Regex rBuild = new Regex(@"(?<mod>[\w]+):(?<counter>[0-9]*):(?<date>[ " + TULP2G.Toolkit.RegularExpr.name_reg +"]*):(?<luid>[0-9]+)");
				Match m = rBuild.Match(chlog);

				date = m.Groups["date"].Value;
				modifier = m.Groups["mod"].Value;
				chCounter = m.Groups["counter"].Value;
				luid = m.Groups["luid"].Value;
			}
			public string Date{ get{return date;}}
			/// <summary>
			/// Any type letter other than D, H or M, including an empty one, reads as Unknown.
			/// </summary>
			public string Modifier{ get{switch(modifier)
				{
					case "D":return "Soft delete";
					case "H":return "Hard delete";
					case "M":return "Modified";
					default:return "Unknown";
				}
				}}
			public string ChangeLogCounter{ get{return chCounter;}}
			public string LUID{ get{return luid;}}
		}

		public class CLElement
		{
			private string serialNr = "";
			private string databaseId = "";
			private string totalrec = "";
			private string maxrec = "";
			/// <summary>
			/// Filled by Encode in input order; SetReportElement iterates it expecting only
			/// ChLogEntry items.
			/// </summary>
			private ArrayList arChangelogs = new ArrayList();
			
			public CLElement()
			{
				
			}

			public string SerialNr{get{return serialNr;}set{serialNr=value;}}
			public string DatabaseId{get{return databaseId;}set{databaseId=value;}}
			public string TotalRecords{get{return totalrec;}set{totalrec=value;}}
			public string MaximumRecords{get{return maxrec;}set{maxrec=value;}}
			public ArrayList ChangeLogs{get{return arChangelogs;}set{arChangelogs=value;}}
		}

		#endregion

		#region IEncoder Member


		public void SetCodec(string strCodec)
		{
		}

		#endregion
	}
}
