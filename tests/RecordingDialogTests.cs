/*
 * Exercises the recording dialog through the main window's new, edit, double-click and Delete
 * paths. It checks the recInfo entry, its row in the recordings list, and the recordings.ini file
 * written in the working folder. Fill sets the dialog's channel and its four date and time
 * pickers, and each dialog is answered from a UI.WhenShown handler armed before the opening
 * handler is called. The last test checks that OK with no channel, or with the end before the
 * start, only shows a message box.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class RecordingDialogTests
    {
        static void Fill(Form dialog, program channel, DateTime start, DateTime end)
        {
            // A null channel leaves the dialog's current choice, as when an existing entry is
            // edited.
            if (channel != null) UI.Control<ComboBox>(dialog, "channelSelect").SelectedItem = channel;
            // Each date picker gets the date part alone, and each time picker gets the full value.
            UI.Control<DateTimePicker>(dialog, "startDatePicker").Value = start.Date;
            UI.Control<DateTimePicker>(dialog, "startTimePicker").Value = start;
            UI.Control<DateTimePicker>(dialog, "endDatePicker").Value = end.Date;
            UI.Control<DateTimePicker>(dialog, "endTimePicker").Value = end;
        }

        [Fact]
        public void NewRecordingAddsARowAndSavesIt()
        {
            RunningProgram.With(program =>
            {
                // Tomorrow at 20:00; the recording below is one hour long.
                DateTime start = DateTime.Today.AddDays(1).AddHours(20);
                UI.WhenShown(f => f is addRecForm, dialog =>
                {
                    Fill(dialog, program.Channel("11.1"), start, start.AddHours(1));
                    UI.Control<TextBox>(dialog, "titleText").Text = "News";
                    UI.Control<Button>(dialog, "okBtn").PerformClick();
                });
                UI.Call(program.form, "newRecBtn_Click", program.form, EventArgs.Empty);
                // Waits, pumping messages, until the new row shows.
                Assert.True(UI.WaitFor(() => program.Recordings.Items.Count == 1));

                // The row's Tag holds the recInfo entry behind it.
                recInfo entry = (recInfo)program.Recordings.Items[0].Tag;
                Assert.Equal(start, entry.start);
                Assert.Equal("News", entry.title);
                Assert.Equal("22.1 - 11.1 KTTV", program.Recordings.Items[0].SubItems[2].Text);
                Assert.Equal(program.form.currentSettings.defaultFileName, entry.fileNameUserText);
                // Polled with WaitFor instead of checked once. Each field in the file ends with a
                // backtick, as after the channel here.
                Assert.True(UI.WaitFor(() => File.Exists("recordings.ini") && File.ReadAllText("recordings.ini").Contains("Channel:22.1 - 11.1 KTTV`")));
            });
        }

        [Fact]
        public void EditShowsTheEntryAndChangesItsEnd()
        {
            RunningProgram.With(program =>
            {
                DateTime start = DateTime.Today.AddDays(2).AddHours(9);
                recInfo entry = program.Schedule("28.1", start, start.AddMinutes(30));
                program.Recordings.Items[0].Selected = true;

                object shownChannel = null;
                DateTime newEnd = entry.start.AddMinutes(90);
                UI.WhenShown(f => f is addRecForm, dialog =>
                {
                    // Read before Fill, so it shows the channel the dialog chose for the entry
                    // being edited.
                    shownChannel = UI.Control<ComboBox>(dialog, "channelSelect").SelectedItem;
                    Fill(dialog, null, entry.start, newEnd);
                    UI.Control<Button>(dialog, "okBtn").PerformClick();
                });
                UI.Call(program.form, "editSelBtn_Click", program.form, EventArgs.Empty);

                Assert.Same(entry.channel, shownChannel);
                Assert.Equal(newEnd, entry.end);
                Assert.Equal(newEnd.ToShortTimeString(), program.Recordings.Items[0].SubItems[1].Text);
                // The edit changes the existing row instead of adding a new one.
                Assert.Single(program.Recordings.Items);
            });
        }

        [Fact]
        public void EditAndDeleteFindTheirEntriesAfterADeletion()
        {
            RunningProgram.With(program =>
            {
                DateTime start = DateTime.Today.AddDays(3).AddHours(9);
                // Four 30-minute entries on channel 28.1 at 9:00 on four days in a row, starting
                // three days from now.
                recInfo[] entries = Enumerable.Range(0, 4).Select(day => program.Schedule("28.1", start.AddDays(day), start.AddDays(day).AddMinutes(30))).ToArray();
                entries[0].displayItem.Selected = true;
                // The first entry is deleted before the edit, so the later steps run on a list
                // that has had a row removed.
                UI.Key(program.form, "recordingsDisplay_KeyDown", Keys.Delete);

                entries[3].displayItem.Selected = true;
                Exception failure = null;
                DateTime newEnd = entries[3].start.AddMinutes(90);
                UI.WhenShown(f => f is addRecForm, dialog =>
                {
                    Fill(dialog, null, entries[3].start, newEnd);
                    // An exception from OK is caught and the dialog closed, so the double-click
                    // handler returns and the assert below reports the failure.
                    try { UI.Control<Button>(dialog, "okBtn").PerformClick(); }
                    catch (Exception e) { failure = e; dialog.Close(); }
                });
                UI.Call(program.form, "recordingsDisplay_DoubleClick", program.form, EventArgs.Empty);
                Assert.Null(failure);
                Assert.Equal(newEnd.ToShortTimeString(), entries[3].displayItem.SubItems[1].Text);

                entries[3].displayItem.Selected = false;
                entries[1].displayItem.Selected = entries[2].displayItem.Selected = true;
                UI.Key(program.form, "recordingsDisplay_KeyDown", Keys.Delete);
                // Rows 1 and 2, deleted together, leave only entries[3] in both the list view and
                // the recordings.
                Assert.Equal(new[] { entries[3] }, program.Recordings.Items.Cast<ListViewItem>().Select(row => row.Tag));
                Assert.Equal(new[] { entries[3] }, program.form.recordings.Values.Cast<recInfo>());
                // The file ends up with one line, holding the edited end time in yyyy-MM-dd
                // HH:mm:ss form.
                Assert.True(UI.WaitFor(() => File.Exists("recordings.ini") && File.ReadAllLines("recordings.ini").Length == 1));
                Assert.Contains("End Time:" + newEnd.ToString("yyyy-MM-dd HH:mm:ss") + "`", File.ReadAllText("recordings.ini"));
            });
        }

        [Fact]
        public void OkIsRefusedWithoutAChannelOrWithTheEndBeforeTheStart()
        {
            RunningProgram.With(program =>
            {
                Func<string> noChannel = null, endFirst = null;
                UI.WhenShown(f => f is addRecForm, dialog =>
                {
                    // Armed before each OK click, because the click does not return until the
                    // message box it opens is answered.
                    noChannel = UI.AnswerMessageBox("OK");
                    UI.Control<Button>(dialog, "okBtn").PerformClick();
                    // The start is one hour after the end.
                    Fill(dialog, program.Channel("7.1"), DateTime.Now.AddHours(2), DateTime.Now.AddHours(1));
                    endFirst = UI.AnswerMessageBox("OK");
                    UI.Control<Button>(dialog, "okBtn").PerformClick();
                    dialog.Close();
                });
                UI.Call(program.form, "newRecBtn_Click", program.form, EventArgs.Empty);
                // Waits until the second message box has been answered and its text recorded.
                Assert.True(UI.WaitFor(() => endFirst != null && endFirst() != null));
                Assert.Equal("Please choose a channel.", noChannel());
                Assert.Equal("The end must be after the start.", endFirst());
                // Neither refused OK adds a row or an entry.
                Assert.Empty(program.Recordings.Items);
                Assert.Empty(program.form.recordings);
            });
        }
    }
}
