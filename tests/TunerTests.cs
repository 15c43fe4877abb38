/*
 * Exercises the tuner list against devices changed from outside through RunningProgram.Tool. A
 * tuner tuned from outside shows up after F5. A double-click frees a tuner only after a Yes
 * answer. A missing hdhomerun_config path is logged as an error, and debug info is read from a
 * device. Status reads column 1 of a row. Rows run in device order and then tuner order, so row 2
 * is tuner 0 of 1020BEEF.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class TunerTests
    {
        static string Status(RunningProgram program, int row)
        {
            return program.Tuners.Items[row].SubItems[1].Text;
        }

        [Fact]
        public void RefreshShowsAChannelTunedFromAShell()
        {
            RunningProgram.With(program =>
            {
                RunningProgram.Tool("1010CAFE set /tuner1/channel auto:473000000");
                // F5 in the tuner list refreshes the statuses, and only row 1 changes.
                UI.Key(program.form, "tunersDisplay_KeyDown", Keys.F5);
                Assert.StartsWith("ch=auto:473000000 lock=8vsb", Status(program, 1));
                Assert.StartsWith("ch=none ", Status(program, 0));
            });
        }

        [Fact]
        public void DoubleClickFreesTheTunerOnlyWhenConfirmed()
        {
            RunningProgram.With(program =>
            {
                RunningProgram.Tool("1020BEEF set /tuner0/channel auto:521000000");
                program.Tuners.Items[2].Selected = true;

                // After a No answer the device is still tuned, which is checked through the tool
                // rather than the list.
                UI.AnswerMessageBox("No");
                UI.Call(program.form, "tunersDisplay_DoubleClick", program.form, EventArgs.Empty);
                Assert.StartsWith("ch=auto:521000000", RunningProgram.Tool("1020BEEF get /tuner0/status"));

                // AnswerMessageBox returns a function that gives the question that was shown, so
                // its text can be checked after the click.
                Func<string> question = UI.AnswerMessageBox("Yes");
                UI.Call(program.form, "tunersDisplay_DoubleClick", program.form, EventArgs.Empty);
                Assert.Contains("interrupt", question());
                Assert.StartsWith("ch=none ", RunningProgram.Tool("1020BEEF get /tuner0/status"));
                Assert.StartsWith("ch=none ", Status(program, 2));
            });
        }

        [Fact]
        public void AToolThatCannotRunIsLoggedInsteadOfCrashing()
        {
            RunningProgram.With(program =>
            {
                // The path points into a folder that does not exist, so a refresh cannot run the
                // tool. The first row's status and the form's log both report the error.
                program.form.currentSettings.setHDHRPath(program.folder + "/missing/hdhomerun_config.exe");
                UI.Key(program.form, "tunersDisplay_KeyDown", Keys.F5);
                Assert.StartsWith("ERROR:", Status(program, 0));
                string log = RunningProgram.Log(program.form);
                Assert.Contains("ERROR: Could not run hdhomerun_config", log);
                Assert.Contains("ERROR: Bad device info when trying to discover tuners", log);
            });
        }

        [Fact]
        public void DeviceDebugInfoComesFromTheDevice()
        {
            RunningProgram.With(program =>
            {
                RunningProgram.Tool("1010CAFE set /tuner0/channel auto:587000000");
                // The info lists each tuner of the device as t0 and t1 with its channel. An
                // unknown device id gives text starting with ERROR:.
                string info = program.form.getDeviceDebugInfo("1010CAFE");
                Assert.Contains("t0: ch=auto:587000000", info);
                Assert.Contains("t1: ch=none", info);
                Assert.StartsWith("ERROR:", program.form.getDeviceDebugInfo("FFFFFFFF"));
            });
        }
    }
}
