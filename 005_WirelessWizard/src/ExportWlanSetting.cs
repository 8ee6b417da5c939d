using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WirelessNetworks;

namespace WirelessWizard
{
    /// <summary>
    /// Asks for the file to export the wireless setting to, and whether it is for all users (plain
    /// text) or for one user (encrypted with that user's password).
    /// </summary>
    public class ExportWlanSetting : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelFileName;
        private TextBox textBoxFileName;
        private Button buttonBrowse;
        private GroupBox groupBoxUsers;
        private RadioButton radioButtonAllUsers;
        private RadioButton radioButtonOneUser;
        private ComboBox comboBoxUsers;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Starts as cancelled, so closing by the title bar reports Canceled.
        /// </summary>
        private bool m_bCanceled = true;

        public ExportWlanSetting(ref DataSetClientInfo.DTUserPasswordDataTable users)
        {
            InitializeComponent();
            foreach (DataSetClientInfo.DTUserPasswordRow row in users)
            {
                // Rows without a user name are not offered.
                if (row.Username != null)
                    comboBoxUsers.Items.Add(row.Username);
            }
        }

        private void UsersChoiceChanged(object sender, EventArgs e)
        {
            // Only the one-user button is wired to this handler. Both buttons share a group box,
            // so checking either one changes the one-user button's state.
            comboBoxUsers.Enabled = radioButtonOneUser.Checked;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "All files (*.*)|*.*";
            // Puts the process's current directory back after the dialog closes.
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                textBoxFileName.Text = saveFileDialog.FileName;
        }

        public bool Canceled
        {
            get { return m_bCanceled; }
        }

        public string SaveFileName
        {
            get { return textBoxFileName.Text; }
        }

        public bool ForAllUser
        {
            get { return radioButtonAllUsers.Checked; }
        }

        /// <summary>
        /// The user chosen, empty when none is.
        /// </summary>
        public string SelectedUserName
        {
            get
            {
                // Also empty when one user is chosen but no name has been picked from the list.
                if (comboBoxUsers.SelectedIndex < 0)
                    return string.Empty;
                return (string)comboBoxUsers.SelectedItem;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            m_bCanceled = false;
            // The OK button has no DialogResult of its own, so it is set here for ShowDialog to
            // return OK.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            m_bCanceled = true;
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
            this.labelFileName = new System.Windows.Forms.Label();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupBoxUsers = new System.Windows.Forms.GroupBox();
            this.radioButtonAllUsers = new System.Windows.Forms.RadioButton();
            this.radioButtonOneUser = new System.Windows.Forms.RadioButton();
            this.comboBoxUsers = new System.Windows.Forms.ComboBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxUsers.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelFileName
            // 
            this.labelFileName.Location = new System.Drawing.Point(20, 20);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(380, 19);
            this.labelFileName.TabIndex = 0;
            this.labelFileName.Text = "Save the wireless setting to the file:";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Location = new System.Drawing.Point(23, 46);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(282, 22);
            this.textBoxFileName.TabIndex = 1;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(314, 44);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(90, 26);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // groupBoxUsers
            // 
            this.groupBoxUsers.Controls.Add(this.radioButtonAllUsers);
            this.groupBoxUsers.Controls.Add(this.radioButtonOneUser);
            this.groupBoxUsers.Controls.Add(this.comboBoxUsers);
            this.groupBoxUsers.Location = new System.Drawing.Point(12, 84);
            this.groupBoxUsers.Name = "groupBoxUsers";
            this.groupBoxUsers.Size = new System.Drawing.Size(392, 116);
            this.groupBoxUsers.TabIndex = 3;
            this.groupBoxUsers.TabStop = false;
            this.groupBoxUsers.Text = "Export for";
            // 
            // radioButtonAllUsers
            // 
            this.radioButtonAllUsers.Checked = true;
            this.radioButtonAllUsers.Location = new System.Drawing.Point(20, 24);
            this.radioButtonAllUsers.Name = "radioButtonAllUsers";
            this.radioButtonAllUsers.Size = new System.Drawing.Size(352, 22);
            this.radioButtonAllUsers.TabIndex = 0;
            this.radioButtonAllUsers.TabStop = true;
            this.radioButtonAllUsers.Text = "All users (the file is plain text)";
            // 
            // radioButtonOneUser
            // 
            this.radioButtonOneUser.Location = new System.Drawing.Point(20, 50);
            this.radioButtonOneUser.Name = "radioButtonOneUser";
            this.radioButtonOneUser.Size = new System.Drawing.Size(352, 22);
            this.radioButtonOneUser.TabIndex = 1;
            this.radioButtonOneUser.Text = "One user (the file is encrypted with the user's password)";
            this.radioButtonOneUser.CheckedChanged += new System.EventHandler(this.UsersChoiceChanged);
            // 
            // comboBoxUsers
            // 
            this.comboBoxUsers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxUsers.Enabled = false;
            this.comboBoxUsers.Location = new System.Drawing.Point(40, 78);
            this.comboBoxUsers.Name = "comboBoxUsers";
            this.comboBoxUsers.Size = new System.Drawing.Size(332, 24);
            this.comboBoxUsers.TabIndex = 2;
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(100, 216);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 4;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 216);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 5;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // ExportWlanSetting
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 258);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.textBoxFileName);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.groupBoxUsers);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportWlanSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export Wireless Setting";
            this.groupBoxUsers.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
