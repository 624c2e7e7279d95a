/*
 * A cache entry for one media file that holds its key, title, backing file name, optional content
 * stream, size and update time, and brings itself up to date on a background thread. The file kind
 * is worked out from the extension when FileName is set, and the full path is rebuilt from title,
 * persistence flag and extension whenever their setters run. RunInBackground lets one worker run
 * at a time through an interlocked flag. The worker either deletes the file or, when dirty,
 * re-reads or re-extracts it through PurchaseSync to get a new key, then refreshes metadata, runs
 * validators and reports through events before completing the gate.
 */
namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class CacheItem {
        private string key;
        private string title;
        private bool isPersistent;
        private CacheState kind;
        private string fullPath;
        private string fileName;
        private Stream content;
        private long size;
        private DateTime lastUpdated;

        /// <summary>
        /// A null or empty key is replaced by a new GUID and the item is marked dirty, so the next
        /// background run replaces that key with one read from the file. A null lastUpdated
        /// defaults to the current UTC time.
        /// </summary>
        protected CacheItem(string title, string key, bool isPersistent, string fileName, long size, DateTime? lastUpdated, object metadata) {
            this.title = title;

            if (string.IsNullOrEmpty(key))
            {
                this.key = Guid.NewGuid().ToString();
                this.isDirty = true;
            }
            else
            {
                this.key = key;
            }

            this.isPersistent = isPersistent;
            // Set through the property after title and isPersistent, so UpdateFullPath sees both
            // values and kind is derived. Writing the field directly would leave fullPath null and
            // kind at its default.
            this.FileName = fileName;
            this.size = size;

            if (lastUpdated != null)
            {
                this.lastUpdated = lastUpdated.Value;
            }
            else
            {
                this.lastUpdated = DateTime.UtcNow;
            }

            this.metadata = metadata;
        }

        /// <summary>
        /// The cast to object picks the protected overload; without it the call would resolve to
        /// this same constructor.
        /// </summary>
        internal CacheItem(string title, string key, bool isPersistent, string fileName, long size, DateTime? lastUpdated, Dictionary<object, object> metadata) : this(title, key, isPersistent, fileName, size, lastUpdated, (object) metadata) {
        }

        /// <summary>
        /// Characters not allowed in file names; UpdateFullPath replaces each one with '_'.
        /// </summary>
        private static char[] InvalidChars = @"/:*?""<>|\".ToCharArray();
        public string Key {
            get {
                return this.key;
            }
        }

        public string Title {
            get {
                return this.title;
            }

            private set {
                this.title = value;
                this.UpdateFullPath();
            }
        }

        public bool IsPersistent {
            get {
                return this.isPersistent;
            }

            private set {
                this.isPersistent = value;
                this.UpdateFullPath();
            }
        }

        public CacheState Kind {
            get {
                return this.kind;
            }
        }

        public string FullPath {
            get {
                return this.fullPath;
            }
        }

        public string FileName {
            get {
                return this.fileName;
            }

            private set {
                this.fileName = value;
                this.UpdateFullPath();
                // fullPath ends with fileName's extension, so kind follows the file's extension. A
                // null title makes fullPath null, and GetKind then returns Pending.
                this.kind = GetKind(this.fullPath);
            }
        }

        public Stream Content {
            get {
                return this.content;
            }

            // Setting the same reference again does nothing. Otherwise ReadBytes is unhooked from
            // an outgoing SizeIndex and hooked to an incoming one, so only the current stream can
            // call back into this item's loader. Writing the content field directly, as FromPath
            // and the delete path in DoWork do, skips this hookup.
            set {
                if(this.content != value)
                {
                    SizeIndex stream = this.content as SizeIndex;
                    if(stream != null)
                    {
                        stream.Reader = null;
                    }
                    stream = value as SizeIndex;
                    if(stream != null)
                    {
                        stream.Reader = new Func<string, uint, uint, byte[]>(this.ReadBytes);
                    }
                    this.content = value;
                }
            }
        }

        public long Size {
            get {
                return this.size;
            }

            // A real change raises SizeChanged with the new size first, then calls Touch, so the
            // item becomes dirty. For example, 100 to 250 raises (250, 100).
            set {
                if(this.size != value)
                {
                    long oldSize = this.size;
                    this.size = value;
                    this.RaiseSizeChanged(value, oldSize);
                    this.Touch();
                }
            }
        }

        public DateTime LastUpdated {
            get {
                return this.lastUpdated;
            }
        }

        private bool isDirty;
        public bool IsDirty {
            get {
                return this.isDirty;
            }
        }

        /// <summary>
        /// Marks the item for the next background run and stamps the time in UTC.
        /// </summary>
        public void Touch() {
            this.isDirty = true;
            this.lastUpdated = DateTime.UtcNow;
        }

        /// <summary>
        /// Cleared together with isDirty when a background run succeeds.
        /// </summary>
        private bool isRetired;
        public bool IsRetired {
            get {
                return this.isRetired;
            }
        }

        /// <summary>
        /// Goes through the Title setter, so fullPath is rebuilt. Kind stays the same because the
        /// extension comes from fileName.
        /// </summary>
        public void Rename(string newTitle) {
            this.Title = newTitle;
        }

        private bool isDeleted;
        public bool IsDeleted {
            get {
                return this.isDeleted;
            }
        }

        /// <summary>
        /// Only sets the flag. The file is removed by the next DoWork run.
        /// </summary>
        public void MarkDeleted() {
            this.isDeleted = true;
        }
        private object metadata;
        internal object Metadata {
            get {
                return this.metadata;
            }
        }
        /// <summary>
        /// Returns false in this class; derived types may override it.
        /// </summary>
        public virtual bool IsVolatile {
            get {
                return false;
            }
        }

        /// <summary>
        /// Example: title "A/B: C", fileName "x\y.mp3", not persistent gives "A_B_ C.mp3". A
        /// persistent item gets a string-table prefix before the name.
        /// </summary>
        private void UpdateFullPath() {
            if(this.title == null || this.fileName == null)
            {
                this.fullPath = null; return;
            }

            string name = this.title;
            for(int i = 0; i < InvalidChars.Length; i++)
            {
                name = name.Replace(InvalidChars[i], '_');
            }

            this.fullPath = string.Concat((this.isPersistent ? StringTable.Get(23854) : ""),
                                          name, Path.GetExtension(this.fileName));
        }

        /// <summary>
        /// Returns null when the extension is neither .mp3 nor .mp4, or when any step throws. The
        /// title is the file name without its extension and the size starts at 0. A null key makes
        /// the constructor assign a GUID.
        /// </summary>
        public static CacheItem FromPath(string path) {
            try
            {
                CacheState kind = GetKind(path);
                if(kind != CacheState.Pending)
                {
                    string title = Path.GetFileNameWithoutExtension(path);
                    string fileName = PurchaseSync.GenerateUniqueName(path, kind);
                    CacheItem item = new CacheItem(title, null, false, fileName, 0, null, null);
                    item.isDirty = true;

                    if(kind == CacheState.Closed)
                    {
                        // The stream is read-only but lets other handles keep writing. It is
                        // stored in the field directly, so no SizeIndex hookup happens.
                        item.content = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }

                    return item;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The match ignores case, so "Book.MP4" gives Closed and "a.mp3" gives Active. Null, empty
        /// or any other extension gives Pending.
        /// </summary>
        public static CacheState GetKind(string path) {
            if(string.IsNullOrEmpty(path))
            {
                return CacheState.Pending;
            }
            string extension = Path.GetExtension(path);
            if(extension.Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                return CacheState.Active;
            }
            if(extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                return CacheState.Closed;
            }

            return CacheState.Pending;
        }

        /// <summary>
        /// For Closed items the chapter name is appended under a Chapters folder inside fileName.
        /// For example, "a.mp4" and "c1" give "a.mp4\Chapters\c1". For other kinds the name is
        /// ignored and fileName is used. Returns null when no loader is set.
        /// </summary>
        private byte[] ReadBytes(string name, uint offset, uint length)
        {
            string path = this.Kind == CacheState.Closed ?
                                                        Path.Combine(this.fileName, @"Chapters\" + name) :
                                                        this.fileName;

            if(this.loader != null)
            {
                return this.loader(path, offset, length);
            }
            return null;
        }

        private Func<string, uint, uint, byte[]> loader;
        internal Func<string, uint, uint, byte[]> Loader {
            get {
                return this.loader;
            }

            set {
                this.loader = value;
            }
        }

        /// <summary>
        /// 0 when idle, 1 while a worker thread owns this item.
        /// </summary>
        private int running;

        /// <summary>
        /// Run in order of subscription by DoWork. The first one that returns false stops the rest
        /// and makes the run fail.
        /// </summary>
        private List<Func<CacheItem, AfcClient, bool>> validators = new List<Func<CacheItem, AfcClient, bool>>();
        internal event Func<CacheItem, AfcClient, bool> Validating {
            add {
                this.validators.Add(value);
            }

            remove {
                bool removed = this.validators.Remove(value);
            }
        }

        /// <summary>
        /// Only the caller that flips running from 0 to 1 starts a thread. A call made while a
        /// worker is running completes its gate at once and does no work, so nobody waits on it.
        /// The thread is a background thread and does not keep the process alive.
        /// </summary>
        public void RunInBackground(AfcClient afc, SyncGate gate) {
            if(Interlocked.Exchange(ref this.running, 1) == 0)
            {
                Thread thread;
                ThreadStart start = delegate {
                    this.DoWork(afc, gate);
                };
                thread = new Thread(start);
                thread.IsBackground = true;
                thread.Name = "HasChanges Thread";
                thread.Start();
                return;
            }

            gate.Complete();
        }

        private void DoWork(AfcClient afc, SyncGate gate) {
            // Completed is raised before any work starts.
            this.RaiseCompleted();
            bool success = true;

            // On this path success stays true, so the validators still run and the flags can be
            // cleared.
            if(this.isDeleted)
            {
                PurchaseSync.DeletePath(this.fileName, afc, gate.CreateChild());
                this.metadata = null;

                if(this.content != null)
                {
                    this.content.Close();
                    this.content = null;
                }
            }
            else
            {
                if(this.isDirty)
                {
                    string newKey;
                    // Extraction returns both the new key and a new stream. The Content setter
                    // hooks up ReadBytes. The Size setter raises SizeChanged and calls Touch,
                    // which makes the item dirty again; that is cleared at the end only if the run
                    // succeeds.
                    if(this.kind == CacheState.Closed)
                    {
                        Stream stream;
                        success = PurchaseSync.TryExtractFile(this.content,
                                                              this.fileName,
                                                              afc,
                                                              gate.CreateChild(),
                                                              out newKey, out stream);

                        if(success)
                        {
                            this.Content = stream;
                            this.Size = stream.Length;
                        }
                    }
                    else
                    {
                        // For non-Closed kinds the key is read from the file as text, and null
                        // counts as failure.
                        newKey = PurchaseSync.ReadTextFile(this.fileName,
                                                           afc,
                                                           gate.CreateChild());

                        success = (newKey != null);
                    }

                    // On failure the old key is kept and isDirty stays set, so a later run tries
                    // again.
                    if(success)
                    {
                        this.key = newKey;
                    }
                }

                // Metadata is refreshed even when the item was not dirty, as long as nothing has
                // failed.
                if(success)
                {
                    this.UpdateMetadata();
                }
            }

            for(int i = 0; i < this.validators.Count && success; i++)
            {
                success = this.validators[i](this, afc);
            }

            if(success)
            {
                this.isDirty = false;
                this.isRetired = false;
            }

            // Finished comes before gate.Complete, and running is reset last. A RunInBackground
            // call made after the gate completes but before the reset completes its gate without
            // starting work.
            this.RaiseFinished(success);
            gate.Complete();
            Interlocked.Exchange(ref this.running, 0);
        }

        /// <summary>
        /// An existing dictionary is updated in place. If metadata is null or some other object, it
        /// is replaced by a new dictionary flagged IsNew. The File, ProcessID and Handler keys are
        /// always rewritten from the current title, key and trimmed fileName.
        /// </summary>
        private void UpdateMetadata() {
            Dictionary<object, object> existing = this.metadata as Dictionary<object, object>;
            Dictionary<object, object> values;
            if(existing != null)
            {
                values = existing;
            }
            else
            {
                values = new Dictionary<object, object>();
                values["IsNew"] = true;
            }

            values["File"] = title;
            values["ProcessID"] = key;
            values["Handler"] = PurchaseSync.TrimToBooksFolder(this.fileName);

            this.metadata = values;
        }

        private Action<CacheItem> completed;
        /// <summary>
        /// Compare-and-swap loop: if another thread changed the handler between the read and the
        /// swap, the combine is redone on the newer value, so no subscription is lost.
        /// </summary>
        internal event Action<CacheItem> Completed {
            add
            {
                Action<CacheItem> oldHandler;
                Action<CacheItem> currHandler = completed;
                do
                {
                    oldHandler = currHandler;
                    Action<CacheItem> newHandler = (Action<CacheItem>) Delegate.Combine(oldHandler, value);
                    currHandler = Interlocked.CompareExchange(ref completed, newHandler, oldHandler);
                } while (currHandler != oldHandler);
            }

            remove {
                Action<CacheItem> oldHandler;
                Action<CacheItem> currHandler = completed;
                do
                {
                    oldHandler = currHandler;
                    Action<CacheItem> newHandler = (Action<CacheItem>) Delegate.Remove(oldHandler, value);
                    currHandler = Interlocked.CompareExchange(ref completed, newHandler, oldHandler);
                } while (currHandler != oldHandler);
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a removal on another thread between the null
        /// check and the call cannot leave a null delegate.
        /// </summary>
        private void RaiseCompleted() {
            Action<CacheItem> handler = this.completed;

            if(handler != null)
            {
                handler(this);
            }
        }

        private AppEventHandler<CacheItem, bool> finished;
        /// <summary>
        /// Same lock-free add and remove pattern as Completed.
        /// </summary>
        internal event AppEventHandler<CacheItem, bool> Finished {
            add
            {
                AppEventHandler<CacheItem, bool> oldHandler;
                AppEventHandler<CacheItem, bool> currHandler = this.finished;
                do
                {
                    oldHandler = currHandler;
                    AppEventHandler<CacheItem, bool> newHandler = (AppEventHandler<CacheItem, bool>) Delegate.Combine(oldHandler, value);
                    currHandler = Interlocked.CompareExchange(ref this.finished, newHandler, oldHandler);
                } while (currHandler != oldHandler);
            }

            remove
            {
                AppEventHandler<CacheItem, bool> oldHandler;
                AppEventHandler<CacheItem, bool> currHandler = this.finished;
                do
                {
                    oldHandler = currHandler;
                    AppEventHandler<CacheItem, bool> newHandler = (AppEventHandler<CacheItem, bool>) Delegate.Remove(oldHandler, value);
                    currHandler = Interlocked.CompareExchange(ref this.finished, newHandler, oldHandler);
                } while (currHandler != oldHandler);
            }
        }

        /// <summary>
        /// Reports whether the run succeeded, using a local copy of the handler for the same reason
        /// as RaiseCompleted.
        /// </summary>
        private void RaiseFinished(bool success) {
            AppEventHandler<CacheItem, bool> handler = this.finished;
            if(handler != null)
            {
                handler(this, success);
            }
        }
        private PropertyChangedHandler<CacheItem, long, long> sizeChanged;
        /// <summary>
        /// Same lock-free pattern. Handlers receive the item, then the new size, then the old size.
        /// </summary>
        internal event PropertyChangedHandler<CacheItem, long, long> SizeChanged {
            add
            {
                PropertyChangedHandler<CacheItem, long, long> oldHandler;
                PropertyChangedHandler<CacheItem, long, long> currHandler = this.sizeChanged;
                do
                {
                    oldHandler = currHandler;
                    PropertyChangedHandler<CacheItem, long, long> newHandler = (PropertyChangedHandler<CacheItem, long, long>) Delegate.Combine(oldHandler, value);
                    currHandler = Interlocked.CompareExchange(ref this.sizeChanged, newHandler, oldHandler);
                } while (currHandler != oldHandler);
            }

            remove
            {
                PropertyChangedHandler<CacheItem, long, long> oldHandler;
                PropertyChangedHandler<CacheItem, long, long> currHandler = this.sizeChanged;
                do
                {
                    oldHandler = currHandler;
                    PropertyChangedHandler<CacheItem, long, long> newHandler = (PropertyChangedHandler<CacheItem, long, long>) Delegate.Remove(oldHandler, value);
                    currHandler = Interlocked.CompareExchange(ref this.sizeChanged, newHandler, oldHandler);
                } while (currHandler != oldHandler);
            }
        }

        /// <summary>
        /// The handler is read once into a local, so a concurrent unsubscribe cannot null it
        /// mid-call.
        /// </summary>
        private void RaiseSizeChanged(long newSize, long oldSize) {
            PropertyChangedHandler<CacheItem, long, long> handler = this.sizeChanged;
            if(handler != null)
            {
                handler(this, newSize, oldSize);
            }
        }
    }
}
