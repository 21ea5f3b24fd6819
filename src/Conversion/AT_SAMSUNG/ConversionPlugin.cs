using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TULP2G.Output;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decodes the items of the Samsung AT protocol plug-in; the phone's files are written to the
	/// folder of its settings.
	/// </summary>
	[Plugin(PluginTypes.Conversion, false)]
	public class ConversionPlugin : IConversionPlugin
	{
		private IFrameworkFacade framework;
		private Progress progress;
		private Option[] options;
		private ArrayList inputTypes = new ArrayList();
		private ArrayList outputTypes = new ArrayList();

		#region IConversionPlugin Members
		public string[] InputTypes
		{
			get { return (string[])inputTypes.ToArray(typeof(string)); }
		}

		public string[] OutputTypes
		{
			get { return (string[])outputTypes.ToArray(typeof(string)); }
		}

		/// <summary>
		/// Converts an Item element of data type SAMSUNGAT with Convert; null for another data
		/// type or a name Convert does not know.
		/// </summary>
		public object Convert(string DataType, object InputData, ref string OutputType)
		{
			if (!DataType.Equals(inputTypes[0]))
				return null;
			Directory.CreateDirectory((string)options[1].EnteredValue);
			object outputData;
			if (!new Convert(this).ConvertData(InputData, ref OutputType, out outputData))
				return null;
			OutputType = "XML_REPORT_ITEM";
			return outputData;
		}
		#endregion

		#region IPlugin Members
		public string DisplayName
		{
			get { return framework.GetLocalizedString("TULP2G.Conversion.AT_SAMSUNG", "Samsung AT phone data conversion"); }
		}

		/// <summary>
		/// [0] Browse for the folder, [1] the folder the phone's files are written to.
		/// </summary>
		public Option[] Settings
		{
			get { return options; }
		}

		public Progress CurrentProgress
		{
			get { return progress; }
		}

		public void Initialize()
		{
			progress = new Progress();
			inputTypes.Add("SAMSUNGAT");
			outputTypes.Add("XML_REPORT_ITEM");
			options = new Option[] {
				new Option(framework.GetLocalizedString("Conversion.AT_SAMSUNG.Options.Browse", "Browse..."), OptionType.BUTTON, null, new ControlHandler(Browse)),
				new Option(framework.GetLocalizedString("Conversion.AT_SAMSUNG.Options.Folder", "Folder for the phone's files"), OptionType.TEXT, "SamsungFiles", null)
			};
		}

		/// <summary>
		/// Chooses the folder for the phone's files.
		/// </summary>
		private bool Browse()
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.SelectedPath = (string)options[1].EnteredValue;
			if (DialogResult.OK == dlg.ShowDialog())
				options[1].EnteredValue = dlg.SelectedPath;
			return false;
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
