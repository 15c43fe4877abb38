#!/bin/sh
# Stand-in for the registry entries that Windows and the tuner device's installer provide, written
# into Mono's own registry (LocalMachine under /etc/mono/registry, CurrentUser under
# ~/.mono/registry) with the csharp shell of mono-complete:
#   HKLM\Software\Silicondust\HDHomeRun  InstallDir = the stand-in tool's folder (bin/), with a
#                                         trailing separator
#   HKCU\Software\Microsoft\Windows\CurrentVersion\Run  (the key the Start With Windows option uses)
# Usage: sh stubs/setup-registry.sh [folder of hdhomerun_config.exe]
set -e
toolDir="$(cd "${1:-$(dirname "$0")/../bin}" && pwd)/"
csharp -e "
using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\\Silicondust\\HDHomeRun\")) key.SetValue(\"InstallDir\", \"$toolDir\");
Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\Microsoft\\Windows\\CurrentVersion\\Run\").Close();
print(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@\"Software\\Silicondust\\HDHomeRun\").GetValue(\"InstallDir\"));"
