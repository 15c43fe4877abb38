/*
 * Drives the running program through scheduled recordings. Each test schedules entries at offsets
 * from the current time through the Schedule helper. It then polls entry status, tuner status,
 * files and list rows until the expected state appears. Tuners are tuned beforehand with
 * RunningProgram.Tool to make some of them busy. Form handlers are called by name through UI.Call
 * and act on the selected row, so a row is selected before those calls. Settings builds the extra
 * settings text that some tests pass to RunningProgram.With, always putting the
 * hdhomerun_config.exe path in ToolFolder first.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// Start and end are offsets in seconds from now. For example, Schedule(program, "7.1", 1,
        /// 8) asks for a recording that begins one second later and ends seven seconds after that.
        /// Recurrence defaults to a single recording.
        /// </summary>
        static recInfo Schedule(RunningProgram program, string channel, double startSeconds, double endSeconds, recurrenceTypes recurrence = recurrenceTypes.OneTimeOnly)
        {
            return program.Schedule(channel, DateTime.Now.AddSeconds(startSeconds), DateTime.Now.AddSeconds(endSeconds), recurrence);
        }

        /// <summary>
        /// Returns the pathToHDHR line followed by the given line, each ending in a newline. For
        /// example, Settings("saveMetadata: True") gives two lines.
        /// </summary>
        static string Settings(string line)
        {
            return "pathToHDHR: " + RunningProgram.ToolFolder + "hdhomerun_config.exe\n" + line + "\n";
        }

        [Fact]
        public void ARecordingStartsOnAFreeTunerAndStopsAtItsEnd()
        {
            RunningProgram.With(program =>
            {
                // Tuner 0 of 1010CAFE is made busy first, so the recording has to pick another
                // tuner, and the NotEqual check on the chosen tuner's row text confirms it did.
                RunningProgram.Tool("1010CAFE set /tuner0/channel auto:521000000");
                recInfo entry = Schedule(program, "7.1", 1, 8);
                Assert.True(UI.WaitFor(() => entry.status == statusTypes.Recording));
                tuner used = entry.ourTuner;
                Assert.NotEqual("1010CAFE #0", used.displayItem.Text);
                // pps=500 shows that packets are flowing. The file must then exist and grow
                // between two size reads before the capture counts as working.
                Assert.True(UI.WaitFor(() => used.status.Contains("pps=500")));
                Assert.True(UI.WaitFor(() => File.Exists(entry.file.FullName)));
                long size = new FileInfo(entry.file.FullName).Length;
                Assert.True(UI.WaitFor(() => new FileInfo(entry.file.FullName).Length > size));
                // Column 4 of the first row holds the recording's state text.
                Assert.StartsWith("Recording (", program.Recordings.Items[0].SubItems[4].Text);

                // The wait limit of 15 is given here because the recording only ends seven seconds
                // after it starts.
                Assert.True(UI.WaitFor(() => entry.status == statusTypes.Finished, 15));
                // Once finished, the tuner is back to ch=none, no recording is counted as active
                // and no error was flagged.
                Assert.StartsWith("ch=none ", used.status);
                Assert.Equal(0, program.form.activeRecordingsCounter);
                Assert.False(entry.errorFlag);
                // The metadata file sits beside the recording with a .txt extension, and it exists
                // because this test turns saveMetadata on.
                string metadata = File.ReadAllText(Path.ChangeExtension(entry.file.FullName, ".txt"));
                Assert.Contains("Channel:14.3 - 7.1 KABC", metadata);
                Assert.Contains("PPS- Min:        500", metadata);
            }, Settings("saveMetadata: True"));
        }

        [Fact]
        public void ADailyRecordingWaitsAgainADayLater()
        {
            RunningProgram.With(program =>
            {
                recInfo entry = Schedule(program, "11.1", 1, 4, recurrenceTypes.Daily);
                DateTime start = entry.start, end = entry.end;
                Assert.True(UI.WaitFor(() => entry.status == statusTypes.Recording));
                // timesRecurred reaching 1 marks the end of the first run. By then the entry is
                // back to Waiting, both of its times have moved exactly one day later, and every
                // tuner is free.
                Assert.True(UI.WaitFor(() => entry.timesRecurred == 1, 15));
                Assert.Equal(statusTypes.Waiting, entry.status);
                Assert.Equal(start.AddDays(1), entry.start);
                Assert.Equal(end.AddDays(1), entry.end);
                Assert.All(program.form.tuners, t => Assert.StartsWith("ch=none ", t.getStatus()));
            });
        }

        [Fact]
        public void WithNoFreeTunerOnlyAHighPriorityRecordingTakesOne()
        {
            RunningProgram.With(program =>
            {
                // All four tuners of both devices are tuned, so no tuner is free when the first
                // recording is due.
                foreach (string tuner in new[] { "1010CAFE set /tuner0", "1010CAFE set /tuner1", "1020BEEF set /tuner0", "1020BEEF set /tuner1" })
                    RunningProgram.Tool(tuner + "/channel auto:587000000");
                // Without forceRecord the entry gives up. It finishes with the error flag set, a
                // No free tuner line in its log and a (!) marker in its status column.
                recInfo missed = Schedule(program, "7.1", 0.5, 30);
                Assert.True(UI.WaitFor(() => missed.status == statusTypes.Finished));
                Assert.True(missed.errorFlag);
                Assert.Contains("No free tuner", missed.logToString(false));
                Assert.StartsWith("(!) Finished", missed.displayItem.SubItems[4].Text);

                recInfo forced = Schedule(program, "7.2", 0.5, 30);
                // The flag is set right after scheduling, before the half-second start, so the
                // forced entry takes a busy tuner and retunes it.
                forced.forceRecord = true;
                Assert.True(UI.WaitFor(() => forced.status == statusTypes.Recording));
                // The tuner that was taken now shows a channel other than the 587000000 that every
                // tuner was given above.
                Assert.StartsWith("ch=auto:473000000", forced.ourTuner.getStatus());
            });
        }

        [Fact]
        public void AFailedCaptureIsFlaggedAndRestartedWhenTheSettingIsOn()
        {
            RunningProgram.With(program =>
            {
                recInfo entry = Schedule(program, "7.1", 0.5, 60);
                Assert.True(UI.WaitFor(() => entry.status == statusTypes.Recording));
                // Killing the private saveProcess ends the capture from outside. With
                // restartFailedRecordings on, the entry starts a second time, stays Recording and
                // is still counted once, but it keeps the error flag and a warning in its log.
                UI.Get<System.Diagnostics.Process>(entry, "saveProcess").Kill();
                Assert.True(UI.WaitFor(() => entry.timesStarted == 2));
                Assert.True(entry.errorFlag);
                Assert.Contains("WARNING: The capture has stopped", entry.logToString(false));
                Assert.Equal(statusTypes.Recording, entry.status);
                Assert.Equal(1, program.form.activeRecordingsCounter);

                // With the setting turned off, a second kill only adds a second warning line, and
                // timesStarted stays at 2.
                program.form.currentSettings.restartFailedRecordings = false;
                UI.Get<System.Diagnostics.Process>(entry, "saveProcess").Kill();
                Assert.True(UI.WaitFor(() => entry.logToString(false).Split('\n').Count(l => l.Contains("WARNING: The capture")) == 2));
                Assert.Equal(2, entry.timesStarted);
            }, Settings("restartFailedRecordings: True"));
        }

        [Fact]
        public void StopResetAndOpenFileActOnTheSelectedRow()
        {
            RunningProgram.With(program =>
            {
                // This entry is an hour away and is never selected, which shows that the handlers
                // act only on the selected row.
                recInfo other = Schedule(program, "11.1", 3600, 7200);
                recInfo entry = Schedule(program, "7.1", 0.5, 60);
                Assert.True(UI.WaitFor(() => entry.status == statusTypes.Recording));
                entry.displayItem.Selected = true;

                // The assertions follow the call with no wait, so the stop takes effect within the
                // handler call itself.
                UI.Call(program.form, "stopRecordingToolStripMenuItem_Click", program.form, EventArgs.Empty);
                Assert.Equal(statusTypes.Finished, entry.status);
                Assert.StartsWith("ch=none ", entry.ourTuner.getStatus());
                Assert.Equal(statusTypes.Waiting, other.status);

                // Reset starts the stopped entry again and counts a second start.
                UI.Call(program.form, "resetRecording_Click", program.form, EventArgs.Empty);
                Assert.Equal(statusTypes.Recording, entry.status);
                Assert.Equal(2, entry.timesStarted);

                Assert.True(UI.WaitFor(() => File.Exists(entry.file.FullName)));
                // Opening the existing file logs no error. For the other entry, which has never
                // recorded, the same handler logs that the file does not exist.
                UI.Call(program.form, "openToolStripMenuItem_Click", program.form, EventArgs.Empty);
                Assert.DoesNotContain("does not exist", entry.logToString(false));
                entry.displayItem.Selected = false;
                other.displayItem.Selected = true;
                UI.Call(program.form, "openToolStripMenuItem_Click", program.form, EventArgs.Empty);
                Assert.Contains("ERROR: Could not open the file. The recording's file does not exist", other.logToString(false));
            });
        }

        [Fact]
        public void DeleteRemovesTheSelectedEntryOnlyWhenConfirmed()
        {
            RunningProgram.With(program =>
            {
                recInfo entry = Schedule(program, "7.1", 0.5, 60);
                Assert.True(UI.WaitFor(() => entry.status == statusTypes.Recording));
                entry.displayItem.Selected = true;

                // The queued No answer leaves the list unchanged. The later Yes removes both the
                // row and the entry, frees the tuner and drops the active count to zero.
                UI.AnswerMessageBox("No");
                UI.Call(program.form, "delSelBtn_Click", program.form, EventArgs.Empty);
                Assert.Single(program.Recordings.Items);

                UI.AnswerMessageBox("Yes");
                UI.Call(program.form, "delSelBtn_Click", program.form, EventArgs.Empty);
                Assert.Empty(program.Recordings.Items);
                Assert.Empty(program.form.recordings);
                Assert.StartsWith("ch=none ", entry.ourTuner.getStatus());
                Assert.Equal(0, program.form.activeRecordingsCounter);
            });
        }

        [Fact]
        public void RecordingsAreKeptAcrossARestartWithTheirLogs()
        {
            RunningProgram.With(program =>
            {
                // The weekly entry is an hour away and never starts, so the fields saved are
                // exactly the ones set here.
                recInfo entry = Schedule(program, "28.1", 3600, 5400, recurrenceTypes.Weekly);
                entry.title = "Film";
                // The description holds a backquote and a newline, which come back as a quote and
                // a space after the reload, as the later assertion checks.
                entry.programDescription = "Two lines`\nwith a backquote";
                entry.forceRecord = true;
                entry.addToLog("Checked by the test.");
                program.form.saveRec(entry);
                //the deferred save waits for the window's thread, which changes the list
                System.Threading.Thread.Sleep(3500);
                // The file must still be absent 3.5 seconds after saveRec, and only then appear.
                Assert.False(File.Exists("recordings.ini"));
                Assert.True(UI.WaitFor(() => File.Exists("recordings.ini")));
                // Quit and then Start make the program load again, so the single entry read back
                // from recordings.ini is compared with the saved one field by field.
                program.Quit();

                program.Start();
                Assert.Single(program.form.recordings.Values);
                recInfo loaded = (recInfo)program.form.recordings[0];
                Assert.Equal(entry.channel.ToString(), loaded.channel.ToString());
                Assert.Equal(entry.start.ToString("s"), loaded.start.ToString("s"));
                Assert.Equal(entry.end.ToString("s"), loaded.end.ToString("s"));
                Assert.Equal(recurrenceTypes.Weekly, loaded.recurrenceType);
                Assert.True(loaded.forceRecord);
                Assert.Equal("Film", loaded.title);
                Assert.Equal("Two lines' with a backquote", loaded.programDescription);
                Assert.Equal(entry.file.FullName, loaded.file.FullName);
                // Log lines written before the restart come back with the prefix Old Log Entry.
                Assert.Contains("Old Log Entry: Checked by the test.", loaded.logToString(false));
                // The whole entry, multi-line description included, takes up a single line of the
                // file.
                Assert.Single(File.ReadAllLines("recordings.ini"));
            });
        }
    }
}
