/*
 * Tells the update framework to save the download under a fixed name in the user's Downloads
 * folder. It runs that file with a silent argument and hands over UpdatePublicKey as the key
 * provider.
 */
namespace iBetterChargeWin.Updates
{
    public sealed class iBetterChargeWinUpdateInstaller : UpdateInstallerBase
    {
        public override string PathToSave { get { return Common.Helper.SpecialPathHelper.UserDownloadsFolder; } }

        public override string FileNameToSave { get { return "iBetterChargeWinUpdate.exe"; } }

        public override void InstallSoftware(string path)
        {
            // Process.Start returns without waiting for the installer to finish.
            System.Diagnostics.Process.Start(path, "/silent");
        }

        /// <summary>
        /// A new key provider is created on every access.
        /// </summary>
        public override PublicKeyProviderBase PublicKey { get { return new UpdatePublicKey(); } }
    }
}
