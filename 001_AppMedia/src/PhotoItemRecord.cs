/*
 * Loads each row of one query into a PhotoItemRecord keyed by id. Fourteen columns map onto
 * private fields, and only LoadItems writes them. LoadItems resolves every column position before
 * reading, then fills each record's fields in column order and adds it to the dictionary. Database
 * NULLs become null, and most other mismatched values also become null through as-casts. The
 * command is built from the supplied helper, connection and optional transaction, and is disposed
 * even when reading throws.
 */
namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    /// <summary>
    /// Callers see only getters. A record made with the public constructor keeps id 0 and null in
    /// every other field.
    /// </summary>
    internal sealed class PhotoItemRecord {
        
        private long id;
        
        private System.Nullable<long> version = default(System.Nullable<long>);
        
        private string name;
        
        /// <summary>
        /// If the reader returns a boxed long for this column, the as-cast in LoadItems yields null
        /// rather than a converted number.
        /// </summary>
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

        public PhotoItemRecord() {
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
        /// The transaction defaults to null and is passed unchanged to CreateCommand, so callers
        /// outside a transaction can leave it out. For example, a row with a NULL version and a
        /// title of "x" gives Version null and Title "x". Every other nullable field follows the
        /// same rule.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, PhotoItemRecord> LoadItems(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, PhotoItemRecord> items = new Dictionary<long, PhotoItemRecord>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20098), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // All fourteen lookups run once per call, not once per row. If a position is
                // negative, the field is skipped and keeps the default from its initializer.
                int idOrdinal = reader.GetOrdinal(StringTable.Get(19848));
                int versionOrdinal = reader.GetOrdinal(StringTable.Get(20137));
                int nameOrdinal = reader.GetOrdinal(StringTable.Get(14306));
                int weightOrdinal = reader.GetOrdinal(StringTable.Get(20146));
                int parentIdOrdinal = reader.GetOrdinal(StringTable.Get(20169));
                int groupIdOrdinal = reader.GetOrdinal(StringTable.Get(20180));
                int createdTicksOrdinal = reader.GetOrdinal(StringTable.Get(20193));
                int updatedTicksOrdinal = reader.GetOrdinal(StringTable.Get(20214));
                int startTicksOrdinal = reader.GetOrdinal(StringTable.Get(20229));
                int endTicksOrdinal = reader.GetOrdinal(StringTable.Get(20258));
                int titleOrdinal = reader.GetOrdinal(StringTable.Get(20281));
                int codeOrdinal = reader.GetOrdinal(StringTable.Get(20300));
                int scoreOrdinal = reader.GetOrdinal(StringTable.Get(16018));
                int ratioOrdinal = reader.GetOrdinal(StringTable.Get(20317));
                while (reader.Read()) {
                    PhotoItemRecord item = new PhotoItemRecord();
                    if (idOrdinal >= 0) {
                        // The id uses a hard unboxing cast, so a NULL or non-long id throws and
                        // ends the load. An absent id column would leave every id at 0.
                        item.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (versionOrdinal >= 0) {
                        // IsDBNull is tested before GetValue. Example: a stored 3 as a boxed long
                        // gives 3, and NULL gives null without calling GetValue.
                        item.version = reader.IsDBNull(versionOrdinal) ? default(System.Nullable<long>) : reader.GetValue(versionOrdinal) as System.Nullable<long>;
                    }
                    if (nameOrdinal >= 0) {
                        item.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    }
                    if (weightOrdinal >= 0) {
                        // Score follows this same as-cast rule.
                        item.weight = reader.IsDBNull(weightOrdinal) ? default(System.Nullable<double>) : reader.GetValue(weightOrdinal) as System.Nullable<double>;
                    }
                    if (parentIdOrdinal >= 0) {
                        item.parentId = reader.IsDBNull(parentIdOrdinal) ? default(System.Nullable<long>) : reader.GetValue(parentIdOrdinal) as System.Nullable<long>;
                    }
                    if (groupIdOrdinal >= 0) {
                        item.groupId = reader.IsDBNull(groupIdOrdinal) ? default(System.Nullable<long>) : reader.GetValue(groupIdOrdinal) as System.Nullable<long>;
                    }
                    if (createdTicksOrdinal >= 0) {
                        item.createdTicks = reader.IsDBNull(createdTicksOrdinal) ? default(System.Nullable<long>) : reader.GetValue(createdTicksOrdinal) as System.Nullable<long>;
                    }
                    if (updatedTicksOrdinal >= 0) {
                        item.updatedTicks = reader.IsDBNull(updatedTicksOrdinal) ? default(System.Nullable<long>) : reader.GetValue(updatedTicksOrdinal) as System.Nullable<long>;
                    }
                    if (startTicksOrdinal >= 0) {
                        item.startTicks = reader.IsDBNull(startTicksOrdinal) ? default(System.Nullable<long>) : reader.GetValue(startTicksOrdinal) as System.Nullable<long>;
                    }
                    if (endTicksOrdinal >= 0) {
                        item.endTicks = reader.IsDBNull(endTicksOrdinal) ? default(System.Nullable<long>) : reader.GetValue(endTicksOrdinal) as System.Nullable<long>;
                    }
                    if (titleOrdinal >= 0) {
                        item.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }
                    if (codeOrdinal >= 0) {
                        item.code = reader.IsDBNull(codeOrdinal) ? null : reader.GetValue(codeOrdinal) as string;
                    }
                    if (scoreOrdinal >= 0) {
                        item.score = reader.IsDBNull(scoreOrdinal) ? default(System.Nullable<double>) : reader.GetValue(scoreOrdinal) as System.Nullable<double>;
                    }
                    if (ratioOrdinal >= 0) {
                        // Unlike score, ratio is read with GetDouble and then wrapped in a
                        // nullable, so only IsDBNull decides when it is null.
                        item.ratio = reader.IsDBNull(ratioOrdinal) ? default(System.Nullable<double>) : new System.Nullable<double>(reader.GetDouble(ratioOrdinal));
                    }
                    // A repeated id makes Add throw ArgumentException. Records already added are
                    // lost, because the dictionary is never returned.
                    items.Add(item.id, item);
                }
            }
            finally {
                // Runs on success and on any exception from the reader or from Add.
                if (command != null) {
                    command.Dispose();
                }
            }
            return items;
        }
    }
}
