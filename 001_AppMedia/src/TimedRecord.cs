/*
 * Reads rows from one query into TimedRecord objects keyed by id, each with nullable created,
 * updated and revision values. The loader gets its command from the SqliteDatabase on the caller's
 * connection and optional transaction. It resolves column ordinals once, then copies each row into
 * a new record whose fields are exposed through getters only.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    internal sealed class TimedRecord
    {
        private Int64 recordId;
        private Int64? created;
        private Int64? updated;
        /// <summary>
        /// Starts at 0, so a record read without a revision column (negative ordinal) reports 0,
        /// while a present column holding NULL sets it to null.
        /// </summary>
        private Int64? revision = 0L;

        internal Int64 RecordId
        {
            get { return recordId; }
        }

        internal Int64? Created
        {
            get { return created; }
        }

        internal Int64? Updated
        {
            get { return updated; }
        }

        internal Int64? Revision
        {
            get { return revision; }
        }

        internal static Dictionary<Int64, TimedRecord> LoadTimedRecords(SqliteDatabase CommandFactory, DbConnection connection, DbTransaction transaction = null)
        {
            var records = new Dictionary<Int64, TimedRecord>();

            using (var command = CommandFactory.CreateCommand(StringTable.Get(19986), connection, transaction))
            using (var reader = command.ExecuteReader())
            {
                var idOrdinal = reader.GetOrdinal(StringTable.Get(19848));
                var createdOrdinal = reader.GetOrdinal(StringTable.Get(20057));
                var updatedOrdinal = reader.GetOrdinal(StringTable.Get(20066));
                var revisionOrdinal = reader.GetOrdinal(StringTable.Get(20077));

                while (reader.Read())
                {
                    var record = new TimedRecord();

                    if (idOrdinal >= 0)
                    {
                        // A NULL id throws InvalidCastException on this unboxing cast.
                        record.recordId = (Int64)reader.GetValue(idOrdinal);
                    }

                    if (createdOrdinal >= 0)
                    {
                        record.created = reader.GetValue(createdOrdinal) as Int64?;
                    }

                    if (updatedOrdinal >= 0)
                    {
                        record.updated = reader.GetValue(updatedOrdinal) as Int64?;
                    }

                    if (revisionOrdinal >= 0)
                    {
                        record.revision = reader.GetValue(revisionOrdinal) as Int64?;
                    }

                    // A repeated id makes Add throw ArgumentException and ends the load.
                    records.Add(record.recordId, record);
                }
            }

            return records;
        }
    }
}
