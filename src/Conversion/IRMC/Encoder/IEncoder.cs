/*
 * Contract shared by the encoders: split raw text into a list of items, then render that list as a
 * report element.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace TULP2G.Conversion.IRMC.Encoder
{
    interface IEncoder
    {
        System.Collections.IList Encode(string strEncoded);
        System.Xml.XmlElement SetReportElement(XmlElement curElement, string name, string header, string dataType, System.Collections.IList listDecoded, string meaning);
        void SetCodec(string strCodec);
    }
}
