/*
 * Shows a modal, fixed-size error dialog with a heading, a read-only multi-line message and one OK
 * button. The constructor builds the controls first, then replaces the window caption with one
 * built from the running assembly's version. The OK button is both the accept and the cancel
 * button, so Enter or Escape also closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Leap.Timesheet.Shell
{
    public class StartupMessageDialog : Form
    {
        private IContainer components;
        private TextBox txBxMessage;
        private Button btnOK;
        private GroupBox gbMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="heading">Header Text</param>
        /// <param name="message">Message Text</param>
        public StartupMessageDialog(string heading, string message)
        {
            // This must run first, because it creates gbMessage and txBxMessage and sets a default
            // caption that the next lines overwrite.
            InitializeComponent();

            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.Text = string.Format("LEAP Timesheet ({0}.{1}.{2}) - Error Message", version.Major, version.Minor, version.Build);
            gbMessage.Text = heading;
            txBxMessage.Text = message;
        }
        /// <summary>
        /// btn Ok Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StartupMessageDialog));
            this.txBxMessage = new TextBox();
            this.btnOK = new Button();
            this.gbMessage = new GroupBox();
            this.gbMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // txBxMessage
            // 
            this.txBxMessage.Location = new Point(9, 19);
            this.txBxMessage.Multiline = true;
            this.txBxMessage.Name = "txBxMessage";
            this.txBxMessage.ReadOnly = true;
            this.txBxMessage.Size = new Size(296, 122);
            this.txBxMessage.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.Cancel;
            this.btnOK.Location = new Point(235, 147);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // gbMessage
            // 
            this.gbMessage.Controls.Add(this.txBxMessage);
            this.gbMessage.Controls.Add(this.btnOK);
            this.gbMessage.Location = new Point(12, 12);
            this.gbMessage.Name = "gbMessage";
            this.gbMessage.Size = new Size(316, 176);
            this.gbMessage.TabIndex = 1;
            this.gbMessage.TabStop = false;
            this.gbMessage.Text = "Message Caption";
            // 
            // StartupMessageDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(347, 200);
            this.ControlBox = false;
            this.Controls.Add(this.gbMessage);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartupMessageDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "LEAP Timesheet";
            this.gbMessage.ResumeLayout(false);
            this.gbMessage.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
