/*
 * Reads a table into LinkRecord objects keyed by id, each with an optional numeric timestamp and a
 * label. LoadAll fills the fields and disposes its command even when reading fails.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace App.Media {
	sealed class LinkRecord {
		long id;
		string label;
		/// <summary>
		/// Stays null when the column is skipped or the cell is NULL. The value is kept as stored,
		/// with no conversion to a date.
		/// </summary>
		long? timestamp = null;
		public LinkRecord() {
		}
		internal long Id {
			get {
				return id;
			}
		}
		internal long? Timestamp {
			get {
				return timestamp;
			}
		}
		internal string Label {
			get {
				return label;
			}
		}
		internal static Dictionary<long, LinkRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, LinkRecord> result = new Dictionary<long, LinkRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(9988), connection, transaction);
			try {
				using DbDataReader reader = command.ExecuteReader();
				int idIndex = reader.GetOrdinal(StringTable.Get(10029));
				int timestampIndex = reader.GetOrdinal(StringTable.Get(10046));
				int labelIndex = reader.GetOrdinal(StringTable.Get(10063));
				while (reader.Read()) {
					LinkRecord link = new LinkRecord();
					if (idIndex >= 0) {
						// The id must be a non-null long, and anything else throws during
						// unboxing.
						link.id = (long)reader.GetValue(idIndex);
					}
					if (timestampIndex >= 0) {
						link.timestamp = !reader.IsDBNull(timestampIndex) ? reader.GetValue(timestampIndex) as long? : null;
					}
					if (labelIndex >= 0) {
						link.label = !reader.IsDBNull(labelIndex) ? reader.GetValue(labelIndex) as string : null;
					}
					// Keys must be unique, or Add throws ArgumentException.
					result.Add(link.id, link);
				}
			} finally {
				if (command != null) {
					command.Dispose();
				}
			}
			return result;
		}
	}
}
