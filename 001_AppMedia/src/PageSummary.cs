/*
 * Loads a lighter projection of pages into read-only PageSummary objects keyed by id, holding only
 * the id, parent, revision, author and score values. Load runs its own string-table query through
 * the SqliteDatabase controller and copies each row into private fields the same way Page.Load
 * does.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    internal sealed class PageSummary
    {
        private long id;
        private long? parentId;
        private long? revisionId;
        private long? authorId;
        private long? score;
        public PageSummary()
        { }

        internal long Id
        {
            get
            {
                return this.id;
            }
        }

        internal long? ParentId
        {
            get
            {
                return this.parentId;
            }
        }

        internal long? RevisionId
        {
            get
            {
                return this.revisionId;
            }
        }

        internal long? AuthorId
        {
            get
            {
                return this.authorId;
            }
        }

        internal long? Score
        {
            get
            {
                return this.score;
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the query yields no rows.
        /// </summary>
        internal static Dictionary<long, PageSummary> Load(SqliteDatabase controller, DbConnection dbConnection, DbTransaction dbTransaction = null)
        {
            var list = new Dictionary<long, PageSummary>();
            var cmd = controller.CreateCommand(StringTable.Get(18112), dbConnection, dbTransaction);

            try
            {
                using var reader = cmd.ExecuteReader();
                // The first four column names come from the same string-table entries Page.Load
                // uses, while the score column is looked up under its own entry.
                var idOrder = reader.GetOrdinal(StringTable.Get(17339));
                var parentIdOrder = reader.GetOrdinal(StringTable.Get(17348));
                var revisionIdOrder = reader.GetOrdinal(StringTable.Get(17359));
                var authorIdOrder = reader.GetOrdinal(StringTable.Get(18012));
                var scoreOrder = reader.GetOrdinal(StringTable.Get(18161));

                while (reader.Read())
                {
                    var dbObject = new PageSummary();

                    // A NULL id, or one not stored as a 64-bit integer, throws
                    // InvalidCastException. The nullable fields below fall back to null instead.
                    if (idOrder >= 0)
                        dbObject.id = (long)reader.GetValue(idOrder);

                    if (parentIdOrder >= 0)
                        dbObject.parentId = reader.GetValue(parentIdOrder) as long?;

                    if (revisionIdOrder >= 0)
                        dbObject.revisionId = reader.GetValue(revisionIdOrder) as long?;

                    if (authorIdOrder >= 0)
                        dbObject.authorId = reader.GetValue(authorIdOrder) as long?;

                    if (scoreOrder >= 0)
                        dbObject.score = reader.GetValue(scoreOrder) as long?;

                    // A repeated id throws ArgumentException from Add, and every row read so far
                    // is discarded.
                    list.Add(dbObject.id, dbObject);
                }
            }
            finally
            {
                // Disposes the command after the reader, whether the loop ends normally or throws.
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return list;
        }
    }
}
