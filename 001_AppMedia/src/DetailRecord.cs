/*
 * Reads every row of the MED table into DetailRecord objects keyed by row id, through a command
 * built on the caller's connection and optional transaction. LoadAll resolves each column ordinal
 * once before the loop, then copies each row's values into private fields, reading rows in
 * ascending row id order. Each property only returns its field, so a record cannot be changed
 * outside this class once LoadAll has returned it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Media
{
    /// <summary>
    /// Holds one MED row: eleven nullable numbers. Only LoadAll fills it.
    /// </summary>
    internal sealed class DetailRecord
    {
        /// <summary>
        /// Row id and dictionary key; it stays 0 when its ordinal is negative.
        /// </summary>
        private long id;
        private long? title;
        private long? description;
        private long? notes;

        private long? parentId = null;

        private long? ownerId = null;

        private long? startDay = null;

        private long? endDay = null;

        private long? rank = null;

        private long? score = null;

        private long? weight = null;

        private long? limit = null;

        internal long Id
        { get { return id; } }

        internal long? ParentId
        { get { return parentId; } }

        internal long? OwnerId
        { get { return ownerId; } }

        internal long? StartDay
        { get { return startDay; } }

        internal long? EndDay
        { get { return endDay; } }

        internal long? Rank
        { get { return rank; } }

        internal long? Score
        { get { return score; } }

        internal long? Weight
        { get { return weight; } }

        internal long? Limit
        { get { return limit; } }

        internal long? Title
        { get { return title; } }

        internal long? Description
        { get { return description; } }

        internal long? Notes
        { get { return notes; } }

        internal static Dictionary<
            long, DetailRecord> LoadAll(
            SqliteDatabase database,
            DbConnection connection,
            DbTransaction transaction = null)
        {
            Dictionary<long,
                DetailRecord> records =
                new Dictionary<long, DetailRecord>();
            // The transaction, null by default, is passed on to CreateCommand together with the
            // connection; this method neither opens nor closes the connection.
            DbCommand command =
                database.CreateCommand(
                @"SELECT `_rowid_`, `ID`, `PreviousID`, `NextID`, `Size`, `ArtistTagID`, `ComposerTagID`, `AlbumTagID`, `YearInt`, `EnumFileTypeInt`, `EnumFileFormatInt`, `FileNameTagID`, `TrackNameTagID` FROM `MED` ORDER BY `_rowid_` ASC",
                connection, transaction);
            try
            {
                using DbDataReader reader =
                    command.ExecuteReader();
                // Each ordinal is looked up once by column name, so the loop reads by index. The
                // fields do not follow the column names: parentId comes from ID, ownerId from
                // PreviousID, startDay from Size, endDay from ArtistTagID, rank from
                // ComposerTagID, score from AlbumTagID, weight from YearInt and limit from
                // EnumFileTypeInt.
                int idOrdinal = reader.GetOrdinal("rowid");
                int parentIdOrdinal = reader.GetOrdinal("ID");
                int ownerIdOrdinal = reader.GetOrdinal("PreviousID");
                int startDayOrdinal = reader.GetOrdinal("Size");
                int endDayOrdinal = reader.GetOrdinal("ArtistTagID");
                int rankOrdinal = reader.GetOrdinal("ComposerTagID");
                int scoreOrdinal = reader.GetOrdinal("AlbumTagID");
                int weightOrdinal = reader.GetOrdinal("YearInt");
                int limitOrdinal = reader.GetOrdinal("EnumFileTypeInt");
                int titleOrdinal = reader.GetOrdinal("EnumFileFormatInt");
                int descriptionOrdinal = reader.GetOrdinal("FileNameTagID");
                int notesOrdinal = reader.GetOrdinal("TrackNameTagID");
                while (reader.Read())
                {
                    DetailRecord record =
                        new DetailRecord();
                    // The >= 0 guard leaves a field at its default when an ordinal is negative.
                    // This plain cast needs a boxed long and throws InvalidCastException for any
                    // other value, DBNull included.
                    if (idOrdinal >= 0)
                        record.id =
                            (long)reader.GetValue(
                                idOrdinal);
                    // `as long?` yields null for DBNull or for any value that is not a boxed long,
                    // so an empty or non-integer cell becomes null instead of raising an error.
                    if (parentIdOrdinal >= 0)
                        record.parentId =
                            reader.GetValue(
                                parentIdOrdinal) as long?;
                    if (ownerIdOrdinal >= 0)
                        record.ownerId =
                            reader.GetValue(
                                ownerIdOrdinal) as long?;
                    if (startDayOrdinal >= 0)
                        record.startDay =
                            reader.GetValue(
                                startDayOrdinal) as long?;
                    if (endDayOrdinal >= 0)
                        record.endDay =
                            reader.GetValue(
                                endDayOrdinal) as long?;
                    if (rankOrdinal >= 0)
                        record.rank =
                            reader.GetValue(
                                rankOrdinal) as long?;
                    if (scoreOrdinal >= 0)
                        record.score =
                            reader.GetValue(
                                scoreOrdinal) as long?;
                    if (weightOrdinal >= 0)
                        record.weight =
                            reader.GetValue(
                                weightOrdinal) as long?;
                    if (limitOrdinal >= 0)
                        record.limit =
                            reader.GetValue(
                                limitOrdinal) as long?;
                    // The three fields declared first are read last, from EnumFileFormatInt,
                    // FileNameTagID and TrackNameTagID, in that order.
                    if (titleOrdinal >= 0)
                        record.title =
                            reader.GetValue(
                                titleOrdinal) as long?;
                    if (descriptionOrdinal >= 0)
                        record.description =
                            reader.GetValue(
                                descriptionOrdinal) as long?;
                    if (notesOrdinal >= 0)
                        record.notes =
                            reader.GetValue(
                                notesOrdinal) as long?;
                    // Dictionary.Add throws ArgumentException on a repeated key, which ends the
                    // load. With a negative id ordinal, every record keeps id 0, so the second row
                    // would throw.
                    records.Add(record.id,
                        record);
                }
            }
            finally
            {
                // The using declaration has already disposed the reader when control leaves the
                // try block; the command is disposed here even when reading throws.
                if (command != null)
                    command.Dispose();
            }
            // An empty table gives an empty dictionary, never null.
            return records;
        }
    }
}
