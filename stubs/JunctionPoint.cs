// Stand-in for the outside junction helper Monitor.Core.Utilities.JunctionPoint: only GetTarget,
// which the free-space query uses to follow a link on the way to the capture folder. Here a
// junction is a symbolic link, read with the C library's readlink.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Monitor.Core.Utilities
{
    public static class JunctionPoint
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// the full path the link at the given path points at
        /// </summary>
        public static string GetTarget(string junctionPoint)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(junctionPoint, buffer, buffer.Length);
            if (length < 0)
                throw new IOException("Not a link: " + junctionPoint);
            string target = Encoding.UTF8.GetString(buffer, 0, length);
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(junctionPoint), target));
        }
    }
}
