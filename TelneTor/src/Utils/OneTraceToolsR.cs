/*
 * Declares one parameterless Cdecl entry point into the native OneTrackService.dll library, which
 * is resolved when it is first called.
 */
using System.Runtime.InteropServices;

namespace TelneTor.Utils
{
    class OneTraceToolsR
    {
        [DllImport("OneTrackService.dll", EntryPoint = "StartOneTrackService", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartOneTrackService();
    }
}
