/*
 * Loads every row of the ToneLibraryItem table into memory as ItemRecord objects, keyed by Id.
 * LoadAll runs one SELECT through the supplied ConnectionFactory on a caller-owned connection and
 * optional transaction. It copies columns into the private fields, which the read-only properties
 * then expose. Nothing in the shown code changes a record after loading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Media
{
    internal sealed class ItemRecord
    {
        private long id;
        private string title;
        private byte[] content;
        private long size;
        private long version;
        private long revision;
        /// <summary>
        /// Starts as an empty string, but LoadAll replaces it with null when the Title column is
        /// DBNull.
        /// </summary>
        private string name = "";

        internal long ItemId { get { return id; } }
        internal string Name { get { return name; } }
        internal string Title { get { return title; } }
        internal byte[] Content { get { return content; } }
        internal long Size { get { return size; } }
        internal long Version { get { return version; } }
        internal long Revision { get { return revision; } }

        /// <summary>
        /// Returns an empty dictionary when the table has no rows. The caller keeps ownership of
        /// the connection; only the command and reader are disposed here.
        /// </summary>
        internal static Dictionary<long, ItemRecord> LoadAll(ConnectionFactory factory, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            Dictionary<long, ItemRecord> items = new Dictionary<long, ItemRecord>();
            System.Data.Common.DbCommand command = factory.CreateCommand(@"SELECT [Id], [AlbumId], [Title], [SampleData], [BasicModeModelId], [SerializedModelId], [FullyConvertedModelId], [AdvancedModeModelId] FROM [ToneLibraryItem]", connection, transaction);
            try
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once so each row is read by index. Fields take columns as
                // follows: name from Title, title (text) and content (bytes) from SampleData, and
                // size, version and revision from the last three model ids.
                int idOrdinal = reader.GetOrdinal(@"Id");
                int nameOrdinal = reader.GetOrdinal(@"Title");
                int titleOrdinal = reader.GetOrdinal(@"SampleData");
                int contentOrdinal = reader.GetOrdinal(@"SampleData");
                int sizeOrdinal = reader.GetOrdinal(@"SerializedModelId");
                int versionOrdinal = reader.GetOrdinal(@"FullyConvertedModelId");
                int revisionOrdinal = reader.GetOrdinal(@"AdvancedModeModelId");
                while (reader.Read())
                {
                    ItemRecord item = new ItemRecord();
                    if (idOrdinal >= 0)
                        item.id = (long)reader.GetValue(idOrdinal);
                    if (nameOrdinal >= 0)
                        item.name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    if (titleOrdinal >= 0)
                        item.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    if (contentOrdinal >= 0)
                        item.content = reader.IsDBNull(contentOrdinal) ? null : reader.GetValue(contentOrdinal) as byte[];
                    if (sizeOrdinal >= 0)
                        item.size = (long)reader.GetValue(sizeOrdinal);
                    if (versionOrdinal >= 0)
                        item.version = (long)reader.GetValue(versionOrdinal);
                    if (revisionOrdinal >= 0)
                        item.revision = (long)reader.GetValue(revisionOrdinal);
                    // A duplicate Id makes Add throw and abandons the whole load rather than
                    // skipping the row.
                    items.Add(item.id, item);
                }
            }
            finally
            {
                // Runs whether reading succeeds or throws, after the using-declared reader has
                // been disposed on leaving the try block.
                if (command != null)
                    command.Dispose();
            }
            return items;
        }
    }
}
