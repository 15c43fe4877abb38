/*
 * Runs the Windows Forms app as a single instance, using a system-wide named mutex to decide
 * whether this process is the first. The first instance sets its working directory to the
 * executable's folder and runs mainForm, which holds the mutex. A later launch joins its
 * command-line arguments with spaces and writes them through a named pipe to the running instance,
 * then exits.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.IO.Pipes;

namespace HDHR_VCR
{
    static class Program
    {
        [DllImport("user32.dll")]
        internal static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main()
        {
            //Check for Vista or later, to decide whether to enable font-size scaling or not
            if (Environment.OSVersion.Version.Major >= 6) SetProcessDPIAware();

            bool aIsNewInstance = false;
            Mutex aMutex = null;

            try
            {
                // The out flag is true only when this call creates the mutex, and the Global
                // prefix makes the name visible across sessions.
                aMutex = new Mutex(true, @"Global\HDHR-VCR.ht8x3lRLETYauOHMIJHFg06m", out aIsNewInstance);
            }
            catch (Exception)
            {
                //Assume a failure means it's already running
                aIsNewInstance = false;
            }

            if (aIsNewInstance)
            {
                // Relative file paths then resolve next to the executable, whatever folder the app
                // was started from.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Handing the mutex to the form keeps it referenced and owned for the app's
                // lifetime.
                Application.Run(new mainForm() { ourMutex = aMutex });
            }
            else
            {
                //Send command line args to existing instance

                //Build commands
                string aCommand = "";
                string[] aArgs = Environment.GetCommandLineArgs();
                // Index 0 is the executable path, so it is skipped; for arguments a and b this
                // builds "a b " before the Trim.
                for (int i = 1; i < aArgs.Length; i++)
                {
                    aCommand = aCommand + aArgs[i] + " ";
                }
                aCommand = aCommand.Trim();

                //Send commands to running instance
                NamedPipeClientStream aClientStream = new NamedPipeClientStream(".", "HDHR-VCR.CommPipe.ht8x3lRLETYauOHMIJHFg06m", PipeDirection.Out);
                try
                {
                    // Waits up to 65000 ms for the pipe server; a timeout or failure falls to the
                    // message box, which shows the unsent command.
                    aClientStream.Connect(65000);
                    StreamWriter aCommPipeWriter = new StreamWriter(aClientStream);
                    aCommPipeWriter.Write(aCommand);
                    aCommPipeWriter.Flush();
                    aCommPipeWriter.Close();
                }
                catch (Exception)
                {
                    MessageBox.Show("ERROR: Tried to send the message below to the already running instance of HDHR-VCR, but could not." + Environment.NewLine + Environment.NewLine + aCommand);
                }
                aClientStream.Close();
            }

        }
    }
}
