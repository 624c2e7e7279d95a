namespace App.Media {
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    /// <summary>
    /// Id and name pair for one row, assigned only by LoadNames.
    /// </summary>
    internal sealed class NameRecord {
        
        private long id;
        
        private string name;

        public NameRecord() {
        }

        internal long Id {
            get {
                return id;
            }
        }

        internal string Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// Loads only id and name. An absent name column leaves every name null, and an absent id
        /// column keys every row at 0.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, NameRecord> LoadNames(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, NameRecord> names = Shared27.Create();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20454), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = SharedHolder48.Invoke(command);
                int idOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(19848));
                int nameOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(14306));
                while (SharedHolder05.Invoke(reader)) {
                    NameRecord record = new NameRecord();
                    if (idOrdinal >= 0) {
                        // The unboxing cast needs a non-null 64-bit id. Anything else throws, and
                        // the load stops with the command disposed.
                        record.id = (long)InstanceHolder071.Invoke(reader, idOrdinal);
                    }
                    if (nameOrdinal >= 0) {
                        record.name = NullChecker.Invoke(reader, nameOrdinal) ? null : InstanceHolder071.Invoke(reader, nameOrdinal) as string;
                    }
                    NameMapAdder.Invoke(names, record.id, record);
                }
            }
            finally {
                if (command != null) {
                    CommandDisposer.Invoke(command);
                }
            }
            return names;
        }
    }
}
