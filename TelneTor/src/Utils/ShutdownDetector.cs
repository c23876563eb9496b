/*
 * Watches WMI for Win32_ComputerShutdownEvent from the moment it is constructed. When an event
 * arrives, it logs it, runs the callback given to the constructor and then stops the watcher so
 * that no later event reaches the callback.
 */
using System.Management;
using System.Runtime.InteropServices;
using ToolManager;

namespace TelneTor.Utils
{
    class ShutdownDetector
    {
        private ManagementEventWatcher watcher;
        private DoSomeThingBeforeShut DoFunc;
        public delegate void DoSomeThingBeforeShut();
        [DllImport("kernel32.dll", EntryPoint = "SetProcessShutdownParameters", SetLastError = true)]
        private static extern bool SetProcessShutdownParameters(int dwLevel, uint dwFlags);
        public ShutdownDetector(DoSomeThingBeforeShut func)
        {
            DoFunc=func;
            // WMI raises this event when the computer begins to shut down.
            string query = "SELECT * FROM Win32_ComputerShutdownEvent";
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += new EventArrivedEventHandler(OnShutdownEvent);
            watcher.Start();
        }

        private void OnShutdownEvent(object sender, EventArrivedEventArgs e)
        {
            // 处理系统关机事件
            Logcat.WriteLine("System shutdown detected.");
            // The callback runs before Stop, so if it throws, the watcher is left running.
            this.DoFunc();
            watcher.Stop();
        }
    }
}
