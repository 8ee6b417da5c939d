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
    /// Shows and edits the list of allowed stations in place. OK keeps the edits, Cancel undoes them.
    /// </summary>
    public class ClientManage : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label labelTable;
        private DataGridView dataGridViewClients;
        private Button m_okButton;
        private Button m_cancelButton;

        private DataSetClientInfo.DTAllowedClientsDataTable m_table;

        /// <summary>
        /// The caller's table is edited in place, so OK and Cancel both act on the caller's rows.
        /// </summary>
        public ClientManage(ref DataSetClientInfo.DTAllowedClientsDataTable table)
        {
            InitializeComponent();
            m_table = table;
            // Pending changes are accepted first (the caller accepts them after the dialog
            // anyway), so that Cancel undoes only the edits made in this dialog.
            m_table.AcceptChanges();
            dataGridViewClients.DataSource = m_table;
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            dataGridViewClients.EndEdit();
            // The grid edit and then the binding edit are ended first, so that a row still being
            // typed reaches the table before the blank check.
            this.BindingContext[m_table].EndCurrentEdit();
            // Mono's grid commits the row it adds when the new row is entered (and EndCurrentEdit the one
            // pending): the rows still as a new row starts were never typed into, they are not kept
            object[] blank = m_table.NewRow().ItemArray;
            // Only rows added since the constructor's AcceptChanges are checked, so older blank
            // rows stay. Select returns an array, so deleting rows inside the loop is allowed.
            foreach (DataRow row in m_table.Select("", "", DataViewRowState.Added))
                if (row.ItemArray.SequenceEqual(blank)) row.Delete();
            Close();
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            // the edits made here are undone
            dataGridViewClients.CancelEdit();
            this.BindingContext[m_table].CancelCurrentEdit();
            // This reverts the table to its state at the constructor's AcceptChanges; the pending
            // edits are cancelled first so none survives it.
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
            this.dataGridViewClients = new System.Windows.Forms.DataGridView();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewClients)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTable
            // 
            this.labelTable.Location = new System.Drawing.Point(12, 12);
            this.labelTable.Name = "labelTable";
            this.labelTable.Size = new System.Drawing.Size(600, 19);
            this.labelTable.TabIndex = 0;
            this.labelTable.Text = "Stations allowed to get the wireless settings, and their status (add, edit or delete rows):";
            // 
            // dataGridViewClients
            // 
            this.dataGridViewClients.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewClients.Location = new System.Drawing.Point(12, 40);
            this.dataGridViewClients.Name = "dataGridViewClients";
            this.dataGridViewClients.Size = new System.Drawing.Size(616, 260);
            this.dataGridViewClients.TabIndex = 1;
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
            // ClientManage
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(640, 358);
            this.Controls.Add(this.labelTable);
            this.Controls.Add(this.dataGridViewClients);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.Name = "ClientManage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Client Status";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewClients)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
