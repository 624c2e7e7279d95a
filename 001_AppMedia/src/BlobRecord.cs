/*
 * Reads every row returned by one string-table query into read-only BlobRecord objects keyed by
 * id. The static loader gets a command from the SqliteDatabase on the caller's connection and
 * optional transaction. It resolves each column ordinal once, then copies each row's id, label and
 * payload into private fields that expose only getters.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    internal sealed class BlobRecord
    {
        private Int64 recordId;
        private String label;
        private Byte[] payload;

        internal Int64 RecordId
        {
            get { return recordId; }
        }

        internal String Label
        {
            get { return label; }
        }

        internal Byte[] Payload
        {
            get { return payload; }
        }

        /// <summary>
        /// Returns an empty dictionary when the query yields no rows; the command and reader are
        /// disposed here, but the connection and transaction stay with the caller.
        /// </summary>
        internal static Dictionary<Int64, BlobRecord> LoadBlobRecords(SqliteDatabase CommandFactory, DbConnection connection, DbTransaction transaction = null)
        {
            var records = new Dictionary<Int64, BlobRecord>();

            using (var command = CommandFactory.CreateCommand(StringTable.Get(19703), connection, transaction))
            using (var reader = command.ExecuteReader())
            {
                var idOrdinal = reader.GetOrdinal(StringTable.Get(19752));
                var labelOrdinal = reader.GetOrdinal(StringTable.Get(19771));
                var payloadOrdinal = reader.GetOrdinal(StringTable.Get(19784));

                while (reader.Read())
                {
                    var record = new BlobRecord();

                    if (idOrdinal >= 0)
                    {
                        // This unboxing cast throws InvalidCastException on a NULL id, whereas
                        // label and payload use as and become null instead.
                        record.recordId = (Int64)reader.GetValue(idOrdinal);
                    }

                    if (labelOrdinal >= 0)
                    {
                        record.label = reader.GetValue(labelOrdinal) as String;
                    }

                    if (payloadOrdinal >= 0)
                    {
                        record.payload = reader.GetValue(payloadOrdinal) as Byte[];
                    }

                    // Add throws ArgumentException on a repeated id, so ids must be unique in the
                    // result.
                    records.Add(record.recordId, record);
                }
            }

            return records;
        }
    }
}
