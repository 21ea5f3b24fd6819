using System;
using System.Collections;
using System.Windows.Forms;
using TULP2G;
using TULP2G.Output;
using System.Xml;
using System.Xml.Schema;

namespace TULP2G.Conversion
{
	/// <summary>
	/// Converts a string TagValue to an XML_REPORT_ITEM
	/// </summary>
	[Plugin(PluginTypes.DataConversion)]
	public class TagValue : IConversionPlugin
	{
		private IFrameworkFacade framework;
		private ArrayList inputtypes;
		private ArrayList outputtypes;
		private Progress progress;

		/// <summary>
		/// Creates a new TagValue conversion object.
		/// </summary>
		public TagValue()
		{
		}

		/// <summary>
		/// Resets the conversion object.
		/// </summary>
		public void Reset()
		{
		}

		#region IConversionPlugin Members

		/// <summary>
		/// Returns a list of all output types that can be output by this Conversion.
		/// </summary>
		public string[] OutputTypes
		{
			get 
			{
				// Initialize must run first; before that the list is null and this getter throws.
				return (string[])outputtypes.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Returns a list of all input types that can be accepted by this Conversion.
		/// </summary>
		public string[] InputTypes
		{
			get 
			{
				return (string[])inputtypes.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Converts the specified data.
		/// </summary>
		/// <param name="DataType">Type of data to convert (must be one of the types specified in InputTypes[])</param>
		/// <param name="InputData">Input data object</param>
		/// <param name="OutputType">Output data type [will be set to type of the resulting object - may be custom data type]</param>
		/// <returns>Converted data object [or null if input parameters not understood]</returns>
		public object Convert(string DataType, object InputData, ref string OutputType)
		{
			// InputData must be an XmlElement once the type matches, or the casts below throw
			// InvalidCastException.
			if (DataType != "REPORT_READY_TAG_VALUE")
			{
				return null;
			}
			// Only entries whose StorageType attribute is present and exactly "String"
			// (case-sensitive) are converted; any other entry yields null, so other conversions
			// can take it.
			if ((((XmlElement) InputData).Attributes.GetNamedItem("StorageType") == null) || (((XmlElement) InputData).Attributes.GetNamedItem("StorageType").Value != "String"))
			{
				return null;
			}

		
			// The item is created in the input's own document so it can be appended there without
			// importing; it is not yet attached to any parent.
			XmlElement output = ((XmlElement) InputData).OwnerDocument.CreateElement("XML_REPORT_ITEM");
			// A Name attribute is required on accepted entries; its value is copied unchanged.
			output.SetAttribute("Name", ((XmlElement) InputData).Attributes.GetNamedItem("Name").Value);
			// Only the text content is carried over, so child markup and other attributes are
			// dropped.
			output.InnerText = ((XmlElement) InputData).InnerText;
			OutputType = "XML_REPORT_ITEM";
			return output;
		}

		#endregion
		#region IPlugin Members

		/// <summary>
		/// Returns the simple name of this plugin.
		/// </summary>
		public string DisplayName
		{
			// The second argument is the fallback text used when no localized entry exists for the
			// key.
			get {return this.framework.GetLocalizedString("TULP2G.Conversion.TagValue.DisplayName", "TagValue data conversion");}
		}

		/// <summary>
		/// Returns array of settings that can be customized for this plugin.
		/// </summary>
		public Option[] Settings
		{
			get {return null;}
		}

		/// <summary>
		/// Initializes this plugin.
		/// </summary>
		public void Initialize()
		{
			// Called before any type or progress query; calling it again replaces the lists and
			// resets progress.
			inputtypes = new ArrayList(1);
			inputtypes.Add("REPORT_READY_TAG_VALUE");
			outputtypes = new ArrayList(1);
			outputtypes.Add("XML_REPORT");
			progress = new Progress();	
		}

		/// <summary>
		/// Sets this plugin's reference to the framework.
		/// </summary>
		public IFrameworkFacade Framework
		{
			set {this.framework = value;}
		}

		/// <summary>
		/// Returns this plugin's current progress.
		/// </summary>
		public Progress CurrentProgress
		{
			get {return this.progress;}
		}

		/// <summary>
		/// No settings - no form to display
		/// </summary>
		public void DisplaySettings()
		{
		}

		/// <summary>
		/// No settings - no form to display
		/// </summary>
		public bool CloseSettings(DialogResult dialogResult)
		{
			// With no settings form, closing always succeeds whatever the dialog result.
			return true;
		}
		#endregion
	}
}
