namespace iBetterChargeWin
{
    /// <summary>
    /// Analytics names of a click on the commercial popup.
    /// </summary>
    internal static class DefinicoesSingleton
    {
        public const string EventCategory = Common.EventCategory.CommercialEvents;

        public const string EventAction = "CommercialPopup";

        public const string EventSource = "Clicked";
    }
}
