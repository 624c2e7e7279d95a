/*
 * Merges several ICacheSource instances into one view, asking them in constructor order. Item
 * lookups gather every source's entry for an id and wrap several hits in a TagMetadataCache. The
 * Id, Version and Size properties and TakeSnapshot instead take the first source that gives a
 * usable value.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    sealed class CompositeResolver : ICacheSource
    {
        /// <summary>
        /// A null params array leaves this empty array, so every loop runs zero times and members
        /// return an empty map, null, false or -1.
        /// </summary>
        ICacheSource[] sources = new ICacheSource[0];
        public CompositeResolver(params ICacheSource[] sources) {
            if (sources != null)
                this.sources = sources;
        }

        public Dictionary<long, IMediaItem> GetRecordMap() {
            var result = new Dictionary<long, IMediaItem>();
            // All source maps are fetched up front, so each source's GetRecordMap runs once per
            // call.
            var maps = new List<Dictionary<long, IMediaItem>>();
            for (int i = 0; i < sources.Length; i++)
                maps.Add(sources[i].GetRecordMap());
            for (int mapIndex = 0; mapIndex < maps.Count; mapIndex++) {
                var keys = new List<long>(maps[mapIndex].Keys);
                for (int keyIndex = 0; keyIndex < keys.Count; keyIndex++) {
                    // A key already in the result came from an earlier map whose pass also
                    // searched the later maps, so that entry is complete.
                    long key = keys[keyIndex];if (result.ContainsKey(key))
                        continue;
                    var items = new List<IMediaItem>();
                    // Starting at mapIndex is enough because earlier maps would already have
                    // claimed the key. For example, key 5 in maps 1 and 2 yields one cache holding
                    // both items in that order.
                    for (int other = mapIndex; other < maps.Count; other++) { IMediaItem found; if (maps[other].TryGetValue(key, out found)) items.Add(found); }
                    if (items.Count > 1)
                        result[key] = new TagMetadataCache(key, items.ToArray());
                    else if (items.Count == 1)
                        result[key] = items[0];
                }
            }
            return result;
        }

        public IMediaItem GetEntry(long id) {
            var items = new List<IMediaItem>();
            for (int i = 0; i < sources.Length; i++) {
                var entry = sources[i].GetEntry(id);
                if (entry != null)
                    items.Add(entry);
            }
            if (items.Count > 1)
                return new TagMetadataCache(id, items.ToArray());
            else if (items.Count == 1)
                return items[0];
            return null;
        }

        /// <summary>
        /// -1 means unknown: the first source reporting another value wins, otherwise the result is
        /// -1.
        /// </summary>
        public long Id { get { var result = -1L; for (int i = 0; i < sources.Length; i++) { long value = sources[i].Id; if (value != -1L) { result = value; break; } } return result; } }

        public long Version { get { var result = -1L; for (int i = 0; i < sources.Length; i++) { long value = sources[i].Version; if (value != -1L) { result = value; break; } } return result; } }

        public long Size { get { var result = -1L; for (int i = 0; i < sources.Length; i++) { long value = sources[i].Size; if (value != -1L) { result = value; break; } } return result; } }

        public Library TakeSnapshot() {
            Library result = null;
            // The first non-null snapshot is returned and later sources are not asked.
            for (int i = 0; i < sources.Length; i++) { var snapshot = sources[i].TakeSnapshot(); if (snapshot != null) { result = snapshot; break; } }
            return result;
        }

        public bool ContainsKey(long id) {
            var result = false;
            // Stops at the first source that reports the id.
            for (int i = 0; i < sources.Length; i++) { result = sources[i].ContainsKey(id); if (result) break; }
            return result;
        }
    }
}
