namespace iBetterChargeWin.UI
{
	/// <summary>
	/// Tells that a device charged to a level or fully; placed like TweetPopup at the bottom-right
	/// corner of the primary screen.
	/// </summary>
	public sealed partial class Popup : System.Windows.Window
	{
		public Popup(bool fullyCharged, string deviceName, string description)
		{
			InitializeComponent();
			this.FullyCharged = fullyCharged;
			this.DeviceName = deviceName;
			this.Description = description;
			this.Left = System.Windows.SystemParameters.PrimaryScreenWidth - 385;
			this.Top = System.Windows.SystemParameters.PrimaryScreenHeight - 90;
		}

		public static readonly System.Windows.DependencyProperty FullyChargedProperty =
				 System.Windows.DependencyProperty.Register("FullyCharged", typeof(bool), typeof(Popup), new System.Windows.UIPropertyMetadata(false));

		public static readonly System.Windows.DependencyProperty DeviceNameProperty =
				 System.Windows.DependencyProperty.Register("DeviceName", typeof(string), typeof(Popup), new System.Windows.UIPropertyMetadata(string.Empty));

		public static readonly System.Windows.DependencyProperty DescriptionProperty =
				 System.Windows.DependencyProperty.Register("Description", typeof(string), typeof(Popup), new System.Windows.UIPropertyMetadata(string.Empty));

		public bool FullyCharged { get { return (bool)GetValue(FullyChargedProperty); } set { SetValue(FullyChargedProperty, value); } }

		public string DeviceName { get { return (string)GetValue(DeviceNameProperty); } set { SetValue(DeviceNameProperty, value); } }

		public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }

		private void popupElement_ContentRendered(object sender, System.EventArgs e)
		{
			// Slides in, stays 15 seconds, slides out and closes.
			Common.Animations.AnimationApplier.BeginStoryboard(mainBorder, this)
					.SlideAnimation(645, 0.0, 0.0, 0.0, 0.0)
					.Hold(15000)
					.SlideAnimation(645, 0.0, 90.0, 0.0, 0.0)
					.Play((s, args) => this.Close());
		}

		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.Close();
		}
	}
}
