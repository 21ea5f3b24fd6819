/*
 * Resolves external entities for the folder-listing parser. A .dtd or .DTD reference is served
 * from the shared dtdUri, and every other entity becomes an empty stream.
 */
using System;
using System.IO;
using System.Xml;

namespace TULP2G.Protocol.OBEX
{
	/// <summary>
	/// Summary description for XmlUrlResolver.
	/// </summary>
	internal class CustomResolver : XmlUrlResolver
	{
		public CustomResolver()
		{
		}

		public static Uri dtdUri = new Uri("c:\\");
		
		public override Object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) 
		{
			Path.GetExtension(absoluteUri.LocalPath);
			if(Path.GetExtension(absoluteUri.LocalPath).Equals(".DTD") || Path.GetExtension(absoluteUri.LocalPath).Equals(".dtd"))
			{
				return base.GetEntity(new Uri(dtdUri.AbsoluteUri), role, ofObjectToReturn);
			}
			else
			{
				return new MemoryStream(new byte[0]);
			}
		}

	}
}
