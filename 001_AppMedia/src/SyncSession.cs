using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Common.WinInterop;

namespace App.Media {
    /// <summary>
    /// The sync conversation with one device: the track changes a scan found are sent through it.
    /// Each step is one message to the device's sync service, a dictionary whose Command key names
    /// it, and one answer, whose Status is OK when the device goes along. A sync is BeginSync
    /// (SendFileList), Records (SendFiles), Files (FilterRequests), then HostInfo, which ends it,
    /// or SyncFailed. The service is started with the first message.
    /// </summary>
    public sealed class SyncSession : ServiceConnection {
        public const string ServiceName = "com.apple.atc";
        private const int BinaryFormat = 200;

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDServiceConnectionSendMessage(IntPtr connection, IntPtr message, int format);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDServiceConnectionReceiveMessage(IntPtr connection, out IntPtr message, out int format);

        public SyncSession(DeviceInfo device) : base(device, IntPtr.Zero) {
        }

        /// <summary>
        /// True when the native device library that syncs go through is in place and has the
        /// service message calls.
        /// </summary>
        public static bool CanSync() {
            if (!ItunesLocator.TryInstallLocatedComponents()) {
                return false;
            }
            IntPtr module = NativeMethods.LoadLibrary("iTunesMobileDevice.dll");
            return module != IntPtr.Zero
                && NativeMethods.GetProcAddress(module, "AMDServiceConnectionSendMessage") != IntPtr.Zero
                && NativeMethods.GetProcAddress(module, "AMDServiceConnectionReceiveMessage") != IntPtr.Zero;
        }

        /// <summary>
        /// Asks the device to sync the kinds that have records, with their record counts.
        /// </summary>
        public bool SendFileList(Dictionary<DataInfo, List<Dictionary<string, object>>> recordsByKind) {
            Dictionary<string, object> kinds = new Dictionary<string, object>();
            foreach (KeyValuePair<DataInfo, List<Dictionary<string, object>>> pair in recordsByKind) {
                kinds[pair.Key.Kind.ToString()] = pair.Value.Count;
            }
            return IsAccepted(this.Exchange(Message("BeginSync", "Kinds", kinds)));
        }

        /// <summary>
        /// Sends the records of each kind.
        /// </summary>
        public bool SendFiles(Dictionary<DataInfo, List<Dictionary<string, object>>> recordsByKind) {
            Dictionary<string, object> records = new Dictionary<string, object>();
            foreach (KeyValuePair<DataInfo, List<Dictionary<string, object>>> pair in recordsByKind) {
                records[pair.Key.Kind.ToString()] = pair.Value.ToArray();
            }
            return IsAccepted(this.Exchange(Message("Records", "Records", records)));
        }

        /// <summary>
        /// Tells the device the id, path and size of each new track's file; the files it accepts
        /// are copied to their paths on the device. acceptedItems holds the items whose files were
        /// accepted and copied. True when that is every new file.
        /// </summary>
        public bool FilterRequests(List<MediaItem> items, out List<MediaItem> acceptedItems) {
            acceptedItems = new List<MediaItem>();
            List<MediaItem> newItems = items.FindAll(item => item.Track.HasNoSource);
            if (newItems.Count == 0) {
                return true;
            }
            object[] files = new object[newItems.Count];
            for (int i = 0; i < newItems.Count; i++) {
                Dictionary<string, object> file = new Dictionary<string, object>();
                file["Id"] = newItems[i].Id;
                file["Path"] = newItems[i].TargetPath;
                file["Size"] = newItems[i].Metadata.FileSize;
                files[i] = file;
            }
            Dictionary<string, object> answer = this.Exchange(Message("Files", "Files", files));
            object accepted;
            if (!IsAccepted(answer) || !answer.TryGetValue("Accepted", out accepted) || !(accepted is object[])) {
                return false;
            }
            List<object> acceptedIds = new List<object>((object[])accepted);
            AfcClient client = this.Device.GetClient(StringTable.Get(1065));
            foreach (MediaItem item in newItems) {
                if (client == null || !acceptedIds.Contains(item.Id)) {
                    continue;
                }
                try {
                    using (FileStream source = File.OpenRead(item.SourcePath)) {
                        if (client.UploadFile(item.TargetPath, source)) {
                            acceptedItems.Add(item);
                        }
                    }
                }
                catch (IOException) {
                }
            }
            return acceptedItems.Count == newItems.Count;
        }

        /// <summary>
        /// The last message of a sync: the device keeps the host's name and ends the sync.
        /// </summary>
        public bool TrySendHostInfo() {
            return IsAccepted(this.Exchange(Message("HostInfo", "HostName", Environment.MachineName)));
        }

        /// <summary>
        /// Ends a sync that failed; the device's answer changes nothing.
        /// </summary>
        public void SendSyncFailure() {
            this.Exchange(Message("SyncFailed", null, null));
        }

        private static Dictionary<string, object> Message(string command, string key, object value) {
            Dictionary<string, object> message = new Dictionary<string, object>();
            message["Command"] = command;
            if (key != null) {
                message[key] = value;
            }
            return message;
        }

        private static bool IsAccepted(Dictionary<string, object> answer) {
            object status;
            return answer != null && answer.TryGetValue("Status", out status) && "OK".Equals(status);
        }

        /// <summary>
        /// Sends one message on the device's dispatcher and returns the answer; null when the
        /// service cannot be started or the exchange fails, after which the next message starts the
        /// service again.
        /// </summary>
        private Dictionary<string, object> Exchange(Dictionary<string, object> message) {
            return this.Device.Invoke<Dictionary<string, object>, Dictionary<string, object>>(
                new Func<Dictionary<string, object>, Dictionary<string, object>>(this.ExchangeCore), message);
        }

        private Dictionary<string, object> ExchangeCore(Dictionary<string, object> message) {
            if (this.Handle == IntPtr.Zero && !this.Start()) {
                return null;
            }
            IntPtr plist = NativeCoreFoundation.ManagedObjectToCFObject(message);
            int status = AMDServiceConnectionSendMessage(this.Handle, plist, BinaryFormat);
            NativeCoreFoundation.ReleaseCFObject(plist);
            IntPtr answer;
            int format;
            if (status != 0 || AMDServiceConnectionReceiveMessage(this.Handle, out answer, out format) != 0) {
                this.Handle = IntPtr.Zero;
                return null;
            }
            return NativeCoreFoundation.CFDictionaryToStringObjectDictionary(answer, true);
        }

        /// <summary>
        /// Starts the sync service in a lockdown session, as the device's other services are.
        /// </summary>
        private bool Start() {
            if (!this.Device.TryConnect()) {
                return false;
            }
            IntPtr name = NativeCoreFoundation.CreateCFString(ServiceName);
            IntPtr service;
            int status = AMDeviceSecureStartService(this.Device.Handle, name, 0, out service);
            NativeCoreFoundation.ReleaseCFObject(name);
            this.Device.EndConnection();
            if (status != 0) {
                return false;
            }
            this.Handle = service;
            return true;
        }
    }
}
