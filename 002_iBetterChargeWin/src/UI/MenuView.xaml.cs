/*
 * Runs a borderless window with its own drag area, minimize button and exit button. Minimize and
 * restore go out as WM_SYSCOMMAND messages to the window's own handle. A hook added on Loaded
 * catches them, sets WindowState itself and marks them handled, keeping WindowStyle at None
 * throughout. The handle and hook exist only after Loaded, so a minimize or restore sent earlier
 * targets a zero handle. Loaded also routes each top-menu tab change to mainContent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using iBetterChargeWin.UserControls;

namespace iBetterChargeWin.UI
{
    public sealed partial class MenuView : Window
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE = 0xF120;

        /// <summary>
        /// Zero until MenuView_OnLoaded runs; both SendMessage calls use it.
        /// </summary>
        private IntPtr m_hWnd;

        public MenuView()
        {
            InitializeComponent();
        }

        #region dragBorder MouseLeftButtonDown

        private void dragBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, which this handler guarantees.
            this.DragMove();
        }

        #endregion

        #region MinimizeButton Click
        [System.Runtime.InteropServices.DllImport("User32.DLL")]
        private static extern int SendMessage(IntPtr lhwnd, UInt32 msg, int wParampm, int lParam);

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Send a WM_SYSCOMMAND to programmatically minimize the window.
            SendMessage(m_hWnd, WM_SYSCOMMAND, SC_MINIMIZE, 0);
        }
        /// <summary>
        /// Public so other code can bring the minimized window back; it relies on the hook to apply
        /// the change.
        /// </summary>
        public void DisplayNormal()
        {
            // Send a WM_SYSCOMMAND to programmatically restore the window.
            SendMessage(m_hWnd, WM_SYSCOMMAND, SC_RESTORE, 0);
        }
        #endregion

        #region ExitButton Click

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        private void MenuView_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.m_hWnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(m_hWnd).AddHook(WindowProc);

            // Each tab change switches mainContent from the old tab to the new one.
            topMenu.SelectedTabChanged += s => { mainContent.ChangeTab(s.OldTab, s.NewTab); };
            
        }

        IntPtr WindowProc(
                  IntPtr hwnd,
          int msg,
          IntPtr wParam,
          IntPtr lParam,
          ref bool handled)
        {
            // Only the exact SC_MINIMIZE and SC_RESTORE commands are handled; every other message
            // keeps handled false and gets default processing.
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    int command = wParam.ToInt32();
                    if (command == SC_MINIMIZE)
                    {
                        try
                        {
                            WindowStyle = WindowStyle.None;
                        }
                        catch
                        {
                        }
                        WindowState = System.Windows.WindowState.Minimized;
                        // Marking it handled stops the default minimize, so the WindowState
                        // assignment above is the only state change.
                        handled = true;
                    }
                    else if (command == SC_RESTORE)
                    {
                        WindowState = System.Windows.WindowState.Normal;
                        try
                        {
                            WindowStyle = WindowStyle.None;
                        }
                        catch
                        {
                        }
                        handled = true;
                    }
                    break;
                default:
                    break;
            }
            // Zero is the result reported for the handled commands; for unhandled messages it is
            // ignored.
            return IntPtr.Zero;
        }

        private void MenuView_OnClosing(object sender, CancelEventArgs e)
        {
        }
    }
}
