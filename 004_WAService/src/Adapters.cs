/*
 * Shows the adapter names passed in by the caller in a list and lets the user pick one. The caller
 * reads the choice through SelectedAdapter after the form closes. The OK button closes the form
 * only once an entry is selected; otherwise it shows a message and leaves the form open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WAService
{
	public class Adapters : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox m_passwordBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox m_listBoxAdapters;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Adapters(string[] adapters)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// With no adapters there is nothing to choose, so the form asks to close straight
			// away.
			if(adapters.Length == 0)
				this.Close();

			for(int i=0; i < adapters.Length; i++)
			{   
				this.m_listBoxAdapters.Items.Add(adapters[i]);
			}
		}

		private void m_okButton_Click(object sender, System.EventArgs e)
		{             
			// SelectedIndex is -1 while nothing is chosen, so only an index of 0 or more lets the
			// form close.
			if(m_listBoxAdapters.SelectedIndex >=0)
			{						
				Close();
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("You Must Select an Adapter.");
			}
		}

		public string SelectedAdapter
		{
			get 
			{

				// Precondition: a selection must exist, because index -1 addresses no item.
				// Closing through the OK handler keeps this true.
				int i=m_listBoxAdapters.SelectedIndex;

				return (string) m_listBoxAdapters.Items[i];
			}
		}
 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_okButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_listBoxAdapters = new System.Windows.Forms.ListBox();
			this.m_passwordBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new System.Drawing.Point(90, 178);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(90, 26);
			this.m_okButton.TabIndex = 6;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_listBoxAdapters);
			this.groupBox1.Controls.Add(this.m_passwordBox);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(12, 22);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(268, 133);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			// 
			// m_listBoxAdapters
			// 
			this.m_listBoxAdapters.ItemHeight = 16;
			this.m_listBoxAdapters.Location = new System.Drawing.Point(18, 51);
			this.m_listBoxAdapters.Name = "m_listBoxAdapters";
			this.m_listBoxAdapters.Size = new System.Drawing.Size(233, 68);
			this.m_listBoxAdapters.TabIndex = 2;
			// 
			// m_passwordBox
			// 
			this.m_passwordBox.Location = new System.Drawing.Point(29, 51);
			this.m_passwordBox.Name = "m_passwordBox";
			this.m_passwordBox.Size = new System.Drawing.Size(205, 22);
			this.m_passwordBox.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(15, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(236, 19);
			this.label1.TabIndex = 0;
			this.label1.Text = "Choose Which Adapter to Config";
			// 
			// Adapters
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 225);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.groupBox1);
			this.Name = "Adapters";
			this.Text = "Adapters";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
