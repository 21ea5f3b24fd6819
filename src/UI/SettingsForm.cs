#region Using Directives
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace TULP2G.UI {
	/// <summary>
	/// The one settings dialog of all plug-ins: a control for each option of the plug-in's
	/// Settings. A LIST is a drop-down whose value is the chosen index, a TEXT a text box, a yes/no
	/// option a check box, a LABEL shows its value and a BUTTON calls its handler.
	/// </summary>
	public class SettingsForm : HelpForm {
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.ToolTip tt;
		
		private IPlugin _plugin;
		private Control[] _controls;
		private object[] _opened;
		
		public SettingsForm(IPlugin Plugin) {
			InitializeComponent();
			this.tt = new ToolTip();
			Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.SettingsForm");
			this.HelpName = this.Name;
			this.Text += Plugin.DisplayName;
			
			_plugin = Plugin;
			Option[] options = Plugin.Settings == null ? new Option[0] : Plugin.Settings;
			_controls = new Control[options.Length];
			
			int y = 8;
			for (int i = 0; i < options.Length; i++) {
				Option o = options[i];
				Control c;
				if (o.Type == OptionType.BUTTON) {
					c = new Button();
					c.Text = o.Name;
					c.Click += new EventHandler(Handler_Event);
				} else {
					Label name = new Label();
					name.Location = new Point(8, y + 4);
					name.Size = new Size(144, 16);
					name.Text = o.Name;
					this.Controls.Add(name);
					if (o.EnteredValue is bool) {
						c = new CheckBox();
					} else if (o.Type == OptionType.LIST) {
						ComboBox list = new ComboBox();
						list.DropDownStyle = ComboBoxStyle.DropDownList;
						list.Items.AddRange(o.Values);
						list.SelectionChangeCommitted += new EventHandler(Handler_Event);
						c = list;
					} else if (o.Type == OptionType.TEXT) {
						c = new TextBox();
					} else {
						c = new Label();
					}
				}
				c.Name = "Option" + i;
				c.Tag = o;
				c.Location = new Point(160, y);
				c.Size = new Size(224, c is Button ? 23 : 21);
				this.Controls.Add(c);
				_controls[i] = c;
				y += 28;
			}
			this.ButtonOK.Top = y + 8;
			this.ButtonCancel.Top = y + 8;
			this.ClientSize = new Size(392, y + 40);
			this.FormClosing += new FormClosingEventHandler(SettingsForm_FormClosing);
			
			_plugin.DisplaySettings();
			_opened = Array.ConvertAll(options, delegate(Option o) { return o.EnteredValue; });
			LoadValues();
		}
		
		/// <summary>
		/// Starts the form for Localization
		/// </summary>
		/// <param name="Runmode"></param>
		public SettingsForm(string Runmode) {
			InitializeComponent();
			
			switch (Runmode) {
				case "localize":
					tt = new ToolTip();
					Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.SettingsForm");
					break;
			}
		}
		
		private void InitializeComponent() {
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ButtonOK
			// 
			this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOK.Location = new System.Drawing.Point(228, 8);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 100;
			this.ButtonOK.Text = "&OK";
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(312, 8);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 101;
			this.ButtonCancel.Text = "&Cancel";
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.ButtonOK;
			this.CancelButton = this.ButtonCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 40);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings of ";
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Shows the values of the options.
		/// </summary>
		private void LoadValues() {
			foreach (Control c in _controls) {
				Option o = (Option)c.Tag;
				if (c is CheckBox) {
					((CheckBox)c).Checked = (bool)o.EnteredValue;
				} else if (c is ComboBox) {
					((ComboBox)c).SelectedIndex = Convert.ToInt32(o.EnteredValue);
				} else if (c is TextBox || c is Label) {
					c.Text = Convert.ToString(o.EnteredValue);
				}
			}
		}
		
		/// <summary>
		/// Writes the values the user entered back to the options.
		/// </summary>
		private void SaveValues() {
			foreach (Control c in _controls) {
				Option o = (Option)c.Tag;
				if (c is CheckBox) {
					o.EnteredValue = ((CheckBox)c).Checked;
				} else if (c is ComboBox) {
					o.EnteredValue = ((ComboBox)c).SelectedIndex;
				} else if (c is TextBox) {
					o.EnteredValue = c.Text;
				}
			}
		}
		
		/// <summary>
		/// A button or a list choice writes the controls' values to the options and calls the
		/// option's handler; when it returns false every control shows the options' values again,
		/// when it returns true the controls are left as they are.
		/// </summary>
		private void Handler_Event(object sender, EventArgs e) {
			Option o = (Option)((Control)sender).Tag;
			if (o.Handler != null) {
				SaveValues();
				if (!o.Handler()) LoadValues();
			}
		}
		
		/// <summary>
		/// OK writes the values back before the plug-in checks them; a plug-in that refuses keeps
		/// the dialog open. Cancel, or closing without OK, puts back the values the options had
		/// when the dialog opened.
		/// </summary>
		private void SettingsForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult == DialogResult.OK) {
				SaveValues();
			} else {
				for (int i = 0; i < _controls.Length; i++) ((Option)_controls[i].Tag).EnteredValue = _opened[i];
			}
			e.Cancel = !_plugin.CloseSettings(DialogResult);
		}
	}
}
