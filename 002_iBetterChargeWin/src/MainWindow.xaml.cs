/*
 * Runs the app's tray presence: a tool window kept out of the taskbar that owns a Windows Forms
 * tray icon, a WPF context menu listing connected devices above four fixed entries, and an icon
 * that swaps between three images. Initialize sets the settings store, hooks RefreshMenu to
 * device-list changes, starts the presenter and checks for updates on a pool thread. A one-second
 * timer and pool-thread work items change the icon off the UI thread, so PrepareIcon swaps icon
 * handles under a lock, while RefreshMenu and ShowTrayIcon do their work through the dispatcher.
 * The constructor must create the tray icon before any icon is loaded.
 */
using System;

using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using iBetterChargeWin.UI;
using Common.UI;
using Timer = System.Timers.Timer;
using DeviceHelper = iBetterCharge.Bll.DeviceHelper;
using Common.Core;

using iBetterCharge.Bll;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using iBetterChargeWin.Presenters;
using Common;
using iBetterChargeWin.Model;
using iBetterChargeWin.Updates;
using Drawing = System.Drawing;
using System.Threading;
using Forms = System.Windows.Forms;
using System.IO;

namespace iBetterChargeWin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// The three tray images; LoadIcon maps each value to one image file, and the animation
        /// alternates Busy and Warning.
        /// </summary>
        private enum IconState
        {
            Normal, 
            Busy,
            Warning
        }

        /// <summary>
        /// Guards the icon handle and the tray icon's Icon, so the timer work items,
        /// DisableAnimation and dispatcher code never destroy a handle while another thread is
        /// swapping it.
        /// </summary>
        private readonly Object _lockObj = new Object();
        /// <summary>
        /// Unmanaged icon handle from Bitmap.GetHicon; zero until the first PrepareIcon, after
        /// which each call frees the old handle with DestroyIcon before making the next.
        /// </summary>
        private IntPtr _currentIconHandle;

        /// <summary>
        /// Read by the timer's Elapsed handler on a pool thread; EnableAnimation and
        /// DisableAnimation switch it.
        /// </summary>
        private bool _animateIcon;
        /// <summary>
        /// Ends with four fixed entries (separator, Help, Ignored Devices, the dashboard item);
        /// RefreshMenu relies on that count when it clears device rows from the top.
        /// </summary>
        private readonly ContextMenu _wpfMenu;
        private static MainWindow _current;

        /// <summary>
        /// Created in LoadTrayIcon; PrepareIcon and ShowTrayIcon both use it, so it must exist
        /// before either runs.
        /// </summary>
        private Forms.NotifyIcon _mNotifyIcon;

        public MainWindow()
        {
            InitializeComponent();

            // configure main window
            this.Width = 9999;
            // No taskbar button and the ToolWindow style keep this window out of the taskbar and
            // the Alt+Tab list.
            this.ShowInTaskbar = false;
            this.WindowStyle = WindowStyle.ToolWindow;

            // prepate icon
            _animateIcon = false;
            // Must run before ShowTrayIcon and LoadIcon, which read _mNotifyIcon: ShowTrayIcon
            // would do nothing while it is null, and PrepareIcon would throw.
            LoadTrayIcon();

            this.ShowTrayIcon(true);

            // configure animation timer
            var animationTimer = new Timer();
            // System.Timers.Timer raises Elapsed on a pool thread, not the dispatcher, here every
            // 1000 ms; AnimateIcon returns at once unless animation is on.
            animationTimer.Elapsed += new ElapsedEventHandler(AnimateIcon);
            animationTimer.Interval = 1000;
            animationTimer.Enabled = true;

            // configure menu
            _wpfMenu = new ContextMenu()
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint
            };
            _wpfMenu.Items.Clear();
            _wpfMenu.StaysOpen = true;

            // The separator is the first fixed item; device rows are later inserted at index 0,
            // above it.
            _wpfMenu.Items.Add(new Separator());

            var menuItem1 = new MenuItem()
            {
                Header = "iBetterCharge Dashboard"
            };
            menuItem1.Click += (s, e) =>
            {
                // Clicking this item shuts the whole application down with exit code 0.
                Application.Current.Shutdown(0);
            };

            var ignoredDevicesMenu = new MenuItem
                {
                    Header = "Ignored Devices"
                };
            // Reuses any open MenuView instead of opening another: each one found is restored and
            // activated, and a new view is made only when none exists.
            ignoredDevicesMenu.Click += (s, e) =>
                {
                    var notFound = true;
                    foreach (object window in Application.Current.Windows)
                    {
                        var openedView = window as MenuView;
                        if (openedView == null)
                            continue;

                        openedView.WindowState = WindowState.Normal;
                        openedView.Activate();
                        notFound = false;
                    }

                    if (!notFound)
                        return;

                    var menuView = new MenuView();
                    // ToList copies the values at this moment, so the list shown does not follow
                    // later changes to IgnoredDevices, while the DataContext is the collection
                    // itself.
                    menuView.mainContent.ignoredPanel.ignoredDevicesLv.ItemsSource =
                        MainPresenter.Instance.IgnoredDevices.Values.ToList();
                    menuView.DataContext = MainPresenter.Instance.IgnoredDevices;
                    menuView.Show();
                };
            
            var learnMenuItem = new MenuItem()
            {
                Header = "Help"
            };
           // Same reuse pattern for the help screen; when none is open, a new screen is loaded
           // into the presenter's host window, which is then shown.
           learnMenuItem.Click += (s, e) =>
            {
                var notFound = true;
                foreach (object window in Application.Current.Windows)
                {
                    var openedScreen = window as WellcomeScreen;
                    if (openedScreen == null)
                        continue;

                    openedScreen.WindowState = WindowState.Normal;
                    openedScreen.Activate();
                    notFound = false;
                }

                if (notFound)
                {
                    var presenter = MainPresenter.Instance;
                    var ws = new WellcomeScreen(null, false);
                    ws.startScreen.Margin = new Thickness(0, -2170, 0, 0);
                    presenter.LoadView(ws);

                    MainPresenter.Instance.HostWindow.Show();
                    MainPresenter.Instance.HostWindow.BringIntoView();
                }
            };

            // Appended after the separator, these give the four fixed items in this order:
            // separator, Help, Ignored Devices, dashboard.
            _wpfMenu.Items.Add(learnMenuItem);
            _wpfMenu.Items.Add(ignoredDevicesMenu);
            _wpfMenu.Items.Add(menuItem1);

            // Sets the first Normal image, which also gives PrepareIcon its first handle to free
            // on the next change.
            LoadIcon(IconState.Normal);
        }

        /// <summary>
        /// Returns the application's main window as a MainWindow, or null when there is no
        /// application or the main window is of another type; off the UI thread it reads MainWindow
        /// through a synchronous dispatcher Invoke, since that property belongs to the dispatcher
        /// thread.
        /// </summary>
        public static MainWindow Current
        {
            get
            {
                if (Application.Current == null)
                    return null;
                if (Application.Current.Dispatcher.CheckAccess())
                    return Application.Current.MainWindow as MainWindow;

                return Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Window>(() => Application.Current.MainWindow)) as MainWindow;
            }
            set { _current = value; }
        }

        /// <summary>
        /// Frees an icon handle made by GetHicon; System.Drawing does not free such handles itself,
        /// so PrepareIcon calls this for each one it replaces.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Each tick with animation on queues a one-second cycle, Busy for 500 ms then Warning for
        /// 500 ms, so with the 1000 ms interval the icon flips about twice a second. The sleeps run
        /// in the queued work item, so the Elapsed handler returns at once.
        /// </summary>
        private void AnimateIcon(object obj, ElapsedEventArgs args)
        {
            if (_animateIcon)
            {
                ThreadPool.QueueUserWorkItem(s =>
                {
                    LoadIcon(IconState.Busy);
                    Thread.Sleep(500);
                    LoadIcon(IconState.Warning);
                    Thread.Sleep(500);
                });
            }
        }

        /// <summary>
        /// Joins the program's parts before the window shows: the settings file, the device list
        /// and the device layer under it, and, on a pool thread, the update check.
        /// </summary>
        public void Initialize()
        {
            // Set before the presenter starts, so StoredData already has its saver when Start
            // runs.
            StoredData.CurrentSaver = XmlFileSettingsSaverFactory.Create("Settings.xml");
            // Subscribes before Start, so RefreshMenu is attached by the time the presenter begins
            // reporting devices.
            SubscribeToUpdates();

            try
            {
                // A failure here is logged and does not stop the rest of Initialize; the update
                // check below still runs.
                MainPresenter.Instance.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(new ExceptionProperties("Cannot start device notifications", ex.Message, ex.ToString()));
                // The device library did not load: the user is offered its download. Shown once
                // the main window's dialog loop runs, since ShowDialog disables the windows
                // already open.
                if (ex is DllNotFoundException || ex is BadImageFormatException || ex is TypeInitializationException)
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => new DownloadItunes().Show()));
            }

            // The update check runs on a pool thread so it does not hold up the UI thread; any
            // exception inside is logged and goes no further.
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    // The installer only runs an update whose signature verifies.
                    string[] update = new iBetterChargeWinUpdateChecker().CheckForUpdate(false);
                    // A null result ends the check; otherwise elements 1 and 2 go to Install, and
                    // only a true result opens the install window, through the dispatcher because
                    // WPF windows must be made on the UI thread.
                    if (update != null && new iBetterChargeWinUpdateInstaller().Install(update[1], update[2]))
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // The new window is kept in InstallUpdateWindow.Current before it is
                            // shown.
                            InstallUpdateWindow.Current = new InstallUpdateWindow();
                            InstallUpdateWindow.Current.Show();
                        }));
                }
                catch (Exception ex)
                {
                    Logger.Log(new ExceptionProperties("Cannot check for updates", ex.Message, ex.ToString()));
                }
            });
        }

        public void SubscribeToUpdates()
        {
            // RefreshMenu does its work through the dispatcher, so the event may be raised from
            // any thread.
            MainPresenter.Instance.DevicesDataSource.DeviceListChanged += RefreshMenu;
        }

        /// <summary>
        /// Nothing changes the icon at once; the next timer tick starts the Busy and Warning cycle.
        /// </summary>
        public void EnableAnimation()
        {
            _animateIcon = true;
        }

        public void DisableAnimation()
        {
            // Clears the flag, then waits 1100 ms, longer than one 1000 ms cycle, so a cycle
            // already queued has set its last image before the final one is chosen: Busy if the
            // device source has any entry, else Normal.
            ThreadPool.QueueUserWorkItem(s =>
            {
                _animateIcon = false;
                Thread.Sleep(1100);
                LoadIcon(MainPresenter.Instance.DevicesDataSource.Any() ? IconState.Busy : IconState.Normal);

            });
        }

        private void LoadIcon(IconState state)
        {
            // Only the three enum values are mapped; any other value leaves the icon unchanged.
            switch (state)
            {
                case IconState.Normal:
                    PrepareIcon(new Uri("Images/icon/iBC-100.png", UriKind.Relative));
                    break;
                case IconState.Busy:
                    PrepareIcon(new Uri("Images/icon/iBC-130.png", UriKind.Relative));
                    break;
                case IconState.Warning:
                    PrepareIcon(new Uri("Images/icon/iBC-110.png", UriKind.Relative));
                    break;
            }
        }

        /// <summary>
        /// Turns a WPF image into a tray icon: the BitmapImage is encoded to PNG in memory, read
        /// back as a System.Drawing.Bitmap and turned into an unmanaged icon handle for the Forms
        /// NotifyIcon. Runs under _lockObj because the constructor, timer work items,
        /// DisableAnimation and RefreshMenu call it from different threads.
        /// </summary>
        private void PrepareIcon(Uri uri)
        {
            lock (_lockObj)
            {
                // Zero only before the first call, so the first icon has nothing to free.
                if (_currentIconHandle != IntPtr.Zero)
                    DestroyIcon(_currentIconHandle);

                using (var memoryStream = new MemoryStream())
                {
                    var encoder = new PngBitmapEncoder();
                    var image = new BitmapImage(uri);
                    encoder.Frames.Add(BitmapFrame.Create(image));

                    // Saving to a stream is the bridge between the two libraries, since
                    // System.Drawing cannot read a WPF BitmapImage directly.
                    encoder.Save(memoryStream);

                    // The Bitmap can be disposed after GetHicon, because the handle is a separate
                    // icon that stays owned by this class until DestroyIcon.
                    using (var bmp = new Drawing.Bitmap(memoryStream))
                    {
                        _currentIconHandle = bmp.GetHicon();

                        // The tray icon reads this Icon's handle on every later update, so it is
                        // not disposed here; the handle itself is freed by DestroyIcon above.
                        _mNotifyIcon.Icon = System.Drawing.Icon.FromHandle(_currentIconHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the device rows at the top of the tray menu from the presenter's device list.
        /// Invoke is synchronous, so the raiser of DeviceListChanged waits until the menu is
        /// rebuilt on the UI thread.
        /// </summary>
        private void RefreshMenu()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                                {
                                                                                    // remove all devices from menu
                                                                                    while (_wpfMenu.Items.Count > 4)
                                                                                    {
                                                                                        // Index 0 is always a device row or the empty
                                                                                        // message, since those are the only items inserted
                                                                                        // at the top; removing until four items remain
                                                                                        // leaves just the fixed entries.
                                                                                        _wpfMenu.Items.Remove(_wpfMenu.Items[0]);
                                                                                    }

                                                                                    // if no devices found - show emply message
                                                                                    if (!MainPresenter.Instance.DevicesDataSource.Any())
                                                                                    {
                                                                                        // With no devices the icon returns to Normal and one
                                                                                        // placeholder row is shown; it is cleared like a
                                                                                        // device row on the next refresh.
                                                                                        LoadIcon(IconState.Normal);

                                                                                        _wpfMenu.Items.Insert(0, new MenuItem()
                                                                                        {
                                                                                            Header = "No devices connected",
                                                                                            Style = (Style)(Application.Current.Resources["MenuHeaderStyle"])
                                                                                        });
                                                                                        return;
                                                                                    }

                                                                                    // Busy whenever the source has any device, even if
                                                                                    // every one is inactive and no row is added below.
                                                                                    LoadIcon(IconState.Busy);

                                                                                    #region ADD "After first..." item
                                                                                    // ToList takes a snapshot, so rows are built from a
                                                                                    // fixed list. Each row goes in at index 0, so rows
                                                                                    // end up in reverse order: for devices A then B the
                                                                                    // menu reads B, A, then the fixed items.
                                                                                    foreach (DevicePresenter device in MainPresenter.Instance.DevicesDataSource.ToList())
                                                                                    {
                                                                                        // Devices whose connection is not active get no row.
                                                                                        if (!device.Connection.IsActive)
                                                                                            continue;

                                                                                        var perfitemsPanel = new Grid();
                                                                                        // Three fixed columns of 120, 45 and 35 units, 200
                                                                                        // in all: model text, level text, and the battery
                                                                                        // picture with its fill bar.
                                                                                        perfitemsPanel.ColumnDefinitions.Add(new ColumnDefinition()
                                                                                                                                 {
                                                                                                                                     Width =
                                                                                                                                         new GridLength(
                                                                                                                                         120)
                                                                                                                                 });
                                                                                        perfitemsPanel.ColumnDefinitions.Add(new ColumnDefinition()
                                                                                                                                 {
                                                                                                                                     Width =
                                                                                                                                         new GridLength(
                                                                                                                                         45)
                                                                                                                                 });
                                                                                        perfitemsPanel.ColumnDefinitions.Add(new ColumnDefinition()
                                                                                                                                 {
                                                                                                                                     Width =
                                                                                                                                         new GridLength(
                                                                                                                                         35)
                                                                                                                                 });


                                                                                        var model = new TextBlock()
                                                                                        {
                                                                                            TextTrimming = TextTrimming.WordEllipsis,
                                                                                            Text = "Model: " + device.ProductModelName
                                                                                        };
                                                                                        perfitemsPanel.Children.Add(model);

                                                                                        // The middle column shows device.BatteryLevel after
                                                                                        // the label, right-aligned against the battery
                                                                                        // picture.
                                                                                        var busId = new TextBlock()
                                                                                        {
                                                                                            Text = "Bus: " + device.BatteryLevel,
                                                                                            HorizontalAlignment = HorizontalAlignment.Right,
                                                                                            TextAlignment = TextAlignment.Right
                                                                                        };
                                                                                        perfitemsPanel.Children.Add(busId);

                                                                                        // The battery outline comes from the device's own
                                                                                        // ImageUri, drawn 10 by 21 in the last column.
                                                                                        var batt = new Image()
                                                                                        {
                                                                                            Source = new BitmapImage(device.ImageUri),
                                                                                            Height = 21,
                                                                                            Width = 10,
                                                                                            SnapsToDevicePixels = true,
                                                                                            VerticalAlignment = VerticalAlignment.Center,
                                                                                            Margin = new Thickness(14, 4, 0, 2)
                                                                                        };
                                                                                        perfitemsPanel.Children.Add(batt);

                                                                                        // Fill bar drawn over the battery picture: its
                                                                                        // height scales the level by 0.15, so a level of 60
                                                                                        // gives 60 × 0.01 × 15 = 9 and a level of 100 gives
                                                                                        // 15, and its left margin of 16 against the
                                                                                        // picture's 14 sets it 2 units inside the outline.
                                                                                        var fg = new Border()
                                                                                        {
                                                                                            HorizontalAlignment = HorizontalAlignment.Left,
                                                                                            Height = (device.BatteryLevel * 0.01 * 15),
                                                                                            Width = 6,

                                                                                            Margin = new Thickness(16, 4, 0, 2),
                                                                                            Background =
                                                                                                new SolidColorBrush(
                                                                                                (Color)(ColorConverter.ConvertFromString("#d4edb1")))
                                                                                        };
                                                                                        // Wireless connections draw the bar in silver
                                                                                        // instead of the fixed colour above.
                                                                                        if (device.Connection.IsWireless)
                                                                                            fg.Background = new SolidColorBrush(Colors.Silver);


                                                                                        // The bar is shown only when the device is neither
                                                                                        // charging nor charged; otherwise the row shows the
                                                                                        // picture alone. Added last, it draws above the
                                                                                        // picture in the same cell.
                                                                                        if (!device.IsCharging && !device.IsCharged)
                                                                                        {
                                                                                            perfitemsPanel.Children.Add(fg);
                                                                                        }

                                                                                        // Setting the column after the children are added
                                                                                        // still works, since Grid reads this attached
                                                                                        // property at layout time.
                                                                                        model.SetValue(Grid.ColumnProperty, 0);
                                                                                        busId.SetValue(Grid.ColumnProperty, 1);
                                                                                        batt.SetValue(Grid.ColumnProperty, 2);
                                                                                        fg.SetValue(Grid.ColumnProperty, 2);

                                                                                        // Uses the same MenuHeaderStyle resource as the
                                                                                        // empty message; the cast fails if that resource
                                                                                        // holds something other than a Style.
                                                                                        _wpfMenu.Items.Insert(0, new MenuItem()
                                                                                                                     {
                                                                                                                         Header = perfitemsPanel,
                                                                                                                         Style =
                                                                                                                             (Style)
                                                                                                                             (Application.Current.Resources[
                                                                                                                                 "MenuHeaderStyle"])
                                                                                                                     });
                                                                                    }
                                                                                    #endregion
                                                                                }));
        }

        /// <summary>
        /// Does nothing before LoadTrayIcon has run; otherwise it queues, without waiting, a
        /// dispatcher action that sets visibility and also sets the tooltip and balloon text on
        /// each call.
        /// </summary>
        public void ShowTrayIcon(bool show)
        {
            if (_mNotifyIcon != null)
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                                                                {
                                                                                    _mNotifyIcon.Visible = show;

                                                                                    _mNotifyIcon.Text = "iBetterCharge";
                                                                                    _mNotifyIcon.BalloonTipText = "iBetterCharge - It charges better.";
                                                                                }));
        }

        private void LoadTrayIcon()
        {
            _mNotifyIcon = new Forms.NotifyIcon();

            // A click of any mouse button shows this window, opens the menu at the pointer because
            // its Placement is MousePoint, and activates the window.
            _mNotifyIcon.MouseClick += (s, e) =>
                                            {
                                                Show();

                                                _wpfMenu.IsOpen = true;
                                                Activate();
                                            };
        }
    }
}
