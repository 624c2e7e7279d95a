using System;
using System.IO;
using Common;

namespace iBetterChargeWin
{
    /// <summary>
    /// Appends dated lines to iBetterChargeWin.log in the work folder. Logging never throws: a line
    /// that cannot be written is dropped.
    /// </summary>
    public static class Logger
    {
        private static readonly object s_Lock = new object();

        public static void Log(string message)
        {
            lock (s_Lock)
            {
                try
                {
                    File.AppendAllText(WorkDirHelper.GetFullPath("iBetterChargeWin.log"), String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
                }
                catch
                {
                }
            }
        }

        public static void Log(ExceptionProperties properties)
        {
            Log(properties.ToString());
        }
    }
}
