using System;
using System.Management;
using System.Runtime.InteropServices;

namespace ToolManager
{
    /// <summary>
    /// Facts about this computer read through WMI, and the keep-awake switch.
    /// </summary>
    public static class Bios
    {
        private static string model = null;

        /// <summary>
        /// The model name (Win32_ComputerSystem.Model), or the computer's name when WMI can't
        /// tell it.
        /// </summary>
        public static string Model
        {
            get
            {
                if (model == null)
                {
                    model = ReadWmi("Win32_ComputerSystem", "Model");
                    if (model == "") model = Environment.MachineName;
                }
                return model;
            }
        }

        public static string GetSerialNumber()
        {
            return ReadWmi("Win32_BIOS", "SerialNumber");
        }

        private static string ReadWmi(string table, string key)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + key + " FROM " + table))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        return mo[key]?.ToString().Trim() ?? "";
                    }
                }
            }
            catch (Exception e)
            {
                Logcat.Log("ReadWmi " + table + " " + e.Message);
            }
            return "";
        }

        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// true keeps the computer from sleeping, false lets it sleep again.
        /// </summary>
        public static void SleepControl(bool keepAwake)
        {
            try
            {
                SetThreadExecutionState(keepAwake ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
            }
            catch (Exception e)
            {
                Logcat.Log("SleepControl " + e.Message);
            }
        }
    }
}
