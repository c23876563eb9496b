using System;
using System.Diagnostics;

namespace WlanManager
{
    /// <summary>
    /// Reads the current Wi-Fi name by running netsh.exe and parsing its text output, so it depends
    /// on Windows and on the English "SSID" label in that output.
    /// </summary>
    public class WlanNetsh
    {
        // Function which uses netsh.exe to get the name of the Wi-Fi which the device is connected to.
        // Returns: Wi-Fi name
        public string getSSID()
        {

            // startinfo tells the Process how to start -> use the netsh.exe tool to show info about the Wi-Fi adapter(s).
            ProcessStartInfo startinfo = new ProcessStartInfo
            {
                FileName = "netsh.exe",
                Arguments = "wlan show interfaces",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            // UseShellExecute must stay false, because RedirectStandardOutput only works without
            // the shell.
            Process process = new Process { StartInfo = startinfo };
            // The output is read before anything else; ReadToEnd blocks until netsh closes its
            // output.
            process.Start();

            // Get all Wi-Fi interface info as string
            string result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Dispose();

            // Check if result contains 'SSID' -> then we are connected to a Wi-Fi network.
            if (result.Contains("SSID"))
            {
                // Cut away all other data of Wi-Fi adapter(s)
                string resultSubstring = result.Substring(result.IndexOf("SSID"));
                // Remove all data until the first ':'
                resultSubstring = resultSubstring.Substring(resultSubstring.IndexOf(":"));
                // Cut away all other data of network like BSSID. Remove first ':' and space, and keep
                // the rest of the line, or of the text when no newline follows
                int lineEnd = resultSubstring.IndexOf("\n");
                resultSubstring = (lineEnd < 0 ? resultSubstring.Substring(2) : resultSubstring.Substring(2, lineEnd - 2)).Trim();

                // This is the value after the first "SSID" label, so it relies on the SSID line
                // coming before the BSSID line.
                return resultSubstring;
            }
            // If netsh.exe did not result any SSID, device is not connected to any Wi-Fi network.
            else
                return "No WIFI";
        }
    }
}
