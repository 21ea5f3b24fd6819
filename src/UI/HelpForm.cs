/*
 * Opens context help on a key press: F2 for the innermost control under the mouse, F1 for the
 * focused control, or the form as a whole when neither is found. Subclasses set HelpName and
 * Standalone, which go to Framework.LaunchHelp along with the control's Name.
 */
#region Using Directives
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace TULP2G.UI {
	/// <summary>
	/// Summary description for HelpForm.
	/// </summary>
	public class HelpForm : System.Windows.Forms.Form {
		protected string HelpName;
		protected bool Standalone;
		
		public HelpForm() {
			Standalone = false;
			// Lets the form see F1 and F2 before a focused child control handles them.
			KeyPreview = true;
			this.KeyDown += new KeyEventHandler(HelpForm_KeyDown );
		}
		
		private void HelpForm_KeyDown(object sender, KeyEventArgs e) {
			if (Keys.F2 == e.KeyCode) {
				// Find control under mouse
				Point mousePos = Control.MousePosition;
				Control c = GetChildAtPoint(this.PointToClient( mousePos ) );
				// c may be null
				
				if ( c != null ) {
					Control nextControl = c.GetChildAtPoint(c.PointToClient(mousePos) );
					while (nextControl != null ) {
						// A tab control's child under the pointer is a tab page, so the walk moves
						// into its selected tab instead, then keeps descending until no child is
						// hit.
						if (typeof(TabControl)==c.GetType() 
							&& typeof(TabPage)==nextControl.GetType() ) {
							c = ((TabControl)c).SelectedTab;
						} else {
							c = nextControl;
						}			
						nextControl = c.GetChildAtPoint(c.PointToClient(mousePos) );
					}

					Framework.GetFramework().LaunchHelp(this, HelpName, c.Name, Standalone);
				} else {
					Framework.GetFramework().LaunchHelp(this, HelpName, null, Standalone);
				}
			}
			
			if (Keys.F1 == e.KeyCode) {
				if ( ContainsFocus ) {
					// Find focused Control
					Framework.GetFramework().LaunchHelp(this, HelpName, GetFocusedControl(this).Name, Standalone);
				} else {
					Framework.GetFramework().LaunchHelp(this, HelpName, null, Standalone);
				}
			}
		}
		
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HelpForm));
			//
			// HelpForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 271);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "HelpForm";
		}
	
		private Control GetFocusedControl(Control c) {
			
			foreach (Control ch in c.Controls) {
				if (ch.Focused) {
					return ch;
				} else if (ch.ContainsFocus) {
					return GetFocusedControl(ch);
				}
			}		
			
			return null;
		}
	}
}
