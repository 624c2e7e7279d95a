// Stand-in for the Google Analytics tracker library (GoogleAnalytics.Tracker) and the analytics
// web service it reports to. No network: it keeps what it is sent, in order, unless the software
// has opted out.
using System.Collections.Generic;

namespace GoogleAnalytics.Tracker
{
    public sealed class AnalyticsEvents
    {
        private static readonly AnalyticsEvents s_Instance = new AnalyticsEvents();
        private readonly List<string> m_Received = new List<string>();

        public static AnalyticsEvents Instance
        {
            get { return s_Instance; }
        }

        public bool IsOptedOut { get; private set; }

        /// <summary>
        /// Records an application event by name.
        /// </summary>
        public static void Register(string name)
        {
            s_Instance.Send(null, null, name);
        }

        public void SetSoftwareOptOut(bool optOut)
        {
            this.IsOptedOut = optOut;
        }

        /// <summary>
        /// Keeps the hit for the given tracking id; refused (false) while opted out.
        /// </summary>
        public bool Send(string trackingId, string applicationName, string hit)
        {
            lock (this.m_Received)
            {
                if (this.IsOptedOut)
                    return false;
                this.m_Received.Add(trackingId + " " + applicationName + " " + hit);
                return true;
            }
        }
    }
}
