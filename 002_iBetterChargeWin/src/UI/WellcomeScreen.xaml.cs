/*
 * A welcome window that plays a scripted slide show by moving startScreen up in fixed steps and
 * animating each slide's text. When content is first rendered, the intro storyboards run. StartBtn
 * then drives a chain of pool work items that post each slide to the UI Dispatcher and sleep 3000
 * ms between slides, ending in StartNoDevices. That step either queues the final slide or enables
 * a 5000 ms timer that polls the static AnyDeviceConnected flag. Minimize and restore send
 * WM_SYSCOMMAND to m_hWnd, which stays IntPtr.Zero until MenuView_OnLoaded has stored the handle
 * and hooked WindowProc to handle those messages.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using iBetterChargeWin.UserControls;
using Common;
using Common.Animations;
using Timer = System.Timers.Timer;
using System.Timers;

namespace iBetterChargeWin.UI
{
    public sealed partial class WellcomeScreen
    {
        /// <summary>
        /// Standard Win32 WM_SYSCOMMAND message id; ScMinimize and ScRestore are the SC_MINIMIZE
        /// and SC_RESTORE values it carries in wParam, and WindowProc compares against the same
        /// three constants.
        /// </summary>
        private const uint WmSysCommand = 0x0112;
        private const int ScMinimize = 0xF020;
        private const int ScRestore = 0xF120;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, not the UI thread. A new Timer
        /// starts disabled, so polling begins only when StartNoDevices sets Enabled.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Set in MenuView_OnLoaded; until then it holds IntPtr.Zero, so MinimizeButton_Click and
        /// DisplayNormal depend on the window having loaded first.
        /// </summary>
        private IntPtr m_hWnd;

        /// <summary>
        /// Because AnyDeviceConnected is static, creating any instance overwrites the flag for
        /// every instance; with the default argument it is reset to false. The interval is set
        /// here, but the timer is not started.
        /// </summary>
        public WellcomeScreen(string deviceName = null, bool connected = false) 
        {
            InitializeComponent();
            DeviceName = deviceName;
            AnyDeviceConnected = connected;
            _timer = new Timer();
            _timer.Elapsed += UpdateTimerAsync;
            _timer.Interval = 5000;
        }

        /// <summary>
        /// The registered default is string.Empty, but the constructor always calls SetValue, so
        /// with no name given the property holds null rather than the default.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string),typeof(WellcomeScreen),new PropertyMetadata(string.Empty));

        /// <summary>
        /// Read from pool threads in UpdateTimerAsync and StartNoDevices. Only a true value lets
        /// the flow go past the "no devices" slide to the final step.
        /// </summary>
        public static bool AnyDeviceConnected { get; set; }

        /// <summary>
        /// A CLR wrapper over DeviceNameProperty; GetValue and SetValue must run on the window's UI
        /// thread, which is where the constructor calls them.
        /// </summary>
        public string DeviceName { 
            get 
            {
                return (string)GetValue(DeviceNameProperty);
            }
            set 
            {
                SetValue(DeviceNameProperty, value);
            }
        }

        /// <summary>
        /// Lets callers force an immediate check without waiting for the next tick. It does nothing
        /// until StartNoDevices has enabled the timer, nor once a connected device has stopped it.
        /// </summary>
        public void RequireTimerUpdate()
        {
            if (_timer.Enabled) 
            {
                UpdateTimerAsync(this, null);
            }
        }

        /// <summary>
        /// Runs on a System.Timers thread or the calling thread. The work is moved to the pool so
        /// the 3000 ms pause before the final step never blocks the caller. The first check that
        /// finds a device connected stops the timer, so the final step is queued once.
        /// </summary>
        private void UpdateTimerAsync(Object sender, ElapsedEventArgs args) 
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (WellcomeScreen.AnyDeviceConnected)
                {
                    _timer.Enabled = false;
                    Thread.Sleep(3000);
                    NavigateToFinalWsStep();
                }
            });
        }

        /// <summary>
        /// Two independent Dispatcher posts each build a storyboard on startScreen (500 ms and 1000
        /// ms). FillBehavior.Stop lets the animated value fall back once each ends. The 500 ms one
        /// chains text1's animation, so text1 moves before text2. Only after text2's storyboard
        /// completes do DratedexLogo2x and StartBtn animate toward 0.4 and 0.9.
        /// </summary>
        private void popupElement_ContentRendered(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                _ = startScreen.CreateStoryboard(this)
                  .AddDoubleAnimation(500, 1, new DefaultEasingFunction(), FillBehavior.Stop)
                  .OnCompleted(delegate (object s, EventArgs ee)
                  {
                      text1.CreateStoryboard(this)
                      .AddDoubleAnimation(1000, 1, new CubicEase(), FillBehavior.HoldEnd)
                      .AddTranslateYAnimation(300, 100, 150, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                      .OnCompleted(null);
                  });
                // DispatcherOperationCallback must return an object; the result is not used.
                return null;
            }), null);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
            {
                _ = startScreen.CreateStoryboard(this)
                .AddDoubleAnimation(1000, 1, new DefaultEasingFunction(), FillBehavior.Stop)
                .OnCompleted(delegate (object s, EventArgs ee)
                {
                   text2.CreateStoryboard(this)
                   .AddDoubleAnimation(500, 1, new CubicEase(), FillBehavior.HoldEnd)
                   .AddTranslateYAnimation(1500, 100, 210, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                   .OnCompleted(delegate(object s2,EventArgs e2)
                   {
                       // This completion handler already runs on the Dispatcher; posting both
                       // animations as separate Normal-priority operations queues them in order,
                       // so the logo's storyboard is created before the button's.
                       Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                       {
                           DratedexLogo2x.CreateStoryboard(this)
                           .AddDoubleAnimation(500,0.4,new CubicEase(), FillBehavior.HoldEnd)
                           .OnCompleted(null);
                           return null;
                       }),null);
                       Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                       {
                           StartBtn.CreateStoryboard(this)
                           .AddDoubleAnimation(500,0.9,new CubicEase(),FillBehavior.HoldEnd)
                           .OnCompleted(null);
                           return null;
                       }),null);
                   });
                    
                });
                return null;
            }), null);
        }
        /// <summary>
        /// Pressing this control closes the window, the same as ExitButton_Click.
        /// </summary>
        private void StartUsingBtn_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each nested pool work item posts one slide and then blocks its own pool thread for 3000
        /// ms before queuing the next. Slides therefore land at about 0 s (-434), 3 s (-868), 6 s
        /// (-1302) and 9 s (-1736), and StartNoDevices is called at about 12 s. Sleeping on pool
        /// threads keeps the UI thread free to run the posted storyboards.
        /// </summary>
        private void StartBtn_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(s3 =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                {
                    // Slide offsets go in steps of 434: -434, -868, -1302, -1736, -2170, -2604.
                    // Each step moves startScreen up by one slide height. Changing the slide
                    // height means changing all of these values.
                    startScreen.CreateStoryboard(this).AddTranslateYAnimation(1200, 0, -434, 0, 0, new CubicEase(), FillBehavior.HoldEnd).OnCompleted(null);
                    // BeginTime(200) starts the slide text 200 ms after startScreen begins moving,
                    // so the text arrives slightly behind its slide.
                    scr2Text1.CreateStoryboard(this)
                    .BeginTime(200, FillBehavior.HoldEnd)
                    .AddTranslateYAnimation(1200, 0, 0, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                    .OnCompleted(null);
                    return null;
                }), null);
                Thread.Sleep(3000);
                ThreadPool.QueueUserWorkItem(s2 =>
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                    {
                        startScreen.CreateStoryboard(this).AddTranslateYAnimation(1200, 0, -868, 0, 0, new CubicEase(), FillBehavior.HoldEnd).OnCompleted(null);
                        scr3Text1.CreateStoryboard(this)
                        .BeginTime(200, FillBehavior.HoldEnd)
                        .AddTranslateYAnimation(1200, 0, 0, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                        .OnCompleted(null);
                        return null;
                    }), null);
                    Thread.Sleep(3000);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                        {
                            // From this slide on, the text storyboards get increasing BeginTime
                            // delays (200, then 400 ms) so the lines follow one another.
                            startScreen.CreateStoryboard(this).AddTranslateYAnimation(1200, 0, -1302, 0, 0, new CubicEase(), FillBehavior.HoldEnd).Start(null);
                            scr4text1.CreateStoryboard(this)
                            .BeginTime(200, FillBehavior.HoldEnd)
                            .AddTranslateYAnimation(1200, 0, 0, 0, 140, new CubicEase(), FillBehavior.HoldEnd)
                            .Start(null);
                            scr4text2.CreateStoryboard(this)
                            .BeginTime(400, FillBehavior.HoldEnd)
                            .AddTranslateYAnimation(1200, 0, 0, 0, 100, new CubicEase(), FillBehavior.HoldEnd)
                            .Start(null);
                            return null;
                        }), null);
                        Thread.Sleep(3000);
                        ThreadPool.QueueUserWorkItem(s4 =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                            {
                                // Here startScreen itself is delayed 200 ms and its text 400 ms,
                                // so this slide starts later than the earlier ones relative to its
                                // post.
                                startScreen.CreateStoryboard(this).AddTranslateYAnimation(1200, 0, -1736, 0, 0, new CubicEase(), FillBehavior.HoldEnd).BeginTime(200,FillBehavior.HoldEnd).Start(null);
                                scr5text1.CreateStoryboard(this)
                                .AddTranslateYAnimation(1200, 0, 0, 0, 120, new CubicEase(), FillBehavior.HoldEnd)
                                .BeginTime(400, FillBehavior.HoldEnd).Start(null);
                                return null;
                            }), null);
                            Thread.Sleep(3000);
                            // Runs on the last pool thread after its 3000 ms pause; StartNoDevices
                            // queues its own work item, so this thread returns right away.
                            StartNoDevices();
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Public, so callers can show the "connect" slide (-2170) directly. Its three text lines
        /// start 200, 400 and 600 ms after the slide begins moving.
        /// </summary>
        public void StartNoDevices() 
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                {
                    startScreen.CreateStoryboard(this).AddTranslateYAnimation(1200, 0, -2170, 0, 0, new CubicEase(), FillBehavior.HoldEnd).OnCompleted(null);
                    scr6text1.CreateStoryboard(this)
                    .BeginTime(200, FillBehavior.HoldEnd)
                    .AddTranslateYAnimation(1200, 0, 100, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                    .Start(null);
                    scr6text2.CreateStoryboard(this)
                    .BeginTime(400, FillBehavior.HoldEnd)
                    .AddTranslateYAnimation(1200, 0, 220, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                    .Start(null);
                    scr6text3.CreateStoryboard(this)
                    .BeginTime(600, FillBehavior.HoldEnd)
                    .AddTranslateYAnimation(1200, 0, 255, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                    .Start(null);
                    return null;
                }), null);
                // Checked right after the animation is posted, not after it finishes. If a device
                // is already connected, UpdateTimerAsync's 3000 ms pause is what keeps this slide
                // on screen before the final step.
                if (AnyDeviceConnected)
                {
                    UpdateTimerAsync(this, null);
                    return;
                }
                // From here the timer fires every 5000 ms and calls UpdateTimerAsync. That only
                // navigates once AnyDeviceConnected becomes true, and then stops the timer.
                _timer.Enabled = true;
            });
        }

        /// <summary>
        /// Called only from UpdateTimerAsync's pool work item; it queues a further work item so the
        /// posted animation runs on the UI Dispatcher.
        /// </summary>
        protected void NavigateToFinalWsStep()
        {
            ThreadPool.QueueUserWorkItem(s5 =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                {
                    // The final step scrolls to -2604, one slide past the "connect your device"
                    // step at -2170.
                    startScreen.CreateStoryboard(this).AddTranslateYAnimation(1200, 0, -2604, 0, 0, new CubicEase(), FillBehavior.HoldEnd).OnCompleted(null);
                    // The three final-slide text lines are staggered by 200, 400 and 600 ms,
                    // matching the timing of the "connect" slide.
                    scr7text1.CreateStoryboard(this)
                .BeginTime(200, FillBehavior.HoldEnd)
                .AddTranslateYAnimation(1200, 0, 80, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                .Start(null);
                    scr7text2.CreateStoryboard(this)
                    .BeginTime(400, FillBehavior.HoldEnd)
                    .AddTranslateYAnimation(1200, 0, 180, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                    .Start(null);
                    scr7text3.CreateStoryboard(this)
                    .BeginTime(600, FillBehavior.HoldEnd)
                    .AddTranslateYAnimation(1200, 0, 210, 0, 0, new CubicEase(), FillBehavior.HoldEnd)
                    .Start(null);
                    return null;
                }), null);
            });
        }

        /// <summary>
        /// Minimizing goes through WM_SYSCOMMAND instead of setting WindowState directly, so
        /// WindowProc handles it the same way as a system-menu minimize.
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            NativeWindowMessenger.SendMessage(m_hWnd, WmSysCommand, ScMinimize, 0);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Dragging is handed to WindowDragTaskActivity, passing this window.
        /// </summary>
        private void dragBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowDragTaskActivity.WmNcLButtonDownMessage(this);
        }

        /// <summary>
        /// Public restore entry point; like minimize, it is routed through WindowProc via
        /// SC_RESTORE and needs m_hWnd from MenuView_OnLoaded.
        /// </summary>
        public void DisplayNormal()
        {
            NativeWindowMessenger.SendMessage(m_hWnd, WmSysCommand, ScRestore, 0);
        }

        /// <summary>
        /// The handle exists only once the window has loaded, which is why the handle is read and
        /// the hook installed here rather than in the constructor.
        /// </summary>
        private void MenuView_OnLoaded(object sender, RoutedEventArgs e)
        {
            m_hWnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(m_hWnd).AddHook(WindowProc);
        }

        /// <summary>
        /// Only exact SC_MINIMIZE and SC_RESTORE values are marked handled, which stops default
        /// system processing for them. Every other message, including other WM_SYSCOMMAND codes,
        /// returns with handled unchanged and gets normal processing.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmSysCommand)
            {
                if ((wParam.ToInt32()) == ScMinimize)
                {
                    try
                    {
                        // Any exception from setting WindowStyle is discarded, so the minimize
                        // below still happens.
                        WindowStyle = WindowStyle.None;
                    }catch{}
                    WindowState = WindowState.Minimized;
                    handled = true;
                }
                else if (wParam.ToInt32() == ScRestore)
                {
                    // The state is restored before WindowStyle is set, the reverse of the minimize
                    // order; here too a failure to set the style is ignored.
                    WindowState = WindowState.Normal;
                    try
                    {
                        WindowStyle = WindowStyle.None;
                    }catch {}
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
    }
}
