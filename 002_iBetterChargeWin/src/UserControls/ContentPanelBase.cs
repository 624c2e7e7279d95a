using System.Windows.Controls;

namespace iBetterChargeWin.UserControls
{
    /// <summary>
    /// A page of MainContent; alone it is the empty page shown before the first tab.
    /// </summary>
    public class ContentPanelBase : ContentControl
    {
    }
}
