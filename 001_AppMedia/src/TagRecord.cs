/*
 * Loads a table of named tags into a dictionary that maps each id to its TagRecord. The name is
 * the only value kept besides the id.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace App.Media {
	sealed class TagRecord {
		long id;
		string name;
		public TagRecord() {
		}
		internal long Id {
			get {
				return id;
			}
		}
		internal string Name {
			get {
				return name;
			}
		}
		internal static Dictionary<long, TagRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, TagRecord> result = new Dictionary<long, TagRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(10076), connection, transaction);
			try {
				using DbDataReader reader = command.ExecuteReader();
				int idIndex = reader.GetOrdinal(StringTable.Get(10131));
				int nameIndex = reader.GetOrdinal(StringTable.Get(10164));
				// An empty result gives an empty dictionary, not null.
				while (reader.Read()) {
					TagRecord tag = new TagRecord();
					if (idIndex >= 0) {
						tag.id = (long)reader.GetValue(idIndex);
					}
					if (nameIndex >= 0) {
						// A NULL name, or a value that is not a string, is stored as null.
						tag.name = !reader.IsDBNull(nameIndex) ? reader.GetValue(nameIndex) as string : null;
					}
					result.Add(tag.id, tag);
				}
			} finally {
				// Disposal runs in finally, so the command is released even if reading or Add
				// throws.
				if (command != null) {
					command.Dispose();
				}
			}
			return result;
		}
	}
}
