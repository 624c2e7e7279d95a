using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
    sealed class CodeLabel
    {
        string code;
        string label;
        internal string Code { get { return code; } }
        internal string Label { get { return label; } }

        internal static Dictionary<string, CodeLabel> LoadAll(
            ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
            var result = new Dictionary<string, CodeLabel>();
            var command = commandFactory.CreateCommand(@"SELECT * FROM [file_tableft]", connection, transaction);
            try {
                using var reader = command.ExecuteReader();
                var codeOrdinal = reader.GetOrdinal(@"dbpath");
                var labelOrdinal = reader.GetOrdinal(@"artpath");
                while (reader.Read()) {
                    var item = new CodeLabel();
                    if (codeOrdinal >= 0)
                        item.code = reader.IsDBNull(codeOrdinal) ? null : reader.GetValue(codeOrdinal) as string;
                    if (labelOrdinal >= 0)
                        item.label = reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string;
                    // A repeated dbpath overwrites the earlier row, so the last row read wins.
                    result[item.code] = item;
                }
            } finally { if (command != null) command.Dispose(); }
            return result;
        }
    }
}
