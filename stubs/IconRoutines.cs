// Stand-in for the outside icon routine Cliver.IconRoutines (credited in the About box): only
// HostIcon, the icon of the running program, which the main window, the event log and the
// settings dialog show.
using System.Drawing;
using System.Windows.Forms;

namespace Cliver
{
    public static class IconRoutines
    {
        public static Icon HostIcon
        {
            get { return Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
        }
    }
}
