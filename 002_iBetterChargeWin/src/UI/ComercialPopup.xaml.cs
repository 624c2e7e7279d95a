/*
 * Shows a small commercial window near the bottom-right corner of the primary screen, with a
 * message, image and link passed in at construction. Once its content has rendered, a chained
 * animation on mainBorder brings it in, waits, then moves it down and fades it. A left click on
 * the border opens the link, records a click event carrying the popup's Id when analytics is
 * enabled, and then plays only the closing part of the animation.
 */
using Common.Animations;
using Common.Helper;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace iBetterChargeWin.UI
{
    /// <summary>
    /// Interaction logic for ComercialPopup.xaml
    /// </summary>
    public sealed partial class ComercialPopup : Window
    {
        /// <summary>
        /// Registered as dependency properties so they can be bound, and each defaults to an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ComercialPopup), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register("ImagePath", typeof(string), typeof(ComercialPopup), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty LinkProperty = DependencyProperty.Register("Link", typeof(string), typeof(ComercialPopup), new PropertyMetadata(string.Empty));



        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        public string Link
        {
            get { return (string)GetValue(LinkProperty); }
            set { SetValue(LinkProperty, value); }
        }

        /// <summary>
        /// Plain CLR properties, not bindable; Id goes into the click analytics label, and
        /// IsCommercialActive is only stored here.
        /// </summary>
        public uint Id
        {
            get;
            set;
        }

        public uint IsCommercialActive
        {
            get;
            set;
        }

        public ComercialPopup(string message, string imagePath, string link, uint id, uint isCommercialActive)
        {
            InitializeComponent();

            this.Message = message;
            this.ImagePath = imagePath;
            this.Link = link;
            this.Id = id;
            this.IsCommercialActive = isCommercialActive;

            // On a 1920x1080 primary screen, the window's top-left lands at 1535,990, that is 385
            // units from the right edge and 90 from the bottom.
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double screenWidth = SystemParameters.PrimaryScreenWidth;

            this.Left = (screenWidth - 385);
            this.Top = (screenHeight - 90);
        }

        private void popupElement_ContentRendered(object sender, EventArgs e)
        {
            // Queued on the dispatcher so the storyboard starts after the render that raised this
            // event. The chained steps run in sequence: a margin animation to zero, a 15000 wait,
            // a margin animation with a 90 top offset, and then a fade to 0.8.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                Storyboard storyboard = AnimationApplier.Create(mainBorder, this, null, false, HandoffBehavior.SnapshotAndReplace, null).MarginTo(645, 0d, 0d, 0d, 0d, new CubicEase(), FillBehavior.HoldEnd).Wait(15000, FillBehavior.HoldEnd).MarginTo(645, 0d, 90d, 0d, 0d, new CubicEase(), FillBehavior.HoldEnd).FadeTo(235, 0.8, FillBehavior.HoldEnd).Play(null);
            }));
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The link opens before any analytics work. The event label is built from a
            // string-table template filled with Id and Link, and a false return from Flush is only
            // logged.
            UpdateAvailabilityChecker.OpenLink(this.Link);

            if (AnalyticsService.Current.IsEnabled)
            {
                // The timestamp is DateTime.Now as a Windows file time, written as decimal text.
                AnalyticsService.Current.Tracker.TrackEvent(new AnalyticsEvent(DefinicoesSingleton.EventCategory, DefinicoesSingleton.EventAction, DefinicoesSingleton.EventSource, string.Format(StringTable.GetString(826), this.Id, this.Link), DateTime.Now.ToFileTime().ToString(), 0u));
                bool sent = AnalyticsService.Current.Tracker.Flush();

                if (!sent)
                {
                    Logger.Log(StringTable.GetString(867));
                }
            }

            // Skips the opening slide and the 15000 wait, and uses PlayOnce rather than Play for
            // the closing margin and fade steps.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                Storyboard storyboard = AnimationApplier.Create(mainBorder, this, null, false, HandoffBehavior.SnapshotAndReplace, null).MarginTo(645, 0d, 90d, 0d, 0d, new CubicEase(), FillBehavior.HoldEnd).FadeTo(235, 0.8, FillBehavior.HoldEnd).PlayOnce(null);
            }));
        }
    }
}
