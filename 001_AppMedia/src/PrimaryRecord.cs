/*
 * Reads every row of the ALB table into PrimaryRecord objects keyed by row id, in ascending row id
 * order, through a command on the caller's connection and optional transaction. Ordinals are
 * resolved once, then each row's values are copied into private fields that the getters return
 * unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace App.Media
{
    internal sealed class PrimaryRecord
    {
        private long id;
        private long? name;

        private long? parentId = null;

        private long? ownerId = null;

        internal long Id
        { get { return id; } }

        internal long? ParentId
        { get { return parentId; } }

        internal long? OwnerId
        { get { return ownerId; } }

        internal long? Name
        { get { return name; } }

        internal static Dictionary<
            long, PrimaryRecord> LoadAll(
            SqliteDatabase database,
            DbConnection connection,
            DbTransaction transaction = null)
        {
            Dictionary<long,
                PrimaryRecord> records =
                new Dictionary<long, PrimaryRecord>();
            DbCommand command =
                database.CreateCommand(
                @"SELECT `_rowid_`, `ID`, `PreviousID`, `NextID`, `AlbumArtBlob` FROM `ALB` ORDER BY `_rowid_` ASC",
                connection, transaction);
            try
            {
                using DbDataReader reader =
                    command.ExecuteReader();
                // parentId comes from the ID column, ownerId from PreviousID and name from NextID;
                // a negative ordinal leaves its field at the default.
                int idOrdinal = reader.GetOrdinal("rowid");
                int parentIdOrdinal = reader.GetOrdinal("ID");
                int ownerIdOrdinal = reader.GetOrdinal("PreviousID");
                int nameOrdinal = reader.GetOrdinal("NextID");
                while (reader.Read())
                {
                    PrimaryRecord record =
                        new PrimaryRecord();
                    // The cast throws InvalidCastException unless the value is a boxed long, while
                    // the other columns use `as long?` and turn DBNull or any other type into
                    // null.
                    if (idOrdinal >= 0)
                        record.id =
                            (long)reader.GetValue(
                                idOrdinal);
                    if (parentIdOrdinal >= 0)
                        record.parentId =
                            reader.GetValue(
                                parentIdOrdinal) as long?;
                    if (ownerIdOrdinal >= 0)
                        record.ownerId =
                            reader.GetValue(
                                ownerIdOrdinal) as long?;
                    if (nameOrdinal >= 0)
                        record.name =
                            reader.GetValue(
                                nameOrdinal) as long?;
                    // A repeated id makes Add throw ArgumentException, which ends the load after
                    // the finally block disposes the command.
                    records.Add(record.id,
                        record);
                }
            }
            finally
            {
                // By this point the reader's using declaration has disposed it; this block also
                // runs when reading throws.
                if (command != null)
                    command.Dispose();
            }
            return records;
        }
    }
}
