/*
 * Reads id and name pairs from one query into NameRecord objects keyed by id. It follows the same
 * steps as the other loaders: look up column positions once, read each row by position, then
 * dispose the command in a finally block.
 */
namespace App.Media {
    using System.Collections.Generic;
    using System.Data.Common;
    
    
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

        internal static System.Collections.Generic.Dictionary<long, NameRecord> LoadNames(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, NameRecord> names = new Dictionary<long, NameRecord>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20454), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.Get(19848));
                int nameOrdinal = reader.GetOrdinal(StringTable.Get(14306));
                while (reader.Read()) {
                    NameRecord record = new NameRecord();
                    if (idOrdinal >= 0) {
                        // The unboxing cast needs a non-NULL 64-bit integer here; any other value
                        // throws InvalidCastException.
                        record.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (nameOrdinal >= 0) {
                        // A NULL, or any value that is not a string, leaves the name null.
                        record.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    }
                    // Ids must be unique in the result. A repeated id makes Add throw, and the
                    // whole load is abandoned.
                    names.Add(record.id, record);
                }
            }
            finally {
                if (command != null) {
                    command.Dispose();
                }
            }
            return names;
        }
    }
}
