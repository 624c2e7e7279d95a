using System;
using System.IO;
using Common;

namespace iBetterChargeWin.Updates
{
    public abstract class UpdateCheckerBase
    {
        public abstract string CheckUpdateString { get; }

        public abstract string CheckBetaUpdateString { get; }

        public abstract Version GetCurrentVersion();

        public abstract bool CheckDatabaseVersionIsNewer(Version version);

        /// <summary>
        /// Reads the update file: its lines are the newest version, the address of its installer
        /// and that installer's signature in base64. Returns those lines when the version is newer
        /// than GetCurrentVersion, else null.
        /// </summary>
        public string[] CheckForUpdate(bool beta)
        {
            using (StreamReader reader = HttpUtil.In(beta ? this.CheckBetaUpdateString : this.CheckUpdateString))
            {
                string[] lines = reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return new Version(lines[0].Trim()) > this.GetCurrentVersion() ? lines : null;
            }
        }
    }
}
