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
		/// <summary>
		/// Loads every row keyed by id. A missing name column leaves every name null, and a missing
		/// id column keys every row 0.
		/// </summary>
		internal static Dictionary<long, TagRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, TagRecord> result = TagMapFactory.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(10076), connection, transaction);
			try {
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int idIndex = OrdinalLookup.Invoke(reader, StringTable.Get(10131));
				int nameIndex = OrdinalLookup.Invoke(reader, StringTable.Get(10164));
				while (SharedHolder05.Invoke(reader)) {
					TagRecord tag = new TagRecord();
					if (idIndex >= 0) {
						// Unboxed directly, so the id must be a non-null integer.
						tag.id = (long)InstanceHolder071.Invoke(reader, idIndex);
					}
					if (nameIndex >= 0) {
						TagRecord target = tag;
						// NULL values and values that are not text both give null.
						string value = !NullChecker.Invoke(reader, nameIndex) ? InstanceHolder071.Invoke(reader, nameIndex) as string : null;
						target.name = value;
					}
					SharedHolder101.Invoke(result, tag.id, tag);
				}
			} finally {
				if (command != null) {
					CommandDisposer.Invoke(command);
				}
			}
			return result;
		}
	}
}
