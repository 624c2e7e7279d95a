/*
 * Holds a SQLite file path and hands out opened connections and commands bound to a connection
 * and, optionally, a transaction.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace App.Media
{
    internal sealed class SqliteDatabase
    {
        private string fullPath;

        internal SqliteDatabase(string fullPath)
        {
            this.fullPath = fullPath;
        }

        /// <summary>
        /// Any failure creating or opening is swallowed: the partly built connection is disposed
        /// and null returned, so callers must check for null.
        /// </summary>
        internal DbConnection OpenConnection()
        {
            SQLiteConnection connection = null;
            try
            {
                connection = new SQLiteConnection("Data Source=" + this.fullPath);
                connection.Open();
                return connection;
            }
            catch
            {
                if (connection != null)
                    connection.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Both arguments are cast to their SQLite types; a null transaction casts to null, so no
        /// transaction is attached.
        /// </summary>
        internal DbCommand CreateCommand(string cmdText, DbConnection dbConnection, DbTransaction dbTrans = null) {
            return new SQLiteCommand(cmdText, (SQLiteConnection)dbConnection, (SQLiteTransaction)dbTrans);
        }
    }
}
