/*
 * Keeps per-path AfcClient caches and a notification session for one device, with two client maps
 * and two session slots, and IsPrimary choosing which one is read and filled. Each public member
 * hands a private worker to Invoke, InvokeFunc or InvokeVoid. The workers share primaryClients,
 * secondaryClients, both session fields, the two lock files and openCount. LoadClient serves a
 * cached client, revalidates it, and opens a new one through IsCached and FetchEntry when needed.
 * Initialize and Disconnect pair up through openCount: only the call that moves the count off zero
 * sets up the session and lock files, and only the call that brings it back to zero tears them
 * down.
 */
using System;
namespace App.Media
{
    public sealed partial class DeviceInfo
    {
        /// <summary>
        /// Reports whether a client for the path can be served, opening one if needed. With reload
        /// set, any cached clients are closed and a fresh one is fetched. Without it, an entry
        /// found only in secondaryClients does not count while IsPrimary, because FindCached ignores
        /// that map in primary mode.
        /// </summary>
        private bool IsCached(string path, bool reload)
        {
            bool result;
            if (this.primaryClients.ContainsKey(path) || this.secondaryClients.ContainsKey(path))
            {
                if (reload)
                {
                    // ReleaseCore closes and drops the path from both maps whatever the mode, so
                    // the following FetchEntry adds into a map holding no entry for the path.
                    this.ReleaseCore(path);
                    result = (this.FetchEntry(path) != null);
                }
                else
                {
                    // Example: IsPrimary is true and the path is only in secondaryClients.
                    // FindCached would return null, so a new client is fetched into primaryClients
                    // rather than reporting true for one that cannot be served.
                    if (!this.primaryClients.ContainsKey(path) && this.IsPrimary)
                    {
                        result = (this.FetchEntry(path) != null);
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            else
            {
                // The path is in neither map, so true here means FetchEntry has just stored a
                // client in the current mode's map.
                result = (this.FetchEntry(path) != null);
            }
            return result;
        }
        /// <summary>
        /// Opens a client and caches it in the map for the current mode: primaryClients when
        /// IsPrimary, otherwise secondaryClients. Returns null when the connection or the open fails,
        /// and any exception also gives null.
        /// </summary>
        private AfcClient FetchEntry(string path)
        {
            AfcClient result;
            try
            {
                if (this.TryConnect())
                {
                    AfcClient client = AfcClient.Open(this, path);
                    if (client != null)
                    {
                        if (this.IsPrimary)
                        {
                            this.primaryClients.Add(path, client);
                        }
                        else
                        {
                            this.secondaryClients.Add(path, client);
                        }
                        result = client;
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            catch (System.Exception)
            {
                result = null;
            }
            // EndConnection runs after success, a null client, a failed TryConnect and a caught
            // exception alike.
            this.EndConnection();
            return result;
        }
        public AfcClient GetCachedClient(string path)
        {
            // Only looks up and never opens a client, so null means nothing is cached for this
            // path under the current mode.
            return this.Invoke<AfcClient, string>(new Func<string, AfcClient>(this.FindCached), path);
        }
        /// <summary>
        /// primaryClients is checked first. In primary mode only primaryClients counts; otherwise
        /// secondaryClients is the fallback.
        /// </summary>
        private AfcClient FindCached(string path)
        {
            AfcClient client;
            if (!this.primaryClients.TryGetValue(path, out client) && (this.IsPrimary || !this.secondaryClients.TryGetValue(path, out client)))
            {
                client = null;
            }
            return client;
        }
        /// <summary>
        /// Reads primaryClients whatever IsPrimary is, and returns null when the path is absent.
        /// </summary>
        private AfcClient FindPrimary(string path)
        {
            AfcClient client;
            if (!this.primaryClients.TryGetValue(path, out client))
            {
                client = null;
            }
            return client;
        }
        /// <summary>
        /// Reads secondaryClients whatever IsPrimary is. The release methods use it to close
        /// entries that FindCached would hide in primary mode.
        /// </summary>
        private AfcClient FindSecondary(string path)
        {
            AfcClient client;
            if (!this.secondaryClients.TryGetValue(path, out client))
            {
                client = null;
            }
            return client;
        }
        public AfcClient GetClient(string path)
        {
            return this.Invoke<AfcClient, string>(new Func<string, AfcClient>(this.LoadClient), path);
        }
        private AfcClient LoadClient(string path)
        {
            AfcClient client;
            // On a cache miss, IsCached(path, false) opens a client, and the second FindCached
            // reads it back from the map that FetchEntry filled.
            if ((client = this.FindCached(path)) == null)
            {
                if (this.IsCached(path, false))
                {
                    client = this.FindCached(path);
                }
                else
                {
                    client = null;
                }
            }
            else
            {
                // A cached client that fails IsValid is closed and dropped from its map, then
                // reopened the same way as a miss. The caller gets null if reopening fails.
                if (!client.IsValid())
                {
                    this.ReleaseCore(client);
                    if (this.IsCached(path, false))
                    {
                        client = this.FindCached(path);
                    }
                    else
                    {
                        client = null;
                    }
                }
            }
            return client;
        }
        public void Release(string path)
        {
            this.Invoke<string>(new System.Action<string>(this.ReleaseCore), path);
        }
        private void ReleaseCore(string path)
        {
            // Clears the path from both maps. Close is called only for entries that exist, while
            // Remove runs either way.
            this.ReleaseSecondary(path);
            this.ReleasePrimary(path);
        }
        private void ReleasePrimary(string path)
        {
            AfcClient client = this.FindPrimary(path);
            if (client != null)
            {
                client.Close();
            }
            this.primaryClients.Remove(path);
        }
        private void ReleaseSecondary(string path)
        {
            AfcClient client = this.FindSecondary(path);
            if (client != null)
            {
                client.Close();
            }
            this.secondaryClients.Remove(path);
        }
        public void Release(AfcClient client)
        {
            this.Invoke<AfcClient>(new System.Action<AfcClient>(this.ReleaseCore), client);
        }
        private void ReleaseCore(AfcClient client)
        {
            // The client is closed even when neither map holds it. It is removed by its Path from
            // primaryClients when that map holds it, otherwise from secondaryClients.
            client.Close();
            if (this.primaryClients.ContainsValue(client))
            {
                this.primaryClients.Remove(client.Path);
                return;
            }
            if (this.secondaryClients.ContainsValue(client))
            {
                this.secondaryClients.Remove(client.Path);
            }
        }
        private NotificationProxy OpenSession()
        {
            NotificationProxy result;
            // An existing primarySession is reused first. In primary mode secondarySession is
            // ignored, as FindCached does for clients. A new session is created only when neither
            // slot applies.
            if ((result = this.primarySession) == null && (this.IsPrimary || (result = this.secondarySession) == null))
            {
                try
                {
                    if (this.TryConnect())
                    {
                        NotificationProxy session = NotificationProxy.Create(this);
                        if (session != null)
                        {
                            // HandleSessionEvent is subscribed only here, on creation, so a reused
                            // session is not subscribed a second time.
                            session.DeviceEvent += new System.Action<NotificationProxy.DeviceEventKind>(this.HandleSessionEvent);
                            if (this.IsPrimary)
                            {
                                this.primarySession = session;
                            }
                            else
                            {
                                this.secondarySession = session;
                            }
                            result = session;
                        }
                        else
                        {
                            result = null;
                        }
                    }
                    else
                    {
                        result = null;
                    }
                }
                catch (System.Exception)
                {
                    result = null;
                }
                // EndConnection sits inside the creation branch, so returning a reused session
                // does not touch the connection.
                this.EndConnection();
            }
            return result;
        }
        private void HandleSessionEvent(NotificationProxy.DeviceEventKind eventKind)
        {
            // Every event kind is logged before dispatch. Kinds with no case below are only
            // logged.
            DiagnosticLogger.Log(string.Concat(StringTable.Get(1935), eventKind), LogLevel.Debug);
            switch (eventKind)
            {
                case NotificationProxy.DeviceEventKind.DeviceAttached:
                    // An attach releases the state handle, a detach raises Invalidated, and a sync
                    // start raises Updated.
                    this.ReleaseStateHandle();
                    break;
                case NotificationProxy.DeviceEventKind.DeviceDetached:
                    this.RaiseInvalidated();
                    break;
                case NotificationProxy.DeviceEventKind.SyncStarted:
                    this.RaiseUpdated();
                    break;
                case NotificationProxy.DeviceEventKind.MediaChanged:
                // Media and app changes all lead to HasApps.
                case NotificationProxy.DeviceEventKind.MediaSynced:
                case NotificationProxy.DeviceEventKind.AppInstalled:
                    this.HasApps();
                    break;
                default:
                    break;
            }
        }
        public bool IsAvailable
        {
            get
            {
                // Reports HasSubscribers through InvokeFunc.
                return this.InvokeFunc<bool>(new Func<bool>(this.HasSubscribers));
            }
        }
        public bool Initialize()
        {
            return this.InvokeFunc<bool>(new Func<bool>(this.InitializeSession));
        }
        private bool InitializeSession()
        {
            bool result;
            // openCount works as a reference count. A nonzero count means setup already succeeded,
            // so this call only increments it.
            if (this.openCount != 0)
            {
                result = true;
            }
            else
            {
                try
                {
                    NotificationProxy session = this.OpenSession();
                    if (session != null)
                    {
                        // The results of the three observe calls are not checked. Only the
                        // ProxyReady post decides whether setup goes on.
                        session.TryObserveEvent(NotificationProxy.DeviceEventKind.DeviceAttached);
                        session.TryObserveEvent(NotificationProxy.DeviceEventKind.SyncStarted);
                        session.TryObserveEvent(NotificationProxy.DeviceEventKind.DeviceDetached);
                        result = session.TryPostNotification(NotificationProxy.NotificationName.ProxyReady);
                        if (result)
                        {
                            // After ProxyReady succeeds, ProxyClosed is posted, the lock files are
                            // handled, and ProxyAttached is posted at the end whether or not the
                            // files locked.
                            session.TryPostNotification(NotificationProxy.NotificationName.ProxyClosed);
                            string rootPath = StringTable.Get(1065);
                            AfcClient client;
                            // The root client comes from the cache or from LoadClient. If neither
                            // gives one, result stays true and no lock files are held.
                            if ((client = this.FindCached(rootPath)) != null || (client = this.LoadClient(rootPath)) != null)
                            {
                                string primaryPath = StringTable.Get(2067);
                                string secondaryPath = StringTable.Get(2122);
                                // Both files are created with no sharing and locked. They are kept
                                // only when both lock, else the ones opened are closed again; primary
                                // is always locked before secondary.
                                AfcFileStream primaryFile = client.OpenFile(primaryPath, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, System.IO.FileMode.Create);
                                result = primaryFile != null && primaryFile.Lock(true);
                                if (result)
                                {
                                    AfcFileStream secondaryFile = client.OpenFile(secondaryPath, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, System.IO.FileMode.Create);
                                    result = secondaryFile != null && secondaryFile.Lock(true);
                                    if (result)
                                    {
                                        // The files are stored only as a pair, which is what
                                        // CloseLocks checks before tearing them down.
                                        this.primaryLock = primaryFile;
                                        this.secondaryLock = secondaryFile;
                                    }
                                    else
                                    {
                                        if (secondaryFile != null)
                                            client.CloseFile(secondaryFile);
                                        client.CloseFile(primaryFile);
                                    }
                                }
                                else if (primaryFile != null)
                                {
                                    client.CloseFile(primaryFile);
                                }
                            }
                            session.TryPostNotification(NotificationProxy.NotificationName.ProxyAttached);
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                    // Any exception reports failure and leaves openCount unchanged, so a later
                    // Initialize tries the full setup again.
                    result = false;
                }
            }
            // Example: a first successful call moves the count from 0 to 1, and a second returns
            // true at once and moves it from 1 to 2. Disconnect must then run twice before
            // teardown.
            if (result)
            {
                this.openCount++;
            }
            return result;
        }
        public void Disconnect()
        {
            this.InvokeVoid(new Action(this.CloseLocks));
        }
        public void CloseLocks()
        {
            // A call at zero does nothing, so extra Disconnects cannot push the count below zero.
            if (this.openCount > 0)
            {
                this.openCount--;
                if (this.openCount == 0)
                {
                    try
                    {
                        // Teardown runs only when both lock files are present and still open. Each
                        // file is unlocked before it is closed and its path removed.
                        if (this.primaryLock != null && this.secondaryLock != null && !this.primaryLock.IsClosed && !this.secondaryLock.IsClosed)
                        {
                            this.primaryLock.Unlock();
                            this.secondaryLock.Unlock();
                            string rootPath = StringTable.Get(1065);
                            AfcClient client;
                            // If the root client is no longer cached, the files are unlocked but
                            // not closed or removed here, and the fields are still set to null
                            // below.
                            if ((client = this.FindCached(rootPath)) != null)
                            {
                                client.CloseFile(this.primaryLock);
                                client.RemovePath(this.primaryLock.Path);
                                client.CloseFile(this.secondaryLock);
                                client.RemovePath(this.secondaryLock.Path);
                            }
                            this.primaryLock = null;
                            this.secondaryLock = null;
                        }
                        // OpenSession may reuse or create a session. ProxyDetached is posted
                        // whenever one is available, even when no lock files were held.
                        NotificationProxy session = this.OpenSession();
                        if (session != null)
                        {
                            session.TryPostNotification(NotificationProxy.NotificationName.ProxyDetached);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        public event Action Invalidated
        {
            add
            {
                // Lock-free add: combine the handler with a snapshot and publish it with
                // CompareExchange. If another thread changed the field meanwhile, the returned
                // value becomes the new snapshot and the loop retries.
                Action current = this.invalidated;
                while (true)
                {
                    Action expected = current;
                    Action combined = (Action)System.Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<Action>(ref this.invalidated, combined, expected);
                    if ((object)current == (object)expected)
                    {
                        break;
                    }
                }
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
                // subscribed leaves the list unchanged.
                Action current = this.invalidated;
                while (true)
                {
                    Action expected = current;
                    Action remaining = (Action)System.Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<Action>(ref this.invalidated, remaining, expected);
                    if ((object)current == (object)expected)
                    {
                        break;
                    }
                }
            }
        }
        private void RaiseInvalidated()
        {
            // Copying the field first means a concurrent unsubscribe cannot set it to null between
            // the check and the call.
            Action handler = this.invalidated;
            if (handler != null)
            {
                handler();
            }
        }
        public event Action Updated
        {
            add
            {
                // Same compare-and-retry scheme as the Invalidated accessors, applied to the
                // updated field.
                Action current = this.updated;
                while (true)
                {
                    Action expected = current;
                    Action combined = (Action)System.Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<Action>(ref this.updated, combined, expected);
                    if ((object)current == (object)expected)
                    {
                        break;
                    }
                }
            }
            remove
            {
                // Mirrors the Invalidated remove accessor for the updated field.
                Action current = this.updated;
                while (true)
                {
                    Action expected = current;
                    Action remaining = (Action)System.Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<Action>(ref this.updated, remaining, expected);
                    if ((object)current == (object)expected)
                    {
                        break;
                    }
                }
            }
        }
        private void RaiseUpdated()
        {
            // Reads the field once into a local before invoking, as RaiseInvalidated does.
            Action handler = this.updated;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
