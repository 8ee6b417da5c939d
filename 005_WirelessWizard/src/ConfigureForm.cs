using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace WirelessWizard
{
    /// <summary>
    /// Lets the user pick one of the configuration items offered.
    /// </summary>
    public class ConfigureForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelItems;
        private ListBox listBoxItems;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts as cancelled, so closing the window without either button still reads as
        /// cancelled.
        /// </summary>
        private bool m_bCancelled = true;

        /// <summary>
        /// Every element must be a ConfigItems: the typed foreach casts each one and throws on
        /// anything else.
        /// </summary>
        public ConfigureForm(ArrayList items)
        {
            InitializeComponent();
            foreach (ConfigItems item in items)
                listBoxItems.Items.Add(item);
        }

        /// <summary>
        /// The id of the chosen item, Miscellaneous (nothing to do) when none was chosen or the
        /// dialog was cancelled.
        /// </summary>
        public ConfigItemIds ItemToConfig
        {
            get
            {
                // SelectedItem is null when nothing is selected, which yields Miscellaneous.
                ConfigItems item = listBoxItems.SelectedItem as ConfigItems;
                if (m_bCancelled || item == null)
                    return ConfigItemIds.Miscellaneous;
                return item.Id;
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
            this.labelItems = new System.Windows.Forms.Label();
            this.listBoxItems = new System.Windows.Forms.ListBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelItems
            // 
            this.labelItems.Location = new System.Drawing.Point(20, 20);
            this.labelItems.Name = "labelItems";
            this.labelItems.Size = new System.Drawing.Size(380, 19);
            this.labelItems.TabIndex = 0;
            this.labelItems.Text = "Choose what to configure on the selected access points:";
            // 
            // listBoxItems
            // 
            this.listBoxItems.Location = new System.Drawing.Point(23, 48);
            this.listBoxItems.Name = "listBoxItems";
            this.listBoxItems.Size = new System.Drawing.Size(370, 132);
            this.listBoxItems.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(100, 196);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 196);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // ConfigureForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 242);
            this.Controls.Add(this.labelItems);
            this.Controls.Add(this.listBoxItems);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
