/*
 * Gives the update framework its release and beta manifest addresses and the version to compare
 * against. The compared version starts from the app's global Version and can be replaced through
 * SetCurrentVersion. CurrentProgramVersion separately reports this assembly's own version.
 */
namespace iBetterChargeWin.Updates
{
    public sealed class iBetterChargeWinUpdateChecker : UpdateCheckerBase
    {
        /// <summary>
        /// This is read from Globals.Version once, each time a checker is constructed. Later
        /// changes to the global value are not seen unless SetCurrentVersion is called.
        /// </summary>
        private System.Version _thisMacVersion = iBetterChargeAPIs.Helpers.Globals.Version;

        private static System.Version _thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        public override string CheckUpdateString { get { return "http://updates.example/update/ibetterchargewin.txt"; } }

        public override string CheckBetaUpdateString { get { return "http://updates.example/update/ibetterchargewin_beta.txt"; } }

        public static System.Version CurrentProgramVersion { get { return _thisVersion; } }

        public override System.Version GetCurrentVersion() { return _thisMacVersion; }

        public void SetCurrentVersion(System.Version version) { _thisMacVersion = version; }


        /// <summary>
        /// This checker offers no database version check, so callers must not route one through it.
        /// </summary>
        public override bool CheckDatabaseVersionIsNewer(System.Version version)
        {
            throw new System.NotSupportedException();
        }
    }
}
