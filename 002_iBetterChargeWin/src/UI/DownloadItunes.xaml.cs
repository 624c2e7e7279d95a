/*
 * A window whose download button opens a link from the string table and then shuts the whole
 * application down with exit code 0. Minimize and restore are sent as WM_SYSCOMMAND messages to
 * the window's own handle. A hook installed on load catches those two commands, sets WindowState
 * itself and keeps WindowStyle at None.
 */
using Common;
using Common.Helper;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;


namespace iBetterChargeWin.UI
{
    /// <summary>
    /// Interaction logic for DownloadItunes.xaml
    /// </summary>
    public sealed partial class DownloadItunes : Window
    {
        /// <summary>
        /// Native handle, set in MenuView_OnLoaded; it stays IntPtr.Zero until then, so
        /// MinimizeButton_Click and DisplayNormal need the window to be loaded first.
        /// </summary>
        private IntPtr m_hWnd;

        #region Constructor

        public DownloadItunes()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Methods

        private void OnDownloadItunes_clicked(object sender, RoutedEventArgs args)
        {
            UpdateAvailabilityChecker.OpenLink(StringTable.GetString(1313));

            Application.Current.Shutdown(0);
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // SendMessage goes through the window procedure, so the WindowProc hook below handles
            // this minimize.
            int SC_MINIMIZE = 61472; //minimize
            UInt32 WM_SYSCOMMAND = 0x112;
            int result = NativeWindowMessenger.SendMessage(m_hWnd, WM_SYSCOMMAND, SC_MINIMIZE, 0);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void dragBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region Minimizar

        /// <summary>
        /// Lets other code restore the window; WindowProc catches the SC_RESTORE command and sets
        /// WindowState to Normal.
        /// </summary>
        public void DisplayNormal()
        {
            int SC_RESTORE = 61728; //from MSDN
            UInt32 WM_SYSCOMMAND = 0x112;
            int result = NativeWindowMessenger.SendMessage(m_hWnd, WM_SYSCOMMAND, SC_RESTORE, 0);
        }

        private void MenuView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hook is added on Loaded, when the window's native handle exists, not in the
            // constructor.
            m_hWnd = new WindowInteropHelper(this).Handle;
            (HwndSource.FromHwnd(m_hWnd)as HwndSource).AddHook(new HwndSourceHook(WindowProc));
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // 0x0112 is WM_SYSCOMMAND. Only exact SC_MINIMIZE and SC_RESTORE values are marked
                // handled; other system commands fall through to default processing.
                case 0x0112:

                    int SC_MINIMIZE = 61472; //minimize
                    int SC_RESTORE = 61728; //from MSDN
                    //changing the window to minimized changes the window style to something el
                    //setting the style to none fixes it... i think...

                    if (wParam.ToInt32() == SC_MINIMIZE)
                    {
                        try
                        {
                            // WindowStyle None is set again around each state change, and any
                            // exception from the setter is ignored.
                            this.WindowStyle = WindowStyle.None;
                        }
                        catch
                        {}
                        this.WindowState = WindowState.Minimized;
                        handled = true;
                    }

                    if (wParam.ToInt32() == SC_RESTORE)
                    {
                        this.WindowState = WindowState.Normal;
                        try
                        {
                            this.WindowStyle = WindowStyle.None;
                        }
                        catch
                        {}
                        handled = true;
                    }

                    break;
            }

            // With handled set, WPF treats the message as consumed and uses this zero as its
            // result.
            return IntPtr.Zero;
        }
        #endregion
    }

}
