using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Asks for an access point's IP address, administrator name and password, and model.
    /// </summary>
    public class BasicSettingInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelIPAddress;
        private TextBox textBoxIPAddress;
        private Label labelUsername;
        private TextBox textBoxUsername;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Label labelAPType;
        private ComboBox comboBoxAPType;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Stays true unless OK is pressed, which includes closing by the title bar.
        /// </summary>
        private bool m_bCancelled = true;
        private bool m_bModified = false;

        public BasicSettingInfoForm()
        {
            // The items are added in enum order starting at 0, so an item's index equals its
            // AccessPointTypes value. This holds only while those values run 0..Length-1 without
            // gaps.
            InitializeComponent();
            // one entry per driver, in the order of AccessPointTypes
            for (int i = 0; i < AccessPointTypesArray.APTypesArray.Length; i++)
                comboBoxAPType.Items.Add(((AccessPointTypes)i).ToString());
            // Cleared after setup so the dialog opens unmodified.
            m_bModified = false;
        }

        /// <summary>
        /// Wired to TextChanged on the three text boxes and to SelectedIndexChanged on the combo
        /// box.
        /// </summary>
        private void SettingChanged(object sender, EventArgs e)
        {
            m_bModified = true;
        }

        public bool Cancelled
        {
            get { return m_bCancelled; }
        }

        /// <summary>
        /// True when the user changed a field after the dialog was opened or last filled in.
        /// </summary>
        public bool Modified
        {
            get { return m_bModified; }
        }

        public string APIPAddress
        {
            get { return textBoxIPAddress.Text; }
            set
            {
                textBoxIPAddress.Text = value;
                // The assignment raises TextChanged, which sets the flag, so the reset must come
                // after it. Any setter also clears changes the user made earlier.
                m_bModified = false;
            }
        }

        public string Username
        {
            get { return textBoxUsername.Text; }
            set
            {
                textBoxUsername.Text = value;
                m_bModified = false;
            }
        }

        public string Password
        {
            get { return textBoxPassword.Text; }
            set
            {
                textBoxPassword.Text = value;
                m_bModified = false;
            }
        }

        /// <summary>
        /// The chosen model; NONE when none is chosen.
        /// </summary>
        public AccessPointTypes APType
        {
            get
            {
                // SelectedIndex is -1 when nothing is chosen.
                if (comboBoxAPType.SelectedIndex < 0)
                    return AccessPointTypes.NONE;
                return (AccessPointTypes)comboBoxAPType.SelectedIndex;
            }
            set
            {
                int index = (int)value;
                // A value with no entry clears the selection and so reads back as NONE.
                if (index < 0 || index >= comboBoxAPType.Items.Count)
                    index = -1;
                comboBoxAPType.SelectedIndex = index;
                m_bModified = false;
            }
        }

        /// <summary>
        /// OK also carries DialogResult.OK, so the form closes either way; the flag is what callers
        /// check.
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
            this.labelIPAddress = new System.Windows.Forms.Label();
            this.textBoxIPAddress = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelAPType = new System.Windows.Forms.Label();
            this.comboBoxAPType = new System.Windows.Forms.ComboBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelIPAddress
            // 
            this.labelIPAddress.Location = new System.Drawing.Point(20, 23);
            this.labelIPAddress.Name = "labelIPAddress";
            this.labelIPAddress.Size = new System.Drawing.Size(130, 19);
            this.labelIPAddress.TabIndex = 0;
            this.labelIPAddress.Text = "IP address:";
            // 
            // textBoxIPAddress
            // 
            this.textBoxIPAddress.Location = new System.Drawing.Point(160, 20);
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.Size = new System.Drawing.Size(230, 22);
            this.textBoxIPAddress.TextChanged += new System.EventHandler(this.SettingChanged);
            this.textBoxIPAddress.TabIndex = 1;
            // 
            // labelUsername
            // 
            this.labelUsername.Location = new System.Drawing.Point(20, 55);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(130, 19);
            this.labelUsername.TabIndex = 2;
            this.labelUsername.Text = "User name:";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(160, 52);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(230, 22);
            this.textBoxUsername.TextChanged += new System.EventHandler(this.SettingChanged);
            this.textBoxUsername.TabIndex = 3;
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(20, 87);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(130, 19);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(160, 84);
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(230, 22);
            this.textBoxPassword.TextChanged += new System.EventHandler(this.SettingChanged);
            this.textBoxPassword.TabIndex = 5;
            // 
            // labelAPType
            // 
            this.labelAPType.Location = new System.Drawing.Point(20, 119);
            this.labelAPType.Name = "labelAPType";
            this.labelAPType.Size = new System.Drawing.Size(130, 19);
            this.labelAPType.TabIndex = 6;
            this.labelAPType.Text = "Access point type:";
            // 
            // comboBoxAPType
            // 
            this.comboBoxAPType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAPType.Location = new System.Drawing.Point(160, 116);
            this.comboBoxAPType.Name = "comboBoxAPType";
            this.comboBoxAPType.Size = new System.Drawing.Size(230, 24);
            this.comboBoxAPType.TabIndex = 7;
            this.comboBoxAPType.SelectedIndexChanged += new System.EventHandler(this.SettingChanged);
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(100, 160);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 8;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 160);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 9;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // BasicSettingInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 202);
            this.Controls.Add(this.labelIPAddress);
            this.Controls.Add(this.textBoxIPAddress);
            this.Controls.Add(this.labelUsername);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelAPType);
            this.Controls.Add(this.comboBoxAPType);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BasicSettingInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Access Point Basic Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
