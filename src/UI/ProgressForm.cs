/*
 * Shows a running plug-in's progress in a dialog while the plug-in works on another thread. A
 * threading timer calls Progress, which passes to the UI thread, where ShowProgress copies the
 * plug-in's step count and status text and the framework's error text into the controls. Cancel
 * only sets the plug-in's Cancel flag; if the thread is still alive after the configured time,
 * AskCancel offers to abort it. When the thread ends, Cancel is disabled and OK appears to end the
 * dialog.
 */
#region Using Directives
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using TULP2G.Output;
#endregion

namespace TULP2G.UI {
	/// <summary>
	/// Summary description for ProgressForm.
	/// </summary>
	public class ProgressForm : HelpForm {
		#region Form Controls
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.Label LabelStatusMessage;
		private System.Windows.Forms.Label LabelStatusTitle;
		private System.Windows.Forms.ProgressBar ProgressStatus;
		private System.Windows.Forms.ToolTip _toolTip;
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonToggleErrors;
		private System.Windows.Forms.TextBox TextErrorMessages;
		private System.ComponentModel.Container components = null;
		#endregion
		
		/// <summary>
		/// Locked while its CurrentProgress is read by ShowProgress or written by
		/// ButtonCancel_Click.
		/// </summary>
		private IPlugin _plugin;
		private TimerCallback _timerdelegate;
		private System.Threading.Timer _timer;
		private Thread _thread;
		/// <summary>
		/// Milliseconds: the tick period, the wait after Cancel before asking to abort, and the
		/// time waited so far.
		/// </summary>
		private int _progresstime, _canceltime, _cancelcount;
		/// <summary>
		/// _cancelled is set by Cancel; _notifying stays true while an abort question is queued or
		/// open, so only one is asked at a time.
		/// </summary>
		private bool _cancelled, _notifying;
		private bool _showerrors;
		
		public ProgressForm(Thread RunningThread, IPlugin RunningPlugin) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ButtonToggleErrors.Text = Framework.GetFramework().GetLocalizedString("GUI.ProgressForm.ButtonShowDetails", "Show details");
			ButtonOK.Visible = false;
			
			if (RunningThread == null) {
				throw new FrameworkException(
					"GUI.ProgressForm.RunningThreadNullError",
					"RunningThread may not be null.", ErrorClass.B, ErrorSeverity.I2
				);
			}	
			
			if (RunningPlugin==null) {
				throw new FrameworkException(
					"GUI.ProgressForm.RunningPluginNullError", 
					"RunningPlugin may not be null.",ErrorClass.B, ErrorSeverity.I2
				);
			}

			// Read settings
			_progresstime = Convert.ToInt32(Framework.GetFramework().Settings["progresstime"]);
			_canceltime = Convert.ToInt32(Framework.GetFramework().Settings["canceltime"]);
			_cancelcount = 0;
			_cancelled = false;
			_notifying = false;
				
			_thread = RunningThread;
			_plugin = RunningPlugin;
			_timerdelegate = new TimerCallback( this.Progress ); 
			// First tick after 500 ms, then every _progresstime ms, each on a thread-pool thread.
			_timer = new System.Threading.Timer(_timerdelegate, null, 500, _progresstime);
			// However the form closes, by OK or by its close box, the ticks stop with it.
			this.Closed += delegate { _timer.Dispose(); };
			
			_toolTip = new ToolTip();
			Framework.GetFramework().SetLocalizedText(this, _toolTip, "GUI.ProgressForm");
			this.Text +=  RunningPlugin.DisplayName;
			
			HelpName = this.Name;
			
			_showerrors = false;
			
			// Reset the output messages buffer
			Framework.GetFramework().CurrentErrorText = "";
		}
		
		// Localization
		public ProgressForm(string Runmode) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Only "localize" sets up localized texts; no plug-in, thread or timer exists in this
			// mode, so no progress is shown.
			switch (Runmode) {
				case "localize":
					_toolTip = new ToolTip();
					Framework.GetFramework().SetLocalizedText(this, _toolTip, "GUI.ProgressForm");
				break;
			}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null ) {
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProgressForm));
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.ProgressStatus = new System.Windows.Forms.ProgressBar();
			this.LabelStatusMessage = new System.Windows.Forms.Label();
			this.LabelStatusTitle = new System.Windows.Forms.Label();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonToggleErrors = new System.Windows.Forms.Button();
			this.TextErrorMessages = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonCancel.Location = new System.Drawing.Point(320, 106);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "&Cancel";
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// ProgressStatus
			// 
			this.ProgressStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ProgressStatus.Location = new System.Drawing.Point(8, 72);
			this.ProgressStatus.Name = "ProgressStatus";
			this.ProgressStatus.Size = new System.Drawing.Size(384, 23);
			this.ProgressStatus.TabIndex = 1;
			// 
			// LabelStatusMessage
			// 
			this.LabelStatusMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.LabelStatusMessage.Location = new System.Drawing.Point(8, 32);
			this.LabelStatusMessage.Name = "LabelStatusMessage";
			this.LabelStatusMessage.Size = new System.Drawing.Size(384, 32);
			this.LabelStatusMessage.TabIndex = 2;
			// 
			// LabelStatusTitle
			// 
			this.LabelStatusTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.LabelStatusTitle.Location = new System.Drawing.Point(8, 16);
			this.LabelStatusTitle.Name = "LabelStatusTitle";
			this.LabelStatusTitle.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.LabelStatusTitle.Size = new System.Drawing.Size(384, 16);
			this.LabelStatusTitle.TabIndex = 3;
			this.LabelStatusTitle.Text = "Status:";
			// 
			// ButtonOK
			// 
			this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonOK.Location = new System.Drawing.Point(236, 106);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 1;
			this.ButtonOK.Text = "&OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonDone_Click);
			// 
			// ButtonToggleErrors
			// 
			this.ButtonToggleErrors.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ButtonToggleErrors.Location = new System.Drawing.Point(8, 106);
			this.ButtonToggleErrors.Name = "ButtonToggleErrors";
			this.ButtonToggleErrors.Size = new System.Drawing.Size(96, 23);
			this.ButtonToggleErrors.TabIndex = 4;
			this.ButtonToggleErrors.Text = "&Show details";
			this.ButtonToggleErrors.Click += new System.EventHandler(this.ButtonToggleErrors_Click);
			// 
			// TextErrorMessages
			// 
			this.TextErrorMessages.AcceptsReturn = true;
			this.TextErrorMessages.Location = new System.Drawing.Point(8, 144);
			this.TextErrorMessages.Multiline = true;
			this.TextErrorMessages.Name = "TextErrorMessages";
			this.TextErrorMessages.ReadOnly = true;
			this.TextErrorMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextErrorMessages.Size = new System.Drawing.Size(384, 144);
			this.TextErrorMessages.TabIndex = 5;
			this.TextErrorMessages.Text = "";
			// 
			// ProgressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 139);
			this.Controls.Add(this.TextErrorMessages);
			this.Controls.Add(this.ButtonToggleErrors);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.LabelStatusTitle);
			this.Controls.Add(this.LabelStatusMessage);
			this.Controls.Add(this.ProgressStatus);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Running ";
			this.ResumeLayout(false);
		}
		#endregion
		
		// Part of the asynchronious timer, handling updates refresh the progress bar
		private void Progress(object state) {
			if (this.InvokeRequired) {
				ShowProgressHandler showdelegate = new ShowProgressHandler( this.ShowProgress );
				// Invoke blocks the timer thread until the controls are updated on the UI thread.
				this.Invoke(showdelegate);
			} else {
				ShowProgress();
			}
		}
		
		// Actually updates the controls on the Form
		// Do not run this on the plugin's thread, but use invoke.
		private void ShowProgress() {
			lock (_plugin) {
				ProgressStatus.Maximum = _plugin.CurrentProgress.MaxSteps;
				ProgressStatus.Minimum = 0;
				ProgressStatus.Value = _plugin.CurrentProgress.CurrentStep;
				LabelStatusMessage.Text = _plugin.CurrentProgress.StatusMessage;
				TextErrorMessages.Text = Framework.GetFramework().CurrentErrorText;
			}
			
			lock (this) {
				if (_cancelled) {
					// Example: with progresstime 500 and canceltime 5000, the question comes on
					// the tenth tick after Cancel.
					_cancelcount += _progresstime;
					if (_cancelcount >= _canceltime && !_notifying) {
						_notifying = true;
						AskCancelHandler askcanceldelegate = new AskCancelHandler(AskCancel);
						// BeginInvoke queues the message box instead of waiting for it, so this
						// tick, and the timer thread waiting on Invoke, return while the question
						// is open.
						this.BeginInvoke(askcanceldelegate);
					}
				}
			}
			
			// Once the thread has ended, normally or by abort, cancelling is moot and OK lets the
			// user close.
			if (!_thread.IsAlive) {
				ButtonCancel.Enabled = false;
				ButtonOK.Visible = true;
			}
		}
		
		// Senseless but it has to be done this way
		private delegate void ShowProgressHandler();
		private delegate void AskCancelHandler();
		
		// Asks if indefinately pending thread should be terminated
		// Do not run this on the plugin's thread, but use invoke.
		private void AskCancel() {
			// The thread may have ended between the tick and this call, and it is checked again
			// after the answer because the box can stay open for a while.
			if (_thread.IsAlive) {				
				if (DialogResult.Yes == MessageBox.Show(
					Framework.GetFramework().GetLocalizedString("GUI.ProgressForm.AskCancelMessage", "The plug-in is not responding. Terminate it?"),
					Framework.GetFramework().GetLocalizedString("GUI.ProgressForm.AskCancelCaption", "Not responding"),
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button1
				)) {
					if (_thread.IsAlive) {
						_thread.Abort();
					}
				} else {
					// Declining restarts the wait, so the question returns after another
					// canceltime.
					lock (this) {
						_cancelcount = 0;
						_notifying = false;		
					}
				}
			}
		}

		#region User Input Handlers
		private void ButtonCancel_Click(object sender, System.EventArgs e) {
			lock (_plugin) {
				_plugin.CurrentProgress.Cancel = true;
			}
			// From here on, ShowProgress counts elapsed time towards the abort question.
			_cancelled = true;
			ButtonCancel.Enabled = false;
		}
		#endregion
		
		private void ButtonDone_Click(object sender, System.EventArgs e) {
			_timer.Dispose();
			DialogResult = DialogResult.OK;
		}
		
		private void ButtonToggleErrors_Click(object sender, System.EventArgs e) {
			if (_showerrors) {
				// 166 hides the error box, which starts at y 144; 328 shows its full 144-pixel
				// height.
				this.Height = 166;
				ButtonToggleErrors.Text = Framework.GetFramework().GetLocalizedString("GUI.ProgressForm.ButtonShowDetails", "Show details");
				_showerrors = false;
			} else {
				this.Height = 328;
				ButtonToggleErrors.Text = Framework.GetFramework().GetLocalizedString("GUI.ProgressForm.ButtonHideDetails", "Hide details");
				_showerrors = true;
			}
		}
	}
}
