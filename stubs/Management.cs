// Stand-in for WMI (System.Management), which Mono does not run: the searcher answers the two
// Win32_Volume FreeSpace queries of the main window from the machine's mounted drives.
//   ... where driveLetter='X:'        the drive whose mount point fits those two characters
//   ... where DeviceID LIKE'%path%'   the drive holding that path
// The longest mount point that fits wins, so a folder on its own mount is not counted as root's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match driveLetter = Regex.Match(query, @"driveLetter\s*=\s*'((?:\\'|[^'])*)'", RegexOptions.IgnoreCase);
            Match deviceID = Regex.Match(query, @"DeviceID\s+LIKE\s*'%((?:\\'|[^'])*)%'", RegexOptions.IgnoreCase);
            IEnumerable<DriveInfo> drives = DriveInfo.GetDrives().Where(d => d.IsReady && d.TotalSize > 0);
            if (driveLetter.Success)
            {
                string letter = driveLetter.Groups[1].Value.Replace("\\'", "'");
                drives = drives.Where(d => d.Name.StartsWith(letter, StringComparison.OrdinalIgnoreCase) ||
                    letter.StartsWith(d.Name, StringComparison.OrdinalIgnoreCase));
            }
            else if (deviceID.Success)
            {
                string path = deviceID.Groups[1].Value.Replace("\\'", "'");
                drives = drives.Where(d => path.StartsWith(d.Name, StringComparison.Ordinal));
            }
            else
            {
                drives = Enumerable.Empty<DriveInfo>();
            }
            ManagementObjectCollection found = new ManagementObjectCollection();
            DriveInfo best = drives.OrderByDescending(d => d.Name.Length).FirstOrDefault();
            if (best != null)
                found.objects.Add(new ManagementObject((ulong)best.AvailableFreeSpace));
            return found;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        internal List<ManagementObject> objects = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private ulong freeSpace;

        internal ManagementObject(ulong freeSpaceToSet)
        {
            freeSpace = freeSpaceToSet;
        }

        public object this[string propertyName]
        {
            get { return propertyName == "FreeSpace" ? (object)freeSpace : null; }
        }
    }
}
