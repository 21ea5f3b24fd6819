using System;
using System.Collections;
using System.Configuration;
using System.IO;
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
		/// The texts of the language file by key.
		/// </summary>
		private Hashtable language = new Hashtable();
		/// <summary>
		/// Every key met so far, with its text and its LanguageElementType.
		/// </summary>
		private SortedList keysMet = new SortedList();
		private XmlDocument help;

		/// <summary>
		/// Records the program's folder as its plug-in folder in the registry, reads the settings
		/// from the program's config file (appSettings) and loads the language file that the
		/// setting "languagefile" names.
		/// </summary>
		private Framework()
		{
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\DRADENOR\TULP2G").SetValue(
				"PluginDirectory", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
			Configuration config = ConfigurationManager.OpenExeConfiguration(
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(Framework).Assembly.Location)));
			foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
				settings[setting.Key] = setting.Value;
			if (settings["languagefile"] != null)
				LoadLanguage(DataFile("languagefile"));
		}

		/// <summary>
		/// The path of the data file a setting names, relative to the program's folder.
		/// </summary>
		private string DataFile(string setting)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)settings[setting]);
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
		/// document becomes the case item "Report", in place of an earlier one. The plug-ins make
		/// their elements in the document of the Item they are given. A plug-in that fails on an
		/// item gives an error item instead.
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
						catch (Exception ex)
						{
							CreateErrorItem("TULP2G.Framework.ConversionError", itm.Name + ": " + ex.Message, ErrorClass.Unknown, ErrorSeverity.Exception);
							break;
						}
						if (output != null)
						{
							report.AppendChild((XmlNode)output);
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
			message = Localize(name, message, LanguageElementType.ErrorMessage);
			AddItem(new InvErrorItem(name, message, errorClass, severity));
			lock (this)
			{
				currentErrorText += severity + " (" + errorClass + "): " + message + Environment.NewLine;
			}
		}

		public string GetLocalizedString(string key, string defaultText)
		{
			return Localize(key, defaultText, LanguageElementType.ControlText);
		}
		#endregion

		#region Help and localization
		/// <summary>
		/// Returns the text of the language file for the key, else the given text, and records the
		/// key with the text returned.
		/// </summary>
		private string Localize(string key, string text, LanguageElementType type)
		{
			if (key == null || key.Length == 0)
				return text;
			lock (keysMet)
			{
				if (language.ContainsKey(key))
					text = (string)language[key];
				keysMet[key] = new object[] { text, type };
			}
			return text;
		}

		/// <summary>
		/// Loads a language file: Entry elements with a Key attribute and the text.
		/// </summary>
		public void LoadLanguage(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			language.Clear();
			foreach (XmlElement entry in doc.DocumentElement.SelectNodes("Entry"))
				language[entry.GetAttribute("Key")] = entry.InnerText;
		}

		/// <summary>
		/// Writes every key met so far with its text and type as a language file.
		/// </summary>
		public void WriteLanguageFile(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement("Language");
			doc.AppendChild(root);
			lock (keysMet)
			{
				foreach (DictionaryEntry met in keysMet)
				{
					XmlElement entry = doc.CreateElement("Entry");
					entry.SetAttribute("Key", (string)met.Key);
					entry.SetAttribute("Type", ((object[])met.Value)[1].ToString());
					entry.InnerText = (string)((object[])met.Value)[0];
					root.AppendChild(entry);
				}
			}
			doc.Save(file);
		}

		/// <summary>
		/// Sets the text of the form (key: the prefix) and the text (prefix.Name) and tool tip
		/// (prefix.Name.ToolTip) of each of its controls, nested ones too, from the language file.
		/// A text without a key stays as it is. Text and list boxes hold the user's data, not
		/// texts of the program.
		/// </summary>
		public void SetLocalizedText(Form form, ToolTip toolTip, string prefix)
		{
			form.Text = Localize(prefix, form.Text, LanguageElementType.ControlText);
			SetLocalizedText(form.Controls, toolTip, prefix);
		}

		private void SetLocalizedText(Control.ControlCollection controls, ToolTip toolTip, string prefix)
		{
			foreach (Control c in controls)
			{
				if (c.Name.Length == 0)
					continue;
				string key = prefix + "." + c.Name;
				if (c.Text.Length > 0 && !(c is TextBoxBase) && !(c is ListControl))
					c.Text = Localize(key, c.Text, LanguageElementType.ControlText);
				string tip = toolTip.GetToolTip(c);
				if (tip.Length > 0 || language.ContainsKey(key + ".ToolTip"))
					toolTip.SetToolTip(c, Localize(key + ".ToolTip", tip, LanguageElementType.ControlText));
				SetLocalizedText(c.Controls, toolTip, prefix);
			}
		}

		/// <summary>
		/// Shows, in a window the form owns, the help text of the form's control, else of the
		/// form, from the help file that the setting "helpfile" names: Topic elements with the
		/// form's help name in Form and, for a control, its name in Control.
		/// </summary>
		public void LaunchHelp(Form form, string helpName, string controlName, bool standalone)
		{
			if (help == null)
			{
				help = new XmlDocument();
				help.Load(DataFile("helpfile"));
			}
			string text = null;
			foreach (XmlElement topic in help.DocumentElement.SelectNodes("Topic"))
			{
				if (topic.GetAttribute("Form") != helpName)
					continue;
				if (controlName != null && topic.GetAttribute("Control") == controlName)
				{
					text = topic.InnerText;
					break;
				}
				if (!topic.HasAttribute("Control"))
					text = topic.InnerText;
			}
			if (text == null)
				text = GetLocalizedString("GUI.Help.NoHelp", "There is no help for this part of the program.");

			Form window = new Form();
			TextBox box = new TextBox();
			box.Multiline = true;
			box.ReadOnly = true;
			box.WordWrap = true;
			box.Dock = DockStyle.Fill;
			box.Text = text.Trim();
			window.Controls.Add(box);
			window.Name = "HelpWindow";
			window.Text = GetLocalizedString("GUI.Help.Title", "Help") + " - " + form.Text;
			window.ClientSize = new System.Drawing.Size(360, 200);
			window.StartPosition = FormStartPosition.CenterParent;
			window.Show(form);
		}
		#endregion
	}
}
