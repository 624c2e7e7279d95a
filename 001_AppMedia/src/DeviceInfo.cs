/*
 * Wraps one connected mobile device behind a private worker thread whose WPF Dispatcher runs the
 * native device calls that the public properties marshal onto it. The constructor stores the
 * handle and blocks until the worker has published its dispatcher. Reads then pass through Invoke
 * and its typed overloads. Each device read opens a short connection with TryConnect, copies one
 * value and closes it with EndConnection, caching non-empty results in fields so later reads skip
 * the device. Shutdown releases the AFC clients and notification proxies on the worker, then stops
 * its dispatcher, after which Invoke returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace App.Media {


    // AMDeviceConnect, AMDeviceDisconnect, AMDeviceIsPaired, AMDevicePair, AMDeviceValidatePairing, AMDeviceStartSession, AMDeviceStopSession, AMDeviceGetInterfaceType, AMDeviceCopyValue, AMDeviceSetValue, AMDeviceLookupApplications, AMDeviceCreateWakeupToken, AMDeviceWakeupUsingToken, AMSInitialize

    public sealed partial class DeviceInfo {
        /// <summary>
        /// Set by the worker thread in RunOnDispatcher; Invoke throws while it is null or shutting
        /// down, which is why the constructor waits for it.
        /// </summary>
        private Dispatcher uiDispatcher;
        /// <summary>
        /// True only between a successful TryConnect and the matching EndConnection; it keeps
        /// EndConnection from stopping a session that was never started.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Set by Shutdown after ReleaseAll has run; from then on Invoke returns null and IsValid
        /// is false.
        /// </summary>
        private bool shutdownComplete;
        private NotificationProxy primarySession;
        private NotificationProxy secondarySession;
        private int openCount;
        private AfcFileStream primaryLock;
        private AfcFileStream secondaryLock;
        private Action invalidated;
        private Action updated;
        private Action deviceStateChanged;

        /// <summary>
        /// Replaced as a whole by HasApps, keyed by the keys of the dictionary the device returns;
        /// a failed lookup leaves it empty, not null.
        /// </summary>
        private Dictionary<string, AppInfo> appCache;

        private AppEventHandler<DeviceInfo, AppInfo> Settings;
        private AppEventHandler<DeviceInfo, AppInfo> uninstalledHandler;
        private SyncSession syncSession;
        private bool? cachedState;
        private Action<Exception> errorHandler;
        private int cachedNumber;

        private string cachedIdentifier;
        private string cachedProductType;
        private string cachedModelNumber;
        private string cachedDeviceColor;
        private string cachedProperty04;
        private string cachedProperty05;
        private string cachedProperty06;
        private string cachedProperty07;
        private string cachedProperty08;
        private string cachedProperty09;
        private string cachedProperty10;
        private string cachedProperty11;
        private string cachedProperty12;
        private string cachedProperty13;
        private string cachedProperty14;
        private string cachedProperty15;
        private string cachedProperty16;
        private string cachedProperty17;
        private string cachedProperty18;
        private string cachedProperty19;
        private string cachedProperty20;
        private string cachedProperty21;
        private string cachedProperty22;
        private string cachedProperty23;
        private string cachedProperty24;
        private string cachedProperty25;
        private string cachedProperty26;
        private string cachedProperty27;
        private string cachedProperty28;
        private string cachedProperty29;
        private string cachedProperty30;
        private string cachedProperty31;
        private string cachedProperty32;
        private string cachedProperty33;
        private string cachedProperty34;
        /// <summary>
        /// None means not yet resolved, so ReadModelType calls the resolver again on every read
        /// until it yields another value.
        /// </summary>
        private WelteVio.DeviceModelType modelType;
        private string deviceValue00;
        private string deviceValue01;
        private string deviceValue02;
        private string deviceValue03;
        private string deviceValue04;
        private string deviceValue05;
        private string deviceValue06;
        private string deviceValue07;
        private string deviceValue08;
        private string deviceValue09;
        private string deviceValue10;
        private string deviceValue11;
        private string deviceValue12;
        private string deviceValue13;
        private string deviceValue14;
        private string deviceValue15;
        private string deviceValue16;
        private string deviceValue17;
        private string deviceValue18;
        private string deviceValue19;
        private string deviceValue20;
        private string cachedSerial;

        // iTunesMobileDevice
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceConnect(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceDisconnect(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool AMDeviceIsPaired(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDevicePair(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceValidatePairing(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceStartSession(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceStopSession(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern DeviceInterfaceType AMDeviceGetInterfaceType(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll",
            EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceCopyValue(DeviceHandle device, IntPtr domain, IntPtr key);

        [DllImport("iTunesMobileDevice.dll",
            EntryPoint = "AMDeviceSetValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceSetValue(DeviceHandle device, IntPtr domain, IntPtr key, IntPtr value);

        [DllImport("iTunesMobileDevice.dll",
            EntryPoint = "AMDeviceLookupApplications", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceLookupApplications(DeviceHandle device, IntPtr dict, out IntPtr result);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceCreateWakeupToken(DeviceHandle device, int mode, out IntPtr wakeupToken);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceWakeupUsingToken(IntPtr wakeupToken, double timeout);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMSInitialize(DeviceHandle device);

        /// <summary>
        /// Replaced by AttachDevice in the constructor; fallbackDevice is what Handle returns once
        /// this handle is no longer valid.
        /// </summary>
        private DeviceHandle device = new DeviceHandle();
        private DeviceHandle fallbackDevice = new DeviceHandle();
        private string label = DeviceDefaults.Label;
        private bool? cachedFlag0 = null;
        private bool? cachedFlag1 = null;
        private bool? cachedFlag2 = null;
        private bool? cachedFlag3 = null;
        private bool legacyMode = true;
        private Dictionary<string, AfcClient> primaryClients = new Dictionary<string, AfcClient>();
        private Dictionary<string, AfcClient> secondaryClients = new Dictionary<string, AfcClient>();
        private WeakReference connectionReference = new WeakReference(null);

        /// <summary>
        /// The sync session is made before the worker starts, and the constructor returns only
        /// after the dispatcher is published, so Invoke is usable at once.
        /// </summary>
        private DeviceInfo(DeviceHandle deviceHandle) {
            this.syncSession = new SyncSession(this);
            AttachDevice(deviceHandle);
            StartWorkerThread();
        }

        private void StartWorkerThread() {
            Thread thread;

            var waiter = new DispatcherWaiter();
            waiter.owner = this;
            waiter.signal = new ManualResetEvent(false);
            thread = new Thread(new ThreadStart(waiter.RunOnDispatcher));
            // A background thread does not keep the process alive if Shutdown is never called.
            thread.IsBackground = true;
            thread.Name = StringTable.Get(1);
            thread.Start();

            // Blocks until RunOnDispatcher has stored uiDispatcher; returning earlier would let
            // the first Invoke find it null and throw.
            bool started = waiter.signal.WaitOne();
        }

        public object Invoke(Delegate method, params object[] args) {
            // Checked before the dispatcher state so that calls after Shutdown quietly yield null
            // instead of throwing.
            if (shutdownComplete)
                return null;

            if (uiDispatcher == null || uiDispatcher.HasShutdownStarted || uiDispatcher.HasShutdownFinished)
                throw new InvalidOperationException(StringTable.Get(46));

            // Already on the worker thread, so the delegate is called directly through
            // DynamicInvoke; a null method gives null.
            if (uiDispatcher.CheckAccess()) {
                if (method == null)
                    return null;
                if (args == null || args.Length == 0)
                    return method.DynamicInvoke(new object[0]);
                return method.DynamicInvoke(args);
            }

            // From any other thread the call is queued at Normal priority and blocks until the
            // worker has run it, returning its result.
            if (args == null || args.Length == 0)
                return uiDispatcher.Invoke(DispatcherPriority.Normal, method);

            if (args.Length == 1)
                return uiDispatcher.Invoke(DispatcherPriority.Normal, method, args[0]);

            // The dispatcher overload takes the first argument alone and the rest as an array: for
            // args {a, b, c}, a goes first and rest becomes {b, c}.
            object[] rest = new object[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            return uiDispatcher.Invoke(DispatcherPriority.Normal, method, args[0], rest);
        }

        /// <summary>
        /// The typed overloads below pack their arguments into an array for Invoke and cast the
        /// result back; the null that Invoke gives after Shutdown comes back as the default value.
        /// InvokeVoid discards the result.
        /// </summary>
        public void InvokeVoid(Action method) {
            object result = Invoke((Delegate)method, new object[0]);
        }

        public void Invoke<TArg>(Action<TArg> method, TArg arg) {
            object result = Invoke((Delegate)method, new object[] { arg });
        }

        public TResult InvokeFunc<TResult>(Func<TResult> method) {
            // A result that is not a TResult also falls back to the default, so a value-type
            // caller such as IsPrimary never gets a cast exception.
            return Invoke((Delegate)method, new object[0]) is TResult result ? result : default(TResult);
        }

        public TResult Invoke<TResult, TArg>(Func<TArg, TResult> method, TArg arg) {
            return Invoke((Delegate)method, new object[] { arg }) is TResult result ? result : default(TResult);
        }

        public TResult Invoke<TResult, TArg1, TArg2>(Func<TArg1, TArg2, TResult> method, TArg1 arg1, TArg2 arg2) {
            return Invoke((Delegate)method, new object[] { arg1, arg2 }) is TResult result ? result : default(TResult);
        }

        public TResult Invoke<TResult, TArg1, TArg2, TArg3>(Func<TArg1, TArg2, TArg3, TResult> method, TArg1 arg1, TArg2 arg2, TArg3 arg3) {
            return Invoke((Delegate)method, new object[] { arg1, arg2, arg3 }) is TResult result ? result : default(TResult);
        }

        public TResult Invoke<TResult, TArg1, TArg2, TArg3, TArg4>(Func<TArg1, TArg2, TArg3, TArg4, TResult> method, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4) {
            return Invoke((Delegate)method, new object[] { arg1, arg2, arg3, arg4 }) is TResult result ? result : default(TResult);
        }

        public TResult Invoke<TResult, TArg1, TArg2, TArg3, TArg4, TArg5>(Func<TArg1, TArg2, TArg3, TArg4, TArg5, TResult> method, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5) {
            return Invoke((Delegate)method, new object[] { arg1, arg2, arg3, arg4, arg5 }) is TResult result ? result : default(TResult);
        }

        /// <summary>
        /// Returns device only while its IsValid is true, otherwise fallbackDevice.
        /// </summary>
        internal DeviceHandle Handle {
            get {
                if (device.IsValid)
                    return device;

                return fallbackDevice;
            }
        }

        /// <summary>
        /// Reads the handle's validity on the worker thread; after Shutdown InvokeFunc yields
        /// false.
        /// </summary>
        public bool IsPrimary { get { return this.InvokeFunc<bool>(new Func<bool>(ComputeReady)); } }

        private bool ComputeReady() {
            return device.IsValid;
        }

        /// <summary>
        /// The interface the device is connected through (USB or Wi-Fi), read on the worker thread.
        /// </summary>
        public DeviceInterfaceType InterfaceType { get { return this.InvokeFunc<DeviceInterfaceType>(new Func<DeviceInterfaceType>(() => AMDeviceGetInterfaceType(Handle))); } }

        /// <summary>
        /// Carries the owner and the signal into the worker thread, which becomes the device
        /// dispatcher and runs it until Shutdown.
        /// </summary>
        private sealed class DispatcherWaiter {
            internal DeviceInfo owner;
            internal ManualResetEvent signal;

            internal void RunOnDispatcher() {
                // Dispatcher.CurrentDispatcher creates the dispatcher for this thread; it is
                // stored before the signal so the waiting constructor sees it.
                owner.uiDispatcher = Dispatcher.CurrentDispatcher;
                signal.Set();
                // Runs the message loop until InvokeShutdown, after which the method returns and
                // the thread ends.
                Dispatcher.Run();
            }
        }

        /// <summary>
        /// A DeviceInfo for a device that DeviceNotifier reported connected. Each call makes a new
        /// instance with its own worker thread; Shutdown ends it.
        /// </summary>
        public static DeviceInfo FromSession(DeviceSession session) {
            return new DeviceInfo(session.AMDeviceHandle);
        }

        /// <summary>
        /// Stops the worker thread. Later calls through Invoke do nothing and return null.
        /// </summary>
        public void Shutdown() {
            if (shutdownComplete)
                return;
            // ReleaseAll is queued before shutdownComplete is set, because once the flag is true
            // Invoke returns null without running anything.
            InvokeVoid(new Action(ReleaseAll));
            shutdownComplete = true;
            // Stops Dispatcher.Run on the worker thread; a second Shutdown returns early at the
            // flag check.
            uiDispatcher.InvokeShutdown();
        }

        private void ReleaseAll() {
            // Each loop walks a copy of the values, so the enumeration stays valid even if Close
            // changes the dictionary.
            foreach (AfcClient client in new List<AfcClient>(primaryClients.Values))
                client.Close();
            foreach (AfcClient client in new List<AfcClient>(secondaryClients.Values))
                client.Close();
            primaryClients.Clear();
            secondaryClients.Clear();
            // The device's notification proxies stop listening, so no event reaches a shut-down
            // DeviceInfo.
            if (primarySession != null)
                primarySession.ScheduleRelease();
            if (secondarySession != null)
                secondarySession.ScheduleRelease();
        }

        private void AttachDevice(DeviceHandle deviceHandle) {
            this.device = deviceHandle;
        }

        /// <summary>
        /// Reference identity: two instances made by FromSession for the same device compare
        /// unequal.
        /// </summary>
        public static bool AreEqual(DeviceInfo first, DeviceInfo second) {
            return ReferenceEquals(first, second);
        }

        /// <summary>
        /// False once the device handle is gone or the worker has stopped.
        /// </summary>
        public bool IsValid {
            get { return !shutdownComplete && device.IsValid; }
        }

        /// <summary>
        /// True while this program holds the device's sync locks.
        /// </summary>
        public bool IsBusy {
            get { return IsAvailable; }
        }

        private bool HasSubscribers() {
            return openCount > 0;
        }

        public SyncSession SyncSession {
            get { return syncSession; }
        }

        /// <summary>
        /// Connects to the device and starts a lockdown session. On failure every step already
        /// taken is undone and false is returned.
        /// </summary>
        internal bool TryConnect() {
            // Every native step uses Handle rather than device, and a nonzero status counts as
            // failure.
            if (AMDeviceConnect(Handle) != 0)
                return false;
            // The checks short-circuit in order (paired, pairing validated, session started), and
            // the first failure skips the rest; the connection already made is undone before
            // returning.
            if (!AMDeviceIsPaired(Handle) || AMDeviceValidatePairing(Handle) != 0 || AMDeviceStartSession(Handle) != 0) {
                AMDeviceDisconnect(Handle);
                return false;
            }
            connected = true;
            return true;
        }

        /// <summary>
        /// Ends what a successful TryConnect started; without one it does nothing.
        /// </summary>
        internal void EndConnection() {
            if (!connected)
                return;
            // The flag is cleared first, so a second EndConnection does nothing.
            connected = false;
            AMDeviceStopSession(Handle);
            AMDeviceDisconnect(Handle);
        }

        /// <summary>
        /// The device's unique identifier, read once like the other device values.
        /// </summary>
        public string Identifier {
            // The read runs on the worker thread; null comes back while the device has not
            // returned a non-empty value.
            get { return InvokeFunc(new Func<string>(ReadIdentifier)); }
        }

        private string ReadIdentifier() {
            return ReadCachedValue(ref cachedIdentifier, "UniqueDeviceID");
        }

        /// <summary>
        /// The device's model and colour, resolved once from its product type, model number and
        /// colour. None when they match no known model.
        /// </summary>
        public WelteVio.DeviceModelType ModelType {
            get { return InvokeFunc(new Func<WelteVio.DeviceModelType>(ReadModelType)); }
        }

        private WelteVio.DeviceModelType ReadModelType() {
            // When the resolver finds no match, modelType stays None and the next call resolves
            // again, though the three strings then come from their fields without new device reads
            // once each is cached.
            if (modelType == WelteVio.DeviceModelType.None) {
                modelType = DeviceModelResolver.ResolveModel(ReadCachedValue(ref cachedProductType, "ProductType"),
                    ReadCachedValue(ref cachedModelNumber, "ModelNumber"), ReadCachedValue(ref cachedDeviceColor, "DeviceColor"));
            }
            return modelType;
        }

        private string ReadSerialNumber() {
            return ReadCachedValue(ref cachedSerial, "SerialNumber");
        }

        /// <summary>
        /// Only a non-empty value is cached, as in the FetchDeviceValue methods.
        /// </summary>
        private string ReadCachedValue(ref string field, string key) {
            // The device is contacted only while the field is null and TryConnect succeeds; a null
            // or empty value leaves the field null so the next call tries again, and a failed
            // connect just returns the null field.
            if (field == null && TryConnect()) {
                string value = null;
                try {
                    // The value is copied with no domain (IntPtr.Zero); any exception from the
                    // native call or the conversion is swallowed and treated as no value.
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, IntPtr.Zero, NativeCoreFoundation.CreateCFString(key)), true);
                } catch { }
                if (!string.IsNullOrEmpty(value))
                    field = value;
                // Each read opens and closes its own connection, so reading several uncached
                // values makes one connection per value.
                EndConnection();
            }
            return field;
        }

        /// <summary>
        /// A folder of this device's own under the temporary folder, where device files are
        /// copied to be read. Null when it cannot be made.
        /// </summary>
        private System.IO.DirectoryInfo GetWorkingDirectory() {
            try {
                // Falls back to the name device when the identifier is unavailable, so such
                // devices share one folder.
                string name = ReadIdentifier() ?? "device";
                // CreateDirectory returns the folder when it already exists as well; any failure,
                // such as an invalid path, gives null.
                return System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AppMedia", name));
            } catch {
                return null;
            }
        }

        /// <summary>
        /// The device was attached again: the stored state is read anew when next asked.
        /// </summary>
        private void ReleaseStateHandle() {
            // Only cachedState is cleared; the other cached device values are kept.
            cachedState = null;
        }

        /// <summary>
        /// Reads the installed applications into appCache; true when there are any.
        /// </summary>
        private bool HasApps() {
            // Built fresh and assigned to appCache even when connecting or the lookup fails, so a
            // failure leaves an empty cache and the method returns false.
            Dictionary<string, AppInfo> apps = new Dictionary<string, AppInfo>();
            if (TryConnect()) {
                try {
                    IntPtr result;
                    if (AMDeviceLookupApplications(Handle, IntPtr.Zero, out result) == 0) {
                        // Entries whose value is not a Dictionary<object, object> get a null
                        // details argument, and the indexer means a repeated key keeps its last
                        // entry.
                        foreach (KeyValuePair<string, object> app in NativeCoreFoundation.CFDictionaryToStringObjectDictionary(result, true))
                            apps[app.Key] = new AppInfo(app.Key, app.Value as Dictionary<object, object>);
                    }
                } catch { }
                // EndConnection runs after the try, so the session is stopped even when the lookup
                // or conversion throws.
                EndConnection();
            }
            appCache = apps;
            return apps.Count > 0;
        }
    }
}
