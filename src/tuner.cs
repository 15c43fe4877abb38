using System;
using System.Windows.Forms;

namespace HDHR_VCR
{
    /// <summary>
    /// One tuner of one device. Its status text comes from the device through HDHRCommand.
    /// </summary>
    public class tuner : HDHRCommand
    {
        /// <summary>
        /// holds the base10 tuner id, dual tuner devices may have four diffferent ids
        /// </summary>
        public long tunerID;
        /// <summary>
        /// string representation of device id
        /// </summary>
        public string deviceID;
        /// <summary>
        /// integer representation of tuner number
        /// </summary>
        public int tunerNum;
        /// <summary>
        /// holds a simple message stating whether this tuner is free or used by some program
        /// </summary>
        public string status;
        //holds a reference to the last time this tuner was used. a 'lock' operation counts as usage
        public DateTime lastSelected;

        public ListViewItem displayItem;

        /// <summary>
        /// Constructor to create a tuner object for one tuner of a device
        /// </summary>
        /// <param name="parentFormToSet">main form object that created this tuner list</param>
        /// <param name="deviceIDToSet">device id of the device holding this tuner</param>
        /// <param name="tunerNumToSet">number of this tuner on the device</param>
        public tuner(mainForm parentFormToSet, string deviceIDToSet, int tunerNumToSet)
        {
            parentForm = parentFormToSet;
            //set last used date to now
            lastSelected = DateTime.Now;
            //set the id we found
            tunerID = -1;
            //set the tuner number we found
            tunerNum = tunerNumToSet;
            //set device id
            deviceID = deviceIDToSet;
            //create display label to show up in debug window
            displayItem = new ListViewItem(deviceID + " #" + tunerNum);
            // Lets list view code get back to the tuner from a row.
            displayItem.Tag = this;
            // Lets the status cell be styled apart from the name cell.
            displayItem.UseItemStyleForSubItems = false;
            // Status is read before the subitem is added because updateDisplay writes SubItems[1].
            // This runs a device command, so construction waits on the device.
            getStatus();
            displayItem.SubItems.Add(status);
        }

        public string getStatus()
        {
           status = executeHDHRCommandWithResult(deviceID + " get /tuner" + tunerNum + "/status");
            return status;
        }
        public void free()
        {
            // Release the tuner, then re-read its status so the row shows what the device reports
            // rather than an assumed state.
            executeHDHRCommand(deviceID + " set /tuner" + tunerNum + "/channel none");
            getStatus();
            updateDisplay();
        }

        public void updateDisplay()
        {
            displayItem.SubItems[1].Text = status;
        }
    }
}
