using System;
using System.Diagnostics;

namespace HDHR_VCR
{
    /// <summary>
    /// Runs the device's command-line tool (hdhomerun_config) at the path the settings hold.
    /// Tuners and recordings extend it; the main form keeps one for device-wide calls.
    /// </summary>
    public class HDHRCommand
    {
        public mainForm parentForm;

        /// <summary>
        /// starts the tool with the given arguments, without a window, its output redirected
        /// </summary>
        /// <param name="args">the tool's arguments, e.g. 'discover'</param>
        /// <returns>the running tool</returns>
        protected Process startHDHRCommand(string args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(parentForm.currentSettings.getHDHRPath(), args);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            return Process.Start(startInfo);
        }

        /// <summary>
        /// runs the tool and returns what it printed, trimmed. A tool that cannot be run gives a
        /// line starting with 'ERROR:', and the reason goes to the event log.
        /// </summary>
        public string executeHDHRCommandWithResult(string args)
        {
            try
            {
                using (Process command = startHDHRCommand(args))
                {
                    string output = command.StandardOutput.ReadToEnd();
                    command.WaitForExit();
                    return output.Trim();
                }
            }
            catch (Exception e)
            {
                parentForm.debugLog.add("ERROR: Could not run hdhomerun_config (" + args + "): " + e.Message);
                return "ERROR: could not run hdhomerun_config";
            }
        }

        /// <summary>
        /// runs the tool and waits for it to finish
        /// </summary>
        public void executeHDHRCommand(string args)
        {
            executeHDHRCommandWithResult(args);
        }
    }
}
