using System;
using System.Xml;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decodes the answer to one Samsung AT command into a report item.
	/// </summary>
	public interface IEncoder
	{
		/// <summary>
		/// Parses the answer into the list of elements SetReportElement takes.
		/// </summary>
		System.Collections.IList Encode(string strEncoded);

		XmlElement SetReportElement(XmlElement curElement, string name, string header, string dataType, System.Collections.IList listDecoded, string meaning);

		void SetCodec(string strCodec);
	}
}
