using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Lets the user choose the authentication and encryption to set on the selected access points.
    /// </summary>
    public class AuthenticationEncryptionTypeInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxAuthEnc;
        private RadioButton radioButtonOpen;
        private RadioButton radioButtonWep;
        private RadioButton radioButtonSharedKey;
        private RadioButton radioButtonDynamicWep;
        private RadioButton radioButtonOpenRadius;
        private RadioButton radioButtonTkipMixedTkip;
        private RadioButton radioButtonTkipPskTkip;
        private RadioButton radioButtonTkipPskAes;
        private RadioButton radioButtonTkipEnterTkip;
        private RadioButton radioButtonTkipEnterAes;
        private RadioButton radioButtonAesRadius;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts true, so closing the window any way other than OK makes AuthEnc return None.
        /// </summary>
        private bool m_bCancelled = true;

        public AuthenticationEncryptionTypeInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen authentication and encryption, None when nothing was chosen or the dialog
        /// was cancelled.
        /// </summary>
        public AuthEncry AuthEnc
        {
            get
            {
                if (m_bCancelled)
                    return AuthEncry.None;
                // All the buttons share one group box, so at most one is checked and the order of
                // these checks does not matter. No button starts checked.
                if (radioButtonOpen.Checked)
                    return AuthEncry.Open;
                else if (radioButtonWep.Checked)
                    return AuthEncry.Wep;
                else if (radioButtonSharedKey.Checked)
                    return AuthEncry.SharedKey;
                else if (radioButtonDynamicWep.Checked)
                    return AuthEncry.DynamicWep;
                else if (radioButtonOpenRadius.Checked)
                    return AuthEncry.OpenRadius;
                else if (radioButtonTkipMixedTkip.Checked)
                    return AuthEncry.TkipMixedTkip;
                else if (radioButtonTkipPskTkip.Checked)
                    return AuthEncry.TkipPskTkip;
                else if (radioButtonTkipPskAes.Checked)
                    return AuthEncry.TkipPskAes;
                else if (radioButtonTkipEnterTkip.Checked)
                    return AuthEncry.TkipEnterTkip;
                else if (radioButtonTkipEnterAes.Checked)
                    return AuthEncry.TkipEnterAes;
                else if (radioButtonAesRadius.Checked)
                    return AuthEncry.AesRadius;
                // Reached when OK is pressed with no button chosen.
                return AuthEncry.None;
            }
        }

        /// <summary>
        /// The flag is set before Close, because AuthEnc is read after the dialog has closed.
        /// </summary>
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
            this.groupBoxAuthEnc = new System.Windows.Forms.GroupBox();
            this.radioButtonOpen = new System.Windows.Forms.RadioButton();
            this.radioButtonWep = new System.Windows.Forms.RadioButton();
            this.radioButtonSharedKey = new System.Windows.Forms.RadioButton();
            this.radioButtonDynamicWep = new System.Windows.Forms.RadioButton();
            this.radioButtonOpenRadius = new System.Windows.Forms.RadioButton();
            this.radioButtonTkipMixedTkip = new System.Windows.Forms.RadioButton();
            this.radioButtonTkipPskTkip = new System.Windows.Forms.RadioButton();
            this.radioButtonTkipPskAes = new System.Windows.Forms.RadioButton();
            this.radioButtonTkipEnterTkip = new System.Windows.Forms.RadioButton();
            this.radioButtonTkipEnterAes = new System.Windows.Forms.RadioButton();
            this.radioButtonAesRadius = new System.Windows.Forms.RadioButton();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxAuthEnc.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxAuthEnc
            // 
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonOpen);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWep);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonSharedKey);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonDynamicWep);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonOpenRadius);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonTkipMixedTkip);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonTkipPskTkip);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonTkipPskAes);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonTkipEnterTkip);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonTkipEnterAes);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonAesRadius);
            this.groupBoxAuthEnc.Location = new System.Drawing.Point(12, 12);
            this.groupBoxAuthEnc.Name = "groupBoxAuthEnc";
            this.groupBoxAuthEnc.Size = new System.Drawing.Size(392, 316);
            this.groupBoxAuthEnc.TabIndex = 0;
            this.groupBoxAuthEnc.TabStop = false;
            this.groupBoxAuthEnc.Text = "Authentication and encryption";
            // 
            // radioButtonOpen
            // 
            this.radioButtonOpen.Location = new System.Drawing.Point(20, 24);
            this.radioButtonOpen.Name = "radioButtonOpen";
            this.radioButtonOpen.Size = new System.Drawing.Size(352, 22);
            this.radioButtonOpen.TabIndex = 0;
            this.radioButtonOpen.Text = "Open system, no encryption";
            // 
            // radioButtonWep
            // 
            this.radioButtonWep.Location = new System.Drawing.Point(20, 50);
            this.radioButtonWep.Name = "radioButtonWep";
            this.radioButtonWep.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWep.TabIndex = 1;
            this.radioButtonWep.Text = "Open system with WEP";
            // 
            // radioButtonSharedKey
            // 
            this.radioButtonSharedKey.Location = new System.Drawing.Point(20, 76);
            this.radioButtonSharedKey.Name = "radioButtonSharedKey";
            this.radioButtonSharedKey.Size = new System.Drawing.Size(352, 22);
            this.radioButtonSharedKey.TabIndex = 2;
            this.radioButtonSharedKey.Text = "Shared key authentication (WEP)";
            // 
            // radioButtonDynamicWep
            // 
            this.radioButtonDynamicWep.Location = new System.Drawing.Point(20, 102);
            this.radioButtonDynamicWep.Name = "radioButtonDynamicWep";
            this.radioButtonDynamicWep.Size = new System.Drawing.Size(352, 22);
            this.radioButtonDynamicWep.TabIndex = 3;
            this.radioButtonDynamicWep.Text = "802.1X with dynamic WEP";
            // 
            // radioButtonOpenRadius
            // 
            this.radioButtonOpenRadius.Location = new System.Drawing.Point(20, 128);
            this.radioButtonOpenRadius.Name = "radioButtonOpenRadius";
            this.radioButtonOpenRadius.Size = new System.Drawing.Size(352, 22);
            this.radioButtonOpenRadius.TabIndex = 4;
            this.radioButtonOpenRadius.Text = "Open system with RADIUS server";
            // 
            // radioButtonTkipMixedTkip
            // 
            this.radioButtonTkipMixedTkip.Location = new System.Drawing.Point(20, 154);
            this.radioButtonTkipMixedTkip.Name = "radioButtonTkipMixedTkip";
            this.radioButtonTkipMixedTkip.Size = new System.Drawing.Size(352, 22);
            this.radioButtonTkipMixedTkip.TabIndex = 5;
            this.radioButtonTkipMixedTkip.Text = "WPA/WPA2 mixed PSK, TKIP and AES";
            // 
            // radioButtonTkipPskTkip
            // 
            this.radioButtonTkipPskTkip.Location = new System.Drawing.Point(20, 180);
            this.radioButtonTkipPskTkip.Name = "radioButtonTkipPskTkip";
            this.radioButtonTkipPskTkip.Size = new System.Drawing.Size(352, 22);
            this.radioButtonTkipPskTkip.TabIndex = 6;
            this.radioButtonTkipPskTkip.Text = "WPA-PSK, TKIP";
            // 
            // radioButtonTkipPskAes
            // 
            this.radioButtonTkipPskAes.Location = new System.Drawing.Point(20, 206);
            this.radioButtonTkipPskAes.Name = "radioButtonTkipPskAes";
            this.radioButtonTkipPskAes.Size = new System.Drawing.Size(352, 22);
            this.radioButtonTkipPskAes.TabIndex = 7;
            this.radioButtonTkipPskAes.Text = "WPA-PSK, AES";
            // 
            // radioButtonTkipEnterTkip
            // 
            this.radioButtonTkipEnterTkip.Location = new System.Drawing.Point(20, 232);
            this.radioButtonTkipEnterTkip.Name = "radioButtonTkipEnterTkip";
            this.radioButtonTkipEnterTkip.Size = new System.Drawing.Size(352, 22);
            this.radioButtonTkipEnterTkip.TabIndex = 8;
            this.radioButtonTkipEnterTkip.Text = "WPA2-PSK, TKIP";
            // 
            // radioButtonTkipEnterAes
            // 
            this.radioButtonTkipEnterAes.Location = new System.Drawing.Point(20, 258);
            this.radioButtonTkipEnterAes.Name = "radioButtonTkipEnterAes";
            this.radioButtonTkipEnterAes.Size = new System.Drawing.Size(352, 22);
            this.radioButtonTkipEnterAes.TabIndex = 9;
            this.radioButtonTkipEnterAes.Text = "WPA2-PSK, AES";
            // 
            // radioButtonAesRadius
            // 
            this.radioButtonAesRadius.Location = new System.Drawing.Point(20, 284);
            this.radioButtonAesRadius.Name = "radioButtonAesRadius";
            this.radioButtonAesRadius.Size = new System.Drawing.Size(352, 22);
            this.radioButtonAesRadius.TabIndex = 10;
            this.radioButtonAesRadius.Text = "WPA2 with RADIUS server, AES";
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(96, 344);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 1;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(226, 344);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // AuthenticationEncryptionTypeInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 386);
            this.Controls.Add(this.groupBoxAuthEnc);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthenticationEncryptionTypeInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Authentication and Encryption";
            this.groupBoxAuthEnc.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
