using System;
using System.Windows.Forms;
using System.Xml;
using TULP2G;
using TULP2G.Output;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TULP2G.Tests
{
	/// <summary>
	/// A plug-in base with a Plugin attribute that the loader must skip, being abstract.
	/// </summary>
	[Plugin(PluginTypes.Conversion)]
	public abstract class TestPluginBase : IConversionPlugin
	{
		private Progress progress = new Progress();
		public Option[] Options;
		public bool Accept = true;

		public virtual string DisplayName { get { return GetType().Name; } }
		public Option[] Settings { get { return Options; } }
		public Progress CurrentProgress { get { return progress; } }
		public void Initialize() { }
		public IFrameworkFacade Framework { set { } }
		public void Reset() { }
		public void DisplaySettings() { }
		public bool CloseSettings(DialogResult dialogResult) { return Accept; }
		public string[] InputTypes { get { return new string[] { "REPORT_READY_TAG_VALUE" }; } }
		public string[] OutputTypes { get { return new string[] { "XML_REPORT" }; } }
		public abstract object Convert(string DataType, object InputData, ref string OutputType);
	}

	/// <summary>
	/// A conversion plug-in for the same input type as TagValue, marking what it converted.
	/// </summary>
	[Plugin(PluginTypes.Conversion)]
	public class MarkingConversion : TestPluginBase
	{
		public override object Convert(string DataType, object InputData, ref string OutputType)
		{
			XmlElement output = ((XmlElement)InputData).OwnerDocument.CreateElement("XML_REPORT_ITEM");
			output.SetAttribute("Name", "marked");
			return output;
		}
	}

	/// <summary>
	/// A conversion plug-in that understands nothing.
	/// </summary>
	public class RefusingConversion : TestPluginBase
	{
		public override object Convert(string DataType, object InputData, ref string OutputType)
		{
			return null;
		}
	}

	/// <summary>
	/// A conversion plug-in that fails on every item.
	/// </summary>
	public class FailingConversion : TestPluginBase
	{
		public override object Convert(string DataType, object InputData, ref string OutputType)
		{
			throw new InvalidCastException("broken");
		}
	}
}
