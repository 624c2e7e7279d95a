using System;
using System.Runtime.InteropServices;

namespace Common.WinInterop {
    /// <summary>
    /// Loads a native library and finds its exports, on every platform .NET runs on.
    /// </summary>
    public static class NativeMethods {
        /// <summary>
        /// IntPtr.Zero when the library cannot be loaded.
        /// </summary>
        public static IntPtr LoadLibrary(string fileName) {
            IntPtr module;
            if (NativeLibrary.TryLoad(fileName, typeof(NativeMethods).Assembly, null, out module))
                return module;
            return IntPtr.Zero;
        }

        /// <summary>
        /// IntPtr.Zero when the module has no export of that name.
        /// </summary>
        public static IntPtr GetProcAddress(IntPtr module, string procName) {
            IntPtr address;
            if (NativeLibrary.TryGetExport(module, procName, out address))
                return address;
            return IntPtr.Zero;
        }
    }
}
