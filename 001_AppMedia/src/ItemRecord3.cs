namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    /// <summary>
    /// Read-only snapshot of one item row. Its fields are assigned only by LoadItems, so a record
    /// does not change once it has been added to the table.
    /// </summary>
    internal sealed class ItemRecord3 {
        
        private long id;
        
        private System.Nullable<long> version = default(System.Nullable<long>);
        
        private string name;
        
        private System.Nullable<double> weight = default(System.Nullable<double>);
        
        private System.Nullable<long> parentId = default(System.Nullable<long>);
        
        private System.Nullable<long> groupId = default(System.Nullable<long>);
        
        private System.Nullable<long> createdTicks = default(System.Nullable<long>);
        
        private System.Nullable<long> updatedTicks = default(System.Nullable<long>);
        
        private System.Nullable<long> startTicks = default(System.Nullable<long>);
        
        private System.Nullable<long> endTicks = default(System.Nullable<long>);
        
        private string title;
        
        private string code;
        
        private System.Nullable<double> score = default(System.Nullable<double>);
        
        private System.Nullable<double> ratio = default(System.Nullable<double>);

        public ItemRecord3() {
        }

        internal long Id {
            get {
                return id;
            }
        }

        internal System.Nullable<long> Version {
            get {
                return version;
            }
        }

        internal string Name {
            get {
                return name;
            }
        }

        internal System.Nullable<double> Weight {
            get {
                return weight;
            }
        }

        internal System.Nullable<long> ParentId {
            get {
                return parentId;
            }
        }

        internal System.Nullable<long> GroupId {
            get {
                return groupId;
            }
        }

        internal System.Nullable<long> CreatedTicks {
            get {
                return createdTicks;
            }
        }

        internal System.Nullable<long> UpdatedTicks {
            get {
                return updatedTicks;
            }
        }

        internal System.Nullable<long> StartTicks {
            get {
                return startTicks;
            }
        }

        internal System.Nullable<long> EndTicks {
            get {
                return endTicks;
            }
        }

        internal string Title {
            get {
                return title;
            }
        }

        internal string Code {
            get {
                return code;
            }
        }

        internal System.Nullable<double> Score {
            get {
                return score;
            }
        }

        internal System.Nullable<double> Ratio {
            get {
                return ratio;
            }
        }

        /// <summary>
        /// Runs one query and returns its rows keyed by id. The transaction may be null and is
        /// passed to the command as given. An empty result gives an empty table.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, ItemRecord3> LoadItems(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, ItemRecord3> items = DefaultHolder103.Create();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20098), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = SharedHolder48.Invoke(command);
                // Ordinals are resolved once, before the first row. A negative ordinal means the
                // column is absent from the result, and its field then keeps its default for every
                // row.
                int idOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(19848));
                int versionOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20137));
                int nameOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(14306));
                int weightOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20146));
                int parentIdOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20169));
                int groupIdOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20180));
                int createdTicksOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20193));
                int updatedTicksOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20214));
                int startTicksOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20229));
                int endTicksOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20258));
                int titleOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20281));
                int codeOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20300));
                int scoreOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(16018));
                int ratioOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20317));
                while (SharedHolder05.Invoke(reader)) {
                    // A fresh record is made for each row, so a skipped or NULL column leaves null
                    // (or 0 for id) rather than a value carried over from the previous row.
                    ItemRecord3 item = new ItemRecord3();
                    // Without an id column every record keeps id 0, and all rows share that key.
                    // The cast unboxes: a NULL id throws NullReferenceException and an id boxed as
                    // another type throws InvalidCastException, and either ends the load.
                    if (idOrdinal >= 0) {
                        item.id = (long)InstanceHolder071.Invoke(reader, idOrdinal);
                    }
                    if (versionOrdinal >= 0) {
                        // NULL is checked first. After that, `as` turns a value boxed as any type
                        // other than long into null instead of throwing, so such a value reads the
                        // same as NULL. The other nullable columns below follow the same rule with
                        // their own types.
                        item.version = NullChecker.Invoke(reader, versionOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, versionOrdinal) as System.Nullable<long>;
                    }
                    if (nameOrdinal >= 0) {
                        item.name = NullChecker.Invoke(reader, nameOrdinal) ? null : InstanceHolder071.Invoke(reader, nameOrdinal) as string;
                    }
                    if (weightOrdinal >= 0) {
                        item.weight = NullChecker.Invoke(reader, weightOrdinal) ? default(System.Nullable<double>) : InstanceHolder071.Invoke(reader, weightOrdinal) as System.Nullable<double>;
                    }
                    if (parentIdOrdinal >= 0) {
                        item.parentId = NullChecker.Invoke(reader, parentIdOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, parentIdOrdinal) as System.Nullable<long>;
                    }
                    if (groupIdOrdinal >= 0) {
                        item.groupId = NullChecker.Invoke(reader, groupIdOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, groupIdOrdinal) as System.Nullable<long>;
                    }
                    if (createdTicksOrdinal >= 0) {
                        item.createdTicks = NullChecker.Invoke(reader, createdTicksOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, createdTicksOrdinal) as System.Nullable<long>;
                    }
                    if (updatedTicksOrdinal >= 0) {
                        item.updatedTicks = NullChecker.Invoke(reader, updatedTicksOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, updatedTicksOrdinal) as System.Nullable<long>;
                    }
                    if (startTicksOrdinal >= 0) {
                        item.startTicks = NullChecker.Invoke(reader, startTicksOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, startTicksOrdinal) as System.Nullable<long>;
                    }
                    if (endTicksOrdinal >= 0) {
                        item.endTicks = NullChecker.Invoke(reader, endTicksOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, endTicksOrdinal) as System.Nullable<long>;
                    }
                    if (titleOrdinal >= 0) {
                        item.title = NullChecker.Invoke(reader, titleOrdinal) ? null : InstanceHolder071.Invoke(reader, titleOrdinal) as string;
                    }
                    if (codeOrdinal >= 0) {
                        item.code = NullChecker.Invoke(reader, codeOrdinal) ? null : InstanceHolder071.Invoke(reader, codeOrdinal) as string;
                    }
                    if (scoreOrdinal >= 0) {
                        item.score = NullChecker.Invoke(reader, scoreOrdinal) ? default(System.Nullable<double>) : InstanceHolder071.Invoke(reader, scoreOrdinal) as System.Nullable<double>;
                    }
                    if (ratioOrdinal >= 0) {
                        // Ratio alone is read through a typed accessor whose result is wrapped
                        // directly, so it does not go through the `as` conversion the other
                        // columns use.
                        item.ratio = NullChecker.Invoke(reader, ratioOrdinal) ? default(System.Nullable<double>) : new System.Nullable<double>(SingletonHolder012.Invoke(reader, ratioOrdinal));
                    }
                    // Rows are keyed by the id read above, so rows with equal ids meet at the same
                    // key here.
                    SingletonHolder099.Invoke(items, item.id, item);
                }
            }
            finally {
                // The command is disposed even when reading throws. In that case the return below
                // is not reached, so a partly filled table is never handed back.
                if (command != null) {
                    CommandDisposer.Invoke(command);
                }
            }
            return items;
        }
    }
}
