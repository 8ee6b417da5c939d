using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WirelessNetworks;

namespace WirelessWizard
{
    /// <summary>
    /// Asks for the settings of an SSID profile: SSID, broadcasting, MAC filtering, authentication
    /// and encryption, and the WPA key.
    /// </summary>
    public class CreateSSIDProfile : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelSSID;
        private TextBox textBoxSSID;
        private GroupBox groupBoxBroadcast;
        private RadioButton radioButtonBroadcastYes;
        private RadioButton radioButtonBroadcastNo;
        private GroupBox groupBoxMacFilter;
        private RadioButton radioButtonMacFilterOff;
        private RadioButton radioButtonMacFilterOn;
        private GroupBox groupBoxAuthEnc;
        private RadioButton radioButtonOpen;
        private RadioButton radioButtonWep64;
        private RadioButton radioButtonWep128;
        private RadioButton radioButtonWep64Ascii;
        private RadioButton radioButtonWepHex;
        private RadioButton radioButtonWpaPsk;
        private RadioButton radioButtonWpa2Psk;
        private Label labelKey;
        private TextBox textBoxKey;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts as cancelled, so closing the window without either button still reads as
        /// cancelled.
        /// </summary>
        private bool m_bCancelled = true;

        public CreateSSIDProfile()
        {
            InitializeComponent();
        }

        // the key is asked for the WPA choices only
        private void AuthEncChanged(object sender, EventArgs e)
        {
            // All seven choices raise this. Enabled also serves as the WPA test in PSK, and it
            // starts false because no choice is checked at first.
            textBoxKey.Enabled = radioButtonWpaPsk.Checked || radioButtonWpa2Psk.Checked;
        }

        /// <summary>
        /// The SSID entered, empty when the dialog was cancelled.
        /// </summary>
        public string SSID
        {
            get
            {
                // An empty string also comes back after OK with an empty box. The box holds at
                // most 32 characters.
                if (m_bCancelled)
                    return string.Empty;
                return textBoxSSID.Text;
            }
        }

        /// <summary>
        /// 1 to broadcast the SSID, 0 not to, -1 when the dialog was cancelled.
        /// </summary>
        public int IsBroadcastingSSID
        {
            get
            {
                if (m_bCancelled)
                    return -1;
                return radioButtonBroadcastYes.Checked ? 1 : 0;
            }
        }

        /// <summary>
        /// 0 for no MAC filtering (also when the dialog was cancelled), 1 for MAC filtering.
        /// </summary>
        public int MacFilteringChoice
        {
            get
            {
                // On cancel this gives the same 0 as "Off", so IsBroadcastingSSID returning -1 is
                // the way to tell cancellation.
                if (m_bCancelled)
                    return 0;
                return radioButtonMacFilterOn.Checked ? 1 : 0;
            }
        }

        /// <summary>
        /// The chosen authentication and encryption, NONE when none was chosen or the dialog was
        /// cancelled.
        /// </summary>
        public AuthEncry AuthEnc
        {
            get
            {
                if (m_bCancelled)
                    return AuthEncry.NONE;
                // No choice starts checked, so OK without picking one gives NONE.
                if (radioButtonOpen.Checked)
                    return AuthEncry.OPENWeb;
                else if (radioButtonWep64.Checked)
                    return AuthEncry.WEP64;
                else if (radioButtonWep128.Checked)
                    return AuthEncry.WEP128;
                else if (radioButtonWep64Ascii.Checked)
                    return AuthEncry.WEP64ASCII;
                else if (radioButtonWepHex.Checked)
                    return AuthEncry.WEPHEX;
                else if (radioButtonWpaPsk.Checked)
                    return AuthEncry.WPAPSK;
                else if (radioButtonWpa2Psk.Checked)
                    return AuthEncry.WPA2PSK;
                return AuthEncry.NONE;
            }
        }

        /// <summary>
        /// The WPA pre-shared key, null unless a WPA choice was made with a key.
        /// </summary>
        public WPAPSKKey PSK
        {
            get
            {
                // An empty key gives null even when WPA was chosen. The box holds at most 63
                // characters.
                if (m_bCancelled || !textBoxKey.Enabled || textBoxKey.Text.Length == 0)
                    return null;
                return new WPAPSKKey(true, textBoxKey.Text);
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            m_bCancelled = false;
            // Unlike the other dialogs, this OK button has no DialogResult set in the designer.
            // Without this line, closing the modal form would report Cancel.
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
            this.labelSSID = new System.Windows.Forms.Label();
            this.textBoxSSID = new System.Windows.Forms.TextBox();
            this.groupBoxBroadcast = new System.Windows.Forms.GroupBox();
            this.radioButtonBroadcastYes = new System.Windows.Forms.RadioButton();
            this.radioButtonBroadcastNo = new System.Windows.Forms.RadioButton();
            this.groupBoxMacFilter = new System.Windows.Forms.GroupBox();
            this.radioButtonMacFilterOff = new System.Windows.Forms.RadioButton();
            this.radioButtonMacFilterOn = new System.Windows.Forms.RadioButton();
            this.groupBoxAuthEnc = new System.Windows.Forms.GroupBox();
            this.radioButtonOpen = new System.Windows.Forms.RadioButton();
            this.radioButtonWep64 = new System.Windows.Forms.RadioButton();
            this.radioButtonWep128 = new System.Windows.Forms.RadioButton();
            this.radioButtonWep64Ascii = new System.Windows.Forms.RadioButton();
            this.radioButtonWepHex = new System.Windows.Forms.RadioButton();
            this.radioButtonWpaPsk = new System.Windows.Forms.RadioButton();
            this.radioButtonWpa2Psk = new System.Windows.Forms.RadioButton();
            this.labelKey = new System.Windows.Forms.Label();
            this.textBoxKey = new System.Windows.Forms.TextBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxBroadcast.SuspendLayout();
            this.groupBoxMacFilter.SuspendLayout();
            this.groupBoxAuthEnc.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSSID
            // 
            this.labelSSID.Location = new System.Drawing.Point(20, 23);
            this.labelSSID.Name = "labelSSID";
            this.labelSSID.Size = new System.Drawing.Size(80, 19);
            this.labelSSID.TabIndex = 0;
            this.labelSSID.Text = "SSID:";
            // 
            // textBoxSSID
            // 
            this.textBoxSSID.Location = new System.Drawing.Point(110, 20);
            this.textBoxSSID.MaxLength = 32;
            this.textBoxSSID.Name = "textBoxSSID";
            this.textBoxSSID.Size = new System.Drawing.Size(294, 22);
            this.textBoxSSID.TabIndex = 1;
            // 
            // groupBoxBroadcast
            // 
            this.groupBoxBroadcast.Controls.Add(this.radioButtonBroadcastYes);
            this.groupBoxBroadcast.Controls.Add(this.radioButtonBroadcastNo);
            this.groupBoxBroadcast.Location = new System.Drawing.Point(12, 56);
            this.groupBoxBroadcast.Name = "groupBoxBroadcast";
            this.groupBoxBroadcast.Size = new System.Drawing.Size(190, 82);
            this.groupBoxBroadcast.TabIndex = 2;
            this.groupBoxBroadcast.TabStop = false;
            this.groupBoxBroadcast.Text = "SSID broadcasting";
            // 
            // radioButtonBroadcastYes
            // 
            this.radioButtonBroadcastYes.Checked = true;
            this.radioButtonBroadcastYes.Location = new System.Drawing.Point(20, 24);
            this.radioButtonBroadcastYes.Name = "radioButtonBroadcastYes";
            this.radioButtonBroadcastYes.Size = new System.Drawing.Size(150, 22);
            this.radioButtonBroadcastYes.TabIndex = 0;
            this.radioButtonBroadcastYes.TabStop = true;
            this.radioButtonBroadcastYes.Text = "Broadcast";
            // 
            // radioButtonBroadcastNo
            // 
            this.radioButtonBroadcastNo.Location = new System.Drawing.Point(20, 50);
            this.radioButtonBroadcastNo.Name = "radioButtonBroadcastNo";
            this.radioButtonBroadcastNo.Size = new System.Drawing.Size(150, 22);
            this.radioButtonBroadcastNo.TabIndex = 1;
            this.radioButtonBroadcastNo.Text = "Do not broadcast";
            // 
            // groupBoxMacFilter
            // 
            this.groupBoxMacFilter.Controls.Add(this.radioButtonMacFilterOff);
            this.groupBoxMacFilter.Controls.Add(this.radioButtonMacFilterOn);
            this.groupBoxMacFilter.Location = new System.Drawing.Point(214, 56);
            this.groupBoxMacFilter.Name = "groupBoxMacFilter";
            this.groupBoxMacFilter.Size = new System.Drawing.Size(190, 82);
            this.groupBoxMacFilter.TabIndex = 3;
            this.groupBoxMacFilter.TabStop = false;
            this.groupBoxMacFilter.Text = "MAC filtering";
            // 
            // radioButtonMacFilterOff
            // 
            this.radioButtonMacFilterOff.Checked = true;
            this.radioButtonMacFilterOff.Location = new System.Drawing.Point(20, 24);
            this.radioButtonMacFilterOff.Name = "radioButtonMacFilterOff";
            this.radioButtonMacFilterOff.Size = new System.Drawing.Size(150, 22);
            this.radioButtonMacFilterOff.TabIndex = 0;
            this.radioButtonMacFilterOff.TabStop = true;
            this.radioButtonMacFilterOff.Text = "Off";
            // 
            // radioButtonMacFilterOn
            // 
            this.radioButtonMacFilterOn.Location = new System.Drawing.Point(20, 50);
            this.radioButtonMacFilterOn.Name = "radioButtonMacFilterOn";
            this.radioButtonMacFilterOn.Size = new System.Drawing.Size(150, 22);
            this.radioButtonMacFilterOn.TabIndex = 1;
            this.radioButtonMacFilterOn.Text = "On";
            // 
            // groupBoxAuthEnc
            // 
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonOpen);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWep64);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWep128);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWep64Ascii);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWepHex);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWpaPsk);
            this.groupBoxAuthEnc.Controls.Add(this.radioButtonWpa2Psk);
            this.groupBoxAuthEnc.Location = new System.Drawing.Point(12, 150);
            this.groupBoxAuthEnc.Name = "groupBoxAuthEnc";
            this.groupBoxAuthEnc.Size = new System.Drawing.Size(392, 212);
            this.groupBoxAuthEnc.TabIndex = 4;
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
            this.radioButtonOpen.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // radioButtonWep64
            // 
            this.radioButtonWep64.Location = new System.Drawing.Point(20, 50);
            this.radioButtonWep64.Name = "radioButtonWep64";
            this.radioButtonWep64.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWep64.TabIndex = 1;
            this.radioButtonWep64.Text = "WEP 64-bit";
            this.radioButtonWep64.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // radioButtonWep128
            // 
            this.radioButtonWep128.Location = new System.Drawing.Point(20, 76);
            this.radioButtonWep128.Name = "radioButtonWep128";
            this.radioButtonWep128.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWep128.TabIndex = 2;
            this.radioButtonWep128.Text = "WEP 128-bit";
            this.radioButtonWep128.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // radioButtonWep64Ascii
            // 
            this.radioButtonWep64Ascii.Location = new System.Drawing.Point(20, 102);
            this.radioButtonWep64Ascii.Name = "radioButtonWep64Ascii";
            this.radioButtonWep64Ascii.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWep64Ascii.TabIndex = 3;
            this.radioButtonWep64Ascii.Text = "WEP 64-bit, ASCII key";
            this.radioButtonWep64Ascii.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // radioButtonWepHex
            // 
            this.radioButtonWepHex.Location = new System.Drawing.Point(20, 128);
            this.radioButtonWepHex.Name = "radioButtonWepHex";
            this.radioButtonWepHex.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWepHex.TabIndex = 4;
            this.radioButtonWepHex.Text = "WEP, hex key";
            this.radioButtonWepHex.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // radioButtonWpaPsk
            // 
            this.radioButtonWpaPsk.Location = new System.Drawing.Point(20, 154);
            this.radioButtonWpaPsk.Name = "radioButtonWpaPsk";
            this.radioButtonWpaPsk.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWpaPsk.TabIndex = 5;
            this.radioButtonWpaPsk.Text = "WPA-PSK";
            this.radioButtonWpaPsk.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // radioButtonWpa2Psk
            // 
            this.radioButtonWpa2Psk.Location = new System.Drawing.Point(20, 180);
            this.radioButtonWpa2Psk.Name = "radioButtonWpa2Psk";
            this.radioButtonWpa2Psk.Size = new System.Drawing.Size(352, 22);
            this.radioButtonWpa2Psk.TabIndex = 6;
            this.radioButtonWpa2Psk.Text = "WPA2-PSK";
            this.radioButtonWpa2Psk.CheckedChanged += new System.EventHandler(this.AuthEncChanged);
            // 
            // labelKey
            // 
            this.labelKey.Location = new System.Drawing.Point(20, 379);
            this.labelKey.Name = "labelKey";
            this.labelKey.Size = new System.Drawing.Size(180, 19);
            this.labelKey.TabIndex = 5;
            this.labelKey.Text = "WPA pre-shared key:";
            // 
            // textBoxKey
            // 
            this.textBoxKey.Location = new System.Drawing.Point(200, 376);
            this.textBoxKey.Enabled = false;
            this.textBoxKey.MaxLength = 63;
            this.textBoxKey.Name = "textBoxKey";
            this.textBoxKey.Size = new System.Drawing.Size(204, 22);
            this.textBoxKey.TabIndex = 6;
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(100, 416);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 7;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 416);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 8;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // CreateSSIDProfile
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 458);
            this.Controls.Add(this.labelSSID);
            this.Controls.Add(this.textBoxSSID);
            this.Controls.Add(this.groupBoxBroadcast);
            this.Controls.Add(this.groupBoxMacFilter);
            this.Controls.Add(this.groupBoxAuthEnc);
            this.Controls.Add(this.labelKey);
            this.Controls.Add(this.textBoxKey);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateSSIDProfile";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create SSID Profile";
            this.groupBoxBroadcast.ResumeLayout(false);
            this.groupBoxMacFilter.ResumeLayout(false);
            this.groupBoxAuthEnc.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
