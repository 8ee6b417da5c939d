using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace WirelessWizard
{
    /// <summary>
    /// Asks for a MAC address to add to the MAC filter list of the selected access points.
    /// </summary>
    public class AddMacAddressInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelAddress;
        private TextBox textBoxAddress;
        private GroupBox groupBoxList;
        private RadioButton radioButtonForwarding;
        private RadioButton radioButtonBlocking;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts true, so closing the window any way other than OK reads as cancelled.
        /// </summary>
        private bool m_bCancelled = true;

        public AddMacAddressInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The MAC address entered, empty when the dialog was cancelled.
        /// </summary>
        public string Address
        {
            get
            {
                if (m_bCancelled)
                    return string.Empty;
                // Trimmed and otherwise returned as typed. The box allows 17 characters: 6
                // two-digit pairs plus 5 colons.
                return textBoxAddress.Text.Trim();
            }
        }

        /// <summary>
        /// True when the address goes to the blocking list instead of the forwarding list.
        /// </summary>
        public bool AddToBlocking
        {
            get
            {
                // A cancelled dialog never reports the blocking list.
                return !m_bCancelled && radioButtonBlocking.Checked;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            m_bCancelled = false;
            // The OK button has no DialogResult of its own, so this is the only path by which
            // ShowDialog returns OK.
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
            this.labelAddress = new System.Windows.Forms.Label();
            this.textBoxAddress = new System.Windows.Forms.TextBox();
            this.groupBoxList = new System.Windows.Forms.GroupBox();
            this.radioButtonForwarding = new System.Windows.Forms.RadioButton();
            this.radioButtonBlocking = new System.Windows.Forms.RadioButton();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxList.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelAddress
            // 
            this.labelAddress.Location = new System.Drawing.Point(20, 20);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Size = new System.Drawing.Size(380, 19);
            this.labelAddress.TabIndex = 0;
            this.labelAddress.Text = "MAC address (00:11:22:33:44:55):";
            // 
            // textBoxAddress
            // 
            this.textBoxAddress.Location = new System.Drawing.Point(23, 48);
            this.textBoxAddress.MaxLength = 17;
            this.textBoxAddress.Name = "textBoxAddress";
            this.textBoxAddress.Size = new System.Drawing.Size(370, 22);
            this.textBoxAddress.TabIndex = 1;
            // 
            // groupBoxList
            // 
            this.groupBoxList.Controls.Add(this.radioButtonForwarding);
            this.groupBoxList.Controls.Add(this.radioButtonBlocking);
            this.groupBoxList.Location = new System.Drawing.Point(12, 84);
            this.groupBoxList.Name = "groupBoxList";
            this.groupBoxList.Size = new System.Drawing.Size(392, 82);
            this.groupBoxList.TabIndex = 2;
            this.groupBoxList.TabStop = false;
            this.groupBoxList.Text = "Add the address to";
            // 
            // radioButtonForwarding
            // 
            this.radioButtonForwarding.Checked = true;
            this.radioButtonForwarding.Location = new System.Drawing.Point(20, 24);
            this.radioButtonForwarding.Name = "radioButtonForwarding";
            this.radioButtonForwarding.Size = new System.Drawing.Size(352, 22);
            this.radioButtonForwarding.TabIndex = 0;
            this.radioButtonForwarding.TabStop = true;
            this.radioButtonForwarding.Text = "the forwarding (allowed) list";
            // 
            // radioButtonBlocking
            // 
            this.radioButtonBlocking.Location = new System.Drawing.Point(20, 50);
            this.radioButtonBlocking.Name = "radioButtonBlocking";
            this.radioButtonBlocking.Size = new System.Drawing.Size(352, 22);
            this.radioButtonBlocking.TabIndex = 1;
            this.radioButtonBlocking.Text = "the blocking list";
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(100, 182);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 3;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 182);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 4;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // AddMacAddressInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 224);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.textBoxAddress);
            this.Controls.Add(this.groupBoxList);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddMacAddressInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add MAC Address";
            this.groupBoxList.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
