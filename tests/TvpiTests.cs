/*
 * Covers recordings built from .tvpi XML. A file is read through the command line, through drag
 * and drop and through processXML, and one is written by dragging a row out. Program730 is one
 * program element for channel 7.1 on 2030-01-05, and tests change it with Replace to point at
 * another channel or day. Utc turns a UTC hour and minute on that day into local time, and the
 * asserts against it show that the times in the file are read as UTC.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class TvpiTests
    {
        const string Program730 =
            "<program><station>KABC</station><psip-major>7</psip-major><psip-minor>1</psip-minor><rf-channel>14</rf-channel>" +
            "<start-date>20300105</start-date><start-time>19:30:00</start-time><end-date>20300105</end-date><end-time>20:00:00</end-time>" +
            "<program-title>Quiz</program-title><episode-title>Final</episode-title><program-description>The last round.</program-description></program>";

        static DateTime Utc(int hour, int minute)
        {
            return new DateTime(2030, 1, 5, hour, minute, 0, DateTimeKind.Utc).ToLocalTime();
        }

        [Fact]
        public void AddFromTvpiAddsARecordingWithItsChannel()
        {
            RunningProgram.With(program =>
            {
                // Relative file names land in program.folder, which the command line then gives in
                // full. The space in the name is passed unquoted.
                File.WriteAllText("quiz night.tvpi", "<tvpi>" + Program730 + "</tvpi>");
                program.form.processCommandLine("HDHR_VCR.exe -addFromTVPI " + program.folder + "/quiz night.tvpi");

                recInfo added = (recInfo)program.form.recordings[0];
                // Assert.Same shows the entry holds the program's own channel object, found from
                // major 7 and minor 1.
                Assert.Same(program.Channel("7.1"), added.channel);
                Assert.Equal(Utc(19, 30), added.start);
                Assert.Equal(Utc(20, 0), added.end);
                Assert.Equal("Quiz", added.title);
                Assert.Equal("Final", added.epTitle);
                Assert.Equal("KABC", added.station);
                Assert.Equal("The last round.", added.programDescription);
                Assert.Contains("Added recording info from a .tvpi xml file.", added.logToString(false));
            });
        }

        [Fact]
        public void DroppedTvpiFilesAreAddedAskingForAnUnknownChannelAndOtherFilesSkipped()
        {
            RunningProgram.With(program =>
            {
                File.WriteAllText("known.tvpi", "<tvpi>" + Program730 + "</tvpi>");
                // Replacing >7< makes psip-major 99, a channel the program does not have, so an
                // addRecForm is shown. The handler registered below picks 28.1 and presses OK.
                File.WriteAllText("unknown.tvpi", "<tvpi>" + Program730.Replace(">7<", ">99<") + "</tvpi>");
                File.WriteAllText("notes.txt", "not a recording");
                UI.WhenShown(f => f is addRecForm, dialog =>
                {
                    UI.Control<ComboBox>(dialog, "channelSelect").SelectedItem = program.Channel("28.1");
                    UI.Control<Button>(dialog, "okBtn").PerformClick();
                });
                // Drops the three full paths in this order. The .txt file is skipped and logged,
                // so two entries result, in drop order.
                string[] dropped = new[] { "known.tvpi", "unknown.tvpi", "notes.txt" }.Select(f => Path.Combine(program.folder, f)).ToArray();
                UI.Call(program.form, "recordingsDisplay_DragDrop", program.form,
                    new DragEventArgs(new DataObject(DataFormats.FileDrop, dropped), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));

                Assert.Equal(2, program.form.recordings.Count);
                Assert.Same(program.Channel("7.1"), ((recInfo)program.form.recordings[0]).channel);
                recInfo asked = (recInfo)program.form.recordings[1];
                Assert.Same(program.Channel("28.1"), asked.channel);
                Assert.Contains("Could not automatically determine channel from tvpi, will ask user.", asked.logToString(false));
                Assert.Contains("Not a .tvpi file; skipping: " + dropped[2], RunningProgram.Log(program.form));
            });
        }

        [Fact]
        public void DraggedEntriesBecomeTvpiFilesThatReadBackTheSame()
        {
            RunningProgram.With(program =>
            {
                File.WriteAllText("quiz.tvpi", "<tvpi>" + Program730 + "</tvpi>");
                recInfo original = program.form.addRecordingFromTVPI(Path.Combine(program.folder, "quiz.tvpi"));
                original.displayItem.Selected = true;
                // The export goes to the temp folder under the recording's translated file name
                // with a .tvpi extension. It is deleted first so the read-back cannot pick up an
                // older file.
                string exported = Path.GetTempPath() + Path.GetFileNameWithoutExtension(original.translateFileName()) + ".tvpi";
                File.Delete(exported);

                //the drag runs until the mouse button is let go, here over the tuners, which take no drop
                System.Drawing.Point tuners = program.Tuners.PointToScreen(new System.Drawing.Point(20, 30));
                bool dropped = false;
                // The background thread clicks over the tuner list every half second until the
                // flag is set, which happens only after the ItemDrag call returns.
                new System.Threading.Thread(() =>
                {
                    while (!dropped)
                    {
                        System.Threading.Thread.Sleep(500);
                        RunningProgram.Run("xdotool", "mousemove " + tuners.X + " " + tuners.Y + " mousedown 1 mouseup 1");
                    }
                }).Start();
                UI.Call(program.form, "recordingsDisplay_ItemDrag", program.form, new ItemDragEventArgs(MouseButtons.Left, original.displayItem));
                dropped = true;
                // Reading the exported file must give back the same channel object, the same times
                // and the same text fields.
                recInfo readBack = program.form.addRecordingFromTVPI(exported);
                Assert.Same(original.channel, readBack.channel);
                Assert.Equal(original.start, readBack.start);
                Assert.Equal(original.end, readBack.end);
                Assert.Equal(new[] { "Quiz", "Final", "KABC", "The last round." },
                    new[] { readBack.title, readBack.epTitle, readBack.station, readBack.programDescription });
            });
        }

        [Fact]
        public void ProcessXmlAddsEveryProgramOfTheFile()
        {
            RunningProgram.With(program =>
            {
                // The second copy is moved to major 11 and to the next day. processXML returns how
                // many programs it added, and the entries get recID 0 and 1 in file order.
                File.WriteAllText("week.xml", "<tvpi>" + Program730 + Program730.Replace(">7<", ">11<").Replace("20300105", "20300106") + "</tvpi>");
                Assert.Equal(2, program.form.processXML(Path.Combine(program.folder, "week.xml")));
                recInfo[] added = program.form.recordings.Values.Cast<recInfo>().ToArray();
                Assert.Equal(new[] { 0, 1 }, added.Select(r => r.recID));
                Assert.Equal(new[] { program.Channel("7.1"), program.Channel("11.1") }, added.Select(r => r.channel));
                // The second start is the same 19:30 UTC, one day later.
                Assert.Equal(Utc(19, 30).AddDays(1), added[1].start);
                Assert.Equal(2, program.Recordings.Items.Count);
            });
        }
    }
}
