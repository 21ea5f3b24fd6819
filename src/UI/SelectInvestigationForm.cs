#region Using Directives
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using TULP2G.Output;
#endregion

namespace TULP2G.UI {
	/// <summary>
	/// Summary description for SelectInvestigationForm.
	/// </summary>
	public class SelectInvestigationForm : HelpForm {
		#region Form Controls
		private System.Windows.Forms.ListBox ListSelect;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.ToolTip tt;
		private System.Windows.Forms.Button ButtonOK;
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// Static, so the choice survives between dialog openings until Reset. Holds positions in
		/// the list of locked investigations, not in CurrentCase.Investigations.
		/// </summary>
		private static int[] selected;
		
		/// <summary>
		/// Gets the indices of the selected investigations
		/// </summary>
		/// <remarks>Will return null if no selection has been confirmed yet</remarks>
		public static int[] Selected {
			get {
				return selected;
			}
		}
		
		/// <summary>
		/// Default constructor, just sets up the form with the current state
		/// </summary>
		public SelectInvestigationForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			ListSelect.Items.Clear();
			// Only locked investigations are listed. Stored indices are positions within this
			// filtered list.
			foreach (Investigation inv in Framework.GetFramework().CurrentCase.Investigations) {
				if (inv.isLocked) {
					ListSelect.Items.Add(inv.Name);
				}
			}
			
			// Null means no selection has been confirmed yet, so everything is preselected. An
			// empty array, from OK with nothing chosen, preselects nothing.
			if (null==selected) {
				// Select all on default
				for (int i = 0; i < ListSelect.Items.Count; i++) {
					ListSelect.SetSelected(i, true);
				}
			} else {
				foreach (int i in selected) {
					ListSelect.SetSelected(i, true);
				}
			}
			
			this.tt = new ToolTip();
			Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.SelectInvestigationForm");
			this.HelpName = this.Name;
		}
		
		/// <summary>
		/// Starts the form for Localization
		/// </summary>
		/// <param name="Runmode"></param>
		public SelectInvestigationForm(string Runmode) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			switch (Runmode) {
				case "localize":
					tt = new ToolTip();
					Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.SelectInvestigationForm");
					break;
			}
		}
		
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectInvestigationForm));
			this.ListSelect = new System.Windows.Forms.ListBox();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ListSelect
			// 
			this.ListSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ListSelect.Location = new System.Drawing.Point(8, 8);
			this.ListSelect.Name = "ListSelect";
			this.ListSelect.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.ListSelect.Size = new System.Drawing.Size(212, 121);
			this.ListSelect.TabIndex = 1;
			// 
			// ButtonOK
			// 
			this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonOK.Location = new System.Drawing.Point(148, 144);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 3;
			this.ButtonOK.Text = "&OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonDone_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonCancel.Location = new System.Drawing.Point(68, 144);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "&Cancel";
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// SelectInvestigationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(232, 171);
			this.Controls.Add(this.ButtonCancel);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.ListSelect);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(240, 200);
			this.Name = "SelectInvestigationForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select investigation(s)";
			this.ResumeLayout(false);
		}
		#endregion


		private void ButtonCancel_Click(object sender, EventArgs e) {
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}
		
		private void ButtonDone_Click(object sender, EventArgs e) {
			// Only OK overwrites the stored selection; Cancel keeps the previous one. The indices
			// are copied out of the list box into a plain array.
			selected = new int[ListSelect.SelectedIndices.Count];
			int i = 0;
			foreach (int j in ListSelect.SelectedIndices) {
				selected[i] = j;
				i++;		
			}
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		
		/// <summary>
		/// Resets all the selections made by the user
		/// </summary>
		/// <remarks>Everything converted will be selected by default</remarks>
		public static void Reset() {
			selected = null;
		}

	}
}
