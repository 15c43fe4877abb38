using System.Linq;
using Xunit;

namespace HDHR_VCR.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsTheStandInTuners()
        {
            UI.Run(() =>
            {
                using (RunningProgram program = new RunningProgram())
                {
                    string[] rows = program.Tuners.Items.Cast<System.Windows.Forms.ListViewItem>()
                        .Select(row => row.Text + " " + row.SubItems[1].Text).ToArray();
                    Assert.Equal(new[] {
                        "1010CAFE #0 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0",
                        "1010CAFE #1 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0",
                        "1020BEEF #0 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0",
                        "1020BEEF #1 ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0" }, rows);
                    Assert.True(UI.WaitFor(() => UI.Get<System.Windows.Forms.Label>(program.form, "freeSpace").Text.Contains(" GB left on") &&
                        !UI.Get<System.Windows.Forms.Label>(program.form, "freeSpace").Text.StartsWith("?")));
                }
            });
        }
    }
}
