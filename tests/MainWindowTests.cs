/*
 * Drives the main window through its private handlers, called by name through reflection, and
 * checks what each leaves behind: settings reloaded after a restart, registry keys, the event log
 * and clipboard, recordings added from a command line, list sorting, key shortcuts, saved layout
 * and the free-space label. Each test runs inside RunningProgram.With, so it starts on the one UI
 * thread in a fresh working folder with channels already scanned. A restart is Quit followed by
 * Start in that same folder. Modal dialogs are answered by arming UI.WhenShown before the handler
 * that opens them is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// opens the Settings / About dialog, lets the test work in it, then presses the button
        /// </summary>
        static void InSettings(RunningProgram program, Action<Form> work, string button)
        {
            // Armed before settingsBtn_Click, whose call does not return until the dialog is
            // closed; the polling timer fires while the dialog is open.
            UI.WhenShown(f => f is settingsForm, dialog =>
            {
                work(dialog);
                UI.Control<Button>(dialog, button).PerformClick();
                // A button that leaves the dialog open, as OK does on invalid input, would
                // otherwise keep settingsBtn_Click from ever returning.
                if (dialog.Visible) dialog.Close();
            });
            UI.Call(program.form, "settingsBtn_Click", program.form, EventArgs.Empty);
        }

        static recInfo Add(RunningProgram program, string channel, int hoursAhead)
        {
            // Makes a one-hour recording starting hoursAhead hours from now, so Add(program,
            // "11.1", 5) runs from five to six hours ahead.
            return program.Schedule(channel, DateTime.Now.AddHours(hoursAhead), DateTime.Now.AddHours(hoursAhead + 1));
        }

        [Fact]
        public void EverySettingIsKeptAcrossARestart()
        {
            RunningProgram.With(program =>
            {
                // The working folder is program.folder, so the pattern below points into this
                // test's own folder.
                Directory.CreateDirectory("captures");
                string pattern = Path.Combine(program.folder, "captures", "%DATE%.ts");
                InSettings(program, dialog =>
                {
                    UI.Control<TextBox>(dialog, "filenameText").Text = pattern;
                    foreach (string check in new[] { "closeTrayCheck", "preventSleepCheck", "wakeUpCheck", "saveMetadata", "restartFailedRecordings" })
                        UI.Control<CheckBox>(dialog, check).Checked = true;
                }, "okBtn");
                // Quitting writes the settings file that Start reads back.
                program.Quit();

                program.Start();
                settings loaded = program.form.currentSettings;
                Assert.Equal(pattern, loaded.defaultFileName);
                Assert.True(loaded.hideOnClose && loaded.preventSleep && loaded.wakeUptoRecord && loaded.saveMetadata && loaded.restartFailedRecordings);
                // Settings left unchecked must come back false, so the saved file is shown to keep
                // each value separately.
                Assert.False(loaded.allowFocusStealing || loaded.startWithWindows || loaded.associateTvpi);
                // The default tool path is the registry install folder with the file name appended
                // directly, with no separator added.
                Assert.Equal(RunningProgram.ToolFolder + "hdhomerun_config.exe", loaded.getHDHRPath());
            });
        }

        [Fact]
        public void AnInvalidToolPathIsRefusedAndTheDialogStaysOpen()
        {
            RunningProgram.With(program =>
            {
                bool stayedOpen = false;
                UI.WhenShown(f => f is settingsForm, dialog =>
                {
                    UI.Control<TextBox>(dialog, "HDHRPathText").Text = "/nowhere/hdhomerun_config.exe";
                    UI.Control<Button>(dialog, "okBtn").PerformClick();
                    //the dialog's next message comes after its modal loop has acted on the click
                    UI.WhenShown(f => f == dialog, open => { stayedOpen = true; open.Close(); });
                });
                UI.Call(program.form, "settingsBtn_Click", program.form, EventArgs.Empty);
                // Set only by the inner answer, which finds the dialog still visible after its OK
                // click was acted on.
                Assert.True(stayedOpen);
                Assert.Contains("Invalid path to hdhomerun_config.exe", RunningProgram.Log(program.form));
                // The refused path must not replace the one already in use.
                Assert.Equal(RunningProgram.ToolFolder + "hdhomerun_config.exe", program.form.currentSettings.getHDHRPath());
            });
        }

        [Fact]
        public void StartWithWindowsAndTheTvpiAssociationAreWrittenAndRemoved()
        {
            RunningProgram.With(program =>
            {
                string[] checks = { "startWithWinCheck", "associateTvpiCheck" };
                InSettings(program, dialog => { foreach (string check in checks) UI.Control<CheckBox>(dialog, check).Checked = true; }, "okBtn");
                RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                // The Run entry is the quoted program path followed by -starthidden.
                Assert.EndsWith("\" -starthidden", (string)run.GetValue("HDHR-VCR"));
                Assert.Equal("HDHR-VCR", Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CLASSES\.tvpi").GetValue(""));
                Assert.EndsWith("\" -addFromTVPI \"%1\"", (string)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CLASSES\HDHR-VCR\shell\Open\command").GetValue(""));

                InSettings(program, dialog => { foreach (string check in checks) UI.Control<CheckBox>(dialog, check).Checked = false; }, "okBtn");
                // Opened again to read the key's values after the second save.
                run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                Assert.Null(run.GetValue("HDHR-VCR"));
                // Unchecking removes the whole class key, not just its command value.
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CLASSES\HDHR-VCR"));
            });
        }

        [Fact]
        public void TheAboutBoxShowsItsTwoLinks()
        {
            RunningProgram.With(program =>
            {
                List<Tuple<int, string>> links = null;
                // The links are kept in the about box's Tag; the dialog is left with cancleBtn so
                // no setting changes.
                InSettings(program, dialog => links = (List<Tuple<int, string>>)UI.Control<RichTextBox>(dialog, "about").Tag, "cancleBtn");
                // The first link is the folder that holds the program's assembly.
                Assert.Equal(new[] { Path.GetDirectoryName(typeof(mainForm).Assembly.Location), "http://vcrapp.example/apps/HDHR-VCR/" },
                    links.Select(link => link.Item2));
            });
        }

        [Fact]
        public void HideShowCloseToTrayAndExit()
        {
            RunningProgram.With(program =>
            {
                UI.Call(program.form, "hideBtn_Click", program.form, EventArgs.Empty);
                Assert.False(program.form.Visible);
                UI.Call(program.form, "showToolStripMenuItem_Click", program.form, EventArgs.Empty);
                Assert.True(program.form.Visible);

                // Set in memory only, so the file check at the end shows the value was written on
                // exit.
                program.form.currentSettings.hideOnClose = true;
                program.form.Close();
                // With hideOnClose on, closing hides the window and keeps it alive instead of
                // disposing it.
                Assert.False(program.form.IsDisposed);
                Assert.False(program.form.Visible);

                UI.Call(program.form, "exitToolStripMenuItem_Click", program.form, EventArgs.Empty);
                Assert.True(program.form.IsDisposed);
                Assert.Contains("hideOnClose: True", File.ReadAllText("HDHR-VCR_settings.ini"));
            });
        }

        [Fact]
        public void TheEventLogShowsAndCopiesTheSelectedRows()
        {
            RunningProgram.With(program =>
            {
                UI.Call(program.form, "showLog_LinkClicked", program.form, null);
                Assert.True(program.form.debugLog.Visible);
                ListView log = UI.Get<ListView>(program.form.debugLog, "log");
                // Rows 0 and 2 are chosen, so a selection with a gap must copy exactly those two
                // rows.
                log.Items[0].Selected = true;
                log.Items[2].Selected = true;
                UI.Key(program.form.debugLog, "log_KeyDown", Keys.Control | Keys.C);
                // Each copied row is its first two columns joined by a tab and ended by a newline.
                string expected = string.Concat(new[] { log.Items[0], log.Items[2] }.Select(row =>
                    row.SubItems[0].Text + "\t" + row.SubItems[1].Text + Environment.NewLine));
                Assert.Equal(expected, Clipboard.GetText());

                log.SelectedItems.Clear();
                UI.Key(program.form.debugLog, "log_KeyDown", Keys.Control | Keys.C);
                // With nothing selected, the copy leaves the clipboard as it was.
                Assert.Equal(expected, Clipboard.GetText());

                program.form.debugLog.Close();
                // Closing the log hides it; afterwards it is neither shown nor disposed.
                Assert.False(program.form.debugLog.Visible || program.form.debugLog.IsDisposed);
                FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                UI.Call(program.form.debugLog, "debugForm_FormClosing", program.form.debugLog, shutdown);
                // A Windows shutdown must not be held up by the log window.
                Assert.False(shutdown.Cancel);
            });
        }

        [Fact]
        public void AddRecordingFromTheCommandLineTakesASavedLine()
        {
            RunningProgram.With(program =>
            {
                recInfo saved = Add(program, "11.1", 5);
                saved.title = "Late News";
                // The line is the entry's metadata joined by backticks, followed by its log text.
                string line = saved.getMetaData("`", true) + saved.logToString(true);

                program.form.processCommandLine("HDHR_VCR.exe -addRecording " + line);
                // The entry saved above sits at index 0, so the one added from the command line is
                // at index 1.
                recInfo added = (recInfo)program.form.recordings[1];
                Assert.Equal("Late News", added.title);
                Assert.Same(saved.channel, added.channel);
                // Compared to the second, since the sortable "s" format keeps no fraction of a
                // second.
                Assert.Equal(saved.start.ToString("s"), added.start.ToString("s"));
                Assert.Contains("Added recording from command line.", added.logToString(false));
            });
        }

        [Fact]
        public void ColumnClicksSortAscendingDescendingThenAsAdded()
        {
            RunningProgram.With(program =>
            {
                Add(program, "11.1", 1);
                Add(program, "28.1", 2);
                Add(program, "7.1", 3);
                // Reads the first four characters of the channel column, for example "22.1" from
                // "22.1 - 11.1 KTTV".
                Func<string[]> channels = () => program.Recordings.Items.Cast<ListViewItem>().Select(row => row.SubItems[2].Text.Substring(0, 4)).ToArray();
                ColumnClickEventArgs channelColumn = new ColumnClickEventArgs(2);

                UI.Call(program.form, "recordingsDisplay_ColumnClick", program.form, channelColumn);
                // Three clicks cycle the order. The first sorts ascending and marks the header
                // with ˄, the second sorts descending, and the third restores the order the rows
                // were added (11.1, 28.1, 7.1 give 22.1, 33.1, 14.3) with the plain header.
                Assert.Equal(new[] { "14.3", "22.1", "33.1" }, channels());
                Assert.Equal("˄Channel", program.Recordings.Columns[2].Text);
                UI.Call(program.form, "recordingsDisplay_ColumnClick", program.form, channelColumn);
                Assert.Equal(new[] { "33.1", "22.1", "14.3" }, channels());
                UI.Call(program.form, "recordingsDisplay_ColumnClick", program.form, channelColumn);
                Assert.Equal(new[] { "22.1", "33.1", "14.3" }, channels());
                Assert.Equal("Channel", program.Recordings.Columns[2].Text);
            });
        }

        [Fact]
        public void SelectAllAndPaddingKeysMoveStartAndEnd()
        {
            RunningProgram.With(program =>
            {
                recInfo first = Add(program, "11.1", 1), second = Add(program, "28.1", 2);
                DateTime start = second.start, end = second.end;
                UI.Key(program.form, "recordingsDisplay_KeyDown", Keys.Control | Keys.A);
                Assert.Equal(2, program.Recordings.SelectedItems.Count);

                // Keys.Add and Keys.Oemplus each move the start one minute earlier and the end one
                // minute later, so after both the start is two minutes earlier. Keys.Subtract then
                // takes one minute back off each side.
                UI.Key(program.form, "recordingsDisplay_KeyDown", Keys.Add);
                UI.Key(program.form, "recordingsDisplay_KeyDown", Keys.Oemplus);
                Assert.Equal(start.AddMinutes(-2), second.start);
                Assert.Equal(end.AddMinutes(2), second.end);
                UI.Key(program.form, "recordingsDisplay_KeyDown", Keys.Subtract);
                Assert.Equal(start.AddMinutes(-1), second.start);
                Assert.Equal(end.AddMinutes(1), second.end);
                // The row's end column is redrawn from the changed end.
                Assert.Equal(second.end.ToShortTimeString(), second.displayItem.SubItems[1].Text);
            });
        }

        [Fact]
        public void ColumnWidthsAndWindowPlacementAreKeptAcrossARestart()
        {
            RunningProgram.With(program =>
            {
                // Column 3's width is saved on quit as a number with a space on each side and read
                // back on start.
                program.Recordings.Columns[3].Width = 222;
                program.Quit();
                string saved = File.ReadAllText("HDHR-VCR_settings.ini");
                Assert.Contains(" 222 ", saved);
                // The window placement line holds digits followed by a colon.
                Assert.Matches("windowPlacement: [0-9]+:", saved);

                program.Start();
                Assert.Equal(222, program.Recordings.Columns[3].Width);
                Assert.Equal(44, program.form.winPlacement.length);
            });
        }

        [Fact]
        public void FreeSpaceIsReadForTheCaptureVolumeAlsoThroughALink()
        {
            RunningProgram.With(program =>
            {
                Label freeSpace = UI.Get<Label>(program.form, "freeSpace");
                // The label holds a computed amount once it ends with " GB left on" and no longer
                // starts with the "?" shown while the amount is read.
                Func<bool> shown = () => freeSpace.Text.EndsWith(" GB left on") && !freeSpace.Text.StartsWith("?");
                Assert.True(UI.WaitFor(shown));
                UI.Call(program.form, "refreshSpaceAvalibleLkn_LinkClicked", program.form, null);
                // The refresh link first shows "?" and fills in the amount later; WaitFor lets
                // that happen by pumping messages.
                Assert.Equal("? GB left on", freeSpace.Text);
                Assert.True(UI.WaitFor(shown));

                Directory.CreateDirectory("target");
                // Makes program.folder/link a symbolic link to program.folder/target.
                RunningProgram.Run("ln", "-s " + program.folder + "/target " + program.folder + "/link");
                program.form.currentSettings.defaultFileName = program.folder + "/link/%DATE%.ts";
                UI.Call(program.form, "refreshSpaceAvalibleLkn_LinkClicked", program.form, null);
                Assert.True(UI.WaitFor(shown));
                // The query names the link's target folder rather than the link itself.
                Assert.Contains("DeviceID LIKE'%" + program.folder + "/target%'", UI.Get<string>(program.form, "cachedWMIQuery"));
                Assert.NotEqual("0 GB left on", freeSpace.Text);
            });
        }
    }
}
