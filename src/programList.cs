using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.IO;

namespace HDHR_VCR
{
    /// <summary>
    /// Holds one scan's programs keyed by each program's ToString text, in the order they were
    /// read. ToString reports load status, not contents.
    /// </summary>
    public class programList
    {
        /// <summary>
        /// this dictionary hold the programs for this particular DVR
        /// </summary>
        public OrderedDictionary programs;
        private mainForm parentForm;
        private string channelStatus;
        /// <summary>
        /// Constructor for programList objects
        /// </summary>
        /// <param name="parentFormToSet">main form object that holds this program list</param>
        public programList(mainForm parentFormToSet)
        {
            parentForm = parentFormToSet;
            //create new program ordered dictionary
            programs = new OrderedDictionary();            
            // Shown through ToString until a scan file has been read or has failed.
            channelStatus = "Initilized";//record progress
        }

        public override string ToString()
        {
            return channelStatus;//return channel status to displayer
        }
        //returns a specified program give a string channelnum or 'chan.streamnum' eg '2.1'
        public program getFromChannelString(string toMatch)//takes ex. 10.1 or 10
        {
            // "10.1" is matched on both virtual numbers and "10" on the major number only. Returns
            // the first non-hidden program in list order, or null. A non-numeric part makes
            // Convert.ToInt32 throw FormatException to the caller.
            program foundProgram = null;
            //check if sub numbers are involved
            int majorChan = 0;
            int minorChan = 1;
            bool useMinorChan = false;

            //if so
            if (toMatch.Contains("."))
            {
                // Only the first two parts are used, so "10.1.5" behaves like "10.1". "10." throws
                // because the minor part is empty.
                string[] nums = toMatch.Split('.');
                majorChan = Convert.ToInt32(nums[0]);
                minorChan = Convert.ToInt32(nums[1]);
                useMinorChan = true;
            }
            else
            {
                majorChan = Convert.ToInt32(toMatch);
            }

            foreach (program toSearch in programs.Values)
            {
                //hidden programs are never matched
                if (toSearch.flagHidden)
                {
                    continue;
                }
                else if (
                    //if we are using minor chans in matching and THIS program has a minor chan
                (useMinorChan && toSearch.virtualNum == majorChan && toSearch.virtualProgramNum == minorChan) ||
                    //if this program doesnt have a minor chan and we dont care
                (!useMinorChan && toSearch.virtualNum == majorChan)
                )
                {
                    foundProgram = toSearch;
                    break;
                }

            }
            return foundProgram; //return null if no matches
        }
        /// <summary>
        /// function that gets a program based on the string representation in the added ToString overloads
        /// </summary>
        /// <param name="chanString"></param>
        /// <returns></returns>
        public program getProgram(string chanString)
        {

            // Compares against the same ToString text used as the dictionary key when programs are
            // added. Returns the first equal program, or null.
            foreach (program toSearch in programs.Values)
            {
                if ((toSearch.ToString() == chanString))
                {
                    return toSearch;
                }

            }
            return null;
        }
        /// <summary>
        /// function that saves the channelList to disk to persist virtual channel info and descriptions
        /// </summary>
        public void saveCustomChannelInfo()
        {
            // One line per program: ID, major, minor, description, then "Hidden" or nothing, all
            // tab-separated. readCustomChannelInfo splits each line into at most five fields in
            // this order, so the two must stay in step.
            String text = "";
            foreach (program toSave in programs.Values)
            {
                text += toSave.programID.ToString() + "\t" +
                    toSave.virtualNum.ToString() + "\t" +
                    toSave.virtualProgramNum.ToString() + "\t" +
                    toSave.description + "\t" +
                    ((toSave.flagHidden) ? "Hidden" : "")+
                    System.Environment.NewLine;
            }
            try
            {
                // The relative path resolves against the working directory. ASCII encoding writes
                // any non-ASCII character of a description as '?'.
                File.WriteAllText("HDHR-VCR_userChannelList.ini", text, UTF8Encoding.ASCII);
            }
            catch (Exception)
            {
                // Passing true asks the log window to come forward. add() still suppresses this
                // unless focus stealing is allowed.
                parentForm.debugLog.add("ERROR: Could not write to user channel list. Check file permissions?", true);
            }
        }
        /// <summary>
        /// combines file read and custom info operation
        /// </summary>
        public void loadChannels()
        {
            programs.Clear();
            // Saved entries are matched by program ID, and IDs exist only after the scan file is
            // read. So the custom file is applied only when that read succeeded.
            if (readChannelListFromScanOut())
            {
                readCustomChannelInfo();
            }

            //we need to refresh tuner info in case any were lost during list read
            parentForm.updateChannelListInfo();
            
        }
       
        /// <summary>
        /// function that tries to apply channel descriptions and virual channels from user created file. 
        /// this should be run after reading from the file contents of "scanOutput.txt"
        /// programs are matched up by their program id
        /// </summary>
        /// <returns></returns>
        public bool readCustomChannelInfo()
        {
            bool returnvalue = true;
            //start by checking if the file even exists
            if (System.IO.File.Exists("HDHR-VCR_userChannelList.ini"))
            {
                // The warning below fires when the file is missing or any line throws. A file that
                // reads cleanly logs nothing.
                returnvalue = false;
                //yes, so lets read a file line by line
                string[] lines  = System.IO.File.ReadAllLines("HDHR-VCR_userChannelList.ini", System.Text.UTF8Encoding.ASCII);
                foreach(string line in lines)
                {

                    try
                    {
                        //try to split at tabs
                        char[] delims = "\t".ToCharArray();
                        // At most five fields, so the fifth keeps any further tabs. A line with
                        // fewer than four fields throws on sides[3]; the catch skips it and marks
                        // the warning.
                        string[] sides = line.Split(delims,5);
                        //should consist of a program id, major and minor channel, then a description
                        sides[0] = sides[0].Trim();
                        sides[1] = sides[1].Trim();
                        sides[2] = sides[2].Trim();
                        sides[3] = sides[3].Trim();
                        int programID = 0;
                        int majorChan = 0;
                        int minorChan = 0;
                        //make sure we actually have a number for our virtual channels
                        Int32.TryParse(sides[0], out programID);
                        Int32.TryParse(sides[1], out majorChan);
                        Int32.TryParse(sides[2], out minorChan);

                        // Every program with this ID is updated, not just the first.
                        foreach (program toUpdate in programs.Values)
                        {
                            if (toUpdate.programID == programID)
                            {
                                toUpdate.virtualNum = majorChan;
                                toUpdate.virtualProgramNum = minorChan;
                                toUpdate.description = sides[3];
                                // Checked case-insensitively. The flag is only ever set here; a
                                // line without the word leaves it unchanged.
                                if (sides.Count() > 4 && sides[4].ToLower().Contains("hidden"))
                                {
                                    toUpdate.flagHidden = true;
                                }
                                toUpdate.updateDisplay();
                              }
                        }
                    }
                    catch (Exception)
                    {
                        returnvalue = true;
                    }
                }
            }
            //we couldnt find the file, consider this a problem
            if (returnvalue)
            {
                parentForm.debugLog.add("Warning: Encountered problem while reading custom channel list. List will re-created from defaults. (This is normal on the 1st run)");
            }
            return false;
        }
        /// <summary>
        /// function that reads the scan output and updates what channels this dvr recongnizes
        /// currently file outputs in the format :
        /// SCAN OUTPUT FOR DEVICE:unitid
        /// LOCK: (ss=99 snq=78 seq=18)full_desciption (ch=auto:73000000;tsid=0x61;pnum=101)
        /// SCANNING: full_description (detection_params:[...]) [filter]
        /// SCANNING: MODULATION Frequency (Chan) [frame]
        /// PROGRAM programnum: Description (encrypted)
        /// </summary>
        public bool readChannelListFromScanOut()
        {
            //first clear the list
            programs.Clear();
            //then read
            string curLine; string lastDescription; string curFrame; string curDeviceID;
            string sS; string sNQ; string sEQ;
            StreamReader file = null;
            try
            {
                // Header lines set the device ID, signal values, frame and description. Each later
                // PROGRAM line takes whatever the most recent headers set, so line order in the
                // file matters.
                lastDescription = "";
                curFrame = "";
                curDeviceID = "";
                sS = "";
                sNQ = "";
                sEQ = "";
                FileInfo finfo = new FileInfo("scanOutput.txt");
                int totalDevicesScanned = 0;
                String dateTimeUpdated = finfo.LastWriteTime.ToShortDateString() + " " + finfo.LastWriteTime.ToShortTimeString();
                // A missing file throws here and lands in the catch, which returns false.
                file = new StreamReader("scanOutput.txt");
                int totalsanned = 0;
                
                while ((curLine = file.ReadLine()) != null)
                {
                    //get device id first, we'll need it for linking channels with tuners
                    if (curLine.StartsWith("SCAN OUTPUT FOR DEVICE:"))
                    {
                       // Everything after the first colon, trimmed. It must equal a tuner's
                       // deviceID exactly for that tuner to be attached below.
                       curDeviceID = curLine.Substring(curLine.IndexOf(':') + 1).Trim();
                       totalDevicesScanned++;
                    }
                    //then get and record strength, quality, seq so we can know max signal 
                    else if (curLine.StartsWith("LOCK: "))
                    {
                        //gtr index of the parenthesis
                        int pos1 = curLine.LastIndexOf('(');
                        int pos2 = curLine.LastIndexOf(')');
                        // Reads the last parenthesised group and expects ss=, snq= and seq= in
                        // that order. Each value runs up to the next key, so "ss=99 snq=78 seq=18"
                        // gives "99 ", "78 " and "18", keeping the trailing spaces. A missing key
                        // makes Substring throw and ends the whole read.
                        string sub = curLine.Substring(pos1 + 1, pos2 - pos1-1);
                        //take chunks out
                        sS = sub.Substring(sub.IndexOf("ss=") + 3 , sub.IndexOf("snq=") - (sub.IndexOf("ss=") +3));
                        sNQ = sub.Substring(sub.IndexOf("snq=") + 4, sub.IndexOf("seq=") - (sub.IndexOf("snq=") + 4));
                        sEQ = sub.Substring(sub.IndexOf("seq=") + 4);
                    }
                    //at this point we no longer need the line depiciting strength, quality, and seq we 
                    //have already copied all the relevant attributes
                    //we do need the line deipicting the current frequency, modulation, channel
                    else if (curLine.StartsWith("SCANNING: "))
                    {
                        //keep last stuf around to get total list later, since its the same text everywhere
                        lastDescription = curLine.Substring(curLine.LastIndexOf(':') + 1, curLine.LastIndexOf(')') - curLine.LastIndexOf(':') - 1);
                        //for extracting the name, we dont want anying before or after it 
                        //only the latter after so no need for it to be dynamic
                        curFrame = curLine.Substring(curLine.IndexOf(' '), curLine.IndexOf(" (") - curLine.IndexOf(' '));
                    }
                        //then we get to programs detected in SCANNING: description [frame]
                    else if (curLine.StartsWith("PROGRAM "))
                    {
                        //cool, first get its number and description without the weird encrypted thing
                        int subStrStart = curLine.IndexOf(" ");
                        int subStrEnd = curLine.IndexOf(":");
                        // For "PROGRAM 3: 12.1 NEWS (encrypted)" this gives " 3", leading space
                        // kept. After the replacements the description is "12.1 NEWS".
                        string channelNum = curLine.Substring(subStrStart, subStrEnd - subStrStart);
                        string Desc = curLine.Substring(subStrEnd + 2);
                        Desc = Desc.Replace(" (encrypted)", "");
                        Desc = Desc.Replace(" (control)", "");
                        //create a new program with its info copied over
                        int programID = programs.Count; //this will be the 'ninth' program
                        program toadd = new program(programID, curFrame, lastDescription, channelNum, Desc,sS,sNQ,sEQ);
                        // Tested on the whole line, so the word appearing in a description also
                        // sets the flag.
                        if (curLine.ToLower().Contains("encrypted"))
                        {
                            toadd.flagEncrypted = true;
                        }
                        if (curLine.ToLower().Contains("control"))
                        {
                            toadd.flagControl = true;
                        }
                            toadd.updateDisplay();
                        //before adding to the list, check if there is a program already created
                        bool foundDupe = false;
                        // This is the same program seen through another device. Reusing the
                        // existing entry lets it gather every tuner that can receive it.
                        foreach (program cur in parentForm.curProgramList.programs.Values) 
                        {
                            if (cur.frequency == toadd.frequency && cur.programNum == toadd.programNum
                                && cur.chanNum == toadd.chanNum && cur.description == toadd.description)
                            {
                                toadd = cur;
                                foundDupe = true;
                                break;
                            }
                        }
                        //then match this up with the tuner
                        foreach (tuner curTuner in parentForm.tuners)
                        {
                            if (curTuner.deviceID == curDeviceID)
                            {
                                toadd.addTuner(curTuner);
                            }
                        }  

                        //and add it to the list
                        if (!foundDupe)
                        {
                            // Add throws on a key already present, which ends the whole read in
                            // the catch below.
                            parentForm.curProgramList.programs.Add(toadd.ToString(), toadd);
                        }
                    }
                    totalsanned++;
                    channelStatus = "Saved channel list has info for " + totalDevicesScanned.ToString() + " devices, " + this.programs.Count.ToString()
                        + " total channels. Last updated @ " + dateTimeUpdated;
                }
                file.Close();
                // True even when the file held no programs.
                return true;
            }
            catch (Exception e)
            {
                // Programs added before the failure stay in the list.
                if (file != null) file.Close();
                channelStatus = "Unable to parse saved channel list. Needs manual update.";
                parentForm.debugLog.add("WARNING: unable to read channel list (scanOut.txt). Try updating the channel list. ");
                parentForm.debugLog.add(e.ToString());
                return false;
            }

        }
    }
}
