/*
 * Represents one open file on a connected device, reached through an AfcClient, as the native file
 * descriptor returned by an open operation. Open maps a FileMode and FileAccess pair to a native
 * open mode and builds the open operation. It then passes the resulting handle to a factory that
 * constructs the stream. Each public member hands its private Core counterpart to one of
 * client.Device's Invoke methods. Each Core method builds a native operation object for the
 * handle, asks the client whether it succeeded, reads its result if needed and releases it. Reads
 * and writes first move the position to the requested offset, and ReleaseHandle ends use of the
 * handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace App.Media {
    /// <summary>
    /// The constructor is protected, so instances come from Open through its factory or from a
    /// subclass; the virtual members let a subclass replace the native-backed behavior.
    /// </summary>
    public class AfcFileStream {
        private AfcClient client;
        private String path;
        private bool canRead;
        private bool canWrite;
        private FileShare share;
        /// <summary>
        /// Set inside ReleaseHandle's invoked delegate. It keeps a second ReleaseHandle call from
        /// closing again, and IsClosed reads it.
        /// </summary>
        protected bool closed = false;
        /// <summary>
        /// Created on the first Open call that passes no factory, then reused by later calls; it
        /// wraps CreateInstance.
        /// </summary>
        private static Func<AfcClient, String, IntPtr, bool, bool, FileShare, AfcFileStream> defaultFactory;

        protected AfcFileStream(AfcClient client, String path,
            IntPtr handle, bool canRead, bool canWrite, FileShare share) {
            this.client = client;
            this.path = path;
            this.handle = handle;
            this.canRead = canRead;
            this.canWrite = canWrite;
            this.share = share;
        }

        public AfcClient Client {
            get { return client; }
        }

        public String Path {
            get { return path; }
        }

        public bool AllowsRead {
            get { return canRead; }
        }

        public bool AllowsWrite {
            get { return canWrite; }
        }

        public FileShare Share {
            get { return share; }
        }

        /// <summary>
        /// Reads the closed flag through the same Device invoke path that ReleaseHandle uses to set
        /// it.
        /// </summary>
        public virtual bool IsClosed {
            get {
                return client.Device.InvokeFunc<Boolean>(new Func<Boolean>(GetClosed));
            }
        }

        /// <summary>
        /// Native open modes passed to CreateOpenFileOperation; OpenCore chooses among ReadOnly,
        /// ReadWrite, WriteTruncate, CreateReadWrite and WriteOnly.
        /// </summary>
        private enum OpenFlags : ulong {
            None = 0x0,
            ReadOnly = 0x1,
            ReadWrite = 0x2,
            WriteTruncate = 0x3,
            CreateReadWrite = 0x4,
            WriteOnly = 0x5,
            Reserved6 = 0x6,
            Reserved7 = 0x7
        }

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefOpen(IntPtr connection, Byte[] filePath,
            OpenFlags mode, out Int64 fileRef);

        /// <summary>
        /// Each Create...Operation import returns an operation object, or IntPtr.Zero if none was
        /// made. Callers check it with client.IsOperationSuccessful, read client.GetOperationResult
        /// when they need a value, and release it with ReleaseCFObject.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateOpenFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateOpenFileOperation(IntPtr allocator, IntPtr filePath,
            OpenFlags mode, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefRead(IntPtr connection, Int64 fileRef,
            Byte[] buffer, ref UInt32 length);

        /// <summary>
        /// ReadCore passes the CoreFoundation default-constant string as the mode argument and the
        /// requested byte count as length.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateReadOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateReadOperation(IntPtr descriptor, IntPtr buffer,
            IntPtr mode, UInt32 length, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefWrite(IntPtr connection, Int64 fileRef,
            Byte[] buffer, UInt32 length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateWriteOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateWriteOperation(IntPtr descriptor, IntPtr data,
            IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefTell(IntPtr connection, Int64 fileRef, out UInt64 position);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateGetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateGetPositionOperation(IntPtr descriptor, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefSeek(IntPtr connection, Int64 fileRef,
            Int64 offset, SeekOrigin origin);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateSetPositionOperation(IntPtr descriptor, SeekOrigin origin,
                Int64 offset, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefSetFileSize(IntPtr connection, Int64 fileRef,
                UInt64 size);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetSizeOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateSetSizeOperation(IntPtr descriptor, UInt64 size,
                IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefClose(IntPtr connection, Int64 fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateCloseOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateCloseOperation(IntPtr descriptor, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FlushData(IntPtr connection, Int64 fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefLock(IntPtr connection, Int64 fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateLockOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateLockOperation(IntPtr descriptor, [MarshalAs(UnmanagedType.I1)]bool exclusive,
                IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FileRefUnlock(IntPtr connection, Int64 fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateUnlockOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateUnlockOperation(IntPtr descriptor, IntPtr context);

        /// <summary>
        /// The descriptor from the open operation, set by the constructor and passed to every
        /// descriptor operation below.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// Uses the caller's factory, or the cached default, then runs OpenCore through
        /// client.Device.Invoke and casts the result. It returns null whenever OpenCore could not
        /// open the file.
        /// </summary>
        internal static AfcFileStream Open(AfcClient client,
            String path, FileAccess access, FileShare share,
            FileMode mode,
            Func<AfcClient, String, IntPtr, bool, bool, FileShare, AfcFileStream> factory = null) {

            if (factory == null) {
                if (defaultFactory == null)
                    defaultFactory = new Func<AfcClient, String, IntPtr, bool, bool, FileShare, AfcFileStream>(CreateInstance);
                factory = defaultFactory;
            }

            return (AfcFileStream)client.Device.Invoke(new Func<AfcClient, String, FileAccess, FileShare, FileMode, Func<AfcClient, String, IntPtr, bool, bool, FileShare, AfcFileStream>, AfcFileStream>(OpenCore),
                new object[] { client, path, access, share, mode, factory });
        }

        private static AfcFileStream OpenCore(AfcClient client, String path, FileAccess access, FileShare share, FileMode mode,
            Func<AfcClient, String, IntPtr, bool, bool, FileShare, AfcFileStream> factory) {
            AfcFileStream stream = null;

            // Stays null for any mode and access pair the switch does not map, which makes
            // OpenCore return null without calling the device.
            Nullable<OpenFlags> flags = null;

            // Example: Create with Write gives WriteTruncate, Open with ReadWrite gives ReadWrite,
            // and Append with Write gives WriteOnly. OpenOrCreate, or Append with Read or
            // ReadWrite, leaves flags null.
            switch (mode) {
                case FileMode.Create:
                case FileMode.Truncate:
                case FileMode.CreateNew:
                    // Create, Truncate and CreateNew share one mapping. Write-only access gets
                    // WriteTruncate; Read and ReadWrite both get CreateReadWrite.
                    if (access == FileAccess.Write)
                        flags = OpenFlags.WriteTruncate;
                    else if (access == FileAccess.ReadWrite)
                        flags = OpenFlags.CreateReadWrite;
                    else
                        flags = OpenFlags.CreateReadWrite;
                    break;
                case FileMode.Open:
                    if (access == FileAccess.Read)
                        flags = OpenFlags.ReadOnly;
                    else if (access == FileAccess.Write)
                        flags = OpenFlags.WriteOnly;
                    else if (access == FileAccess.ReadWrite)
                        flags = OpenFlags.ReadWrite;
                    break;
                // Append only picks a write mode here; nothing in OpenCore moves the position to
                // the end of the file.
                case FileMode.Append:
                    if (access == FileAccess.Write)
                        flags = OpenFlags.WriteOnly;
                    break;
            }

            if (flags.HasValue) {
                // The path goes to the native call as a CFString. It is released after the open
                // operation, whether or not that operation succeeded.
                var cfPath = NativeCoreFoundation.CreateCFString(path);
                if (cfPath != IntPtr.Zero) {
                    var operation = CreateOpenFileOperation(IntPtr.Zero, cfPath, flags.Value, IntPtr.Zero);
                    if (operation != IntPtr.Zero) {
                        // A stream is built only when the operation succeeded and yielded a
                        // nonzero handle. The operation object is released either way once it
                        // exists.
                        if (client.IsOperationSuccessful(operation)) {
                            var fileHandle = client.GetOperationResult(operation);
                            if (fileHandle != IntPtr.Zero) {
                                // The read and write permissions come from the access bits, so
                                // ReadWrite sets both and Read sets only the first.
                                stream = factory(client, path, fileHandle, (access & FileAccess.Read) != 0, (access & FileAccess.Write) != 0, share);
                            }
                        }
                        NativeCoreFoundation.ReleaseCFObject(operation);
                    }
                    NativeCoreFoundation.ReleaseCFObject(cfPath);
                }
            }
            return stream;
        }

        /// <summary>
        /// Hands the whole transfer to client.DownloadFile with this stream as the source. By
        /// default it copies from the current position rather than from zero.
        /// </summary>
        public bool CopyTo(Stream destination, int bufferSize = 4096,
                bool seekToZero = false) {
            return client.DownloadFile(this, destination, bufferSize, seekToZero, null);
        }

        /// <summary>
        /// Unlike CopyTo, this seeks to zero by default.
        /// </summary>
        public bool CopyFrom(Stream source, int bufferSize = 4096,
                bool seekToZero = true) {
            // Hands the whole transfer to client.UploadFile with this stream as the target and
            // returns its success flag.
            return client.UploadFile(this, source, bufferSize,
                seekToZero, null);
        }

        /// <summary>
        /// The native-backed base has no managed stream behind it, so only an override can supply
        /// one.
        /// </summary>
        public virtual Stream GetUnderlyingStream() {
            throw new NotSupportedException();
        }

        public virtual Int64 GetPosition() {
            return client.Device.InvokeFunc<Int64>(new Func<Int64>(GetPositionCore));
        }

        /// <summary>
        /// Returns -1 when the operation cannot be created or does not succeed. Otherwise it
        /// converts the CFNumber result to Int64.
        /// </summary>
        private Int64 GetPositionCore() {
            long result = -1;

            IntPtr operation = CreateGetPositionOperation(this.handle, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                if (client.IsOperationSuccessful(operation))
                    result = Convert.ToInt64(NativeCoreFoundation.CFNumberToManagedNumber(client.GetOperationResult(operation), true));
                NativeCoreFoundation.ReleaseCFObject(operation);
            }

            return result;
        }

        public virtual bool SeekTo(Int64 offset, SeekOrigin origin) {
            return client.Device.Invoke<Boolean, Int64, SeekOrigin>(new Func<Int64, SeekOrigin, Boolean>(SeekCore), offset, origin);
        }

        /// <summary>
        /// Passes the managed SeekOrigin value straight to the native call and reports only whether
        /// the operation succeeded.
        /// </summary>
        private bool SeekCore(Int64 offset, SeekOrigin origin) {
            bool result = false;

            IntPtr operation = CreateSetPositionOperation(this.handle,
                origin, offset, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = client.IsOperationSuccessful(operation);
                NativeCoreFoundation.ReleaseCFObject(operation);
            }

            return result;
        }

        public virtual bool SetSize(UInt64 size) {
            return client.Device.Invoke<Boolean, UInt64>(
                new Func<UInt64, Boolean>(SetSizeCore), size);
        }

        /// <summary>
        /// Builds a set-size operation for the handle; the result is just the operation's success,
        /// with no new size read back.
        /// </summary>
        private bool SetSizeCore(UInt64 size) {
            bool result = false;

            IntPtr operation = CreateSetSizeOperation(this.handle,
                size, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = client.IsOperationSuccessful(operation);
                NativeCoreFoundation.ReleaseCFObject(operation);
            }

            return result;
        }

        /// <summary>
        /// Takes the size from client.GetFileInfo for the stored path rather than from the open
        /// handle, and does not go through Device.Invoke. The unchecked cast turns a UInt64 above
        /// Int64.MaxValue into a negative value.
        /// </summary>
        public virtual Int64 GetSize() {
            var fileInfo = client.GetFileInfo(this.path);

            UInt64 size = AfcClient.GetFileSize(fileInfo);

            return (Int64)size;
        }

        /// <summary>
        /// Seeks to the end and returns that position, leaving the stream positioned there; it
        /// returns -1 if the seek fails. It calls the Core methods directly rather than through
        /// Device.Invoke.
        /// </summary>
        private Int64 GetLengthFromEnd() {
            if (SeekCore(0, SeekOrigin.End))
                return GetPositionCore();

            return -1;
        }

        public virtual bool ReadAt(Int64 offset, UInt32 count,
                out byte[] data) {
            // data is null whenever ReadCore could not produce bytes, so the return value mirrors
            // data != null.
            data = client.Device.Invoke<Byte[], Int64, UInt32>(new Func<Int64, UInt32, Byte[]>(ReadCore), offset, count);

            return (data != null);
        }

        private byte[] ReadCore(Int64 offset, UInt32 count) {
            Byte[] result = null;

            // The strict test keeps the later cast to Int32 non-negative. A count of 4096 passes,
            // but Int32.MaxValue or more yields null without touching the device.
            if (count < Int32.MaxValue) {
                // Skips the seek when the current position already equals offset. A failed
                // position query returns -1, which no valid offset matches, so a seek is tried
                // instead.
                if (((GetPositionCore() == offset) || SeekCore(offset, SeekOrigin.Begin))) {
                    int length = (Int32)count;
                    // An unmanaged buffer of count bytes is handed to the read operation and freed
                    // afterward. The returned bytes are copied from the operation's CFData result,
                    // not from this buffer.
                    IntPtr buffer = Marshal.AllocHGlobal(length);
                    if (buffer != IntPtr.Zero) {
                        IntPtr operation = CreateReadOperation(this.handle, buffer, NativeCoreFoundation.GetCFStringDefaultConstant(), count, IntPtr.Zero);

                        if (operation != IntPtr.Zero) {
                            if (client.IsOperationSuccessful(operation))
                                result = NativeCoreFoundation.CFDataToByteArray(client.GetOperationResult(operation), true);
                            NativeCoreFoundation.ReleaseCFObject(operation);
                        }

                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }

            return result;
        }

        public virtual bool WriteAt(byte[] data, Int64 offset, UInt32 length) {
            return client.Device.Invoke<Boolean, byte[], Int64, UInt32>(
                new Func<byte[], Int64, UInt32, Boolean>(WriteCore), data, offset, length);
        }

        /// <summary>
        /// Uses the same position shortcut as ReadCore. It then wraps the first length bytes of
        /// data in a CFData, runs the write operation, and releases both objects.
        /// </summary>
        private bool WriteCore(byte[] data, Int64 offset, UInt32 length) {
            bool result = false;

            if ((GetPositionCore() == offset) || SeekCore(offset, SeekOrigin.Begin)) {
                var cfData = NativeCoreFoundation.CreateCFDataFromBytes(data, (Int32)length);
                if (cfData != IntPtr.Zero) {
                    IntPtr operation = CreateWriteOperation(this.handle, cfData, IntPtr.Zero);
                    if (operation != IntPtr.Zero) {
                        result = client.IsOperationSuccessful(operation);
                        NativeCoreFoundation.ReleaseCFObject(operation);
                    }
                    NativeCoreFoundation.ReleaseCFObject(cfData);
                }
            }

            return result;
        }

        /// <summary>
        /// The base stream does no native flush and always reports success.
        /// </summary>
        public virtual bool Flush() {
            return true;
        }

        /// <summary>
        /// Exclusive is the default; passing false asks for a shared lock. The import marshals the
        /// flag as a single byte.
        /// </summary>
        public virtual bool Lock(bool exclusive = true) {
            return client.Device.Invoke<Boolean, Boolean>(new Func<Boolean, Boolean>(LockCore), exclusive);
        }

        private bool LockCore(bool exclusive) {
            bool result = false;

            IntPtr operation = CreateLockOperation(this.handle, exclusive, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = client.IsOperationSuccessful(operation);
                NativeCoreFoundation.ReleaseCFObject(operation);
            }

            return result;
        }

        public virtual bool Unlock() {
            return client.Device.InvokeFunc<Boolean>(new Func<Boolean>(UnlockCore));
        }

        /// <summary>
        /// Builds an unlock operation for the handle and returns only its success flag.
        /// </summary>
        private bool UnlockCore() {
            bool result = false;

            IntPtr operation = CreateUnlockOperation(this.handle, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = client.IsOperationSuccessful(operation);
                NativeCoreFoundation.ReleaseCFObject(operation);
            }

            return result;
        }

        /// <summary>
        /// The closed flag is set inside the invoked delegate before the close operation is built.
        /// A close that fails or cannot be created still marks the stream closed, and its success
        /// value is not used. Any exception from Invoke is caught here, so this method never
        /// throws. If Invoke fails before running the delegate, closed stays false and a later call
        /// tries again.
        /// </summary>
        internal virtual void ReleaseHandle() {
            if (!closed) {
                try {
                    client.Device.InvokeVoid(() => {
                        this.closed = true;
                        IntPtr closeOperation = CreateCloseOperation(this.handle, IntPtr.Zero);
                        if (closeOperation != IntPtr.Zero) {
                            var closeResult = client.IsOperationSuccessful(closeOperation);
                            NativeCoreFoundation.ReleaseCFObject(closeOperation);
                        }
                    });
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Only IsClosed calls this, through Device.InvokeFunc.
        /// </summary>
        private bool GetClosed() {
            return this.closed;
        }

		/// <summary>
		/// The target of defaultFactory; it builds a plain AfcFileStream around the opened handle.
		/// </summary>
		private static AfcFileStream CreateInstance(AfcClient client,
            String path, IntPtr fileHandle, bool canRead, bool canWrite,
            FileShare share) {

			return new AfcFileStream(client, path, fileHandle, canRead, canWrite, share);
        }
    }
}
