using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Lets the user pick one of the channels an access point supports. The drivers name them
    /// "auto" and "Channel N (F MHz)".
    /// </summary>
    public class ChannelFreqInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelChannel;
        private ComboBox comboBoxChannels;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts as cancelled, so closing the window without either button still reads as
        /// cancelled.
        /// </summary>
        private bool m_bCancelled = true;

        public ChannelFreqInfoForm(string[] supportedChannels)
        {
            InitializeComponent();
            if (supportedChannels != null)
                comboBoxChannels.Items.AddRange(supportedChannels);
        }

        /// <summary>
        /// The chosen channel number, 0 for auto channel, -1 when nothing valid was chosen.
        /// </summary>
        public int Channel
        {
            get
            {
                // The list is drop-down only, so a selected item is always one of the strings
                // passed in.
                if (m_bCancelled || comboBoxChannels.SelectedIndex < 0)
                    return -1;
                return ChannelOf((string)comboBoxChannels.SelectedItem);
            }
        }

        /// <summary>
        /// Maps an item text to its channel number: "auto" in any case with surrounding spaces
        /// gives 0, and text without a digit gives -1.
        /// </summary>
        private static int ChannelOf(string item)
        {
            if (item == null)
                return -1;
            if (item.Trim().Equals("auto", StringComparison.OrdinalIgnoreCase))
                return 0;
            // the channel number is the first number in the text
            int start = 0;
            while (start < item.Length && !char.IsDigit(item[start]))
                start++;
            int end = start;
            while (end < item.Length && char.IsDigit(item[end]))
                end++;
            if (end == start)
                return -1;
            // Only the first run of digits is read. For "Channel 11 (2462 MHz)", start is 8 and
            // end is 10, giving 11; the frequency is never reached.
            return int.Parse(item.Substring(start, end - start));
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
            this.labelChannel = new System.Windows.Forms.Label();
            this.comboBoxChannels = new System.Windows.Forms.ComboBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelChannel
            // 
            this.labelChannel.Location = new System.Drawing.Point(20, 20);
            this.labelChannel.Name = "labelChannel";
            this.labelChannel.Size = new System.Drawing.Size(290, 19);
            this.labelChannel.TabIndex = 0;
            this.labelChannel.Text = "Channel and frequency:";
            // 
            // comboBoxChannels
            // 
            this.comboBoxChannels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChannels.Location = new System.Drawing.Point(23, 48);
            this.comboBoxChannels.Name = "comboBoxChannels";
            this.comboBoxChannels.Size = new System.Drawing.Size(290, 24);
            this.comboBoxChannels.TabIndex = 1;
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
            // ChannelFreqInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(336, 138);
            this.Controls.Add(this.labelChannel);
            this.Controls.Add(this.comboBoxChannels);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChannelFreqInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Channel and Frequency";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
