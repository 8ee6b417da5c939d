using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using WirelessNetworks;

namespace WirelessWizard
{
    /// <summary>
    /// Edits the user accounts (user name and password) in place. OK keeps the edits, Cancel undoes them.
    /// </summary>
    public class AccountManage : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelTable;
        private DataGridView dataGridViewAccounts;
        private Button m_okButton;
        private Button m_cancelButton;

        private DataSetClientInfo.DTUserPasswordDataTable m_table;

        /// <summary>
        /// Only the reference is kept, so every edit goes to the caller's table in place.
        /// </summary>
        public AccountManage(ref DataSetClientInfo.DTUserPasswordDataTable table)
        {
            InitializeComponent();
            m_table = table;
            // Pending changes are accepted first (the caller accepts them after the dialog
            // anyway), so that Cancel undoes only the edits made in this dialog.
            m_table.AcceptChanges();
            dataGridViewAccounts.DataSource = m_table;
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            dataGridViewAccounts.EndEdit();
            this.BindingContext[m_table].EndCurrentEdit();
            // Mono's grid commits the row it adds when the new row is entered (and EndCurrentEdit the one
            // pending): the rows still as a new row starts were never typed into, they are not kept
            object[] blank = m_table.NewRow().ItemArray;
            // Only rows added since the AcceptChanges in the constructor are checked; an empty
            // filter and sort select them all.
            foreach (DataRow row in m_table.Select("", "", DataViewRowState.Added))
                if (row.ItemArray.SequenceEqual(blank)) row.Delete();
            Close();
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            // the edits made here are undone
            dataGridViewAccounts.CancelEdit();
            // The pending row edit is dropped first, so RejectChanges also covers the row being
            // typed into.
            this.BindingContext[m_table].CancelCurrentEdit();
            // Added rows are removed, and edited or deleted rows go back to their state when the
            // dialog opened.
            m_table.RejectChanges();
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
            this.labelTable = new System.Windows.Forms.Label();
            this.dataGridViewAccounts = new System.Windows.Forms.DataGridView();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAccounts)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTable
            // 
            this.labelTable.Location = new System.Drawing.Point(12, 12);
            this.labelTable.Name = "labelTable";
            this.labelTable.Size = new System.Drawing.Size(600, 19);
            this.labelTable.TabIndex = 0;
            this.labelTable.Text = "User accounts that may ask for the wireless settings (add, edit or delete rows):";
            // 
            // dataGridViewAccounts
            // 
            this.dataGridViewAccounts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewAccounts.Location = new System.Drawing.Point(12, 40);
            this.dataGridViewAccounts.Name = "dataGridViewAccounts";
            this.dataGridViewAccounts.Size = new System.Drawing.Size(616, 260);
            this.dataGridViewAccounts.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(220, 316);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(330, 316);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // AccountManage
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(640, 358);
            this.Controls.Add(this.labelTable);
            this.Controls.Add(this.dataGridViewAccounts);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.Name = "AccountManage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User Accounts";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAccounts)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
