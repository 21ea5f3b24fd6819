/*
 * A fixed, always-on-top dialog shows a progress bar while port settings are searched, with labels
 * for the current port and baud rate. The constructor builds the controls, sets the bar's maximum
 * and blanks the two value labels. Callers then update the form through SetPortName, the public
 * labels and the progress methods. Pressing Cancel or closing the form sets bCancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace TULP2G.Protocol.AT_ETSI
{
    public class MessageBoxThr : System.Windows.Forms.Form
    {
        public System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Volatile, so a read on any thread sees the latest value written by the UI handlers.
        /// </summary>
        public volatile bool bCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label LbPort;
        public System.Windows.Forms.Label LbBaudrate;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public MessageBoxThr(int max)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Replaces the designer's maximum of 20. The two value labels are cleared because the
            // designer gave them placeholder text.
            SetProcesMax(max);
            LbBaudrate.Text = "";
            LbPort.Text = "";
        }
		
        public void SetPortName(string strPort)
        {
            LbPort.Text = strPort;
        }
    
        public void SetProcesMax(int x)
        {
            progressBar1.Maximum = x;
        }
        public void IncProcesBar()
        {
            // Adds one step but never goes past Maximum; the else belongs to the inner if. With
            // Maximum 20, a 21st call leaves the value at 20.
            if (this.Handle.ToInt32() > 0)
            if (progressBar1.Value < progressBar1.Maximum)
                progressBar1.Value += 1;
            else
                progressBar1.Value = progressBar1.Maximum;
        }
        public void MaxProcesBar()
        {
            progressBar1.Value = progressBar1.Maximum;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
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
        private void InitializeComponent()
        {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MessageBoxThr));
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.labelPort = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.LbPort = new System.Windows.Forms.Label();
			this.LbBaudrate = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(128, 104);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(88, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 24);
			this.label1.TabIndex = 1;
			this.label1.Text = "Search for the settings";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.label1.Click += new System.EventHandler(this.label1_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 72);
			this.progressBar1.Maximum = 20;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(328, 23);
			this.progressBar1.Step = 1;
			this.progressBar1.TabIndex = 2;
			// 
			// labelPort
			// 
			this.labelPort.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelPort.Location = new System.Drawing.Point(8, 24);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(32, 16);
			this.labelPort.TabIndex = 3;
			this.labelPort.Text = "port:";
			this.labelPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "baud rate:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LbPort
			// 
			this.LbPort.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.LbPort.Location = new System.Drawing.Point(40, 24);
			this.LbPort.Name = "LbPort";
			this.LbPort.Size = new System.Drawing.Size(296, 16);
			this.LbPort.TabIndex = 5;
			this.LbPort.Text = "port:";
			this.LbPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LbBaudrate
			// 
			this.LbBaudrate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.LbBaudrate.Location = new System.Drawing.Point(64, 48);
			this.LbBaudrate.Name = "LbBaudrate";
			this.LbBaudrate.Size = new System.Drawing.Size(136, 16);
			this.LbBaudrate.TabIndex = 6;
			this.LbBaudrate.Text = "baud rate:";
			this.LbBaudrate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// MessageBoxThr
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(346, 135);
			this.ControlBox = false;
			this.Controls.Add(this.LbBaudrate);
			this.Controls.Add(this.LbPort);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageBoxThr";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Findng com port settings";
			this.TopMost = true;
			this.Closed += new System.EventHandler(this.MessageBoxThr_Closed);
			this.Load += new System.EventHandler(this.MessageBoxThr_Load);
			this.ResumeLayout(false);

		}
        #endregion
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            bCancel = true;
        }

        /// <summary>
        /// Closing the form by any means counts as a cancel too.
        /// </summary>
        private void MessageBoxThr_Closed(object sender, System.EventArgs e)
        {
            bCancel = true;
        }

        private void label1_Click(object sender, System.EventArgs e)
        {
        
        }

        private void MessageBoxThr_Load(object sender, System.EventArgs e)
        {

        }
    }
}
