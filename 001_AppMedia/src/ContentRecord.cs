namespace App.Media
{
    using System.Collections.Generic;

    /// <summary>
    /// ContentRecord object
    /// </summary>
    internal sealed class ContentRecord
    {
        internal long Id { get; private set; }

        internal byte[] Payload { get; private set; }

        /// <summary>
        /// LoadContentRecords
        /// </summary>
        /// <param name="CommandFactory">CommandFactory</param>
        /// <param name="cnn">cnn</param>
        /// <param name="trans">trans</param>
        /// <returns>items</returns>
        internal static Dictionary<long, ContentRecord> LoadContentRecords(
            ConnectionFactory CommandFactory,
            System.Data.Common.DbConnection cnn,
            System.Data.Common.DbTransaction trans = null
            )
        {
            var res = new Dictionary<long, ContentRecord>();
            using (var dbCmd = CommandFactory.CreateCommand(StringTable.Get(12458), cnn, trans))
            {
                using var resReader = dbCmd.ExecuteReader();
                // The key column name here is specific to this record kind.
                var idIdx = resReader.GetOrdinal(StringTable.Get(12517));
                var payloadIdx = resReader.GetOrdinal(StringTable.Get(12544));

                while (resReader.Read())
                {
                    var item = new ContentRecord();
                    if (idIdx >= 0)
                    {
                        item.Id = (long)resReader.GetValue(idIdx);
                    }

                    if (payloadIdx >= 0)
                    {
                        item.Payload = resReader.IsDBNull(payloadIdx) ? null : resReader.GetValue(payloadIdx) as byte[];
                    }

                    // Duplicate Ids throw ArgumentException from Add.
                    res.Add(item.Id, item);
                }
            }

            return res;
        }
    }
}
