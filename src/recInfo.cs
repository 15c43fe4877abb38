/*
 * Holds one scheduled recording: its schedule, channel, file name pattern, state and a timestamped
 * log, plus a ListViewItem whose Tag points back to the entry. startRecording asks parentForm for
 * a tuner, sets its channel and program through executeHDHRCommand, fills in the file name and
 * launches a long-running save process. While the status is Recording, checkHealth compares the
 * file's size between calls and can restart the capture through closeOut and then startRecording.
 * stopRecording closes the capture and writes metadata, and finish then either marks the entry
 * Finished or moves a recurring entry to its next time. getMetaData and logToString build the
 * saved form, while populateFromXML and getTVPI read and write a .tvpi program element, converting
 * between UTC and local time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace HDHR_VCR
{
    /// <summary>
    /// One scheduled recording: what to record and when, its state, its log, and the tool's
    /// running save while it records.
    /// </summary>
    public class recInfo : HDHRCommand
    {
        //-1 until the main form files it under its recording counter
        public int recID;
        public statusTypes status;
        //the file name pattern, with %DATE%, %TIME% and %CHANNEL% in it
        public string fileNameUserText;
        public FileInfo file;
        public recurrenceTypes recurrenceType;
        //take the longest-used tuner when none is free
        public bool forceRecord;
        public program channel;
        //the channel as a .tvpi file named it, shown while no program matches
        public string chanString;
        public DateTime start;
        public DateTime end;
        public string title;
        public string epTitle;
        public string programDescription;
        public string station;
        /// <summary>
        /// Incremented by every startRecording that gets a tuner, so a restart from checkHealth
        /// counts again.
        /// </summary>
        public short timesStarted;
        /// <summary>
        /// Incremented once per finish on a recurring entry, however many periods that call skips.
        /// </summary>
        public short timesRecurred;
        /// <summary>
        /// Set by a failed start or an unhealthy check, and shown as a "(!) " prefix on the status
        /// column; in this class only resetRecording clears it.
        /// </summary>
        public bool errorFlag;
        public ListViewItem displayItem;
        public tuner ourTuner;
        public TunerStats tunerStats;
        //timestamp and text of each log entry
        private List<string[]> log;
        /// <summary>
        /// Null while no capture runs, after closeOut, or when the capture could not be started.
        /// </summary>
        private Process saveProcess;
        /// <summary>
        /// File size seen by the previous checkHealth; it is reset to 0 at each start, so the first
        /// check needs only one byte written.
        /// </summary>
        private long lastFileSize;

        public recInfo()
        {
            recID = -1;
            status = statusTypes.Waiting;
            recurrenceType = recurrenceTypes.OneTimeOnly;
            // Gives all six strings "", so display, file naming and saving never meet a null.
            fileNameUserText = chanString = title = epTitle = programDescription = station = "";
            start = end = DateTime.Now;
            tunerStats = new TunerStats();
            log = new List<string[]>();
            //one cell for each column: start, end, channel, output file, status
            displayItem = new ListViewItem("");
            displayItem.Tag = this;
            // SubItems[0] is the item's own Text, so four more cells give indexes 1 to 4, which
            // updateDisplay writes.
            for (int i = 0; i < 4; i++) displayItem.SubItems.Add("");
            addToLog("Recoding Initialized.");
        }

        public void updateDisplay()
        {
            displayItem.Text = start.ToShortDateString() + " " + start.ToShortTimeString();
            displayItem.SubItems[1].Text = end.ToShortTimeString();
            displayItem.SubItems[2].Text = (channel != null) ? channel.ToString() : chanString;
            displayItem.SubItems[3].Text = (file != null) ? file.FullName : fileNameUserText;
            string statusText = status.ToString();
            if (status == statusTypes.Recording && file != null)
            {
                // FileInfo caches Exists and Length from its first read; without Refresh the shown
                // size would stay frozen. A missing file counts as size 0.
                file.Refresh();
                statusText += " (" + utility.sizeToString(file.Exists ? file.Length : 0) + ")";
            }
            displayItem.SubItems[4].Text = (errorFlag ? "(!) " : "") + statusText;
        }

        public void addToLog(string text)
        {
            addToLog(text, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void addToLog(string text, string timestamp)
        {
            // Every read and write of log takes this same lock, so an entry added while
            // logToString iterates cannot break its foreach.
            lock (log) log.Add(new string[] { timestamp, text });
        }

        /// <summary>
        /// the log, as 'LogEntry:' fields of a recordings.ini line when forSaving, else one
        /// readable line an entry
        /// </summary>
        public string logToString(bool forSaving)
        {
            string text = "";
            lock (log)
            {
                foreach (string[] entry in log)
                {
                    // A saved entry is "LogEntry:" timestamp, ";", text and a closing backtick,
                    // with backticks in the text turned into quotes. For example, timestamp T and
                    // text "a`b" plus a line break plus "c" give "LogEntry:T;a'b c`".
                    if (forSaving)
                        text += "LogEntry:" + entry[0] + ";" + oneLine(entry[1], "`") + "`";
                    else
                        text += entry[0] + "  " + entry[1] + Environment.NewLine;
                }
            }
            return text;
        }

        /// <summary>
        /// the entry's details as 'Name:value' fields, each ending in the separator. forSaving
        /// gives the recordings.ini form that mainForm.addRecordingFromString reads back: numbers
        /// for status and recurrence, and no value holding the separator or a line break.
        /// </summary>
        public string getMetaData(string separator, bool forSaving)
        {
            // The field order is fixed. When forSaving, status and recurrence are written as their
            // enum numbers, so renaming an enum member does not change saved lines, but reordering
            // the members does.
            string[][] fields = {
                new string[] { "Status", forSaving ? ((int)status).ToString() : status.ToString() },
                new string[] { "User Filename", fileNameUserText },
                new string[] { "Actual File Name", (file != null) ? file.FullName : "" },
                new string[] { "Recurrence Type", forSaving ? ((int)recurrenceType).ToString() : recurrenceType.ToString() },
                new string[] { "High Priority Record", forceRecord.ToString() },
                new string[] { "Channel", (channel != null) ? channel.ToString() : chanString },
                new string[] { "Start Time", start.ToString("yyyy-MM-dd HH:mm:ss") },
                new string[] { "End Time", end.ToString("yyyy-MM-dd HH:mm:ss") },
                new string[] { "Title", title },
                new string[] { "Episode Title", epTitle },
                new string[] { "Description", programDescription },
                new string[] { "Station", station },
                new string[] { "Times Started", timesStarted.ToString() },
                new string[] { "Times Recurred", timesRecurred.ToString() }
            };
            string text = "";
            foreach (string[] field in fields)
            {
                // Only values are cleaned, not names. For example, separator ";" and title "A;B"
                // give "Title:A'B;" when saving, while the readable form keeps "A;B".
                text += field[0] + ":" + (forSaving ? oneLine(field[1], separator) : field[1]) + separator;
            }
            return text;
        }

        private static string oneLine(string value, string separator)
        {
            // "\r\n" is replaced before the single characters, so a Windows line break becomes one
            // space rather than two.
            return (value ?? "").Replace(separator, "'").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        /// <summary>
        /// fills the pattern's %DATE%, %TIME% and %CHANNEL% from the start and the channel, keeps
        /// the result in file and returns it
        /// </summary>
        public string translateFileName()
        {
            // The file name uses the channel's description, while the display and metadata use its
            // ToString.
            string channelText = (channel != null) ? channel.description : chanString;
            // Only the inserted values are cleaned, so folder separators in the pattern itself
            // still make folders. For example, %TIME% at 21:05 becomes "21.05", because a colon is
            // not allowed in a file name.
            string fileName = fileNameUserText
                .Replace("%DATE%", fileNameSafe(start.ToString("yyyy-MM-dd")))
                .Replace("%TIME%", fileNameSafe(start.ToString("HH.mm")))
                .Replace("%CHANNEL%", fileNameSafe(channelText));
            // A relative pattern resolves against the process's current directory when FullName is
            // read.
            file = new FileInfo(fileName);
            return file.FullName;
        }

        private static string fileNameSafe(string text)
        {
            // The explicit list is joined with the platform's invalid characters, so these are
            // replaced on every platform; a character listed twice is simply replaced again, which
            // does nothing.
            foreach (char bad in "\\/:*?\"<>|".Concat(Path.GetInvalidFileNameChars()))
            {
                text = text.Replace(bad, '_');
            }
            return text;
        }

        /// <summary>
        /// takes a tuner, tunes it to the channel and starts the tool's save into the file
        /// </summary>
        public void startRecording()
        {
            ourTuner = parentForm.getTuner(channel, forceRecord);
            // Without a tuner the entry is flagged and finished, and a recurring entry is moved to
            // its next time. activeRecordingsCounter is left untouched because no capture began.
            if (ourTuner == null)
            {
                addToLog("ERROR: No free tuner can receive " + ((channel != null) ? channel.ToString() : "channel '" + chanString + "'") + "; did not record.");
                parentForm.notify("Could not start recording " + title + ": no free tuner.");
                errorFlag = true;
                finish();
                updateDisplay();
                return;
            }
            // For tuner 1 of device D, this gives "D set /tuner1", to which "/channel
            // auto:<frequency>" and "/program <number>" are appended.
            string tunerPath = ourTuner.deviceID + " set /tuner" + ourTuner.tunerNum;
            executeHDHRCommand(tunerPath + "/channel auto:" + channel.frequency);
            executeHDHRCommand(tunerPath + "/program " + channel.programNum);
            string fileName = translateFileName();
            // A failed launch is only logged; the status still becomes Recording with saveProcess
            // null, so the next checkHealth finds it unhealthy.
            try
            {
                saveProcess = startHDHRCommand(ourTuner.deviceID + " save /tuner" + ourTuner.tunerNum + " \"" + fileName + "\"");
            }
            catch (Exception e)
            {
                addToLog("ERROR: Could not start the capture: " + e.Message);
            }
            status = statusTypes.Recording;
            timesStarted++;
            // Paired with the decrement in closeOut, which acts only while the status is
            // Recording.
            parentForm.activeRecordingsCounter++;
            tunerStats.reset();
            lastFileSize = 0;
            addToLog("Recording started on tuner " + ourTuner.deviceID + " #" + ourTuner.tunerNum + " into " + fileName);
            parentForm.notify("Recording started: " + file.Name);
            updateDisplay();
        }

        /// <summary>
        /// called while recording: the save must still run and the file must grow
        /// </summary>
        public void checkHealth()
        {
            if (status != statusTypes.Recording) return;
            file.Refresh();
            long size = file.Exists ? file.Length : 0;
            // Healthy needs a live save process and a file strictly larger than at the previous
            // call. For example, sizes 0, then 5 MB, then 5 MB again give healthy, then unhealthy.
            bool healthy = saveProcess != null && !saveProcess.HasExited && size > lastFileSize;
            lastFileSize = size;
            if (healthy) return;
            addToLog("WARNING: The capture has stopped or its file is not growing.");
            errorFlag = true;
            // A restart happens only when the setting is on and the end is still ahead; otherwise
            // the entry stays Recording, flagged, until it is stopped.
            if (parentForm.currentSettings.restartFailedRecordings && end > DateTime.Now)
            {
                addToLog("Restarting the recording.");
                // closeOut first frees the tuner and decrements the counter, so the new start's
                // increment keeps the counter balanced.
                closeOut();
                startRecording();
            }
            updateDisplay();
        }

        /// <summary>
        /// ends a running recording, then waits for its next time when it recurs
        /// </summary>
        public void stopRecording()
        {
            if (status != statusTypes.Recording) return;
            closeOut();
            addToLog("Recording stopped.");
            addToLog(tunerStats.getStatsString());
            // The metadata file sits beside the recording, with the same name and a .txt extension
            // ("show.ts" gives "show.txt"), and holds the readable fields followed by the readable
            // log.
            if (parentForm.currentSettings.saveMetadata)
            {
                try
                {
                    File.WriteAllText(Path.ChangeExtension(file.FullName, ".txt"), getMetaData(Environment.NewLine, false) + Environment.NewLine + logToString(false));
                }
                catch (Exception e)
                {
                    addToLog("ERROR: Could not write the metadata file: " + e.Message);
                }
            }
            parentForm.notify("Recording finished: " + file.Name);
            // finish comes after the notification and the metadata, because for a recurring entry
            // it changes start, end and status.
            finish();
            updateDisplay();
            // Saved after finish, so the stored list holds the next occurrence instead of the one
            // just recorded.
            parentForm.saveRecordingList();
        }

        //a recurring entry moves ahead by its period, at least once, until its end is still to come
        private void finish()
        {
            status = statusTypes.Finished;
            if (recurrenceType == recurrenceTypes.OneTimeOnly) return;
            // The do-while always steps at least once, then keeps stepping until the end lies in
            // the future. For example, a daily entry whose end was 2.5 days ago steps three times
            // (to 1.5 days ago, 0.5 days ago, then 0.5 days ahead).
            do
            {
                switch (recurrenceType)
                {
                    case recurrenceTypes.Daily:
                        start = start.AddDays(1);
                        end = end.AddDays(1);
                        break;
                    case recurrenceTypes.Weekly:
                        start = start.AddDays(7);
                        end = end.AddDays(7);
                        break;
                    case recurrenceTypes.Monthly:
                        // AddMonths clamps to the month's last day, and later steps start from the
                        // clamped day, so day 31 becomes day 30 in a 30-day month and stays on day
                        // 30 afterward.
                        start = start.AddMonths(1);
                        end = end.AddMonths(1);
                        break;
                }
            } while (end <= DateTime.Now);
            timesRecurred++;
            status = statusTypes.Waiting;
            addToLog("Recurring: next recording starts " + start.ToString("yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// ends the tool's save and frees its tuner, without rescheduling
        /// </summary>
        public void closeOut()
        {
            if (status != statusTypes.Recording) return;
            try
            {
                // Kill throws if the process has already exited, which can happen between the
                // check and the call; that case is ignored.
                if (saveProcess != null && !saveProcess.HasExited) saveProcess.Kill();
            }
            catch (Exception) { }
            // The status is left as Recording here, and the caller sets the next one.
            saveProcess = null;
            if (ourTuner != null) ourTuner.free();
            parentForm.activeRecordingsCounter--;
            addToLog("Capture ended.");
        }

        public void resetRecording()
        {
            closeOut();
            status = statusTypes.Waiting;
            errorFlag = false;
            addToLog("Recording reset to waiting.");
            updateDisplay();
            // Asks the main form to check again now that this entry is waiting.
            parentForm.checkForEventsToRun();
        }

        public void playFile()
        {
            try
            {
                file.Refresh();
                // Thrown so that a missing file takes the same log-and-notify path as a failure in
                // Process.Start.
                if (!file.Exists) throw new FileNotFoundException("The recording's file does not exist: " + file.FullName);
                Process.Start(file.FullName);
            }
            catch (Exception e)
            {
                addToLog("ERROR: Could not open the file. " + e.Message);
                parentForm.notify("Could not open " + file.Name);
            }
        }

        /// <summary>
        /// takes the details of one .tvpi 'program' element; its dates and times are UTC
        /// </summary>
        public void populateFromXML(string xml)
        {
            XElement program = XElement.Parse(xml);
            // A missing element casts to null and becomes "", so every field below is a string,
            // possibly empty.
            Func<string, string> tag = name => ((string)program.Element(name) ?? "").Trim();
            start = tvpiTime(tag("start-date"), tag("start-time"));
            end = tvpiTime(tag("end-date"), tag("end-time"));
            title = tag("program-title");
            epTitle = tag("episode-title");
            station = tag("station");
            programDescription = tag("program-description");
            // Prefers the virtual major number and falls back to the RF channel, then appends the
            // minor number. For example, major 7 and minor 1 give "7.1", while no major and RF 36
            // give "36".
            chanString = (tag("psip-major") != "") ? tag("psip-major") : tag("rf-channel");
            if (tag("psip-minor") != "") chanString += "." + tag("psip-minor");
            // When no program matches, channel is null and chanString is shown and saved instead.
            channel = parentForm.curProgramList.getFromChannelString(chanString);
            fileNameUserText = parentForm.currentSettings.defaultFileName;
            translateFileName();
        }

        private static DateTime tvpiTime(string date, string time)
        {
            // The date and time are joined, then read as UTC. For example, 01:30 UTC on a machine
            // at UTC-5 becomes 20:30 local time on the previous day.
            DateTime utc = DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture) + TimeSpan.Parse(time, CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// the entry as a .tvpi file, as mainForm.addRecordingFromTVPI reads it
        /// </summary>
        public string getTVPI()
        {
            string[] virtualChannel = (channel != null) ?
                new string[] { channel.virtualNum.ToString(), channel.virtualProgramNum.ToString() } :
                (chanString + ".").Split('.');
            // Converted back to UTC, the reverse of tvpiTime, so a file written here reads back to
            // the same local times.
            DateTime startUtc = start.ToUniversalTime(), endUtc = end.ToUniversalTime();
            XElement program = new XElement("program",
                new XElement("station", station),
                new XElement("psip-major", virtualChannel[0]),
                new XElement("psip-minor", virtualChannel[1]),
                new XElement("rf-channel", (channel != null) ? channel.chanNum.ToString() : ""),
                new XElement("start-date", startUtc.ToString("yyyyMMdd")),
                new XElement("start-time", startUtc.ToString("HH:mm:ss")),
                new XElement("end-date", endUtc.ToString("yyyyMMdd")),
                new XElement("end-time", endUtc.ToString("HH:mm:ss")),
                new XElement("program-title", title),
                new XElement("episode-title", epTitle),
                new XElement("program-description", programDescription));
            return new XElement("tvpi", program).ToString();
        }
    }
}
