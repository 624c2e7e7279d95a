/*
 * Wraps a native notification-proxy service on a connected device: it starts the service,
 * registers a callback for incoming notifications, lets callers post a small set of outgoing
 * notifications and subscribe to device events, and raises DeviceEvent when an incoming name
 * matches a known event. Two static tables, built once, map enum values to wire names taken from
 * StringTable. Posting and observing translate an enum value to its name, and the callback
 * translates a name back to an enum value by linear search. Calls that post, observe or release
 * are routed through the device's Invoke helpers. A proxy comes only from Create, and
 * ScheduleRelease shuts the service down and clears Handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Media
{
    public sealed class NotificationProxy : ServiceConnection
    {
        /// <summary>
        /// Values start at 1, so default(DeviceEventKind) is 0, which no member names;
        /// TryGetEventKind hands out that value when no name matches.
        /// </summary>
        public enum DeviceEventKind
        {
            DeviceAttached = 1,
            DeviceDetached = 2,
            SyncStarted = 3,
            SyncFinished = 4,
            SyncFailed = 5,
            BackupStarted = 6,
            BackupFinished = 7,
            RestoreStarted = 8,
            RestoreFinished = 9,
            PairingStarted = 10,
            PairingFinished = 11,
            PairingFailed = 12,
            ActivationStarted = 13,
            ActivationFinished = 14,
            StorageChanged = 15,
            StorageFull = 16,
            MediaChanged = 17,
            MediaSynced = 18,
            AppInstalled = 19,
            AppRemoved = 20,
            LockStateChanged = 21,
            SettingsChanged = 22,
            SyncRequested = 23,
            SyncAllowed = 24,
            SyncCancelled = 25
        }

        /// <summary>
        /// Only these four names can be posted; TryPostNotification returns false for any other
        /// value, such as a cast integer.
        /// </summary>
        public enum NotificationName
        {
            ProxyReady = 1,
            ProxyAttached = 2,
            ProxyDetached = 3,
            ProxyClosed = 4
        }

        /// <summary>
        /// Filled once in the static constructor and only read afterwards; Dictionary.Add throws on
        /// a duplicate key, so each member is present at most once.
        /// </summary>
        private static readonly Dictionary<NotificationName, string> DictAMNotificationForName;
        /// <summary>
        /// Event-to-name lookups are keyed, but TryGetEventKind scans the values, so if two events
        /// shared a name the first one enumerated would win.
        /// </summary>
        private static readonly Dictionary<DeviceEventKind, string> DictEventNames;

        /// <summary>
        /// Public and not readonly, so a change after the type loads affects only proxies created
        /// afterwards.
        /// </summary>
        public static string ServiceName;

        [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
        private delegate void NotificationCallback (IntPtr notificationCFStringPtr, IntPtr state);
        /// <summary>
        /// Kept in a field for the proxy's lifetime so the garbage collector cannot reclaim the
        /// delegate while native code still holds it for callbacks.
        /// </summary>
        private readonly NotificationCallback       callbackForwarder;

        /// <summary>
        /// Every import below returns an int status, and the callers treat 0 as success; this class
        /// calls only the Secure variants.
        /// </summary>
        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDPostNotification (IntPtr ptrNotificationProxyClient, IntPtr CFStringRef_notificationName, IntPtr state);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDSecurePostNotification (IntPtr ptrNotificationProxyClient, IntPtr CFStringRef_notificationName, IntPtr state);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDObserveNotification (IntPtr ptrNotificationProxyClient, IntPtr CFStringRef_notificationName);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDSecureObserveNotification (IntPtr ptrNotificationProxyClient, IntPtr CFStringRef_notificationName);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDListenForNotifications (IntPtr ptrNotificationProxyClient, NotificationCallback callback, IntPtr ptrCallbackData);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDSecureListenForNotifications (IntPtr ptrNotificationProxyClient, NotificationCallback callback, IntPtr ptrCallbackData);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDShutdownNotificationProxy (IntPtr ptrNotificationProxyClient);

        [DllImport ("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int AMDSecureShutdownNotificationProxy (IntPtr ptrNotificationProxyClient);

        static NotificationProxy()
        {
            ServiceName = StringTable.Get (21120);

            Dictionary<NotificationName, string> mapN = new Dictionary<NotificationName, string>();

            mapN.Add (NotificationName.ProxyReady,    StringTable.Get (21191));
            mapN.Add (NotificationName.ProxyAttached, StringTable.Get (21266));
            mapN.Add (NotificationName.ProxyDetached, StringTable.Get (21339));
            mapN.Add (NotificationName.ProxyClosed,   StringTable.Get (21414));

            DictAMNotificationForName = mapN;

            Dictionary<DeviceEventKind, string> mapE = new Dictionary<DeviceEventKind, string>();

            mapE.Add (DeviceEventKind.DeviceAttached,     StringTable.Get (21493));
            mapE.Add (DeviceEventKind.DeviceDetached,     StringTable.Get (21576));
            mapE.Add (DeviceEventKind.SyncStarted,        StringTable.Get (21661));
            mapE.Add (DeviceEventKind.SyncFinished,       StringTable.Get (21744));
            mapE.Add (DeviceEventKind.SyncFailed,         StringTable.Get (21823));
            mapE.Add (DeviceEventKind.BackupStarted,      StringTable.Get (21916));
            mapE.Add (DeviceEventKind.BackupFinished,     StringTable.Get (22007));
            mapE.Add (DeviceEventKind.RestoreStarted,     StringTable.Get (22092));
            mapE.Add (DeviceEventKind.RestoreFinished,    StringTable.Get (22187));
            mapE.Add (DeviceEventKind.PairingStarted,     StringTable.Get (22266));
            mapE.Add (DeviceEventKind.PairingFinished,    StringTable.Get (22345));
            mapE.Add (DeviceEventKind.PairingFailed,      StringTable.Get (22436));
            mapE.Add (DeviceEventKind.ActivationStarted,  StringTable.Get (22521));
            mapE.Add (DeviceEventKind.ActivationFinished, StringTable.Get (22596));
            mapE.Add (DeviceEventKind.StorageChanged,     StringTable.Get (22685));
            mapE.Add (DeviceEventKind.StorageFull,        StringTable.Get (22768));
            mapE.Add (DeviceEventKind.MediaChanged,       StringTable.Get (22845));
            mapE.Add (DeviceEventKind.MediaSynced,        StringTable.Get (22922));
            mapE.Add (DeviceEventKind.AppInstalled,       StringTable.Get (23003));
            mapE.Add (DeviceEventKind.AppRemoved,         StringTable.Get (23092));
            mapE.Add (DeviceEventKind.LockStateChanged,   StringTable.Get (23173));
            mapE.Add (DeviceEventKind.SettingsChanged,    StringTable.Get (23252));
            mapE.Add (DeviceEventKind.SyncRequested,      StringTable.Get (23329));
            mapE.Add (DeviceEventKind.SyncAllowed,        StringTable.Get (23382));
            mapE.Add (DeviceEventKind.SyncCancelled,      StringTable.Get (23461));

            DictEventNames = mapE;
        }

        /// <summary>
        /// Private, so instances come only from NewProxy, which also registers the listener.
        /// </summary>
        private NotificationProxy (DeviceInfo parent, IntPtr handle) : base (parent, handle)
        {
            callbackForwarder = new NotificationCallback (HandleNotificationSubscriptionCallback);
        }

        /// <summary>
        /// Compares each table value to the name with ordinal string equality. For example, a name
        /// equal to the DeviceDetached entry yields DeviceDetached and true; an unknown name yields
        /// 0 and false.
        /// </summary>
        private static bool TryGetEventKind (string notificationName, out DeviceEventKind kind)
        {
            foreach (KeyValuePair<DeviceEventKind, string> pair in DictEventNames)
            {
                if (pair.Value == notificationName)
                {
                    kind = pair.Key;
                    return true;
                }
            }

            kind = default (DeviceEventKind);
            return false;
        }

        /// <summary>
        /// Checks parent before any native work, then runs NewProxy through the parent's Invoke
        /// helper and returns its result, which may be null.
        /// </summary>
        internal static NotificationProxy Create (DeviceInfo parent)
        {
            if (parent == null)
                throw new ArgumentNullException ("parent");
            if (!parent.IsValid)
                throw new ArgumentException ("parent has an invalid handle", "parent");

            return parent.Invoke<NotificationProxy, DeviceInfo>
                (new Func<DeviceInfo, NotificationProxy> (NewProxy), parent);
        }

        private static NotificationProxy NewProxy (DeviceInfo device)
        {
            NotificationProxy proxy;
            IntPtr npc;

            // npc holds a usable native client handle only when this call returns 0; on any other
            // status no proxy is built.
            if (ServiceConnection.AMDeviceSecureStartService (device.Handle, NativeCoreFoundation.CreateCFString (ServiceName), 0, out npc) == 0)
            {
                proxy = new NotificationProxy (device, npc);

                // If listening cannot be set up, the service is shut down again and the caller
                // gets null rather than a proxy that would never raise DeviceEvent. Callers of
                // Create must handle null.
                if (AMDSecureListenForNotifications (npc, proxy.callbackForwarder, IntPtr.Zero) != 0) // returns 0 on success
                {
                    // The shutdown status is not checked; the caller gets null either way.
                    AMDSecureShutdownNotificationProxy (npc);
                    proxy = null;
                }
            }
            else
            {
                proxy = null;
            }
            return proxy;
        }

        /// <summary>
        /// The shutdown itself happens in ReleaseCallback via the device's invoke helper; when a
        /// second release runs after the first, Handle is already zero and it returns early.
        /// </summary>
        internal void ScheduleRelease ()
        {
            ConnectedDevice.InvokeVoid (new Action (ReleaseCallback));
        }

        void ReleaseCallback ()
        {
            int ret;

            if (Handle == IntPtr.Zero) return;

            // Handle is cleared after this call whatever it returns, so a failed shutdown is never
            // retried by a later release.
            ret = AMDSecureShutdownNotificationProxy (Handle);

            Handle = System.IntPtr.Zero;
        }

        /// <summary>
        /// An enum value missing from the table returns false without any native call; otherwise
        /// the result is true only when the native post returns 0.
        /// </summary>
        public bool TryPostNotification (NotificationName notification)
        {
            string deviceNotificationName; 

            // The string looked up here, not the enum value, is what crosses into the invoked
            // callback.
            if (DictAMNotificationForName.TryGetValue (notification, out deviceNotificationName))
                return ConnectedDevice.Invoke<bool, string> (new Func<string, bool> (PostNotificationCallback), deviceNotificationName);

            return false;
        }

        /// <summary>
        /// Uses the current Handle, so after a release has cleared it the native call receives a
        /// zero handle.
        /// </summary>
        bool PostNotificationCallback (string notificationName)
        {
            return AMDSecurePostNotification (Handle, NativeCoreFoundation.CreateCFString (notificationName), IntPtr.Zero) == 0;
        }

        /// <summary>
        /// Whether or not the lookup succeeded, the event and the outcome are passed to the debug
        /// message box before returning.
        /// </summary>
        public bool TryObserveEvent (DeviceEventKind deviceEvent)
        {
            string notification; 

            bool rc;

            if (DictEventNames.TryGetValue (deviceEvent, out notification))
                rc = ConnectedDevice.Invoke<bool, string> (new Func<string, bool> (ObserveNotificationCallback), notification);
            else
                rc = false;

            DiagnosticLogger.DebugModeMsgBox (StringTable.Get (21008) + deviceEvent + StringTable.Get (21101) + rc);

            return rc;
        }

        bool ObserveNotificationCallback (string notificationName)
        {
            // Returns true only on status 0; the registration itself does not raise DeviceEvent,
            // which comes later through the listener callback.
            return AMDSecureObserveNotification (Handle, NativeCoreFoundation.CreateCFString (notificationName)) == 0;
        }

        /// <summary>
        /// Called by native code with the incoming notification's name. state is ignored, matching
        /// the IntPtr.Zero passed at registration. Null strings and names without a matching event
        /// are dropped with no event raised.
        /// </summary>
        void HandleNotificationSubscriptionCallback (IntPtr notificationCFStringPtr, IntPtr state)
        {
            string foundType = NativeCoreFoundation.CFStringToString (notificationCFStringPtr, false);

            DeviceEventKind notification;

            if ((foundType != null) && (TryGetEventKind (foundType, out notification)))
                HandleSubscriptionInfo (notification);
        }

        void HandleSubscriptionInfo (DeviceEventKind notification)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot turn the invocation into a null dereference.
            System.Action<DeviceEventKind> cb = DeviceEvent;

            if (cb != null) cb (notification);
        }

        /// <summary>
        /// Raised with the matched kind for each recognised incoming notification; with no
        /// subscribers, notifications are discarded.
        /// </summary>
        public event System.Action<DeviceEventKind> DeviceEvent;
    }
}
