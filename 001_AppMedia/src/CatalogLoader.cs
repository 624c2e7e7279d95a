/*
 * Reads a SQLite backup file into in-memory maps of entries, stored records, products and
 * intervals, then exposes entries as snapshot views. Create wraps the path in a SqliteDatabase and
 * runs Load, returning null for a null path or a failed load. GetRecordMap wraps each entry whose
 * NullableLong8 is not 257 in an ItemView. On construction each view looks up its stored record
 * through NullableLong11 and its linked products through intervals whose RightValue equals the
 * entry id, reading the loader's maps through its owner reference.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    internal sealed class CatalogLoader : IRecordIndex {
        private SqliteDatabase database;
        /// <summary>
        /// These maps start empty and are replaced wholesale by Load; ItemView reads them through
        /// its owner, so they must be filled before GetRecordMap builds any views.
        /// </summary>
        private Dictionary<long, CacheEntry> dicEntries = new Dictionary<long, CacheEntry>();
        private Dictionary<long, StoredRecord> dicRecords = new Dictionary<long, StoredRecord>();
        private Dictionary<long, ProductRecord> dicProducts = new Dictionary<long, ProductRecord>();
        private List<IntervalRecord> lstIntervals = new List<IntervalRecord>();


        #region constructors
        private CatalogLoader(SqliteDatabase database) {
            this.database = database;
        }

        internal static CatalogLoader Create(string backupFullPath) {
            if(backupFullPath == null) {
                return null;
            }
            CatalogLoader loader = new CatalogLoader(new SqliteDatabase(backupFullPath));
            if(loader.Load() == false) {
                return null;
            }
            return loader;
        }

        /// <summary>
        /// All four tables are read inside one transaction on one connection; an exception from any
        /// loader is swallowed, the transaction rolled back, and the method returns false.
        /// </summary>
        private bool Load() {
            bool isLoaded = false;
            using DbConnection dbConn = database.OpenConnection();
            // OpenConnection returns null instead of throwing when the file cannot be opened, so
            // an unopenable backup ends the load here.
            if(dbConn == null) {
                return false;
            }

            DbTransaction dbTrans = dbConn.BeginTransaction();
            try {
                dicEntries = CacheEntry.LoadAll(database, dbConn, dbTrans);
                dicRecords = StoredRecord.LoadAll(database, dbConn, dbTrans);
                dicProducts = ProductRecord.LoadDictionary(database, dbConn, dbTrans);
                lstIntervals = IntervalRecord.LoadIntervals(database, dbConn, dbTrans);
                dbTrans.Commit();
                // Set only after Commit succeeds, so a failing commit also leaves the result
                // false.
                isLoaded = true;
            } catch {
                dbTrans.Rollback();
            } finally {
                if(dbTrans != null) {
                    dbTrans.Dispose();
                }
            }
            dbConn.Dispose();

            return isLoaded;
        }
        #endregion

        /// <summary>
        /// Entries are copied to a list before iterating, and each kept entry is added under its
        /// EntryId.
        /// </summary>
        Dictionary<long, ISnapshotInfo> IRecordIndex.GetRecordMap() {
            Dictionary<long, ISnapshotInfo> dicItems = new Dictionary<long, ISnapshotInfo>();
            List<CacheEntry> lstEntries = new List<CacheEntry>(dicEntries.Values);
            for(int i = 0; i < lstEntries.Count; i++) {
                if(lstEntries[i].NullableLong8 != 257L) {
                    dicItems.Add(lstEntries[i].EntryId, new ItemView(this, lstEntries[i]));
                }
            }
            return dicItems;
        }

        /// <summary>
        /// Record and linked products are looked up once in the constructor; the getters only read
        /// those cached results.
        /// </summary>
        private sealed class ItemView : ISnapshotInfo {
            /// <summary>
            /// Approver ids whose products GetTags leaves out entirely.
            /// </summary>
            private static List<long> lstHiddenApprovers;
            private CatalogLoader owner;
            private CacheEntry entry;
            private StoredRecord record;
            private Dictionary<long, ProductRecord> dicLinkedProducts;

            public ItemView(CatalogLoader owner, CacheEntry entry) {
                this.owner = owner;
                this.entry = entry;
                ResolveRecord();
                ResolveProducts();
            }

            static ItemView() {
                lstHiddenApprovers = new List<long> { 1501L, 1503L, 1552L, 1600L, 1601L, 1602L, 3571L, 3572L, 3573L };
            }

            /// <summary>
            /// Record ends up null when NullableLong11 has no value or no stored record has that
            /// key; GetLength then reports 0.
            /// </summary>
            private void ResolveRecord() {
                if(entry.NullableLong11.HasValue == false || owner.dicRecords.TryGetValue(entry.NullableLong11.Value, out record) == false) {
                    record = null;
                }
            }

            /// <summary>
            /// Scans every interval for each view, keeping those whose RightValue is this entry's
            /// id and mapping each LeftValue to a product; intervals naming unknown products are
            /// skipped. The work therefore grows with entries times intervals.
            /// </summary>
            private void ResolveProducts() {
                ProductRecord product;
                List<IntervalRecord> lstLinks = owner.lstIntervals.FindAll(IsLinked);
                Dictionary<long, ProductRecord> dicFound = new Dictionary<long, ProductRecord>();
                for(int i = 0; i < lstLinks.Count; i++) {
                    if(owner.dicProducts.TryGetValue(lstLinks[i].LeftValue, out product)) {
                        dicFound.Add(product.RecordId, product);
                    }
                }
                dicLinkedProducts = dicFound;
            }

            public long GetId() {
                return entry.EntryId;
            }

            /// <summary>
            /// Null when Title is null or Summary is null or empty; otherwise Title and Summary are
            /// joined with the text of string-table entry 6595 between them.
            /// </summary>
            public string GetPath() {
                if(entry.Title == null || string.IsNullOrEmpty(entry.Summary)) {
                    return null;
                }
                return entry.Title + StringTable.Get(6595) + entry.Summary;
            }

            /// <summary>
            /// String concatenation treats a null Author as empty, so the result still ends with
            /// the table text and the entry id.
            /// </summary>
            public string GetName() {
                return entry.Author + StringTable.Get(17207) + entry.EntryId;
            }

            public long GetLength() {
                if(record == null || record.Weight.HasValue == false) {
                    return 0L;
                }
                return record.Weight.Value;
            }

            /// <summary>
            /// Seconds are added to the fixed base date, preferring NullableDouble2 over
            /// NullableDouble1; with neither, the base date itself is returned. For example, 86400
            /// seconds gives one day past the base date.
            /// </summary>
            public DateTime GetTimestamp() {
                DateTime timestamp = new DateTime(2001, 1, 1);
                if(entry.NullableDouble2.HasValue) {
                    timestamp = timestamp.AddSeconds(entry.NullableDouble2.Value);
                } else if(entry.NullableDouble1.HasValue) {
                    timestamp = timestamp.AddSeconds(entry.NullableDouble1.Value);
                }
                return timestamp;
            }

            /// <summary>
            /// Products with an ApproverId in the hidden list are dropped; approvers 1000 and 1500
            /// get fixed string-table text instead of the Title, and all other products, including
            /// those with no ApproverId, use their Title.
            /// </summary>
            public List<string> GetTags() {
                List<string> lstTags = new List<string>();
                List<ProductRecord> lstProducts = new List<ProductRecord>(dicLinkedProducts.Values);
                for(int i = 0; i < lstProducts.Count; i++) {
                    ProductRecord product = lstProducts[i];
                    if(product == null) {
                        continue;
                    }
                    if(product.ApproverId.HasValue && lstHiddenApprovers.Contains(product.ApproverId.Value)) {
                        continue;
                    }
                    string tag = product.Title;
                    if(product.ApproverId.HasValue) {
                        if(product.ApproverId.Value == 1000L) {
                            tag = StringTable.Get(17210);
                        } else if(product.ApproverId.Value == 1500L) {
                            tag = StringTable.Get(17233);
                        }
                    }
                    lstTags.Add(tag);
                }
                return lstTags;
            }

            private bool IsLinked(IntervalRecord interval) {
                return interval.RightValue == entry.EntryId;
            }
        }
    }
}
