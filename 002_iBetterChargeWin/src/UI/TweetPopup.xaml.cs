/*
 * A popup near the bottom-right of the primary screen that shows a device name. Once rendered, it
 * slides in, holds, then slides out while fading. A click starts a batch file and sets the
 * HasTweeted setting on a pool thread. At the same time it plays only the exit animation on the
 * dispatcher.
 */
namespace iBetterChargeWin.UI
{
	/// <summary>
	/// Interaction logic for TweetPopup.xaml
	/// </summary>
	public sealed partial class TweetPopup : System.Windows.Window
	{
		public TweetPopup(string deviceName)
		{
			InitializeComponent();
			this.DeviceName = deviceName;
			double scrWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
			double scrHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
			// The window is offset from the primary screen's right and bottom edges, so on a
			// 1920x1080 screen its top-left corner lands at (1535, 990).
			this.Left = scrWidth - 385;
			this.Top = scrHeight - 90;
		}

		/// <summary>
		/// A dependency property with an empty-string default, so XAML can bind to DeviceName
		/// before any value is set.
		/// </summary>
		public static readonly System.Windows.DependencyProperty DeviceNameProperty =
				 System.Windows.DependencyProperty.Register("DeviceName", typeof(string), typeof(TweetPopup), new System.Windows.UIPropertyMetadata(string.Empty));

		public string DeviceName { get { return (string)GetValue(DeviceNameProperty); } set { SetValue(DeviceNameProperty, value); } }

		private void popupElement_ContentRendered(object sender, System.EventArgs e)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Normal,
				new System.Action(() =>
				{
					// The steps run in chain order: slide into place, hold for 15000, slide by 90,
					// then fade. The click handler reuses only the last two steps.
					System.Windows.Media.Animation.Storyboard openStoryboard =
							Common.Animations.AnimationApplier.BeginStoryboard(mainBorder, this)
							.SlideAnimation(645, 0.0, 0.0, 0.0, 0.0)
							.Hold(15000)
							.SlideAnimation(645, 0.0, 90.0, 0.0, 0.0)
							.FadeOut(235, 0.8)
							.Play(null);
				}));
		}

		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The process start and the settings write run off the UI thread, so the click returns
			// at once.
			System.Threading.ThreadPool.QueueUserWorkItem(t =>
			{
				var param = iBetterChargeAPIs.Helpers.BatChargeHelper.BatFileLocation;
				Common.Helper.SoftwareHelper.StartSoftware(param);
				iBetterChargeAPIs.Helpers.Globals.Settings.HasTweeted = true;
			});
			System.Windows.Application.Current.Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Normal,
				new System.Action(() =>
				{
					// Uses Start rather than Play and skips the slide-in and hold, so the popup
					// leaves immediately.
					System.Windows.Media.Animation.Storyboard openStoryboard =
							Common.Animations.AnimationApplier.BeginStoryboard(mainBorder, this)
							.SlideAnimation(645, 0.0, 90.0, 0.0, 0.0)
							.FadeOut(235, 0.8)
							.Start(null);
				}));
		}
	}
}
