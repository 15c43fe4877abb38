/*
 * Represents one program found during a scan and keeps a ListView row in sync with it. The
 * constructor parses the string inputs into numbers and derives the virtual channel from the start
 * of the description. The row holds this object in its Tag and has seven columns: channel.program
 * as the main text, then the virtual number, virtual sub-number, description, strength/snq, flags,
 * and the tuners that found it. addTuner rewrites only the tuner column, and updateDisplay
 * rewrites the others.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace HDHR_VCR
{
    public class program
    {
        public long programID;
        public List<tuner> foundOnTuners;
        public long frequency;
        public int chanNum;
        public int programNum;
        public string description;
        public ListViewItem displayItem;
        public int strength;
        public int snq;
        public int seqError;
        public int virtualNum;
        public int virtualProgramNum;
        public bool flagEncrypted, flagControl, flagHidden;

        public program(long programIDToSet, string frequencyToSet, string chanNumToSet, string programNumToSet, string descriptionToSet, string strengthToSet, string snqToSet, string seqErrorToSet)
        {
            programID = programIDToSet;
            // TryParse stores 0 when input is not a number, so bad fields become 0 instead of
            // throwing.
            Int32.TryParse(chanNumToSet, out chanNum);
            Int32.TryParse(programNumToSet, out programNum);
            description = descriptionToSet;
            foundOnTuners = new List<tuner>();
            Int64.TryParse(frequencyToSet, out frequency);
            Int32.TryParse(strengthToSet, out strength);
            Int32.TryParse(snqToSet, out snq);
            Int32.TryParse(seqErrorToSet, out seqError);
            flagEncrypted = flagControl = flagHidden = false;

            // The virtual channel is the description text before the first space, or the whole
            // text if there is none. For example, "7.1 NEWS" gives 7 and 1, and "5 NEWS" gives 5
            // and 0. A null description throws here.
            int aIndex = descriptionToSet.IndexOf(' ');
            if (aIndex == -1) aIndex = descriptionToSet.Length;
            string aChanNum = descriptionToSet.Substring(0, aIndex);
            aIndex = aChanNum.IndexOf('.');
            if (aIndex == -1)
            {
                Int32.TryParse(aChanNum, out virtualNum);
                virtualProgramNum = 0;
            }
            else
            {
                Int32.TryParse(aChanNum.Substring(0, aIndex), out virtualNum);
                Int32.TryParse(aChanNum.Substring(aIndex + 1), out virtualProgramNum);
            }

            displayItem = new ListViewItem(chanNum.ToString() + "." + programNum.ToString());
            displayItem.Tag = this;
            // Lets each sub-item carry its own style rather than the row's.
            displayItem.UseItemStyleForSubItems = false;
            // These six empty sub-items create indexes 1 through 6 before updateDisplay and
            // addTuner write to them.
            displayItem.SubItems.Add("");
            displayItem.SubItems.Add("");
            displayItem.SubItems.Add("");
            displayItem.SubItems.Add("");
            displayItem.SubItems.Add("");
            displayItem.SubItems.Add("");
            updateDisplay();
        }

        public void addTuner(tuner tunerToAdd)
        {
            foundOnTuners.Add(tunerToAdd);
            string aFoundOnText = "";
            // Each entry is deviceID and tunerNum joined by '#'. Duplicates are not checked, so
            // adding a tuner twice lists it twice.
            foreach (tuner aTuner in foundOnTuners) aFoundOnText += aTuner.deviceID.ToString() + "#" + aTuner.tunerNum.ToString() + ", ";
            // Trimming removes the trailing ", " left after the last entry.
            displayItem.SubItems[6].Text = aFoundOnText.Trim(new char[] { ' ', ',' });
        }

        public override string ToString()
        {
            return chanNum.ToString() + "." + programNum.ToString() + " - " + description;
        }

        public void updateDisplay()
        {
            displayItem.Text = chanNum.ToString() + "." + programNum.ToString();
            displayItem.SubItems[1].Text = virtualNum.ToString();
            displayItem.SubItems[2].Text = virtualProgramNum.ToString();
            displayItem.SubItems[3].Text = description;
            displayItem.SubItems[4].Text = strength.ToString() + "/" + snq.ToString();
            string aFlagText = (flagControl ? "Control, " : "") + (flagEncrypted ? "Encrypted, " : "") + (flagHidden ? "Hidden" : "");
            // Trimming drops the separator left when later flags are off, so Control and Encrypted
            // alone show as "Control, Encrypted".
            displayItem.SubItems[5].Text = aFlagText.Trim(new char[] {' ', ','});
        }
    }

}
