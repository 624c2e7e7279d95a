using GoogleAnalytics.Tracker;

namespace iBetterChargeWin
{
    /// <summary>
    /// Where the program's parts reach analytics: the tracker App.OnStartup creates, enabled
    /// unless the software opted out (App.RegisterEvents reads that from the registry).
    /// </summary>
    public sealed class AnalyticsService
    {
        private static readonly AnalyticsService s_Current = new AnalyticsService();

        public static AnalyticsService Current
        {
            get { return s_Current; }
        }

        public bool IsEnabled
        {
            get { return !AnalyticsEvents.Instance.IsOptedOut && this.Tracker != null; }
        }

        public AnalyticsTracker Tracker
        {
            get { return App.CurrentApp.CurrentTracker; }
        }
    }
}
