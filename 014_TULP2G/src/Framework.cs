using System;
using System.Collections;
using System.Configuration;
using System.Windows.Forms;
using System.Xml;
using TULP2G.Output;

namespace TULP2G
{
	/// <summary>
	/// The host: settings, plug-ins, the current case and the texts of the user interface. The
	/// plug-ins see it as their framework facade.
	/// </summary>
	public class Framework : IFrameworkFacade
	{
		private static Framework framework;

		private Hashtable settings = new Hashtable();
		private string currentErrorText = "";
		private PluginLoader pluginLoader;
		private Case currentCase = new Case();
		private Investigation currentInvestigation;

		/// <summary>
		/// Reads the settings from the program's config file (appSettings).
		/// </summary>
		private Framework()
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(Framework).Assembly.Location);
			foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
				settings[setting.Key] = setting.Value;
		}

		/// <summary>
		/// Returns the framework, made with its settings and plug-ins on the first call.
		/// </summary>
		public static Framework GetFramework()
		{
			if (framework == null)
			{
				framework = new Framework();
				framework.pluginLoader = new PluginLoader(framework, typeof(Framework).Assembly);
			}
			return framework;
		}

		public Hashtable Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// The error lines of the running job, shown by the progress window.
		/// </summary>
		public string CurrentErrorText
		{
			get { return currentErrorText; }
			set { currentErrorText = value; }
		}

		public PluginLoader PluginLoader
		{
			get { return pluginLoader; }
		}

		public Case CurrentCase
		{
			get { return currentCase; }
		}

		#region Investigations and the report
		/// <summary>
		/// Adds a new investigation to the case; the items created from now on go into it.
		/// </summary>
		public Investigation StartInvestigation(string name, string investigator)
		{
			currentInvestigation = new Investigation(name, investigator);
			currentCase.AddInvestigation(currentInvestigation);
			return currentInvestigation;
		}

		/// <summary>
		/// Locks the running investigation; items created from now on go into the case.
		/// </summary>
		public void EndInvestigation()
		{
			currentInvestigation.Lock();
			currentInvestigation = null;
		}

		/// <summary>
		/// Returns the locked investigations, or those of them at the given positions.
		/// </summary>
		/// <param name="selected">Positions in the list of locked investigations; null for all.</param>
		public ArrayList GetLockedInvestigations(int[] selected)
		{
			ArrayList locked = new ArrayList();
			foreach (Investigation inv in currentCase.Investigations)
			{
				if (inv.isLocked)
					locked.Add(inv);
			}
			if (selected == null)
				return locked;
			ArrayList result = new ArrayList();
			foreach (int i in selected)
				result.Add(locked[i]);
			return result;
		}

		/// <summary>
		/// Converts every item of the investigations with the first plug-in, in the given order,
		/// that takes its data type and returns a result, into one XML_REPORT document. The
		/// document becomes the case item "Report", in place of an earlier one.
		/// </summary>
		public void CreateReport(IConversionPlugin[] conversionPlugins, ICollection investigations)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement report = doc.CreateElement("XML_REPORT");
			doc.AppendChild(report);
			foreach (IInvestigation inv in investigations)
			{
				foreach (IInvItem itm in inv.InvItems)
				{
					XmlElement input = doc.CreateElement("Item");
					input.SetAttribute("Name", itm.Name);
					input.SetAttribute("DataType", itm.DataType);
					input.SetAttribute("StorageType", itm.StorageType.ToString());
					input.SetAttribute("ItemType", itm.ItemType.ToString());
					input.AppendChild(doc.CreateCDataSection(itm.StringContent));
					foreach (IConversionPlugin plugin in conversionPlugins)
					{
						if (Array.IndexOf(plugin.InputTypes, itm.DataType) < 0)
							continue;
						string outputType = "XML_REPORT_ITEM";
						object output;
						try
						{
							output = plugin.Convert(itm.DataType, input, ref outputType);
						}
						catch (FrameworkException ex)
						{
							CreateErrorItem(ex.Name, ex.Message, ex.Class, ex.Severity);
							break;
						}
						if (output != null)
						{
							report.AppendChild(doc.ImportNode((XmlNode)output, true));
							break;
						}
					}
				}
			}
			currentCase.RemoveItems("Report");
			currentCase.AddItem(new InvItem("Report", doc.OuterXml, "XML_REPORT", StorageTypes.String, ItemTypes.Data));
		}
		#endregion

		#region IFrameworkFacade
		private void AddItem(IInvItem item)
		{
			if (currentInvestigation != null)
				currentInvestigation.Add(item);
			else
				currentCase.AddItem(item);
		}

		public void CreateItem(string name, string content, string dataType, StorageTypes storageType, ItemTypes itemType)
		{
			AddItem(new InvItem(name, content, dataType, storageType, itemType));
		}

		public void CreateItem(string name, byte[] content, string dataType, StorageTypes storageType, ItemTypes itemType)
		{
			AddItem(new InvItem(name, content, dataType, storageType, itemType));
		}

		public void CreateErrorItem(string name, string message, ErrorClass errorClass, ErrorSeverity severity)
		{
			AddItem(new InvErrorItem(name, message, errorClass, severity));
			lock (this)
			{
				currentErrorText += severity + " (" + errorClass + "): " + message + Environment.NewLine;
			}
		}

		public string GetLocalizedString(string key, string defaultText)
		{
			return defaultText;
		}
		#endregion

		#region Help and localization
		/// <summary>
		/// Sets the texts and tool tips of a form and its controls from the keys under the prefix.
		/// </summary>
		public void SetLocalizedText(Form form, ToolTip toolTip, string prefix)
		{
		}

		/// <summary>
		/// Shows the help of a form's control, else of the form.
		/// </summary>
		public void LaunchHelp(Form form, string helpName, string controlName, bool standalone)
		{
		}
		#endregion
	}
}
