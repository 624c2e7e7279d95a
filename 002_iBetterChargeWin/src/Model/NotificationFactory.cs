using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Xml.XPath;
using System.Xml.Serialization;

using Common.Core;

using iBetterChargeWin.UI;


namespace iBetterChargeWin.Model
{
    public static class NotificationFactory
    {
        private static readonly List<string> s_Title = new List<string> {
            "iBetterCharge",
            "Hi",
            "Latest status",
        };
        private static readonly Dictionary<int, List<string>> s_Descriptions = new Dictionary<int, List<string>> {
            { 5, new List<string>{
                "Almost there",
                "Nearing Completion",
                "iPod battery charging is in final phase...",
                "Shortly finalizing charge..."
            }},
            { 10, new List<string>{
                "Battery charge is 10%",
                "Charge buffer ready",
                "Battery buffer loaded",
                "Initial battery charging loaded"
            }},
            { 20, new List<string>{
                "iPod battery charging has reached 20%",
                "iPod just passed 20% charge",
                "20% charge done on iPod",
                "iPod has reached 20% charge"
            }},
            { 50, new List<string>{
                "Hey well done, iPod charge is at 50%",
                "Half way there, charging iPod has reached half",
                "Your battery charging is at 50%, Half way",
                "Nice iPod charging process it at halfway"
            }},
            { 100, new List<string>{
                "iPod charging is at 100%",
                "iPod is fully charged, can't charge any more",
                "iPod has 100% charge, battery charging device no longer needed",
                "Fully charged now, iPod at 100%"
            }}
        };
        public static Popup ConstructPopup(string deviceName, bool fullyCharged, ushort capacity)
        {
            var popup = new Popup(fullyCharged, deviceName, string.Empty);

            var rand = new Random();
            ushort randIndex = (ushort)rand.Next(0, 4); // Random description to display

            if (fullyCharged)
                popup.Description = String.Format(s_Descriptions[100][randIndex], 100);
            else
                popup.Description = String.Format(s_Descriptions[s_Descriptions.Keys.Where(k => k <= capacity).Max()][randIndex], capacity);

            return popup;
        }

        /// <summary>
        /// The charge level whose descriptions ConstructPopup picks for capacity; 0 below the lowest.
        /// </summary>
        public static int GetDescriptionLevel(int capacity)
        {
            return s_Descriptions.Keys.Where(k => k <= capacity).DefaultIfEmpty(0).Max();
        }

        public static TweetPopup ConstructTweetPopup(string deviceName)
        {
            return new TweetPopup(deviceName);
        }

        public static string Tweet()
        {
            var rand = new Random();
            ushort randIndex = (ushort)rand.Next(0, 3); // Random title to display
            return String.Format("iBetterCharge {0}", s_Title[randIndex]);
        }
    }
}
