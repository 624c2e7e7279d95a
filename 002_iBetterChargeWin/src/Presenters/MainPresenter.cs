using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using App.Media;
using iBetterCharge.Bll;
using iBetterChargeAPIs.Helpers;
using iBetterChargeWin.Model;
using iBetterChargeWin.UI;
using Timer = System.Timers.Timer;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// Keeps the connected devices over the device layer and shows the program's windows.
    /// </summary>
    public sealed class MainPresenter
    {
        /// <summary>
        /// The device layer reports arrival and removal only, so the charge is read again on
        /// this period, in milliseconds.
        /// </summary>
        private const double RefreshInterval = 30000;

        private static readonly MainPresenter s_Instance = new MainPresenter();

        private readonly DevicesDataSource m_DevicesDataSource = new DevicesDataSource();
        private readonly Dictionary<string, DevicePresenter> m_IgnoredDevices = new Dictionary<string, DevicePresenter>();
        private readonly Timer m_RefreshTimer;
        private WellcomeScreen m_View;

        private MainPresenter()
        {
            // Not restarted until a pass has ended, so passes never overlap.
            this.m_RefreshTimer = new Timer(RefreshInterval) { AutoReset = false };
            this.m_RefreshTimer.Elapsed += this.RefreshDevices;
        }

        public static MainPresenter Instance
        {
            get { return s_Instance; }
        }

        public DevicesDataSource DevicesDataSource
        {
            get { return this.m_DevicesDataSource; }
        }

        /// <summary>
        /// The devices the user chose to ignore, by device identifier.
        /// </summary>
        public Dictionary<string, DevicePresenter> IgnoredDevices
        {
            get { return this.m_IgnoredDevices; }
        }

        /// <summary>
        /// The window LoadView loaded last; the caller shows it.
        /// </summary>
        public Window HostWindow
        {
            get { return this.m_View; }
        }

        /// <summary>
        /// Loads the welcome screen with the devices connected now and starts its "connect your
        /// device" step; later arrivals reach it too.
        /// </summary>
        public void LoadView(WellcomeScreen view)
        {
            this.m_View = view;
            this.UpdateView(this.m_DevicesDataSource.FirstOrDefault());
            view.StartNoDevices();
        }

        /// <summary>
        /// Starts device arrival and removal and the charge reading. Throws DllNotFoundException
        /// when the device library cannot load.
        /// </summary>
        internal void Start()
        {
            DeviceHelper.Subscribe(this.DeviceConnected, this.DeviceDisconnected);
            this.m_RefreshTimer.Start();
        }

        /// <summary>
        /// Runs on a pool thread. The tray icon is animated while the device is first read.
        /// </summary>
        private void DeviceConnected(DeviceSession session)
        {
            try
            {
                MainWindow window = MainWindow.Current;
                window.EnableAnimation();
                try
                {
                    DevicePresenter device = new DevicePresenter(DeviceInfo.FromSession(session));
                    device.Refresh();
                    this.m_DevicesDataSource.Add(session.AMDeviceHandle, device);
                    this.UpdateView(device);
                }
                finally
                {
                    window.DisableAnimation();
                }

                if (PreloadingHelper.CanShowPopup())
                {
                    // LoadPopup builds a window, so it runs on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ComercialPopup popup = PreloadingHelper.LoadPopup();
                        if (popup == null)
                            return;
                        popup.Show();
                        PreloadingHelper.SavePair(popup.Id);
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new ExceptionProperties("Cannot read the connected device", ex.Message, ex.ToString()));
            }
        }

        private void DeviceDisconnected(DeviceSession session)
        {
            try
            {
                DevicePresenter device = this.m_DevicesDataSource.Remove(session.AMDeviceHandle);
                if (device == null)
                    return;
                device.Shutdown();
                this.UpdateView(this.m_DevicesDataSource.FirstOrDefault());
            }
            catch (Exception ex)
            {
                Logger.Log(new ExceptionProperties("Cannot remove the disconnected device", ex.Message, ex.ToString()));
            }
        }

        /// <summary>
        /// Tells the welcome screen whether a device is connected, and which, so that it can move
        /// on from its "connect your device" step.
        /// </summary>
        private void UpdateView(DevicePresenter device)
        {
            WellcomeScreen.AnyDeviceConnected = device != null;
            WellcomeScreen view = this.m_View;
            if (view == null || device == null)
                return;

            view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                view.DeviceName = device.DeviceName;
                view.RequireTimerUpdate();
            }));
        }

        private void RefreshDevices(object sender, ElapsedEventArgs e)
        {
            try
            {
                List<DevicePresenter> devices = this.m_DevicesDataSource.ToList();
                foreach (DevicePresenter device in devices)
                {
                    bool wasActive = device.Connection.IsActive;
                    int oldLevel = device.BatteryLevel;
                    bool wasCharged = device.IsCharged;
                    device.Refresh();
                    if (wasActive)
                        ShowChargeNotification(device, oldLevel, wasCharged);
                }

                if (devices.Count > 0)
                    this.m_DevicesDataSource.RaiseDeviceListChanged();
            }
            catch (Exception ex)
            {
                Logger.Log(new ExceptionProperties("Cannot read the devices' charge", ex.Message, ex.ToString()));
            }
            finally
            {
                this.m_RefreshTimer.Start();
            }
        }

        /// <summary>
        /// Tells when a device becomes fully charged, and when a charging device reaches the next
        /// level NotificationFactory has descriptions for, against the reading before. Until the
        /// user has tweeted, the tweet popup follows the fully charged one.
        /// </summary>
        private static void ShowChargeNotification(DevicePresenter device, int oldLevel, bool wasCharged)
        {
            bool fullyCharged = device.IsCharged && !wasCharged;
            bool levelReached = device.IsCharging && NotificationFactory.GetDescriptionLevel(device.BatteryLevel) > NotificationFactory.GetDescriptionLevel(oldLevel);
            if (!fullyCharged && !levelReached)
                return;

            string deviceName = device.DeviceName;
            ushort capacity = (ushort)device.BatteryLevel;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Popup popup = NotificationFactory.ConstructPopup(deviceName, fullyCharged, capacity);
                if (fullyCharged && !Globals.Settings.HasTweeted)
                    popup.Closed += (s, args) => NotificationFactory.ConstructTweetPopup(deviceName).Show();
                popup.Show();
            }));
        }
    }
}
