using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    internal sealed class InvoiceLine {
        internal string Title { get { throw new NotImplementedException(); } }

        internal static List<InvoiceLine> LoadAll(ConnectionFactory factory, DbConnection connection, DbTransaction transaction) {
            throw new NotImplementedException();
        }
    }
}
