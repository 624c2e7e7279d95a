namespace App.Media
{
    using System.Collections.Generic;

    /// <summary>
    /// NamedRecord object
    /// </summary>
    internal sealed class NamedRecord
    {
        internal long Id { get; private set; }

        internal string Title { get; private set; }

        /// <summary>
        /// LoadNamedRecords
        /// </summary>
        /// <param name="CommandFactory">CommandFactory</param>
        /// <param name="cnn">cnn</param>
        /// <param name="trans">trans</param>
        /// <returns>items</returns>
        internal static Dictionary<long, NamedRecord> LoadNamedRecords(
            ConnectionFactory CommandFactory,
            System.Data.Common.DbConnection cnn,
            System.Data.Common.DbTransaction trans = null
            )
        {
            var res = new Dictionary<long, NamedRecord>();
            using (var dbCmd = CommandFactory.CreateCommand(StringTable.Get(12571), cnn, trans))
            {
                using var resReader = dbCmd.ExecuteReader();
                var idIdx = resReader.GetOrdinal(StringTable.Get(11591));
                var titleIdx = resReader.GetOrdinal(StringTable.Get(12626));

                while (resReader.Read())
                {
                    var item = new NamedRecord();
                    if (idIdx >= 0)
                    {
                        item.Id = (long)resReader.GetValue(idIdx);
                    }

                    if (titleIdx >= 0)
                    {
                        // Non-text values are kept as null, the same as a database null.
                        item.Title = resReader.IsDBNull(titleIdx) ? null : resReader.GetValue(titleIdx) as string;
                    }

                    // Duplicate Ids throw ArgumentException from Add.
                    res.Add(item.Id, item);
                }
            }

            return res;
        }
    }
}
