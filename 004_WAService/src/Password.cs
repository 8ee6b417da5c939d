/*
 * Collects a key of at least 8 characters in a masked text box and exposes it through PASSWORD
 * together with a Cancelled flag. Cancelled starts true, OK clears it before validating, and
 * Cancel sets it again. Closing the window without ever pressing OK therefore reads as a cancel.
 * Callers check PASSWORD first: a non-empty value means the key passed validation.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WAService
{
	public class Password : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox m_passwordBox;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private bool m_bCancelled=true;
		private string m_password=string.Empty;

		public Password()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			m_bCancelled=false;

			if(Validate_Password())
				this.Close();
			else
				System.Windows.Forms.MessageBox.Show("You Must Enter a valid Password of at least 8 characters long.");
		}

		private bool Validate_Password()
		{

			// Text of 8 or more characters is kept, and anything shorter leaves the field empty.
			// For example, 7 characters give string.Empty and the method returns false.
			m_password=m_passwordBox.Text.Length >7 ? m_passwordBox.Text : string.Empty;

			if(m_password.Length >7)
			  return true;
			else
              return false;

		}


		public string PASSWORD
		{
			get
			{
				return this.m_password;
			}
		}

		public bool Cancelled
		{
			get
			{
				return m_bCancelled;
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_passwordBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_okButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_passwordBox);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(12, 21);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 97);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			// 
			// m_passwordBox
			// 
			this.m_passwordBox.Location = new System.Drawing.Point(23, 55);
			this.m_passwordBox.Name = "m_passwordBox";
			this.m_passwordBox.Size = new System.Drawing.Size(205, 22);
			this.m_passwordBox.TabIndex = 1;
			this.m_passwordBox.UseSystemPasswordChar = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(20, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(275, 19);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter a key for encrypting registry content";
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Location = new System.Drawing.Point(183, 147);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
			this.m_cancelButton.TabIndex = 4;
			this.m_cancelButton.Text = "Cancel";
			this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new System.Drawing.Point(60, 147);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(90, 26);
			this.m_okButton.TabIndex = 3;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// Password
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(336, 193);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.groupBox1);
			this.Name = "Password";
			this.Text = "Inputing Key";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Button m_okButton;

		private void m_cancelButton_Click(object sender, System.EventArgs e)
		{
			m_bCancelled=true;
			this.Close();
		}
	}
}
