using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Asks for the daily times at which all radios are turned off and on, and whether to turn
    /// them off or on right now.
    /// </summary>
    public class PowerOnOffInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxOff;
        private CheckBox checkBoxScheduleOff;
        private NumericUpDown numericUpDownOffHour;
        private Label labelOffColon;
        private NumericUpDown numericUpDownOffMinute;
        private GroupBox groupBoxOn;
        private CheckBox checkBoxScheduleOn;
        private NumericUpDown numericUpDownOnHour;
        private Label labelOnColon;
        private NumericUpDown numericUpDownOnMinute;
        private GroupBox groupBoxNow;
        private RadioButton radioButtonNoChange;
        private RadioButton radioButtonOffNow;
        private RadioButton radioButtonOnNow;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// Stays true unless OK is clicked, so closing from the title bar gives no schedule and no
        /// change now.
        /// </summary>
        private bool m_bCancelled = true;

        public PowerOnOffInfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles CheckedChanged of both check boxes and re-evaluates all four boxes, which start
        /// disabled to match the unchecked boxes.
        /// </summary>
        private void ScheduleChanged(object sender, EventArgs e)
        {
            numericUpDownOffHour.Enabled = checkBoxScheduleOff.Checked;
            numericUpDownOffMinute.Enabled = checkBoxScheduleOff.Checked;
            numericUpDownOnHour.Enabled = checkBoxScheduleOn.Checked;
            numericUpDownOnMinute.Enabled = checkBoxScheduleOn.Checked;
        }

        // -1 means no daily off time
        public int OffHour
        {
            // Hour and minute share this condition, so both are -1 together or both valid (0 to 23
            // and 0 to 59); for example, 22 and 30 mean 22:30.
            get { return (m_bCancelled || !checkBoxScheduleOff.Checked) ? -1 : (int)numericUpDownOffHour.Value; }
        }

        public int OffMinute
        {
            get { return (m_bCancelled || !checkBoxScheduleOff.Checked) ? -1 : (int)numericUpDownOffMinute.Value; }
        }

        // -1 means no daily on time
        public int OnHour
        {
            get { return (m_bCancelled || !checkBoxScheduleOn.Checked) ? -1 : (int)numericUpDownOnHour.Value; }
        }

        public int OnMinute
        {
            get { return (m_bCancelled || !checkBoxScheduleOn.Checked) ? -1 : (int)numericUpDownOnMinute.Value; }
        }

        public bool TurnOffRightNow
        {
            // The three right-now options share one group box, so at most one of these is true;
            // the default "leave" option makes both false.
            get { return !m_bCancelled && radioButtonOffNow.Checked; }
        }

        public bool TurnOnRightNow
        {
            get { return !m_bCancelled && radioButtonOnNow.Checked; }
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
            this.groupBoxOff = new System.Windows.Forms.GroupBox();
            this.checkBoxScheduleOff = new System.Windows.Forms.CheckBox();
            this.numericUpDownOffHour = new System.Windows.Forms.NumericUpDown();
            this.labelOffColon = new System.Windows.Forms.Label();
            this.numericUpDownOffMinute = new System.Windows.Forms.NumericUpDown();
            this.groupBoxOn = new System.Windows.Forms.GroupBox();
            this.checkBoxScheduleOn = new System.Windows.Forms.CheckBox();
            this.numericUpDownOnHour = new System.Windows.Forms.NumericUpDown();
            this.labelOnColon = new System.Windows.Forms.Label();
            this.numericUpDownOnMinute = new System.Windows.Forms.NumericUpDown();
            this.groupBoxNow = new System.Windows.Forms.GroupBox();
            this.radioButtonNoChange = new System.Windows.Forms.RadioButton();
            this.radioButtonOffNow = new System.Windows.Forms.RadioButton();
            this.radioButtonOnNow = new System.Windows.Forms.RadioButton();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.groupBoxOff.SuspendLayout();
            this.groupBoxOn.SuspendLayout();
            this.groupBoxNow.SuspendLayout();
            this.numericUpDownOffHour.BeginInit();
            this.numericUpDownOffMinute.BeginInit();
            this.numericUpDownOnHour.BeginInit();
            this.numericUpDownOnMinute.BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxOff
            // 
            this.groupBoxOff.Controls.Add(this.checkBoxScheduleOff);
            this.groupBoxOff.Controls.Add(this.numericUpDownOffHour);
            this.groupBoxOff.Controls.Add(this.labelOffColon);
            this.groupBoxOff.Controls.Add(this.numericUpDownOffMinute);
            this.groupBoxOff.Location = new System.Drawing.Point(12, 12);
            this.groupBoxOff.Name = "groupBoxOff";
            this.groupBoxOff.Size = new System.Drawing.Size(392, 90);
            this.groupBoxOff.TabIndex = 0;
            this.groupBoxOff.TabStop = false;
            this.groupBoxOff.Text = "Daily Off time";
            // 
            // checkBoxScheduleOff
            // 
            this.checkBoxScheduleOff.Location = new System.Drawing.Point(20, 24);
            this.checkBoxScheduleOff.Name = "checkBoxScheduleOff";
            this.checkBoxScheduleOff.Size = new System.Drawing.Size(352, 22);
            this.checkBoxScheduleOff.TabIndex = 0;
            this.checkBoxScheduleOff.Text = "Turn all radios off every day at (hour : minute)";
            this.checkBoxScheduleOff.CheckedChanged += new System.EventHandler(this.ScheduleChanged);
            // 
            // numericUpDownOffHour
            // 
            this.numericUpDownOffHour.Enabled = false;
            this.numericUpDownOffHour.Location = new System.Drawing.Point(40, 54);
            this.numericUpDownOffHour.Maximum = new decimal(new int[] { 23, 0, 0, 0 });
            this.numericUpDownOffHour.Name = "numericUpDownOffHour";
            this.numericUpDownOffHour.Size = new System.Drawing.Size(61, 22);
            this.numericUpDownOffHour.TabIndex = 1;
            // 
            // labelOffColon
            // 
            this.labelOffColon.Location = new System.Drawing.Point(106, 56);
            this.labelOffColon.Name = "labelOffColon";
            this.labelOffColon.Size = new System.Drawing.Size(10, 19);
            this.labelOffColon.TabIndex = 2;
            this.labelOffColon.Text = ":";
            // 
            // numericUpDownOffMinute
            // 
            this.numericUpDownOffMinute.Enabled = false;
            this.numericUpDownOffMinute.Location = new System.Drawing.Point(120, 54);
            this.numericUpDownOffMinute.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.numericUpDownOffMinute.Name = "numericUpDownOffMinute";
            this.numericUpDownOffMinute.Size = new System.Drawing.Size(61, 22);
            this.numericUpDownOffMinute.TabIndex = 3;
            // 
            // groupBoxOn
            // 
            this.groupBoxOn.Controls.Add(this.checkBoxScheduleOn);
            this.groupBoxOn.Controls.Add(this.numericUpDownOnHour);
            this.groupBoxOn.Controls.Add(this.labelOnColon);
            this.groupBoxOn.Controls.Add(this.numericUpDownOnMinute);
            this.groupBoxOn.Location = new System.Drawing.Point(12, 114);
            this.groupBoxOn.Name = "groupBoxOn";
            this.groupBoxOn.Size = new System.Drawing.Size(392, 90);
            this.groupBoxOn.TabIndex = 1;
            this.groupBoxOn.TabStop = false;
            this.groupBoxOn.Text = "Daily On time";
            // 
            // checkBoxScheduleOn
            // 
            this.checkBoxScheduleOn.Location = new System.Drawing.Point(20, 24);
            this.checkBoxScheduleOn.Name = "checkBoxScheduleOn";
            this.checkBoxScheduleOn.Size = new System.Drawing.Size(352, 22);
            this.checkBoxScheduleOn.TabIndex = 0;
            this.checkBoxScheduleOn.Text = "Turn all radios on every day at (hour : minute)";
            this.checkBoxScheduleOn.CheckedChanged += new System.EventHandler(this.ScheduleChanged);
            // 
            // numericUpDownOnHour
            // 
            this.numericUpDownOnHour.Enabled = false;
            this.numericUpDownOnHour.Location = new System.Drawing.Point(40, 54);
            this.numericUpDownOnHour.Maximum = new decimal(new int[] { 23, 0, 0, 0 });
            this.numericUpDownOnHour.Name = "numericUpDownOnHour";
            this.numericUpDownOnHour.Size = new System.Drawing.Size(61, 22);
            this.numericUpDownOnHour.TabIndex = 1;
            // 
            // labelOnColon
            // 
            this.labelOnColon.Location = new System.Drawing.Point(106, 56);
            this.labelOnColon.Name = "labelOnColon";
            this.labelOnColon.Size = new System.Drawing.Size(10, 19);
            this.labelOnColon.TabIndex = 2;
            this.labelOnColon.Text = ":";
            // 
            // numericUpDownOnMinute
            // 
            this.numericUpDownOnMinute.Enabled = false;
            this.numericUpDownOnMinute.Location = new System.Drawing.Point(120, 54);
            this.numericUpDownOnMinute.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            this.numericUpDownOnMinute.Name = "numericUpDownOnMinute";
            this.numericUpDownOnMinute.Size = new System.Drawing.Size(61, 22);
            this.numericUpDownOnMinute.TabIndex = 3;
            // 
            // groupBoxNow
            // 
            this.groupBoxNow.Controls.Add(this.radioButtonNoChange);
            this.groupBoxNow.Controls.Add(this.radioButtonOffNow);
            this.groupBoxNow.Controls.Add(this.radioButtonOnNow);
            this.groupBoxNow.Location = new System.Drawing.Point(12, 216);
            this.groupBoxNow.Name = "groupBoxNow";
            this.groupBoxNow.Size = new System.Drawing.Size(392, 108);
            this.groupBoxNow.TabIndex = 2;
            this.groupBoxNow.TabStop = false;
            this.groupBoxNow.Text = "Right now";
            // 
            // radioButtonNoChange
            // 
            this.radioButtonNoChange.Checked = true;
            this.radioButtonNoChange.Location = new System.Drawing.Point(20, 24);
            this.radioButtonNoChange.Name = "radioButtonNoChange";
            this.radioButtonNoChange.Size = new System.Drawing.Size(352, 22);
            this.radioButtonNoChange.TabIndex = 0;
            this.radioButtonNoChange.TabStop = true;
            this.radioButtonNoChange.Text = "Leave the radios as they are";
            // 
            // radioButtonOffNow
            // 
            this.radioButtonOffNow.Location = new System.Drawing.Point(20, 50);
            this.radioButtonOffNow.Name = "radioButtonOffNow";
            this.radioButtonOffNow.Size = new System.Drawing.Size(352, 22);
            this.radioButtonOffNow.TabIndex = 1;
            this.radioButtonOffNow.Text = "Turn all radios off now";
            // 
            // radioButtonOnNow
            // 
            this.radioButtonOnNow.Location = new System.Drawing.Point(20, 76);
            this.radioButtonOnNow.Name = "radioButtonOnNow";
            this.radioButtonOnNow.Size = new System.Drawing.Size(352, 22);
            this.radioButtonOnNow.TabIndex = 2;
            this.radioButtonOnNow.Text = "Turn all radios on now";
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(100, 340);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(90, 26);
            this.m_okButton.TabIndex = 3;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 340);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(90, 26);
            this.m_cancelButton.TabIndex = 4;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // PowerOnOffInfoForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 382);
            this.Controls.Add(this.groupBoxOff);
            this.Controls.Add(this.groupBoxOn);
            this.Controls.Add(this.groupBoxNow);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PowerOnOffInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Schedule Radio Power";
            this.numericUpDownOffHour.EndInit();
            this.numericUpDownOffMinute.EndInit();
            this.numericUpDownOnHour.EndInit();
            this.numericUpDownOnMinute.EndInit();
            this.groupBoxOff.ResumeLayout(false);
            this.groupBoxOn.ResumeLayout(false);
            this.groupBoxNow.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
