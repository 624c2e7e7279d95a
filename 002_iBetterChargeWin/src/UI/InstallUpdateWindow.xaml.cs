/*
 * A window offering an update that swaps in an embedded icon on Vista or later, closes from its
 * control box and can be dragged by its border. Clicking install shuts the whole application down.
 * A static Current slot holds one instance and forgets it once that window reports closed.
 */
namespace iBetterChargeWin.UI
{
    /// <summary>
    /// Interaction logic for InstallUpdateWindow.xaml
    /// </summary>
    public sealed partial class InstallUpdateWindow : Common.UI.Controls.AdvancedWindow
    {
        public InstallUpdateWindow()
        {
            // Required to initialize variables
            InitializeComponent();

            if (Common.WindowsVersionInfo.Current >= Common.WindowsVersion.Vista)
            {
                try
                {
                    // The pack URI loads the icon from the iBetterChargeWin assembly's resources.
                    // If loading fails, the error is swallowed and the window keeps its default
                    // icon.
                    System.Uri iconUri = new System.Uri("pack://application:,,,/iBetterChargeWin;component/Images/windows-vista-uac-inline-6c8b59.ico", System.UriKind.RelativeOrAbsolute);
                    this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
                }
                catch { }
            }
        }

        private void controlBox_CloseInvoked()
        {
            this.Close();
        }

        static InstallUpdateWindow()
        {

        }

		private static InstallUpdateWindow current;
        public static InstallUpdateWindow Current
        {
            get
            {
                // Once the stored window is closed, the getter clears the field and returns null,
                // so callers can open a fresh window instead of reusing a dead one.
                return current != null && current.IsClosed ? (current = null) : current;
            }
            set
            {
                current = value;
            }
        }

        private void installBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ending the application is the only action this handler takes.
            System.Windows.Application.Current.Shutdown();
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
