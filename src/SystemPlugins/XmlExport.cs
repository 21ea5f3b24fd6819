using System;
using TULP2G.Output;

namespace TULP2G.SystemPlugins
{
	/// <summary>
	/// The default XML exporter plug-in.
	/// </summary>
	[Plugin(PluginTypes.Export, true)]
	public class XmlExport : IExportPlugin
	{
		/// <summary>
		/// the framework access interface.
		/// </summary>
		private IFrameworkFacade framework;

		/// <summary>
		/// the export plug-in progress.
		/// </summary>
		private Progress progress;

		/// <summary>
		/// Creates a new instance of <c>XmlExport</c>.
		/// </summary>
		public XmlExport()
		{
		}
		
		/// <summary>
		/// Exports a case to the specified file as XML file.
		/// </summary>
		/// <param name="Filename">
		/// The filename to store the result to.
		/// </param>
		/// <param name="CaseToExport">
		/// The case to be exported.
		/// </param>
		/// <param name="ConversionPlugins">
		/// The conversion plug-ins that have been used on item data.
		/// </param>
		public void Export(string Filename, ICase CaseToExport,
			IConversionPlugin[] ConversionPlugins)
		{
			// Bad arguments are rejected before progress is touched or the file is created.
			if ((Filename == null) || (Filename.Length == 0)
				|| (CaseToExport == null))
				throw new FrameworkException(
					"SystemPlugins.XmlExport.ParamError",
					"No valid parameters were used to call this method.");

			// One step per case item, one per investigation and one for finishing. Items inside
			// investigations do not advance progress. For example, 3 case items and 2
			// investigations give 6 steps.
			ProgressInit(1 + CaseToExport.Investigations.Count
				+ CaseToExport.CaseItems.Count, "Initializing export.");

			// The writer creates the file, or overwrites it if it already exists.
			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(
				Filename, System.Text.Encoding.UTF8);

			// The writer is closed however the export ends, so a failed export leaves no file
			// locked.
			try
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("Case");
				writer.WriteAttributeString("Name", CaseToExport.Name);
				writer.WriteAttributeString("Creator", CaseToExport.Creator);
				// Dates are written as Windows file times, in 100-nanosecond ticks since 1601 UTC, as
				// a decimal number. The local DateTime is converted to UTC first.
				writer.WriteAttributeString("DateCreated",
					CaseToExport.DateCreated.ToFileTimeUtc().ToString());
				writer.WriteAttributeString("DateModified",
					CaseToExport.DateModified.ToFileTimeUtc().ToString());
				// Hashes are stored as Base64 text of the raw hash bytes.
				writer.WriteAttributeString("MD5",
					Convert.ToBase64String(CaseToExport.MD5Hash));
				writer.WriteAttributeString("SHA1",
					Convert.ToBase64String(CaseToExport.SHA1Hash));
				// Empty notes produce no Notes element at all.
				if (0 < CaseToExport.Notes.Length)
					writer.WriteElementString("Notes", CaseToExport.Notes);

				// Case-level items are written directly under Case, before any Investigation element,
				// so readers meet them first.
				foreach (IInvItem itm in CaseToExport.CaseItems)
				{
					ProgressNext("Writing item \"" + itm.Name + "\".");
					WriteItem(writer, itm);
				}

				{
					foreach (IInvestigation inv in CaseToExport.Investigations)
					{
						ProgressNext("Writing investigation \"" + inv.Name + "\".");

						writer.WriteStartElement("Investigation");
						writer.WriteAttributeString("Name", inv.Name);
						writer.WriteAttributeString("Investigator", inv.Investigator);
						writer.WriteAttributeString("DateCreated",
							inv.DateCreated.ToFileTimeUtc().ToString());
						writer.WriteAttributeString("MD5",
							Convert.ToBase64String(inv.MD5Hash));
						writer.WriteAttributeString("SHA1",
							Convert.ToBase64String(inv.SHA1Hash));
						if (0 < inv.Notes.Length)
							writer.WriteElementString("Notes", inv.Notes);

						foreach (IInvItem itm in inv.InvItems)
						{
							WriteItem(writer, itm);
						}
					
						writer.WriteEndElement();
					}
				}

				ProgressNext("Finishing export.");

				// Closes the Case element; every Investigation and Item element was closed inside its
				// own loop.
				writer.WriteEndElement();
				writer.WriteEndDocument();
				// Flush before Close so all buffered output reaches the file.
				writer.Flush();
			}
			finally
			{
				writer.Close();
			}

			ProgressFinish("Finished.");
		}

		/// <summary>
		/// Writes an item to the specified XML Writer.
		/// </summary>
		/// <param name="writer">
		/// The XML Writer to write the item to.
		/// </param>
		/// <param name="itm">
		/// The item to write.
		/// </param>
		private void WriteItem(System.Xml.XmlWriter writer, IInvItem itm)
		{
			// All attributes must be written before the CDATA content, because attributes cannot
			// follow element content.
			writer.WriteStartElement("Item");
			writer.WriteAttributeString("Name", itm.Name);
			writer.WriteAttributeString("DateCreated",
				itm.DateCreated.ToFileTimeUtc().ToString());
			writer.WriteAttributeString("DataType", itm.DataType);
			writer.WriteAttributeString("StorageType", itm.StorageType.ToString());
			writer.WriteAttributeString("ItemType", itm.ItemType.ToString());
			writer.WriteAttributeString("MD5",
				Convert.ToBase64String(itm.MD5Hash));
			writer.WriteAttributeString("SHA1",
				Convert.ToBase64String(itm.SHA1Hash));
			// Only error items get ErrorClass and ErrorSeverity. The cast assumes an item of type
			// Error always implements IInvErrorItem.
			if (ItemTypes.Error == itm.ItemType)
			{
				IInvErrorItem errItm = (IInvErrorItem)itm;
				writer.WriteAttributeString("ErrorClass", errItm.Class.ToString());
				writer.WriteAttributeString("ErrorSeverity",
					errItm.Severity.ToString());
			}

			// Item content goes into a CDATA section, so markup characters in it are kept as they
			// are, without escaping. A "]]>" in it ends one section after its "]]" and starts the
			// next with its ">".
			string[] parts = itm.StringContent.Split(new string[] { "]]>" }, StringSplitOptions.None);
			for (int i = 0; i < parts.Length; i++)
				writer.WriteCData((i == 0 ? "" : ">") + parts[i] + (i == parts.Length - 1 ? "" : "]]"));

			writer.WriteEndElement();
		}

		#region Plug-in interface implementation.
		/// <summary>
		/// Initializes the progress for the plug-in.
		/// </summary>
		/// <param name="MaxSteps">
		/// Maximum steps to be executed.
		/// </param>
		/// <param name="Status">
		/// The current status (in a human readable format).
		/// </param>
		private void ProgressInit(int MaxSteps, string Status)
		{
			// progress is created only in Initialize, so Initialize must run before Export.
			progress.MaxSteps = MaxSteps;
			progress.CurrentStep = 0;
			progress.SetStatusMessage("SystemPlugins.XmlExport.ProgressInit",
				Status);
		}

		/// <summary>
		/// "Goes to" the next step in progress.
		/// </summary>
		/// <param name="Status">
		/// The current status (in a human readable format).
		/// </param>
		private void ProgressNext(string Status)
		{
			progress.CurrentStep++;
			progress.SetStatusMessage("SystemPlugins.XmlExport.ProgressNext",
				Status);
		}

		/// <summary>
		/// Sets the progress to the last step.
		/// </summary>
		/// <param name="Status">
		/// The current status (in a human readable format).
		/// </param>
		private void ProgressFinish(string Status)
		{
			// Jumps straight to the last step, whatever count was reached.
			progress.CurrentStep = progress.MaxSteps;
			progress.SetStatusMessage("SystemPlugins.XmlExport.ProgressFinish",
				Status);
		}

		/// <summary>
		/// Resets the export plug-in.
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// Tells the framework the current extension of the filename.
		/// </summary>
		/// <remarks>
		/// This could be displayed as default file type in a file dialog. But
		/// this can also be ignored by the framework or the host application.
		/// </remarks>
		/// <value>The current extension - tells the GUI what "usual" filetypes
		/// to use.</value>
		public string CurrentExtension
		{
			get
			{
				// Filter pairs of description and pattern, separated by '|', as a file dialog
				// expects.
				return "Case files (*.xml)|*.xml|All files (*.*)|*.*";
			}
		}

		/// <summary>
		/// The name of the plug-in displayed e.g. in the GUI.
		/// </summary>
		/// <value>The plugin's friendly name.</value>
		public string DisplayName
		{
			get
			{
				return "Default XML Export Plug-in";
			}
		}

		/// <summary>
		/// Returns the settings supported by this plugin.
		/// </summary>
		/// <value>The settings.</value>
		public Option[] Settings
		{
			get
			{
				// This plug-in has no settings, and assigned settings are ignored.
				return null;
			}
			set
			{
			}
		}

		/// <summary>
		/// The host application calls this method to initialize the plug-in.
		/// </summary>
		public void Initialize()
		{
			this.progress = new Progress();
		}

		/// <summary>
		/// This method is called by the framework, setting the host
		/// application's FrameworkFacade.
		/// </summary>
		/// <value>The framework facade.</value>
		public IFrameworkFacade Framework
		{
			set
			{
				this.framework = value;
			}
		}
		
		/// <summary>
		/// Returns the current progress of the plugin.
		/// </summary>
		/// <value>The current progress.</value>
		public Progress CurrentProgress
		{
			get
			{
				return this.progress;
			}
		}
		#endregion

		#region IPlugin settings implementation
		/// <summary>
		/// Displays and allows the configuration of the settings this plug-in
		/// provides using the <see cref="Settings"/> property.
		/// </summary>
		public void DisplaySettings()
		{
		}

		/// <summary>
		/// Checks the given dialog result, if settings are valid, and sets the
		/// settings correspondingly.
		/// </summary>
		/// <param name="dialogResult">
		/// The result of the dialog the user has changed the settings in.
		/// </param>
		/// <returns>
		/// <c>true</c> if the settings are whether all valid or the user has
		/// aborted the settings dialog and they are also left unchanged,
		/// otherwise <c>false</c>.
		/// </returns>
		public bool CloseSettings(System.Windows.Forms.DialogResult dialogResult)
		{
			// With no settings to check, the dialog result is always accepted.
			return true;
		}
#endregion
	}
}
