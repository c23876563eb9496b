/*
 * Mirrors the OneTraceTools methods with the same names and parameter lists but with empty managed
 * bodies, so each call returns at once with no effect and loads no native library. Because the
 * signatures match, a caller can switch between the two classes by changing only the class name.
 */
using System.Management;
using System.Runtime.InteropServices;
using ToolManager;

namespace TelneTor.Utils
{
    class OneTraceToolsEx
    {
        /// <summary>
        /// Accepts null or any version string without checking it.
        /// </summary>
        public static void CreateTheTrackReal([MarshalAs(UnmanagedType.LPWStr)] string version)
        {
        }

        public static void StartOneTrackServiceReal()
        {
        }

        public static void DestroyOneTrackReal()
        {
        }
        public static void SendEvent([MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value, [MarshalAs(UnmanagedType.LPWStr)] string eventName)
        {
        }

        public static void SendEventExpose([MarshalAs(UnmanagedType.LPWStr)] string tip)
        {
        }
        public static void SendEventByName([MarshalAs(UnmanagedType.LPWStr)] string tip, [MarshalAs(UnmanagedType.LPWStr)] string eventName)
        {
        }

        public static void SendEventClick([MarshalAs(UnmanagedType.LPWStr)] string tip, [MarshalAs(UnmanagedType.LPWStr)] string click)
        {
        }
        public static void SendEventConnect([MarshalAs(UnmanagedType.LPWStr)] string tip, [MarshalAs(UnmanagedType.LPWStr)] string connect)
        {
        }
        public static void SendEventMigrate([MarshalAs(UnmanagedType.LPWStr)] string apps, [MarshalAs(UnmanagedType.LPWStr)] string sys, [MarshalAs(UnmanagedType.LPWStr)] string dev)
        {
        }
        /// <summary>
        /// The MarshalAs attributes take effect only when arguments cross into native code, and
        /// these calls stay managed, so here the attributes change nothing.
        /// </summary>
        public static void SendEventFinish(int duration, int fileCount, int appCount, int sysCount, long size, int failFile, int failApp, int failSys, [MarshalAs(UnmanagedType.LPWStr)] string model)
        {
        }
        public static void SendEventChoose([MarshalAs(UnmanagedType.LPWStr)] string choose, [MarshalAs(UnmanagedType.LPWStr)] string chooseAf)
        {
        }

        public static void SendEventCancelMig()
        {
        }
    }
}
