namespace App.Media
{
    using System.Collections.Generic;

    /// <summary>
    /// ExtendedRecord2 object
    /// </summary>
    internal sealed class ExtendedRecord2
    {
        /// <summary>
        /// Stays 0 when the column is absent, so every row then maps to key 0 and the second row
        /// fails to add.
        /// </summary>
        internal long Id { get; private set; }

        /// <summary>
        /// Stays null when the column is absent from the result, the value is null, or the value is
        /// not a 64-bit integer.
        /// </summary>
        internal long? ParentId { get; private set; }

        internal long? LinkedId { get; private set; }

        internal long? ReferenceId { get; private set; }

        internal byte[] Payload { get; private set; }

        /// <summary>
        /// LoadExtendedRecords
        /// </summary>
        /// <param name="CommandFactory">CommandFactory</param>
        /// <param name="cnn">cnn</param>
        /// <param name="trans">trans</param>
        /// <returns>items</returns>
        internal static Dictionary<long, ExtendedRecord2> LoadExtendedRecords(
            ConnectionFactory CommandFactory,
            System.Data.Common.DbConnection cnn,
            System.Data.Common.DbTransaction trans = null
            )
        {
            // An empty result set returns an empty dictionary, never null.
            var res = new Dictionary<long, ExtendedRecord2>();
            using (var dbCmd = CommandFactory.CreateCommand(StringTable.Get(12234), cnn, trans))
            {
                using var resReader = dbCmd.ExecuteReader();
                // All ordinals are looked up once before the loop, so each row only reads by
                // index.
                var idIdx = resReader.GetOrdinal(StringTable.Get(12293));
                var parentIdIdx = resReader.GetOrdinal(StringTable.Get(12312));
                var linkedIdIdx = resReader.GetOrdinal(StringTable.Get(9603));
                var referenceIdIdx = resReader.GetOrdinal(StringTable.Get(10046));
                var payloadIdx = resReader.GetOrdinal(StringTable.Get(9688));

                while (resReader.Read())
                {
                    var item = new ExtendedRecord2();
                    if (idIdx >= 0)
                    {
                        // A direct cast requires the value to be boxed as Int64; a database null
                        // or another numeric type throws InvalidCastException.
                        item.Id = (long)resReader.GetValue(idIdx);
                    }

                    if (parentIdIdx >= 0)
                    {
                        // The "as" conversion yields null both for a database null and for any
                        // value not boxed as Int64, so null does not always mean the column was
                        // empty.
                        item.ParentId = resReader.IsDBNull(parentIdIdx) ? null : resReader.GetValue(parentIdIdx) as long?;
                    }

                    if (linkedIdIdx >= 0)
                    {
                        item.LinkedId = resReader.IsDBNull(linkedIdIdx) ? null : resReader.GetValue(linkedIdIdx) as long?;
                    }

                    if (referenceIdIdx >= 0)
                    {
                        item.ReferenceId = resReader.IsDBNull(referenceIdIdx) ? null : resReader.GetValue(referenceIdIdx) as long?;
                    }

                    if (payloadIdx >= 0)
                    {
                        // A value that is not a byte array also ends up as null rather than
                        // throwing.
                        item.Payload = resReader.IsDBNull(payloadIdx) ? null : resReader.GetValue(payloadIdx) as byte[];
                    }

                    // Dictionary.Add throws ArgumentException on a repeated Id, so the query must
                    // return each record number at most once.
                    res.Add(item.Id, item);
                }
            }

            return res;
        }
    }
}
