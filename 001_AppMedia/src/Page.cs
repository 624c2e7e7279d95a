/*
 * Reads page rows from a SQLite-backed database into read-only Page objects keyed by id. Load
 * builds a command from a string-table query through the SqliteDatabase controller and opens a
 * reader on it. It resolves each column's ordinal once, then copies every row into a new Page's
 * private fields, which the getters only expose. A Page made with the public constructor keeps
 * defaults: id zero and every other field null.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    internal sealed class Page
    {
        private long id;
        private string title;
        private byte[] thumbnail;
        private long? parentId;
        private long? revisionId;
        private long? authorId;
        private long? editorId;
        private long? score;
        private long? rank;
        public Page()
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

        internal long? EditorId
        {
            get
            {
                return this.editorId;
            }
        }

        internal long? Score
        {
            get
            {
                return this.score;
            }
        }

        internal long? Rank
        {
            get
            {
                return this.rank;
            }
        }

        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        internal byte[] Thumbnail
        {
            get
            {
                return this.thumbnail;
            }
        }

        /// <summary>
        /// Returns one Page per row, keyed by id, or an empty dictionary when no rows come back.
        /// The connection and optional transaction go straight to CreateCommand, and this method
        /// neither closes nor commits them.
        /// </summary>
        internal static Dictionary<long, Page> Load(SqliteDatabase controller, DbConnection dbConnection, DbTransaction dbTransaction = null)
        {
            var list = new Dictionary<long, Page>();
            var cmd = controller.CreateCommand(StringTable.Get(17961), dbConnection, dbTransaction);

            try
            {
                using var reader = cmd.ExecuteReader();
                // Ordinals are looked up once per query rather than per row. Each assignment below
                // runs only when its ordinal is non-negative, so a field whose ordinal is negative
                // keeps its default.
                var idOrder = reader.GetOrdinal(StringTable.Get(17339));
                var parentIdOrder = reader.GetOrdinal(StringTable.Get(17348));
                var revisionIdOrder = reader.GetOrdinal(StringTable.Get(17359));
                var authorIdOrder = reader.GetOrdinal(StringTable.Get(18012));
                var editorIdOrder = reader.GetOrdinal(StringTable.Get(17743));
                var scoreOrder = reader.GetOrdinal(StringTable.Get(17756));
                var rankOrder = reader.GetOrdinal(StringTable.Get(18035));
                var titleOrder = reader.GetOrdinal(StringTable.Get(18058));
                var thumbnailOrder = reader.GetOrdinal(StringTable.Get(18081));

                while (reader.Read())
                {
                    var dbObject = new Page();

                    // The id is unboxed with a hard cast. A NULL id, or one not stored as a 64-bit
                    // integer, throws InvalidCastException and aborts the whole load.
                    if (idOrder >= 0)
                        dbObject.id = (long)reader.GetValue(idOrder);

                    // A NULL column reads as DBNull.Value, which 'as long?' turns into null
                    // instead of throwing. The same applies to title and thumbnail, and any value
                    // of another type also ends up as null.
                    if (parentIdOrder >= 0)
                        dbObject.parentId = reader.GetValue(parentIdOrder) as long?;

                    if (revisionIdOrder >= 0)
                        dbObject.revisionId = reader.GetValue(revisionIdOrder) as long?;

                    if (authorIdOrder >= 0)
                        dbObject.authorId = reader.GetValue(authorIdOrder) as long?;

                    if (editorIdOrder >= 0)
                        dbObject.editorId = reader.GetValue(editorIdOrder) as long?;

                    if (scoreOrder >= 0)
                        dbObject.score = reader.GetValue(scoreOrder) as long?;

                    if (rankOrder >= 0)
                        dbObject.rank = reader.GetValue(rankOrder) as long?;

                    if (titleOrder >= 0)
                        dbObject.title = reader.GetValue(titleOrder) as string;

                    if (thumbnailOrder >= 0)
                        dbObject.thumbnail = reader.GetValue(thumbnailOrder) as byte[];

                    // Dictionary.Add rejects repeated keys. If two rows both have id 7, the second
                    // throws ArgumentException and the partly filled dictionary is lost.
                    list.Add(dbObject.id, dbObject);
                }
            }
            finally
            {
                // Runs whether reading finishes or throws, after the reader has already been
                // disposed at the end of the try block.
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return list;
        }
    }
}
