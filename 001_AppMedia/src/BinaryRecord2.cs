namespace App.Media
{
    using System.Collections.Generic;

    /// <summary>
    /// BinaryRecord2 object
    /// </summary>
    internal sealed class BinaryRecord2
    {
        internal long Id { get; private set; }

        internal byte[] Payload { get; private set; }

        /// <summary>
        /// LoadBinaryRecords
        /// </summary>
        /// <param name="CommandFactory">CommandFactory</param>
        /// <param name="cnn">cnn</param>
        /// <param name="trans">trans</param>
        /// <returns>items</returns>
        internal static Dictionary<long, BinaryRecord2> LoadBinaryRecords(
            ConnectionFactory CommandFactory,
            System.Data.Common.DbConnection cnn,
            System.Data.Common.DbTransaction trans = null
            )
        {
            var res = new Dictionary<long, BinaryRecord2>();
            using (var dbCmd = CommandFactory.CreateCommand(StringTable.Get(12341), cnn, trans))
            {
                using var resReader = dbCmd.ExecuteReader();
                var idIdx = resReader.GetOrdinal(StringTable.Get(12293));
                var payloadIdx = resReader.GetOrdinal(StringTable.Get(9688));

                while (resReader.Read())
                {
                    var item = new BinaryRecord2();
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
