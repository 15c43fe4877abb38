using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HDHR_VCR;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HDHR_VCR.Tests
{
    /// <summary>
    /// Runs every test body on one long-lived UI thread, as the program runs on one, and gives
    /// the tests a way to reach the main form's private handlers.
    /// </summary>
    static class UI
    {
        static BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UI()
        {
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception failure = null;
            ManualResetEvent done = new ManualResetEvent(false);
            work.Add(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
                done.Set();
            });
            done.WaitOne();
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// pumps the message loop until the condition holds or the time is up
        /// </summary>
        public static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static T Get<T>(object target, string field)
        {
            for (Type type = target.GetType(); ; type = type.BaseType)
            {
                FieldInfo found = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (found != null) return (T)found.GetValue(target);
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            MethodInfo found = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length);
            try { return found.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static void Key(object target, string handler, Keys keys)
        {
            Call(target, handler, target, new KeyEventArgs(keys));
        }

        /// <summary>
        /// answers the next modal window (a dialog or a message box) while it is open: the
        /// handler gets the window and returns once it is done with it
        /// </summary>
        public static void WhenShown(Func<Form, bool> isIt, Action<Form> answer)
        {
            System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer();
            poll.Interval = 100;
            poll.Tick += (sender, e) =>
            {
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && isIt(f));
                if (shown == null) return;
                poll.Stop();
                answer(shown);
            };
            poll.Start();
        }

        /// <summary>
        /// presses a button of the next message box; returns a record of its text
        /// </summary>
        public static Func<string> AnswerMessageBox(string button)
        {
            string text = null;
            WhenShown(f => f.GetType().Name == "MessageBoxForm", box =>
            {
                text = Get<string>(box, "msgbox_text");
                All(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            });
            return () => text;
        }

        public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        public static T Control<T>(Control parent, string name) where T : Control
        {
            return (T)All(parent).First(c => c.Name == name);
        }
    }

    /// <summary>
    /// A fresh working folder, a free stand-in device, and the main window started in it as
    /// Program.Main starts it.
    /// </summary>
    class RunningProgram : IDisposable
    {
        public static readonly string ToolFolder = (string)Registry.LocalMachine
            .OpenSubKey(@"Software\Silicondust\HDHomeRun").GetValue("InstallDir");
        public string folder;
        public mainForm form;

        public RunningProgram(string settingsText = null)
        {
            folder = Path.Combine(Path.GetTempPath(), "hdhr-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            File.Delete(Path.Combine(ToolFolder, "state.txt"));
            if (settingsText != null) File.WriteAllText("HDHR-VCR_settings.ini", settingsText);
            Start();
        }

        /// <summary>
        /// runs a test on the UI thread with the program started in a fresh folder and its
        /// channels scanned
        /// </summary>
        public static void With(Action<RunningProgram> test, string settingsText = null)
        {
            UI.Run(() =>
            {
                using (RunningProgram program = new RunningProgram(settingsText))
                {
                    program.Scan();
                    test(program);
                }
            });
        }

        /// <summary>
        /// schedules a recording as the recording dialog does
        /// </summary>
        public recInfo Schedule(string channel, DateTime start, DateTime end, recurrenceTypes recurrence = recurrenceTypes.OneTimeOnly)
        {
            recInfo entry = new recInfo();
            entry.parentForm = form;
            entry.channel = Channel(channel);
            entry.start = start;
            entry.end = end;
            entry.recurrenceType = recurrence;
            entry.fileNameUserText = form.currentSettings.defaultFileName;
            entry.translateFileName();
            form.saveRec(entry);
            return entry;
        }

        public void Start()
        {
            form = new mainForm();
            form.Show();
            UI.WaitFor(() => form.loadFinished);
            Application.DoEvents();
        }

        /// <summary>
        /// the event log's entries, one a line
        /// </summary>
        public static string Log(mainForm form)
        {
            return string.Join(Environment.NewLine, UI.Get<ListView>(form.debugLog, "log").Items.Cast<ListViewItem>().Select(row => row.SubItems[1].Text));
        }

        public ListView Recordings { get { return UI.Get<ListView>(form, "recordingsDisplay"); } }
        public ListView Tuners { get { return UI.Get<ListView>(form, "tunersDisplay"); } }

        /// <summary>
        /// runs the stand-in device tool as a user would from a shell
        /// </summary>
        public static string Tool(string args)
        {
            return Run("mono", "\"" + ToolFolder + "hdhomerun_config.exe\" " + args);
        }

        public static string Run(string command, string args)
        {
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(command, args);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (System.Diagnostics.Process tool = System.Diagnostics.Process.Start(start))
            {
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// scans the stand-in devices as the Channel List dialog does
        /// </summary>
        public void Scan()
        {
            UI.WhenShown(f => f is channelList, dialog =>
            {
                UI.Control<Button>(dialog, "scanBtn").PerformClick();
                dialog.Close();
            });
            UI.Call(form, "chanListUpdate_Click", form, EventArgs.Empty);
        }

        public program Channel(string virtualChannel)
        {
            return form.curProgramList.getFromChannelString(virtualChannel);
        }

        /// <summary>
        /// closes the window as Quit does
        /// </summary>
        public void Quit()
        {
            UI.Call(form, "quitBtn_Click", form, EventArgs.Empty);
            form.Dispose();
            //the windows go away as their messages are handled
            UI.WaitFor(() => false, 0.5);
        }

        public void Dispose()
        {
            if (!form.IsDisposed) Quit();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
