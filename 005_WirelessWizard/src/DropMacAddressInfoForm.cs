using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace WirelessWizard
{
    /// <summary>
    /// Lets the user pick the MAC addresses to drop from the MAC filter list of the selected access points.
    /// </summary>
    public class DropMacAddressInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelAddresses;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// The addresses found in the access points' lists; the caller fills it before showing the dialog.
        /// </summary>
        public ListBox m_listBoxAddresses;

        /// <summary>
        /// Starts as cancelled, so closing the dialog by its title bar also gives no addresses.
        /// </summary>
        private bool m_bCancelled = true;

        public DropMacAddressInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected addresses (strings), null when the dialog was cancelled.
        /// </summary>
        public ArrayList AddressesToDrop
        {
            get
            {
                if (m_bCancelled)
                    return null;
                ArrayList addresses = new ArrayList();
                // An OK with nothing selected gives an empty list, so only null means cancelled.
                // The strings are copied, so the result does not change with later selections.
                foreach (object item in m_listBoxAddresses.SelectedItems)
                    addresses.Add(item.ToString());
                return addresses;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // The button's DialogResult also closes a modal dialog; this flag is what
            // AddressesToDrop reads.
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
            this.labelAddresses = new System.Windows.Forms.Label();
            this.m_listBoxAddresses = new System.Windows.Forms.ListBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelAddresses
            // 
            this.labelAddresses.Location = new System.Drawing.Point(20, 20);
            this.labelAddresses.Name = "labelAddresses";
            this.labelAddresses.Size = new System.Drawing.Size(380, 19);
            this.labelAddresses.TabIndex = 0;
            this.labelAddresses.Text = "Select the MAC addresses to drop from the list:";
            // 
            // m_listBoxAddresses
            // 
            this.m_listBoxAddresses.Location = new System.Drawing.Point(23, 48);
            this.m_listBoxAddresses.Name = "m_listBoxAddresses";
            this.m_listBoxAddresses.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.m_listBoxAddresses.Size = new System.Drawing.Size(370, 180);
            this.m_listBoxAddresses.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(100, 244);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 244);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // DropMacAddressInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 290);
            this.Controls.Add(this.labelAddresses);
            this.Controls.Add(this.m_listBoxAddresses);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DropMacAddressInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Drop MAC Address";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
