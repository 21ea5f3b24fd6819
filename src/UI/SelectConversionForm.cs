/*
 * Lets the user choose conversion plug-ins and set their order. Two ArrayLists of Plugin objects
 * mirror two list boxes of display strings index by index, and each select, unselect or move
 * updates both so they stay aligned. Double-clicking a list item acts like the matching arrow
 * button. ConversionList gives the selected plug-ins in the arranged order.
 */
#region Using Directives
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
#endregion

namespace TULP2G.UI {
	/// <summary>
	/// Summary description for SelectConversionForm.
	/// </summary>
	public class SelectConversionForm : HelpForm {
		#region Form Controls
		private System.Windows.Forms.ListBox ListUnselected;
		private System.Windows.Forms.ListBox ListSelected;
		private System.Windows.Forms.Button ButtonSelect;
		private System.Windows.Forms.Button ButtonUnselect;
		private System.Windows.Forms.Button ButtonUp;
		private System.Windows.Forms.Button ButtonDown;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.Label LabelUnselected;
		private System.Windows.Forms.Label LabelSelected;
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.ToolTip tt;
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// selected[i] is the plug-in shown at ListSelected.Items[i]; unselected matches
		/// ListUnselected the same way.
		/// </summary>
		private ArrayList selected;
		private ArrayList unselected;
		
		/// <summary>
		/// Gets the selected conversion plug-ins
		/// </summary>
		public ArrayList ConversionList {
			// Returns the form's own list, not a copy, so changes made on the form show through.
			get {
				return selected;
			}
		}

		/// <summary>
		/// Starts form with set status
		/// </summary>
		/// <param name="ConversionList">List of Plugins</param>
		public SelectConversionForm(ArrayList ConversionList) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Nothing is picked in either list yet, so the arrow buttons wait for
			// SelectedIndexChanged.
			ButtonSelect.Enabled = false;
			ButtonUnselect.Enabled = false;
			ButtonUp.Enabled = false;
			ButtonDown.Enabled = false;
			
			// MEMO: selected and unselect are of *type* TULP2G.Plugin
			//		 While the contents of ListSelected and ListUnselect is of *type* string.
			selected = new ArrayList(ConversionList);
			// The new ArrayList copies the caller's list, so changes here leave it untouched until
			// read back through ConversionList. Each string goes in at its plug-in's index,
			// keeping both lists aligned.
			foreach (Plugin p in selected) {
				ListSelected.Items.Insert( selected.IndexOf(p), p.Reference.DisplayName + " [" + p.Assembly.Version + "]" );
			}
			
			// Converter plugins which are not selected.
			unselected = Framework.GetFramework().PluginLoader.GetPlugins( new PluginTypes[]{PluginTypes.Conversion} );
			// Starts from all loaded conversion plug-ins and removes those already selected,
			// leaving the unused ones.
			foreach (Plugin p in selected) {
				unselected.Remove( p );
			}
			
			foreach (Plugin p in unselected) {
				ListUnselected.Items.Insert( unselected.IndexOf(p), p.Reference.DisplayName + " [" + p.Assembly.Version + "]" );
			}
			
			this.tt = new ToolTip();
			Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.SelectConversionForm");
			this.HelpName = this.Name;
		}
		
		/// <summary>
		/// Starts the form for Localization
		/// </summary>
		/// <param name="Runmode"></param>
		public SelectConversionForm(string Runmode) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Only "localize" does work; no plug-in lists are built, so ConversionList stays null.
			switch (Runmode) {
				case "localize":
					tt = new ToolTip();
					Framework.GetFramework().SetLocalizedText(this, this.tt, "GUI.SelectConversionForm");
					break;
			}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
				// The tool tip is not in components, so it goes with the form here.
				if (tt != null) {
					tt.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectConversionForm));
			this.ListUnselected = new System.Windows.Forms.ListBox();
			this.ListSelected = new System.Windows.Forms.ListBox();
			this.ButtonSelect = new System.Windows.Forms.Button();
			this.ButtonUnselect = new System.Windows.Forms.Button();
			this.ButtonUp = new System.Windows.Forms.Button();
			this.ButtonDown = new System.Windows.Forms.Button();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.LabelUnselected = new System.Windows.Forms.Label();
			this.LabelSelected = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// ListUnselected
			// 
			this.ListUnselected.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.ListUnselected.Location = new System.Drawing.Point(8, 24);
			this.ListUnselected.Name = "ListUnselected";
			this.ListUnselected.Size = new System.Drawing.Size(212, 121);
			this.ListUnselected.TabIndex = 5;
			this.ListUnselected.DoubleClick += new System.EventHandler(this.ButtonSelect_Click);
			this.ListUnselected.SelectedIndexChanged += new System.EventHandler(this.ListUnselected_SelectedIndexChanged);
			// 
			// ListSelected
			// 
			this.ListSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ListSelected.Location = new System.Drawing.Point(252, 24);
			this.ListSelected.Name = "ListSelected";
			this.ListSelected.Size = new System.Drawing.Size(212, 121);
			this.ListSelected.TabIndex = 2;
			this.ListSelected.DoubleClick += new System.EventHandler(this.ButtonUnselect_Click);
			this.ListSelected.SelectedIndexChanged += new System.EventHandler(this.ListSelected_SelectedIndexChanged);
			// 
			// ButtonSelect
			// 
			this.ButtonSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
			this.ButtonSelect.Image = ((System.Drawing.Image)(resources.GetObject("ButtonSelect.Image")));
			this.ButtonSelect.Location = new System.Drawing.Point(224, 60);
			this.ButtonSelect.Name = "ButtonSelect";
			this.ButtonSelect.Size = new System.Drawing.Size(24, 23);
			this.ButtonSelect.TabIndex = 6;
			this.ButtonSelect.Click += new System.EventHandler(this.ButtonSelect_Click);
			// 
			// ButtonUnselect
			// 
			this.ButtonUnselect.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
			this.ButtonUnselect.Image = ((System.Drawing.Image)(resources.GetObject("ButtonUnselect.Image")));
			this.ButtonUnselect.Location = new System.Drawing.Point(224, 88);
			this.ButtonUnselect.Name = "ButtonUnselect";
			this.ButtonUnselect.Size = new System.Drawing.Size(24, 23);
			this.ButtonUnselect.TabIndex = 3;
			this.ButtonUnselect.Click += new System.EventHandler(this.ButtonUnselect_Click);
			// 
			// ButtonUp
			// 
			this.ButtonUp.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
			this.ButtonUp.Image = ((System.Drawing.Image)(resources.GetObject("ButtonUp.Image")));
			this.ButtonUp.Location = new System.Drawing.Point(468, 60);
			this.ButtonUp.Name = "ButtonUp";
			this.ButtonUp.Size = new System.Drawing.Size(24, 23);
			this.ButtonUp.TabIndex = 7;
			this.ButtonUp.Click += new System.EventHandler(this.ButtonUp_Click);
			// 
			// ButtonDown
			// 
			this.ButtonDown.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
			this.ButtonDown.Image = ((System.Drawing.Image)(resources.GetObject("ButtonDown.Image")));
			this.ButtonDown.Location = new System.Drawing.Point(468, 88);
			this.ButtonDown.Name = "ButtonDown";
			this.ButtonDown.Size = new System.Drawing.Size(24, 23);
			this.ButtonDown.TabIndex = 8;
			this.ButtonDown.Click += new System.EventHandler(this.ButtonDown_Click);
			// 
			// ButtonOK
			// 
			this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonOK.Location = new System.Drawing.Point(416, 160);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 10;
			this.ButtonOK.Text = "&OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonDone_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonCancel.Location = new System.Drawing.Point(332, 160);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 9;
			this.ButtonCancel.Text = "&Cancel";
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// LabelUnselected
			// 
			this.LabelUnselected.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.LabelUnselected.Location = new System.Drawing.Point(8, 8);
			this.LabelUnselected.Name = "LabelUnselected";
			this.LabelUnselected.Size = new System.Drawing.Size(212, 16);
			this.LabelUnselected.TabIndex = 4;
			this.LabelUnselected.Text = "Unused plug-ins:";
			// 
			// LabelSelected
			// 
			this.LabelSelected.Location = new System.Drawing.Point(252, 8);
			this.LabelSelected.Name = "LabelSelected";
			this.LabelSelected.Size = new System.Drawing.Size(212, 16);
			this.LabelSelected.TabIndex = 1;
			this.LabelSelected.Text = "Used plug-ins:";
			// 
			// SelectConversionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(500, 187);
			this.Controls.Add(this.LabelSelected);
			this.Controls.Add(this.LabelUnselected);
			this.Controls.Add(this.ButtonCancel);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.ButtonDown);
			this.Controls.Add(this.ButtonUp);
			this.Controls.Add(this.ButtonUnselect);
			this.Controls.Add(this.ButtonSelect);
			this.Controls.Add(this.ListSelected);
			this.Controls.Add(this.ListUnselected);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(508, 216);
			this.Name = "SelectConversionForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select and prioritize conversion plug-in(s)";
			this.ResumeLayout(false);
		}
		#endregion


		private void ButtonDone_Click(object sender, EventArgs e) {
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		
		private void ButtonCancel_Click(object sender, EventArgs e) {
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		
		private void ListUnselected_SelectedIndexChanged(object sender, System.EventArgs e) {
			// SelectedIndex is -1 when nothing is selected.
			if (ListUnselected.SelectedIndex == -1 ) {
				ButtonSelect.Enabled = false;
			} else {
				ButtonSelect.Enabled = true;
			}
		}

		private void ListSelected_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Unselect, Up and Down all need a selected item; Up and Down still check the list
			// ends themselves.
			if (ListSelected.SelectedIndex == -1 ) {
				ButtonUnselect.Enabled = false;
				ButtonUp.Enabled = false;
				ButtonDown.Enabled = false;
			} else {
				ButtonUnselect.Enabled = true;
				ButtonUp.Enabled = true;
				ButtonDown.Enabled = true;
			}
		}

		private void ButtonSelect_Click(object sender, System.EventArgs e) {
			// The string and the plug-in are removed before appending, so IndexOf(p) gives the new
			// last slot, where the string is inserted.
			if (ListUnselected.SelectedIndex != -1 ) {
				Plugin p = (Plugin)unselected[ListUnselected.SelectedIndex];
				ListUnselected.Items.RemoveAt(ListUnselected.SelectedIndex);
				unselected.Remove(p);
				selected.Add(p);
				ListSelected.Items.Insert( selected.IndexOf(p), p.Reference.DisplayName + " [" + p.Assembly.Version + "]" );
			}
		}

		private void ButtonUnselect_Click(object sender, System.EventArgs e) {
			if (ListSelected.SelectedIndex != -1 ) {
				// Mirrors ButtonSelect_Click in the other direction; the plug-in joins the end of
				// the unused list.
				Plugin p = (Plugin)selected[ListSelected.SelectedIndex];
				ListSelected.Items.RemoveAt(ListSelected.SelectedIndex);
				selected.Remove(p);
				unselected.Add(p);
				ListUnselected.Items.Insert( unselected.IndexOf(p), p.Reference.DisplayName + " [" + p.Assembly.Version + "]" );
			}
		}

		private void ButtonUp_Click(object sender, System.EventArgs e) {
			// Example: at index 2 the item swaps with index 1; at index 0 nothing happens.
			if (ListSelected.SelectedIndex != 0) {
				Swap(ListSelected.SelectedIndex, ListSelected.SelectedIndex - 1);
			}
		}

		private void ButtonDown_Click(object sender, System.EventArgs e) {
			// Example: with 3 items, index 1 swaps with 2, while index 2 stays because 2 > 2 is
			// false.
			if (ListSelected.Items.Count-1 > ListSelected.SelectedIndex) {
				Swap(ListSelected.SelectedIndex, ListSelected.SelectedIndex + 1);
			}
		}
		
		/// <summary>
		/// Swaps both the plug-ins and their strings so the lists stay aligned, then selects New so
		/// the moved item stays selected for another click.
		/// </summary>
		private void Swap(int Old, int New) {
			Plugin tmpOld = (Plugin)selected[Old];
			Plugin tmpNew = (Plugin)selected[New];
			selected[Old] = tmpNew;
			selected[New] = tmpOld;

			string tmpSOld = (string)ListSelected.Items[Old];
			string tmpSNew = (string)ListSelected.Items[New];
			ListSelected.Items[Old] = tmpSNew;
			ListSelected.Items[New] = tmpSOld;
			
			ListSelected.SelectedIndex = New;
		}
	}
}
