/*
 * Loads every row of one SQL query into BatchRecord objects keyed by id, through the static
 * LoadBatches. The fields are private and only that loader writes them, so other code reads them
 * through getters and cannot change them. The caller supplies the database helper, an open
 * connection and, optionally, a transaction. The method creates its own command and reader and
 * disposes both.
 */
namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    /// <summary>
    /// A record made with the public constructor keeps id 0 and null in every other field. Only
    /// LoadBatches fills them.
    /// </summary>
    internal sealed class BatchRecord {
        
        private long id;
        
        private System.Nullable<long> revision = default(System.Nullable<long>);
        
        private System.Nullable<long> checkpoint = default(System.Nullable<long>);
        
        private System.Nullable<long> sequence = default(System.Nullable<long>);
        
        private object payload;

        public BatchRecord() {
        }

        internal long Id {
            get {
                return id;
            }
        }

        internal System.Nullable<long> Revision {
            get {
                return revision;
            }
        }

        internal System.Nullable<long> Checkpoint {
            get {
                return checkpoint;
            }
        }

        internal System.Nullable<long> Sequence {
            get {
                return sequence;
            }
        }

        internal object Payload {
            get {
                return payload;
            }
        }

        /// <summary>
        /// Column positions are looked up by name once, before the loop, and each row is then read
        /// by position. The id uses a hard unboxing cast, which throws on NULL or on any type other
        /// than long. A repeated id makes Add throw ArgumentException: with two rows of id 7, the
        /// second fails and no dictionary is returned.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, BatchRecord> LoadBatches(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, BatchRecord> batches = new Dictionary<long, BatchRecord>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20344), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.Get(19848));
                int revisionOrdinal = reader.GetOrdinal(StringTable.Get(20395));
                int checkpointOrdinal = reader.GetOrdinal(StringTable.Get(20416));
                int sequenceOrdinal = reader.GetOrdinal(StringTable.Get(20437));
                int payloadOrdinal = reader.GetOrdinal(StringTable.Get(17041));
                while (reader.Read()) {
                    BatchRecord batch = new BatchRecord();
                    if (idOrdinal >= 0) {
                        batch.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (revisionOrdinal >= 0) {
                        // IsDBNull is checked before GetValue, so a NULL gives null. The as-cast
                        // also gives null for a non-NULL value that is not a boxed long, instead
                        // of throwing.
                        batch.revision = reader.IsDBNull(revisionOrdinal) ? default(System.Nullable<long>) : reader.GetValue(revisionOrdinal) as System.Nullable<long>;
                    }
                    if (checkpointOrdinal >= 0) {
                        batch.checkpoint = reader.IsDBNull(checkpointOrdinal) ? default(System.Nullable<long>) : reader.GetValue(checkpointOrdinal) as System.Nullable<long>;
                    }
                    if (sequenceOrdinal >= 0) {
                        batch.sequence = reader.IsDBNull(sequenceOrdinal) ? default(System.Nullable<long>) : reader.GetValue(sequenceOrdinal) as System.Nullable<long>;
                    }
                    if (payloadOrdinal >= 0) {
                        // The payload keeps whatever object the provider returned. Only a database
                        // NULL becomes null.
                        batch.payload = reader.IsDBNull(payloadOrdinal) ? null : reader.GetValue(payloadOrdinal);
                    }
                    batches.Add(batch.id, batch);
                }
            }
            finally {
                if (command != null) {
                    command.Dispose();
                }
            }
            return batches;
        }
    }
}
