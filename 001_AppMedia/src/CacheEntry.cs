using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    /// <summary>
    /// One item row of the iOS 5 photo database, the twin of PhotoItemRecord. Its fields are set only
    /// by LoadAll.
    /// </summary>
    internal sealed class CacheEntry {
        private long entryId;
        private long? nullableLong8 = null;
        private long? nullableLong11 = null;
        private string title;
        private string summary;
        private string author;
        private double? nullableDouble1 = null;
        private double? nullableDouble2 = null;

        internal long EntryId { get { return this.entryId; } }
        internal long? NullableLong8 { get { return this.nullableLong8; } }
        internal long? NullableLong11 { get { return this.nullableLong11; } }
        internal string Title { get { return this.title; } }
        internal string Summary { get { return this.summary; } }
        internal string Author { get { return this.author; } }
        internal double? NullableDouble1 { get { return this.nullableDouble1; } }
        internal double? NullableDouble2 { get { return this.nullableDouble2; } }

        /// <summary>
        /// Runs one query and returns its rows keyed by EntryId, by the rules of PhotoItemRecord: an
        /// absent column keeps its default, NULL gives null, and a repeated id makes Add throw.
        /// </summary>
        internal static Dictionary<long, CacheEntry> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null) {
            Dictionary<long, CacheEntry> entries = new Dictionary<long, CacheEntry>();
            // The id column is the one the other iOS 5 tables (StoredRecord, Page) key on.
            DbCommand command = database.CreateCommand(StringTable.Get(18200), connection, transaction);
            try {
                using DbDataReader reader = command.ExecuteReader();
                int entryIdOrdinal = reader.GetOrdinal(StringTable.Get(17339));
                int nullableLong8Ordinal = reader.GetOrdinal(StringTable.Get(18300));
                int authorOrdinal = reader.GetOrdinal(StringTable.Get(18320));
                int nullableDouble1Ordinal = reader.GetOrdinal(StringTable.Get(18340));
                int nullableLong11Ordinal = reader.GetOrdinal(StringTable.Get(18360));
                int titleOrdinal = reader.GetOrdinal(StringTable.Get(18380));
                int summaryOrdinal = reader.GetOrdinal(StringTable.Get(18400));
                int nullableDouble2Ordinal = reader.GetOrdinal(StringTable.Get(18420));
                while (reader.Read()) {
                    CacheEntry entry = new CacheEntry();
                    if (entryIdOrdinal >= 0) {
                        entry.entryId = (long)reader.GetValue(entryIdOrdinal);
                    }
                    if (nullableLong8Ordinal >= 0) {
                        entry.nullableLong8 = reader.IsDBNull(nullableLong8Ordinal) ? null : reader.GetValue(nullableLong8Ordinal) as long?;
                    }
                    if (authorOrdinal >= 0) {
                        entry.author = reader.IsDBNull(authorOrdinal) ? null : reader.GetValue(authorOrdinal) as string;
                    }
                    if (nullableDouble1Ordinal >= 0) {
                        entry.nullableDouble1 = reader.IsDBNull(nullableDouble1Ordinal) ? null : reader.GetValue(nullableDouble1Ordinal) as double?;
                    }
                    if (nullableLong11Ordinal >= 0) {
                        entry.nullableLong11 = reader.IsDBNull(nullableLong11Ordinal) ? null : reader.GetValue(nullableLong11Ordinal) as long?;
                    }
                    if (titleOrdinal >= 0) {
                        entry.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }
                    if (summaryOrdinal >= 0) {
                        entry.summary = reader.IsDBNull(summaryOrdinal) ? null : reader.GetValue(summaryOrdinal) as string;
                    }
                    if (nullableDouble2Ordinal >= 0) {
                        entry.nullableDouble2 = reader.IsDBNull(nullableDouble2Ordinal) ? null : reader.GetValue(nullableDouble2Ordinal) as double?;
                    }
                    entries.Add(entry.entryId, entry);
                }
            }
            finally {
                if (command != null) {
                    command.Dispose();
                }
            }
            return entries;
        }
    }
}
