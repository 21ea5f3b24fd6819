/*
 * Declares what each AT_ETSI encoder provides: Encode parses raw response text into a list of
 * decoded items, and SetReportElement turns that list into an XML report item.
 */
using System;
using System.Xml;


namespace TULP2G.Conversion.AT_ETSI
{
	/// <summary>
	/// Summary description for IEncoder.
	/// </summary>
	interface IEncoder
	{
		#region Encode functions

		System.Collections.IList Encode(String strEncoded);

		#endregion

		/// <summary>
		/// listDecoded should come from the same encoder's Encode, because the shown
		/// implementations cast each item to their own element type.
		/// </summary>
		XmlElement SetReportElement(XmlElement curElement, String name, 
			String header, String dataType, System.Collections.IList listDecoded, String meaning);

		void SetCodec(String strCodec);
	}
}
