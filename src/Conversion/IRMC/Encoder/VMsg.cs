/*
 * Cuts each BEGIN:VMSG to END:VMSG block out of a text, wraps it in an ElementVMsg, and later
 * renders those elements as one XML report item. Encode builds the list and SetReportElement
 * consumes it, each element writing its own XML into a shared Decoded node; the class keeps no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using TULP2G.Toolkit;

namespace TULP2G.Conversion.IRMC.Encoder
{
    public class VMsg : IEncoder
    {
        public VMsg()
        {
        }

        #region IEncoder Members

        /// <summary>
        /// Blocks come out in the order of their BEGIN markers, because each block found is removed
        /// from the local string before the next search. Text outside blocks is dropped, and input
        /// lacking either marker yields an empty list.
        /// </summary>
        public IList Encode(string strEncoded)
        {
            IList theList = new ArrayList();
            int start = 0;
            int end = 0;

            while( (start = strEncoded.IndexOf("BEGIN:VMSG")) != -1 &&
                   (end = strEncoded.IndexOf("END:VMSG")) != -1)
            {
                // Adds the length of END:VMSG so the block includes its end marker. Example: BEGIN
                // at 0 and END at 40 give a 48-character block. If the first END comes before the
                // first BEGIN, the length is negative and Substring throws.
                end += 8;
                string vnote = strEncoded.Substring(start, end - start) ;
                strEncoded = strEncoded.Remove(start, end - start);
                
                ElementVMsg vMsg = new ElementVMsg(vnote);
                theList.Add(vMsg);
            }
            return theList;
        }

        /// <summary>
        /// Same item layout as DeviceInfo, except that Decoded is attached first and then filled by
        /// each ElementVMsg; every list entry must be an ElementVMsg.
        /// </summary>
        public System.Xml.XmlElement SetReportElement(System.Xml.XmlElement curElement, string name, string header, string dataType, System.Collections.IList listDecoded, string meaning)
        {
            curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");

            // Namen erstellen
            System.Xml.XmlElement NAME = curElement.OwnerDocument.CreateElement("Name");
            NAME.InnerText = name;

            System.Xml.XmlElement HEADING = curElement.OwnerDocument.CreateElement("Heading");
            HEADING.InnerText = header;

            System.Xml.XmlElement DATATYPE = curElement.OwnerDocument.CreateElement("DataType");
            DATATYPE.InnerText = dataType;

            Regex r_pluginPrefix = new Regex("Protocol.IRMC.ProtocolPlugin.");
            string commandName = r_pluginPrefix.Replace(name, "");

            System.Xml.XmlElement COMMAND = curElement.OwnerDocument.CreateElement("Command");
            COMMAND.InnerText = commandName;

            System.Xml.XmlElement MEANING = curElement.OwnerDocument.CreateElement("Meaning");
            MEANING.InnerText = meaning;


            System.Xml.XmlElement DECODED = curElement.OwnerDocument.CreateElement("Decoded");

            curElement.AppendChild(NAME);
            curElement.AppendChild(HEADING);
            curElement.AppendChild(DATATYPE);
            curElement.AppendChild(COMMAND);
            curElement.AppendChild(MEANING);
            curElement.AppendChild(DECODED);

            foreach (ElementVMsg elem in listDecoded)
            {
                elem.ExportToXml(DECODED);
            }

            return curElement;

        }

        public void SetCodec(string strCodec)
        {
            // Do nothing , no codec here
        }
        #endregion
    }
}
