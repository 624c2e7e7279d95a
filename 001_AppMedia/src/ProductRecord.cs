/*
 * Reads every row a single query returns into a dictionary of records keyed by their numeric id.
 * LoadDictionary asks the given SqliteDatabase for a command on the caller's connection and
 * optional transaction. It looks up each column's ordinal once, then copies each row's values into
 * private fields of a new ProductRecord. The record exposes those fields only through read-only
 * properties, so code outside this class cannot reassign them after loading. The command is
 * disposed however the read ends, and the reader is closed before it.
 */
using System.Collections.Generic;

using System.Data.Common;

namespace App.Media 
{
    /// <summary>
    /// Only code inside this class can set the private fields, and only LoadDictionary does so.
    /// </summary>
    internal sealed class ProductRecord
    {
        private long recordId;
        /// <summary>
        /// Each optional reference starts as null and stays null when the row holds no value or the
        /// column is not read.
        /// </summary>
        private long? parentId = null;
        private long? ownerId = null;
        private long? groupId = null;
        private long? reviewId = null;
        private long? editorId = null;
        private long? approverId = null;
        private long? archiveId = null;
        private long? revisionId = null;
        private long? categoryId = null;
        private long? sourceId = null;
        private long? targetId = null;
        private long? batchId = null;
        private string title;
        /// <summary>
        /// The byte-array properties return the stored array itself, so a caller that changes its
        /// contents changes what every holder of this record sees.
        /// </summary>
        private byte[] thumbnail;
        private byte[] signature;

        internal long RecordId
        {
            get { return this.recordId; }
        }
        internal long? ParentId
        {
            get { return this.parentId; }
        }
        internal long? OwnerId
        {
            get { return this.ownerId; }
        }
        internal long? GroupId
        {
            get { return this.groupId; }
        }
        internal long? ReviewId
        {
            get { return this.reviewId; }
        }
        internal long? EditorId
        {
            get { return this.editorId; }
        }
        internal long? ApproverId
        {
            get { return this.approverId; }
        }
        internal long? ArchiveId
        {
            get { return this.archiveId; }
        }
        internal long? RevisionId
        {
            get { return this.revisionId; }
        }
        internal long? CategoryId
        {
            get { return this.categoryId; }
        }
        internal long? SourceId
        {
            get { return this.sourceId; }
        }
        internal long? TargetId
        {
            get { return this.targetId; }
        }
        internal long? BatchId
        {
            get { return this.batchId; }
        }
        internal string Title
        {
            get { return this.title; }
        }
        internal byte[] Thumbnail
        {
            get { return this.thumbnail; }
        }
        internal byte[] Signature
        {
            get { return this.signature; }
        }
        
        /// <summary>
        /// Returns an empty dictionary when the query yields no rows. The transaction argument
        /// defaults to null and is passed unchanged to CreateCommand.
        /// </summary>
        internal static Dictionary<long, ProductRecord> LoadDictionary(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, ProductRecord> records = new Dictionary<long, ProductRecord>();
            DbCommand command = database.CreateCommand("c2da98761c8e70586364c463387ac847c9e7b7623f8996a736edd243731e5e5b61e162b8ebc1fda5c0e425f36ec67f2e20aedd3f871d5752f1f5", connection, transaction);
            // The reader's using declaration closes it when the try block ends, which happens
            // before the finally block disposes the command the reader came from.
            try
            {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once before the loop, so each row is read by index rather
                // than by column name.
                int recordIdOrdinal = reader.GetOrdinal("c1bbf5703a108036d0ed2090cf7b21ee1");
                int parentIdOrdinal = reader.GetOrdinal("c427d890004fd32c5dc2a89a9fee15084");
                int ownerIdOrdinal = reader.GetOrdinal("cd5f1a394328be809227fb5b8161b625a");
                int groupIdOrdinal = reader.GetOrdinal("c55e9e519ca96c0516f05844b4aca8d6c");
                int reviewIdOrdinal = reader.GetOrdinal("c902d59b8bed6001c1d143a81dc5862c7");
                int editorIdOrdinal = reader.GetOrdinal("c10125d67aec1e9cb4a1a1dc6afa635d4");
                int approverIdOrdinal = reader.GetOrdinal("c86cc133d287176fa02398aae7b5c5a0a");
                int archiveIdOrdinal = reader.GetOrdinal("cc6c334244e59fc404b91fe0bb824672b");
                int revisionIdOrdinal = reader.GetOrdinal("c468fb9002976b729d452ed814c9bf22b");
                int categoryIdOrdinal = reader.GetOrdinal("cb0f75e29b9b8caf2d25a18b04fc57fa6");
                int sourceIdOrdinal = reader.GetOrdinal("c15ca9f2efdf4d4fd73b2dd7d4cf75120");
                int targetIdOrdinal = reader.GetOrdinal("c120ed025cdc30dad2451982f8ccc39b2");
                int batchIdOrdinal = reader.GetOrdinal("c74c0109d28ccdf4a656ed90c7b86c704");
                int titleOrdinal = reader.GetOrdinal("ce5c04d23fcbba3c92cb18f4b8e5b851d");
                int thumbnailOrdinal = reader.GetOrdinal("c7498babab373ab64808d58362f22f025");
                int signatureOrdinal = reader.GetOrdinal("cf29412a94907e3b59a13e0afd3690a13");
                while (reader.Read())
                {
                    // Each row gets its own record, so no values carry over from one row to the
                    // next.
                    ProductRecord record = new ProductRecord();
                    // A column is read only when its ordinal is non-negative; otherwise the field
                    // keeps its default. The id uses a direct cast, so a database null or a boxed
                    // value of another type, such as an int, throws InvalidCastException instead
                    // of being skipped.
                    if (recordIdOrdinal >= 0)
                        record.recordId = (long)reader.GetValue(recordIdOrdinal);
                    // The as long? conversion yields null for a database null and also for any
                    // boxed value that is not exactly a long. For example, a boxed int 5 becomes
                    // null, not 5.
                    if (parentIdOrdinal >= 0)
                        record.parentId = reader.GetValue(parentIdOrdinal) as long?;
                    if (ownerIdOrdinal >= 0)
                        record.ownerId = reader.GetValue(ownerIdOrdinal) as long?;
                    if (groupIdOrdinal >= 0)
                        record.groupId = reader.GetValue(groupIdOrdinal) as long?;
                    if (reviewIdOrdinal >= 0)
                        record.reviewId = reader.GetValue(reviewIdOrdinal) as long?;
                    if (editorIdOrdinal >= 0)
                        record.editorId = reader.GetValue(editorIdOrdinal) as long?;
                    if (approverIdOrdinal >= 0)
                        record.approverId = reader.GetValue(approverIdOrdinal) as long?;
                    if (archiveIdOrdinal >= 0)
                        record.archiveId = reader.GetValue(archiveIdOrdinal) as long?;
                    if (revisionIdOrdinal >= 0)
                        record.revisionId = reader.GetValue(revisionIdOrdinal) as long?;
                    if (categoryIdOrdinal >= 0)
                        record.categoryId = reader.GetValue(categoryIdOrdinal) as long?;
                    if (sourceIdOrdinal >= 0)
                        record.sourceId = reader.GetValue(sourceIdOrdinal) as long?;
                    if (targetIdOrdinal >= 0)
                        record.targetId = reader.GetValue(targetIdOrdinal) as long?;
                    if (batchIdOrdinal >= 0)
                        record.batchId = reader.GetValue(batchIdOrdinal) as long?;
                    // Text and blob columns follow the same rule: a database null or a value of an
                    // unexpected type leaves the field null.
                    if (titleOrdinal >= 0)
                        record.title = reader.GetValue(titleOrdinal) as string;
                    if (thumbnailOrdinal >= 0)
                        record.thumbnail = reader.GetValue(thumbnailOrdinal) as byte[];
                    if (signatureOrdinal >= 0)
                        record.signature = reader.GetValue(signatureOrdinal) as byte[];
                    // Add throws ArgumentException when two rows share an id, so one duplicate
                    // aborts the whole load and the partly filled dictionary is never returned.
                    records.Add(record.recordId, record);
                }
            }
            finally
            {
                // This disposal runs whether reading finished normally or threw.
                if (command != null)
                    command.Dispose();
            }
            return records;
        }
    }
}
