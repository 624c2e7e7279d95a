using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    internal sealed class CacheEntry2 {
        internal string Name { get { throw new NotImplementedException(); } }
        internal string Title { get { throw new NotImplementedException(); } }
        internal long Size { get { throw new NotImplementedException(); } }

        internal static Dictionary<long, CacheEntry2> LoadEntries(ConnectionFactory factory, DbConnection connection, DbTransaction transaction) {
            throw new NotImplementedException();
        }
    }
}
