using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WirelessNetworks;

namespace WirelessWizard
{
    /// <summary>
    /// Asks for the WPA pre-shared key to set on the selected access points.
    /// </summary>
    public class WpaPskKeyInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelKey;
        private TextBox textBoxKey;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts true, so closing the dialog any way but OK leaves PSK null.
        /// </summary>
        private bool m_bCancelled = true;

        public WpaPskKeyInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The key entered as a pass phrase, null when the dialog was cancelled.
        /// </summary>
        public WPAPSKKey PSK
        {
            get
            {
                if (m_bCancelled)
                    return null;
                // Each read builds a new key from the current text. The box caps that text at 63
                // characters.
                return new WPAPSKKey(true, textBoxKey.Text);
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            m_bCancelled = false;
            // Unlike the Cancel button, the OK button carries no DialogResult of its own, so it is
            // set here. A modal form closed with none set makes ShowDialog return Cancel.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            m_bCancelled = true;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.labelKey = new System.Windows.Forms.Label();
            this.textBoxKey = new System.Windows.Forms.TextBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelKey
            // 
            this.labelKey.Location = new System.Drawing.Point(20, 20);
            this.labelKey.Name = "labelKey";
            this.labelKey.Size = new System.Drawing.Size(380, 19);
            this.labelKey.TabIndex = 0;
            this.labelKey.Text = "WPA pre-shared key (pass phrase of 8 to 63 characters):";
            // 
            // textBoxKey
            // 
            this.textBoxKey.Location = new System.Drawing.Point(23, 48);
            this.textBoxKey.MaxLength = 63;
            this.textBoxKey.Name = "textBoxKey";
            this.textBoxKey.Size = new System.Drawing.Size(370, 22);
            this.textBoxKey.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(100, 92);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 92);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // WpaPskKeyInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 138);
            this.Controls.Add(this.labelKey);
            this.Controls.Add(this.textBoxKey);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WpaPskKeyInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WPA Pre-Shared Key";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
