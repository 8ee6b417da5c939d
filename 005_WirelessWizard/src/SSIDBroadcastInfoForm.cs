using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Asks whether the selected access points broadcast their SSID.
    /// </summary>
    public class SSIDBroadcastInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxBroadcast;
        private RadioButton radioButtonEnable;
        private RadioButton radioButtonDisable;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Stays true unless OK is clicked, so closing from the title bar also gives -1.
        /// </summary>
        private bool m_bCancelled = true;

        public SSIDBroadcastInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 1 to broadcast the SSID, 0 not to, -1 when no decision was made.
        /// </summary>
        public int BroadcastOrNot
        {
            get
            {
                if (m_bCancelled)
                    return -1;
                // Neither option starts checked, so OK without a choice falls through to -1, the
                // same as a cancel.
                if (radioButtonEnable.Checked)
                    return 1;
                else if (radioButtonDisable.Checked)
                    return 0;
                // Reached only after OK with no option selected.
                return -1;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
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
            this.groupBoxBroadcast = new System.Windows.Forms.GroupBox();
            this.radioButtonEnable = new System.Windows.Forms.RadioButton();
            this.radioButtonDisable = new System.Windows.Forms.RadioButton();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxBroadcast.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBroadcast
            // 
            this.groupBoxBroadcast.Controls.Add(this.radioButtonEnable);
            this.groupBoxBroadcast.Controls.Add(this.radioButtonDisable);
            this.groupBoxBroadcast.Location = new System.Drawing.Point(12, 12);
            this.groupBoxBroadcast.Name = "groupBoxBroadcast";
            this.groupBoxBroadcast.Size = new System.Drawing.Size(392, 82);
            this.groupBoxBroadcast.TabIndex = 0;
            this.groupBoxBroadcast.TabStop = false;
            this.groupBoxBroadcast.Text = "SSID broadcasting";
            // 
            // radioButtonEnable
            // 
            this.radioButtonEnable.Location = new System.Drawing.Point(20, 24);
            this.radioButtonEnable.Name = "radioButtonEnable";
            this.radioButtonEnable.Size = new System.Drawing.Size(352, 22);
            this.radioButtonEnable.TabIndex = 0;
            this.radioButtonEnable.Text = "Enable SSID broadcasting";
            // 
            // radioButtonDisable
            // 
            this.radioButtonDisable.Location = new System.Drawing.Point(20, 50);
            this.radioButtonDisable.Name = "radioButtonDisable";
            this.radioButtonDisable.Size = new System.Drawing.Size(352, 22);
            this.radioButtonDisable.TabIndex = 1;
            this.radioButtonDisable.Text = "Disable SSID broadcasting";
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(96, 110);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 1;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(226, 110);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // SSIDBroadcastInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 152);
            this.Controls.Add(this.groupBoxBroadcast);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SSIDBroadcastInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure SSID Broadcasting";
            this.groupBoxBroadcast.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
