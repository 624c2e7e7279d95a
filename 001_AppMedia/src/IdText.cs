using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    sealed class IdText
    {
        long id;
        string text;
        internal long Id { get { return id; } }
        internal string Text { get { return text; } }

        internal static Dictionary<long, IdText> LoadAll(
            ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
            var result = new Dictionary<long, IdText>();
            var command = commandFactory.CreateCommand(@"SELECT * FROM [album]", connection, transaction);
            try {
                using var reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal(@"id");
                var textOrdinal = reader.GetOrdinal(@"text");
                while (reader.Read()) {
                    var item = new IdText();
                    if (idOrdinal >= 0)
                        item.id = (long)reader.GetValue(idOrdinal);
                    if (textOrdinal >= 0)
                        item.text = reader.IsDBNull(textOrdinal) ? null : reader.GetValue(textOrdinal) as string;
                    // A repeated id overwrites the earlier row, so the last row read wins.
                    result[item.id] = item;
                }
            } finally { if (command != null) command.Dispose(); }
            return result;
        }
    }
}
