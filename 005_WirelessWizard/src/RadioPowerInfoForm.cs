using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Asks whether to power the wireless radio of the selected access points on or off.
    /// </summary>
    public class RadioPowerInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxPower;
        private RadioButton radioButtonPowerOn;
        private RadioButton radioButtonPowerOff;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Stays true unless OK is clicked, so closing from the title bar also gives -1.
        /// </summary>
        private bool m_bCancelled = true;

        public RadioPowerInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 1 to power the radio on, 0 to power it off, -1 when no decision was made.
        /// </summary>
        public int PowerOnOff
        {
            get
            {
                if (m_bCancelled)
                    return -1;
                // Neither option starts checked, so OK without a choice falls through to -1, the
                // same as a cancel.
                if (radioButtonPowerOn.Checked)
                    return 1;
                else if (radioButtonPowerOff.Checked)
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
            this.groupBoxPower = new System.Windows.Forms.GroupBox();
            this.radioButtonPowerOn = new System.Windows.Forms.RadioButton();
            this.radioButtonPowerOff = new System.Windows.Forms.RadioButton();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxPower.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxPower
            // 
            this.groupBoxPower.Controls.Add(this.radioButtonPowerOn);
            this.groupBoxPower.Controls.Add(this.radioButtonPowerOff);
            this.groupBoxPower.Location = new System.Drawing.Point(12, 12);
            this.groupBoxPower.Name = "groupBoxPower";
            this.groupBoxPower.Size = new System.Drawing.Size(392, 82);
            this.groupBoxPower.TabIndex = 0;
            this.groupBoxPower.TabStop = false;
            this.groupBoxPower.Text = "Wireless radio";
            // 
            // radioButtonPowerOn
            // 
            this.radioButtonPowerOn.Location = new System.Drawing.Point(20, 24);
            this.radioButtonPowerOn.Name = "radioButtonPowerOn";
            this.radioButtonPowerOn.Size = new System.Drawing.Size(352, 22);
            this.radioButtonPowerOn.TabIndex = 0;
            this.radioButtonPowerOn.Text = "Power on the wireless radio";
            // 
            // radioButtonPowerOff
            // 
            this.radioButtonPowerOff.Location = new System.Drawing.Point(20, 50);
            this.radioButtonPowerOff.Name = "radioButtonPowerOff";
            this.radioButtonPowerOff.Size = new System.Drawing.Size(352, 22);
            this.radioButtonPowerOff.TabIndex = 1;
            this.radioButtonPowerOff.Text = "Power off the wireless radio";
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
            // RadioPowerInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 152);
            this.Controls.Add(this.groupBoxPower);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RadioPowerInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Radio Power";
            this.groupBoxPower.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
