using System;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Asked at start-up: is this PC connected to the access points by wire or by wireless, and
    /// if by wireless, through which of its network adapters.
    /// </summary>
    public class FormConnectionType : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxConnection;
        private RadioButton radioButtonWired;
        private RadioButton radioButtonWireless;
        private Label labelAdapter;
        private ComboBox comboBoxAdapters;
        private Button m_okButton;
        private Button m_cancelButton;

        private bool m_bCancelled = true;
        /// <summary>
        /// Set only when OK is pressed with wireless chosen.
        /// </summary>
        private string m_wirelessMAC = string.Empty;

        public FormConnectionType()
        {
            InitializeComponent();
            ListAdapters();
        }

        /// <summary>
        /// Fills the adapter list with the descriptions of this PC's network adapters, from the
        /// same WMI class that WindowsNetworkWMI reads. Without WMI the list stays empty and only
        /// a wired connection can be chosen.
        /// </summary>
        private void ListAdapters()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "Select * from Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject adapter in searcher.Get())
                {
                    string desc = (string)adapter["Description"];
                    // Entries without a MAC address are left out. The description is what the MAC
                    // is looked up by on OK.
                    if (desc != null && adapter["MACAddress"] != null)
                        comboBoxAdapters.Items.Add(desc);
                }
            }
            catch (Exception)
            {
                // A failure part way through drops the entries already added, so the list holds
                // either every adapter found or none.
                comboBoxAdapters.Items.Clear();
            }
            // Selecting the first entry keeps SelectedItem non-null whenever wireless can be
            // chosen. With no entries, the wired button, checked by default, is the only choice.
            if (comboBoxAdapters.Items.Count > 0)
                comboBoxAdapters.SelectedIndex = 0;
            else
                radioButtonWireless.Enabled = false;
        }

        private void ConnectionChanged(object sender, EventArgs e)
        {
            comboBoxAdapters.Enabled = radioButtonWireless.Checked;
        }

        public bool UseWireless
        {
            get
            {
                // A cancelled dialog always reads as wired.
                return !m_bCancelled && radioButtonWireless.Checked;
            }
        }

        /// <summary>
        /// Description of the chosen wireless adapter, empty unless UseWireless.
        /// </summary>
        public string WirelessDescription
        {
            get
            {
                if (!UseWireless)
                    return string.Empty;
                return (string)comboBoxAdapters.SelectedItem;
            }
        }

        /// <summary>
        /// MAC address of the chosen wireless adapter as WMI gives it ("xx:xx:xx:xx:xx:xx"),
        /// empty unless UseWireless.
        /// </summary>
        public string WirelessMAC
        {
            get
            {
                if (!UseWireless)
                    return string.Empty;
                return m_wirelessMAC;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            m_bCancelled = false;
            if (radioButtonWireless.Checked)
            {
                string mac = WindowsNetworkWMI.GetDeviceMacFromDesc((string)comboBoxAdapters.SelectedItem);
                // A null lookup becomes empty, so WirelessMAC is never null but may be empty even
                // with UseWireless.
                m_wirelessMAC = (mac == null) ? string.Empty : mac;
            }
            // The OK button has no DialogResult of its own; this makes ShowDialog return OK.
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
            this.groupBoxConnection = new System.Windows.Forms.GroupBox();
            this.radioButtonWired = new System.Windows.Forms.RadioButton();
            this.radioButtonWireless = new System.Windows.Forms.RadioButton();
            this.labelAdapter = new System.Windows.Forms.Label();
            this.comboBoxAdapters = new System.Windows.Forms.ComboBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxConnection
            // 
            this.groupBoxConnection.Controls.Add(this.radioButtonWired);
            this.groupBoxConnection.Controls.Add(this.radioButtonWireless);
            this.groupBoxConnection.Controls.Add(this.labelAdapter);
            this.groupBoxConnection.Controls.Add(this.comboBoxAdapters);
            this.groupBoxConnection.Location = new System.Drawing.Point(12, 12);
            this.groupBoxConnection.Name = "groupBoxConnection";
            this.groupBoxConnection.Size = new System.Drawing.Size(392, 150);
            this.groupBoxConnection.TabIndex = 0;
            this.groupBoxConnection.TabStop = false;
            this.groupBoxConnection.Text = "How is this PC connected to the access points?";
            // 
            // radioButtonWired
            // 
            this.radioButtonWired.Checked = true;
            this.radioButtonWired.Location = new System.Drawing.Point(20, 28);
            this.radioButtonWired.Name = "radioButtonWired";
            this.radioButtonWired.Size = new System.Drawing.Size(350, 22);
            this.radioButtonWired.TabIndex = 0;
            this.radioButtonWired.TabStop = true;
            this.radioButtonWired.Text = "Wired connection";
            this.radioButtonWired.CheckedChanged += new System.EventHandler(this.ConnectionChanged);
            // 
            // radioButtonWireless
            // 
            this.radioButtonWireless.Location = new System.Drawing.Point(20, 56);
            this.radioButtonWireless.Name = "radioButtonWireless";
            this.radioButtonWireless.Size = new System.Drawing.Size(350, 22);
            this.radioButtonWireless.TabIndex = 1;
            this.radioButtonWireless.Text = "Wireless connection";
            this.radioButtonWireless.CheckedChanged += new System.EventHandler(this.ConnectionChanged);
            // 
            // labelAdapter
            // 
            this.labelAdapter.Location = new System.Drawing.Point(38, 88);
            this.labelAdapter.Name = "labelAdapter";
            this.labelAdapter.Size = new System.Drawing.Size(300, 19);
            this.labelAdapter.TabIndex = 2;
            this.labelAdapter.Text = "Wireless adapter:";
            // 
            // comboBoxAdapters
            // 
            this.comboBoxAdapters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAdapters.Enabled = false;
            this.comboBoxAdapters.Location = new System.Drawing.Point(41, 112);
            this.comboBoxAdapters.Name = "comboBoxAdapters";
            this.comboBoxAdapters.Size = new System.Drawing.Size(330, 24);
            this.comboBoxAdapters.TabIndex = 3;
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(100, 178);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 1;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 178);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // FormConnectionType
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 220);
            this.Controls.Add(this.groupBoxConnection);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConnectionType";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connection Type";
            this.groupBoxConnection.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
