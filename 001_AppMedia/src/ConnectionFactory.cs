/*
 * Opens SQLite connections to the data source fixed at construction and builds SQLite commands
 * that the record loaders run.
 */
using System.Data.SQLite;
using System.IO;

using TagLib;

namespace App.Media {
    sealed class ConnectionFactory {
        string dataSource;
        internal ConnectionFactory(string dataSource) {
            this.dataSource = dataSource;
        }
        internal System.Data.Common.DbConnection OpenConnection() {
            System.Data.SQLite.SQLiteConnection connection = null;
            try {
                // The text looked up in StringTable is prefixed to the stored data source to form
                // the connection string.
                connection = new SQLiteConnection(string.Concat(StringTable.Get(9518), dataSource));
                connection.Open();
            } catch {
                if (connection != null)
                    connection.Dispose();
                connection = null;
            }
            return connection;
        }

        /// <summary>
        /// The casts throw InvalidCastException unless the arguments are SQLite objects; a null
        /// transaction stays null. The caller owns the returned command and must dispose it.
        /// </summary>
        internal System.Data.Common.DbCommand CreateCommand(string sql, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Data.SQLite.SQLiteCommand command = new SQLiteCommand(sql, (System.Data.SQLite.SQLiteConnection)connection, (System.Data.SQLite.SQLiteTransaction)transaction);
            return command;
        }
    }
}
