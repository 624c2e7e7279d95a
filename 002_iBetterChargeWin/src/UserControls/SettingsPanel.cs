namespace iBetterChargeWin.UserControls
{
    /// <summary>
    /// The page of the Settings tab.
    /// </summary>
    public sealed class SettingsPanel : ContentPanelBase
    {
    }
}
