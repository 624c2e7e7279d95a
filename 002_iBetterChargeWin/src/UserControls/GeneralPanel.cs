namespace iBetterChargeWin.UserControls
{
    /// <summary>
    /// The page of the General tab.
    /// </summary>
    public sealed class GeneralPanel : ContentPanelBase
    {
    }
}
