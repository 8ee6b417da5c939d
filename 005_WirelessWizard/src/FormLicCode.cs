using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Asks for the licence code. The licence provider compares LICCode with its own code.
    /// </summary>
    public class FormLicCode : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelLicCode;
        private TextBox textBoxLicCode;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts true so that closing the dialog any way but OK, such as the title bar close box,
        /// counts as cancelled.
        /// </summary>
        private bool m_bCancelled = true;

        public FormLicCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The code entered, or empty when the dialog was cancelled.
        /// </summary>
        public string LICCode
        {
            get
            {
                // An empty code confirmed with OK and a cancelled dialog both give an empty string
                // here.
                if (m_bCancelled)
                    return string.Empty;
                return textBoxLicCode.Text;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // Set before Close so LICCode reads the text box once the dialog returns.
            m_bCancelled = false;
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
            this.labelLicCode = new System.Windows.Forms.Label();
            this.textBoxLicCode = new System.Windows.Forms.TextBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelLicCode
            // 
            this.labelLicCode.Location = new System.Drawing.Point(20, 20);
            this.labelLicCode.Name = "labelLicCode";
            this.labelLicCode.Size = new System.Drawing.Size(300, 19);
            this.labelLicCode.TabIndex = 0;
            this.labelLicCode.Text = "Enter the license code:";
            // 
            // textBoxLicCode
            // 
            this.textBoxLicCode.Location = new System.Drawing.Point(23, 48);
            this.textBoxLicCode.Name = "textBoxLicCode";
            this.textBoxLicCode.Size = new System.Drawing.Size(290, 22);
            this.textBoxLicCode.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(60, 92);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(183, 92);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // FormLicCode
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(336, 138);
            this.Controls.Add(this.labelLicCode);
            this.Controls.Add(this.textBoxLicCode);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLicCode";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License Code";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
