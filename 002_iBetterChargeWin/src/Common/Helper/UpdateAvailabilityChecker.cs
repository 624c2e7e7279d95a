namespace Common.Helper
{
    internal static class UpdateAvailabilityChecker
    {
        /// <summary>
        /// Opens the address in the user's browser.
        /// </summary>
        public static void OpenLink(string url)
        {
            Common.Helper.SoftwareHelper.StartSoftware(url);
        }
    }
}
