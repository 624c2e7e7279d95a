using System;
using System.IO;

namespace Common.Helper
{
    public static class SpecialPathHelper
    {
        /// <summary>
        /// The Downloads folder in the user's profile.
        /// </summary>
        public static string UserDownloadsFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"); }
        }
    }
}
