/*
 * Holds the program's options and the dialog that edits them. The settings class sets defaults,
 * reads and writes a "key: value" text file in the working directory, and pushes the choices into
 * the Windows registry and the main form. loadSettings parses that file, rewriting it from current
 * values when it is missing or a line fails, and always ends in applySettings. The dialog edits
 * one settings object: on load it copies the fields into controls. OK copies them back through
 * applyFormSettings, which validates them and calls applySettings, and only then does saveSettings
 * write the file.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Text;
using System.Runtime.InteropServices;

namespace HDHR_VCR
{
    /// <summary>
    /// Dialog over one shared settings instance; it edits that object in place, and only when OK
    /// passes validation.
    /// </summary>
    public class settingsForm : Form
    {
        /// <summary>
        /// Settings object edited by the dialog; settingsForm_Load and applyFormSettings
        /// dereference it, so it must be supplied through the settings constructor before the form
        /// loads.
        /// </summary>
        settings ourSettings;

        // for version number
        public string appName;
        /// <summary>
        /// Set in settingsForm_Load to appName plus a version suffix, and shown as the first line
        /// of the About box.
        /// </summary>
        public string versionInfo;
        /// <summary>
        /// Points at the running assembly's file; its directory is shown in the About box as the
        /// program folder.
        /// </summary>
        public FileInfo exeFile;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancleBtn;
        private System.Windows.Forms.CheckBox closeTrayCheck;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox filenameText;
        private System.Windows.Forms.TextBox HDHRPathText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button filePicker;
        private System.Windows.Forms.CheckBox startWithWinCheck;
        private System.Windows.Forms.CheckBox associateTvpiCheck;
        private System.Windows.Forms.OpenFileDialog settingsFilePicker;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox allowFocusStealing;
        private System.Windows.Forms.CheckBox saveMetadata;
        private System.Windows.Forms.CheckBox preventSleepCheck;
        private System.Windows.Forms.CheckBox wakeUpCheck;
        private System.Windows.Forms.CheckBox restartFailedRecordings;
        private System.Windows.Forms.RichTextBox about;

        public settingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the settings before InitializeComponent, so the object is in place before the
        /// Load handler wired there can run.
        /// </summary>
        public settingsForm(settings settingsToUse)
        {
            ourSettings = settingsToUse;
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the form is shown: each control is filled from the current settings, then the
        /// About box text is rebuilt from scratch.
        /// </summary>
        private void settingsForm_Load(object sender, EventArgs e)
        {
            // fill the controls from the current settings
            filenameText.Text = ourSettings.defaultFileName;
            HDHRPathText.Text = ourSettings.getHDHRPath();
            closeTrayCheck.Checked = ourSettings.hideOnClose;
            startWithWinCheck.Checked = ourSettings.startWithWindows;
            associateTvpiCheck.Checked = ourSettings.associateTvpi;
            this.Icon = Cliver.IconRoutines.HostIcon;
            preventSleepCheck.Checked = ourSettings.preventSleep;
            wakeUpCheck.Checked = ourSettings.wakeUptoRecord;
            // Keeps the wake option usable only while sleep prevention is on, the same rule
            // preventSleepCheck_CheckedChanged applies later.
            wakeUpCheck.Enabled = preventSleepCheck.Checked;
            allowFocusStealing.Checked = ourSettings.allowFocusStealing;
            saveMetadata.Checked = ourSettings.saveMetadata;
            restartFailedRecordings.Checked = ourSettings.restartFailedRecordings;
            exeFile = new FileInfo(Assembly.GetExecutingAssembly().Location);
            appName = "HDHR-VCR";
            versionInfo = appName + " v1.4";
            about.Clear();
            // The build time comes from the executable's PE header through
            // RetrieveLinkerTimestamp.
            about.AppendText(versionInfo + "   -   Build TimeStamp: " + RetrieveLinkerTimestamp() + Environment.NewLine + "Program Folder: ");
            // utility.addLink appends the folder as clickable text; clicks on it reach
            // about_LinkClicked.
            utility.addLink(about, exeFile.DirectoryName);
            about.AppendText(Environment.NewLine + Environment.NewLine + "Website: ");
            utility.addLink(about,"http://vcrapp.example/apps/HDHR-VCR/");
            about.AppendText(Environment.NewLine + "This program is free for noncommercial use & distribution." + Environment.NewLine + "See the readme.txt file for license details." + Environment.NewLine + Environment.NewLine + "Acknowledgements:" + Environment.NewLine + "Icon derived from work by Jordan Reyes" + Environment.NewLine + "Icon extraction routine by Morgan Vale, iconlib.example" + Environment.NewLine + "Additional Icon code by Casey Lund, iconcode.example" + Environment.NewLine + "Ctrl+C sending code by Riley Marsh, consoletools.example" + Environment.NewLine);
            // Moves the caret back to the start, so the box is not left at the end of the appended
            // text.
            about.Select(0, 0);
            about.ContextMenuStrip = utility.rtbContextMenu();
        }

        /// <summary>
        /// Saves to the file and closes only when applyFormSettings accepted the input; with a bad
        /// hdhomerun_config.exe path the dialog stays open and the error is logged.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            if (applyFormSettings())
            {
                ourSettings.saveSettings();
                this.Close();
            }
        }

        /// <summary>
        /// Reads the link time stamp from the executable's PE header. Offset 60 of the DOS header
        /// holds the file offset of the PE signature. The COFF time stamp sits 8 bytes past that
        /// offset (4-byte signature, 2-byte machine, 2-byte section count) and counts seconds since
        /// 1970 UTC. Only the first 2048 bytes are read, so the header must lie within them.
        /// </summary>
        private DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // Example: if bytes 60 to 63 hold 128, the time stamp is read as a little-endian int
            // from bytes 136 to 139.
            int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Shifts the UTC value by the hour component of the local time zone offset, for
            // display.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

        /// <summary>
        /// Returns false when the directory does not exist. Otherwise it asks whether a write
        /// FileIOPermission for that path is a subset of the current AppDomain's permission set.
        /// This is a code access check, not a test of the folder's file system rights.
        /// </summary>
        public bool isDirectoryWritable(string dirToCheck)
        {
            if (!Directory.Exists(dirToCheck))
                return false;
            PermissionSet permSet = new PermissionSet(System.Security.Permissions.PermissionState.None);
            FileIOPermission folderWritePermission = new
            FileIOPermission(FileIOPermissionAccess.Write, dirToCheck);
            permSet.AddPermission(folderWritePermission);
            if (permSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Copies the dialog into the settings object and applies it. If the executable path does
        /// not name an existing file, it returns false before changing anything. An unwritable
        /// capture directory only keeps the old default name, and the method still returns true.
        /// </summary>
        public bool applyFormSettings()
        {
            if (!File.Exists(HDHRPathText.Text))
            {
                ourSettings.parentForm.debugLog.add("Invalid path to hdhomerun_config.exe", true);
                return false;
            }
            // Only the directory part is checked; a bare filename gives an empty directory, which
            // Directory.Exists rejects, so the old value is kept.
            if (!isDirectoryWritable(Path.GetDirectoryName(filenameText.Text)))
            {
                ourSettings.parentForm.debugLog.add("Unable to write to specified default capture directory. Reverting this setting.", true);
            }
            else
            {
                ourSettings.defaultFileName = filenameText.Text;
            }
            // Runs before the other fields are copied; setHDHRPath rediscovers tuners and reloads
            // channels only if the path actually changed.
            ourSettings.setHDHRPath(HDHRPathText.Text);
            ourSettings.hideOnClose = closeTrayCheck.Checked;
            ourSettings.startWithWindows = startWithWinCheck.Checked;
            ourSettings.associateTvpi = associateTvpiCheck.Checked;
            ourSettings.preventSleep = preventSleepCheck.Checked;
            ourSettings.wakeUptoRecord = wakeUpCheck.Checked;
            ourSettings.allowFocusStealing = allowFocusStealing.Checked;
            ourSettings.saveMetadata = saveMetadata.Checked;
            ourSettings.restartFailedRecordings = restartFailedRecordings.Checked;
            // Pushes the new values into the registry and the main form; okBtn_Click writes the
            // file afterwards.
            ourSettings.applySettings();
            return true;
        }

        /// <summary>
        /// Closes without touching settings; fields are written only in applyFormSettings, so edits
        /// made here are discarded.
        /// </summary>
        private void cancleBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only an OK result replaces the path; cancelling the picker leaves the text as typed. The
        /// picker starts with hdhomerun_config.exe as its file name.
        /// </summary>
        private void filePicker_Click(object sender, EventArgs e)
        {
            DialogResult dr = settingsFilePicker.ShowDialog();
            if (dr == DialogResult.OK)
            {
                HDHRPathText.Text = settingsFilePicker.FileName;
            }
        }

        /// <summary>
        /// Unchecking sleep prevention also unchecks and disables the wake option; checking it
        /// re-enables the option, which then stays unchecked until the user ticks it.
        /// </summary>
        private void preventSleepCheck_CheckedChanged(object sender, EventArgs e)
        {
            wakeUpCheck.Enabled = preventSleepCheck.Checked;
            wakeUpCheck.Checked = preventSleepCheck.Checked ? wakeUpCheck.Checked : false;
        }

        /// <summary>
        /// Any edit of the path reveals the restart warning label, which stays visible for the rest
        /// of the dialog's life.
        /// </summary>
        private void HDHRPathText_TextChanged(object sender, EventArgs e)
        {
            label3.Visible = true;
        }

        /// <summary>
        /// The link text goes to Process.Start, which opens the folder or address with its shell
        /// handler; any failure is caught and ignored.
        /// </summary>
        private void about_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(e.LinkText);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Disposes the designer container, if one was created, before the base form releases its
        /// own resources.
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
        /// Creates and places every control and wires the event handlers. AcceptButton and
        /// CancelButton make Enter and Esc act as OK and Cancel. The anchors let the bottom buttons
        /// and the About box follow resizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancleBtn = new System.Windows.Forms.Button();
            this.closeTrayCheck = new System.Windows.Forms.CheckBox();
            this.okBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.filenameText = new System.Windows.Forms.TextBox();
            this.HDHRPathText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.filePicker = new System.Windows.Forms.Button();
            this.startWithWinCheck = new System.Windows.Forms.CheckBox();
            this.associateTvpiCheck = new System.Windows.Forms.CheckBox();
            this.settingsFilePicker = new System.Windows.Forms.OpenFileDialog();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.about = new System.Windows.Forms.RichTextBox();
            this.allowFocusStealing = new System.Windows.Forms.CheckBox();
            this.saveMetadata = new System.Windows.Forms.CheckBox();
            this.preventSleepCheck = new System.Windows.Forms.CheckBox();
            this.wakeUpCheck = new System.Windows.Forms.CheckBox();
            this.restartFailedRecordings = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancleBtn
            // 
            this.cancleBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancleBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancleBtn.Location = new System.Drawing.Point(396, 403);
            this.cancleBtn.Name = "cancleBtn";
            this.cancleBtn.Size = new System.Drawing.Size(67, 23);
            this.cancleBtn.TabIndex = 5;
            this.cancleBtn.Text = "Cancel";
            this.cancleBtn.UseVisualStyleBackColor = true;
            this.cancleBtn.Click += new System.EventHandler(this.cancleBtn_Click);
            // 
            // closeTrayCheck
            // 
            this.closeTrayCheck.AutoSize = true;
            this.closeTrayCheck.Location = new System.Drawing.Point(12, 113);
            this.closeTrayCheck.Name = "closeTrayCheck";
            this.closeTrayCheck.Size = new System.Drawing.Size(88, 17);
            this.closeTrayCheck.TabIndex = 4;
            this.closeTrayCheck.Text = "Close to Tray";
            this.closeTrayCheck.UseVisualStyleBackColor = true;
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okBtn.Location = new System.Drawing.Point(313, 403);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(67, 23);
            this.okBtn.TabIndex = 3;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(218, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Default location/filename for new recordings:";
            // 
            // filenameText
            // 
            this.filenameText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.filenameText.Location = new System.Drawing.Point(12, 25);
            this.filenameText.Name = "filenameText";
            this.filenameText.Size = new System.Drawing.Size(426, 20);
            this.filenameText.TabIndex = 7;
            // 
            // HDHRPathText
            // 
            this.HDHRPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.HDHRPathText.Location = new System.Drawing.Point(12, 64);
            this.HDHRPathText.Name = "HDHRPathText";
            this.HDHRPathText.Size = new System.Drawing.Size(426, 20);
            this.HDHRPathText.TabIndex = 9;
            this.HDHRPathText.TextChanged += new System.EventHandler(this.HDHRPathText_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(152, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Path to hdhomerun_config.exe";
            // 
            // filePicker
            // 
            this.filePicker.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.filePicker.Location = new System.Drawing.Point(444, 61);
            this.filePicker.Name = "filePicker";
            this.filePicker.Size = new System.Drawing.Size(30, 23);
            this.filePicker.TabIndex = 10;
            this.filePicker.Text = "...";
            this.filePicker.UseVisualStyleBackColor = true;
            this.filePicker.Click += new System.EventHandler(this.filePicker_Click);
            // 
            // startWithWinCheck
            // 
            this.startWithWinCheck.AutoSize = true;
            this.startWithWinCheck.Location = new System.Drawing.Point(12, 137);
            this.startWithWinCheck.Name = "startWithWinCheck";
            this.startWithWinCheck.Size = new System.Drawing.Size(120, 17);
            this.startWithWinCheck.TabIndex = 11;
            this.startWithWinCheck.Text = "Start With Windows";
            this.startWithWinCheck.UseVisualStyleBackColor = true;
            // 
            // associateTvpiCheck
            // 
            this.associateTvpiCheck.AutoSize = true;
            this.associateTvpiCheck.Location = new System.Drawing.Point(12, 160);
            this.associateTvpiCheck.Name = "associateTvpiCheck";
            this.associateTvpiCheck.Size = new System.Drawing.Size(278, 17);
            this.associateTvpiCheck.TabIndex = 12;
            this.associateTvpiCheck.Text = "Associate with .tvpi files (Enables TitanTV integration)";
            this.associateTvpiCheck.UseVisualStyleBackColor = true;
            // 
            // settingsFilePicker
            // 
            this.settingsFilePicker.FileName = "hdhomerun_config.exe";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 86);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(459, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "!! If you change the executable location, you must exit/restart the application to re-detect tuners.";
            this.label3.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.about);
            this.groupBox1.Location = new System.Drawing.Point(6, 248);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(476, 150);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "About";
            // 
            // about
            // 
            this.about.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.about.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.about.DetectUrls = false;
            this.about.Location = new System.Drawing.Point(3, 15);
            this.about.Name = "about";
            this.about.ReadOnly = true;
            this.about.Size = new System.Drawing.Size(469, 132);
            this.about.TabIndex = 0;
            this.about.Text = "";
            this.about.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.about_LinkClicked);
            // 
            // allowFocusStealing
            // 
            this.allowFocusStealing.AutoSize = true;
            this.allowFocusStealing.Location = new System.Drawing.Point(12, 183);
            this.allowFocusStealing.Name = "allowFocusStealing";
            this.allowFocusStealing.Size = new System.Drawing.Size(292, 17);
            this.allowFocusStealing.TabIndex = 18;
            this.allowFocusStealing.Text = "Allow critical error messages to try to steal focus (pop up)";
            this.allowFocusStealing.UseVisualStyleBackColor = true;
            // 
            // saveMetadata
            // 
            this.saveMetadata.AutoSize = true;
            this.saveMetadata.Location = new System.Drawing.Point(12, 206);
            this.saveMetadata.Name = "saveMetadata";
            this.saveMetadata.Size = new System.Drawing.Size(190, 17);
            this.saveMetadata.TabIndex = 19;
            this.saveMetadata.Text = "Write recording metadata to .txt file";
            this.saveMetadata.UseVisualStyleBackColor = true;
            // 
            // preventSleepCheck
            // 
            this.preventSleepCheck.AutoSize = true;
            this.preventSleepCheck.Location = new System.Drawing.Point(210, 113);
            this.preventSleepCheck.Name = "preventSleepCheck";
            this.preventSleepCheck.Size = new System.Drawing.Size(269, 17);
            this.preventSleepCheck.TabIndex = 16;
            this.preventSleepCheck.Text = "Prevent the computer from Sleeping while recording";
            this.preventSleepCheck.UseVisualStyleBackColor = true;
            this.preventSleepCheck.CheckedChanged += new System.EventHandler(this.preventSleepCheck_CheckedChanged);
            // 
            // wakeUpCheck
            // 
            this.wakeUpCheck.AutoSize = true;
            this.wakeUpCheck.Enabled = false;
            this.wakeUpCheck.Location = new System.Drawing.Point(210, 136);
            this.wakeUpCheck.Name = "wakeUpCheck";
            this.wakeUpCheck.Size = new System.Drawing.Size(180, 17);
            this.wakeUpCheck.TabIndex = 17;
            this.wakeUpCheck.Text = "Wake the computer up to record";
            this.wakeUpCheck.UseVisualStyleBackColor = true;
            // 
            // restartFailedRecordings
            // 
            this.restartFailedRecordings.AutoSize = true;
            this.restartFailedRecordings.Location = new System.Drawing.Point(12, 229);
            this.restartFailedRecordings.Name = "restartFailedRecordings";
            this.restartFailedRecordings.Size = new System.Drawing.Size(216, 17);
            this.restartFailedRecordings.TabIndex = 20;
            this.restartFailedRecordings.Text = "Restart recordings that encounter errors.";
            this.restartFailedRecordings.UseVisualStyleBackColor = true;
            // 
            // settingsForm
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancleBtn;
            this.ClientSize = new System.Drawing.Size(487, 434);
            this.Controls.Add(this.restartFailedRecordings);
            this.Controls.Add(this.preventSleepCheck);
            this.Controls.Add(this.wakeUpCheck);
            this.Controls.Add(this.saveMetadata);
            this.Controls.Add(this.allowFocusStealing);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.associateTvpiCheck);
            this.Controls.Add(this.startWithWinCheck);
            this.Controls.Add(this.filePicker);
            this.Controls.Add(this.HDHRPathText);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.filenameText);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancleBtn);
            this.Controls.Add(this.closeTrayCheck);
            this.Controls.Add(this.okBtn);
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "settingsForm";
            this.Text = "HDHR-VCR Settings";
            this.Load += new System.EventHandler(this.settingsForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Holds every user option, keeps them in a "key: value" text file, and applies them to the
    /// registry and the main form. The fields are public, and settingsForm edits them directly.
    /// Only the executable path goes through setHDHRPath, so that a change can trigger tuner
    /// rediscovery.
    /// </summary>
    public class settings
    {
        public String defaultFileName;
        private String pathToHDHR;
        public bool hideOnClose;
        public bool startWithWindows;
        /// <summary>
        /// Five widths, saved as space-separated integers; loadSettings overwrites exactly this
        /// many entries.
        /// </summary>
        public int[] columnSizes;
        public bool associateTvpi;
        /// <summary>
        /// Main form used for logging, tuner discovery, channel reload and event checks; several
        /// methods dereference it without a null check, so it must be set.
        /// </summary>
        public mainForm parentForm;
        /// <summary>
        /// Window placement kept as a string that is read and written verbatim.
        /// </summary>
        public string winPlacementBinString;
        public bool preventSleep;
        public bool wakeUptoRecord;
        public bool saveMetadata;
        public bool allowFocusStealing;
        public bool restartFailedRecordings;
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Sets defaults in this order. First the capture filename in the current working
        /// directory, with %DATE%, %TIME% and %CHANNEL% tokens left unexpanded here. Then a fixed
        /// hdhomerun_config.exe path, an override from the registry install directory, and finally
        /// all flags off. loadSettings later overwrites whatever the file provides.
        /// </summary>
        public settings(mainForm parentFormToSet)
        {
            parentForm = parentFormToSet;
            defaultFileName = Directory.GetCurrentDirectory() + "\\%DATE%_%TIME%_%CHANNEL%.ts";
            pathToHDHR = "C:\\Program Files\\Silicondust\\HDHomeRun\\hdhomerun_config.exe";
            try
            {
                // If the key or value is missing, the call on a null key or null value throws and
                // the catch shows the exception, leaving pathToHDHR at the hard-coded default.
                RegistryKey hdhrKey = Registry.LocalMachine.OpenSubKey(@"Software\Silicondust\HDHomeRun", false);
                String tempPath = hdhrKey.GetValue("InstallDir").ToString();
                // The file name is appended directly, so the stored install directory must end
                // with a path separator to give a valid path.
                pathToHDHR = tempPath + "hdhomerun_config.exe";
                parentForm.debugLog.add("HDHomeRun Install directory found in registry: " + tempPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            hideOnClose = startWithWindows = associateTvpi = false;
            columnSizes = new int[5];
            columnSizes[0] = 96;
            columnSizes[1] = 92;
            columnSizes[2] = 139;
            columnSizes[3] = 313;
            columnSizes[4] = 141;
            winPlacementBinString = "";
            preventSleep = wakeUptoRecord = false;
            allowFocusStealing = false;
            saveMetadata = false;
            restartFailedRecordings = false;
        }

        private DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

        /// <summary>
        /// Rebinds the executable path. An identical string (ordinal, case-sensitive) changes
        /// nothing. Otherwise the main form rediscovers tuners and reloads its channel list, a step
        /// skipped when there is no parent form.
        /// </summary>
        public void setHDHRPath(String newPath)
        {
            if (pathToHDHR != newPath)
            {
                pathToHDHR = newPath;
                if (parentForm != null)
                {
                    parentForm.discoverTuners();
                    parentForm.curProgramList.loadChannels();
                }
            }
        }

        public string getHDHRPath()
        {
            return pathToHDHR;
        }

        /// <summary>
        /// Makes the registry match the flags, then updates the main form. All registry work sits
        /// in one try block, so an error in the Run key step also skips the file association step.
        /// Errors are logged with a hint about administrator rights.
        /// </summary>
        public void applySettings()
        {
            try
            {
                if (startWithWindows)
                {
                    RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                    // The Run entry starts the quoted executable with -starthidden at logon.
                    rkApp.SetValue("HDHR-VCR", "\"" + Application.ExecutablePath + "\" -starthidden", RegistryValueKind.String);
                    rkApp.Close();
                }
                else
                {
                    RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                    // The false argument makes a missing value not an error, so turning the option
                    // off twice is harmless.
                    rkApp.DeleteValue("HDHR-VCR", false);
                    rkApp.Close();
                }
                if (associateTvpi)
                {
                    // Maps .tvpi to the HDHR-VCR class under the current user's Classes key, with
                    // shell, Open and command keys built beneath that class.
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CLASSES\.tvpi", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    key.SetValue("", "HDHR-VCR");
                    key.Close();

                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CLASSES\HDHR-VCR", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    key.SetValue("", "HDHR-VCR File");
                    key.Close();
                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CLASSES\HDHR-VCR\shell", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    key.SetValue("", "Open");
                    key.Close();
                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CLASSES\HDHR-VCR\shell\Open", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    key.SetValue("", "&Open");
                    key.Close();
                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CLASSES\HDHR-VCR\shell\Open\command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // The shell replaces %1 with the opened file's path, which is passed after
                    // -addFromTVPI.
                    key.SetValue("", "\"" + Application.ExecutablePath + "\" -addFromTVPI \"%1\"");
                    key.Close();
                }
                else
                {
                    // Turning the association off deletes only the class tree; the .tvpi key still
                    // names the class, which then has no handler.
                    Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\CLASSES\HDHR-VCR", false);
                }
            }
            catch (Exception ex)
            {
                if (parentForm != null)
                {
                    parentForm.debugLog.add("Could not set registry key. Ensure you are running as an administrator. " + ex.ToString(),true);
                }
            }
            // While no tuners have been found, discovery is retried every time settings are
            // applied.
            if (parentForm.tuners.Count < 1)
            {
                parentForm.discoverTuners();
            }
            // Event checks run only once the main form reports that its loading has finished.
            if (parentForm.loadFinished)
            {
                parentForm.checkForEventsToRun();
            }
        }

        /// <summary>
        /// Reads HDHR-VCR_settings.ini from the current working directory, line by line. Lines that
        /// begin with # after leading whitespace, or that have no colon, are skipped. The rest
        /// split at the first colon into a key and a trimmed value. Keys match by prefix, ignoring
        /// case, and unknown keys are ignored. A missing file, or any line that throws, logs a
        /// warning and rewrites the file; applySettings runs in every case.
        /// </summary>
        public void loadSettings()
        {
            bool loadFailed = true;
            if (File.Exists("HDHR-VCR_settings.ini"))
            {
                loadFailed = false;
                string[] settingsArray = System.IO.File.ReadAllLines("HDHR-VCR_settings.ini", System.Text.Encoding.ASCII);
                foreach (string setting in settingsArray)
                {
                    if (!setting.TrimStart(new char[0]).StartsWith("#") && setting.Contains(':'))
                    {
                        try
                        {
                            // Example: "pathToHDHR: C:\Tools\hdhomerun_config.exe" splits into
                            // "pathToHDHR" and " C:\Tools\hdhomerun_config.exe", keeping the drive
                            // colon in the value.
                            string[] keyAndValue = setting.Split(new char[] { ':' }, 2);
                            keyAndValue[1] = keyAndValue[1].Trim();
                            if (keyAndValue[0].ToLower().StartsWith("defaultfilename"))
                            {
                                this.defaultFileName = keyAndValue[1];
                            }
                            // A path to a file that does not exist is dropped silently; it leaves
                            // the constructor's value and does not count as a failure.
                            if (keyAndValue[0].ToLower().StartsWith("pathtohdhr") && File.Exists(keyAndValue[1]))
                            {
                                this.pathToHDHR = keyAndValue[1];
                            }
                            if (keyAndValue[0].ToLower().StartsWith("hideonclose"))
                            {
                                // Rule shared by every flag: the value is true if it contains
                                // "true" in any case or the digit 1 anywhere, so "True" and "1"
                                // give true, while "yes" or "False" give false.
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.hideOnClose = true;
                                }
                                else
                                {
                                    this.hideOnClose = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("startwithwindows"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.startWithWindows = true;
                                }
                                else
                                {
                                    this.startWithWindows = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("preventsleepwhilerecording"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.preventSleep = true;
                                }
                                else
                                {
                                    this.preventSleep = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("wakeuptorecord"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.wakeUptoRecord = true;
                                }
                                else
                                {
                                    this.wakeUptoRecord = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("associatewithtvpi"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.associateTvpi = true;
                                }
                                else
                                {
                                    this.associateTvpi = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("allowfocusstealing"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.allowFocusStealing = true;
                                }
                                else
                                {
                                    this.allowFocusStealing = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("columnsizes"))
                            {
                                // Example: "96 92 139 313 141" fills all five widths. Fewer than
                                // five numbers, or a non-number, throws after the earlier widths
                                // are set and marks the load as failed.
                                string[] values = keyAndValue[1].Split(' ');
                                for (int i = 0; i < (this.columnSizes.Length); i++)
                                {
                                    this.columnSizes[i] = Convert.ToInt32(values[i]);
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("windowplacement"))
                            {
                                this.winPlacementBinString = keyAndValue[1];
                            }
                            if (keyAndValue[0].ToLower().StartsWith("savemetadata"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.saveMetadata = true;
                                }
                                else
                                {
                                    this.saveMetadata = false;
                                }
                            }
                            if (keyAndValue[0].ToLower().StartsWith("restartfailedrecordings"))
                            {
                                if (keyAndValue[1].ToLower().Contains("true") || keyAndValue[1].Contains("1"))
                                {
                                    this.restartFailedRecordings = true;
                                }
                                else
                                {
                                    this.restartFailedRecordings = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Values assigned earlier, including part of this line's, stay in
                            // place, and the remaining lines are still processed.
                            loadFailed = true;
                        }
                    }
                }
            }
            if (loadFailed)
            {
                parentForm.debugLog.add("WARNING: Could not read settings file, falling back to defaults.\n\nPlease check the 'path to hdhomerun_config.exe' setting for accuracy.",true);
                // Writes the current values, defaults where the file gave none, so the next start
                // finds a complete file.
                this.saveSettings();
            }
            this.applySettings();
        }

        /// <summary>
        /// Serialises every field into the "key: value" form that loadSettings parses, with leading
        /// # lines that it skips, overwriting the whole file as ASCII. Flags are written by
        /// bool.ToString as True or False, which the flag rule reads back correctly. A write error
        /// is logged rather than thrown.
        /// </summary>
        public void saveSettings()
        {
            string tempColumns = "";
            for (int i = 0; i < this.columnSizes.Length; i++)
            {
                tempColumns = tempColumns + this.columnSizes[i].ToString() + " ";
            }
            // Trim drops the trailing space, so widths 96, 92, 139, 313 and 141 become "96 92 139
            // 313 141".
            tempColumns = tempColumns.Trim();

            string settingsToWrite = "";
            settingsToWrite += System.Environment.NewLine + "# Note: this file is re-written often by the main executable; make edits when the program is closed. This file can be made read-only to preserve comments and settings, but this will break in-program configuration." + System.Environment.NewLine;
            settingsToWrite += "# Saved Settings Follow: " + System.Environment.NewLine;
            settingsToWrite += "defaultFileName: " + this.defaultFileName + System.Environment.NewLine;
            settingsToWrite += "pathToHDHR: " + this.pathToHDHR + System.Environment.NewLine;
            settingsToWrite += "hideOnClose: " + this.hideOnClose.ToString() + System.Environment.NewLine;
            settingsToWrite += "startWithWindows: " + this.startWithWindows.ToString() + System.Environment.NewLine;
            settingsToWrite += "preventSleepWhileRecording: " + this.preventSleep.ToString() + System.Environment.NewLine;
            settingsToWrite += "wakeUptoRecord: " + this.wakeUptoRecord.ToString() + System.Environment.NewLine;
            settingsToWrite += "associateWithTVPI: " + this.associateTvpi.ToString() + System.Environment.NewLine;
            settingsToWrite += "allowFocusStealing: " + this.allowFocusStealing.ToString() + System.Environment.NewLine;
            settingsToWrite += "saveMetadata: " + this.saveMetadata + System.Environment.NewLine;
            settingsToWrite += "restartFailedRecordings: " + this.restartFailedRecordings.ToString() + System.Environment.NewLine;
            settingsToWrite += "columnSizes: " + tempColumns + System.Environment.NewLine;
            settingsToWrite += "windowPlacement: " + this.winPlacementBinString + System.Environment.NewLine;

            try
            {
                System.IO.File.WriteAllText("HDHR-VCR_settings.ini", settingsToWrite, Encoding.ASCII);
            }
            catch (Exception ex)
            {
                parentForm.debugLog.add("Could not write to settings file.",true);
            }

        }
    }
}
