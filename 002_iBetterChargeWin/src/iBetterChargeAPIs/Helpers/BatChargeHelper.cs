using System.IO;
using Common;

namespace iBetterChargeAPIs.Helpers
{
    public static class BatChargeHelper
    {
        /// <summary>
        /// The batch file that TweetPopup starts, in the work folder.
        /// </summary>
        public static string BatFileLocation
        {
            get { return Path.Combine(WorkDirHelper.WorkDirectoryPath, "iBetterCharge.bat"); }
        }
    }
}
