using System;
using System.Collections;
using System.Xml;

namespace TULP2G.Toolkit
{
	/// <summary>
	/// Parses one vMessage (IrMC) in its constructor: its status and box, the originator's vCard
	/// before the envelope, the recipients' vCards in the envelope, and the body with its date.
	/// </summary>
	public class ElementVMsg
	{
		private string version = "";
		private string status = "";
		private string box = "";
		private string x_irmc_luid = "";
		private string from = "";
		private string to = "";
		private string date = "";
		private string body = "";

		public ElementVMsg(string sVMsg)
		{
			int depth = 0;
			bool inEnvelope = false;
			bool inBody = false;
			string vCard = null;
			foreach (string line in ElementVCard.Lines(sVMsg))
			{
				string upper = line.ToUpper();
				if (inBody)
				{
					if (upper == "END:VBODY")
						inBody = false;
					else if (body.Length == 0 && date.Length == 0 && upper.StartsWith("DATE:"))
						date = line.Substring(5).Trim();
					else
						body += (body.Length > 0 ? "\n" : "") + line;
				}
				else if (vCard != null)
				{
					vCard += line + "\n";
					if (upper == "END:VCARD")
					{
						ElementVCard card = new ElementVCard(vCard);
						string who = card.Get("TEL").Length > 0 ? card.Get("TEL") : card.Get("N");
						if (inEnvelope)
							to += (to.Length > 0 ? "; " : "") + who;
						else
							from = who;
						vCard = null;
					}
				}
				else if (upper == "BEGIN:VCARD")
					vCard = line + "\n";
				else if (upper == "BEGIN:VENV")
					inEnvelope = true;
				else if (upper == "BEGIN:VBODY")
					inBody = true;
				else if (upper == "BEGIN:VMSG")
					depth++;
				else if (depth == 1)
				{
					string[] property = ElementVCard.Property(line);
					if (property == null)
						continue;
					if (property[0] == "VERSION")
						version = property[2];
					else if (property[0] == "X-IRMC-STATUS")
						status = property[2];
					else if (property[0] == "X-IRMC-BOX")
						box = property[2];
					else if (property[0] == "X-IRMC-LUID")
						x_irmc_luid = property[2];
				}
			}
		}

		/// <summary>
		/// Appends one VMSG child under decElement with a fixed set of child elements, always in
		/// this order, empty ones too.
		/// </summary>
		public void ExportToXml(XmlElement decElement)
		{
			//<VMSG>
			XmlElement xVMsg = decElement.OwnerDocument.CreateElement("VMSG");
			decElement.AppendChild(xVMsg);

			//	<Version>1.1</Version> <Status>READ</Status> <Box>INBOX</Box> <X_IRMC_LUID>12</X_IRMC_LUID>
			//	<From>+31612345678</From> <To></To> <Date>...</Date> <Body>Hello</Body>
			string[,] fields = new string[,] {
				{ "Version", version }, { "Status", status }, { "Box", box }, { "X_IRMC_LUID", x_irmc_luid },
				{ "From", from }, { "To", to }, { "Date", DateConvert.GetFullDate(date) }, { "Body", body } };
			for (int i = 0; i < fields.GetLength(0); i++)
			{
				XmlElement xField = xVMsg.OwnerDocument.CreateElement(fields[i, 0]);
				xField.InnerText = fields[i, 1];
				xVMsg.AppendChild(xField);
			}
		}
	}
}
