using System.Collections.Generic;

using System.Data.Common;

namespace App.Media 
{
    /// <summary>
    /// One linked key pair with an optional sort order.
    /// </summary>
    internal sealed class SpanRecord
    {
        private long startKey;
        private long endKey;
        private long? sortOrder = null;
        
        internal long StartKey
        {
            get { return this.startKey; }
        }
        internal long EndKey
        {
            get { return this.endKey; }
        }
        internal long? SortOrder
        {
            get { return this.sortOrder; }
        }
        
        /// <summary>
        /// Rows are returned in reader order, and duplicates are kept. Nothing here sorts by
        /// SortOrder. An empty result gives an empty list, never null.
        /// </summary>
        internal static List<SpanRecord> LoadSpans(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            List<SpanRecord> spans = new List<SpanRecord>();
            DbCommand command = database.CreateCommand("c5a7dcc9b5111f39488c3f6af89b87b5baf2bd68c27cfd268fa2719f31eac6232b06e965cba12dad2eab90dfb2882017c3ab2b986bc5510034f2", connection, transaction);
            try
            {
                using DbDataReader reader = command.ExecuteReader();
                int startKeyOrdinal = reader.GetOrdinal("c8e7805f09af3320bde34c20d746aad6b");
                int endKeyOrdinal = reader.GetOrdinal("c87539d1b9c75240a08ec607879be3e27");
                int sortOrderOrdinal = reader.GetOrdinal("c8b87cd237ef027bf61a3ee64cf31424c");
                while (reader.Read())
                {
                    SpanRecord span = new SpanRecord();
                    if (startKeyOrdinal >= 0)
                        span.startKey = (long)reader.GetValue(startKeyOrdinal);
                    if (endKeyOrdinal >= 0)
                        span.endKey = (long)reader.GetValue(endKeyOrdinal);
                    if (sortOrderOrdinal >= 0)
                        span.sortOrder = reader.GetValue(sortOrderOrdinal) as long?;
                    spans.Add(span);
                }
            }
            finally
            {
                // The command is disposed whether or not reading succeeds.
                if (command != null)
                    command.Dispose();
            }
            return spans;
        }
    }
}
