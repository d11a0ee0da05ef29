using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace SafeCP.Core
{
    /// <summary>
    /// Windows' automount mounts every new volume, and so may write to a disk being recovered.
    /// </summary>
    internal static class AutomountHelper
    {
        /// <summary>
        /// The mount manager keeps NoAutoMount = 1 while automount is off; without the value it is
        /// on. Null when the setting cannot be read.
        /// </summary>
        public static bool? IsAutomountEnabled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\mountmgr"))
                {
                    return Convert.ToInt32(key.GetValue("NoAutoMount", 0)) == 0;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void EnableAutomount(bool enable)
        {
            var startInfo = new ProcessStartInfo("mountvol", enable ? "/E" : "/N")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
