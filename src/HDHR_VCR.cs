namespace HDHR_VCR
{
    /// <summary>
    /// This is a value type, so assigning or passing it copies every field and edits to a copy stay
    /// local.
    /// </summary>
    public struct channeUpdateInfo
    {
        //using strings so the null ones can print for now
        public string currentChannel;
        public string currentFrequency;
        public string currentDeviceID;


        //cur stats of the channel
        //added to the str for use: (until changed if need be)
        public string curStrength;
        public string curSnq;
        public string curSeq;
    }

    //enum for the listview message system
    public enum ListViewMessages
    {
        /// <summary>
        /// These values are the Win32 list-view message base and its extended-style messages.
        /// </summary>
        First = 0x1000,
        SetExtendedStyle = (First + 54),
        GetExtendedStyle = (First + 55)
    }

    //the list view extended styles used by ListViewHelper
    [System.Flags]
    public enum ListViewExtendedStyles
    {
        BorderSelect = 0x00008000,
        DoubleBuffer = 0x00010000
    }

    //enums for the schedule class data
    public enum statusTypes
    {
        Waiting,
        Recording,
        Finished
    }

    public enum recurrenceTypes
    {
        OneTimeOnly,
        Daily,
        Weekly,
        Monthly
    }
}
