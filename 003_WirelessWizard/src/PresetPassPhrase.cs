using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard {
    using WirelessNetworks;

    public class PresetPassPhrase : XpForm {

        private System.ComponentModel.IContainer components;
        private Button m_cancelButton;
        private Button m_okButton;
        private Label label1;
        private TextBox m_keyTextbox;
        private GroupBox groupBox1;
        private DateTimePicker dateTimePicker1;
        private TextBox m_ssidTextBox;
        private Label label2;
        private CheckBox checkBoxChangeSSID;
        private Label label3;
        private DateTimePicker dateTimePicker2;
        private Label label5;
        private Label label4;
        private CheckBox checkBoxAutoPassPhrase;
        private GroupBox groupBox4;
        private CheckBox checkBoxAutoDate;
        private Label labeltimespan;
        private Label label6;
        private NumericUpDown numericUpDownAutoDays;
        private NumericUpDown numericUpDownFutureKeys;
        private Label label8;
        private GroupBox groupBoxWpa;
        private RadioButton radioButtonWpaWpa2;
        private RadioButton radioButtonWpa2Psk;
        private RadioButton radioButtonWpaPsk;
        private GroupBox groupBoxCiphers;
        private RadioButton radioButtonAesTkip;
        private RadioButton radioButtonAes;
        private RadioButton radioButtonTkip;
        private CheckBox checkBoxAutoGenerateSSID;
        private Label label7;
        private NumericUpDown numericUpDownHours;
        private Label label9;
        private NumericUpDown numericUpDownMinutes;
        private GroupBox groupBox2;
        private Label label10;
        private TextBox textBoxSsidHeader;

        /// <summary>
        /// Starts true, and only the OK handler clears it.
        /// </summary>
        private bool m_bCancelled = true;

        public PresetPassPhrase() {
            InitializeComponent();
        }

        private void CheckSSID(object sender, EventArgs e) {
            if (checkBoxChangeSSID.Checked)
                m_ssidTextBox.Enabled = true;
            else
                m_ssidTextBox.Enabled = false;
        }

        private void AutoGeneratePskChanged(object sender, EventArgs e) {
            if (this.checkBoxAutoPassPhrase.Checked) {
                // Clears the typed key, so unchecking later starts from an empty box.
                this.m_keyTextbox.Text = "";
                this.m_keyTextbox.Enabled = false;
            }
            else
                this.m_keyTextbox.Enabled = true;
        }

        private void AutoUpdateChanged(object sender, EventArgs e) {
            if (checkBoxAutoDate.Checked) {
                this.numericUpDownAutoDays.Enabled = true;
                this.numericUpDownHours.Enabled = true;
                this.numericUpDownMinutes.Enabled = true;
                this.numericUpDownFutureKeys.Enabled = true;
            }
            else {
                this.numericUpDownFutureKeys.Enabled = false;
                this.numericUpDownHours.Enabled = false;
                this.numericUpDownMinutes.Enabled = false;
                this.numericUpDownAutoDays.Enabled = false;
            }
        }

        private void AutoGenerateSSIDCheckChanged(object sender, EventArgs e) {
            if (this.checkBoxAutoGenerateSSID.Checked) {
                // The Checked state of checkBoxChangeSSID is left unchanged here.
                this.checkBoxChangeSSID.Enabled = false;
                this.m_ssidTextBox.Enabled = false;
                this.textBoxSsidHeader.Enabled = true;
            }
            else {
                this.checkBoxChangeSSID.Enabled = true;
                this.m_ssidTextBox.Enabled = true;
                this.textBoxSsidHeader.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing) {
            // components is never assigned in InitializeComponent, so it can be null.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_keyTextbox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.numericUpDownMinutes = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDownHours = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownFutureKeys = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.checkBoxAutoPassPhrase = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDownAutoDays = new System.Windows.Forms.NumericUpDown();
            this.labeltimespan = new System.Windows.Forms.Label();
            this.checkBoxAutoDate = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.m_ssidTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxChangeSSID = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBoxWpa = new System.Windows.Forms.GroupBox();
            this.radioButtonWpaWpa2 = new System.Windows.Forms.RadioButton();
            this.radioButtonWpa2Psk = new System.Windows.Forms.RadioButton();
            this.radioButtonWpaPsk = new System.Windows.Forms.RadioButton();
            this.groupBoxCiphers = new System.Windows.Forms.GroupBox();
            this.radioButtonAesTkip = new System.Windows.Forms.RadioButton();
            this.radioButtonAes = new System.Windows.Forms.RadioButton();
            this.radioButtonTkip = new System.Windows.Forms.RadioButton();
            this.checkBoxAutoGenerateSSID = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.textBoxSsidHeader = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.numericUpDownMinutes.BeginInit();
            this.numericUpDownHours.BeginInit();
            this.numericUpDownFutureKeys.BeginInit();
            this.numericUpDownAutoDays.BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBoxWpa.SuspendLayout();
            this.groupBoxCiphers.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(439, 448);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(91, 27);
            this.m_cancelButton.TabIndex = 8;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(287, 448);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(91, 27);
            this.m_okButton.TabIndex = 7;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(19, 170);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(171, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Input next key by yourself";
            // 
            // m_keyTextbox
            // 
            this.m_keyTextbox.Location = new System.Drawing.Point(211, 167);
            this.m_keyTextbox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_keyTextbox.Name = "m_keyTextbox";
            this.m_keyTextbox.Size = new System.Drawing.Size(148, 22);
            this.m_keyTextbox.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.numericUpDownMinutes);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.numericUpDownHours);
            this.groupBox1.Controls.Add(this.numericUpDownFutureKeys);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.m_keyTextbox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.checkBoxAutoPassPhrase);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.numericUpDownAutoDays);
            this.groupBox1.Controls.Add(this.labeltimespan);
            this.groupBox1.Controls.Add(this.checkBoxAutoDate);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.dateTimePicker2);
            this.groupBox1.Controls.Add(this.dateTimePicker1);
            this.groupBox1.Location = new System.Drawing.Point(279, 12);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(385, 420);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Keys and Schedules";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(319, 302);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(57, 17);
            this.label9.TabIndex = 19;
            this.label9.Text = "minutes";
            // 
            // numericUpDownMinutes
            // 
            this.numericUpDownMinutes.Enabled = false;
            this.numericUpDownMinutes.Location = new System.Drawing.Point(251, 293);
            this.numericUpDownMinutes.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numericUpDownMinutes.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.numericUpDownMinutes.Name = "numericUpDownMinutes";
            this.numericUpDownMinutes.Size = new System.Drawing.Size(61, 22);
            this.numericUpDownMinutes.TabIndex = 18;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(201, 302);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(44, 17);
            this.label7.TabIndex = 17;
            this.label7.Text = "hours";
            // 
            // numericUpDownHours
            // 
            this.numericUpDownHours.Enabled = false;
            this.numericUpDownHours.Location = new System.Drawing.Point(135, 293);
            this.numericUpDownHours.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numericUpDownHours.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.numericUpDownHours.Name = "numericUpDownHours";
            this.numericUpDownHours.Size = new System.Drawing.Size(61, 22);
            this.numericUpDownHours.TabIndex = 16;
            this.numericUpDownHours.Value = new decimal(new int[] { 8, 0, 0, 0 });
            // 
            // numericUpDownFutureKeys
            // 
            this.numericUpDownFutureKeys.Enabled = false;
            this.numericUpDownFutureKeys.Location = new System.Drawing.Point(40, 368);
            this.numericUpDownFutureKeys.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numericUpDownFutureKeys.Maximum = new decimal(new int[] { 6, 0, 0, 0 });
            this.numericUpDownFutureKeys.Name = "numericUpDownFutureKeys";
            this.numericUpDownFutureKeys.Size = new System.Drawing.Size(121, 22);
            this.numericUpDownFutureKeys.TabIndex = 15;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(40, 343);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(273, 17);
            this.label8.TabIndex = 14;
            this.label8.Text = "Choose the number of future keys to send";
            // 
            // checkBoxAutoPassPhrase
            // 
            this.checkBoxAutoPassPhrase.AutoSize = true;
            this.checkBoxAutoPassPhrase.Location = new System.Drawing.Point(21, 124);
            this.checkBoxAutoPassPhrase.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxAutoPassPhrase.Name = "checkBoxAutoPassPhrase";
            this.checkBoxAutoPassPhrase.Size = new System.Drawing.Size(180, 21);
            this.checkBoxAutoPassPhrase.TabIndex = 6;
            this.checkBoxAutoPassPhrase.Text = "Auto-Generate next key";
            this.checkBoxAutoPassPhrase.UseVisualStyleBackColor = true;
            this.checkBoxAutoPassPhrase.CheckedChanged += new System.EventHandler(this.AutoGeneratePskChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(91, 302);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(38, 17);
            this.label6.TabIndex = 13;
            this.label6.Text = "days";
            // 
            // numericUpDownAutoDays
            // 
            this.numericUpDownAutoDays.Enabled = false;
            this.numericUpDownAutoDays.Location = new System.Drawing.Point(19, 293);
            this.numericUpDownAutoDays.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.numericUpDownAutoDays.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.numericUpDownAutoDays.Name = "numericUpDownAutoDays";
            this.numericUpDownAutoDays.Size = new System.Drawing.Size(67, 22);
            this.numericUpDownAutoDays.TabIndex = 12;
            this.numericUpDownAutoDays.Value = new decimal(new int[] { 14, 0, 0, 0 });
            // 
            // labeltimespan
            // 
            this.labeltimespan.AutoSize = true;
            this.labeltimespan.Location = new System.Drawing.Point(36, 268);
            this.labeltimespan.Name = "labeltimespan";
            this.labeltimespan.Size = new System.Drawing.Size(307, 17);
            this.labeltimespan.TabIndex = 11;
            this.labeltimespan.Text = "Choose time interval (in days) between updates";
            // 
            // checkBoxAutoDate
            // 
            this.checkBoxAutoDate.AutoSize = true;
            this.checkBoxAutoDate.Location = new System.Drawing.Point(21, 222);
            this.checkBoxAutoDate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxAutoDate.Name = "checkBoxAutoDate";
            this.checkBoxAutoDate.Size = new System.Drawing.Size(346, 21);
            this.checkBoxAutoDate.TabIndex = 10;
            this.checkBoxAutoDate.Text = "Automatically generate and update key afterwards";
            this.checkBoxAutoDate.UseVisualStyleBackColor = true;
            this.checkBoxAutoDate.CheckedChanged += new System.EventHandler(this.AutoUpdateChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(205, 49);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(39, 17);
            this.label5.TabIndex = 9;
            this.label5.Text = "Time";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(310, 17);
            this.label4.TabIndex = 8;
            this.label4.Text = "Choose Time for the next encryption key update";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(41, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Date";
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePicker2.Location = new System.Drawing.Point(208, 69);
            this.dateTimePicker2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.ShowUpDown = true;
            this.dateTimePicker2.Size = new System.Drawing.Size(113, 22);
            this.dateTimePicker2.TabIndex = 6;
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePicker1.Location = new System.Drawing.Point(41, 69);
            this.dateTimePicker1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(119, 22);
            this.dateTimePicker1.TabIndex = 5;
            // 
            // m_ssidTextBox
            // 
            this.m_ssidTextBox.Enabled = false;
            this.m_ssidTextBox.Location = new System.Drawing.Point(15, 71);
            this.m_ssidTextBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_ssidTextBox.Name = "m_ssidTextBox";
            this.m_ssidTextBox.Size = new System.Drawing.Size(144, 22);
            this.m_ssidTextBox.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(127, 18);
            this.label2.TabIndex = 3;
            this.label2.Text = "New SSID to Set";
            // 
            // checkBoxChangeSSID
            // 
            this.checkBoxChangeSSID.AutoSize = true;
            this.checkBoxChangeSSID.Location = new System.Drawing.Point(15, 26);
            this.checkBoxChangeSSID.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxChangeSSID.Name = "checkBoxChangeSSID";
            this.checkBoxChangeSSID.Size = new System.Drawing.Size(114, 21);
            this.checkBoxChangeSSID.TabIndex = 2;
            this.checkBoxChangeSSID.Text = "Change SSID";
            this.checkBoxChangeSSID.UseVisualStyleBackColor = true;
            this.checkBoxChangeSSID.CheckedChanged += new System.EventHandler(this.CheckSSID);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.checkBoxChangeSSID);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Controls.Add(this.m_ssidTextBox);
            this.groupBox4.Location = new System.Drawing.Point(12, 369);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Size = new System.Drawing.Size(251, 106);
            this.groupBox4.TabIndex = 10;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Manually Set SSID";
            // 
            // groupBoxWpa
            // 
            this.groupBoxWpa.Controls.Add(this.radioButtonWpaWpa2);
            this.groupBoxWpa.Controls.Add(this.radioButtonWpa2Psk);
            this.groupBoxWpa.Controls.Add(this.radioButtonWpaPsk);
            this.groupBoxWpa.Location = new System.Drawing.Point(12, 12);
            this.groupBoxWpa.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBoxWpa.Name = "groupBoxWpa";
            this.groupBoxWpa.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBoxWpa.Size = new System.Drawing.Size(251, 107);
            this.groupBoxWpa.TabIndex = 3;
            this.groupBoxWpa.TabStop = false;
            this.groupBoxWpa.Text = "WPA Modes";
            // 
            // radioButtonWpaWpa2
            // 
            this.radioButtonWpaWpa2.AutoSize = true;
            this.radioButtonWpaWpa2.Location = new System.Drawing.Point(11, 73);
            this.radioButtonWpaWpa2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButtonWpaWpa2.Name = "radioButtonWpaWpa2";
            this.radioButtonWpaWpa2.Size = new System.Drawing.Size(185, 21);
            this.radioButtonWpaWpa2.TabIndex = 4;
            this.radioButtonWpaWpa2.TabStop = true;
            this.radioButtonWpaWpa2.Text = "WPAPSK and WPA2PSK";
            this.radioButtonWpaWpa2.UseVisualStyleBackColor = true;
            // 
            // radioButtonWpa2Psk
            // 
            this.radioButtonWpa2Psk.AutoSize = true;
            this.radioButtonWpa2Psk.Location = new System.Drawing.Point(11, 46);
            this.radioButtonWpa2Psk.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButtonWpa2Psk.Name = "radioButtonWpa2Psk";
            this.radioButtonWpa2Psk.Size = new System.Drawing.Size(132, 21);
            this.radioButtonWpa2Psk.TabIndex = 3;
            this.radioButtonWpa2Psk.TabStop = true;
            this.radioButtonWpa2Psk.Text = "WPA2 PSK Only";
            this.radioButtonWpa2Psk.UseVisualStyleBackColor = true;
            // 
            // radioButtonWpaPsk
            // 
            this.radioButtonWpaPsk.AutoSize = true;
            this.radioButtonWpaPsk.Location = new System.Drawing.Point(11, 21);
            this.radioButtonWpaPsk.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButtonWpaPsk.Name = "radioButtonWpaPsk";
            this.radioButtonWpaPsk.Size = new System.Drawing.Size(124, 21);
            this.radioButtonWpaPsk.TabIndex = 2;
            this.radioButtonWpaPsk.TabStop = true;
            this.radioButtonWpaPsk.Text = "WPA PSK Only";
            this.radioButtonWpaPsk.UseVisualStyleBackColor = true;
            // 
            // groupBoxCiphers
            // 
            this.groupBoxCiphers.Controls.Add(this.radioButtonAesTkip);
            this.groupBoxCiphers.Controls.Add(this.radioButtonAes);
            this.groupBoxCiphers.Controls.Add(this.radioButtonTkip);
            this.groupBoxCiphers.Location = new System.Drawing.Point(12, 137);
            this.groupBoxCiphers.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBoxCiphers.Name = "groupBoxCiphers";
            this.groupBoxCiphers.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBoxCiphers.Size = new System.Drawing.Size(251, 100);
            this.groupBoxCiphers.TabIndex = 4;
            this.groupBoxCiphers.TabStop = false;
            this.groupBoxCiphers.Text = "Ciphers";
            // 
            // radioButtonAesTkip
            // 
            this.radioButtonAesTkip.AutoSize = true;
            this.radioButtonAesTkip.Location = new System.Drawing.Point(11, 73);
            this.radioButtonAesTkip.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButtonAesTkip.Name = "radioButtonAesTkip";
            this.radioButtonAesTkip.Size = new System.Drawing.Size(118, 21);
            this.radioButtonAesTkip.TabIndex = 4;
            this.radioButtonAesTkip.TabStop = true;
            this.radioButtonAesTkip.Text = "AES and TKIP";
            this.radioButtonAesTkip.UseVisualStyleBackColor = true;
            // 
            // radioButtonAes
            // 
            this.radioButtonAes.AutoSize = true;
            this.radioButtonAes.Location = new System.Drawing.Point(11, 46);
            this.radioButtonAes.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButtonAes.Name = "radioButtonAes";
            this.radioButtonAes.Size = new System.Drawing.Size(89, 21);
            this.radioButtonAes.TabIndex = 3;
            this.radioButtonAes.TabStop = true;
            this.radioButtonAes.Text = "AES Only";
            this.radioButtonAes.UseVisualStyleBackColor = true;
            // 
            // radioButtonTkip
            // 
            this.radioButtonTkip.AutoSize = true;
            this.radioButtonTkip.Location = new System.Drawing.Point(11, 21);
            this.radioButtonTkip.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButtonTkip.Name = "radioButtonTkip";
            this.radioButtonTkip.Size = new System.Drawing.Size(92, 21);
            this.radioButtonTkip.TabIndex = 2;
            this.radioButtonTkip.TabStop = true;
            this.radioButtonTkip.Text = "TKIP Only";
            this.radioButtonTkip.UseVisualStyleBackColor = true;
            // 
            // checkBoxAutoGenerateSSID
            // 
            this.checkBoxAutoGenerateSSID.AutoSize = true;
            this.checkBoxAutoGenerateSSID.Location = new System.Drawing.Point(20, 25);
            this.checkBoxAutoGenerateSSID.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxAutoGenerateSSID.Name = "checkBoxAutoGenerateSSID";
            this.checkBoxAutoGenerateSSID.Size = new System.Drawing.Size(188, 21);
            this.checkBoxAutoGenerateSSID.TabIndex = 11;
            this.checkBoxAutoGenerateSSID.Text = "Auto-Generate new SSID";
            this.checkBoxAutoGenerateSSID.UseVisualStyleBackColor = true;
            this.checkBoxAutoGenerateSSID.CheckedChanged += new System.EventHandler(this.AutoGenerateSSIDCheckChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.textBoxSsidHeader);
            this.groupBox2.Controls.Add(this.checkBoxAutoGenerateSSID);
            this.groupBox2.Location = new System.Drawing.Point(12, 251);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBox2.Size = new System.Drawing.Size(251, 112);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Auto Set SSID";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(16, 54);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(228, 18);
            this.label10.TabIndex = 12;
            this.label10.Text = "SSID Header  (7 to 12 characters)";
            // 
            // textBoxSsidHeader
            // 
            this.textBoxSsidHeader.Enabled = false;
            this.textBoxSsidHeader.Location = new System.Drawing.Point(19, 75);
            this.textBoxSsidHeader.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBoxSsidHeader.Name = "textBoxSsidHeader";
            this.textBoxSsidHeader.Size = new System.Drawing.Size(208, 22);
            this.textBoxSsidHeader.TabIndex = 13;
            // 
            // PresetPassPhrase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(679, 489);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBoxCiphers);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBoxWpa);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.groupBox1);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "PresetPassPhrase";
            this.Text = "PresetPassPhrase";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.numericUpDownMinutes.EndInit();
            this.numericUpDownHours.EndInit();
            this.numericUpDownFutureKeys.EndInit();
            this.numericUpDownAutoDays.EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBoxWpa.ResumeLayout(false);
            this.groupBoxWpa.PerformLayout();
            this.groupBoxCiphers.ResumeLayout(false);
            this.groupBoxCiphers.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private bool Validate_Input() {
            DateTime datePart = dateTimePicker1.Value;
            DateTime timePart = dateTimePicker2.Value;
            // Takes the date from the first picker and hour, minute and second from the second
            // picker. The other half of each picker is discarded.
            DateTime chosenTime = new DateTime(datePart.Year, datePart.Month, datePart.Day, timePart.Hour, timePart.Minute, timePart.Second);

            TimeSpan t = chosenTime - DateTime.Now;

            // Requires at least 60 seconds ahead of local current time. A time already passed also
            // fails here.
            if (t <= TimeSpan.Zero || t.TotalSeconds < 60.0) {
                MessageBox.Show("Must input a future time that is a least one minute from now!", "Invalid Time", MessageBoxButtons.OK);
                return false;
            }
            if (checkBoxChangeSSID.Checked) {
                // Only an empty name is rejected, so whitespace passes.
                if (m_ssidTextBox.Text.Length == 0) {
                    MessageBox.Show("Must input a valid SSID if you want to change!", "Invalid SSID", MessageBoxButtons.OK);
                    return false;
                }
            }
            if (!checkBoxAutoPassPhrase.Checked) {
                // Eight characters is the shortest key accepted. It is checked only for a typed
                // key.
                if (m_keyTextbox.Text.Length < 8) {
                    MessageBox.Show("Must input a valid key of longer than 8 characters " +
                        "if you do not use Auto-Generate key!", "Invalid Key", MessageBoxButtons.OK);
                    return false;
                }
            }
            // Only an interval under 8 hours with zero days is rejected, and minutes are ignored.
            // So 0 days, 7 hours, 59 minutes fails, while any nonzero day count passes. The check
            // runs whether or not periodic update is on.
            if (this.numericUpDownAutoDays.Value <= 0 && this.numericUpDownHours.Value < 8) {
                MessageBox.Show("Must give a setting update interval that is at least 8 hours! Normally use multiple of days for this interval.");
                return false;
            }
            if (this.checkBoxAutoGenerateSSID.Checked) {
                string header = this.textBoxSsidHeader.Text;
                // The header must be 7 to 12 characters inclusive. It is checked only when SSID
                // auto-generation is on.
                if (header.Length < 7) {
                    MessageBox.Show("SSID Header text must be at least 7 characters long!");
                    return false;
                }
                if (header.Length > 12) {
                    MessageBox.Show("SSID Header text can not be more than 12 characters long!");
                    return false;
                }
            }
            return true;
        }

        private void m_okButton_Click(object sender, EventArgs e) {
            // On invalid input the dialog stays open so the user can correct it, and stays
            // cancelled until OK is pressed on valid input.
            m_bCancelled = !Validate_Input();
            if (!m_bCancelled)
                Close();
        }

        private void m_cancelButton_Click(object sender, EventArgs e) {
            m_bCancelled = true;
            Close();
        }

        public string Passphrase {
            get {
                // Empty means either cancelled or auto-generate, so callers tell these apart
                // through Cancelled and AutoGeneratePassphrase.
                if (Cancelled || checkBoxAutoPassPhrase.Checked)
                    return string.Empty;
                else
                    return m_keyTextbox.Text;
            }
        }

        public string SSID {
            get {
                if (Cancelled || !checkBoxChangeSSID.Checked || checkBoxAutoGenerateSSID.Checked)
                    return string.Empty;
                else
                    return m_ssidTextBox.Text;
            }
        }
        public DateTime NextTime {
            get {
                // A cancelled dialog reports the current time instead of the picked one.
                if (Cancelled)
                    return DateTime.Now;

                DateTime datePart = dateTimePicker1.Value;
                DateTime timePart = dateTimePicker2.Value;
                // Built the same way as in Validate_Input, so the validated time and the reported
                // time agree.
                DateTime chosenTime = new DateTime(datePart.Year, datePart.Month, 
                    datePart.Day, timePart.Hour, timePart.Minute, timePart.Second);
                return chosenTime ;
            }
        }
        public string SsidHeader {
            get {
                if (Cancelled || !checkBoxAutoGenerateSSID.Checked)
                    return string.Empty;
                else
                    return textBoxSsidHeader.Text;
            }
        }
        public PSKMode PskModeToUse {
            get {
                PSKMode mode = PSKMode.WPAPSK;
                // Neither radio button is checked initially, so with no selection this falls
                // through to BOTH.
                if (radioButtonWpaPsk.Checked)
                    mode = PSKMode.WPAPSK;
                else if (radioButtonWpa2Psk.Checked)
                    mode = PSKMode.WPA2PSK;
                else
                    mode = PSKMode.WPAandWPA2PSK;

                return mode ;
            }
        }
        public CipherMode CipherModeToUse {
            get {
                CipherMode mode = CipherMode.TKIP;
                // With no cipher selected, which is the initial state, this falls through to BOTH.
                if (radioButtonTkip.Checked)
                    mode = CipherMode.TKIP;
                else if (radioButtonAes.Checked)
                    mode = CipherMode.AES;
                else
                    mode = CipherMode.AESandTKIP;

                return mode ;
            }
        }
        public bool AutoGeneratePassphrase {
            get {
                return checkBoxAutoPassPhrase.Checked ;
            }
        }
        public bool AutoGenerateSSID {
            get {
                return checkBoxAutoGenerateSSID.Checked ;
            }
        }
        public bool AutoUpdatePassphrasePeriodically {
            get {
                return checkBoxAutoDate.Checked ;
            }
        }
        public int AutoUpdatePeriodInMinutes {
            get {
                // -1 means periodic update is off, and callers must test for it before using the
                // value.
                if (!checkBoxAutoDate.Checked)
                    return -1;
                // Days, hours and minutes are summed into whole minutes. The defaults of 14 days,
                // 8 hours and 0 minutes give 14*1440 + 8*60 = 20640.
                int updateMinutes = (int) (this.numericUpDownAutoDays.Value * 24 * 60 +
                    this.numericUpDownHours.Value * 60 + this.numericUpDownMinutes.Value) ;
                return updateMinutes ;
            }
        }
        public int NumberOfKeysToSendAhead {
            get {
                if (!checkBoxAutoDate.Checked)
                    return -1;
                // Ranges from 0 to 6 because of the control's maximum. It is -1 when periodic
                // update is off.
                int numberOfKeys = (int)(this.numericUpDownFutureKeys.Value );
                return numberOfKeys;
            }
        }
        public bool Cancelled {
            get {
                return m_bCancelled ;
            }
        }
    }
}
