/*
 * Shows the main form's program list, rescans every device, and edits one selected program's
 * virtual numbers, description and hidden flag. A scan runs through one tuner of each distinct
 * device and joins the outputs under per-device header lines. It writes them to scanOutput.txt,
 * asks the program list to loadChannels, and then redraws. The list rows are the programs' own
 * displayItem objects, so each edit is saved through saveCustomChannelInfo and the rows are
 * released when the dialog closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace HDHR_VCR
{
    /// <summary>
    /// The Channel List dialog: scans every device into scanOutput.txt, shows the programs found,
    /// and edits a program's virtual channel, description and hidden flag.
    /// </summary>
    public class channelList : Form
    {
        /// <summary>
        /// Source of the tuners, the program list and the debug log.
        /// </summary>
        private mainForm parentForm;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView programsDisplay;
        private System.Windows.Forms.ColumnHeader rfHeader;
        private System.Windows.Forms.ColumnHeader majorHeader;
        private System.Windows.Forms.ColumnHeader minorHeader;
        private System.Windows.Forms.ColumnHeader descriptionHeader;
        private System.Windows.Forms.ColumnHeader signalHeader;
        private System.Windows.Forms.ColumnHeader flagsHeader;
        private System.Windows.Forms.ColumnHeader tunersHeader;
        private System.Windows.Forms.Button scanBtn;
        private System.Windows.Forms.GroupBox editGroup;
        private System.Windows.Forms.Label virtualLabel;
        private System.Windows.Forms.NumericUpDown majorEdit;
        private System.Windows.Forms.NumericUpDown minorEdit;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox descriptionEdit;
        private System.Windows.Forms.CheckBox hiddenCheck;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.Button closeBtn;

        public channelList(mainForm parentFormToSet)
        {
            parentForm = parentFormToSet;
            this.Icon = Cliver.IconRoutines.HostIcon;
            InitializeComponent();
        }

        private void channelList_Load(object sender, EventArgs e)
        {
            showPrograms();
        }

        /// <summary>
        /// Adds each program's own displayItem rather than a copy, so a later updateDisplay changes
        /// the row in place. BeginUpdate and EndUpdate keep the view from repainting once per row.
        /// </summary>
        private void showPrograms()
        {
            programsDisplay.BeginUpdate();
            programsDisplay.Items.Clear();
            foreach (program curProgram in parentForm.curProgramList.programs.Values)
            {
                programsDisplay.Items.Add(curProgram.displayItem);
            }
            programsDisplay.EndUpdate();
            this.Text = "Channel List - " + parentForm.curProgramList.ToString();
        }

        /// <summary>
        /// scans one tuner of each device, a free one where the device has one, into
        /// scanOutput.txt and loads the channels from it
        /// </summary>
        private void scanBtn_Click(object sender, EventArgs e)
        {
            // The scan runs on the UI thread, and each tool call reads to the end of its output
            // and waits for the tool to exit. The dialog therefore stays unresponsive until every
            // device is done.
            this.Cursor = Cursors.WaitCursor;
            string scanOutput = "";
            // Distinct IDs make a device with several tuners scan only once.
            foreach (string deviceID in parentForm.tuners.Select(t => t.deviceID).Distinct())
            {
                // Tuners whose status starts with "ch=none " sort first. OrderBy is stable, so
                // ties keep list order. With tuner 0 busy and tuner 1 idle, tuner 1 is used; with
                // both busy, tuner 0 is used.
                tuner scanTuner = parentForm.tuners.Where(t => t.deviceID == deviceID)
                    .OrderBy(t => t.getStatus().StartsWith("ch=none ") ? 0 : 1).First();
                // A tool that cannot be run puts its ERROR line into that device's block instead
                // of throwing.
                scanOutput += "SCAN OUTPUT FOR DEVICE:" + deviceID + Environment.NewLine +
                    scanTuner.executeHDHRCommandWithResult(deviceID + " scan /tuner" + scanTuner.tunerNum) + Environment.NewLine;
            }
            try
            {
                // The relative name resolves against the process's current directory and replaces
                // any earlier file. If the write fails, the error is logged and the channels are
                // still reloaded.
                File.WriteAllText("scanOutput.txt", scanOutput);
            }
            catch (Exception ex)
            {
                parentForm.debugLog.add("ERROR: Could not write the channel scan to scanOutput.txt. " + ex.Message, true);
            }
            parentForm.curProgramList.loadChannels();
            showPrograms();
            this.Cursor = Cursors.Default;
        }

        private void programsDisplay_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so the count is 0 or 1. Clearing the selection disables the
            // editor again.
            editGroup.Enabled = programsDisplay.SelectedItems.Count == 1;
            if (!editGroup.Enabled) return;
            program selected = (program)programsDisplay.SelectedItems[0].Tag;
            // The values must lie within the editors' range of 0 to 9999, because NumericUpDown
            // throws when Value is outside it.
            majorEdit.Value = selected.virtualNum;
            minorEdit.Value = selected.virtualProgramNum;
            descriptionEdit.Text = selected.description;
            hiddenCheck.Checked = selected.flagHidden;
        }

        /// <summary>
        /// writes the edit into the selected program and saves the user channel list
        /// </summary>
        private void saveBtn_Click(object sender, EventArgs e)
        {
            if (programsDisplay.SelectedItems.Count != 1) return;
            program selected = (program)programsDisplay.SelectedItems[0].Tag;
            // The editor's range fits in an int, so these casts cannot overflow.
            selected.virtualNum = (int)majorEdit.Value;
            selected.virtualProgramNum = (int)minorEdit.Value;
            selected.description = descriptionEdit.Text;
            selected.flagHidden = hiddenCheck.Checked;
            // The row is refreshed before the whole user channel list is saved.
            selected.updateDisplay();
            parentForm.curProgramList.saveCustomChannelInfo();
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void channelList_FormClosed(object sender, FormClosedEventArgs e)
        {
            //a list row belongs to one list view at a time, so the next dialog can show it again
            programsDisplay.Items.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Esc closes through CancelButton. The list is anchored on all sides, so it grows when the
        /// dialog is resized. The edit group starts disabled until exactly one row is selected.
        /// </summary>
        private void InitializeComponent()
        {
            this.programsDisplay = new System.Windows.Forms.ListView();
            this.rfHeader = new System.Windows.Forms.ColumnHeader();
            this.majorHeader = new System.Windows.Forms.ColumnHeader();
            this.minorHeader = new System.Windows.Forms.ColumnHeader();
            this.descriptionHeader = new System.Windows.Forms.ColumnHeader();
            this.signalHeader = new System.Windows.Forms.ColumnHeader();
            this.flagsHeader = new System.Windows.Forms.ColumnHeader();
            this.tunersHeader = new System.Windows.Forms.ColumnHeader();
            this.scanBtn = new System.Windows.Forms.Button();
            this.editGroup = new System.Windows.Forms.GroupBox();
            this.virtualLabel = new System.Windows.Forms.Label();
            this.majorEdit = new System.Windows.Forms.NumericUpDown();
            this.minorEdit = new System.Windows.Forms.NumericUpDown();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.descriptionEdit = new System.Windows.Forms.TextBox();
            this.hiddenCheck = new System.Windows.Forms.CheckBox();
            this.saveBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.majorEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minorEdit)).BeginInit();
            this.editGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // programsDisplay
            // 
            this.programsDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.programsDisplay.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.rfHeader,
            this.majorHeader,
            this.minorHeader,
            this.descriptionHeader,
            this.signalHeader,
            this.flagsHeader,
            this.tunersHeader});
            this.programsDisplay.FullRowSelect = true;
            this.programsDisplay.GridLines = true;
            this.programsDisplay.HideSelection = false;
            this.programsDisplay.Location = new System.Drawing.Point(12, 12);
            this.programsDisplay.MultiSelect = false;
            this.programsDisplay.Name = "programsDisplay";
            this.programsDisplay.Size = new System.Drawing.Size(700, 280);
            this.programsDisplay.TabIndex = 0;
            this.programsDisplay.UseCompatibleStateImageBehavior = false;
            this.programsDisplay.View = System.Windows.Forms.View.Details;
            this.programsDisplay.SelectedIndexChanged += new System.EventHandler(this.programsDisplay_SelectedIndexChanged);
            // 
            // column headers
            // 
            this.rfHeader.Text = "RF.Program";
            this.rfHeader.Width = 75;
            this.majorHeader.Text = "Major";
            this.majorHeader.Width = 45;
            this.minorHeader.Text = "Minor";
            this.minorHeader.Width = 45;
            this.descriptionHeader.Text = "Description";
            this.descriptionHeader.Width = 160;
            this.signalHeader.Text = "SS/SNQ";
            this.signalHeader.Width = 60;
            this.flagsHeader.Text = "Flags";
            this.flagsHeader.Width = 110;
            this.tunersHeader.Text = "Found on Tuners";
            this.tunersHeader.Width = 200;
            // 
            // scanBtn
            // 
            this.scanBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.scanBtn.Location = new System.Drawing.Point(12, 380);
            this.scanBtn.Name = "scanBtn";
            this.scanBtn.Size = new System.Drawing.Size(150, 23);
            this.scanBtn.TabIndex = 1;
            this.scanBtn.Text = "Scan All Devices";
            this.scanBtn.UseVisualStyleBackColor = true;
            this.scanBtn.Click += new System.EventHandler(this.scanBtn_Click);
            // 
            // editGroup
            // 
            this.editGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.editGroup.Controls.Add(this.virtualLabel);
            this.editGroup.Controls.Add(this.majorEdit);
            this.editGroup.Controls.Add(this.minorEdit);
            this.editGroup.Controls.Add(this.descriptionLabel);
            this.editGroup.Controls.Add(this.descriptionEdit);
            this.editGroup.Controls.Add(this.hiddenCheck);
            this.editGroup.Controls.Add(this.saveBtn);
            this.editGroup.Enabled = false;
            this.editGroup.Location = new System.Drawing.Point(12, 298);
            this.editGroup.Name = "editGroup";
            this.editGroup.Size = new System.Drawing.Size(700, 72);
            this.editGroup.TabIndex = 2;
            this.editGroup.TabStop = false;
            this.editGroup.Text = "Selected Channel";
            // 
            // virtualLabel
            // 
            this.virtualLabel.AutoSize = true;
            this.virtualLabel.Location = new System.Drawing.Point(6, 22);
            this.virtualLabel.Name = "virtualLabel";
            this.virtualLabel.Text = "Virtual channel:";
            // 
            // majorEdit
            // 
            this.majorEdit.Location = new System.Drawing.Point(100, 20);
            this.majorEdit.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.majorEdit.Name = "majorEdit";
            this.majorEdit.Size = new System.Drawing.Size(55, 20);
            this.majorEdit.TabIndex = 0;
            // 
            // minorEdit
            // 
            this.minorEdit.Location = new System.Drawing.Point(160, 20);
            this.minorEdit.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.minorEdit.Name = "minorEdit";
            this.minorEdit.Size = new System.Drawing.Size(55, 20);
            this.minorEdit.TabIndex = 1;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Location = new System.Drawing.Point(230, 22);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Text = "Description:";
            // 
            // descriptionEdit
            // 
            this.descriptionEdit.Location = new System.Drawing.Point(305, 20);
            this.descriptionEdit.Name = "descriptionEdit";
            this.descriptionEdit.Size = new System.Drawing.Size(200, 20);
            this.descriptionEdit.TabIndex = 2;
            // 
            // hiddenCheck
            // 
            this.hiddenCheck.AutoSize = true;
            this.hiddenCheck.Location = new System.Drawing.Point(515, 22);
            this.hiddenCheck.Name = "hiddenCheck";
            this.hiddenCheck.TabIndex = 3;
            this.hiddenCheck.Text = "Hidden";
            // 
            // saveBtn
            // 
            this.saveBtn.Location = new System.Drawing.Point(590, 18);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(100, 23);
            this.saveBtn.TabIndex = 4;
            this.saveBtn.Text = "Save Changes";
            this.saveBtn.UseVisualStyleBackColor = true;
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeBtn.Location = new System.Drawing.Point(637, 380);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(75, 23);
            this.closeBtn.TabIndex = 3;
            this.closeBtn.Text = "Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // channelList
            // 
            this.CancelButton = this.closeBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(724, 412);
            this.Controls.Add(this.programsDisplay);
            this.Controls.Add(this.scanBtn);
            this.Controls.Add(this.editGroup);
            this.Controls.Add(this.closeBtn);
            this.MinimumSize = new System.Drawing.Size(600, 300);
            this.Name = "channelList";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Channel List";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.channelList_FormClosed);
            this.Load += new System.EventHandler(this.channelList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.majorEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minorEdit)).EndInit();
            this.editGroup.ResumeLayout(false);
            this.editGroup.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
