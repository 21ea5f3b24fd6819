using System;
using System.Collections;
using System.Xml;

namespace TULP2G.Toolkit
{
	/// <summary>
	/// Parses one vCard (2.1 or 3.0) in its constructor: its properties, their type parameters and
	/// their values decoded from their CHARSET and ENCODING.
	/// </summary>
	public class ElementVCard
	{
		/// <summary>
		/// The properties in their order: each a string[] of name, types and decoded value.
		/// </summary>
		private ArrayList properties = new ArrayList();

		public ElementVCard(string sVCard)
		{
			foreach (string line in Lines(sVCard))
			{
				string[] property = Property(line);
				if (property != null)
					properties.Add(property);
			}
		}

		/// <summary>
		/// The lines of a vCard-style text, unfolded: a line that starts with a space or tab
		/// continues the one before (3.0), and so does the line after a quoted-printable one that
		/// ends in "=" (2.1).
		/// </summary>
		public static ArrayList Lines(string text)
		{
			ArrayList lines = new ArrayList();
			string[] raw = text.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < raw.Length; i++)
			{
				string line = raw[i];
				while (line.EndsWith("=") && line.ToUpper().IndexOf("QUOTED-PRINTABLE") >= 0 && i + 1 < raw.Length)
					line = line.Substring(0, line.Length - 1) + raw[++i];
				if ((line.StartsWith(" ") || line.StartsWith("\t")) && lines.Count > 0)
					lines[lines.Count - 1] = (string)lines[lines.Count - 1] + line.Substring(1);
				else if (line.Length > 0)
					lines.Add(line);
			}
			return lines;
		}

		/// <summary>
		/// Splits "NAME;PARAM;TYPE=X;CHARSET=..;ENCODING=..:value" into the name, the types joined
		/// by commas, and the decoded value; null for a line without a colon.
		/// </summary>
		public static string[] Property(string line)
		{
			int colon = line.IndexOf(':');
			if (colon < 0)
				return null;
			string[] parameters = line.Substring(0, colon).Split(';');
			string charset = "";
			string encoding = "";
			string types = "";
			for (int i = 1; i < parameters.Length; i++)
			{
				string p = parameters[i];
				if (p.ToUpper().StartsWith("CHARSET="))
					charset = p.Substring(8);
				else if (p.ToUpper().StartsWith("ENCODING="))
					encoding = p.Substring(9);
				else
					types += (types.Length > 0 ? "," : "") + (p.ToUpper().StartsWith("TYPE=") ? p.Substring(5) : p);
			}
			return new string[] {
				parameters[0].ToUpper(), types, ConvertBits.DecodedData(charset, encoding, line.Substring(colon + 1)) };
		}

		/// <summary>
		/// The value of the first property of the name, else an empty string.
		/// </summary>
		public string Get(string name)
		{
			foreach (string[] property in properties)
			{
				if (property[0] == name)
					return property[2];
			}
			return "";
		}

		/// <summary>
		/// Appends one VCARD child under decElement: the single-valued fields always, in this
		/// order, then a TEL, EMAIL and ADR element with its Type for each such property.
		/// </summary>
		public void ExportToXml(XmlElement decElement)
		{
			//<VCARD>
			XmlElement xVCard = decElement.OwnerDocument.CreateElement("VCARD");
			decElement.AppendChild(xVCard);

			//	<Version>2.1</Version> <N>Doe;John</N> <FN>John Doe</FN> ...
			string[] single = new string[] { "Version", "N", "FN", "ORG", "TITLE", "NOTE", "BDAY", "URL", "X_IRMC_LUID", "X_IRMC_CALL_DATETIME" };
			foreach (string name in single)
			{
				XmlElement xField = xVCard.OwnerDocument.CreateElement(name);
				xField.InnerText = Get(name.ToUpper().Replace('_', '-'));
				if (name == "BDAY" || name == "X_IRMC_CALL_DATETIME")
					xField.InnerText = DateConvert.GetFullDate(xField.InnerText);
				xVCard.AppendChild(xField);
			}

			//	<TEL Type="CELL">+31612345678</TEL>
			foreach (string[] property in properties)
			{
				if (property[0] != "TEL" && property[0] != "EMAIL" && property[0] != "ADR")
					continue;
				XmlElement xField = xVCard.OwnerDocument.CreateElement(property[0]);
				xField.SetAttribute("Type", property[1]);
				xField.InnerText = property[2];
				xVCard.AppendChild(xField);
			}
		}
	}
}
