using System;
using System.Runtime.InteropServices;

namespace Common
{
    internal static class NativeWindowMessenger
    {
        [DllImport("User32.DLL")]
        public static extern int SendMessage(IntPtr lhwnd, UInt32 msg, int wParam, int lParam);
    }
}
