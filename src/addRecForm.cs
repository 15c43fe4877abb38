/*
 * Collects a recording's channel, start, end, file name, recurrence, priority and guide text, and
 * writes them into a recInfo that is handed to the main form's saveRec. Load fills the channel
 * list from the main form's program list and the recurrence list from the enum. For a new
 * recording it then seeds default times and removes the status area; for an existing one it copies
 * the entry's fields into the controls and shows its status. OK checks the channel and the time
 * order before it creates or changes any entry. Each moment is split across a date picker and a
 * time picker, and getTime joins them again.
 */
using System;
using System.Windows.Forms;

namespace HDHR_VCR
{
    /// <summary>
    /// The New Recording / Edit Recording dialog. For an existing entry it also shows the entry's
    /// status, log and tuner statistics, which the main form's poll timer keeps up to date.
    /// </summary>
    public class addRecForm : Form
    {
        /// <summary>
        /// Supplies the program list, the settings, the debug log and saveRec.
        /// </summary>
        private mainForm parentForm;
        //null until OK is pressed for a new recording
        private recInfo entry;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label channelLabel;
        private System.Windows.Forms.ComboBox channelSelect;
        private System.Windows.Forms.Label startLabel;
        private System.Windows.Forms.DateTimePicker startDatePicker;
        private System.Windows.Forms.DateTimePicker startTimePicker;
        private System.Windows.Forms.Label endLabel;
        private System.Windows.Forms.DateTimePicker endDatePicker;
        private System.Windows.Forms.DateTimePicker endTimePicker;
        private System.Windows.Forms.Label fileNameLabel;
        private System.Windows.Forms.TextBox fileNameText;
        private System.Windows.Forms.Label recurrenceLabel;
        private System.Windows.Forms.ComboBox recurrenceSelect;
        private System.Windows.Forms.CheckBox highPriorityCheck;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.TextBox titleText;
        private System.Windows.Forms.Label epTitleLabel;
        private System.Windows.Forms.TextBox epTitleText;
        private System.Windows.Forms.Label stationLabel;
        private System.Windows.Forms.TextBox stationText;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox descriptionText;
        private System.Windows.Forms.GroupBox statusGroup;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.TextBox statusText;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button cancelBtn;

        /// <summary>
        /// a dialog for a new recording
        /// </summary>
        public addRecForm(mainForm parentFormToSet) : this(parentFormToSet, null)
        {
        }

        /// <summary>
        /// a dialog for an existing entry
        /// </summary>
        public addRecForm(mainForm parentFormToSet, recInfo entryToEdit)
        {
            parentForm = parentFormToSet;
            entry = entryToEdit;
            this.Icon = Cliver.IconRoutines.HostIcon;
            InitializeComponent();
        }

        /// <summary>
        /// The item lists are filled first, because SelectedItem can only select an object that is
        /// already in the list.
        /// </summary>
        private void addRecForm_Load(object sender, EventArgs e)
        {
            //hidden channels are not offered
            foreach (program curProgram in parentForm.curProgramList.programs.Values)
            {
                if (!curProgram.flagHidden) channelSelect.Items.Add(curProgram);
            }
            foreach (recurrenceTypes recurrence in Enum.GetValues(typeof(recurrenceTypes))) recurrenceSelect.Items.Add(recurrence);
            // Index 0 is a valid default, so the recurrence cast in okBtn_Click has a value even
            // if the entry's own type cannot be selected later.
            recurrenceSelect.SelectedIndex = 0;
            if (entry == null)
            {
                this.Text = "New Recording";
                // Rounds to the next whole minute. At 14:05:37.4 this gives 14:06:37.4, and taking
                // off 37 seconds leaves 14:06:00.4. The milliseconds stay, and the end is then
                // 14:36:00.4.
                DateTime nextMinute = DateTime.Now.AddMinutes(1);
                setTime(startDatePicker, startTimePicker, nextMinute.AddSeconds(-nextMinute.Second));
                setTime(endDatePicker, endTimePicker, nextMinute.AddSeconds(-nextMinute.Second).AddMinutes(30));
                fileNameText.Text = parentForm.currentSettings.defaultFileName;
                statusGroup.Visible = false;
                // At the designed size this is 278 + 23 + 10 = 311. The bottom-anchored buttons
                // then move up from y 507 to y 278, into the space the status group used.
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, statusGroup.Top + okBtn.Height + 10);
                return;
            }
            this.Text = "Edit Recording";
            // A hidden or unlisted channel leaves nothing selected, so OK refuses to save until a
            // channel is chosen.
            if (entry.channel != null && channelSelect.Items.Contains(entry.channel)) channelSelect.SelectedItem = entry.channel;
            setTime(startDatePicker, startTimePicker, entry.start);
            setTime(endDatePicker, endTimePicker, entry.end);
            fileNameText.Text = entry.fileNameUserText;
            recurrenceSelect.SelectedItem = entry.recurrenceType;
            highPriorityCheck.Checked = entry.forceRecord;
            titleText.Text = entry.title;
            epTitleText.Text = entry.epTitle;
            stationText.Text = entry.station;
            descriptionText.Text = entry.programDescription;
            updateRecStatusDisplay();
        }

        /// <summary>
        /// The time picker shows only the clock, so it can take the full value; only its TimeOfDay
        /// is read back.
        /// </summary>
        private static void setTime(DateTimePicker datePicker, DateTimePicker timePicker, DateTime time)
        {
            datePicker.Value = time.Date;
            timePicker.Value = time;
        }

        /// <summary>
        /// The date picker's day plus the time picker's clock. A time picker holding 21:30:00 gives
        /// 21:30 on the chosen day, whatever date the time picker itself carries.
        /// </summary>
        private static DateTime getTime(DateTimePicker datePicker, DateTimePicker timePicker)
        {
            return datePicker.Value.Date + timePicker.Value.TimeOfDay;
        }

        /// <summary>
        /// shows the entry's status, file, counts, log and tuner statistics
        /// </summary>
        public void updateRecStatusDisplay()
        {
            // Does nothing in a new-recording dialog, which has no entry yet, and after the dialog
            // is closed, so a late update cannot reach disposed controls.
            if (entry == null || IsDisposed) return;
            statusLabel.Text = "Status: " + entry.status + (entry.errorFlag ? " (errors, see the log)" : "") +
                "    Started " + entry.timesStarted + " times, recurred " + entry.timesRecurred + " times" + Environment.NewLine +
                "Output file: " + ((entry.file != null) ? entry.file.FullName : "");
            statusText.Text = entry.logToString(false) + Environment.NewLine + entry.tunerStats.getStatsString();
        }

        /// <summary>
        /// Both checks run before anything is written, so a rejected OK leaves an existing entry
        /// unchanged. An end equal to the start is also refused.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            if (channelSelect.SelectedItem == null)
            {
                MessageBox.Show("Please choose a channel.", "New Recording", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (getTime(endDatePicker, endTimePicker) <= getTime(startDatePicker, startTimePicker))
            {
                MessageBox.Show("The end must be after the start.", "New Recording", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (entry == null)
            {
                // The entry is created only here, so cancelling a new-recording dialog leaves no
                // recInfo behind.
                entry = new recInfo();
                entry.parentForm = parentForm;
            }
            entry.channel = (program)channelSelect.SelectedItem;
            entry.start = getTime(startDatePicker, startTimePicker);
            entry.end = getTime(endDatePicker, endTimePicker);
            entry.fileNameUserText = fileNameText.Text;
            entry.recurrenceType = (recurrenceTypes)recurrenceSelect.SelectedItem;
            entry.forceRecord = highPriorityCheck.Checked;
            entry.title = titleText.Text;
            entry.epTitle = epTitleText.Text;
            entry.station = stationText.Text;
            entry.programDescription = descriptionText.Text;
            //a running capture keeps the file it writes to
            if (entry.status != statusTypes.Recording) entry.translateFileName();
            // The fields are set and the log line is added before saveRec is called, and the
            // dialog closes only after that.
            entry.addToLog("Recording info set in the recording dialog.");
            parentForm.saveRec(entry);
            this.Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // The Esc key also ends here, because cancelBtn is the form's CancelButton; no field
            // is written.
            this.Close();
        }

        /// <summary>
        /// components is never assigned in this class, so only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// okBtn is the AcceptButton, so Enter runs the same checks as a click. The status group's
        /// top at y 278 is the value Load uses to shorten a new-recording dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.channelLabel = new System.Windows.Forms.Label();
            this.channelSelect = new System.Windows.Forms.ComboBox();
            this.startLabel = new System.Windows.Forms.Label();
            this.startDatePicker = new System.Windows.Forms.DateTimePicker();
            this.startTimePicker = new System.Windows.Forms.DateTimePicker();
            this.endLabel = new System.Windows.Forms.Label();
            this.endDatePicker = new System.Windows.Forms.DateTimePicker();
            this.endTimePicker = new System.Windows.Forms.DateTimePicker();
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.fileNameText = new System.Windows.Forms.TextBox();
            this.recurrenceLabel = new System.Windows.Forms.Label();
            this.recurrenceSelect = new System.Windows.Forms.ComboBox();
            this.highPriorityCheck = new System.Windows.Forms.CheckBox();
            this.titleLabel = new System.Windows.Forms.Label();
            this.titleText = new System.Windows.Forms.TextBox();
            this.epTitleLabel = new System.Windows.Forms.Label();
            this.epTitleText = new System.Windows.Forms.TextBox();
            this.stationLabel = new System.Windows.Forms.Label();
            this.stationText = new System.Windows.Forms.TextBox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.descriptionText = new System.Windows.Forms.TextBox();
            this.statusGroup = new System.Windows.Forms.GroupBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.statusText = new System.Windows.Forms.TextBox();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.statusGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // channelLabel
            // 
            this.channelLabel.AutoSize = true;
            this.channelLabel.Location = new System.Drawing.Point(12, 15);
            this.channelLabel.Name = "channelLabel";
            this.channelLabel.Text = "Channel:";
            // 
            // channelSelect
            // 
            this.channelSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.channelSelect.Location = new System.Drawing.Point(100, 12);
            this.channelSelect.Name = "channelSelect";
            this.channelSelect.Size = new System.Drawing.Size(250, 21);
            this.channelSelect.TabIndex = 0;
            // 
            // startLabel
            // 
            this.startLabel.AutoSize = true;
            this.startLabel.Location = new System.Drawing.Point(12, 42);
            this.startLabel.Name = "startLabel";
            this.startLabel.Text = "Start:";
            // 
            // startDatePicker
            // 
            this.startDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.startDatePicker.Location = new System.Drawing.Point(100, 39);
            this.startDatePicker.Name = "startDatePicker";
            this.startDatePicker.Size = new System.Drawing.Size(110, 20);
            this.startDatePicker.TabIndex = 1;
            // 
            // startTimePicker
            // 
            this.startTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.startTimePicker.Location = new System.Drawing.Point(215, 39);
            this.startTimePicker.Name = "startTimePicker";
            this.startTimePicker.ShowUpDown = true;
            this.startTimePicker.Size = new System.Drawing.Size(90, 20);
            this.startTimePicker.TabIndex = 1;
            // 
            // endLabel
            // 
            this.endLabel.AutoSize = true;
            this.endLabel.Location = new System.Drawing.Point(12, 68);
            this.endLabel.Name = "endLabel";
            this.endLabel.Text = "End:";
            // 
            // endDatePicker
            // 
            this.endDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.endDatePicker.Location = new System.Drawing.Point(100, 65);
            this.endDatePicker.Name = "endDatePicker";
            this.endDatePicker.Size = new System.Drawing.Size(110, 20);
            this.endDatePicker.TabIndex = 2;
            // 
            // endTimePicker
            // 
            this.endTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.endTimePicker.Location = new System.Drawing.Point(215, 65);
            this.endTimePicker.Name = "endTimePicker";
            this.endTimePicker.ShowUpDown = true;
            this.endTimePicker.Size = new System.Drawing.Size(90, 20);
            this.endTimePicker.TabIndex = 2;
            // 
            // fileNameLabel
            // 
            this.fileNameLabel.AutoSize = true;
            this.fileNameLabel.Location = new System.Drawing.Point(12, 94);
            this.fileNameLabel.Name = "fileNameLabel";
            this.fileNameLabel.Text = "File name:";
            // 
            // fileNameText
            // 
            this.fileNameText.Location = new System.Drawing.Point(100, 91);
            this.fileNameText.Name = "fileNameText";
            this.fileNameText.Size = new System.Drawing.Size(400, 20);
            this.fileNameText.TabIndex = 3;
            // 
            // recurrenceLabel
            // 
            this.recurrenceLabel.AutoSize = true;
            this.recurrenceLabel.Location = new System.Drawing.Point(12, 120);
            this.recurrenceLabel.Name = "recurrenceLabel";
            this.recurrenceLabel.Text = "Recurrence:";
            // 
            // recurrenceSelect
            // 
            this.recurrenceSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.recurrenceSelect.Location = new System.Drawing.Point(100, 117);
            this.recurrenceSelect.Name = "recurrenceSelect";
            this.recurrenceSelect.Size = new System.Drawing.Size(150, 21);
            this.recurrenceSelect.TabIndex = 4;
            // 
            // highPriorityCheck
            // 
            this.highPriorityCheck.AutoSize = true;
            this.highPriorityCheck.Location = new System.Drawing.Point(270, 119);
            this.highPriorityCheck.Name = "highPriorityCheck";
            this.highPriorityCheck.TabIndex = 5;
            this.highPriorityCheck.Text = "High priority";
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new System.Drawing.Point(12, 148);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Text = "Title:";
            // 
            // titleText
            // 
            this.titleText.Location = new System.Drawing.Point(100, 145);
            this.titleText.Name = "titleText";
            this.titleText.Size = new System.Drawing.Size(400, 20);
            this.titleText.TabIndex = 6;
            // 
            // epTitleLabel
            // 
            this.epTitleLabel.AutoSize = true;
            this.epTitleLabel.Location = new System.Drawing.Point(12, 174);
            this.epTitleLabel.Name = "epTitleLabel";
            this.epTitleLabel.Text = "Episode title:";
            // 
            // epTitleText
            // 
            this.epTitleText.Location = new System.Drawing.Point(100, 171);
            this.epTitleText.Name = "epTitleText";
            this.epTitleText.Size = new System.Drawing.Size(400, 20);
            this.epTitleText.TabIndex = 7;
            // 
            // stationLabel
            // 
            this.stationLabel.AutoSize = true;
            this.stationLabel.Location = new System.Drawing.Point(12, 200);
            this.stationLabel.Name = "stationLabel";
            this.stationLabel.Text = "Station:";
            // 
            // stationText
            // 
            this.stationText.Location = new System.Drawing.Point(100, 197);
            this.stationText.Name = "stationText";
            this.stationText.Size = new System.Drawing.Size(150, 20);
            this.stationText.TabIndex = 8;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Location = new System.Drawing.Point(12, 226);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Text = "Description:";
            // 
            // descriptionText
            // 
            this.descriptionText.Location = new System.Drawing.Point(100, 223);
            this.descriptionText.Multiline = true;
            this.descriptionText.Name = "descriptionText";
            this.descriptionText.Size = new System.Drawing.Size(400, 46);
            this.descriptionText.TabIndex = 9;
            // 
            // statusGroup
            // 
            this.statusGroup.Controls.Add(this.statusLabel);
            this.statusGroup.Controls.Add(this.statusText);
            this.statusGroup.Location = new System.Drawing.Point(12, 278);
            this.statusGroup.Name = "statusGroup";
            this.statusGroup.Size = new System.Drawing.Size(488, 220);
            this.statusGroup.TabStop = false;
            this.statusGroup.Text = "Status";
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(6, 16);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(476, 30);
            // 
            // statusText
            // 
            this.statusText.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.25F);
            this.statusText.Location = new System.Drawing.Point(6, 50);
            this.statusText.Multiline = true;
            this.statusText.Name = "statusText";
            this.statusText.ReadOnly = true;
            this.statusText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.statusText.Size = new System.Drawing.Size(476, 162);
            this.statusText.WordWrap = false;
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okBtn.Location = new System.Drawing.Point(344, 507);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 10;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelBtn.Location = new System.Drawing.Point(425, 507);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 11;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // addRecForm
            // 
            this.AcceptButton = this.okBtn;
            this.CancelButton = this.cancelBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 540);
            this.Controls.Add(this.channelLabel);
            this.Controls.Add(this.channelSelect);
            this.Controls.Add(this.startLabel);
            this.Controls.Add(this.startDatePicker);
            this.Controls.Add(this.startTimePicker);
            this.Controls.Add(this.endLabel);
            this.Controls.Add(this.endDatePicker);
            this.Controls.Add(this.endTimePicker);
            this.Controls.Add(this.fileNameLabel);
            this.Controls.Add(this.fileNameText);
            this.Controls.Add(this.recurrenceLabel);
            this.Controls.Add(this.recurrenceSelect);
            this.Controls.Add(this.highPriorityCheck);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.titleText);
            this.Controls.Add(this.epTitleLabel);
            this.Controls.Add(this.epTitleText);
            this.Controls.Add(this.stationLabel);
            this.Controls.Add(this.stationText);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.descriptionText);
            this.Controls.Add(this.statusGroup);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "addRecForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Recording";
            this.Load += new System.EventHandler(this.addRecForm_Load);
            this.statusGroup.ResumeLayout(false);
            this.statusGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
