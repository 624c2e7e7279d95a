/*
 * Tab identifiers; Null is first, so it is the enum's default value.
 */
using System.Windows.Controls;

namespace iBetterChargeWin.UserControls
{
    public enum TabsEnum
    {
        Null, General, Settings, Ignored
    }
}
