/*
 * Loads rows from one query into ExtendedRecord objects keyed by id, each holding a title, author,
 * tag, binary content and three optional 64-bit values. The loader gets a command from the
 * SqliteDatabase on the caller's connection and optional transaction. It looks up all eight column
 * ordinals before reading, then fills a fresh record per row. Records are read-only after loading,
 * because every field is private and the properties have only getters.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    internal sealed class ExtendedRecord
    {
        private Int64 recordId;
        private String title;
        private String author;
        private Byte[] content;
        private String tag;
        private Int64? startTicks;
        private Int64? endTicks;
        private Int64? version;

        internal Int64 RecordId
        {
            get { return recordId; }
        }

        internal Int64? StartTicks
        {
            get { return startTicks; }
        }

        internal Int64? EndTicks
        {
            get { return endTicks; }
        }

        internal Int64? Version
        {
            get { return version; }
        }

        internal String Title
        {
            get { return title; }
        }

        internal String Author
        {
            get { return author; }
        }

        internal Byte[] Content
        {
            get { return content; }
        }

        internal String Tag
        {
            get { return tag; }
        }

        /// <summary>
        /// Yields an empty dictionary for an empty result; the command and reader are disposed
        /// here, but the connection and transaction are left to the caller.
        /// </summary>
        internal static Dictionary<Int64, ExtendedRecord> LoadExtendedRecords(SqliteDatabase CommandFactory, DbConnection connection, DbTransaction transaction = null)
        {
            var records = new Dictionary<Int64, ExtendedRecord>();

            using (var command = CommandFactory.CreateCommand(StringTable.Get(19799), connection, transaction))
            using (var reader = command.ExecuteReader())
            {
                // Ordinals are resolved once, outside the loop, so each row does only positional
                // lookups; the id column name is the same table entry that TimedRecord uses.
                var idOrdinal = reader.GetOrdinal(StringTable.Get(19848));
                var startTicksOrdinal = reader.GetOrdinal(StringTable.Get(10164));
                var endTicksOrdinal = reader.GetOrdinal(StringTable.Get(19869));
                var versionOrdinal = reader.GetOrdinal(StringTable.Get(19892));
                var titleOrdinal = reader.GetOrdinal(StringTable.Get(14306));
                var authorOrdinal = reader.GetOrdinal(StringTable.Get(19923));
                var contentOrdinal = reader.GetOrdinal(StringTable.Get(19930));
                var tagOrdinal = reader.GetOrdinal(StringTable.Get(19965));

                while (reader.Read())
                {
                    var record = new ExtendedRecord();

                    if (idOrdinal >= 0)
                    {
                        // A NULL id throws on this unboxing cast; when the id ordinal is negative,
                        // recordId stays 0.
                        record.recordId = (Int64)reader.GetValue(idOrdinal);
                    }

                    if (startTicksOrdinal >= 0)
                    {
                        // as Int64? turns a database NULL (DBNull) into null rather than throwing;
                        // a value boxed as another numeric type, such as a 32-bit integer, also
                        // yields null.
                        record.startTicks = reader.GetValue(startTicksOrdinal) as Int64?;
                    }

                    if (endTicksOrdinal >= 0)
                    {
                        record.endTicks = reader.GetValue(endTicksOrdinal) as Int64?;
                    }

                    if (versionOrdinal >= 0)
                    {
                        record.version = reader.GetValue(versionOrdinal) as Int64?;
                    }

                    if (titleOrdinal >= 0)
                    {
                        record.title = reader.GetValue(titleOrdinal) as String;
                    }

                    if (authorOrdinal >= 0)
                    {
                        record.author = reader.GetValue(authorOrdinal) as String;
                    }

                    if (contentOrdinal >= 0)
                    {
                        record.content = reader.GetValue(contentOrdinal) as Byte[];
                    }

                    if (tagOrdinal >= 0)
                    {
                        record.tag = reader.GetValue(tagOrdinal) as String;
                    }

                    // Two rows with the same id make Add throw ArgumentException, which aborts the
                    // whole load.
                    records.Add(record.recordId, record);
                }
            }

            return records;
        }
    }
}
