using System.Diagnostics;

namespace Common.Helper
{
    public static class SoftwareHelper
    {
        /// <summary>
        /// Opens a program, document or address the way the Windows shell does.
        /// </summary>
        public static void StartSoftware(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
