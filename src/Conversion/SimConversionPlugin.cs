/*
 * Turns SIM and USIM items into report items. Convert accepts only the two data types of
 * InputTypes, decodes the item text from Base64, builds an XML_REPORT_ITEM with an empty Decoded
 * through ReportItem, and then fills Decoded by the item name. A Phonebook item becomes the
 * entries PhonebookParser.ParsePhonebookSets yields, written by Entry; a GSM FileData item goes
 * through Header; a DeviceHash item is written as hex; any other name gives null. Framework must
 * be set before DisplayName is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml;
using TULP2G.Output;
using TULP2G.Protocol;
using TULP2G.Toolkit;

namespace TULP2G.Conversion
{
	/// <summary>
	/// Decodes the items of the SIM/USIM protocol plug-in: the files of a GSM SIM with their
	/// headers, the USIM phonebooks into their entries, and the device hash as it is.
	/// </summary>
	[Plugin(PluginTypes.Conversion)]
	public class SimConversionPlugin : IConversionPlugin
	{
		/// <summary>
		/// Every handled name starts with this; ReportItem takes the Heading from what follows it,
		/// before the name is matched.
		/// </summary>
		private const string Prefix = "TULP2G.Protocol.SIM.";
		private IFrameworkFacade framework;
		private Progress progress;

		public string[] InputTypes
		{
			// A new array on each read; Convert checks the data type against it, so only these two
			// types are decoded.
			get { return new string[] { "SIM_ETSI_11_11_FILE", "ETSI_131_102_FILE" }; }
		}

		public string[] OutputTypes
		{
			get { return new string[] { "XML_REPORT_ITEM" }; }
		}

		/// <summary>
		/// Converts an Item element of the SIM data types by its name; null for another item.
		/// </summary>
		public object Convert(string DataType, object InputData, ref string OutputType)
		{
			if (Array.IndexOf(InputTypes, DataType) < 0)
				return null;
			XmlElement item = (XmlElement)InputData;
			string name = item.GetAttribute("Name");
			// Decoded for every accepted item; the FileData branch does not use it but hands the
			// raw text to SIM_ETSI_11_11_FILE.
			byte[] content = System.Convert.FromBase64String(item.InnerText);
			XmlElement decoded;
			// The report is made before the name is matched, so for an unknown name it is built
			// and then dropped when null is returned.
			XmlElement report = ReportItem(item, name, DataType, out decoded);
			OutputType = "XML_REPORT_ITEM";

			if (name == Prefix + "Phonebook")
			{
				// The first byte of the content is skipped; the rest is read as a
				// binary-serialized List of Phonebook.
				List<Phonebook> phonebooks = (List<Phonebook>)new BinaryFormatter().Deserialize(new MemoryStream(content, 1, content.Length - 1));
				// One Entry element each, appended in the order the parser yields them.
				foreach (PhonebookEntry entry in PhonebookParser.ParsePhonebookSets(phonebooks))
					decoded.AppendChild(Entry(decoded.OwnerDocument, entry));
			}
			else if (name.StartsWith(Prefix + "FileData.") && DataType == "SIM_ETSI_11_11_FILE")
				Header(decoded, new SIM_ETSI_11_11_FILE(item.InnerText));
			else if (name.StartsWith(Prefix + "DeviceHash."))
				decoded.InnerText = ConvertBits.HexBytes2HexString(content);
			else
				return null;
			return report;
		}

		/// <summary>
		/// Writes value by its ToString, so an enum gives its name and a bool True or False.
		/// </summary>
		private static void Add(XmlElement parent, string name, object value)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			element.InnerText = value.ToString();
			parent.AppendChild(element);
		}

		private static XmlElement ReportItem(XmlElement item, string name, string dataType, out XmlElement decoded)
		{
			XmlElement report = item.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			Add(report, "Name", name);
			// For example, Prefix followed by Phonebook gives the Heading Phonebook.
			Add(report, "Heading", name.Substring(Prefix.Length));
			Add(report, "DataType", dataType);
			decoded = report.OwnerDocument.CreateElement("Decoded");
			report.AppendChild(decoded);
			return report;
		}

		/// <summary>
		/// The fields of a GSM response header: of an EF its structure, access conditions,
		/// status and record length, of a DF or the MF its characteristics and CHV states; and the
		/// content in hex.
		/// </summary>
		private static void Header(XmlElement decoded, SIM_ETSI_11_11_FILE file)
		{
			Add(decoded, "FileId", file.FileId);
			Add(decoded, "FileType", file.FileType);
			Add(decoded, "FileSize", file.FileSize);
			// Only an EF has structure, access conditions and content; the MF or a DF gets its
			// child counts and CHV states instead.
			if (file.FileType == FileType.EF)
			{
				Add(decoded, "FileStructure", file.FileStructure);
				Add(decoded, "Read", file.Read);
				Add(decoded, "Update", file.Update);
				Add(decoded, "Increase", file.Increase);
				Add(decoded, "Rehabilitate", file.Rehabilitate);
				Add(decoded, "Invalidate", file.Invalidate);
				Add(decoded, "FileStatus", file.FileStatus);
				Add(decoded, "RecordLength", file.FileLengthOfRecord);
				// A file without data still gets a Content element, left empty.
				Add(decoded, "Content", file.Data == null ? "" : ConvertBits.HexBytes2HexString(file.Data));
			}
			else
			{
				Add(decoded, "CHV1", file.FileCharCHV1);
				Add(decoded, "DFs", file.NumberOfDirectChildDFs);
				Add(decoded, "EFs", file.NumberOfDirectChildEFs);
				Add(decoded, "Codes", file.NumberOfCodes);
				Add(decoded, "CHV1Status", file.CodeStatusCHV1);
				Add(decoded, "CHV1TriesLeft", file.FalseRepresentationsRemainingCHV1);
				Add(decoded, "UnblockCHV1Status", file.CodeStatusUnblockCHV1);
				Add(decoded, "UnblockCHV1TriesLeft", file.FalseRepresentationsRemainingUnblockCHV1);
				Add(decoded, "CHV2Status", file.CodeStatusCHV2);
				Add(decoded, "CHV2TriesLeft", file.FalseRepresentationsRemainingCHV2);
				Add(decoded, "UnblockCHV2Status", file.CodeStatusUnblockCHV2);
				Add(decoded, "UnblockCHV2TriesLeft", file.FalseRepresentationsRemainingUnblockCHV2);
			}
		}

		private static XmlElement Entry(XmlDocument doc, PhonebookEntry entry)
		{
			XmlElement element = doc.CreateElement("Entry");
			Add(element, "Name", entry.AlphaIdentifier);
			Add(element, "SecondName", entry.SecondName);
			Add(element, "Number", entry.PhoneNumber);
			foreach (AdditionalNumber number in entry.AdditionalNumbers)
			{
				// Add appends at the end, so LastChild is the number just written and takes its
				// Type.
				Add(element, "AdditionalNumber", number.Number);
				((XmlElement)element.LastChild).SetAttribute("Type", number.NumberType);
			}
			foreach (string email in entry.EmailAddresses)
				Add(element, "Email", email);
			foreach (string group in entry.Groups)
				Add(element, "Group", group);
			Add(element, "Hidden", entry.IsHiddenEntry);
			return element;
		}

		#region IPlugin Members
		public string DisplayName
		{
			// Needs Framework set first, as framework is assigned only there.
			get { return framework.GetLocalizedString("TULP2G.Conversion.SIM", "SIM/USIM card data conversion"); }
		}

		public Option[] Settings
		{
			get { return null; }
		}

		public Progress CurrentProgress
		{
			get { return progress; }
		}

		public void Initialize()
		{
			// Until this runs, CurrentProgress returns null.
			progress = new Progress();
		}

		public IFrameworkFacade Framework
		{
			set { framework = value; }
		}

		public void Reset()
		{
		}

		public bool CloseSettings(DialogResult dialogResult)
		{
			return true;
		}

		public void DisplaySettings()
		{
		}
		#endregion
	}
}
