namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    /// <summary>
    /// Read-only snapshot of one batch row. Its fields are assigned only by LoadBatches.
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
        /// This follows the same steps as the item loader: one query, ordinals resolved once, rows
        /// keyed by id, a transaction that may be null, and the command disposed on every path.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, BatchRecord> LoadBatches(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, BatchRecord> batches = DefaultHolder143.Create();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20344), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = SharedHolder48.Invoke(command);
                int idOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(19848));
                int revisionOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20395));
                int checkpointOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20416));
                int sequenceOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(20437));
                int payloadOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(17041));
                while (SharedHolder05.Invoke(reader)) {
                    BatchRecord batch = new BatchRecord();
                    if (idOrdinal >= 0) {
                        // A missing id column leaves id 0 for every row. A NULL id, or one boxed
                        // as a type other than long, throws and ends the load.
                        batch.id = (long)InstanceHolder071.Invoke(reader, idOrdinal);
                    }
                    if (revisionOrdinal >= 0) {
                        batch.revision = NullChecker.Invoke(reader, revisionOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, revisionOrdinal) as System.Nullable<long>;
                    }
                    if (checkpointOrdinal >= 0) {
                        batch.checkpoint = NullChecker.Invoke(reader, checkpointOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, checkpointOrdinal) as System.Nullable<long>;
                    }
                    if (sequenceOrdinal >= 0) {
                        batch.sequence = NullChecker.Invoke(reader, sequenceOrdinal) ? default(System.Nullable<long>) : InstanceHolder071.Invoke(reader, sequenceOrdinal) as System.Nullable<long>;
                    }
                    if (payloadOrdinal >= 0) {
                        // The payload keeps whatever object the reader returns, with no type
                        // check, so callers must deal with its runtime type. NULL becomes null.
                        batch.payload = NullChecker.Invoke(reader, payloadOrdinal) ? null : InstanceHolder071.Invoke(reader, payloadOrdinal);
                    }
                    // Rows with equal ids meet at the same key here.
                    Singleton34.Invoke(batches, batch.id, batch);
                }
            }
            finally {
                if (command != null) {
                    CommandDisposer.Invoke(command);
                }
            }
            return batches;
        }
    }
}
