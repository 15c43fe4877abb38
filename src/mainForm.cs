/*
 * Runs the main window of a tuner-based recording scheduler. Recordings live in an ordered
 * dictionary keyed by an increasing ID, and each one is mirrored as a row in a list view. The list
 * is written to recordings.ini as backtick-separated lines, after a three-second debounce.
 * Scheduling goes through checkForEventsToRun, which stops entries whose end has come, starts
 * entries whose start has come, and then calls updateNextEventTimer. That method arms a form timer
 * for the nearest start or end and, when enabled, a Windows waitable timer that wakes the machine
 * shortly before. Recordings also arrive from .tvpi XML files, the command line and a named pipe,
 * and free space is read through WMI on a background worker.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Management;
using System.Timers;
using System.Xml;
using HDHR_VCR.Properties;
using Microsoft.Win32;
using Monitor.Core.Utilities;
using Timer = System.Windows.Forms.Timer;

namespace HDHR_VCR
{
    /// <summary>
    /// Main window and central state holder; recInfo, tuner, programList and the dialogs all
    /// receive a reference to it and call back into its public members.
    /// </summary>
    public class mainForm : Form
    {
        private IContainer components;
        private ListView recordingsDisplay;
        private ColumnHeader end;
        private ColumnHeader channel;
        private ColumnHeader outputFile;
        private ColumnHeader status;
        private Button newRecBtn;
        private Button delSelBtn;
        private Button editSelBtn;
        private Button adaptersBtn;
        private Button settingsBtn;
        private Button hideBtn;
        private Button quitBtn;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private ListView tunersDisplay;
        private ColumnHeader IDHeader;
        private ColumnHeader statusHeader;
        public ColumnHeader start;
        private TextBox channelListInfo;
        private Button chanListUpdate;
        private Timer nextEventTimer;
        private Timer pollTimer1;
        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem showToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private NotifyIcon notifyIcon;
        private BackgroundWorker pipeWorker;
        private ContextMenuStrip recDisplayContextMenu;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private LinkLabel showLog;
        private ToolStripMenuItem stopRecordingToolStripMenuItem;
        private ToolStripMenuItem resetRecording;
        private Label freeSpace;
        private Timer notifyTimer;
        private LinkLabel refreshSpaceAvalibleLkn;
        private ToolTip toolTipper;
        private LinkLabel opCapDir;
        /// <summary>
        /// Becomes true only at the end of Form1_Load; until then
        /// recordingsDisplay_ColumnWidthChanged ignores width changes.
        /// </summary>
        public bool loadFinished;
        public programList curProgramList;
        /// <summary>
        /// Maps each recording's integer recID to its recInfo. Insertion order is kept, so it is
        /// also the order the scheduler scans entries and the order lines are written to
        /// recordings.ini.
        /// </summary>
        public OrderedDictionary recordings;
        /// <summary>
        /// Next recID to hand out. It only grows, so IDs stay unique during a run even after
        /// deletions; IDs are not read back from the file but handed out again on every load.
        /// </summary>
        public int recordingCounter;
        public List<tuner> tuners;
        public debugForm debugLog;
        /// <summary>
        /// Holds messages queued by notify until notifyTimer shows them as one balloon, so several
        /// messages within 300 ms share one tip.
        /// </summary>
        public string notifyString;
        public settings currentSettings;
        public HDHRCommand HDHRCommander;
        /// <summary>
        /// Set by Quit and the tray Exit item so mainForm_FormClosing really closes instead of
        /// turning a user close into hiding.
        /// </summary>
        private bool forceExit;
        /// <summary>
        /// Makes hideForm show its explanatory balloon tip only on the first hide; mainForm_Shown
        /// clears it when starting hidden.
        /// </summary>
        private bool firstHide;
        public System.Threading.Mutex ourMutex;
        public Icon activeRecordingTrayIcon;
        public Icon normalTrayIcon;
        /// <summary>
        /// Together with cachedWMIQuery, remembers which defaultFileName the cached WMI query was
        /// built for; freeSpaceWorker_DoWork reuses the query only while the setting is unchanged.
        /// </summary>
        private string cachedCapLocation;
        private string cachedWMIQuery;
        /// <summary>
        /// Remembers that the low-space warning has been logged, so it is logged once per drop
        /// below 2 GB rather than on every refresh.
        /// </summary>
        public bool lowDiskSpaceWarning;
        /// <summary>
        /// Read here to choose the tray icon, the group box caption, the tray tooltip and whether
        /// sleep is blocked.
        /// </summary>
        public short activeRecordingsCounter;
        /// <summary>
        /// Recomputed by every checkForEventsToRun as the number of entries still Waiting;
        /// updateNextEventTimer arms the wake timer only when it is above zero.
        /// </summary>
        public short pendingRecordingsCounter;
        /// <summary>
        /// True while the waitable timer is armed, so it is cancelled only when it was actually
        /// set.
        /// </summary>
        public bool waitTimerSet;
        public IntPtr waitTimerHandle;
        /// <summary>
        /// True from the moment a save is requested until writeRecordingList finishes; while true,
        /// further requests neither restart the timer nor queue another write.
        /// </summary>
        private bool savingRecList;
        private DateTime lastRecListSave;
        private System.Timers.Timer saveTimer;
        public int sortColumn;
        /// <summary>
        /// One sort state shared by all columns; recordingsDisplay_ColumnClick advances it on any
        /// header click.
        /// </summary>
        public sortDirections sortDir;
        /// <summary>
        /// Last window placement read from or written to Windows; it is stored in settings as a
        /// serialized string.
        /// </summary>
        public WINDOWPLACEMENT winPlacement;
        /// <summary>
        /// Most recent edit dialog opened by editSelected; pollTimer1_Tick asks it to refresh its
        /// status view while recordings run.
        /// </summary>
        public addRecForm openRecInfoForm;
        private BackgroundWorker freeSpaceWorker;

        /// <summary>
        /// Restores the saved window position, size and show state in Form1_Load.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Reads the current placement on resize end and on close, so it can be saved in settings.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Called on every scheduling check to either block or release system sleep.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        // Declare a managed prototype for the unmanaged function.
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateWaitableTimer(
            IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName);

        // Declare a managed prototype for the unmanaged function.
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetWaitableTimer(
            IntPtr hTimer,
            [In] ref long pDueTime,
            int lPeriod,
            TimerCompleteDelegate pfnCompletionRoutine,
            IntPtr pArgToCompletionRoutine,
            bool fResume);

        /// <summary>
        /// Matches the completion-routine parameter of SetWaitableTimer; updateNextEventTimer
        /// passes null, so the timer only wakes the machine and runs no callback.
        /// </summary>
        public delegate void TimerCompleteDelegate();

        // Declare a managed prototype for the unmanaged function.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelWaitableTimer(
            IntPtr hTimer);

        /// <summary>
        /// Disposing the designer container releases the timers, menus, notify icon and tooltip
        /// that were created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every event handler of this class. nextEventTimer gets no
        /// interval here because updateNextEventTimer sets one before each start; pollTimer1 ticks
        /// every 2.5 s and notifyTimer every 300 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.recordingsDisplay = new System.Windows.Forms.ListView();
            this.start = new System.Windows.Forms.ColumnHeader();
            this.end = new System.Windows.Forms.ColumnHeader();
            this.channel = new System.Windows.Forms.ColumnHeader();
            this.outputFile = new System.Windows.Forms.ColumnHeader();
            this.status = new System.Windows.Forms.ColumnHeader();
            this.newRecBtn = new System.Windows.Forms.Button();
            this.delSelBtn = new System.Windows.Forms.Button();
            this.editSelBtn = new System.Windows.Forms.Button();
            this.adaptersBtn = new System.Windows.Forms.Button();
            this.settingsBtn = new System.Windows.Forms.Button();
            this.hideBtn = new System.Windows.Forms.Button();
            this.quitBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tunersDisplay = new System.Windows.Forms.ListView();
            this.IDHeader = new System.Windows.Forms.ColumnHeader();
            this.statusHeader = new System.Windows.Forms.ColumnHeader();
            this.channelListInfo = new System.Windows.Forms.TextBox();
            this.chanListUpdate = new System.Windows.Forms.Button();
            this.nextEventTimer = new System.Windows.Forms.Timer(this.components);
            this.pollTimer1 = new System.Windows.Forms.Timer(this.components);
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.pipeWorker = new System.ComponentModel.BackgroundWorker();
            this.recDisplayContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetRecording = new System.Windows.Forms.ToolStripMenuItem();
            this.stopRecordingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showLog = new System.Windows.Forms.LinkLabel();
            this.freeSpace = new System.Windows.Forms.Label();
            this.notifyTimer = new System.Windows.Forms.Timer(this.components);
            this.refreshSpaceAvalibleLkn = new System.Windows.Forms.LinkLabel();
            this.toolTipper = new System.Windows.Forms.ToolTip(this.components);
            this.opCapDir = new System.Windows.Forms.LinkLabel();
            this.freeSpaceWorker = new System.ComponentModel.BackgroundWorker();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.trayMenu.SuspendLayout();
            this.recDisplayContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // recordingsDisplay
            // 
            this.recordingsDisplay.AllowColumnReorder = true;
            this.recordingsDisplay.AllowDrop = true;
            this.recordingsDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.recordingsDisplay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.recordingsDisplay.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.start,
            this.end,
            this.channel,
            this.outputFile,
            this.status});
            this.recordingsDisplay.FullRowSelect = true;
            this.recordingsDisplay.GridLines = true;
            this.recordingsDisplay.Location = new System.Drawing.Point(0, 19);
            this.recordingsDisplay.Name = "recordingsDisplay";
            this.recordingsDisplay.Size = new System.Drawing.Size(776, 231);
            this.recordingsDisplay.TabIndex = 0;
            this.recordingsDisplay.UseCompatibleStateImageBehavior = false;
            this.recordingsDisplay.View = System.Windows.Forms.View.Details;
            this.recordingsDisplay.ColumnClick += new ColumnClickEventHandler(this.recordingsDisplay_ColumnClick);
            this.recordingsDisplay.ColumnReordered += new ColumnReorderedEventHandler(this.recordingsDisplay_ColumnReordered);
            this.recordingsDisplay.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.recordingsDisplay_ColumnWidthChanged);
            this.recordingsDisplay.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.recordingsDisplay_ItemDrag);
            this.recordingsDisplay.DragDrop += new System.Windows.Forms.DragEventHandler(this.recordingsDisplay_DragDrop);
            this.recordingsDisplay.DragEnter += new System.Windows.Forms.DragEventHandler(this.recordingsDisplay_DragEnter);
            this.recordingsDisplay.DragOver += new System.Windows.Forms.DragEventHandler(this.recordingsDisplay_DragOver);
            this.recordingsDisplay.DoubleClick += new System.EventHandler(this.recordingsDisplay_DoubleClick);
            this.recordingsDisplay.KeyDown += new System.Windows.Forms.KeyEventHandler(this.recordingsDisplay_KeyDown);
            this.recordingsDisplay.MouseClick += new System.Windows.Forms.MouseEventHandler(this.recordingsDisplay_MouseClick);
            // 
            // start
            // 
            this.start.Text = "Start Date/Time";
            this.start.Width = 95;
            // 
            // end
            // 
            this.end.Text = "End Time";
            this.end.Width = 85;
            // 
            // channel
            // 
            this.channel.Text = "Channel";
            this.channel.Width = 130;
            // 
            // outputFile
            // 
            this.outputFile.Text = "Output File";
            this.outputFile.Width = 350;
            // 
            // status
            // 
            this.status.Text = "Status";
            this.status.Width = 110;
            // 
            // newRecBtn
            // 
            this.newRecBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.newRecBtn.Location = new System.Drawing.Point(12, 434);
            this.newRecBtn.Name = "newRecBtn";
            this.newRecBtn.Size = new System.Drawing.Size(101, 23);
            this.newRecBtn.TabIndex = 1;
            this.newRecBtn.Text = "New Recording...";
            this.newRecBtn.UseVisualStyleBackColor = true;
            this.newRecBtn.Click += new System.EventHandler(this.newRecBtn_Click);
            // 
            // delSelBtn
            // 
            this.delSelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.delSelBtn.Location = new System.Drawing.Point(251, 434);
            this.delSelBtn.Name = "delSelBtn";
            this.delSelBtn.Size = new System.Drawing.Size(103, 23);
            this.delSelBtn.TabIndex = 2;
            this.delSelBtn.Text = "Delete Selection";
            this.delSelBtn.UseVisualStyleBackColor = true;
            this.delSelBtn.Click += new System.EventHandler(this.delSelBtn_Click);
            // 
            // editSelBtn
            // 
            this.editSelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.editSelBtn.Location = new System.Drawing.Point(145, 434);
            this.editSelBtn.Name = "editSelBtn";
            this.editSelBtn.Size = new System.Drawing.Size(100, 23);
            this.editSelBtn.TabIndex = 3;
            this.editSelBtn.Text = "Edit Selection";
            this.editSelBtn.UseVisualStyleBackColor = true;
            this.editSelBtn.Click += new System.EventHandler(this.editSelBtn_Click);
            // 
            // adaptersBtn
            // 
            this.adaptersBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.adaptersBtn.Location = new System.Drawing.Point(627, 10);
            this.adaptersBtn.Name = "adaptersBtn";
            this.adaptersBtn.Size = new System.Drawing.Size(135, 23);
            this.adaptersBtn.TabIndex = 4;
            this.adaptersBtn.Text = "Refresh Tuner Status";
            this.adaptersBtn.UseVisualStyleBackColor = true;
            this.adaptersBtn.Click += new System.EventHandler(this.adaptersBtn_Click);
            // 
            // settingsBtn
            // 
            this.settingsBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.settingsBtn.Location = new System.Drawing.Point(627, 39);
            this.settingsBtn.Name = "settingsBtn";
            this.settingsBtn.Size = new System.Drawing.Size(135, 23);
            this.settingsBtn.TabIndex = 5;
            this.settingsBtn.Text = "Settings / About...";
            this.settingsBtn.UseVisualStyleBackColor = true;
            this.settingsBtn.Click += new System.EventHandler(this.settingsBtn_Click);
            // 
            // hideBtn
            // 
            this.hideBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.hideBtn.Location = new System.Drawing.Point(634, 434);
            this.hideBtn.Name = "hideBtn";
            this.hideBtn.Size = new System.Drawing.Size(55, 23);
            this.hideBtn.TabIndex = 7;
            this.hideBtn.Text = "Hide";
            this.hideBtn.UseVisualStyleBackColor = true;
            this.hideBtn.Click += new System.EventHandler(this.hideBtn_Click);
            // 
            // quitBtn
            // 
            this.quitBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.quitBtn.Location = new System.Drawing.Point(695, 434);
            this.quitBtn.Name = "quitBtn";
            this.quitBtn.Size = new System.Drawing.Size(67, 23);
            this.quitBtn.TabIndex = 6;
            this.quitBtn.Text = "Quit";
            this.quitBtn.UseVisualStyleBackColor = true;
            this.quitBtn.Click += new System.EventHandler(this.quitBtn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.recordingsDisplay);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox1.Location = new System.Drawing.Point(4, 180);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(776, 250);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Recordings";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.tunersDisplay);
            this.groupBox2.Location = new System.Drawing.Point(12, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(586, 170);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Tuners";
            // 
            // tunersDisplay
            // 
            this.tunersDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tunersDisplay.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.IDHeader,
            this.statusHeader});
            this.tunersDisplay.FullRowSelect = true;
            this.tunersDisplay.GridLines = true;
            this.tunersDisplay.Location = new System.Drawing.Point(0, 13);
            this.tunersDisplay.Name = "tunersDisplay";
            this.tunersDisplay.Size = new System.Drawing.Size(586, 157);
            this.tunersDisplay.TabIndex = 0;
            this.toolTipper.SetToolTip(this.tunersDisplay, "Double Click a Tuner to free it. (Terminates current activity)");
            this.tunersDisplay.UseCompatibleStateImageBehavior = false;
            this.tunersDisplay.View = System.Windows.Forms.View.Details;
            this.tunersDisplay.SelectedIndexChanged += new System.EventHandler(this.tunersDisplay_SelectedIndexChanged);
            this.tunersDisplay.DoubleClick += new System.EventHandler(this.tunersDisplay_DoubleClick);
            this.tunersDisplay.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tunersDisplay_KeyDown);
            // 
            // IDHeader
            // 
            this.IDHeader.Text = "ID";
            this.IDHeader.Width = 112;
            // 
            // statusHeader
            // 
            this.statusHeader.Text = "Status";
            this.statusHeader.Width = 465;
            // 
            // channelListInfo
            // 
            this.channelListInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.channelListInfo.BackColor = System.Drawing.SystemColors.Control;
            this.channelListInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.channelListInfo.Location = new System.Drawing.Point(613, 116);
            this.channelListInfo.Multiline = true;
            this.channelListInfo.Name = "channelListInfo";
            this.channelListInfo.ReadOnly = true;
            this.channelListInfo.Size = new System.Drawing.Size(170, 60);
            this.channelListInfo.TabIndex = 10;
            this.channelListInfo.Text = "Channel List Info.";
            // 
            // chanListUpdate
            // 
            this.chanListUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chanListUpdate.Location = new System.Drawing.Point(627, 87);
            this.chanListUpdate.Name = "chanListUpdate";
            this.chanListUpdate.Size = new System.Drawing.Size(135, 23);
            this.chanListUpdate.TabIndex = 11;
            this.chanListUpdate.Text = "Channel List...";
            this.chanListUpdate.UseVisualStyleBackColor = true;
            this.chanListUpdate.Click += new System.EventHandler(this.chanListUpdate_Click);
            // 
            // nextEventTimer
            // 
            this.nextEventTimer.Tick += new System.EventHandler(this.nextEventTimer_Tick);
            // 
            // pollTimer1
            // 
            this.pollTimer1.Interval = 2500;
            this.pollTimer1.Tick += new System.EventHandler(this.pollTimer1_Tick);
            // 
            // trayMenu
            // 
            this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.trayMenu.Name = "trayMenu";
            this.trayMenu.Size = new System.Drawing.Size(104, 54);
            this.trayMenu.Text = "Tray Menu";
            // 
            // showToolStripMenuItem
            // 
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.showToolStripMenuItem.Text = "Show";
            this.showToolStripMenuItem.Click += new System.EventHandler(this.showToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(100, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.trayMenu;
            this.notifyIcon.Text = "HDHR-VCR";
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // pipeWorker
            // 
            this.pipeWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.pipeWorker_DoWork);
            // 
            // recDisplayContextMenu
            // 
            this.recDisplayContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editToolStripMenuItem,
            this.resetRecording,
            this.stopRecordingToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.openToolStripMenuItem});
            this.recDisplayContextMenu.Name = "recDisplayContextMeny";
            this.recDisplayContextMenu.ShowImageMargin = false;
            this.recDisplayContextMenu.Size = new System.Drawing.Size(135, 114);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.editToolStripMenuItem.Text = "Edit Entry";
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // resetRecording
            // 
            this.resetRecording.Name = "resetRecording";
            this.resetRecording.Size = new System.Drawing.Size(134, 22);
            this.resetRecording.Text = "Reset Recording";
            this.resetRecording.Click += new System.EventHandler(this.resetRecording_Click);
            // 
            // stopRecordingToolStripMenuItem
            // 
            this.stopRecordingToolStripMenuItem.Name = "stopRecordingToolStripMenuItem";
            this.stopRecordingToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.stopRecordingToolStripMenuItem.Text = "Stop Recording";
            this.stopRecordingToolStripMenuItem.Click += new System.EventHandler(this.stopRecordingToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.deleteToolStripMenuItem.Text = "Delete Entry";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.openToolStripMenuItem.Text = "Open File";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // showLog
            // 
            this.showLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.showLog.AutoSize = true;
            this.showLog.Location = new System.Drawing.Point(590, 439);
            this.showLog.Name = "showLog";
            this.showLog.Size = new System.Drawing.Size(34, 13);
            this.showLog.TabIndex = 12;
            this.showLog.TabStop = true;
            this.showLog.Text = "Log...";
            this.toolTipper.SetToolTip(this.showLog, "Click to Show the global event log.");
            this.showLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.showLog_LinkClicked);
            // 
            // freeSpace
            // 
            this.freeSpace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.freeSpace.AutoSize = true;
            this.freeSpace.Location = new System.Drawing.Point(360, 439);
            this.freeSpace.Name = "freeSpace";
            this.freeSpace.Size = new System.Drawing.Size(75, 13);
            this.freeSpace.TabIndex = 13;
            this.freeSpace.Text = "??? GB left on";
            this.freeSpace.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // notifyTimer
            // 
            this.notifyTimer.Interval = 300;
            this.notifyTimer.Tick += new System.EventHandler(this.notifyTimer_Tick);
            // 
            // refreshSpaceAvalibleLkn
            // 
            this.refreshSpaceAvalibleLkn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.refreshSpaceAvalibleLkn.AutoSize = true;
            this.refreshSpaceAvalibleLkn.Font = new System.Drawing.Font("Webdings", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.refreshSpaceAvalibleLkn.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.refreshSpaceAvalibleLkn.Location = new System.Drawing.Point(545, 434);
            this.refreshSpaceAvalibleLkn.Name = "refreshSpaceAvalibleLkn";
            this.refreshSpaceAvalibleLkn.Size = new System.Drawing.Size(29, 24);
            this.refreshSpaceAvalibleLkn.TabIndex = 14;
            this.refreshSpaceAvalibleLkn.TabStop = true;
            this.refreshSpaceAvalibleLkn.Text = "q";
            this.toolTipper.SetToolTip(this.refreshSpaceAvalibleLkn, "Click to refresh space avalible on capture volume.");
            this.refreshSpaceAvalibleLkn.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.refreshSpaceAvalibleLkn_LinkClicked);
            // 
            // opCapDir
            // 
            this.opCapDir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.opCapDir.AutoSize = true;
            this.opCapDir.Location = new System.Drawing.Point(433, 439);
            this.opCapDir.Name = "opCapDir";
            this.opCapDir.Size = new System.Drawing.Size(115, 13);
            this.opCapDir.TabIndex = 15;
            this.opCapDir.TabStop = true;
            this.opCapDir.Text = "default capture volume";
            this.toolTipper.SetToolTip(this.opCapDir, "Click to open the default capture directory");
            this.opCapDir.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.opCapDir_LinkClicked);
            // 
            // freeSpaceWorker
            // 
            this.freeSpaceWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.freeSpaceWorker_DoWork);
            this.freeSpaceWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.freeSpaceWorker_RunWorkerCompleted);
            // 
            // mainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(784, 462);
            this.Controls.Add(this.opCapDir);
            this.Controls.Add(this.refreshSpaceAvalibleLkn);
            this.Controls.Add(this.chanListUpdate);
            this.Controls.Add(this.channelListInfo);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.freeSpace);
            this.Controls.Add(this.settingsBtn);
            this.Controls.Add(this.adaptersBtn);
            this.Controls.Add(this.showLog);
            this.Controls.Add(this.hideBtn);
            this.Controls.Add(this.quitBtn);
            this.Controls.Add(this.newRecBtn);
            this.Controls.Add(this.delSelBtn);
            this.Controls.Add(this.editSelBtn);
            this.DoubleBuffered = true;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(595, 400);
            this.Name = "mainForm";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "HDHR-VCR";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.mainForm_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.mainForm_Shown);
            this.ResizeEnd += new System.EventHandler(this.mainForm_ResizeEnd);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.trayMenu.ResumeLayout(false);
            this.recDisplayContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Controls are created before debugForm and settings, which take this form as owner.
        /// Loading of settings, channels and recordings waits until Form1_Load.
        /// </summary>
        public mainForm() {
            loadFinished = false;
            Icon = Cliver.IconRoutines.HostIcon;
            InitializeComponent();
            debugLog = new debugForm(this);
            currentSettings = new settings(this);
            // Saves are debounced: saveRecordingList starts this one-shot 3-second timer, and
            // writeRecordingList runs on the window's thread when it elapses.
            saveTimer = new System.Timers.Timer(3000);
            // One elapse per Start: a burst of save requests produces a single write.
            saveTimer.AutoReset = false;
            saveTimer.SynchronizingObject = this;
            saveTimer.Elapsed += new ElapsedEventHandler(writeRecordingList);
            savingRecList = false;
            lastRecListSave = DateTime.Now;
            recordings = new OrderedDictionary();
            activeRecordingsCounter = 0;
            // Manual-reset, named waitable timer whose handle lives for the life of the form;
            // updateNextEventTimer arms and cancels it.
            waitTimerHandle = CreateWaitableTimer(IntPtr.Zero, true, "HDHR_WaitTimer");
            waitTimerSet = false;
            sortDir = sortDirections.none;
            lowDiskSpaceWarning = false;
            recordingCounter = 0;
            tuners = new List<tuner>();
            // The program list and command runner get a back-reference so they can log and reach
            // the tuners.
            curProgramList = new programList(this);
            HDHRCommander = new HDHRCommand();
            HDHRCommander.parentForm = this;
            forceExit = false;
            firstHide = true;
            notifyString = String.Empty;
        }

        /// <summary>
        /// Produces "&lt;byte count&gt;:&lt;base64 bytes&gt;"; for example, a 300-byte
        /// serialization becomes "300:" followed by 400 base64 characters. deSerializeBinString
        /// reverses this.
        /// </summary>
        public static string serializeToBinString(Object toSerialize) {
            var stream = new MemoryStream();
            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, toSerialize);
            byte[] data = stream.ToArray();
            return data.Length.ToString() + ":" + Convert.ToBase64String(data, 0, data.Length, Base64FormattingOptions.None);
        }

        /// <summary>
        /// Takes the byte count before the first colon, decodes the base64 after it, and limits the
        /// stream to that many bytes. A string with no colon makes IndexOf return -1 and Substring
        /// throw, so callers must pass a value from serializeToBinString.
        /// </summary>
        public static Object deSerializeBinString(string toDeSerialize) {
            int colonIndex = toDeSerialize.IndexOf(':');
            int dataLength = Convert.ToInt32(toDeSerialize.Substring(0, colonIndex));
            byte[] data = Convert.FromBase64String(toDeSerialize.Substring(colonIndex + 1));
            var stream = new MemoryStream(data, 0, dataLength);
            var formatter = new BinaryFormatter();
            // The binder restricts the types the formatter may create to the three placement
            // structures.
            formatter.Binder = new windowPlacementBinder();
            var deSerialized = formatter.Deserialize(stream);
            return deSerialized;

        }

        // Only the window placement structures may be read back from the settings.
        private sealed class windowPlacementBinder : SerializationBinder
        {
            /// <summary>
            /// Matches by full type name only and ignores the assembly name; any other type named
            /// in the stream aborts deserialization with a SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                if (typeName == typeof(WINDOWPLACEMENT).FullName) return typeof(WINDOWPLACEMENT);
                if (typeName == typeof(POINT).FullName) return typeof(POINT);
                if (typeName == typeof(RECT).FullName) return typeof(RECT);
                throw new SerializationException("Unexpected type in window placement data: " + typeName);
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting; the Delete key and the context menu call
        /// deleteSelected directly without asking.
        /// </summary>
        private void delSelBtn_Click(object sender, EventArgs e)
        {
            DialogResult ret = MessageBox.Show("Art thou sure?", "Confirm Removal of selected recording(s).", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (ret != DialogResult.Yes) return;
            deleteSelected();
        }

        /// <summary>
        /// Opens the add form modelessly, so the main window and its timers keep running while the
        /// user fills it in.
        /// </summary>
        private void newRecBtn_Click(object sender, EventArgs e)
        {
            var tempForm = new addRecForm(this);
            tempForm.Show();
        }

        /// <summary>
        /// Order matters here. Settings must load before placement and column widths are restored,
        /// and channels must load before recordings because saved lines resolve their channel
        /// through curProgramList. The pipe listener starts and the command line is read only once
        /// the saved list exists.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e) {
            debugLog.add("HDHR-VCR Started");
            currentSettings.loadSettings();
            // A stored placement is applied only when the string is longer than 10 characters;
            // shorter values leave the default layout.
            if (currentSettings.winPlacementBinString.Length > 10) {
                this.SuspendLayout();
                winPlacement = (WINDOWPLACEMENT)deSerializeBinString(
                    currentSettings.winPlacementBinString);
                SetWindowPlacement(this.Handle, ref winPlacement);
                this.ResumeLayout();
            }
            // loadFinished is still false here, so each width assignment does not copy the other,
            // not-yet-restored widths back over the saved settings.
            for (int i = 0; i < 5; i++) {
                this.recordingsDisplay.Columns[i].Width = currentSettings.columnSizes[i];
            }
            this.curProgramList.loadChannels();
            // Entries from recordings.ini receive the first recIDs; recordings added from the
            // command line next get later ones.
            loadRecordingList();
            // The pipe listener runs on a background thread for the rest of the program and
            // marshals each received command back to this thread.
            this.pipeWorker.RunWorkerAsync();
            processCommandLine();

            // Clearing the cache makes the first free-space lookup build a fresh WMI query for the
            // current capture location.
            cachedCapLocation = cachedWMIQuery = null;
            updateFreeSpace();

            // Picks a tray icon size equal to the system small-icon width; a width not listed,
            // such as 20 pixels, falls to the 256-pixel image.
            switch (SystemInformation.SmallIconSize.Width)
            {
                case 16:
                    notifyIcon.Icon = new Icon(Icon, 16, 16);
                    break;
                case 32:
                    notifyIcon.Icon = new Icon(Icon, 32, 32);
                    break;
                case 48:
                    notifyIcon.Icon = new Icon(Icon, 48, 48);
                    break;
                default:
                    notifyIcon.Icon = new Icon(Icon, 256, 256);
                    break;
            }

            // Kept so checkForEventsToRun can switch back from the active icon when recording
            // stops.
            normalTrayIcon = notifyIcon.Icon;

            // The active-recording icon is scaled to the same size as the normal tray icon so
            // swapping them does not change its size.
            activeRecordingTrayIcon = new Icon(
                new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("HDHR_VCR.activeRecordingIcon.ico")),
                notifyIcon.Icon.Size);


            ListViewHelper.EnableDoubleBuffer(recordingsDisplay);
            ListViewHelper.EnableDoubleBuffer(tunersDisplay);

            // Static system event; mainForm_FormClosing removes this handler again.
            SystemEvents.TimeChanged += TimeHandler;
            loadFinished = true;
        }

        /// <summary>
        /// A form timer counts an interval rather than a clock time, so after a clock change the
        /// next-event interval is recomputed. pendingRecordingsCounter still holds the value from
        /// the last scheduling check.
        /// </summary>
        public void TimeHandler(Object sender, EventArgs e) {
            debugLog.add("System time changed; recalculating event times...");
            updateNextEventTimer();
        }

        public void updateChannelListInfo()
        {
            channelListInfo.Text = curProgramList.ToString();
        }

        /// <summary>
        /// Polls each tuner's status and redraws its row; BeginUpdate and EndUpdate batch the list
        /// view repaint.
        /// </summary>
        public void refreshTunerStatus() {
            this.tunersDisplay.BeginUpdate();
            foreach (tuner curTuner in tuners)
            {
                curTuner.getStatus();
                curTuner.updateDisplay();
            }
            this.tunersDisplay.EndUpdate();
        }

        /// <summary>
        /// Runs the discovery command and, for each device line, takes the text between "device "
        /// and the next space as the device ID. Example: "x device 1A2B found" yields "1A2B". It
        /// then counts tuners on that device and adds one tuner object per index, appending to
        /// tuners and to the list view.
        /// </summary>
        public void discoverTuners() {
            string executionResult = HDHRCommander.executeHDHRCommandWithResult("discover");
            string[] result = executionResult.Split('\n');
            // Output without the device marker anywhere means discovery failed; the error is
            // logged and no tuner is added.
            if (executionResult.IndexOf("hdhomerun device ") == -1) {
                // Bad device info, just bail out.
                debugLog.add("ERROR: Bad device info when trying to discover tuners. Check hdhomerun_config.exe?", true);
                return;
            }
            
            foreach (var line in result) {
                var startPos = line.IndexOf("device ") + 7;
                // IndexOf returning -1 gives startPos 6, so lines without "device " are skipped,
                // as are lines shorter than 10 characters.
                if (line.Length < 10 || startPos == 6) continue;// Not a real device line

                debugLog.add(line);
                var devString = line.Substring(startPos);
                startPos = devString.IndexOf(' ');
                devString = devString.Substring(0, startPos);
                int tunerForDevice = -1;
                // Probes /tuner0 up to /tuner9; the first index whose status reply contains ERROR
                // becomes the tuner count for the device. Example: tuner0 and tuner1 answer and
                // tuner2 errors, giving 2.
                for (int i = 0; i < 10; i++) {
                    var tunerStatus = HDHRCommander.executeHDHRCommandWithResult(devString + " get /tuner" + i + "/status");
                    if (tunerStatus.Contains("ERROR"))
                    {
                        // no more tuners to find for the device
                        tunerForDevice = i;
                        break;
                    }
                    else
                    {
                        debugLog.add("Found tuner " + (i + 1).ToString() + " with status: " + tunerStatus);
                    }
                }
                for (int i = 0; i < tunerForDevice; i++) {
                    // The index equals Count before the insert, so Insert appends, and
                    // tuners[newTunerIndex] is the tuner just added.
                    int newTunerIndex = tuners.Count;
                    var newTuner = new tuner(this, devString, i);
                    newTuner.parentForm = this;
                    tuners.Insert(newTunerIndex, newTuner);
                    tunersDisplay.Items.Add(tuners[newTunerIndex].displayItem);
                }
            }
            debugLog.add("Found " + tuners.Count + " tuners.");
            
        }

        public string getDeviceDebugInfo(string deviceID) {
            string returnString = HDHRCommander.executeHDHRCommandWithResult(deviceID + " get /sys/debug");
            return returnString;
        }

        /// <summary>
        /// A recID of -1 marks a recording not yet in the dictionary: it gets the next ID and a new
        /// row. Otherwise the object is already referenced by both the dictionary and its row, so
        /// only the row text is refreshed. Both paths request a debounced save and run a scheduling
        /// check, so a start time that is already due begins at once.
        /// </summary>
        public void saveRec(recInfo recordingInfo)
        {
            debugLog.add("Recoding info added/changed.");
            if (recordingInfo.recID == -1) {
                // new recording.
                recordingInfo.recID = recordingCounter;
                recordings.Add(recordingCounter, recordingInfo);
                recordingCounter++;
                recordingInfo.updateDisplay();
                recordingsDisplay.Items.Add(recordingInfo.displayItem);
            } else {
                recordingInfo.updateDisplay();
            }
            saveRecordingList();
            checkForEventsToRun();
        }

        /// <summary>
        /// Called by saveTimer on the UI thread, or directly by saveRecordingList(true). It returns
        /// at once when no save is pending, so a timer elapse that follows an immediate save writes
        /// nothing.
        /// </summary>
        public void writeRecordingList(Object source, ElapsedEventArgs elapsedE) {
            if (!savingRecList) {
                return;
            }
            // Stops a pending elapse when this is an immediate save, so the same write does not
            // run again three seconds later.
            saveTimer.Stop();
            string outBuf = "";
            foreach (recInfo curRecInfo in this.recordings.Values) {
                // One line per recording: the metadata fields joined with backticks, followed by
                // the log text. addRecordingFromString parses this same layout.
                outBuf += curRecInfo.getMetaData("`", true) + curRecInfo.logToString(true) + Environment.NewLine;
            }
            try {
                File.WriteAllText("recordings.ini", outBuf, System.Text.Encoding.ASCII);
            }
            catch (Exception e) {
                // A failed write is only logged; the flag is still cleared below, so the next
                // request schedules a new attempt.
                debugLog.add("ERROR: Could not save recording list. " + e.ToString(), true);
            }
            savingRecList = false;
        }

        /// <summary>
        /// Debounces saves. Example: calls at 0 s, 1 s and 2 s produce one write at about 3 s,
        /// holding the state at that moment. saveNow skips the timer and writes right away; the
        /// closing path uses this so the list is on disk before the form goes away.
        /// </summary>
        public void saveRecordingList(bool saveNow=false)
        {
            if (saveNow) {
                savingRecList = true;
                writeRecordingList(null, null);
                return;
            }
            if (savingRecList == true) {
                return;
            }
            savingRecList = true;
            saveTimer.Start();
        }

        /// <summary>
        /// Reads recordings.ini line by line and builds one entry per line through
        /// addRecordingFromString; a missing file leaves the list empty.
        /// </summary>
        public void loadRecordingList()
        {
            if (!File.Exists("recordings.ini")) return;
            debugLog.add("loading saved recordings from recordings.ini");
            // Closed in the finally block even when parsing throws partway through the file.
            var inStream = new StreamReader("recordings.ini");
            this.recordingsDisplay.BeginUpdate();
            try {
                string curLine = "";
                int numRecordings = 0;
                while ((curLine = inStream.ReadLine()) != null) {
                    // Counts every line read, including lines addRecordingFromString rejected and
                    // returned null for.
                    numRecordings++;
                    var newRecording = this.addRecordingFromString(curLine);
                    if (newRecording != null) {
                        newRecording.addToLog("Recording info restored from file.");
                    }
                }

                debugLog.add("Loaded " + numRecordings.ToString() + " recordings.");
            }
            catch (Exception e) {
                debugLog.add("Could not load saved recordings. " + e.ToString(), true);
            }
            finally {
                inStream.Close();
            }

            this.recordingsDisplay.EndUpdate();
            // Runs after loading so entries whose times passed while the program was not running
            // are stopped or started at once.
            checkForEventsToRun();
        }

        /// <summary>
        /// Parses one line of backtick-separated "key: value" fields into a new recInfo. Each field
        /// is split on its first colon, so "title: News: Late" gives key "title" and value "News:
        /// Late". Keys are compared trimmed and lower-cased, and unknown keys or fields without a
        /// colon are ignored. Any exception shows a message box and returns null, and nothing is
        /// added.
        /// </summary>
        public recInfo addRecordingFromString(string line) {
            try {
                recInfo newEntry = new recInfo();
                newEntry.parentForm = this;
                var lineItems = line.Split('`');
                foreach (var lineItem in lineItems) {
                    var splitItem = lineItem.Split(":".ToCharArray(), 2);
                    if (splitItem.Length < 2) continue;
                    splitItem[0] = splitItem[0].ToLower().Trim();
                    splitItem[1] = splitItem[1].Trim();
                    switch (splitItem[0]) {
                        case "status":
                            var tempInt = 0;
                            // A status that does not parse becomes 0, unlike the numeric fields
                            // below, whose Convert calls throw and reject the whole line.
                            Int32.TryParse(splitItem[1], out tempInt);
                            newEntry.status = (statusTypes)tempInt;
                            // A saved status of Recording means the program stopped during a
                            // recording, so the entry waits again and the scheduler decides what
                            // to do with it.
                            if (newEntry.status == statusTypes.Recording) {
                                debugLog.add("Saw a status of 'recording' while loading from string. Was there a crash? This entries status will be reset to 'waiting'.");
                                newEntry.status = statusTypes.Waiting;
                                continue;
                            }
                            break;
                        case "user filename":
                            newEntry.fileNameUserText = splitItem[1];
                            break;
                        case "actual file name":
                            newEntry.file = new FileInfo(splitItem[1]);
                            break;
                        case "logentry":
                            // Log fields hold "timestamp;text", split on the first semicolon;
                            // fields without a semicolon are skipped.
                            var logItemSplit = splitItem[1].Split(";".ToCharArray(), 2);
                            if (logItemSplit.Length != 2) continue;
                            var logItemText = logItemSplit[1].Trim();
                            // These routine messages are dropped so that each load and save cycle
                            // does not add another copy of them.
                            if (logItemText == "Recording info restored from file." || logItemText == "Recoding Initialized.")
                            {
                                break;
                            }
                            // The prefix is stripped before being added again, so repeated cycles
                            // keep one "Old Log Entry: " prefix instead of stacking them.
                            logItemText = logItemText.Replace("Old Log Entry: ", "");
                            newEntry.addToLog("Old Log Entry: " + logItemText, logItemSplit[0].Trim());
                            break;
                        case "recurrence type":
                            newEntry.recurrenceType = (recurrenceTypes) System.Convert.ToInt32(splitItem[1]);
                            break;
                        case "high priority record":
                            newEntry.forceRecord = Convert.ToBoolean(splitItem[1]);
                            break;
                        case "channel":
                            // Resolved through the loaded program list, which is why Form1_Load
                            // loads channels before recordings.
                            newEntry.channel = curProgramList.getProgram(splitItem[1]);
                            break;
                        case "start time":
                            // Convert.ToDateTime parses with the current culture, so saved times
                            // are read in the same format they were written in.
                            newEntry.start = Convert.ToDateTime(splitItem[1]);
                            break;
                        case "end time":
                            newEntry.end = Convert.ToDateTime(splitItem[1]);
                            break;
                        case "title":
                            newEntry.title = splitItem[1];
                            break;
                        case "episode title":
                            newEntry.epTitle = splitItem[1];
                            break;
                        case "description":
                            newEntry.programDescription = splitItem[1];
                            break;
                        case "station":
                            newEntry.station = splitItem[1];
                            break;
                        case "times started":
                            newEntry.timesStarted = Convert.ToInt16(splitItem[1]);
                            break;
                        case "times recurred":
                            newEntry.timesRecurred = Convert.ToInt16(splitItem[1]);
                            break;

                    }
                }
                // Lines without a stored file name get one derived from the entry's name template.
                if (newEntry.file == null) {
                    newEntry.file = new FileInfo(newEntry.translateFileName());
                }
                // Saved IDs are not used; every loaded entry receives the next free counter value.
                newEntry.recID = recordingCounter;
                recordingCounter++;
                recordings.Add(newEntry.recID, newEntry);
                newEntry.updateDisplay();
                recordingsDisplay.Items.Add(newEntry.displayItem);
                return newEntry;
            }
            catch (Exception e) {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Finds the time to the nearest event, starting from a 24-hour ceiling: Waiting entries
        /// count their start and all other unfinished entries count their end. Example: one entry
        /// waiting to start in 10 min and one recording ending in 3 min give 3 min, which is 180000
        /// ms. It then arms nextEventTimer and, when enabled, the wake timer.
        /// </summary>
        public void updateNextEventTimer() {
            TimeSpan smallestTS = new TimeSpan(24, 0, 0);
            foreach (recInfo x in recordings.Values)
            {
                if (x.status == statusTypes.Finished) continue;  // ignore this entry.
                if (x.status == statusTypes.Waiting && x.start.Subtract(DateTime.Now) < smallestTS) smallestTS = x.start.Subtract(DateTime.Now);
                else if (x.end.Subtract(DateTime.Now) < smallestTS) smallestTS = x.end.Subtract(DateTime.Now);
            }
            // A zero or negative gap means an event is already due. checkForEventsToRun handles it
            // and calls back here at its end with updated statuses.
            if (smallestTS.TotalSeconds <= 0) {
                debugLog.add("Someone's time has already expired, running check for events");
                checkForEventsToRun();
                return;
            }
            // The ceiling keeps this at or below 86400000 ms (24 h), which fits the form timer's
            // int interval.
            int newInterval = (int)Math.Round(smallestTS.TotalMilliseconds);
            if (newInterval >= (86400000)) {
                debugLog.add("No events occuring for 24 hours, will sleep one day & check again. Next check timer to wake up in " + newInterval.ToString() + " milliseconds.");
            }
            else {
                debugLog.add("Setting next check timer to wake up in " + newInterval.ToString() + " milliseconds.");
            }
            nextEventTimer.Interval = newInterval;
            nextEventTimer.Start();

            if (currentSettings.wakeUptoRecord && pendingRecordingsCounter > 0) {
                DateTime tempTS = DateTime.Now;
                // Wakes the machine 44 seconds before the event; if that moment has already
                // passed, one second from now is used. Example: an event in 10 min sets the wake
                // for 9 min 16 s from now.
                tempTS = tempTS.AddSeconds(-44) + smallestTS;
                if (tempTS < DateTime.Now) {
                    tempTS = DateTime.Now.AddSeconds(1);
                }
                // ToFileTimeUtc gives an absolute UTC time in 100-nanosecond units. A positive due
                // time is absolute for SetWaitableTimer, and fResume true asks the system to
                // resume from sleep when it fires.
                long hundredNanosTimer = tempTS.ToFileTimeUtc();
                SetWaitableTimer(waitTimerHandle, ref hundredNanosTimer, 0, null, IntPtr.Zero, true); 
                waitTimerSet = true;
            }
            else {
                // No pending recordings, or waking disabled, cancels a timer armed earlier.
                if (waitTimerSet) {
                    CancelWaitableTimer(waitTimerHandle);
                    waitTimerSet = false;
                }
            }
        }


        /// <summary>
        /// The scheduler's single decision point, reached from timers, edits, loads and imports. A
        /// first pass stops due entries, and a second starts due ones and counts those still
        /// waiting. It then sets the sleep state, saves when anything changed, swaps the tray icon
        /// and rearms the next-event timer.
        /// </summary>
        public void checkForEventsToRun()
        {
            // Queues a background free-space refresh; the label updates later when the worker
            // completes.
            updateFreeSpace();
            
            debugLog.add("Checking for events to run...");
            bool didSomething = false;
            DateTime now = DateTime.Now;
            pendingRecordingsCounter = 0;
            foreach (recInfo x in recordings.Values) {
                // A 350 ms margin makes a timer that fires slightly early still stop the entry
                // instead of setting a near-zero interval.
                if (x.status != statusTypes.Finished && x.end.Subtract(now) <= TimeSpan.FromMilliseconds(350)) {
                    // If we have to stop recording now:
                    //** This check is important, as later code will be checking for recordings to start, & some of hte
                    //** recordings we stop will have the same programId as recordings we need to start now
                    //** also we need to make sure we are recording before we actually stop #50
                    if (x.status == HDHR_VCR.statusTypes.Waiting ) {
                        // An entry that reached its end while still Waiting never recorded, so it
                        // is marked Finished with the error flag set.
                        x.addToLog("WARNING: Went directly from waiting status to finished, did not record!");
                        x.errorFlag = true;
                        x.status = statusTypes.Finished;
                        x.updateDisplay();
                        
                    }
                    else {
                        this.debugLog.add("Stopping a recording: \t" + x.file.Name);
                        x.stopRecording();
                    }
                    didSomething = true;
                }
            }
           
            foreach (recInfo x in recordings.Values) {
                if (x.status == statusTypes.Finished) continue;
                // Now, if there are recordings we need to start:
                if (x.status == statusTypes.Waiting && x.start.Subtract(now) < TimeSpan.FromMilliseconds(200)) {
                    this.debugLog.add("Starting a recording: \t" + x.file.Name);
                    x.startRecording();
                    // The poll timer stops itself when nothing is recording, so it is restarted
                    // whenever a recording begins.
                    pollTimer1.Start(); // Make sure our polltimer is running
                    didSomething = true;
                }
                // Counted after the start attempt, so only entries still Waiting feed the
                // wake-timer decision in updateNextEventTimer.
                if (x.status == statusTypes.Waiting) {
                    pendingRecordingsCounter++;
                }
            }
            refreshTunerStatus();

            // 0x80000041 combines ES_CONTINUOUS, ES_AWAYMODE_REQUIRED and ES_SYSTEM_REQUIRED;
            // ES_CONTINUOUS alone clears the request.
            if (activeRecordingsCounter > 0 && currentSettings.preventSleep) {
                // We're recording stuff, so we need to keep the system awake.
                SetThreadExecutionState(0x80000041);

            }
            else {
                // setThreadExecutionState seems to get canceled when the pc goes to sleep,
                // so we need to set it every time we check for recording events
                SetThreadExecutionState(0x80000000);
            }

            // Only a start or stop changes saved state here, so other checks write nothing.
            if (didSomething) saveRecordingList();

            // Icon references are compared, which works because only the two stored icon objects
            // are ever assigned after load.
            if (activeRecordingsCounter > 0 && notifyIcon.Icon != activeRecordingTrayIcon) {
                notifyIcon.Icon = activeRecordingTrayIcon;
            }

            if (activeRecordingsCounter == 0 && notifyIcon.Icon == activeRecordingTrayIcon) {
                notifyIcon.Icon = normalTrayIcon;
            }
            // Runs last so the next interval reflects the statuses just changed.
            updateNextEventTimer();
        }

        /// <summary>
        /// Tries the program's tuners in random order and takes the first whose status begins with
        /// "ch=none ", meaning nothing is tuned. If none is free and force is set, it takes the
        /// tuner with the oldest lastSelected. The chosen tuner is marked "Selected..." and stamped
        /// with the current time, so the next forced pick prefers another one. A null program
        /// returns null.
        /// </summary>
        public tuner getTuner(program forProgram, bool force) {
            tuner retVal = null;
            if (forProgram == null) return retVal;
            var randomNumberGen = new Random();
            // Random keys shuffle the candidates so recordings spread over tuners instead of
            // always taking the first listed.
            var rndTunersToBeTaken = forProgram.foundOnTuners.OrderBy(i => randomNumberGen.Next());
            foreach (tuner testTuner in rndTunersToBeTaken) {
                testTuner.getStatus();
                testTuner.updateDisplay();
                if (testTuner.status.StartsWith("ch=none ")) {
                    retVal = testTuner;
                    break;
                }
            }
            if (retVal == null) {
                if (force) {
                    // The comparison is strict and starts at now, so a tuner whose lastSelected is
                    // now or later is never chosen; if that holds for every tuner, the result
                    // stays null.
                    DateTime oldestLastSelectedTime = DateTime.Now;
                    tuner oldestTuner = null;
                    foreach (tuner testTuner in forProgram.foundOnTuners) {
                        if (testTuner.lastSelected < oldestLastSelectedTime) {
                            oldestLastSelectedTime = testTuner.lastSelected;
                            oldestTuner = testTuner;
                        }
                    }
                    retVal = oldestTuner;
                }
            }
            if (retVal != null) {
                retVal.status = "Selected...";
                retVal.lastSelected = DateTime.Now;
                retVal.updateDisplay();
            }
            return retVal;
        }

        /// <summary>
        /// Non-forcing overload: returns null when no tuner is free.
        /// </summary>
        public tuner getTuner(program forProgram) {
           return getTuner(forProgram, false);
        }

        private void editSelBtn_Click(object sender, EventArgs e)
        {
            editSelected();
        }

        /// <summary>
        /// Opens one modal edit dialog per selected row, one after another. Each is stored in
        /// openRecInfoForm so the poll timer can refresh it.
        /// </summary>
        private void editSelected()
        {
            ListView.SelectedIndexCollection selected = this.recordingsDisplay.SelectedIndices;
            foreach (int x in selected) {
                recInfo curEntry = (recInfo)this.recordingsDisplay.Items[x].Tag;
                openRecInfoForm = new addRecForm(this, curEntry);
                openRecInfoForm.ShowDialog();
                //     the above call should update most everything, but just in case:
                curEntry.updateDisplay();
            }
        }

        /// <summary>
        /// Asks each selected recording to open its file.
        /// </summary>
        private void runSelectedFile() {
            ListView.SelectedIndexCollection selected = this.recordingsDisplay.SelectedIndices;
            foreach (int x in selected) {
                recInfo curEntry = (recInfo)this.recordingsDisplay.Items[x].Tag;
                curEntry.playFile();
            }
        }

        /// <summary>
        /// Collects the recIDs first, then removes. Removing rows while iterating SelectedIndices
        /// would change the collection and the indices being read.
        /// </summary>
        private void deleteSelected()
        {
            ListView.SelectedIndexCollection selected = this.recordingsDisplay.SelectedIndices;
            var toBeRemovedRecIDs = new List<int>();
            foreach (int x in selected) {
                recInfo curEntry = (recInfo)this.recordingsDisplay.Items[x].Tag;
                toBeRemovedRecIDs.Add(curEntry.recID);
            }
            this.recordingsDisplay.BeginUpdate();
            foreach (int x in toBeRemovedRecIDs) {
                // OrderedDictionary keys are objects; the boxed int matches the boxed int key
                // stored at insertion by value.
                recInfo curEntry = (recInfo)this.recordings[(object)x];
                // Each entry is closed before its row and dictionary entry are removed.
                curEntry.closeOut();
                this.recordingsDisplay.Items.Remove(curEntry.displayItem);
                this.recordings.Remove(x);
            }
            this.recordingsDisplay.EndUpdate();
            saveRecordingList();
        }

        /// <summary>
        /// Calls stopRecording on every selected row's recording.
        /// </summary>
        private void stopSelected() {
            ListView.SelectedIndexCollection selected = this.recordingsDisplay.SelectedIndices;
            foreach (int x in selected) {
                recInfo curEntry = (recInfo)this.recordingsDisplay.Items[x].Tag;
                curEntry.stopRecording();
            }
        }

        /// <summary>
        /// Calls resetRecording on every selected row's recording.
        /// </summary>
        private void resetSelected() {
            ListView.SelectedIndexCollection selected = this.recordingsDisplay.SelectedIndices;
            foreach (int x in selected) {
                recInfo curEntry = (recInfo)this.recordingsDisplay.Items[x].Tag;
                curEntry.resetRecording();
            }
        }

        private void recordingsDisplay_DoubleClick(object sender, EventArgs e)
        {
            editSelected();
        }

        /// <summary>
        /// Marks the close as a real exit so the hide-on-close setting does not cancel it.
        /// </summary>
        private void quitBtn_Click(object sender, EventArgs e)
        {
            forceExit = true;
            this.Close();
        }

        private void adaptersBtn_Click(object sender, EventArgs e)
        {
            this.refreshTunerStatus();
        }

        /// <summary>
        /// Shows bytes as binary gigabytes, whole numbers above 999.9 and one decimal below.
        /// Example: 5368709120 bytes gives "5 GB" and 1610612736000 gives "1500 GB".
        /// Convert.ToInt64 turns a null string into 0, so a failed lookup shows 0 and triggers the
        /// low-space warning.
        /// </summary>
        public void updateFreeSpaceDisplay(string freeBytesString)
        {
            var freeBytes = Convert.ToInt64(freeBytesString);
            // Convert to gigabytes.
            double freeGigs = freeBytes / 1024.0 / 1024 / 1024;
            if (freeGigs > 999.9)
                freeSpace.Text = Math.Round(freeGigs, 0).ToString() + " GB left on";
            else
                freeSpace.Text = Math.Round(freeGigs, 1).ToString() + " GB left on";
            // The label resizes with its text, so the two links are moved to follow its new right
            // edge, overlapping by a few pixels.
            opCapDir.Left = freeSpace.Left + freeSpace.Width - 2;
            refreshSpaceAvalibleLkn.Left = opCapDir.Left + opCapDir.Width - 3;
            // Logs once when space falls under 2 GB; the flag is cleared once space is 2 GB or
            // more again, so a later drop warns again.
            if (freeGigs < 2.0 && !lowDiskSpaceWarning) {
                this.debugLog.add("Warning: Low disk space on default capture volume.", true);
                this.lowDiskSpaceWarning = true;
            }
            else if (freeGigs >= 2 && lowDiskSpaceWarning) {
                lowDiskSpaceWarning = false;
            }

        }

        /// <summary>
        /// Only one lookup runs at a time; calls while the worker is busy are dropped, and the
        /// result arrives in freeSpaceWorker_RunWorkerCompleted.
        /// </summary>
        public void updateFreeSpace() {
            if (freeSpaceWorker.IsBusy) return;
            freeSpaceWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Every 2.5 s while recordings run, this refreshes rows, health checks, tuner statistics
        /// and the open edit dialog. It updates the captions and stops itself once it finds nothing
        /// recording.
        /// </summary>
        private void pollTimer1_Tick(object sender, EventArgs e)
        {
            int activeRecordings = 0;
            this.recordingsDisplay.BeginUpdate();
            foreach (recInfo x in recordings.Values) {
                if (x.status == statusTypes.Recording) {
                    activeRecordings++;
                    x.updateDisplay();
                    x.checkHealth();
                    if (x.ourTuner != null)
                    {
                        // The tuner's status string is both recorded into the entry's statistics
                        // and shown again in the tuner row.
                        x.tunerStats.addStatsFromString(x.ourTuner.getStatus());
                        x.ourTuner.updateDisplay();
                    }
                    if (openRecInfoForm != null) {
                        this.openRecInfoForm.updateRecStatusDisplay();
                    }
                }
            }
            this.recordingsDisplay.EndUpdate();
            if (this.Visible) updateFreeSpace();       // If we're hidden, don't update. It can take 60+ seconds
            // The captions use activeRecordingsCounter, while the decision to stop the timer uses
            // this method's own count of Recording entries.
            if (activeRecordingsCounter > 0) {
                this.groupBox1.Text = "Recordings [" + activeRecordingsCounter + " active]";
                this.notifyIcon.Text = "HDHR-VCR" + Environment.NewLine + activeRecordingsCounter + " active recordings";
            }
            else {
                this.groupBox1.Text = "Recordings";
                this.notifyIcon.Text = "HDHR-VCR";
            }
            if (activeRecordings == 0) {
                pollTimer1.Stop();
            }
        }

        /// <summary>
        /// Stopped first so the timer acts as one-shot; checkForEventsToRun rearms it through
        /// updateNextEventTimer with a new interval.
        /// </summary>
        private void nextEventTimer_Tick(object sender, EventArgs e)
        {
            this.nextEventTimer.Stop();
            this.debugLog.add("Next event timer tripped, calling checkForEventsToRun()");
            this.checkForEventsToRun();
        }

        /// <summary>
        /// Modal, so the main window waits until the channel list dialog closes.
        /// </summary>
        private void chanListUpdate_Click(object sender, EventArgs e)
        {
            var chanList = new channelList(this);
            chanList.ShowDialog();
        }

        private void tunersDisplay_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void settingsBtn_Click(object sender, EventArgs e)
        {
            showSettings();
        }

        /// <summary>
        /// Modal and owned by this form, so it stays above the main window.
        /// </summary>
        public void showSettings() {
            var testForm = new settingsForm(this.currentSettings);
            testForm.ShowDialog(this);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.forceExit = true;
            this.Close();
        }

        private void showToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showMainForm();
        }

        /// <summary>
        /// The tray icon is made visible before hiding so the program stays reachable; the balloon
        /// explaining how to exit appears only on the first hide.
        /// </summary>
        public void hideForm()
        {
            this.notifyIcon.Visible = true;
            if (firstHide) {
                notifyIcon.ShowBalloonTip(10000, "HDHR-VCR", "Program hidden, right click here to terminate", ToolTipIcon.Info);
                firstHide = false;
            }
            this.Hide();
        }

        /// <summary>
        /// With hide-on-close enabled, a user close that is not a forced exit is cancelled and the
        /// window goes to the tray. Otherwise placement and settings are saved, active recordings
        /// are closed out, the list is written at once and the system event handler is removed.
        /// </summary>
        private void mainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.currentSettings.hideOnClose && e.CloseReason == CloseReason.UserClosing && !forceExit) {
                hideForm();
                // cancel the close.
                e.Cancel = true;
                return;
            }
            // Placement is read again here so a move without a resize end is also saved.
            GetWindowPlacement(this.Handle, out winPlacement);
            currentSettings.winPlacementBinString = serializeToBinString(winPlacement);
            this.currentSettings.saveSettings();
            // Only entries currently Recording are closed out; waiting entries stay as they are in
            // the saved list.
            foreach (recInfo x in this.recordings.Values) {
                if (x.status == statusTypes.Recording) {
                    x.closeOut();
                }
            }
            // Immediate write, since a debounced save would fire three seconds later, after the
            // form is gone.
            saveRecordingList(true);
            // SystemEvents is static and would otherwise keep a reference to this form and keep
            // calling it.
            SystemEvents.TimeChanged -= TimeHandler;
        }


        /// <summary>
        /// Restores from minimized, shows the window and its taskbar button, and toggles TopMost
        /// around Activate so the window comes to the front without staying on top.
        /// </summary>
        public void showMainForm() {
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
            this.Visible = true;
            this.TopMost = true;
            this.Activate();
            this.TopMost = false;
        }

        private void hideBtn_Click(object sender, EventArgs e)
        {
            hideForm();
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            showMainForm();
        }

        /// <summary>
        /// Only the left button shows the window; the right button is left to the tray context
        /// menu.
        /// </summary>
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            showMainForm();
        }
        private void tunersDisplay_DoubleClick(object sender, EventArgs e)
        {
            freeSelectedTuners();
        }

        /// <summary>
        /// Does nothing without a selection; after confirmation it frees every selected tuner,
        /// interrupting whatever is using it.
        /// </summary>
        public void freeSelectedTuners()
        {
            if (this.tunersDisplay.SelectedIndices.Count < 1) return;
            DialogResult resp = MessageBox.Show("Freeing the selected tuner will interrupt anyone who is using it.\nContinue?",
                "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (resp != DialogResult.Yes) return;
            ListView.SelectedIndexCollection selected = this.tunersDisplay.SelectedIndices;
            foreach (int x in selected) {
                tuner curEntry = (tuner)this.tunersDisplay.Items[x].Tag;
                curEntry.free();
            }
        }

        /// <summary>
        /// Queues a message and (re)starts the 300 ms timer. Example: two calls within 300 ms show
        /// one balloon with the two messages on separate lines.
        /// </summary>
        public void notify(string message) {
            // Balloon tip only displays for 10 seconds, period.
            if (this.notifyString == null) this.notifyString = "";
            // A newline is added only when something is already queued, so a single message has no
            // leading blank line.
            if (this.notifyString.Length > 1) this.notifyString += "\n";
            this.notifyString += message;
            this.notifyTimer.Start();
        }

        /// <summary>
        /// Shows whatever was queued and empties the buffer; the timer stops until the next notify.
        /// </summary>
        private void notifyTimer_Tick(object sender, EventArgs e)
        {
            if (this.notifyString.Length > 1) this.notifyIcon.ShowBalloonTip(10000, "HDHR-VCR", this.notifyString, ToolTipIcon.Info);
            this.notifyString = "";
            this.notifyTimer.Stop();
        }

        /// <summary>
        /// Any argument containing "starthidden", in any letter case, hides the window right after
        /// it is first shown. firstHide is cleared first, so no balloon tip appears on startup.
        /// </summary>
        private void mainForm_Shown(object sender, EventArgs e)
        {
            foreach (var arg in Environment.GetCommandLineArgs()) {
                if (arg.ToLower().Contains("starthidden")) {
                    firstHide = false;
                    this.hideForm();
                }
            }
        }

        /// <summary>
        /// Only the in-memory settings string is updated; it reaches disk when saveSettings runs at
        /// close.
        /// </summary>
        private void mainForm_ResizeEnd(object sender, EventArgs e) {
            GetWindowPlacement(this.Handle, out winPlacement);
            currentSettings.winPlacementBinString = serializeToBinString(winPlacement);
        }

        /// <summary>
        /// Copies all five widths into settings after any change, but only after loading finished;
        /// otherwise restoring column 0 would overwrite the saved widths of columns 1 to 4.
        /// </summary>
        private void recordingsDisplay_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e) {
            if (!loadFinished) return;
            for (int i = 0; i < 5; i++) {
                this.currentSettings.columnSizes[i] = this.recordingsDisplay.Columns[i].Width;
            }
        }

        /// <summary>
        /// Adds one recording per "program" element found anywhere in the file and returns how many
        /// were added. Errors are logged and the count so far is returned. It neither saves the
        /// list nor runs a scheduling check.
        /// </summary>
        public int processXML(string fileName) {
            // Reads in the file, checks to see if it's something like a .tvpi or .xmltv file which can be parsed to see info:
            int numPrograms = 0;
            try {
                using (XmlReader reader = XmlReader.Create(new System.IO.StreamReader(fileName), new XmlReaderSettings { CloseInput = true })) {
                    // ReadOuterXml() already moves the reader past the program, so Read() only steps over other nodes.
                    while (!reader.EOF) {
                        // ReadOuterXml hands the whole element, children included, to
                        // populateFromXML.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "program") {
                            recInfo recordingInfo = new recInfo();
                            recordingInfo.parentForm = this;
                            recordingInfo.populateFromXML(reader.ReadOuterXml());
                            numPrograms++;
                            recordingInfo.recID = recordingCounter;
                            recordingCounter++;
                            this.recordings.Add(recordingInfo.recID, recordingInfo);
                            recordingInfo.updateDisplay();
                            this.recordingsDisplay.Items.Add(recordingInfo.displayItem);
                        }
                        else {
                            reader.Read();
                        }
                    }
                }
            }
            catch (Exception e) {
                debugLog.add(e.ToString(), true);
            }
            return numPrograms;
        }

        /// <summary>
        /// Handles two independent flags in one command string, so both can appear together.
        /// Matching ignores case, but the substring is taken from the original string, so file
        /// names keep their case. Added recordings are saved and scheduled at once.
        /// </summary>
        public void processCommandLine(string commandLine) {
            int startAddFromTVPIAt = -1;
            startAddFromTVPIAt = commandLine.ToLower().IndexOf("-addfromtvpi ");
            if (startAddFromTVPIAt != -1) {
                debugLog.add("Got .tvpi file, will add recording...");
                // Can't do a single segment call here, because the string needs to be truncated at the -addfromtvpi arg, for spaces in the filename
                string fileName = commandLine.Substring(startAddFromTVPIAt + 13);
                recInfo tempRecordingInfo = this.addRecordingFromTVPI(fileName);
                if (tempRecordingInfo != null) {
                    tempRecordingInfo.addToLog("Added recording info from a .tvpi xml file.");
                    this.notify("Added recording from a .tvpi xml file.");
                    // A recording without a resolved channel opens the edit form modally so the
                    // user can choose one before it is saved.
                    if (tempRecordingInfo.channel == null) {
                        // We didn't find a channel, gotta ask the user.
                        tempRecordingInfo.addToLog("Could not automatically determine channel from tvpi, will ask user.");
                        this.showMainForm();
                        addRecForm newRecordinfForm = new addRecForm(this, tempRecordingInfo);
                        newRecordinfForm.ShowDialog();
                    }
                    saveRecordingList();
                    checkForEventsToRun();
                }
            }
            startAddFromTVPIAt = commandLine.ToLower().IndexOf("-addrecording ");
            if (startAddFromTVPIAt != -1) {
                // 14 is the length of "-addrecording "; everything after it must be in the
                // backtick "key: value" layout that addRecordingFromString reads.
                recInfo tempRecordingInfo = addRecordingFromString(commandLine.Substring(startAddFromTVPIAt + 14));
                if (tempRecordingInfo != null) {
                    tempRecordingInfo.addToLog("Added recording from command line.");
                    this.notify("Added recording from command line.");
                    this.saveRecordingList();
                    this.checkForEventsToRun();
                }
            }
        }

        /// <summary>
        /// Joins all arguments, starting with the program path, with single spaces. Quoting is
        /// lost, which is why the file name above runs to the end of the string.
        /// </summary>
        public void processCommandLine() {
            // Called from loadform, just processes any commands that are on the cmd line (like from the XML or tvpi gen.)
            var argString = "";
            foreach (string arg in Environment.GetCommandLineArgs()) {
                argString += arg + " ";
            }
            processCommandLine(argString.Trim());

        }

        /// <summary>
        /// Reads a .tvpi XML file into a new recording, adds it to the dictionary and the list
        /// view, and returns it. It returns null when the file does not exist. Errors are logged,
        /// and saving is left to the caller.
        /// </summary>
        public recInfo addRecordingFromTVPI(string fileName) {
            recInfo descRecordingInfo = null;
            if (!System.IO.File.Exists(fileName)) return descRecordingInfo;
            try {
                // Reads in the file, checks to see if it's something like a .tvpi file which can be parsed to see info:

                using (XmlReader reader = XmlReader.Create(new System.IO.StreamReader(fileName), new XmlReaderSettings { CloseInput = true })) {
                    string date = "";
                    string startTime = "";
                    string endDate = "";
                    string endTime = "";
                    string psipMajor = "";
                    string psipMinor = "";
                    string rfChannel = "";
                    string title = "";
                    string episodeTitle = "";
                    string station = "";
                    string description = "";
                    // Each element name simply overwrites its variable, so when a name repeats,
                    // the last value in the file wins.
                    while (reader.Read()) {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
                            if (reader.Name == "start-date") {
                                date = reader.ReadString();
                            }
                            else if (reader.Name == "start-time") {
                                startTime = reader.ReadString();
                            }
                            else if (reader.Name == "end-date") {
                                endDate = reader.ReadString();
                            }
                            else if (reader.Name == "end-time") {
                                endTime = reader.ReadString();
                            }
                            else if (reader.Name == "psip-major") {
                                psipMajor = reader.ReadString();
                            }
                            else if (reader.Name == "psip-minor") {
                                psipMinor = reader.ReadString();
                            }
                            else if (reader.Name == "rf-channel") {
                                rfChannel = reader.ReadString();
                            }
                            else if (reader.Name == "program-title") {
                                title = reader.ReadString();
                            }
                            else if (reader.Name == "episode-title") {
                                episodeTitle = reader.ReadString();
                            }
                            else if (reader.Name == "station") {
                                station = reader.ReadString();
                            }
                            else if (reader.Name == "program-description") {
                                description = reader.ReadString();
                            }
                        }
                    }
                    // Dates arrive as yyyyMMdd; for example "20120315" becomes "2012-03-15" before
                    // parsing. Fewer than 8 characters make Substring throw, which the catch below
                    // logs.
                    date = date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2); // date MUST be in the form 2012-03-15, no 20120315
                    DateTime start = Convert.ToDateTime(date + " " + startTime);
                    // File times are taken as UTC and converted to local time, which the scheduler
                    // compares against DateTime.Now.
                    start = DateTime.SpecifyKind(start, DateTimeKind.Utc);
                    start = start.ToLocalTime();
                    endDate = endDate.Substring(0, 4) + "-" + endDate.Substring(4, 2) + "-" + endDate.Substring(6, 2); // date MUST be in the form 2012-03-15, no 20120315
                    DateTime end = Convert.ToDateTime(endDate + " " + endTime);
                    end = DateTime.SpecifyKind(end, DateTimeKind.Utc);
                    end = end.ToLocalTime();

                    // The RF channel is replaced by the major number when one is present, and a
                    // minor number is appended with a dot. Example: major 7 and minor 1 give
                    // "7.1".
                    string chanString = rfChannel;
                    if (psipMajor != "") {
                        chanString = psipMajor;
                    }
                    if (psipMinor != "") {
                        chanString += "." + psipMinor;
                    }
                    // May return null when no known channel matches; callers then ask the user.
                    program descChannel = curProgramList.getFromChannelString(chanString);
                    descRecordingInfo = new recInfo();
                    descRecordingInfo.parentForm = this;
                    descRecordingInfo.start = start;
                    descRecordingInfo.end = end;
                    descRecordingInfo.channel = descChannel;
                    descRecordingInfo.title = title;
                    descRecordingInfo.epTitle = episodeTitle;
                    descRecordingInfo.station = station;
                    descRecordingInfo.chanString = chanString;
                    descRecordingInfo.programDescription = description;
                    // The new entry uses the default file name template from settings.
                    descRecordingInfo.fileNameUserText = this.currentSettings.defaultFileName;
                    descRecordingInfo.translateFileName();
                    descRecordingInfo.recID = this.recordingCounter;
                    this.recordingCounter++;
                    this.recordings.Add(descRecordingInfo.recID, descRecordingInfo);
                    descRecordingInfo.updateDisplay();
                    this.recordingsDisplay.Items.Add(descRecordingInfo.displayItem);
                }
            }
            catch (Exception e) {
                debugLog.add(e.ToString(), true);
            }
            return descRecordingInfo;
        }

        /// <summary>
        /// Lets the pipe thread pass a command string to processCommandLine through Invoke.
        /// </summary>
        private delegate void processCommandLineCallBack(string commandLine);

        /// <summary>
        /// Serves one client at a time on an inbound named pipe. Each connection is read to the
        /// end: an empty message shows the window, and any other text is run as a command line.
        /// Both run on the UI thread through Invoke, which blocks this worker until they finish.
        /// Disconnect frees the pipe for the next client.
        /// </summary>
        private void pipeWorker_DoWork(object sender, DoWorkEventArgs e) {
            // This block handles listening to the other part of the program
            var serverPipe = new NamedPipeServerStream("HDHR-VCR.CommPipe.ht8x3lRLETYauOHMIJHFg06m", PipeDirection.In);
            while (!pipeWorker.CancellationPending) {
                // Blocks until a client connects, so the cancellation check runs only between
                // connections.
                serverPipe.WaitForConnection();
                var pipeReader = new StreamReader(serverPipe);
                // Reads until the client closes its end, so each connection carries exactly one
                // message.
                string receivedCommand = pipeReader.ReadToEnd();
                if (receivedCommand.Trim().Length == 0) {
                    // Request to show window.
                    this.Invoke(new MethodInvoker(this.showMainForm));
                }
                else {
                    var handleCommandLine = new processCommandLineCallBack(this.processCommandLine);
                    this.Invoke(handleCommandLine, receivedCommand);
                }
                serverPipe.Disconnect();
            }
            serverPipe.Close();
            return;
        }

        /// <summary>
        /// Widens each selected recording on both ends by the given minutes; negative values narrow
        /// it. Example: 20:00 to 21:00 with 1 becomes 19:59 to 21:01. A scheduling check follows so
        /// changed times take effect at once.
        /// </summary>
        public void changeSelectedItemsPadding(double minutesToAdd) {
            foreach (ListViewItem x in recordingsDisplay.SelectedItems) {
                recInfo curEntry = (recInfo)x.Tag;
                curEntry.start = curEntry.start.AddMinutes(minutesToAdd * -1);
                curEntry.end = curEntry.end.AddMinutes(minutesToAdd);
                curEntry.updateDisplay();
            }
            checkForEventsToRun();
        }


        /// <summary>
        /// Delete removes the selection without confirmation, Ctrl+A selects every row, and plus or
        /// minus (main keyboard or keypad) pads or trims the selection by one minute at each end.
        /// </summary>
        private void recordingsDisplay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == System.Windows.Forms.Keys.Delete) {
                deleteSelected();
            }
            if (e.KeyCode == Keys.A && e.Control == true) {
                recordingsDisplay.SuspendLayout();
                foreach (ListViewItem item in recordingsDisplay.Items) {
                    item.Selected = true;
                }
                recordingsDisplay.ResumeLayout();
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Add || e.KeyCode == System.Windows.Forms.Keys.Oemplus) {
                changeSelectedItemsPadding(1);
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Subtract || e.KeyCode == System.Windows.Forms.Keys.OemMinus) {
                changeSelectedItemsPadding(-1);
            }
        }

        /// <summary>
        /// Delete frees the selected tuners after a confirmation; F5 refreshes every tuner's
        /// status.
        /// </summary>
        private void tunersDisplay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == System.Windows.Forms.Keys.Delete) {
                this.freeSelectedTuners();
            }
            if (e.KeyData == System.Windows.Forms.Keys.F5) {
                this.refreshTunerStatus();
            }
        }

        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.editSelected();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.deleteSelected();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Open selected
            this.runSelectedFile();
        }

        /// <summary>
        /// The context menu opens at the click point, converted from list coordinates to screen
        /// coordinates.
        /// </summary>
        private void recordingsDisplay_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) {
                recDisplayContextMenu.Show(recordingsDisplay.PointToScreen(e.Location));
            }
        }

        private void showLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            debugLog.showForm();
        }
        private void stopRecordingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.stopSelected();
        }

        private void resetRecording_Click(object sender, EventArgs e) {
            this.resetSelected();
        }

        /// <summary>
        /// Ignored while a lookup is running; otherwise the label shows "?" until the worker
        /// reports back. Focus moves to the label.
        /// </summary>
        private void refreshSpaceAvalibleLkn_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (freeSpaceWorker.IsBusy) return;
            freeSpace.Text = "? GB left on";
            updateFreeSpace();
            freeSpace.Focus();
        }

        /// <summary>
        /// Opens the folder part of the default file name template in the shell.
        /// </summary>
        private void opCapDir_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(Path.GetDirectoryName(this.currentSettings.defaultFileName));
            freeSpace.Focus();
        }

        public enum sortDirections
        {
            none = 0, asc = 1, desc = 2
        };

        /// <summary>
        /// asc and desc compare the sub-item text as plain strings, so dates and times sort by
        /// their text and not by time. none orders by recID, which is the order entries were added.
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            private int col;
            private sortDirections sortDir;

            public ListViewItemComparer() {
                col = 0;
            }

            public ListViewItemComparer(int column, sortDirections dir) {
                col = column;
                sortDir = dir;

            }

            public int Compare(object x, object y) {
                int returnVal = 0;
                switch (sortDir) {
                    case sortDirections.asc:
                        returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text,
                                                ((ListViewItem)y).SubItems[col].Text);
                        break;
                    case sortDirections.desc:
                        returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text,
                                                ((ListViewItem)y).SubItems[col].Text) * -1;
                        break;
                    case sortDirections.none:
                        recInfo tagX = (recInfo)((ListViewItem)x).Tag;
                        recInfo tagY = (recInfo)((ListViewItem)y).Tag;
                        returnVal = tagX.recID.CompareTo(tagY.recID);
                        break;  
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Resets every header to its plain text, then moves the shared sort state one step through
        /// none, ascending, descending and back to none. An arrow is added to the clicked header,
        /// except when the step returns to none.
        /// </summary>
        private void recordingsDisplay_ColumnClick(object sender, ColumnClickEventArgs e) {
            recordingsDisplay.Columns[0].Text = "Start Date/Time";
            recordingsDisplay.Columns[1].Text = "End Time";
            recordingsDisplay.Columns[2].Text = "Channel";
            recordingsDisplay.Columns[3].Text = "Output File";
            recordingsDisplay.Columns[4].Text = "Status";
            switch (this.sortDir) {
                case sortDirections.none:
                    this.sortDir = sortDirections.asc;
                    recordingsDisplay.Columns[e.Column].Text = "˄" + recordingsDisplay.Columns[e.Column].Text;
                    recordingsDisplay.ListViewItemSorter = new ListViewItemComparer(e.Column, sortDir);
                    break;
                case sortDirections.asc:
                    this.sortDir = sortDirections.desc;
                    recordingsDisplay.Columns[e.Column].Text = "˅" + recordingsDisplay.Columns[e.Column].Text;
                    recordingsDisplay.ListViewItemSorter = new ListViewItemComparer(e.Column, sortDir);
                    break;
                case sortDirections.desc:
                    this.sortDir = sortDirections.none;
                    recordingsDisplay.ListViewItemSorter = new ListViewItemComparer(e.Column, sortDir);
                    break;
            }
            return;
        }

        /// <summary>
        /// Puts a backslash before each single quote for WQL string literals; for example "O'Brien"
        /// becomes "O\'Brien".
        /// </summary>
        private static string escapeWql(string value) {
            return value.Replace("'", "\\'");
        }
        
        /// <summary>
        /// Runs on a worker thread and returns the free byte count as a string in e.Result. When
        /// several volumes match, the last one listed wins. Any exception is swallowed and leaves
        /// the result null.
        /// </summary>
        private void freeSpaceWorker_DoWork(object sender, DoWorkEventArgs e) {
            try {
                // The cache applies only while defaultFileName matches the location it was built
                // for.
                if (cachedWMIQuery != null && cachedCapLocation == currentSettings.defaultFileName) {
                    // If it's the same capLocation as last time, just use the cached WMI query.
                    var freeSpaceSearcher = new ManagementObjectSearcher(cachedWMIQuery);
                    foreach (ManagementObject volume in freeSpaceSearcher.Get()) {
                        if (volume["FreeSpace"] != null) {                    
                            e.Result = volume["FreeSpace"].ToString();
                        }
                    }
                }
                else {
                    // Try a couple WMI queries to determine drive space parameters.
                    var testDir = new DirectoryInfo(Path.GetDirectoryName(this.currentSettings.defaultFileName));

                    // First check for symbolic links/reparse points along our direcory path to the cap dir.
                    var rootDir = testDir.Root;
                    // Walks from the capture directory up to the drive root; the first reparse
                    // point found is resolved, and its target is matched against the volume
                    // DeviceID with LIKE.
                    while (testDir.FullName != rootDir.FullName) {
                        var att = File.GetAttributes(testDir.FullName);
                        if ((att & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) {
                            // It is a reparse point; resolve the final destination of the link
                            // and then query for the info.
                            string resolvedTarget = escapeWql(JunctionPoint.GetTarget(testDir.FullName).TrimEnd(new char[] { '\\' }));
                            // Trailing backslashes are removed from the target before it is
                            // wrapped in % wildcards.
                            var freeSpaceSearcher = new ManagementObjectSearcher(
                            "Select FreeSpace from Win32_Volume where DeviceID LIKE'%" + resolvedTarget + "%'");
                            foreach (ManagementObject volume in freeSpaceSearcher.Get()) {
                                if (volume["FreeSpace"] != null) {
                                    e.Result = volume["FreeSpace"].ToString();
                                }
                            }
                            // Save this query as our cached query.
                            cachedCapLocation = currentSettings.defaultFileName;
                            cachedWMIQuery = "Select * from Win32_Volume where DeviceID LIKE'%" + resolvedTarget + "%'";
                            return;
                        }
                        testDir = testDir.Parent;
                    }
                    // No reparse points found, use normal query.
                    string driveLetter = escapeWql(this.currentSettings.defaultFileName.Substring(0, 2).ToUpper());
                    // The drive letter is the first two characters of the template; for example
                    // "D:\Rec\show.ts" gives "D:".
                    var freeSpaceSearcher1 = new ManagementObjectSearcher("Select FreeSpace from Win32_Volume where driveLetter='" + driveLetter + "'");
                    foreach (ManagementObject volume in freeSpaceSearcher1.Get()) {
                        if (volume["FreeSpace"] != null) {
                            e.Result = volume["FreeSpace"].ToString();
                        }
                    }
                    // Save this query as our cached query.
                    cachedCapLocation = currentSettings.defaultFileName;
                    cachedWMIQuery = "Select * from Win32_Volume where driveLetter='" + driveLetter + "'";
                }
            }
            catch (Exception) {
            }
            
        }

        /// <summary>
        /// Runs on the UI thread, so it can update the label and links directly.
        /// </summary>
        private void freeSpaceWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            updateFreeSpaceDisplay((string)e.Result);
        }

        /// <summary>
        /// Only logs each column's display position after a drag; the column order is not saved.
        /// </summary>
        private void recordingsDisplay_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            debugLog.add(recordingsDisplay.Columns.Count.ToString() + " Columns: " +
                recordingsDisplay.Columns[0].DisplayIndex.ToString() + " " +
                recordingsDisplay.Columns[1].DisplayIndex.ToString() + " " +
                recordingsDisplay.Columns[2].DisplayIndex.ToString() + " " +
                recordingsDisplay.Columns[3].DisplayIndex.ToString() + " " +
                recordingsDisplay.Columns[4].DisplayIndex.ToString());
        }

        /// <summary>
        /// Returns a 16x16 icon from a resource of the calling assembly, or null when the resource
        /// is missing.
        /// </summary>
        public static Icon LoadEmbeddedIcon(string sFile)
        {
            using (Stream fi = GetResourceStream(Assembly.GetCallingAssembly(), sFile))
                if (fi != null)
                    return new Icon(fi, new Size(16, 16));
            return null;
        }

        /// <summary>
        /// Builds the resource name from the assembly's simple name, with spaces turned into dots,
        /// plus the file name. Example: "My App" and "x.ico" give "My.App.x.ico". Returns null when
        /// the name cannot be built or the resource is not found.
        /// </summary>
        public static Stream GetResourceStream(Assembly assembly, string sFile)
        {
            try
            {
                string aname = assembly.FullName.Substring(0, assembly.FullName.IndexOf(","));
                aname = aname.Replace(' ', '.');
                string sb = String.Format("{0}.{1}", aname, sFile);
                return assembly.GetManifestResourceStream(sb);
            }
            catch (Exception )
            {
                return (null);
            }
        }

        private void recordingsDisplay_DragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Adds one recording per dropped file whose path contains ".tvpi" and skips the rest. A
        /// recording without a resolved channel opens the edit form modally. After all files are
        /// handled, the list is saved once and a scheduling check runs.
        /// </summary>
        private void recordingsDisplay_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // If we got .tvpi files dragged in, process them
                var dropped = (string[])e.Data.GetData(DataFormats.FileDrop);
                debugLog.add("Procesing " + dropped.Length.ToString() + " files from dragdrop.");
                foreach (var dragged in dropped) {
                    if (!dragged.Contains(".tvpi")) {
                        debugLog.add("Not a .tvpi file; skipping: " + dragged);
                        continue; // file must be a .tvpi file, skip
                    }
                    var tempRecordingInfo = this.addRecordingFromTVPI(dragged);
                    if (tempRecordingInfo != null) {
                        debugLog.add("Added recording from tvpi file " + dragged);
                        tempRecordingInfo.addToLog("Added recording info from a .tvpi xml file.");
                        this.notify("Added recording from a .tvpi xml file.");
                        if (tempRecordingInfo.channel == null) {
                            // We didn't find a channel, gotta ask the user.
                            tempRecordingInfo.addToLog("Could not automatically determine channel from tvpi, will ask user.");
                            this.showMainForm();
                            addRecForm newRecordinfForm = new addRecForm(this, tempRecordingInfo);
                            newRecordinfForm.ShowDialog();
                        }
                    }
                }
                // Found and added everything; save new recording list and check for any events that should run now
                saveRecordingList();
                checkForEventsToRun();
            }
        }

        /// <summary>
        /// Writes a .tvpi file for each selected recording into the temp folder, named after the
        /// translated output file name. The files are then offered to the drop target as a file
        /// list.
        /// </summary>
        private void recordingsDisplay_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Export .tvpi files from the recordings we're dragging out, then drop them in whatever container we're dragging to.
            var draggedFiles = new List<string>();
            foreach (ListViewItem recordingDragged in recordingsDisplay.SelectedItems) {
                var curEntry = (recInfo)recordingDragged.Tag;
                var tempPath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(curEntry.translateFileName()) + ".tvpi";
                File.WriteAllText(tempPath, curEntry.getTVPI());
                draggedFiles.Add(tempPath);
            }
            recordingsDisplay.DoDragDrop(
                new DataObject(DataFormats.FileDrop, draggedFiles.ToArray()),
                DragDropEffects.Move
            );
        }

        /// <summary>
        /// Every drag entering the list is accepted as a copy; DragDrop filters the files.
        /// </summary>
        private void recordingsDisplay_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Fields follow the Win32 RECT order so the structure can be passed to the window
        /// placement calls; Serializable lets BinaryFormatter store it.
        /// </summary>
        [Serializable()]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        /// <summary>
        /// Fields follow the Win32 POINT order for the same native calls and serialization.
        /// </summary>
        [Serializable()]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }

        }

        
        /// <summary>
        /// Field order matches the native WINDOWPLACEMENT passed by reference to
        /// Get/SetWindowPlacement; the binder allows it, with POINT and RECT, to be deserialized
        /// from settings.
        /// </summary>
        [Serializable]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }  
    }
}
