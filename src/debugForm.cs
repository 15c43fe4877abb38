using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace HDHR_VCR 
{
    /// <summary>
    /// Class representing 'scan debugger' window, mostly for displaying events handled on behalf of user, program initilziation, etc
    /// </summary>
    public class debugForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView log;
        private System.Windows.Forms.ColumnHeader dateTimeHeader;
        private System.Windows.Forms.ColumnHeader detailsHeader;
        private System.Windows.Forms.Button button1;

        //functions to force window to front
        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        /// <summary>
        /// Lets callers pass IntPtr.Zero when the process ID is not wanted.
        /// </summary>
        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);
        
        //these seem to always bring window to front
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool BringWindowToTop(IntPtr hWnd);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool BringWindowToTop(HandleRef hWnd);
        //this actually puts window on top. 
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

    /// <summary>
    /// Read by add() for the focus-stealing setting.
    /// </summary>
    private mainForm parent;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.log = new System.Windows.Forms.ListView();
            this.dateTimeHeader = new System.Windows.Forms.ColumnHeader();
            this.detailsHeader = new System.Windows.Forms.ColumnHeader();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // log
            // 
            this.log.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.log.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.dateTimeHeader,
            this.detailsHeader});
            this.log.FullRowSelect = true;
            this.log.GridLines = true;
            this.log.Location = new System.Drawing.Point(-1, -1);
            this.log.Name = "log";
            this.log.Size = new System.Drawing.Size(925, 342);
            this.log.TabIndex = 0;
            this.log.UseCompatibleStateImageBehavior = false;
            this.log.View = System.Windows.Forms.View.Details;
            this.log.KeyDown += new System.Windows.Forms.KeyEventHandler(this.log_KeyDown);
            // 
            // dateTimeHeader
            // 
            this.dateTimeHeader.Text = "TimeStamp";
            this.dateTimeHeader.Width = 117;
            // 
            // detailsHeader
            // 
            this.detailsHeader.Text = "Event";
            this.detailsHeader.Width = 759;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(834, 345);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Dismiss";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // debugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(923, 371);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.log);
            this.Name = "debugForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "HDHR-VCR Event Log";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.debugForm_FormClosing);
            this.Load += new System.EventHandler(this.debugForm_Load);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Constructor to hadnle default parentage
        /// </summary>
        /// <param name="parentToSet">form that created the scan debugger window</param>
        public debugForm(mainForm parentToSet) : base()
        {
            //set our applicaton icon
            this.Icon = Cliver.IconRoutines.HostIcon;
            //init the component
            InitializeComponent();
            // add() reads parent, so entries can only be added once the constructor has finished.
            parent = parentToSet;
        }

        private void debugForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// adds an entry to the log and optionally forces the window on screen
        /// </summary>
        /// <param name="logItem">text of the entry</param>
        /// <param name="showform">if true force on screen otherwise do not adjust</param>
        public void add(string logItem, bool showform)
        {
            //overwrite show becasue we dont want to be invasive unless the user explicity tells us to
            //first check if settings object has been initted
            if (parent.currentSettings == null || !parent.currentSettings.allowFocusStealing)
            {
                // Without loaded settings, or with focus stealing turned off, an entry never
                // brings the window forward, whatever the caller asked.
                showform = false;
            }
            //create a new item from a string
            ListViewItem temp = new ListViewItem(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            temp.SubItems.Add(logItem.Trim());
            //then add it to the lsit
            log.Items.Add(temp);
            //purge list
            if (log.Items.Count > 9999)
            {
                // Keeps at most 9999 entries. Each add past that drops the single oldest row.
                log.Items.RemoveAt(0);
            }
            //fores focus onto the window and shows it
            if (showform)
            {
                stealFocus();
                showForm();
            }
        }
        /// <summary>
        /// force the 'showform' into view
        /// </summary>
        public void showForm()
        {
            this.Visible = true;
            // Setting Visible does not change a minimized state, so the native call is made only
            // in that case.
            if (this.WindowState == FormWindowState.Minimized)
                ShowWindow(this.Handle, 9);
            this.Activate();  
        }

        /// <summary>
        /// takes the window out of dormancy and puts it on top
        /// 
        /// it actually is an attempt to steal focus away from whoever is portraying themeself as the frontmost application
        /// </summary>
        public void stealFocus()
        {
            this.Visible = true;
            if (this.WindowState == FormWindowState.Minimized)
                ShowWindow(this.Handle, 9);
            // The attach-and-raise work is queued to the thread that owns the window, the thread
            // attached below, and stealFocus returns without waiting for it.
            this.BeginInvoke(new MethodInvoker(this.stealFocusReal));
        }
        //callback for forcing a thread with GUI onto top of the stack
        private void stealFocusReal(){      
            uint foreGroundWindowID = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint thisThreadID = GetCurrentThreadId();

            if (foreGroundWindowID != thisThreadID){
                // Attaching to the foreground window's input lets this process raise its window.
                // The detach below must stay paired with it.
                AttachThreadInput(foreGroundWindowID, thisThreadID, true);
                BringWindowToTop(this.Handle);
                ShowWindow(this.Handle, 5);
                AttachThreadInput(foreGroundWindowID, thisThreadID, false);
            }else{
                BringWindowToTop(this.Handle);
                ShowWindow(this.Handle, 5);
            }
            this.Activate();
        }
        
        //compatibility
        public void add(string logItem)
        {
            add(logItem, false);
        }
        //handler for dimissing via dialog box, should just hide
        private void dismissBtn_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
        //handler for killing the entire form via 'X' button
        //for now, all it does is hide the form
        private void debugForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling keeps the form alive, so entries can still be added and the window shown
            // again later. Only a close by the user is cancelled, so an exit or shutdown goes on.
            if (e.CloseReason != CloseReason.UserClosing) return;
            this.Hide();
            e.Cancel = true;
        }
        //second hander for dimissing scan debugger
        private void button1_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
        /// <summary>
        /// this method copies the selection in  debugger window as CF_TEXT, so it can be pasted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void log_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C copies the selected rows in list order as timestamp, tab, text, one row per
            // line.
            if (e.KeyCode == Keys.C && e.Control)
            {
                string allSelectedText = "";
                foreach (ListViewItem temp in log.Items)
                {
                    if (temp.Selected)
                    {
                     allSelectedText += temp.SubItems[0].Text + "\t" + temp.SubItems[1].Text + Environment.NewLine;
                    }
                }

                if (allSelectedText != "")
                    Clipboard.SetText(allSelectedText);
                
            }
        }


    }
}
