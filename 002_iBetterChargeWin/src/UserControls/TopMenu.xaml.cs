/*
 * Drives a three-tab header. Clicking a tab border sets the SelectedTab dependency property, and
 * its change callback raises SelectedTabChanged with the old and new tabs. The callback then
 * slides and resizes a shared underline, selectBorder, to sit under the chosen border. The
 * underline's offset is the sum of the desired widths of the borders to its left, so the layout's
 * tab order must match the order used in the switch. Meanwhile the old tab's label fades to grey
 * and the new one darkens, all with the same duration and cubic ease.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Common.Animations;

namespace iBetterChargeWin.UserControls
{
    /// <summary>
    /// Interaction logic for TopMenu.xaml
    /// </summary>
    public sealed partial class TopMenu : UserControl
    {
        #region Constants

        /// <summary>
        /// This length in milliseconds is shared by the slide, the resize and every colour
        /// animation, so they all finish together.
        /// </summary>
        const int DURATION = 400;

        #endregion


        #region Fields

        /// <summary>
        /// One CubicEase instance is created before InitializeComponent and reused by both the
        /// offset and width animations.
        /// </summary>
        EasingFunctionBase easeFunction;

        #endregion


        #region Ctor

        /// <summary>
        /// Creates the UserControl
        /// </summary>
        public TopMenu()
        {
            easeFunction = new CubicEase();
            this.InitializeComponent();
        }

        #endregion


        #region Defines and events

        /// <summary>
        /// The default is General. WPF runs the change callback only when the value changes, so no
        /// slide or fade happens until the tab first moves away from General.
        /// </summary>
        public static readonly DependencyProperty SelectedTabProperty =
            DependencyProperty.Register("SelectedTab", typeof(TabsEnum),
            typeof(TopMenu), new PropertyMetadata(TabsEnum.General, OnSelectedTabChanged));

        /// <summary>
        /// Raised before any animation starts. Setting SelectedTab to its current value raises
        /// nothing.
        /// </summary>
        public event Action<SelectedTabChanged> SelectedTabChanged;

        #endregion


        #region Properties

        public TabsEnum SelectedTab
        {
            get { return (TabsEnum)GetValue(SelectedTabProperty); }
            set { SetValue(SelectedTabProperty, value); }
        }

        #endregion


        #region Dependency Properties handling

        /// <summary>
        /// OnSelectedTabChanged (Dependency Property)
        /// </summary>
        private static void OnSelectedTabChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The metadata needs this static callback. It forwards to the instance so the event
            // and the control's named parts can be reached.
            TopMenu item = sender as TopMenu;

            if (item != null)
            {
                TabsEnum newValue = (TabsEnum)e.NewValue;
                TabsEnum oldValue = (TabsEnum)e.OldValue;
                item.OnSelectedTabChanged(newValue, oldValue);
            }
        }

        /// <summary>
        /// OnSelectedTabChanged (Dependency Property)
        /// </summary>
        private void OnSelectedTabChanged(TabsEnum newValue, TabsEnum oldValue)
        {
            if (SelectedTabChanged != null)
            {
                SelectedTabChanged(new SelectedTabChanged(oldValue, newValue));
            }


            // The underline's offset and width come from the tab borders' desired widths. A
            // border that has not been laid out has a zero rendered width, so it is measured
            // first; Measure sets only its desired size.
            if (devicesBorder.RenderSize.Width == 0) // since they were temporarily removed from the visual tree, measure again
            {
                devicesBorder.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }
            

            if (settingsBorder.RenderSize.Width == 0) // since they were temporarily removed from the visual tree, measure again
            {
                settingsBorder.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }
            

            if (aboutBorder.RenderSize.Width == 0) // since they were temporarily removed from the visual tree, measure again
            {
                aboutBorder.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }
            


            // Offsets add up from left to right. With borders 80, 90 and 70 wide, Settings slides
            // to 80 with width 90, and Ignored slides to 170 with width 70. Any value outside
            // these three cases moves nothing.
            switch (newValue)
            {

                case TabsEnum.General:

                    MoveTab(newValue, oldValue, 0, devicesBorder.DesiredSize.Width);
                    break;

                case TabsEnum.Settings:

                    MoveTab(newValue, oldValue, devicesBorder.DesiredSize.Width, settingsBorder.DesiredSize.Width);
                    break;

                case TabsEnum.Ignored:

                    MoveTab(newValue, oldValue, devicesBorder.DesiredSize.Width + settingsBorder.DesiredSize.Width, aboutBorder.DesiredSize.Width);
                    break;
            }
        }

        #endregion

        private void MoveTab(TabsEnum tab, TabsEnum oldTab, double offset, double width, bool animateColor = false)
        {
            // SnapshotAndReplace and HoldEnd follow their WPF meanings. A click during a slide
            // carries on from the current state, and the underline keeps its target offset and
            // width once the slide is done.
            Storyboard story = selectBorder.BeginStoryboard(this, null, false, HandoffBehavior.SnapshotAndReplace, null)
                .Animate(new Duration(TimeSpan.FromMilliseconds(DURATION)), offset, null, null, null, easeFunction, FillBehavior.HoldEnd)
                .Animate(new Duration(TimeSpan.FromMilliseconds(DURATION)), width, -1d, easeFunction, FillBehavior.HoldEnd)
                .OnComplete(null);


            // Each target gets its own timeline: first for the underline brush, firstAnim for the
            // new tab's label, and firstDownAnim for the old tab's label.
            ColorAnimation first = new ColorAnimation() { Duration = new Duration(TimeSpan.FromMilliseconds(DURATION)) };
            ColorAnimation firstAnim = new ColorAnimation() { Duration = new Duration(TimeSpan.FromMilliseconds(DURATION)) };
            ColorAnimation firstDownAnim = new ColorAnimation() { Duration = new Duration(TimeSpan.FromMilliseconds(DURATION)) };

            // None of these animations sets From, so each fades from its brush's current colour.
            firstDownAnim.To = Color.FromArgb(255, 153, 153, 153);

            // The old tab's label goes back to the unselected grey it has in the XAML.
            if (oldTab == TabsEnum.General)
                (deviceText.Foreground as System.Windows.Media.SolidColorBrush).BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, firstDownAnim);
            else if (oldTab == TabsEnum.Settings)
                (settingsText.Foreground as System.Windows.Media.SolidColorBrush).BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, firstDownAnim);
            else if (oldTab == TabsEnum.Ignored)
                (aboutText.Foreground as System.Windows.Media.SolidColorBrush).BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, firstDownAnim);

            // animateColor is never passed as true by the callers, so the else branch is the
            // one that runs.
            if (animateColor)
            {
                first.To = Color.FromArgb(255, 51, 51, 51);
                firstAnim.To = Color.FromArgb(255, 255, 255, 255);
            }
            else
            {
                first.To = Color.FromArgb(255, 229, 229, 229);
                firstAnim.To = Color.FromArgb(255, 51, 51, 51);
            }
            


            (selectBorder.BorderBrush as System.Windows.Media.SolidColorBrush).BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, first);


            // Unlike the old-tab branch, a Foreground that is not solid is skipped here by the
            // null check below.
            System.Windows.Media.SolidColorBrush solidColorBrush = null;
            switch (tab)
            {
                case TabsEnum.General:
                    solidColorBrush = deviceText.Foreground as System.Windows.Media.SolidColorBrush;
                    break;
                case TabsEnum.Settings:
                    solidColorBrush = settingsText.Foreground as System.Windows.Media.SolidColorBrush;
                    break;
                case TabsEnum.Ignored:
                    solidColorBrush = aboutText.Foreground as System.Windows.Media.SolidColorBrush;
                    break;
            }



            if (solidColorBrush != null)
                solidColorBrush.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, firstAnim);
        }

        #region Events

        /// <summary>
        /// Mouse-up handlers wired in XAML set the property, so clicks take the same callback path
        /// as a binding or code would.
        /// </summary>
        private void devicesBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SelectedTab = TabsEnum.General;
        }

        private void settingsBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SelectedTab = TabsEnum.Settings;
        }

        private void aboutBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SelectedTab = TabsEnum.Ignored;
        }

        #endregion
    }

    /// <summary>
    /// Carries both tabs to SelectedTabChanged handlers. The setters are private, so handlers
    /// cannot change them.
    /// </summary>
    public sealed class SelectedTabChanged : EventArgs
    {
        #region Ctor

        public SelectedTabChanged(TabsEnum oldTab, TabsEnum newTab)
        {
            OldTab = oldTab;
            NewTab = newTab;
        }

        #endregion


        #region Properties

        public TabsEnum OldTab { get; private set; }

        public TabsEnum NewTab { get; private set; }

        #endregion
    }
}
