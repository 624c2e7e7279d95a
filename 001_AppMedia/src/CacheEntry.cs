using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    internal sealed class CacheEntry {
        internal long EntryId { get { throw new NotImplementedException(); } }
        internal long? NullableLong8 { get { throw new NotImplementedException(); } }
        internal long? NullableLong11 { get { throw new NotImplementedException(); } }
        internal string Title { get { throw new NotImplementedException(); } }
        internal string Summary { get { throw new NotImplementedException(); } }
        internal string Author { get { throw new NotImplementedException(); } }
        internal double? NullableDouble1 { get { throw new NotImplementedException(); } }
        internal double? NullableDouble2 { get { throw new NotImplementedException(); } }

        internal static Dictionary<long, CacheEntry> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction) {
            throw new NotImplementedException();
        }
    }
}
