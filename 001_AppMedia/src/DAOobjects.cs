namespace App.Media
{
    using System.Collections.Generic;
    using System.Windows;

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
