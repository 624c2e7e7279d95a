namespace App.Media
{
    using System.Collections.Generic;

    /// <summary>
    /// DetailedRecord2 object
    /// </summary>
    internal sealed class DetailedRecord2
    {
        internal long Id { get; private set; }

        internal string Title { get; private set; }

        internal byte[] Payload { get; private set; }

        internal long StartOffset { get; private set; }

        internal long EndOffset { get; private set; }

        /// <summary>
        /// LoadDetailedRecords
        /// </summary>
        /// <param name="CommandFactory">CommandFactory</param>
        /// <param name="cnn">cnn</param>
        /// <param name="trans">trans</param>
        /// <returns>items</returns>
        internal static Dictionary<long, DetailedRecord2> LoadDetailedRecords(
            ConnectionFactory CommandFactory,
            System.Data.Common.DbConnection cnn,
            System.Data.Common.DbTransaction trans = null
            )
        {
            var res = new Dictionary<long, DetailedRecord2>();
            using (var dbCmd = CommandFactory.CreateCommand(StringTable.Get(12408), cnn, trans))
            {
                using var resReader = dbCmd.ExecuteReader();
                // This type reads its key and payload from different column names than the other
                // record types, so the same Id lookup cannot be shared with them.
                var idIdx = resReader.GetOrdinal(StringTable.Get(11383));
                var titleIdx = resReader.GetOrdinal(StringTable.Get(12447));
                var payloadIdx = resReader.GetOrdinal(StringTable.Get(9891));
                var startOffsetIdx = resReader.GetOrdinal(StringTable.Get(9916));
                var endOffsetIdx = resReader.GetOrdinal(StringTable.Get(9941));

                while (resReader.Read())
                {
                    var item = new DetailedRecord2();
                    if (idIdx >= 0)
                    {
                        item.Id = (long)resReader.GetValue(idIdx);
                    }

                    if (titleIdx >= 0)
                    {
                        // A stored value that is not text becomes null here, the same as a missing
                        // title.
                        item.Title = resReader.IsDBNull(titleIdx) ? null : resReader.GetValue(titleIdx) as string;
                    }

                    if (payloadIdx >= 0)
                    {
                        item.Payload = resReader.IsDBNull(payloadIdx) ? null : resReader.GetValue(payloadIdx) as byte[];
                    }

                    if (startOffsetIdx >= 0)
                    {
                        // Unlike the nullable fields, the offsets are cast directly, so a database
                        // null here throws InvalidCastException instead of being stored.
                        item.StartOffset = (long)resReader.GetValue(startOffsetIdx);
                    }

                    // EndOffset is read independently of StartOffset; no ordering between the two
                    // is checked.
                    if (endOffsetIdx >= 0)
                    {
                        item.EndOffset = (long)resReader.GetValue(endOffsetIdx);
                    }

                    // Keyed by Id, so a repeated record number throws just as in the other
                    // loaders.
                    res.Add(item.Id, item);
                }
            }

            return res;
        }
    }
}
