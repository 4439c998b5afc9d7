using System;
using Microsoft.Win32;

namespace MediaPlayerControl {
    internal static class RegistryInfo {

        /// <summary>
        /// Returns the folder of Windows Media Player, read from the Path value of its App Paths
        /// entry with environment variables expanded, or an empty string when it is not installed
        /// or the key can't be read.
        /// </summary>
        public static string CheckWindowsMediaPlayerInstalled() {
            try {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wmplayer.exe")) {
                    string path = key == null ? null : key.GetValue("Path") as string;
                    if (String.IsNullOrEmpty(path))
                        return String.Empty;
                    return Environment.ExpandEnvironmentVariables(path);
                }
            }
            catch (Exception) {
                return String.Empty;
            }
        }
    }
}
