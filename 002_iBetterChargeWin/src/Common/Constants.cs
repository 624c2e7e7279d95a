/*
 * Holds fixed product, folder, title and executable name strings as compile-time constants, so
 * every user of them shares one spelling.
 */
namespace Common
{
    public sealed class Constants
    {
        public const string CompanyName = "Dratedex";

        public const string ProductName = "iBetterChargeWin";

        public const string FolderName = "iBetterChargeWin";

        public const string Title = "iBetterChargeWin";

        public const string Executable = "iBetterChargeWin.exe";
    }
}
