/*
 * Locates the shared working folder CommonApplicationData\iBetterChargeWin\iBetterChargeWin,
 * computing the path once in the static constructor. That constructor also tries to create the
 * folder and ignores any failure, and later calls can still create it on demand. The helpers
 * report problems as null or false instead of throwing, so callers must check those results.
 */
using System;
using System.IO;

namespace Common
{
    public sealed class WorkDirHelper
    {
        private static string m_WorkDirectoryPath;

        static WorkDirHelper()
        {
            var winpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("iBetterChargeWin", "iBetterChargeWin"));
            m_WorkDirectoryPath = winpath;
            if (!Directory.Exists(m_WorkDirectoryPath))
            {
                try
                {
                    DirectoryInfo d = Directory.CreateDirectory(winpath);
                }
                catch
                {

                }
            }
        }

        public static string WorkDirectoryPath
        {
            get
            {
                return WorkDirHelper.m_WorkDirectoryPath;
            }
        }

        public static DirectoryInfo GetWorkDirectory(bool tryCreateIfNotExists = true)
        {
            return TryGetFullPath(m_WorkDirectoryPath, tryCreateIfNotExists);
        }

        public static DirectoryInfo GetSubDirectory(string relativePath, bool tryCreateIfNotExists = true)
        {
            return TryGetFullPath(WorkDirHelper.GetFullPath(relativePath), tryCreateIfNotExists);
        }

        /// <summary>
        /// Returns the folder if it exists and creates it when asked. It returns null when the
        /// folder is missing and creation is off, or when any step throws, such as for an invalid
        /// path or denied access.
        /// </summary>
        private static DirectoryInfo TryGetFullPath(string fullPath, bool tryCreateIfNotExists)
        {
            DirectoryInfo di;

            try
            {
                di = new DirectoryInfo(fullPath);
                if (di.Exists)
                {
                    return di;
                }

                if (tryCreateIfNotExists)
                {
                    di.Create();
                    return di;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static bool WorkDirectoryExists(bool tryCreateIfNotExists = true)
        {
            try
            {
                if (Directory.Exists(m_WorkDirectoryPath))
                {
                    return true;
                }

                if (tryCreateIfNotExists)
                {
                    DirectoryInfo di = Directory.CreateDirectory(m_WorkDirectoryPath);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Path.Combine returns relativePath unchanged when it is rooted. For example, "logs" gives
        /// the work folder plus \logs, but "C:\logs" gives just "C:\logs", which lies outside the
        /// work folder.
        /// </summary>
        public static string GetFullPath(string relativePath)
        {
            return System.IO.Path.Combine(m_WorkDirectoryPath, relativePath);
        }
    }
}
