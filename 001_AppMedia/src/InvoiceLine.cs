using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
    /// <summary>
    /// One row of the media library table whose largest numeric title MediaLibrary reports as
    /// its Size. Set only by LoadAll.
    /// </summary>
    internal sealed class InvoiceLine {
        private string title;

        internal string Title { get { return this.title; } }

        /// <summary>
        /// Rows come back in reader order with duplicates kept; an empty result gives an empty
        /// list. An absent column or a NULL leaves the title null.
        /// </summary>
        internal static List<InvoiceLine> LoadAll(ConnectionFactory factory, DbConnection connection, DbTransaction transaction = null) {
            List<InvoiceLine> lines = new List<InvoiceLine>();
            using (DbCommand command = factory.CreateCommand(StringTable.Get(12900), connection, transaction)) {
                using DbDataReader reader = command.ExecuteReader();
                int titleOrdinal = reader.GetOrdinal(StringTable.Get(12920));
                while (reader.Read()) {
                    InvoiceLine line = new InvoiceLine();
                    if (titleOrdinal >= 0) {
                        line.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    }
                    lines.Add(line);
                }
            }
            return lines;
        }
    }
}
