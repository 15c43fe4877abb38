/*
 * Checks the channel list end to end. One test reads what a scan of both devices leaves in the
 * program list and its summary text, and how a scan file that fails to parse is handled. The other
 * edits a channel in the Channel List dialog, then checks that the edit survives a restart and
 * that the hidden channel is left out of the recording dialog's choices.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class ChannelListTests
    {
        [Fact]
        public void ScanListsEveryProgramFoundOnTheTunersOfBothDevices()
        {
            RunningProgram.With(program =>
            {
                Assert.Contains("SCAN OUTPUT FOR DEVICE:1020BEEF", File.ReadAllText("scanOutput.txt"));
                program[] programs = program.form.curProgramList.programs.Values.Cast<program>().ToArray();
                // The expected strings are in the list's stored order. The part after the dash is
                // the virtual channel that Channel() looks up: elsewhere "11.1" finds "22.1 - 11.1
                // KTTV".
                Assert.Equal(new[] { "14.3 - 7.1 KABC", "14.4 - 7.2 KABC-WX", "22.1 - 11.1 KTTV", "22.2 - 11.2 MOVIES", "33.1 - 28.1 KCET" },
                    programs.Select(p => p.ToString()));
                Assert.All(programs, p => Assert.Equal(4, p.foundOnTuners.Count));
                Assert.Equal(new[] { "22.2 - 11.2 MOVIES" }, programs.Where(p => p.flagEncrypted).Select(p => p.ToString()));
                // The summary box is a private field of the main form, so it is read through
                // reflection.
                Assert.StartsWith("Saved channel list has info for 2 devices, 5 total channels.",
                    UI.Get<TextBox>(program.form, "channelListInfo").Text);

                //a scan file that fails to parse is let go, so the next scan can write over it
                File.WriteAllText("scanOutput.txt", "SCAN OUTPUT FOR DEVICE:1020BEEF\nLOCK: 8vsb (strong)\n");
                // A file holding only the device header and a lock line makes the read return
                // false instead of throwing.
                Assert.False(program.form.curProgramList.readChannelListFromScanOut());
                // Scanning again must rebuild the full list of five over the file that failed to
                // parse.
                program.Scan();
                Assert.Equal(5, program.form.curProgramList.programs.Count);
            });
        }

        [Fact]
        public void AnEditedChannelIsSavedAndKeptAfterARestart()
        {
            RunningProgram.With(program =>
            {
                // The answer is armed before the handler is called, so that its polling timer can
                // find the dialog once the handler shows it.
                UI.WhenShown(f => f is channelList, dialog =>
                {
                    ListView list = UI.Control<ListView>(dialog, "programsDisplay");
                    list.Items[1].Selected = true;
                    UI.Control<NumericUpDown>(dialog, "majorEdit").Value = 9;
                    UI.Control<NumericUpDown>(dialog, "minorEdit").Value = 3;
                    UI.Control<TextBox>(dialog, "descriptionEdit").Text = "Weather";
                    UI.Control<CheckBox>(dialog, "hiddenCheck").Checked = true;
                    UI.Control<Button>(dialog, "saveBtn").PerformClick();
                    dialog.Close();
                });
                UI.Call(program.form, "chanListUpdate_Click", program.form, System.EventArgs.Empty);

                program.Quit();
                // Start opens a new window in the same working folder, so the edit can only come
                // back from what the program saved there.
                program.Start();
                program edited = program.form.curProgramList.programs.Values.Cast<program>().ElementAt(1);
                Assert.Equal("14.4 - Weather", edited.ToString());
                Assert.Equal(9, edited.virtualNum);
                Assert.Equal(3, edited.virtualProgramNum);
                Assert.True(edited.flagHidden);
                // After the edit, no channel is found under the new number 9.3.
                Assert.Null(program.Channel("9.3"));

                object[] offered = null;
                UI.WhenShown(f => f is addRecForm, dialog =>
                {
                    offered = UI.Control<ComboBox>(dialog, "channelSelect").Items.Cast<object>().ToArray();
                    dialog.Close();
                });
                UI.Call(program.form, "newRecBtn_Click", program.form, System.EventArgs.Empty);
                Assert.True(UI.WaitFor(() => offered != null));
                // Four of the five scanned channels are offered; the hidden one is left out.
                Assert.Equal(4, offered.Length);
                Assert.DoesNotContain(edited, offered);
            });
        }
    }
}
