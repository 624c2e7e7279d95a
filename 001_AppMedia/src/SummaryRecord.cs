/*
 * Reads every row of the TAG table into SummaryRecord objects keyed by the ID column, in ascending
 * ID order, through a command on the caller's connection and optional transaction. Unlike the
 * other loaders it keys on ID instead of the row id, and it keeps one text value, from TagText, as
 * Label.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Media
{
    internal sealed class SummaryRecord
    {
        private long id;
        private string label;

        private long? startValue = null;

        private long? endValue = null;

        internal long Id
        { get { return id; } }

        internal string Label
        { get { return label; } }

        internal long? StartValue
        { get { return startValue; } }

        internal long? EndValue
        { get { return endValue; } }

        internal static Dictionary<
            long, SummaryRecord> LoadAll(
            SqliteDatabase database,
            DbConnection connection,
            DbTransaction transaction = null)
        {
            Dictionary<long,
                SummaryRecord> records =
                new Dictionary<long, SummaryRecord>();
            DbCommand command =
                database.CreateCommand(
                @"SELECT `ID`, `PreviousID`, `NextID`, `TagText` FROM `TAG` ORDER BY `ID` ASC",
                connection, transaction);
            try
            {
                using DbDataReader reader =
                    command.ExecuteReader();
                // startValue comes from PreviousID and endValue from NextID; any negative ordinal
                // leaves its field at the default.
                int idOrdinal = reader.GetOrdinal("ID");
                int startValueOrdinal = reader.GetOrdinal("PreviousID");
                int endValueOrdinal = reader.GetOrdinal("NextID");
                int labelOrdinal = reader.GetOrdinal("TagText");
                while (reader.Read())
                {
                    SummaryRecord record =
                        new SummaryRecord();
                    // The cast needs a boxed long, so a DBNull or non-integer ID throws
                    // InvalidCastException.
                    if (idOrdinal >= 0)
                        record.id =
                            (long)reader.GetValue(
                                idOrdinal);
                    // `as string` makes Label null for DBNull or for any value that is not text,
                    // such as a number stored in TagText.
                    if (labelOrdinal >= 0)
                        record.label =
                            reader.GetValue(
                                labelOrdinal) as string;
                    if (startValueOrdinal >= 0)
                        record.startValue =
                            reader.GetValue(
                                startValueOrdinal) as long?;
                    if (endValueOrdinal >= 0)
                        record.endValue =
                            reader.GetValue(
                                endValueOrdinal) as long?;
                    // Add throws ArgumentException on a repeated ID. With a negative ID ordinal
                    // every record keeps id 0, so the second row would throw.
                    records.Add(record.id,
                        record);
                }
            }
            finally
            {
                // Runs after the reader's using declaration has disposed it, and also when reading
                // throws.
                if (command != null)
                    command.Dispose();
            }
            return records;
        }
    }
}
