using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace App.Media
{
    /// <summary>
    /// Loads four record tables once through Load, then serves per-item views built from them; the
    /// dictionaries are not refreshed after Create.
    /// </summary>
    internal sealed class Catalog : IRecordIndex

    {
        private SqliteDatabase database;

        private Dictionary<long, PhotoItemRecord> items = new Dictionary<long, PhotoItemRecord>();

        private Dictionary<long, BatchRecord> batches = new Dictionary<long, BatchRecord>();

        private Dictionary<long, ExtendedRecord> extendedRecords = new Dictionary<long, ExtendedRecord>();

        private Dictionary<long, TimedRecord> timedRecords = new Dictionary<long, TimedRecord>();

        private Catalog(SqliteDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// Returns null when the path is null or loading fails; otherwise a fully loaded catalog.
        /// </summary>
        internal static Catalog Create(string databasePath)
        {
            if (databasePath != null)
            {
                Catalog catalog = new Catalog(new SqliteDatabase(databasePath));
                if (!catalog.Load())
                {
                    catalog = null;
                }

                return catalog;
            }

            return null;
        }

        private bool Load()
        {
            bool result = false;
            // A null connection also makes Load return false without touching the dictionaries.
            using System.Data.Common.DbConnection dbConnection = database.OpenConnection();
            if (dbConnection != null)
            {
                // All four tables are read inside one transaction so that they reflect the same
                // database state; the transaction is committed even though nothing is written.
                System.Data.Common.DbTransaction dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    items = PhotoItemRecord.LoadItems(database, dbConnection, dbTransaction);
                    batches = BatchRecord.LoadBatches(database, dbConnection, dbTransaction);
                    extendedRecords = ExtendedRecord.LoadExtendedRecords(database, dbConnection, dbTransaction);
                    timedRecords = TimedRecord.LoadTimedRecords(database, dbConnection, dbTransaction);
                    dbTransaction.Commit();
                    result = true;
                }
                catch 
                {
                    dbTransaction.Rollback();
                }
                finally
                {
                    if (dbTransaction != null)
                    {
                        dbTransaction.Dispose();
                    }
                }

                dbConnection.Close();
            }

            return result;
        }

        Dictionary<long, ISnapshotInfo> IRecordIndex.GetRecordMap()
        {
            Dictionary<long, ISnapshotInfo> dictionary = new Dictionary<long, ISnapshotInfo>();
            List<PhotoItemRecord> list = new List<PhotoItemRecord>(items.Values);
            int num = 0;
            while (num < list.Count)
            {
                // A null Version compares unequal to 257, so items without a Version are included.
                if (list[num].Version != 257L)
                {
                    // Add throws ArgumentException if two loaded items share the same Id.
                    dictionary.Add(list[num].Id, new Catalog.ItemView(this, list[num]));
                }

                num++;
            }

            return dictionary;
        }

        /// <summary>
        /// Each view scans all batches and timed records of its owner in the constructor, so
        /// building N views costs N full scans.
        /// </summary>
        private sealed class ItemView : ISnapshotInfo
        {
            private static List<long> excludedTagIds;

            private Catalog owner;

            private PhotoItemRecord item;

            private Dictionary<long, BatchRecord> batchesByCheckpoint;

            private Dictionary<long, ExtendedRecord> extendedById;

            public ItemView(Catalog owner, PhotoItemRecord item)
            {
                this.owner = owner;
                this.item = item;
                InitBatches();
                InitExtended();
            }

            static ItemView()
            {
                List<long> list = new List<long>();
                list.Add(1501L);
                list.Add(1503L);
                list.Add(1552L);
                list.Add(1600L);
                list.Add(1601L);
                list.Add(1602L);
                list.Add(3571L);
                list.Add(3572L);
                list.Add(3573L);
                excludedTagIds = list;
            }

            private void InitBatches()
            {
                List<BatchRecord> list = new List<BatchRecord>(owner.batches.Values);
                List<BatchRecord> list2 = list.FindAll(IsBatchOfItem);
                Dictionary<long, BatchRecord> dictionary = new Dictionary<long, BatchRecord>();
                int num = 0;
                while (num < list2.Count)
                {
                    BatchRecord batch = list2[num];
                    if (batch.Checkpoint.HasValue)
                    {
                        // Batches without a Checkpoint are skipped; two batches of one item with
                        // the same Checkpoint make Add throw.
                        dictionary.Add(batch.Checkpoint.Value, batch);
                    }

                    num++;
                }

                batchesByCheckpoint = dictionary;
            }

            private void InitExtended()
            {
                ExtendedRecord extended;
                List<TimedRecord> list = new List<TimedRecord>(owner.timedRecords.Values);
                List<TimedRecord> list2 = list.FindAll(IsTimedOfItem);
                Dictionary<long, ExtendedRecord> dictionary = new Dictionary<long, ExtendedRecord>();
                int num = 0;
                while (num < list2.Count)
                {
                    // Created is used as the key into extendedRecords; timed records with no
                    // Created, or no matching record, contribute nothing.
                    if (list2[num].Created.HasValue && owner.extendedRecords.TryGetValue(list2[num].Created.Value, out extended))
                    {
                        // Add throws if two timed records of this item lead to extended records
                        // with the same RecordId.
                        dictionary.Add(extended.RecordId, extended);
                    }

                    num++;
                }

                extendedById = dictionary;
            }

            public long GetId()
            {
                return item.Id;
            }

            public string GetPath()
            {
                string result;
                // Yields a path only when Title is non-null and Code is non-empty; an empty Title
                // is still accepted.
                if (item.Title != null && !string.IsNullOrEmpty(item.Code))
                {
                    result = string.Concat(item.Title, StringTable.Get(6595), item.Code);
                }
                else
                {
                    result = null;
                }

                return result;
            }

            public string GetName()
            {
                // Concat treats a null Name as empty, so the result is never null.
                return string.Concat(item.Name, StringTable.Get(17207), item.Id);
            }

            public long GetLength()
            {
                BatchRecord batch;
                if (batchesByCheckpoint.TryGetValue(3L, out batch) && batch != null)
                {
                    // Only a boxed long yields a value here; a boxed int, a double or null all
                    // fall through to 0.
                    long? num = batch.Payload as long?;
                    if (num.HasValue)
                    {
                        return num.Value;
                    }
                }

                return 0L;
            }

            public DateTime GetTimestamp()
            {
                // Stored values are seconds from 2001-01-01, for example 86400 gives 2001-01-02;
                // Ratio wins over Weight, and with neither the base date itself is returned.
                DateTime result = new DateTime(2001, 1, 1);
                if (item.Ratio.HasValue)
                {
                    result = result.AddSeconds(item.Ratio.Value);
                }
                else
                {
                    if (item.Weight.HasValue)
                    {
                        result = result.AddSeconds(item.Weight.Value);
                    }
                }

                return result;
            }

            public List<string> GetTags()
            {
                List<string> list = new List<string>();
                // Tag order follows dictionary enumeration, not any sort.
                List<ExtendedRecord> list2 = new List<ExtendedRecord>(extendedById.Values);
                int num = 0;
                while (num < list2.Count)
                {
                    ExtendedRecord extended = list2[num];
                    if (extended != null)
                    {
                        // Records with a null StartTicks are kept, using their Title, which may
                        // itself be null.
                        if (!extended.StartTicks.HasValue || !excludedTagIds.Contains(extended.StartTicks.Value))
                        {
                            string value = extended.Title;
                            if (extended.StartTicks.HasValue)
                            {
                                if (extended.StartTicks.Value == 1000L)
                                {
                                    value = StringTable.Get(17210);
                                }
                                else
                                {
                                    if (extended.StartTicks.Value == 1500L)
                                    {
                                        value = StringTable.Get(17233);
                                    }
                                }
                            }

                            list.Add(value);
                        }
                    }

                    num++;
                }

                return list;
            }

            private bool IsBatchOfItem(BatchRecord batch)
            {
                // A null Revision matches no item, not even one whose Id is 0.
                return batch.Revision == item.Id;
            }

            private bool IsTimedOfItem(TimedRecord timed)
            {
                return timed.Updated == item.Id;
            }
        }
    }
}
