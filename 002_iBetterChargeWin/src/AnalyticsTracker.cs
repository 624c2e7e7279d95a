using System.Collections.Generic;
using GoogleAnalytics.Tracker;

namespace iBetterChargeWin
{
    /// <summary>
    /// Queues analytics events and hands them to the analytics service on Flush.
    /// </summary>
    public sealed class AnalyticsTracker
    {
        private readonly TrackerSettings m_Settings;
        private readonly Queue<AnalyticsEvent> m_Queue = new Queue<AnalyticsEvent>();

        public AnalyticsTracker(TrackerSettings settings)
        {
            this.m_Settings = settings;
        }

        /// <summary>
        /// Queues the event; false, and nothing queued, while the software is opted out.
        /// </summary>
        public bool TrackEvent(AnalyticsEvent analyticsEvent)
        {
            if (AnalyticsEvents.Instance.IsOptedOut)
                return false;

            lock (this.m_Queue)
                this.m_Queue.Enqueue(analyticsEvent);
            return true;
        }

        /// <summary>
        /// Sends the queued events in order. An event the service refuses stays queued, and the
        /// result is false.
        /// </summary>
        public bool Flush()
        {
            lock (this.m_Queue)
            {
                while (this.m_Queue.Count > 0)
                {
                    if (!AnalyticsEvents.Instance.Send(this.m_Settings.TrackingId, this.m_Settings.ApplicationName, this.m_Queue.Peek().ToString()))
                        return false;
                    this.m_Queue.Dequeue();
                }
            }
            return true;
        }
    }
}
