using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;


namespace HDHR_VCR
{
    /// <summary>
    /// Class that helpes manage the multi-colum behavior of possilly multi-column listviews
    /// </summary>
    public class ListViewHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr handle, int messg, int wparam, int lparam);//private import for internal use
        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private ListViewHelper() { }
        //method that allows use of double buffer, activeX, and styling methods exposed on extendedsyles
        public static void SetExtendedStyle(Control control, ListViewExtendedStyles exStyle)
        {
            ListViewExtendedStyles styles;
            // Read the current extended styles and write them back with the new bits ORed in, so
            // other bits survive. Reading Handle creates the control's window if needed.
            styles = (ListViewExtendedStyles)SendMessage(control.Handle, (int)ListViewMessages.GetExtendedStyle, 0, 0);
            styles |= exStyle;
            SendMessage(control.Handle, (int)ListViewMessages.SetExtendedStyle, 0, (int)styles);
        }
        //method allowing double buffer at more of a macro level
        public static void EnableDoubleBuffer(Control control)
        {
            ListViewExtendedStyles styles;
            styles = (ListViewExtendedStyles)SendMessage(control.Handle, (int)ListViewMessages.GetExtendedStyle, 0, 0);
            styles |= ListViewExtendedStyles.DoubleBuffer | ListViewExtendedStyles.BorderSelect;
            SendMessage(control.Handle, (int)ListViewMessages.SetExtendedStyle, 0, (int)styles);
        }
        //and explicily turning double buffering OFF
        public static void DisableDoubleBuffer(Control control)
        {
            ListViewExtendedStyles styles;
            styles = (ListViewExtendedStyles)SendMessage(control.Handle, (int)ListViewMessages.GetExtendedStyle, 0, 0);
            // Subtracting the masked value clears the bit only when it is set, so it never borrows
            // from other bits.
            styles -= styles & ListViewExtendedStyles.DoubleBuffer;
            styles -= styles & ListViewExtendedStyles.BorderSelect;
            SendMessage(control.Handle, (int)ListViewMessages.SetExtendedStyle, 0, (int)styles);
        }
    }
}
