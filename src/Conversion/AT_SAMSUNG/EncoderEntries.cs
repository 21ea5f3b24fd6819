using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using TULP2G.Toolkit;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decoder of answers that list entries, one "+CMD: field,..." line each: every match of the
	/// pattern becomes an element with the fields as its children.
	/// </summary>
	public abstract class EncoderEntries : IEncoder
	{
		private string element;
		private Regex entry;
		private string[] fields;

		/// <param name="element">The element name of an entry.</param>
		/// <param name="pattern">The pattern of an entry.</param>
		/// <param name="fields">The element names of its fields.</param>
		protected EncoderEntries(string element, string pattern, string[] fields)
		{
			this.element = element;
			this.entry = new Regex(pattern);
			this.fields = fields;
		}

		/// <summary>
		/// The values of the fields of one entry.
		/// </summary>
		protected abstract string[] Values(Match m);

		/// <summary>
		/// The date (and time) of the year, mnd, day (hour, min) groups, made readable.
		/// </summary>
		protected static string Date(Match m, string hour, string min)
		{
			string date = m.Groups["year"].Value + "/" + m.Groups["mnd"].Value + "/" + m.Groups["day"].Value;
			if (hour != null)
				date += "," + m.Groups[hour].Value + ":" + m.Groups[min].Value.PadLeft(2, '0');
			return DateConvert.GetFullDate(date);
		}

		#region IEncoder Members

		/// <summary>
		/// decode AT stream: the values of each entry.
		/// </summary>
		public IList Encode(string strEncoded)
		{
			IList elements = new ArrayList();
			foreach (Match m in entry.Matches(strEncoded))
				elements.Add(Values(m));
			return elements;
		}

		/// <summary>
		/// Set's node data of xml element
		/// </summary>
		public XmlElement SetReportElement(XmlElement curElement, string name, string header, string dataType, IList listDecoded, string meaning)
		{
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			string[,] heading = new string[,] {
				{ "Name", name }, { "Heading", header }, { "DataType", dataType },
				{ "Commando", new Regex(@"Protocol.AT_SAMSUNG.ProtocolPlugin.").Replace(name, "") }, { "Meaning", meaning } };
			for (int i = 0; i < heading.GetLength(0); i++)
			{
				XmlElement xField = curElement.OwnerDocument.CreateElement(heading[i, 0]);
				xField.InnerText = heading[i, 1];
				curElement.AppendChild(xField);
			}
			XmlElement xDecoded = curElement.OwnerDocument.CreateElement("Decoded");
			curElement.AppendChild(xDecoded);

			foreach (string[] values in listDecoded)
			{
				XmlElement xEntry = xDecoded.OwnerDocument.CreateElement(element);
				xDecoded.AppendChild(xEntry);
				for (int i = 0; i < fields.Length; i++)
				{
					XmlElement xField = xEntry.OwnerDocument.CreateElement(fields[i]);
					xField.InnerText = values[i];
					xEntry.AppendChild(xField);
				}
			}
			return curElement;
		}

		/// <summary>
		/// Set Codec
		/// </summary>
		public void SetCodec(string strCodec)
		{
			// Not applicable
		}
		#endregion
	}
}
