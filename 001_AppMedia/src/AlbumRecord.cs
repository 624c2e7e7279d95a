using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    /// <summary>
    /// One row of the media library table that a track finds through its Value10. Fields are set
    /// only by LoadEntries.
    /// </summary>
    internal sealed class AlbumRecord {
        private long id;
        private string name;
        private string title;
        private long size;

        internal string Name { get { return this.name; } }
        internal string Title { get { return this.title; } }
        internal long Size { get { return this.size; } }

        /// <summary>
        /// Reads every row keyed by its id, like NamedRecord: an absent column keeps its default,
        /// NULL or non-text gives a null string, and a repeated id makes Add throw.
        /// </summary>
        internal static Dictionary<long, AlbumRecord> LoadEntries(ConnectionFactory factory, DbConnection connection, DbTransaction transaction = null) {
            Dictionary<long, AlbumRecord> entries = new Dictionary<long, AlbumRecord>();
            // The key column is the track column that points here, as for DocumentRecord,
            // DetailedRecord2 and NamedRecord.
            using (DbCommand command = factory.CreateCommand(StringTable.Get(12800), connection, transaction)) {
                using DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.Get(10648));
                int nameOrdinal = reader.GetOrdinal(StringTable.Get(12820));
                int titleOrdinal = reader.GetOrdinal(StringTable.Get(12840));
                int sizeOrdinal = reader.GetOrdinal(StringTable.Get(12860));
                while (reader.Read()) {
                    AlbumRecord entry = new AlbumRecord();
                    if (idOrdinal >= 0) {
                        entry.id = (long)reader.GetValue(idOrdinal);
                    }
                    if (nameOrdinal >= 0) {
                        entry.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    }
                    if (titleOrdinal >= 0) {
                        entry.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }
                    if (sizeOrdinal >= 0) {
                        entry.size = (long)reader.GetValue(sizeOrdinal);
                    }
                    entries.Add(entry.id, entry);
                }
            }
            return entries;
        }
    }
}
