/*
 * Provides file access to a connected iOS device over a native file-service connection, so callers
 * can list, inspect, create, rename and delete paths and copy file contents in either direction.
 * Open builds the client in one of two ways, after which every file action creates a native
 * operation object, runs it on the shared connection handle through IsOperationSuccessful, and
 * converts the returned CoreFoundation object into .NET strings, lists or dictionaries. Public
 * methods pass their _internal counterparts to ConnectedDevice's Invoke helpers, while the
 * _internal methods call one another directly. Streams opened through this client are recorded per
 * path in _cachestreams until they are closed. Close releases every recorded stream before closing
 * the connection, so it belongs after all other calls.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Common.WinInterop;

#endregion //

// ReSharper disable InconsistentNaming
// ReSharper disable RedundantDelegateCreation
// ReSharper disable RedundantNameQualifier
// ReSharper disable StringLiteralTypo
#pragma warning disable CS0108

namespace App.Media
{
   /// <summary>
   /// Instances come only from Open, because the constructor is private, and they hold one native
   /// connection handle for their whole life.
   /// </summary>
   public sealed class AfcClient : ServiceConnection
   {
      #region Public Constants (3)

      /// <summary>
      /// Open_internal compares the requested path with these two names to decide whether to start
      /// a service; any other non-empty string is passed instead as the bundleId argument of
      /// AMDeviceCreateHouseArrestService.
      /// </summary>
      public const string AfcServiceName    = "com.apple.afc";
      public const string Afc2ServiceName   = "com.apple.afc2";
      public const string AllAppsIdentifier = "AllApps";

      #endregion //

      /// <summary>
      /// Holds the name or container passed to Open; Path reads it back.
      /// </summary>
      private string servicePath;

      #region DllImport (27)

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AMDeviceStartHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AMDeviceStartHouseArrestService(DeviceHandle device,
         IntPtr bundleId,
         IntPtr options,
         out IntPtr socket,
         int flags);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AMDeviceCreateHouseArrestService(DeviceHandle device,
         IntPtr bundleId,
         IntPtr options,
         out IntPtr connection);

      // AFC
      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCConnectionOpen(IntPtr connection,
                                                  uint systemHandle,
                                                  out IntPtr intMainConn);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCConnectionIsValid", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCConnectionIsValid(IntPtr intMainConn);

      [DllImport("iTunesMobileDevice.dll", 
          EntryPoint="AFCConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)] 
      private static extern int AFCConnectionInvalidate(IntPtr intMainConn); 
 
      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCConnectionClose(IntPtr intMainConn);

      /// <summary>
      /// Open_internal calls this with closeOnInvalidate set to false and a zero allocator, context
      /// and info.
      /// </summary>
      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCConnectionCreate", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCConnectionCreate(IntPtr intAllocator,
                                                       int socket,
                                                       bool closeOnInvalidate,
                                                       IntPtr context,
                                                       IntPtr info);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCConnectionCopyLastErrorInfo", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCConnectionCopyLastErrorInfo(IntPtr intMainConn); // CFDictionaryRef

      /// <summary>
      /// IsOperationSuccessful_internal runs every operation through this call, passing intMainConn
      /// and a timeout of 0.
      /// </summary>
      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCConnectionProcessOperation", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCConnectionProcessOperation(IntPtr intMainConn,
         IntPtr operation,
         double timeout);

      #region operations

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationGetResultStatus", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCOperationGetResultStatus(IntPtr operation);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationGetResultObject", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationGetResultObject(IntPtr operation);

      #region device info

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCDeviceInfoOpen(IntPtr intConnection, out IntPtr out_deviceInfo);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateGetDeviceInfo(IntPtr intAlloc, IntPtr callBack);

      #endregion

      #region file info

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCFileInfoOpen(IntPtr intConnection, byte[] path, out IntPtr out_FileInfo);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateGetFileInfo(IntPtr intAlloc, IntPtr path, IntPtr callBack);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateGetSizeOfPathContents(IntPtr intAlloc, IntPtr path, IntPtr callBack);

      #endregion

      #region dir

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCDirectoryOpen(IntPtr connection, byte[] path, out IntPtr dir);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCDirectoryRead(IntPtr connection, IntPtr dir, out IntPtr outResult);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCDirectoryClose(IntPtr connection, IntPtr dir);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateReadDirectory(IntPtr intAlloc, IntPtr path, IntPtr callBack);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCDirectoryCreate(IntPtr connection, byte[] path);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateMakeDirectory(IntPtr intAlloc, IntPtr path, IntPtr callBack);

      #endregion

      #region misc operations

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCRenamePath(IntPtr connection, byte[] path, byte[] to);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateRenamePath(IntPtr intAlloc, IntPtr path,
                                                                IntPtr path2,
                                                                IntPtr callBack);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
      private static extern int AFCRemovePath(IntPtr connection, byte[] path);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateRemovePath(IntPtr intAlloc, IntPtr path, IntPtr callBack);

      [DllImport("iTunesMobileDevice.dll",
          EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = CallingConvention.Cdecl)]
      private static extern IntPtr AFCOperationCreateSetModTime(IntPtr intAlloc, IntPtr path, ulong time, IntPtr callBack);

      #endregion 

      #endregion

      #endregion //

      /// <summary>
      /// The connection handle that every operation runs against; the constructor sets it and
      /// Close_internal sets it back to IntPtr.Zero, after which Close does nothing further.
      /// </summary>
      private IntPtr intMainConn = IntPtr.Zero;

      /// <summary>
      /// Maps each device path, compared with the default case-sensitive string comparer, to the
      /// streams opened for it through this client. OpenFile_internal adds to it,
      /// CloseFile_internal and CloseFilesForPath_internal remove from it, and a path can hold
      /// several streams at once.
      /// </summary>
      private Dictionary<string, List<AfcFileStream>> _cachestreams = 
         new Dictionary<string, List<AfcFileStream>>();

      #region Constructors (1)

      /// <summary>
      /// service is the started service connection and goes to the base class; it is IntPtr.Zero
      /// for house arrest. connection is the AFC connection that all operations use.
      /// </summary>
      private AfcClient(DeviceInfo device,
                        string path,
                        IntPtr service, IntPtr connection) : base(device, service)
      {
         this.servicePath = path;
         // For the service path this is the connection made by AFCConnectionCreate, and for the
         // house-arrest path it is the one returned by AMDeviceCreateHouseArrestService.
         intMainConn = connection;
      }

      #endregion //

      #region Public properties (1)

      /// <summary>
      /// Returns the string given to Open, either one of the service-name constants or the
      /// container name used for house arrest.
      /// </summary>
      public string Path
      {
         get
         {
            return servicePath;
         }
         private set
         {
            servicePath = value;
         }
      }

      #endregion //

      #region Internal properties (1)

      /// <summary>
      /// Gives other types in the assembly the raw handle; it is IntPtr.Zero once Close has run.
      /// </summary>
      internal IntPtr ConnectionHandle
      {
         get
         {
            return intMainConn;
         }
      }

      #endregion //

      #region Public methods

      #region communication service

      /// <summary> Starts AFC.  </summary> <param name="device">iOS device</param>
      /// <param name="path">service name to start, e.g.<br/>
      /// AfcClient.AfcServiceName<br/>
      /// AfcClient.Afc2ServiceName<br/>
      /// or an application container</param>
      /// <returns><see cref="AfcClient"/></returns>
      internal static AfcClient Open(DeviceInfo device, string path)
      {
         // Argument checks throw, while native failures inside Open_internal only return null, so
         // callers must handle both outcomes.
         if (device == null)
         {
            throw new ArgumentNullException(nameof(device));
         }

         if (!device.IsValid)
         {
            throw new ArgumentException("IsValid", nameof(device));
         }

         if (String.IsNullOrEmpty(path))
         {
            throw new ArgumentNullException(nameof(path));
         }

         // The work runs through device.Invoke, the same route the instance methods take through
         // ConnectedDevice.
         return device.Invoke<AfcClient, DeviceInfo, string>(
            new Func<DeviceInfo, string, AfcClient>(Open_internal), device, path);
      }

      /// <summary>
      /// Returns null as soon as any native step reports failure, and returns a client only when
      /// every step succeeds.
      /// </summary>
      private static AfcClient Open_internal(DeviceInfo device, string path)
      {
         IntPtr connection;

         // An exact, case-sensitive match against either constant selects the secure service
         // start; every other string takes the house-arrest branch further down.
         if (String.Equals(path, AfcServiceName) || String.Equals(path, Afc2ServiceName))
         {
            IntPtr service;
            // A non-zero result means the service did not start, so no socket is requested.
            if (ServiceConnection.AMDeviceSecureStartService(device.Handle,
                                                             NativeCoreFoundation.CreateCFString(path),
                                                             0, out service) != 0)
            {
               return null;
            }

            // A socket value of 0 is treated as failure and stops the open.
            int socket = ServiceConnection.AMDServiceConnectionGetSocket(service);
            if (socket == 0)
            {
               return null;
            }

            // A new connection is built on the service socket; a zero handle means creation
            // failed.
            connection = AFCConnectionCreate(IntPtr.Zero, socket, false, IntPtr.Zero, IntPtr.Zero);
            if (connection == IntPtr.Zero)
            {
               return null;
            }

            // The service's secure IO context is attached to the new connection, and a non-zero
            // status abandons the open.
            IntPtr context = ServiceConnection.AMDServiceConnectionGetSecureIOContext(service);
            if (ServiceConnection.AFCConnectionSetSecureContext(connection, context) != 0)
            {
               return null;
            }

            return new AfcClient(device, path, service, connection);
         }

         // House arrest returns a ready connection directly, so no socket, AFCConnectionCreate
         // call or secure-context step is needed on this path.
         if (AMDeviceCreateHouseArrestService(device.Handle,
                                              NativeCoreFoundation.CreateCFString(path),
                                              IntPtr.Zero, out connection) != 0)
         {
            return null;
         }

         // IntPtr.Zero is passed as the service because this path never starts one.
         return new AfcClient(device, path, IntPtr.Zero, connection);
      }

      #endregion //

      /// <summary>
      /// True only when the native validity check returns a non-zero value for the current handle.
      /// </summary>
      internal bool IsValid()
      {
         return ConnectedDevice.InvokeFunc<bool>(new Func<bool>(IsValid_internal));
      }

      private bool IsValid_internal()
      {
         return AFCConnectionIsValid(intMainConn) != 0;
      }

      /// <summary>
      /// The close runs through ConnectedDevice.InvokeVoid; calling Close again after the handle
      /// has been zeroed has no effect.
      /// </summary>
      internal void Close()
      { 
         ConnectedDevice.InvokeVoid(new Action(Close_internal));
      }

      private void Close_internal()
      {
         if (intMainConn!=IntPtr.Zero)
         {
            // The keys are copied into a list first because CloseFilesForPath_internal removes
            // entries from _cachestreams, and changing a Dictionary while enumerating its Keys
            // directly would throw.
            List<string> paths = new List<string>(_cachestreams.Keys);
            for (int i = 0; i < paths.Count; i++)
            {
               CloseFilesForPath_internal(paths[i]);
            }

            // Streams are released before the connection closes, and the handle is then zeroed so
            // the guard above skips the work on any later Close.
            var cfClose = AFCConnectionClose(intMainConn); 
            intMainConn = IntPtr.Zero;
         }
      }

      /// <summary>
      /// Reads MaxFileSize from GetDeviceInfo and falls back to the fixed default below when the
      /// info is null, the key is missing or the value does not parse as a UInt64.
      /// </summary>
      public ulong GetMaxFileSizeLimit()
      {
         Dictionary<string, string> info = GetDeviceInfo();
         string value;
         ulong size;
         if (info != null && info.TryGetValue("MaxFileSize", out value) && UInt64.TryParse(value, out size))
         {
            return size;
         }

         // Fixed fallback used whenever the device does not report a usable MaxFileSize.
         return 8589934592UL;
      }

      /// <summary>
      /// Works like GetMaxFileSizeLimit, but reads the LegacyMaxFileSize key and falls back to a
      /// different fixed value.
      /// </summary>
      public ulong GetMaxFileSizeLegacy()
      {
         Dictionary<string, string> info = GetDeviceInfo();
         string value;
         ulong size;
         if (info != null && info.TryGetValue("LegacyMaxFileSize", out value) && UInt64.TryParse(value, out size))
         {
            return size;
         }

         return 4294967296UL;
      }

      #region devie info

      public Dictionary<string, string> GetDeviceInfo()
      {
         return ConnectedDevice.InvokeFunc<Dictionary<string, string>>(
            new Func<Dictionary<string, string>>(GetDeviceInfo_internal));
      }

      /// <summary>
      /// Returns null when the operation cannot be created, when it fails or when the result does
      /// not convert; otherwise it returns a dictionary, which can be empty.
      /// </summary>
      private Dictionary<string, string> GetDeviceInfo_internal()
      {
         Dictionary<string, string> dict = null;

         // A zero allocator and a zero callback are passed, so the result is read from the
         // finished operation instead of being delivered through a callback.
         IntPtr op = AFCOperationCreateGetDeviceInfo(IntPtr.Zero, IntPtr.Zero);
         if (op != IntPtr.Zero)
         {
            if (IsOperationSuccessful(op))
            {
               IntPtr res = AFCOperationGetResultObject(op);
               // The CoreFoundation dictionary becomes a .NET dictionary of objects, and only
               // string-to-string pairs are copied out below.
               Dictionary<object, object> info = NativeCoreFoundation.CFDictionaryToObjectDictionary(res, true);

               if (info != null)
               {
                  dict = new Dictionary<string, string>();

                  foreach (KeyValuePair<object, object> kvp in info)
                  {
                     // Entries whose key or value is not a string are dropped silently.
                     if (!(kvp.Key is string key)) continue;
                     if (!(kvp.Value is string val)) continue;

                     dict.Add(key, val);
                  }
               }
            }

            // The operation is released whether it succeeded or failed, but only when it was
            // created.
            NativeCoreFoundation.ReleaseCFObject(op);
         }

         return dict;
      }

      #endregion // device info

      #region file info

      public List<string> ListDirectory(string path)
      {
         return ConnectedDevice.Invoke<List<string>, string>(
            new Func<string, List<string>>(ListDirectory_internal), path);
      }

      /// <summary>
      /// Returns the entry names of one directory, without any path prefix, or null when the
      /// operation fails. DeleteDirectory_internal relies on a null result to detect a path it
      /// cannot list.
      /// </summary>
      private List<string> ListDirectory_internal(string path)
      {
         List<string> result = null;

         IntPtr cfStr = NativeCoreFoundation.CreateCFString(path);
         IntPtr op = AFCOperationCreateReadDirectory(IntPtr.Zero, cfStr, IntPtr.Zero);

         if (op != IntPtr.Zero)
         {
            if (IsOperationSuccessful(op))
            {
               IntPtr res = AFCOperationGetResultObject(op);
               // Non-string array items are skipped, and so are the two fixed names tested below,
               // so neither of them ever reaches a caller.
               object[] arr = NativeCoreFoundation.CFArrayToObjectArray(res, true);

               if (arr != null)
               {
                  result = new List<string>();
                  for (int i = 0; i < arr.Length; i++)
                  {
                     if (!(arr[i] is string str)) continue;

                     // These two names are filtered out by exact, case-sensitive match.
                     if (String.Equals(str, "com.apple.AFC.fpfs")) continue;
                     if (String.Equals(str, ".com.apple.mobile_container_manager.metadata.plist")) continue;
                     
                     result.Add(str);
                  }
               }
            }

            NativeCoreFoundation.ReleaseCFObject(op);
            NativeCoreFoundation.ReleaseCFObject(cfStr);
         }

         return result;
      }

      /// <summary>Get information of a file.</summary> <param name="path"></param>
      public Dictionary<string, string> GetFileInfo(string path)
      {
         return ConnectedDevice.Invoke<Dictionary<string, string>, string>(
            new Func<string, Dictionary<string, string>>(GetFileInfo_internal), path);
      }

      /// <summary>
      /// Collects the string attributes of a path into a dictionary keyed by attribute name, such
      /// as st_ifmt, st_size and st_mtime, or returns null when the operation fails.
      /// </summary>
      private Dictionary<string, string> GetFileInfo_internal(string path)
      {
         Dictionary<string, string> attributes = null;

         IntPtr cfStr = NativeCoreFoundation.CreateCFString(path);
         IntPtr op = AFCOperationCreateGetFileInfo(IntPtr.Zero, cfStr, IntPtr.Zero);

         if (op != IntPtr.Zero)
         {
            if (IsOperationSuccessful(op))
            {
               IntPtr res = AFCOperationGetResultObject(op);
               Dictionary<object, object> info = NativeCoreFoundation.CFDictionaryToObjectDictionary(res, true);
               if (info != null)
               {
                  attributes = new Dictionary<string, string>();

                  foreach (KeyValuePair<object, object> kvp in info)
                  {
                     if (!(kvp.Key is string key)) continue;
                     if (!(kvp.Value is string val)) continue;

                     attributes.Add(key, val);
                  }

                  // When a directory, invoke GetFileInfo_internal again with the st_linktarget
                  if (attributes.TryGetValue("st_ifmt", out string st_format))
                  {
                     // A directory entry that also reports st_linktarget is replaced by the
                     // attributes of its target, fetched by a recursive call.
                     if (String.Equals(st_format, "S_IFDIR"))
                     {
                        if (attributes.TryGetValue("st_linktarget", out string st_linktarget))
                        {
                           // If the target lookup fails, the whole result becomes null even though
                           // the first lookup succeeded. Otherwise the original st_linktarget is
                           // put back when the target's own attributes lack it, so a caller can
                           // still see where the entry points.
                           attributes = GetFileInfo_internal(st_linktarget);
                           if (attributes != null && !attributes.ContainsKey("st_linktarget"))
                           {
                              attributes.Add("st_linktarget", st_linktarget);
                           }
                        }
                     }
                  }
               }
            }

            NativeCoreFoundation.ReleaseCFObject(op);
            NativeCoreFoundation.ReleaseCFObject(cfStr);
         }

         return attributes;
      }

      /// <summary>
      /// True only when st_ifmt equals S_IFDIR exactly; a null dictionary or a missing key gives
      /// false.
      /// </summary>
      public static bool IsDirectoryInfo(Dictionary<string, string> attributes)
      {
         string key = "st_ifmt";
         if (attributes != null)
         {
            if (attributes.TryGetValue(key, out string st_format))
            {
               if (String.Equals(st_format, "S_IFDIR"))
               {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// True only when st_ifmt equals S_IFREG exactly, so any other st_ifmt value makes both this
      /// and IsDirectoryInfo false.
      /// </summary>
      public static bool IsFileInfo(Dictionary<string, string> attributes)
      {
         string key = "st_ifmt";
         if (attributes != null)
         {
            if (attributes.TryGetValue(key, out string st_format))
            {
               if (String.Equals(st_format, "S_IFREG"))
               {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// A size is returned only when IsFileInfo is true and st_size parses as an unsigned
      /// integer. Every other case gives 0.
      /// </summary>
      public static UInt64 GetFileSize(Dictionary<string, string> attributes)
      {
         string key = "st_size";
         if (IsFileInfo(attributes))
         {
            if (attributes.TryGetValue(key, out string val))
            {
               if (UInt64.TryParse(val, out UInt64 size))
               {
                  return size;
               }
            }

            return 0L;
         }

         if (IsDirectoryInfo(attributes))
         {
            return 0L;
         }

         return 0L;
      }

      public static DateTime? GetModifiedTime(Dictionary<string, string> attributes)
      {
         // st_mtime is preferred; st_birthtime is used only without it. Both are nanoseconds since
         // the Unix epoch; for example 86400000000000 becomes 86400 seconds, one day past the epoch.
         // The DateTime has Kind Unspecified, and attributes must not be null.
         DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

         if (attributes.TryGetValue("st_mtime", out string st_mtime) &&
             UInt64.TryParse(st_mtime, out UInt64 modTime))
         {
            return UNIX_EPOCH.AddSeconds(modTime / 1000000000.0);
         }

         if (attributes.TryGetValue("st_birthtime", out string st_birthtime) &&
             UInt64.TryParse(st_birthtime, out UInt64 birthTime))
         {
            return UNIX_EPOCH.AddSeconds(birthTime / 1000000000.0);
         }

         return null;
      }

      #endregion // file info

      #region Directory

      /// <summary>
      /// Returns the result of IsOperationSuccessful for a make-directory operation, and false when
      /// the operation cannot be created.
      /// </summary>
      public bool CreateDirectory(string path)
      {
         return ConnectedDevice.Invoke<bool, string>(new Func<string, bool>(CreateDirectory_internal), path);
      }

      private bool CreateDirectory_internal(string path)
      {
         bool vret = false;

         IntPtr cfStr = NativeCoreFoundation.CreateCFString(path);
         IntPtr op = AFCOperationCreateMakeDirectory(IntPtr.Zero, cfStr, IntPtr.Zero);
         if (op != IntPtr.Zero)
         {
            vret = IsOperationSuccessful(op);
            NativeCoreFoundation.ReleaseCFObject(op);
            NativeCoreFoundation.ReleaseCFObject(cfStr);
         }

         return vret;
      }

      /// <summary>
      /// Issues a single remove operation on the path; DeleteDirectory_internal calls it for files
      /// and for directories it has already emptied.
      /// </summary>
      public bool RemovePath(string path)
      {
         return ConnectedDevice.Invoke<bool, string>(new Func<string, bool>(RemovePath_internal), path);
      }

      private bool RemovePath_internal(string path)
      {
         bool vret = false;

         IntPtr cfStr = NativeCoreFoundation.CreateCFString(path);
         IntPtr op = AFCOperationCreateRemovePath(IntPtr.Zero, cfStr, IntPtr.Zero);
         if (op != IntPtr.Zero)
         {
            vret = IsOperationSuccessful(op);
            NativeCoreFoundation.ReleaseCFObject(op);
            NativeCoreFoundation.ReleaseCFObject(cfStr);
         }

         return vret;
      }

      public bool DeleteDirectory(string path)
      {
         return ConnectedDevice.Invoke<bool, string>(new Func<string, bool>(DeleteDirectory_internal), path);
      }

      /// <summary>
      /// Deletes a directory tree depth first: each child is inspected, subdirectories are emptied
      /// by recursion and files are removed, and the directory itself is removed last. A path that
      /// cannot be listed gives false without removing anything.
      /// </summary>
      private bool DeleteDirectory_internal(string path)
      {
         bool vret = true;

         List<string> entries = ListDirectory_internal(path);
         if (entries != null)
         {
            // The loop stops at the first child that fails, leaving the remaining entries in
            // place.
            for (int i = 0; i < entries.Count && vret; i++)
            {
               // Child paths are built by joining with a slash; for example, path /a with entry b
               // gives /a/b.
               string child = path + "/" + entries[i];
               Dictionary<string, string> info = GetFileInfo_internal(child);
               // Entries that are neither a directory nor a regular file, including those whose
               // info lookup returns null, are skipped without changing the result.
               if (IsDirectoryInfo(info))
               {
                  vret &= DeleteDirectory_internal(child);
               }
               else if (IsFileInfo(info))
               {
                  vret &= RemovePath_internal(child);
               }
            }
         }
         else
         {
            vret = false;
         }

         // The directory itself is removed only when every child it handled succeeded.
         if (vret)
         {
            vret &= RemovePath_internal(path);
         }

         return vret;
      }

      public bool RenamePath(string path, string to)
      {
         return ConnectedDevice.Invoke<bool, string, string>(
            new Func<string, string, bool>(RenamePath_internal), path, to);
      }

      /// <summary>
      /// Builds CFStrings for both the source and the destination, runs one rename operation and
      /// returns its success.
      /// </summary>
      private bool RenamePath_internal(string path, string to)
      {
         bool vret = false;

         IntPtr cfPath = NativeCoreFoundation.CreateCFString(path);
         IntPtr cfTo = NativeCoreFoundation.CreateCFString(to);

         IntPtr op = AFCOperationCreateRenamePath(IntPtr.Zero, cfPath, cfTo, IntPtr.Zero);
         if (op != IntPtr.Zero)
         {
            vret = IsOperationSuccessful(op);
            NativeCoreFoundation.ReleaseCFObject(op);
            NativeCoreFoundation.ReleaseCFObject(cfPath);
            NativeCoreFoundation.ReleaseCFObject(cfTo);
         }

         return vret;
      }

      public bool SetModificationTime(string path, DateTime dt)
      {
         return ConnectedDevice.Invoke<bool, string, DateTime>(
            new Func<string, DateTime, bool>(SetModificationTime_internal), path, dt);
      }

      /// <summary>
      /// Converts dt into nanoseconds since the Unix epoch and sends them with a
      /// set-modification-time operation.
      /// </summary>
      private bool SetModificationTime_internal(string path, DateTime dt)
      {
         bool vret = false;

         IntPtr cfStr = NativeCoreFoundation.CreateCFString(path);

         // The subtraction ignores DateTime.Kind, so dt is treated as already expressed on the
         // epoch's clock; for example, 2 January 1970 at midnight gives 86400 seconds, which
         // becomes 86400000000000 nanoseconds.
         TimeSpan span = dt - new DateTime(1970, 1, 1, 0, 0, 0, 0);
         UInt64 nanoSeconds = (UInt64)(span.TotalSeconds * 1000000000.0);

         IntPtr op = AFCOperationCreateSetModTime(IntPtr.Zero, cfStr, nanoSeconds, IntPtr.Zero);
         if (op != IntPtr.Zero)
         {
            vret = IsOperationSuccessful(op);
            NativeCoreFoundation.ReleaseCFObject(op);
            NativeCoreFoundation.ReleaseCFObject(cfStr);
         }

         return vret;
      }

      #endregion

      #region Open files

      /// <summary>
      /// Opens a stream with no factory, so AfcFileStream.Open chooses the stream type itself.
      /// </summary>
      public AfcFileStream OpenFile(string path,
                                    FileAccess access, FileShare share, FileMode mode)
      {
         return ConnectedDevice.Invoke<AfcFileStream, string, FileAccess, FileShare, FileMode,
                                       Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream>>(
            new Func<string, FileAccess, FileShare, FileMode, Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream>, AfcFileStream>(OpenFile_internal),
            path, access, share, mode,
            (Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream>)null);
      }

      /// <summary>
      /// Supplies a factory that builds a CachedStream and captures the buffered flag in the
      /// lambda, so every stream this call creates uses the same setting.
      /// </summary>
      public AfcFileStream OpenFileWithOptions(string path, 
                                               FileAccess access, FileShare share, FileMode mode, 
                                               bool buffered)
      {
         Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream> factory =
            (client, filePath, fileHandle, isReadable, isWritable, fileShare) =>
               new CachedStream(client, filePath, fileHandle, isReadable, isWritable, fileShare, buffered);

         return ConnectedDevice.Invoke<AfcFileStream, string, FileAccess, FileShare, FileMode,
                                       Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream>>(
            new Func<string, FileAccess, FileShare, FileMode, Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream>, AfcFileStream>(OpenFile_internal),
            path, access, share, mode, factory);
      }

      /// <summary>
      /// Opens through AfcFileStream.Open and records each stream it gets back under its path in
      /// _cachestreams; any exception becomes a null result.
      /// </summary>
      private AfcFileStream OpenFile_internal(string path,
                                              FileAccess access, FileShare share, FileMode mode,
                                              Func<AfcClient, string, IntPtr, bool, bool, FileShare, AfcFileStream> factory)
      {
         AfcFileStream stream = null;
         try
         {
            // A null stream is returned as is and is not recorded.
            stream = AfcFileStream.Open(this, path, access, share, mode, factory);
            if (stream != null)
            {
               // A later open of the same path is appended to the existing list rather than
               // replacing it.
               if (_cachestreams.TryGetValue(path, out List<AfcFileStream> streams))
               {
                  streams.Add(stream);
               }
               else
               {
                  streams = new List<AfcFileStream>();
                  streams.Add(stream);
                  _cachestreams.Add(path, streams);
               }
            }
         }
         catch (Exception)
         {
            // Exceptions are swallowed here, so callers only ever see null and never the cause of
            // the failure.
            stream = null;
         }
         return stream;
      }

      #endregion

      #region File got from device

      /// <summary>
      /// Downloads use seekToZero = false by default, whereas uploads default to true.
      /// </summary>
      public bool DownloadFile(string src, Stream destStream, 
                               int bufSize = 0x1000, bool seekToZero = false, 
                               SyncGate callBack = null)
      {
         return ConnectedDevice.Invoke<bool, string, Stream, int, bool, SyncGate>(
            new Func<string, Stream, int, bool, SyncGate, bool>(DownloadFile_internal),
            src, destStream, bufSize, seekToZero, callBack);
      }

      /// <summary>
      /// Opens src for reading, copies it into destStream, and closes the stream with
      /// CloseFile_internal so that its _cachestreams entry is removed as well.
      /// </summary>
      private bool DownloadFile_internal(string src, Stream destStream,
                                         int bufSize, bool seekToZero,
                                         SyncGate callBack = null)
      {
         bool vret;

         try
         {
            // A null factory is passed, giving the same stream type as OpenFile.
            AfcFileStream srcStream = OpenFile_internal(src, FileAccess.Read, FileShare.None, FileMode.Open, null);
            if (srcStream != null)
            {
               vret = DownloadFile_internal(srcStream, destStream, bufSize, seekToZero, callBack);
               CloseFile_internal(srcStream);
            }
            else
            {
               vret = false;
            }
         }
         catch
         {
            vret = false;
         }

         return vret;
      }

      public bool DownloadFile(AfcFileStream src, Stream destStream,
                               int bufSize = 0x1000, bool seekToZero = false,
                               SyncGate callBack = null)
      {
         return ConnectedDevice.Invoke<bool, AfcFileStream, Stream, int, bool, SyncGate>(
            new Func<AfcFileStream, Stream, int, bool, SyncGate, bool>(DownloadFile_internal),
            src, destStream, bufSize, seekToZero, callBack);
      }

      /// <summary>
      /// Copies bytes from a device stream into destStream and returns true only when the copy
      /// reached the size reported by GetSize without cancellation or a failed read.
      /// </summary>
      private bool DownloadFile_internal(AfcFileStream src, Stream destStream,
                                         int bufSize, bool seekToZero,
                                         SyncGate callBack)
      {
         if (callBack == null)
         {
            // With no gate supplied, a new one is created so that the cancellation checks below
            // always have an object to read.
            callBack = new SyncGate();
         }
         bool vret;

         try
         {
            if (src != null)
            {
               // The copy length is whatever GetSize returns; the loop stops once that many
               // bytes have been written. For example, with 10000 and bufSize 4096 the reads ask
               // for 4096, 4096 and then 1808 bytes, and the next count is 0.
               long maxLen = src.GetSize();
               // destStream is rewound only when seekToZero is set and the stream can seek;
               // otherwise writing starts at its current position.
               if (seekToZero)
               {
                  if (destStream.CanSeek)
                  {
                     destStream.Seek(0, SeekOrigin.Begin);
                  }
               }
               // A gate that is already cancelled makes the loop skip entirely and the method
               // return false.
               bool isContinue = !callBack.IsCancelled;

               long current = 0L;
               // The first request asks for the whole file when it is at most bufSize long; a size
               // of 0 gives 0, so nothing is read and the result depends only on the gate.
               int readCount = maxLen - current <= bufSize ? (int)(maxLen - current) : bufSize;

               while (readCount > 0 && isContinue)
               {
                  if (src.ReadAt(current, (uint)readCount, out byte[] res))
                  {
                     // The offset advances by the number of bytes actually returned rather than
                     // the number requested, so a short read is followed by a request that picks
                     // up from where it stopped.
                     destStream.Write(res, 0, res.Length);
                     current += res.Length;
                     readCount = maxLen - current < bufSize ? (int)(maxLen - current) : bufSize;

                     isContinue = !callBack.IsCancelled;
                  }
                  else
                  {
                     isContinue = false;
                  }
               }

               // A failed read, a cancellation or an exception all give false.
               vret = isContinue;
            }
            else
            {
               vret = false;
            }
         }
         catch
         {
            vret = false;
         }

         // The gate is disposed on every path, including a gate that the caller passed in.
         callBack.Dispose();
         return vret;
      }

      /// <summary>
      /// Unlike DownloadFile, this opens and closes the stream through the public OpenFile and
      /// CloseFile, each going through Invoke separately, and then runs the copy without Invoke.
      /// </summary>
      public bool DownloadFileDirect(string src, Stream destStream,
                                     int bufSize = 0x1000, bool seekToZero = false,
                                     SyncGate callBack = null)
      {
         bool vret;

         try
         {
            // Any failure to open yields false, with no exception reaching the caller.
            AfcFileStream srcStream = OpenFile(src, FileAccess.Read, FileShare.None, FileMode.Open);
            if (srcStream != null)
            {
               vret = DownloadFileDirect(srcStream, destStream, bufSize, seekToZero, callBack);
               CloseFile(srcStream);
            }
            else
            {
               vret = false;
            }
         }
         catch
         {
            vret = false;
         }

         return vret;
      }

      /// <summary>
      /// Calls DownloadFile_internal directly, without going through ConnectedDevice.Invoke.
      /// </summary>
      public bool DownloadFileDirect(AfcFileStream src, Stream destStream,
                                     int bufSize = 0x1000, bool seekToZero = false,
                                     SyncGate callBack = null)
      {
         return DownloadFile_internal(src, destStream, bufSize, seekToZero, callBack);
      }

      #endregion

      #region File send to device

      /// <summary>
      /// Uploads rewind the source stream by default, since seekToZero defaults to true.
      /// </summary>
      public bool UploadFile(string dest, Stream srcStream,
                             int bufSize = 0x1000, bool seekToZero = true,
                             SyncGate callBack = null)
      {
         return ConnectedDevice.Invoke<bool, string, Stream, int, bool, SyncGate>(
            new Func<string, Stream, int, bool, SyncGate, bool>(UploadFile_internal),
            dest, srcStream, bufSize, seekToZero, callBack);
      }

      /// <summary>
      /// Opens or creates dest with FileMode.Create, copies srcStream into it and then closes it
      /// through CloseFile_internal.
      /// </summary>
      private bool UploadFile_internal(string dest, Stream srcStream,
                                       int bufSize, bool seekToZero,
                                       SyncGate callBack = null)
      {
         bool vret;

         try
         {
            // A null factory gives the default stream type, as in the download path.
            AfcFileStream destStream = OpenFile_internal(dest, FileAccess.Write, FileShare.None, FileMode.Create, null);
            if (destStream != null)
            {
               vret = UploadFile_internal(destStream, srcStream, bufSize, seekToZero, callBack);
               CloseFile_internal(destStream);
            }
            else
            {
               vret = false;
            }
         }
         catch
         {
            vret = false;
         }

         return vret;
      }

      public bool UploadFile(AfcFileStream dest, Stream srcStream,
                             int bufSize = 0x1000, bool seekToZero = true,
                             SyncGate callBack = null)
      {
         return ConnectedDevice.Invoke<bool, AfcFileStream, Stream, int, bool, SyncGate>(
            new Func<AfcFileStream, Stream, int, bool, SyncGate, bool>(UploadFile_internal),
            dest, srcStream, bufSize, seekToZero, callBack);
      }

      /// <summary>
      /// Writes srcStream into a device stream in chunks of up to bufSize bytes until Read returns
      /// 0, and returns true only when every write succeeded without cancellation.
      /// </summary>
      private bool UploadFile_internal(AfcFileStream dest, Stream srcStream,
                                       int bufSize, bool seekToZero,
                                       SyncGate callBack)
      {
         if (callBack == null)
         {
            callBack = new SyncGate();
         }
         bool vret;

         try
         {
            if (dest != null)
            {
               // The source is rewound only when seekToZero is set and it can seek; otherwise
               // copying starts from its current position.
               if (seekToZero)
               {
                  if (srcStream.CanSeek)
                  {
                     srcStream.Seek(0, SeekOrigin.Begin);
                  }
               }

               bool isContinue = !callBack.IsCancelled;

               // A single buffer is reused for every chunk, and only the first readCount bytes of
               // it are written each time.
               byte[] arrBinary = new byte[bufSize];

               long current = 0L;
               int readCount;
               // The gate is checked before each read, so a cancellation stops the copy before any
               // further data is pulled from the source.
               while (isContinue && (readCount = srcStream.Read(arrBinary, 0, arrBinary.Length)) > 0)
               {
                  // Each chunk is written at the running offset; for a 10000-byte source that
                  // fills every read with bufSize 4096, the writes land at offsets 0, 4096 and
                  // 8192, the last one carrying 1808 bytes.
                  if (dest.WriteAt(arrBinary, current, (uint)readCount))
                  {
                     current += readCount;
                     isContinue = !callBack.IsCancelled;
                  }
                  else
                  {
                     isContinue = false;
                  }
               }

               // An empty source produces no writes and returns true unless the gate was already
               // cancelled.
               vret = isContinue;
            }
            else
            {
               vret = false;
            }
         }
         catch
         {
            vret = false;
         }

         return vret;
      }

      /// <summary>
      /// Opens and closes through the public OpenFile and CloseFile, then copies without going
      /// through Invoke, mirroring DownloadFileDirect.
      /// </summary>
      public bool UploadFileDirect(string dest, Stream srcStream,
                                   int bufSize = 0x1000, bool seekToZero = true,
                                   SyncGate callBack = null)
      {
         bool vret;

         try
         {
            AfcFileStream destStream = OpenFile(dest, FileAccess.Write, FileShare.None, FileMode.Create);
            if (destStream != null)
            {
               vret = UploadFileDirect(destStream, srcStream, bufSize, seekToZero, callBack);
               CloseFile(destStream);
            }
            else
            {
               vret = false;
            }
         }
         catch
         {
            vret = false;
         }

         return vret;
      }

      /// <summary>
      /// Calls UploadFile_internal directly, without going through ConnectedDevice.Invoke.
      /// </summary>
      public bool UploadFileDirect(AfcFileStream dest, Stream srcStream,
                                   int bufSize = 0x1000, bool seekToZero = true,
                                   SyncGate callBack = null)
      {
         return UploadFile_internal(dest, srcStream, bufSize, seekToZero, callBack);
      }

      #endregion

      #region Access to streams of file

      public AfcFileStream[] GetOpenFiles(string path)
      {
         return ConnectedDevice.Invoke<AfcFileStream[], string>(
            new Func<string, AfcFileStream[]>(GetOpenFiles_internal), path);
      }

      /// <summary>
      /// Returns a new array copied from the recorded list, or an empty array when the path has no
      /// entry, so the result is never null and callers can close streams while looping over it.
      /// </summary>
      private AfcFileStream[] GetOpenFiles_internal(string path)
      {
         if (!_cachestreams.TryGetValue(path, out List<AfcFileStream> res) || res == null)
         {
            res = new List<AfcFileStream>();
         }
         return res.ToArray();
      }

      public void CloseFile(AfcFileStream stream)
      {
         ConnectedDevice.Invoke<AfcFileStream>(new Action<AfcFileStream>(CloseFile_internal), stream);
      }

      /// <summary>
      /// Releases one stream's handle and removes it from _cachestreams, dropping the path's entry
      /// once its list becomes empty.
      /// </summary>
      private void CloseFile_internal(AfcFileStream stream)
      {
         // The dictionary key is taken from the stream's Path property, so it matches the path
         // that OpenFile_internal recorded it under.
         string path = stream.Path;
         stream.ReleaseHandle();

         // A stream that was never recorded is still released; the dictionary is simply left
         // unchanged.
         if (_cachestreams.TryGetValue(path, out List<AfcFileStream> streams) && streams != null)
         {
            streams.Remove(stream);
            if (streams.Count == 0)
            {
               _cachestreams.Remove(path);
            }
         }
      }

      public void CloseFilesForPath(string path)
      {
         ConnectedDevice.Invoke<string>(new Action<string>(CloseFilesForPath_internal), path);
      }

      /// <summary>
      /// Releases every stream recorded for the path; Close_internal calls this for each path
      /// before closing the connection.
      /// </summary>
      private void CloseFilesForPath_internal(string path)
      {
         // Iterates over the copy returned by GetOpenFiles_internal, which does not change while
         // the handles are released.
         AfcFileStream[] streams = GetOpenFiles_internal(path);
         for (int i = 0; i < streams.Length; i++)
         {
            streams[i].ReleaseHandle();
         }

         // The whole entry is removed once at the end, rather than one stream at a time as in
         // CloseFile_internal.
         _cachestreams.Remove(path);
      }

      #endregion

      #endregion //

      #region Operations

      /// <summary>
      /// Every _internal operation method calls this to run its operation object on the connection
      /// and report whether it succeeded.
      /// </summary>
      internal bool IsOperationSuccessful(IntPtr operation)
      {
         return ConnectedDevice.Invoke<bool, IntPtr>(new Func<IntPtr, bool>(IsOperationSuccessful_internal), operation);
      }

      private bool IsOperationSuccessful_internal(IntPtr operation)
      {
         try
         {
            // Success requires both that processing the operation returns 0 and that its result
            // status is 0; an exception is reported as false.
            return AFCConnectionProcessOperation(intMainConn, operation, 0d) == 0 &&
                   AFCOperationGetResultStatus(operation) == 0;
         }
         catch
         {
            return false;
         }
      }

      /// <summary>
      /// Returns the raw result pointer of an operation without converting it, leaving the caller
      /// to interpret it.
      /// </summary>
      internal IntPtr GetOperationResult(IntPtr operation)
      {
         return ConnectedDevice.Invoke<IntPtr, IntPtr>(new Func<IntPtr, IntPtr>(GetOperationResult_internal), operation);
      }

      private IntPtr GetOperationResult_internal(IntPtr operation)
      {
         return AFCOperationGetResultObject(operation);
      }

      #endregion //
   }
}
