/*
 * Builds an in-memory view of the books on a connected device over an AFC client, and provides the
 * device-side file operations used when syncing them. ReadPurchases makes sure a base folder
 * exists and reads a property-list index of purchases. Each purchase whose device path exists with
 * the expected type becomes a CacheItem. Folder entries matched by none of those items are
 * deleted, and then tracks from the library's book section are added. Items whose kind is
 * CacheState.Closed are directories sized by a recursive walk in GetSizeIndex; other kinds are
 * single files sized from their file info. DeletePath and ReadTextFile call Complete on the
 * SyncGate they are given; TryExtractFile instead gives each upload a child of its gate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace App.Media
{
    public sealed class PurchaseSync
    {
        internal const string BooksFolder = "/Books";
        internal const string PurchasesFolder = "/Books/Purchases";
        private const string PurchasesPlistPath = "/Books/Purchases/Purchases.plist";

        /// <summary>
        /// Returns null when afc is null or the base folder can neither be found nor created.
        /// Otherwise it returns a DeviceFolder keyed by the device identifier, which may be empty
        /// if the purchase index cannot be opened or parsed.
        /// </summary>
        internal static DeviceFolder ReadPurchases(AfcClient afc, TrackLibrary library)
        {
            DeviceFolder folder;
            // The || short-circuits, so CreateDirectory is tried only when the directory check
            // fails.
            if (afc != null && (AfcClient.IsDirectoryInfo(afc.GetFileInfo(StringTable.Get(23540))) || afc.CreateDirectory(StringTable.Get(23540))))
            {
                folder = new DeviceFolder(afc.Device.Identifier);
                AfcFileStream plistStream;
                // If the index cannot be opened, purchase parsing is skipped, but folder cleanup
                // and the library pass below still run.
                if ((plistStream = afc.OpenFile(StringTable.Get(23573), FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
                {
                    Dictionary<object, object> plist = NativeCoreFoundation.ReadPropertyListFromStream(plistStream) as Dictionary<object, object>;
                    object rootValue;
                    object[] purchases;
                    // The parsed list must be a dictionary holding an object array under the key;
                    // any other shape yields no purchase items.
                    if (plist != null && plist.TryGetValue(StringTable.Get(23638), out rootValue) && (purchases = rootValue as object[]) != null)
                    {
                        for (int i = 0; i < purchases.Length; i++)
                        {
                            Dictionary<object, object> purchase = purchases[i] as Dictionary<object, object>;
                            object value;
                            string name;
                            // Entries that are not dictionaries, or that lack a string name, are
                            // skipped rather than failing the whole read.
                            if (purchase == null || !purchase.TryGetValue(StringTable.Get(2349), out value) || (name = value as string) == null)
                                continue;

                            string bookPath;
                            CacheState kind;
                            // TryGetKind decides from the file name whether the book should be a
                            // file or a directory and checks the device agrees; if the path is
                            // missing or has the other type, the purchase is dropped.
                            if (!TryGetKind(bookPath = string.Concat(StringTable.Get(23649), name), afc, out kind))
                                continue;

                            long size;
                            DateTime? modified;
                            SizeIndex index;
                            if (kind != CacheState.Closed)
                            {
                                // For a single-file book, the size and modified time both come
                                // from one file-info query.
                                Dictionary<string, string> info = afc.GetFileInfo(bookPath);
                                size = (long)AfcClient.GetFileSize(info);
                                modified = AfcClient.GetModifiedTime(info);
                                index = null;
                            }
                            else
                            {
                                Dictionary<string, string> info = afc.GetFileInfo(bookPath);
                                modified = AfcClient.GetModifiedTime(info);
                                // A directory book is sized as the sum of every file found by
                                // GetSizeIndex; when the walk fails, -1 marks the entry for
                                // skipping below.
                                Dictionary<string, uint> sizes = GetSizeIndex(bookPath, afc);
                                if (sizes != null)
                                {
                                    index = new SizeIndex(sizes, 0);
                                    size = index.TotalSize;
                                }
                                else
                                {
                                    size = -1L;
                                    index = null;
                                }
                            }
                            // A negative size here only comes from a failed directory walk, so
                            // such books are left out of the folder.
                            if (size < 0L)
                                continue;

                            string title;
                            if (!purchase.TryGetValue(StringTable.Get(23684), out value) || (title = value as string) == null)
                            {
                                title = null;
                            }

                            string displayName;
                            // Display name fallback: a non-empty value under the key wins, then
                            // the title, then the file name without extension, so a name
                            // "abc.epub" with neither value gives "abc".
                            if (!purchase.TryGetValue(StringTable.Get(23709), out value) || string.IsNullOrEmpty(displayName = value as string))
                            {
                                displayName = title ?? Path.GetFileNameWithoutExtension(name);
                            }

                            bool? flag = null;
                            // The flag defaults to false when the key is missing or its value is
                            // not a boolean.
                            if (!purchase.TryGetValue(StringTable.Get(23718), out value) || !(flag = value as bool?).HasValue)
                            {
                                flag = false;
                            }

                            // The raw purchase dictionary is kept on the item, and Content carries
                            // the directory size index or null for single files.
                            CacheItem item = new CacheItem(displayName, title, flag.Value, bookPath, size, modified, purchase);
                            item.Content = index;
                            folder.AddFile(item);
                        }
                    }
                }

                List<string> entries;
                // Each entry in the folder is compared, case-insensitively, against the file names
                // of items added above. Entries with no match are deleted, except the purchase
                // index path itself.
                if ((entries = afc.ListDirectory(StringTable.Get(23540))) != null)
                {
                    // One gate is shared by every deletion, and DeletePath calls Complete on it
                    // once per call.
                    SyncGate gate = new SyncGate();
                    for (int i = 0; i < entries.Count; i++)
                    {
                        // A new PathFilter per entry holds the path that the Predicate passed to
                        // Find compares against.
                        PathFilter filter = new PathFilter();
                        filter.TargetPath = string.Concat(StringTable.Get(23649), entries[i]);
                        if (!filter.TargetPath.Equals(StringTable.Get(23573), StringComparison.OrdinalIgnoreCase) && folder.Find(new Predicate<CacheItem>(filter.MatchesPath)) == null)
                        {
                            DeletePath(filter.TargetPath, afc, gate);
                        }
                    }
                }

                TracksSection section;
                // Only runs when the library has a non-null book section; these tracks are added
                // after cleanup has already run.
                if (library != null && library.TryGetSection(WelteVio.Media.TracksSectionType.Book, out section) && section != null)
                {
                    IList<MediaTrack> tracks = section.Children;
                    for (int i = 0; i < tracks.Count; i++)
                    {
                        // Any exception for one track skips just that track, so a bad entry does
                        // not abort the rest.
                        try
                        {
                            MediaTrack track = tracks[i];
                            string displayName = Path.GetFileNameWithoutExtension(track.SortKey);
                            string fileName = Path.GetFileNameWithoutExtension(ToNativeSeparators(track.Path));
                            CacheState kind;
                            if (TryGetKind(track.Path, afc, out kind))
                            {
                                long size;
                                DateTime? modified;
                                SizeIndex index;
                                if (kind != CacheState.Closed)
                                {
                                    Dictionary<string, string> info = afc.GetFileInfo(track.Path);
                                    // For single-file tracks the size comes from the track's own
                                    // metadata, not from the device file info.
                                    size = track.Size;
                                    modified = AfcClient.GetModifiedTime(info);
                                    index = null;
                                }
                                else
                                {
                                    Dictionary<string, string> info = afc.GetFileInfo(track.Path);
                                    modified = AfcClient.GetModifiedTime(info);

                                    Dictionary<string, uint> sizes;
                                    if ((sizes = GetSizeIndex(track.Path, afc)) != null)
                                    {
                                        index = new SizeIndex(sizes, 0);
                                        size = index.TotalSize;
                                    }
                                    else
                                    {
                                        size = -1L;
                                        index = null;
                                    }
                                }
                                if (size >= 0L)
                                {
                                    // Tracks are wrapped as BookTrackItem so the originating
                                    // MediaTrack stays attached to the item.
                                    CacheItem item = new BookTrackItem(displayName, fileName, track.Path, size, modified, track);
                                    item.Content = index;
                                    folder.AddFile(item);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else
            {
                folder = null;
            }
            return folder;
        }

        /// <summary>
        /// Walks the directory tree breadth-first and maps each file's path relative to the root to
        /// its size. It returns null if any listing fails, any child is neither file nor directory,
        /// the required top-level entry is missing, or anything throws.
        /// </summary>
        private static Dictionary<string, uint> GetSizeIndex(string path, AfcClient afc)
        {
            Dictionary<string, uint> sizes;
            try
            {
                Queue<string> pending = new Queue<string>();
                pending.Enqueue(path);
                bool valid = true;
                bool topLevel = true;
                sizes = new Dictionary<string, uint>();

                while (pending.Count > 0 && valid)
                {
                    string current = pending.Dequeue();
                    // The prefix is the current directory relative to the root, with the separator
                    // string appended and leading '/' characters trimmed, so that keys are
                    // relative paths.
                    string prefix = string.Concat(current.Remove(0, path.Length), StringTable.Get(6595)).TrimStart(new char[] { '/' });
                    List<string> names = afc.ListDirectory(current);
                    if (names == null)
                    {
                        valid = false;
                        continue;
                    }
                    if (topLevel)
                    {
                        // At the top level a specific entry must be present. At index 0 it stays;
                        // at index k>0 it is moved first, e.g. [a, m, b] with m at 1 becomes [m,
                        // a, b]; when absent (-1) the whole walk is invalid.
                        int index = names.IndexOf(StringTable.Get(23735));
                        if (index > 0)
                        {
                            List<string> ordered = new List<string>(names.Count);
                            ordered.Add(names[index]);
                            ordered.AddRange(names.GetRange(0, index));
                            if (index < names.Count - 1)
                                ordered.AddRange(names.GetRange(index + 1, names.Count - 1 - index));
                            names = ordered;
                        }
                        else if (index == 0)
                            valid = true;
                        else
                            valid = false;
                        topLevel = false;
                    }
                    // The walk stops at the first invalid child, because the loop condition checks
                    // valid.
                    for (int i = 0; i < names.Count && valid; i++)
                    {
                        string child = string.Concat(current, StringTable.Get(6595), names[i]);
                        Dictionary<string, string> info = afc.GetFileInfo(child);
                        // Subdirectories are queued for a later pass; files are recorded with
                        // their sizes truncated to uint. A duplicate key would make Add throw,
                        // which leads to null.
                        if (AfcClient.IsDirectoryInfo(info))
                            pending.Enqueue(child);
                        else if (AfcClient.IsFileInfo(info))
                            sizes.Add(string.Concat(prefix, names[i]), (uint)AfcClient.GetFileSize(info));
                        else
                            valid = false;
                    }
                }
                if (!valid)
                    sizes = null;
            }
            catch
            {
                sizes = null;
            }
            return sizes;
        }

        /// <summary>
        /// kind is always set from the file name, even when the method returns false. Closed kinds
        /// must be directories on the device and every other kind a regular file.
        /// </summary>
        private static bool TryGetKind(string path, AfcClient afc, out CacheState kind)
        {
            kind = CacheItem.GetKind(Path.GetFileName(ToNativeSeparators(path)));
            Dictionary<string, string> info = afc.GetFileInfo(path);
            if (kind != CacheState.Closed)
                return AfcClient.IsFileInfo(info);
            return AfcClient.IsDirectoryInfo(info);
        }

        private static string ToForwardSlashes(string path)
        {
            // Converts the platform separator to '/', the separator used for device paths.
            return path.Replace(Path.DirectorySeparatorChar, '/');
        }

        private static string ToNativeSeparators(string path)
        {
            // On platforms whose separator is already '/', this and ToForwardSlashes leave the
            // path unchanged.
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Null counts as unsafe and returns true. Both separators are split on, so "a/../b" and
        /// "a\\..\\b" return true while "a..b" returns false.
        /// </summary>
        private static bool HasParentSegment(string entryPath)
        {
            if (entryPath == null)
                return true;
            foreach (string segment in entryPath.Split('/', '\\'))
            {
                if (segment == "..")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new name from a random GUID under a fixed prefix. Closed and Active kinds get
        /// fixed suffixes from the table; any other kind keeps the extension of name, e.g. "x.pdf"
        /// becomes a GUID followed by ".pdf".
        /// </summary>
        public static string GenerateUniqueName(string name, CacheState kind)
        {
            if (kind == CacheState.Closed)
            {
                string fileName = string.Concat(Guid.NewGuid().ToString(), StringTable.Get(23752));
                return string.Concat(StringTable.Get(23649), fileName);
            }
            else if (kind == CacheState.Active)
            {
                string fileName = string.Concat(Guid.NewGuid().ToString(), StringTable.Get(23763));
                return string.Concat(StringTable.Get(23649), fileName);
            }
            string otherName = string.Concat(Guid.NewGuid().ToString(), Path.GetExtension(name));
            return string.Concat(StringTable.Get(23649), otherName);
        }

        /// <summary>
        /// A path that is neither file nor directory, including one that does not exist, counts as
        /// deleted. Exceptions give false, and gate.Complete runs on every path out.
        /// </summary>
        internal static bool DeletePath(string path, AfcClient afc, SyncGate gate)
        {
            bool deleted;
            try
            {
                Dictionary<string, string> info = afc.GetFileInfo(path);
                if (AfcClient.IsFileInfo(info))
                    deleted = afc.RemovePath(path);
                else if (AfcClient.IsDirectoryInfo(info))
                    deleted = afc.DeleteDirectory(path);
                else
                    deleted = true;
            }
            catch
            {
                deleted = false;
            }
            gate.Complete();
            return deleted;
        }

        /// <summary>
        /// Unpacks every file entry of a zip stream into the directory at path, creating subfolders
        /// as needed. It returns true only when all entries upload and nothing was cancelled.
        /// metadata gets the text of the first entry with a particular extension, and index gets a
        /// size map keyed by path relative to the destination.
        /// </summary>
        internal static bool TryExtractFile(Stream source, string path, AfcClient afc, SyncGate gate, out string metadata, out Stream index)
        {
            bool result;
            try
            {
                if (AfcClient.IsDirectoryInfo(afc.GetFileInfo(path)) || afc.CreateDirectory(path))
                {
                    // Rewinds in case the caller has already read from the stream; IsStreamOwner
                    // false keeps the caller's stream open after disposal.
                    source.Position = 0L;
                    using (ZipFile archive = new ZipFile(source))
                    {
                        archive.IsStreamOwner = false;
                        // A gate that is already cancelled stops the loop before any entry is
                        // read.
                        bool ok = !gate.IsCancelled;
                        bool metadataRead = false;
                        metadata = null;
                        Dictionary<string, uint> sizes = new Dictionary<string, uint>();
                        for (int i = 0; ok && i < archive.Count; i++)
                        {
                            ZipEntry entry = archive[i];
                            if (!entry.IsFile)
                                continue;

                            // A single entry containing a ".." segment fails the whole extraction.
                            if (HasParentSegment(entry.Name))
                            {
                                ok = false;
                                continue;
                            }

                            string target = string.Concat(path, StringTable.Get(6595), entry.Name);
                            // The round trip through native separators turns backslashes in entry
                            // names into '/' on platforms whose separator is '\\'; elsewhere the
                            // name is unchanged.
                            string nativeTarget = ToNativeSeparators(target);
                            target = ToForwardSlashes(nativeTarget);
                            // The key drops path and the one character after it, leaving the
                            // entry's relative path. Duplicate names make Add throw, which ends in
                            // false.
                            sizes.Add(target.Remove(0, path.Length + 1), (uint)entry.Size);

                            // Nested entries need their parent folder created first; a failed
                            // creation ends the loop on the next check.
                            string targetFolder = ToForwardSlashes(Path.GetDirectoryName(nativeTarget));
                            if (!AfcClient.IsDirectoryInfo(afc.GetFileInfo(targetFolder)))
                                ok = afc.CreateDirectory(targetFolder);
                            if (!ok)
                                continue;

                            // Only the first matching entry is buffered; later matches are
                            // uploaded directly like any other file.
                            if (!metadataRead && string.Equals(Path.GetExtension(nativeTarget), StringTable.Get(23772), StringComparison.OrdinalIgnoreCase))
                            {
                                MemoryStream buffer = new MemoryStream();
                                try
                                {
                                    archive.GetInputStream(entry).CopyTo(buffer, 4096);
                                    // The buffer is rewound after the copy so that the
                                    // StreamReader reads the entry from its start.
                                    buffer.Position = 0L;
                                    metadata = new StreamReader(buffer).ReadToEnd();
                                    metadataRead = true;
                                    // Each upload gets its own child of the gate, and cancellation
                                    // is re-checked after every upload.
                                    ok = afc.UploadFile(target, buffer, 4096, true, gate.CreateChild()) && !gate.IsCancelled;
                                }
                                catch
                                {
                                    ok = false;
                                }
                                // Closed whether the read and upload succeeded or threw.
                                buffer.Close();
                            }
                            else
                            {
                                ok = afc.UploadFile(target, archive.GetInputStream(entry), 4096, true, gate.CreateChild()) && !gate.IsCancelled;
                            }
                        }
                        result = ok;
                        // The size index is built only on full success, so callers never receive a
                        // partial map.
                        if (result)
                            index = new SizeIndex(sizes, 0);
                        else
                            index = null;
                    }
                }
                else
                {
                    result = false;
                    metadata = null;
                    index = null;
                }
            }
            catch
            {
                result = false;
                metadata = null;
                index = null;
            }
            return result;
        }

        /// <summary>
        /// Downloads the whole file into memory and decodes it with the default StreamReader
        /// encoding. Download failure or any exception gives null; the buffer is closed and
        /// gate.Complete called in every case.
        /// </summary>
        internal static string ReadTextFile(string path, AfcClient afc, SyncGate gate)
        {
            string text;
            MemoryStream buffer = new MemoryStream();
            try
            {
                if (afc.DownloadFile(path, buffer, 4096, false, gate.CreateChild()))
                {
                    buffer.Position = 0L;
                    text = new StreamReader(buffer).ReadToEnd();
                }
                else
                {
                    text = null;
                }
            }
            catch
            {
                text = null;
            }
            buffer.Close();
            gate.Complete();
            return text;
        }

        internal static string TrimToBooksFolder(string path)
        {
            // Paths without the prefix, and null, are returned unchanged. Otherwise the base
            // folder's length plus one separator character is removed from the front.
            if (path != null && path.StartsWith(StringTable.Get(23649)))
                return path.Remove(0, StringTable.Get(23540).Length + 1);
            return path;
        }

        internal static bool WritePurchasesPlist(object[] purchases, AfcClient afc)
        {
            // The written document holds only the purchase array, under the same key that
            // ReadPurchases looks up.
            Dictionary<object, object> dict = new Dictionary<object, object>();
            dict.Add(StringTable.Get(23638), purchases);
            AfcFileStream plistStream;
            // Writes to a separate path first and renames it over the index only after the write
            // succeeds. An open failure, write failure or rename failure gives false.
            if ((plistStream = afc.OpenFile(StringTable.Get(23781), FileAccess.Write, FileShare.ReadWrite, FileMode.Open)) != null)
            {
                if (NativeCoreFoundation.WritePropertyListToStream(plistStream, (object)dict, false))
                    return afc.RenamePath(StringTable.Get(23781), StringTable.Get(23573));
                return false;
            }
            return false;
        }

        /// <summary>
        /// Holds the target path so that an instance method can serve as the Predicate passed to
        /// DeviceFolder.Find.
        /// </summary>
        private sealed class PathFilter
        {
            public string TargetPath;

            public bool MatchesPath(CacheItem item)
            {
                // Comparison ignores case, so paths differing only in letter case count as the
                // same item.
                return item.FileName.Equals(TargetPath, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
