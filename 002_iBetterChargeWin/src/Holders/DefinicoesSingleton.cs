namespace Holders
{
    /// <summary>
    /// Analytics names of a click on the commercial popup.
    /// </summary>
    internal static class DefinicoesSingleton
    {
        public const string EventCategory = iBetterChargeWin.Common1.EventCategory.CommercialEvents;

        public const string EventAction = "CommercialPopup";

        public const string EventSource = "Clicked";
    }
}
