/*
 * Checks start-up behaviour. It looks at the tuner list of a program started through
 * RunningProgram.With. It also runs copies of the built program under mono, each in a fresh
 * temporary folder. Those copies check whether -starthidden keeps the main window out of xdotool's
 * visible-window search, and whether messages sent over the named pipe reach a copy that is
 * already running. StartCopy must return before any check is made, because only then has the copy
 * written its settings file and had three more seconds to settle. Each copy is killed and its
 * folder deleted afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsTheStandInTuners()
        {
            RunningProgram.With(program =>
            {
                // Each row is the tuner name followed by its status column: four tuners, two on
                // each device, all idle.
                string[] rows = program.Tuners.Items.Cast<System.Windows.Forms.ListViewItem>()
                    .Select(row => row.Text + " " + row.SubItems[1].Text).ToArray();
                Assert.Equal(new[] {
                    "1010CAFE #0 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0",
                    "1010CAFE #1 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0",
                    "1020BEEF #0 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0",
                    "1020BEEF #1 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0" }, rows);
                // The free-space label fills in later, so it is polled until it reports GB left
                // and no longer starts with ?.
                Assert.True(UI.WaitFor(() => UI.Get<System.Windows.Forms.Label>(program.form, "freeSpace").Text.Contains(" GB left on") &&
                    !UI.Get<System.Windows.Forms.Label>(program.form, "freeSpace").Text.StartsWith("?")));
            });
        }

        /// <summary>
        /// starts a copy of the program in a folder of its own, as a user starts it
        /// </summary>
        static Process StartCopy(string folder, string arguments)
        {
            // Files are copied from the folder of the built assembly, and the two .so files go
            // along with the executable and its config.
            string built = Path.GetDirectoryName(typeof(mainForm).Assembly.Location);
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "HDHR_VCR.exe", "HDHR_VCR.exe.config", "libuser32.so", "libkernel32.so" })
                File.Copy(Path.Combine(built, file), Path.Combine(folder, file), true);
            Process started = Process.Start(new ProcessStartInfo("mono", "\"" + folder + "/HDHR_VCR.exe\" " + arguments) { UseShellExecute = false });
            // Polls up to 300 times at 100 ms each, about 30 seconds, for the settings file as a
            // sign that the copy is running, then waits three seconds more.
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(folder, "HDHR-VCR_settings.ini")); i++) Thread.Sleep(100);
            Thread.Sleep(3000);
            return started;
        }

        static string[] VisibleMainWindows()
        {
            // Returns the ids of visible windows whose title is exactly HDHR-VCR, one per output
            // line. Empty lines are dropped, so no window gives an empty array.
            return RunningProgram.Run("xdotool", "search --onlyvisible --name ^HDHR-VCR$").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void StartHiddenKeepsTheWindowOffTheScreen()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hdhr-hidden-" + Guid.NewGuid().ToString("N"));
            // The same folder is used twice: first with -starthidden, where no window may be
            // visible, then with no arguments, where one must be.
            foreach (string arguments in new[] { "-starthidden", "" })
            {
                Process program = StartCopy(folder, arguments);
                try
                {
                    Assert.Equal(arguments == "", VisibleMainWindows().Any());
                }
                finally
                {
                    program.Kill();
                    program.WaitForExit();
                }
            }
            Directory.Delete(folder, true);
        }

        static void SendThroughThePipe(string message)
        {
            // The pipe name has to match the one the program listens on. The message is written
            // with no terminator, and the stream is closed when the using block ends.
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "HDHR-VCR.CommPipe.ht8x3lRLETYauOHMIJHFg06m", PipeDirection.Out))
            {
                // Waits up to ten seconds for the listening end of the pipe.
                client.Connect(10000);
                StreamWriter writer = new StreamWriter(client);
                writer.Write(message);
                writer.Flush();
            }
        }

        [Fact]
        public void TheEmptyMessageShowsTheHiddenWindowAndACommandLineAfterItIsRun()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hdhr-pipe-" + Guid.NewGuid().ToString("N"));
            Process running = StartCopy(folder, "-starthidden");
            try
            {
                Assert.Empty(VisibleMainWindows());
                // An empty message brings the hidden window up, and the check polls for up to ten
                // seconds.
                SendThroughThePipe("");
                for (int i = 0; i < 100 && !VisibleMainWindows().Any(); i++) Thread.Sleep(100);
                Assert.NotEmpty(VisibleMainWindows());

                // A command line sent later is handled like one given at start. Its
                // backquote-separated recording fields end up in recordings.ini, which is polled
                // for up to 15 seconds.
                SendThroughThePipe("-addRecording Status:0`User Filename:%DATE%.ts`Start Time:2030-01-05 19:30:00`End Time:2030-01-05 20:00:00`Title:Sent Through The Pipe`");
                string list = Path.Combine(folder, "recordings.ini");
                for (int i = 0; i < 150 && !(File.Exists(list) && File.ReadAllText(list).Contains("Title:Sent Through The Pipe`")); i++) Thread.Sleep(100);
                Assert.Contains("Title:Sent Through The Pipe`", File.ReadAllText(list));
                Assert.Contains("Start Time:2030-01-05 19:30:00`", File.ReadAllText(list));
            }
            finally
            {
                running.Kill();
                running.WaitForExit();
                Directory.Delete(folder, true);
            }
        }
    }
}
