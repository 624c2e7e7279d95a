/*
 * Runs the WPF application's lifetime. OnStartup builds an analytics tracker and then calls
 * RegisterEvents, which logs a launch event and reads an opt-out flag from the local-machine
 * registry. It then hands the command-line arguments to CommandLineArgsProcessor, which opens the
 * main window modally, so startup does not return until that window closes. OnExit closes every
 * window still open before the base handler runs, and SaveResourceFolder separately copies
 * matching embedded resources to disk.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using Microsoft.Win32;
using Common;

namespace iBetterChargeWin
{
    public sealed partial class App : Application
    {
        /// <summary>
        /// Set once in OnStartup and read through CurrentTracker; it stays null until startup has
        /// run.
        /// </summary>
        private AnalyticsTracker m_CurrentTracker;
        private bool m_AllowAnalyticsTracking;

        public App()
        {
            
        }

        /// <summary>
        /// Null when the running Application is not this App type.
        /// </summary>
        public static App CurrentApp
        {
            get
            {
                return System.Windows.Application.Current as App;
            }
        }

        public AnalyticsTracker CurrentTracker
        {
            get
            {
                return this.m_CurrentTracker;
            }

            private set
            {
                this.m_CurrentTracker = value;
            }
        }

        public bool AllowAnalyticsTracking
        {
            get
            {
                return this.m_AllowAnalyticsTracking;
            }

            private set
            {
                this.m_AllowAnalyticsTracking = value;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Created before the main window is shown, so CurrentTracker is already set for
            // anything that window does.
            this.CurrentTracker = new AnalyticsTracker(new TrackerSettings("<tracker-setting-1>", "<tracker-setting-2>", @"SOFTWARE\Dratedex\iBetterChargeWin"));

            //Registering the trackking events.
            this.RegisterEvents();

            CommandLineArgsProcessor.ProcessArgs(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            foreach (var i in Current.Windows)
            {
                Window window = i as Window;
                window.Close();
            }

            base.OnExit(e);
        }

        /// <summary>
        /// Keys are matched by substring, so folder "img" also picks up any key that contains "img"
        /// elsewhere. The output name starts one character after the dot before "Resources.", so
        /// key "A.Resources.logo.png" becomes the file "Resources.logo.png" under
        /// pathToSave\Resources. A key without ".Resources." keeps its whole name, because -1 + 1
        /// is 0. The Resources folder must already exist. Any exception ends the whole loop
        /// silently and leaves files already written in place.
        /// </summary>
        public static void SaveResourceFolder(string folder, string pathToSave)
        {
            UnmanagedMemoryStream stream = null;
            try
            {
                Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                string resourceFileName = String.Concat(asm.GetName().Name, ".Properties.Resources");
                ResourceManager rs = new ResourceManager(resourceFileName, asm);
                // Falls back to parent cultures when the current UI culture has no resource set of
                // its own.
                ResourceSet resourceSet = rs.GetResourceSet(culture, true, true);
                foreach (DictionaryEntry entry in resourceSet)
                {
                    if (entry.Key.ToString().IndexOf(folder) >= 0)
                    {
                        stream = entry.Value as UnmanagedMemoryStream;
                        byte[] byteArray = new byte[stream.Length];
                        int read = stream.Read(byteArray, 0, byteArray.Length);
                        string name = entry.Key.ToString();
                        int index = name.IndexOf(".Resources.") + 1;
                        int length = name.Length - index;
                        string fileToCreate = name.Substring(index, length);
                        FileStream fs = new FileStream(Path.Combine(pathToSave, "Resources", fileToCreate), FileMode.Create);
                        fs.Write(byteArray, 0, byteArray.Length);
                        fs.Close();
                        stream.Close();
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        private void RegisterEvents()
        {
            //Application lifetime events.
            GoogleAnalytics.Tracker.AnalyticsEvents.Register("Application Started");

            //This method should be called to set the software opt out for customer providing aggregated data.
            GoogleAnalytics.Tracker.AnalyticsEvents.Instance.SetSoftwareOptOut(false);

            try
            {
                // The key is opened read-only, and a missing key leaves the opt-out at false. A
                // missing WTMT value also gives false, because Convert.ToBoolean of null returns
                // false.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dratedex\iBetterChargeWin", false);
                if (key != null)
                {
                    GoogleAnalytics.Tracker.AnalyticsEvents.Instance.SetSoftwareOptOut(Convert.ToBoolean(key.GetValue(@"WTMT", null)));
                }
            }
            catch (Exception e)
            {
                // A value that cannot convert to bool, or a registry access error, is reported as
                // an event with its message and stack trace and does not stop startup.
                GoogleAnalytics.Tracker.AnalyticsEvents.Register(string.Format("{0} {1}", e.Message, e.StackTrace));
            }
        }
    }
}
