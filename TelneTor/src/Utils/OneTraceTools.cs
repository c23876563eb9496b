/*
 * Declares the managed entry points into the native OneTraceBridging.dll library, and each static
 * method forwards its call to the export named in its EntryPoint using the Cdecl convention.
 * String arguments are marshalled as null-terminated UTF-16 pointers, so the native side must
 * accept wide-character strings. The class holds no state, and it neither checks nor enforces any
 * order among the create, start, destroy and send calls. A missing DLL or export shows up only
 * when a method is first called, as a DllNotFoundException or an EntryPointNotFoundException.
 */
using System.Management;
using System.Runtime.InteropServices;
using ToolManager;

namespace TelneTor.Utils
{
    class OneTraceTools
    {
        [DllImport("OneTraceBridging.dll", EntryPoint = "CreateTheTrackReal", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CreateTheTrackReal([MarshalAs(UnmanagedType.LPWStr)] string version);

        [DllImport("OneTraceBridging.dll", EntryPoint = "StartOneTrackServiceReal", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartOneTrackServiceReal();

        [DllImport("OneTraceBridging.dll", EntryPoint = "DestroyOneTrackReal", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyOneTrackReal();

        /// <summary>
        /// The three strings are passed by position, so name, value and eventName must follow the
        /// native parameter order.
        /// </summary>
        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEvent", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEvent([MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value, [MarshalAs(UnmanagedType.LPWStr)] string eventName);

        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventExpose", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventExpose([MarshalAs(UnmanagedType.LPWStr)] string tip);

        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventByName", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventByName([MarshalAs(UnmanagedType.LPWStr)] string tip, [MarshalAs(UnmanagedType.LPWStr)] string eventName);

        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventClick", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventClick([MarshalAs(UnmanagedType.LPWStr)] string tip, [MarshalAs(UnmanagedType.LPWStr)] string click);

        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventConnect([MarshalAs(UnmanagedType.LPWStr)] string tip, [MarshalAs(UnmanagedType.LPWStr)] string connect);

        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventMigrate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventMigrate([MarshalAs(UnmanagedType.LPWStr)] string apps, [MarshalAs(UnmanagedType.LPWStr)] string sys, [MarshalAs(UnmanagedType.LPWStr)] string dev);

        /// <summary>
        /// The parameter types must match the native export exactly: size is a 64-bit long while
        /// the other counts are 32-bit ints, so a native signature that differs would misread the
        /// arguments.
        /// </summary>
        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventFinish", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventFinish(int duration, int fileCount, int appCount, int sysCount, long size, int failFile, int failApp, int failSys, [MarshalAs(UnmanagedType.LPWStr)] string model);

        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventChoose", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventChoose([MarshalAs(UnmanagedType.LPWStr)] string choose, [MarshalAs(UnmanagedType.LPWStr)] string chooseAf);

        /// <summary>
        /// Takes no arguments, so nothing is marshalled.
        /// </summary>
        [DllImport("OneTraceBridging.dll", EntryPoint = "SendEventCancelMig", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendEventCancelMig();
    }
}
