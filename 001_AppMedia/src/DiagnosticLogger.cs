using System;
using System.Diagnostics;

namespace App.Media {
    /// <summary>
    /// Diagnostic output of the device layer, written to the trace listeners.
    /// </summary>
    internal static class DiagnosticLogger {
        public static void Log(string message, LogLevel level) {
            Trace.WriteLine(string.Concat(DateTime.Now.ToString("s"), " ", level, " ", message));
        }

        public static void WriteDiagnosticMessage(string message) {
            Log(message, LogLevel.Info);
        }

        /// <summary>
        /// Messages meant for debug builds only.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugModeMsgBox(string message) {
            Log(message, LogLevel.Debug);
        }
    }
}
