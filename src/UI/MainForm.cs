/*
 * Keeps the current case's name, creator and notes in step with three text boxes, and fills the
 * protocol, communication and export lists from the plug-in loader. A run starts an investigation,
 * hands the communication plug-in to the protocol plug-in, runs the protocol on a worker thread
 * under a modal progress window, then ends the investigation. An export first builds a report with
 * the chosen conversion plug-ins from the investigations picked in the investigations dialog, then
 * runs the export plug-in the same way. Both jobs go through RunWithProgress, which holds the UI
 * thread in the progress dialog until it closes.
 */
#region Using Directives
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TULP2G.Input;
using TULP2G.Output;
#endregion

namespace TULP2G.UI {
	/// <summary>
	/// The main window: the case, running a protocol plug-in into a new investigation, and
	/// exporting the case with the chosen conversion plug-ins.
	/// </summary>
	public class MainForm : HelpForm {
		#region Form Controls
		private System.Windows.Forms.GroupBox GroupCase;
		private System.Windows.Forms.Label LabelCaseName;
		private System.Windows.Forms.TextBox TextCaseName;
		private System.Windows.Forms.Label LabelCreator;
		private System.Windows.Forms.TextBox TextCreator;
		private System.Windows.Forms.Label LabelNotes;
		private System.Windows.Forms.TextBox TextNotes;
		private System.Windows.Forms.GroupBox GroupRun;
		private System.Windows.Forms.Label LabelInvestigation;
		private System.Windows.Forms.TextBox TextInvestigation;
		private System.Windows.Forms.Label LabelProtocol;
		private System.Windows.Forms.ComboBox ComboProtocol;
		private System.Windows.Forms.Button ButtonProtocolSettings;
		private System.Windows.Forms.Label LabelCommunication;
		private System.Windows.Forms.ComboBox ComboCommunication;
		private System.Windows.Forms.Button ButtonCommunicationSettings;
		private System.Windows.Forms.Button ButtonRun;
		private System.Windows.Forms.Label LabelInvestigations;
		private System.Windows.Forms.ListBox ListInvestigations;
		private System.Windows.Forms.GroupBox GroupExport;
		private System.Windows.Forms.Button ButtonConversion;
		private System.Windows.Forms.Button ButtonConversionSettings;
		private System.Windows.Forms.Button ButtonInvestigations;
		private System.Windows.Forms.Label LabelExport;
		private System.Windows.Forms.ComboBox ComboExport;
		private System.Windows.Forms.Button ButtonExport;
		private System.Windows.Forms.ToolTip tt;
		#endregion
		
		/// <summary>
		/// The chosen conversion plug-ins (TULP2G.Plugin), in priority order.
		/// </summary>
		private ArrayList _conversionList = new ArrayList();
		
		public MainForm() {
			InitializeComponent();
			Framework fw = Framework.GetFramework();
			FillList(ComboProtocol, PluginTypes.Protocol);
			FillList(ComboCommunication, PluginTypes.Communication);
			FillList(ComboExport, PluginTypes.Export);
			// Called by hand because with no protocol plug-ins FillList selects nothing and no
			// SelectedIndexChanged fires; with a null selection the handler disables the
			// communication controls.
			ComboProtocol_SelectedIndexChanged(null, null);
			
			TextCaseName.Text = fw.CurrentCase.Name;
			TextCreator.Text = fw.CurrentCase.Creator;
			TextNotes.Text = fw.CurrentCase.Notes;
			
			this.tt = new ToolTip();
			fw.SetLocalizedText(this, this.tt, "GUI.MainForm");
			this.HelpName = this.Name;
		}
		
		/// <summary>
		/// Starts the form for Localization
		/// </summary>
		/// <param name="Runmode"></param>
		public MainForm(string Runmode) {
			InitializeComponent();
			
			// Only "localize" does more than build the controls; the plug-in lists and case fields
			// stay empty, and any other run mode gets no tooltip or localized text.
			switch (Runmode) {
				case "localize":
					tt = new ToolTip();
					Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.MainForm");
					break;
			}
		}
		
		/// <summary>
		/// Lists the plug-ins of a kind, the default one chosen, else the first.
		/// </summary>
		private void FillList(ComboBox Combo, PluginTypes Type) {
			foreach (Plugin p in Framework.GetFramework().PluginLoader.GetPlugins(new PluginTypes[]{Type})) {
				Combo.Items.Add(p);
				// The first plug-in is taken while nothing is selected, and a default one
				// overrides it: for A, B (default), C the choice goes A, then B, and stays B; with
				// several defaults the last wins.
				if (p.IsDefault || Combo.SelectedIndex == -1) {
					Combo.SelectedItem = p;
				}
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.GroupCase = new System.Windows.Forms.GroupBox();
			this.LabelCaseName = new System.Windows.Forms.Label();
			this.TextCaseName = new System.Windows.Forms.TextBox();
			this.LabelCreator = new System.Windows.Forms.Label();
			this.TextCreator = new System.Windows.Forms.TextBox();
			this.LabelNotes = new System.Windows.Forms.Label();
			this.TextNotes = new System.Windows.Forms.TextBox();
			this.GroupRun = new System.Windows.Forms.GroupBox();
			this.LabelInvestigation = new System.Windows.Forms.Label();
			this.TextInvestigation = new System.Windows.Forms.TextBox();
			this.LabelProtocol = new System.Windows.Forms.Label();
			this.ComboProtocol = new System.Windows.Forms.ComboBox();
			this.ButtonProtocolSettings = new System.Windows.Forms.Button();
			this.LabelCommunication = new System.Windows.Forms.Label();
			this.ComboCommunication = new System.Windows.Forms.ComboBox();
			this.ButtonCommunicationSettings = new System.Windows.Forms.Button();
			this.ButtonRun = new System.Windows.Forms.Button();
			this.LabelInvestigations = new System.Windows.Forms.Label();
			this.ListInvestigations = new System.Windows.Forms.ListBox();
			this.GroupExport = new System.Windows.Forms.GroupBox();
			this.ButtonConversion = new System.Windows.Forms.Button();
			this.ButtonConversionSettings = new System.Windows.Forms.Button();
			this.ButtonInvestigations = new System.Windows.Forms.Button();
			this.LabelExport = new System.Windows.Forms.Label();
			this.ComboExport = new System.Windows.Forms.ComboBox();
			this.ButtonExport = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// GroupCase
			// 
			this.GroupCase.Controls.AddRange(new Control[] {
				this.LabelCaseName, this.TextCaseName, this.LabelCreator, this.TextCreator, this.LabelNotes, this.TextNotes});
			this.GroupCase.Location = new System.Drawing.Point(8, 8);
			this.GroupCase.Name = "GroupCase";
			this.GroupCase.Size = new System.Drawing.Size(464, 132);
			this.GroupCase.Text = "Case";
			this.LabelCaseName.Location = new System.Drawing.Point(8, 24);
			this.LabelCaseName.Name = "LabelCaseName";
			this.LabelCaseName.Size = new System.Drawing.Size(96, 16);
			this.LabelCaseName.Text = "Name:";
			this.TextCaseName.Location = new System.Drawing.Point(112, 20);
			this.TextCaseName.Name = "TextCaseName";
			this.TextCaseName.Size = new System.Drawing.Size(340, 20);
			this.TextCaseName.TabIndex = 1;
			this.TextCaseName.TextChanged += new System.EventHandler(this.TextCase_TextChanged);
			this.LabelCreator.Location = new System.Drawing.Point(8, 52);
			this.LabelCreator.Name = "LabelCreator";
			this.LabelCreator.Size = new System.Drawing.Size(96, 16);
			this.LabelCreator.Text = "Creator:";
			this.TextCreator.Location = new System.Drawing.Point(112, 48);
			this.TextCreator.Name = "TextCreator";
			this.TextCreator.Size = new System.Drawing.Size(340, 20);
			this.TextCreator.TabIndex = 2;
			this.TextCreator.TextChanged += new System.EventHandler(this.TextCase_TextChanged);
			this.LabelNotes.Location = new System.Drawing.Point(8, 80);
			this.LabelNotes.Name = "LabelNotes";
			this.LabelNotes.Size = new System.Drawing.Size(96, 16);
			this.LabelNotes.Text = "Notes:";
			this.TextNotes.Location = new System.Drawing.Point(112, 76);
			this.TextNotes.Multiline = true;
			this.TextNotes.Name = "TextNotes";
			this.TextNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextNotes.Size = new System.Drawing.Size(340, 48);
			this.TextNotes.TabIndex = 3;
			this.TextNotes.TextChanged += new System.EventHandler(this.TextCase_TextChanged);
			// 
			// GroupRun
			// 
			this.GroupRun.Controls.AddRange(new Control[] {
				this.LabelInvestigation, this.TextInvestigation, this.LabelProtocol, this.ComboProtocol, this.ButtonProtocolSettings,
				this.LabelCommunication, this.ComboCommunication, this.ButtonCommunicationSettings, this.ButtonRun,
				this.LabelInvestigations, this.ListInvestigations});
			this.GroupRun.Location = new System.Drawing.Point(8, 148);
			this.GroupRun.Name = "GroupRun";
			this.GroupRun.Size = new System.Drawing.Size(464, 220);
			this.GroupRun.Text = "Acquisition";
			this.LabelInvestigation.Location = new System.Drawing.Point(8, 24);
			this.LabelInvestigation.Name = "LabelInvestigation";
			this.LabelInvestigation.Size = new System.Drawing.Size(96, 16);
			this.LabelInvestigation.Text = "Investigation:";
			this.TextInvestigation.Location = new System.Drawing.Point(112, 20);
			this.TextInvestigation.Name = "TextInvestigation";
			this.TextInvestigation.Size = new System.Drawing.Size(340, 20);
			this.TextInvestigation.TabIndex = 4;
			this.LabelProtocol.Location = new System.Drawing.Point(8, 52);
			this.LabelProtocol.Name = "LabelProtocol";
			this.LabelProtocol.Size = new System.Drawing.Size(96, 16);
			this.LabelProtocol.Text = "Protocol:";
			this.ComboProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboProtocol.Location = new System.Drawing.Point(112, 48);
			this.ComboProtocol.Name = "ComboProtocol";
			this.ComboProtocol.Size = new System.Drawing.Size(256, 21);
			this.ComboProtocol.TabIndex = 5;
			this.ComboProtocol.SelectedIndexChanged += new System.EventHandler(this.ComboProtocol_SelectedIndexChanged);
			this.ButtonProtocolSettings.Location = new System.Drawing.Point(376, 47);
			this.ButtonProtocolSettings.Name = "ButtonProtocolSettings";
			this.ButtonProtocolSettings.Size = new System.Drawing.Size(76, 23);
			this.ButtonProtocolSettings.TabIndex = 6;
			this.ButtonProtocolSettings.Text = "Settings...";
			this.ButtonProtocolSettings.Click += new System.EventHandler(this.ButtonSettings_Click);
			this.LabelCommunication.Location = new System.Drawing.Point(8, 80);
			this.LabelCommunication.Name = "LabelCommunication";
			this.LabelCommunication.Size = new System.Drawing.Size(96, 16);
			this.LabelCommunication.Text = "Communication:";
			this.ComboCommunication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboCommunication.Location = new System.Drawing.Point(112, 76);
			this.ComboCommunication.Name = "ComboCommunication";
			this.ComboCommunication.Size = new System.Drawing.Size(256, 21);
			this.ComboCommunication.TabIndex = 7;
			this.ButtonCommunicationSettings.Location = new System.Drawing.Point(376, 75);
			this.ButtonCommunicationSettings.Name = "ButtonCommunicationSettings";
			this.ButtonCommunicationSettings.Size = new System.Drawing.Size(76, 23);
			this.ButtonCommunicationSettings.TabIndex = 8;
			this.ButtonCommunicationSettings.Text = "Settings...";
			this.ButtonCommunicationSettings.Click += new System.EventHandler(this.ButtonSettings_Click);
			this.ButtonRun.Location = new System.Drawing.Point(376, 104);
			this.ButtonRun.Name = "ButtonRun";
			this.ButtonRun.Size = new System.Drawing.Size(76, 23);
			this.ButtonRun.TabIndex = 9;
			this.ButtonRun.Text = "&Run";
			this.ButtonRun.Click += new System.EventHandler(this.ButtonRun_Click);
			this.LabelInvestigations.Location = new System.Drawing.Point(8, 112);
			this.LabelInvestigations.Name = "LabelInvestigations";
			this.LabelInvestigations.Size = new System.Drawing.Size(96, 16);
			this.LabelInvestigations.Text = "Investigations:";
			this.ListInvestigations.Location = new System.Drawing.Point(112, 132);
			this.ListInvestigations.Name = "ListInvestigations";
			this.ListInvestigations.Size = new System.Drawing.Size(340, 80);
			this.ListInvestigations.TabIndex = 10;
			// 
			// GroupExport
			// 
			this.GroupExport.Controls.AddRange(new Control[] {
				this.ButtonConversion, this.ButtonConversionSettings, this.ButtonInvestigations, this.LabelExport, this.ComboExport, this.ButtonExport});
			this.GroupExport.Location = new System.Drawing.Point(8, 376);
			this.GroupExport.Name = "GroupExport";
			this.GroupExport.Size = new System.Drawing.Size(464, 88);
			this.GroupExport.Text = "Report and export";
			this.ButtonConversion.Location = new System.Drawing.Point(112, 20);
			this.ButtonConversion.Name = "ButtonConversion";
			this.ButtonConversion.Size = new System.Drawing.Size(140, 23);
			this.ButtonConversion.TabIndex = 11;
			this.ButtonConversion.Text = "&Conversion plug-ins...";
			this.ButtonConversion.Click += new System.EventHandler(this.ButtonConversion_Click);
			this.ButtonConversionSettings.Location = new System.Drawing.Point(256, 20);
			this.ButtonConversionSettings.Name = "ButtonConversionSettings";
			this.ButtonConversionSettings.Size = new System.Drawing.Size(76, 23);
			this.ButtonConversionSettings.TabIndex = 12;
			this.ButtonConversionSettings.Text = "Settings...";
			this.ButtonConversionSettings.Click += new System.EventHandler(this.ButtonConversionSettings_Click);
			this.ButtonInvestigations.Location = new System.Drawing.Point(340, 20);
			this.ButtonInvestigations.Name = "ButtonInvestigations";
			this.ButtonInvestigations.Size = new System.Drawing.Size(112, 23);
			this.ButtonInvestigations.TabIndex = 13;
			this.ButtonInvestigations.Text = "&Investigations...";
			this.ButtonInvestigations.Click += new System.EventHandler(this.ButtonInvestigations_Click);
			this.LabelExport.Location = new System.Drawing.Point(8, 56);
			this.LabelExport.Name = "LabelExport";
			this.LabelExport.Size = new System.Drawing.Size(96, 16);
			this.LabelExport.Text = "Export:";
			this.ComboExport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboExport.Location = new System.Drawing.Point(112, 52);
			this.ComboExport.Name = "ComboExport";
			this.ComboExport.Size = new System.Drawing.Size(256, 21);
			this.ComboExport.TabIndex = 14;
			this.ButtonExport.Location = new System.Drawing.Point(376, 51);
			this.ButtonExport.Name = "ButtonExport";
			this.ButtonExport.Size = new System.Drawing.Size(76, 23);
			this.ButtonExport.TabIndex = 15;
			this.ButtonExport.Text = "&Export...";
			this.ButtonExport.Click += new System.EventHandler(this.ButtonExport_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 472);
			this.Controls.Add(this.GroupCase);
			this.Controls.Add(this.GroupRun);
			this.Controls.Add(this.GroupExport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TULP2G";
			this.ResumeLayout(false);
		}
		#endregion
		
		private void TextCase_TextChanged(object sender, EventArgs e) {
			Case c = Framework.GetFramework().CurrentCase;
			c.Name = TextCaseName.Text;
			c.Creator = TextCreator.Text;
			c.Notes = TextNotes.Text;
		}
		
		private void ComboProtocol_SelectedIndexChanged(object sender, EventArgs e) {
			Plugin p = (Plugin)ComboProtocol.SelectedItem;
			// Every entry of this list must implement IProtocolPlugin for this cast; no selection
			// disables both communication controls.
			bool uses = p != null && ((IProtocolPlugin)p.Reference).UsesCommunicationPlugin;
			ComboCommunication.Enabled = uses;
			ButtonCommunicationSettings.Enabled = uses;
		}
		
		/// <summary>
		/// Opens the settings dialog of the plug-in chosen beside the button. The protocol
		/// plug-in gets the communication plug-in first, so that its settings can use the link.
		/// </summary>
		private void ButtonSettings_Click(object sender, EventArgs e) {
			// Any sender other than the protocol settings button is taken as the communication
			// one.
			ComboBox combo = sender == ButtonProtocolSettings ? ComboProtocol : ComboCommunication;
			// The communication settings open without a handover; the protocol settings open only
			// when HandOverCommunication succeeds.
			if (combo.SelectedItem != null && (combo == ComboCommunication || HandOverCommunication())) {
				new SettingsForm(((Plugin)combo.SelectedItem).Reference).ShowDialog(this);
			}
		}
		
		/// <summary>
		/// Hands the chosen communication plug-in to the chosen protocol plug-in where it uses
		/// one; false when none is chosen.
		/// </summary>
		private bool HandOverCommunication() {
			// Assumes a protocol is selected; both callers check SelectedItem first.
			IProtocolPlugin protocol = (IProtocolPlugin)((Plugin)ComboProtocol.SelectedItem).Reference;
			if (protocol.UsesCommunicationPlugin) {
				if (ComboCommunication.SelectedItem == null) {
					MessageBox.Show(this, Framework.GetFramework().GetLocalizedString("GUI.MainForm.NoCommunication", "Choose a communication plug-in."), this.Text);
					return false;
				}
				protocol.CommunicationPlugin = (ICommunicationPlugin)((Plugin)ComboCommunication.SelectedItem).Reference;
			}
			return true;
		}
		
		/// <summary>
		/// Runs the protocol plug-in into a new investigation, which is locked when the run ends.
		/// </summary>
		private void ButtonRun_Click(object sender, EventArgs e) {
			if (ComboProtocol.SelectedItem == null || !HandOverCommunication()) {
				return;
			}
			IProtocolPlugin protocol = (IProtocolPlugin)((Plugin)ComboProtocol.SelectedItem).Reference;
			if (!protocol.IsReset) {
				protocol.Reset();
			}
			
			Framework fw = Framework.GetFramework();
			// Without a typed name the count of the case's investigations plus one is used: with
			// two already, the new one is "Investigation 3".
			string name = TextInvestigation.Text.Length > 0 ? TextInvestigation.Text : "Investigation " + (fw.CurrentCase.Investigations.Count + 1);
			fw.StartInvestigation(name, TextCreator.Text);
			try {
				RunWithProgress(protocol, new ThreadStart(protocol.Run));
			} finally {
				fw.EndInvestigation();
			}
			// Reached only after the progress dialog closes, as RunWithProgress blocks in
			// ShowDialog.
			ListInvestigations.Items.Add(name);
			TextInvestigation.Text = "";
		}
		
		private void ButtonConversion_Click(object sender, EventArgs e) {
			SelectConversionForm form = new SelectConversionForm(_conversionList);
			// The list is replaced only on OK; Cancel keeps the former choice.
			if (DialogResult.OK == form.ShowDialog(this)) {
				_conversionList = form.ConversionList;
			}
			// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
			// disposed here.
			form.Dispose();
		}
		
		/// <summary>
		/// Opens the settings dialog of each chosen conversion plug-in that has settings.
		/// </summary>
		private void ButtonConversionSettings_Click(object sender, EventArgs e) {
			foreach (Plugin p in _conversionList) {
				if (p.Reference.Settings != null) {
					new SettingsForm(p.Reference).ShowDialog(this);
				}
			}
		}
		
		private void ButtonInvestigations_Click(object sender, EventArgs e) {
			// The choice is kept in SelectInvestigationForm.Selected, which ButtonExport_Click
			// reads.
			new SelectInvestigationForm().ShowDialog(this);
		}
		
		/// <summary>
		/// Converts the chosen investigations into the case item "Report" where conversion
		/// plug-ins are chosen, then exports the case to the chosen file.
		/// </summary>
		private void ButtonExport_Click(object sender, EventArgs e) {
			if (ComboExport.SelectedItem == null) {
				return;
			}
			IExportPlugin export = (IExportPlugin)((Plugin)ComboExport.SelectedItem).Reference;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = export.CurrentExtension;
			if (DialogResult.OK != dlg.ShowDialog(this)) {
				return;
			}
			string file = dlg.FileName;
			
			Framework fw = Framework.GetFramework();
			IConversionPlugin[] conversions = new IConversionPlugin[_conversionList.Count];
			for (int i = 0; i < conversions.Length; i++) {
				conversions[i] = (IConversionPlugin)((Plugin)_conversionList[i]).Reference;
			}
			// With no conversion plug-ins no report is made, but Export still receives the empty
			// array.
			if (conversions.Length > 0) {
				fw.CreateReport(conversions, fw.GetLockedInvestigations(SelectInvestigationForm.Selected));
			}
			// The delegate captures file, fw and conversions and runs on the worker thread.
			RunWithProgress(export, delegate { export.Export(file, fw.CurrentCase, conversions); });
		}
		
		/// <summary>
		/// Runs a plug-in's job on a thread under the progress window. The job waits until the
		/// window is shown, so that a box the job shows comes above it and not behind. An
		/// exception of the job becomes an error item.
		/// </summary>
		private void RunWithProgress(IPlugin Plugin, ThreadStart Job) {
			Framework fw = Framework.GetFramework();
			// Starts unsignalled, so the worker blocks at WaitOne until the form's Shown event
			// sets it.
			ManualResetEvent shown = new ManualResetEvent(false);
			Thread thread = new Thread(delegate() {
				try {
					shown.WaitOne();
					Job();
				} catch (FrameworkException ex) {
					// A FrameworkException keeps its own name, class and severity; any other
					// exception is recorded under "GUI.MainForm.JobError" as Unknown with severity
					// Exception.
					fw.CreateErrorItem(ex.Name, ex.Message, ex.Class, ex.Severity);
				} catch (Exception ex) {
					fw.CreateErrorItem("GUI.MainForm.JobError", ex.Message, ErrorClass.Unknown, ErrorSeverity.Exception);
				}
			});
			// Cleared before each run so a cancel from an earlier run does not stop this one.
			Plugin.CurrentProgress.Cancel = false;
			ProgressForm form = new ProgressForm(thread, Plugin);
			form.Shown += delegate { shown.Set(); };
			// The thread starts before the dialog opens yet does no work until Shown; ShowDialog
			// then blocks here until the progress window closes.
			thread.Start();
			form.ShowDialog(this);
		}
	}
}
