/*
 * Holds one read-only document row and loads a whole table of them into a dictionary keyed by id.
 * LoadAll is the only code that sets the fields. It runs a query fetched from StringTable through
 * the factory, maps the columns by ordinal and returns every row it read.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace App.Media {
	sealed class DocumentRecord {
		long id;
		string author;
		string location;
		byte[] content;
		long sizeBytes;
		long revision;
		/// <summary>
		/// Title and summary start as empty strings. A database NULL read by LoadAll replaces them
		/// with null, so callers can see either value.
		/// </summary>
		string title = "";
		string summary = "";
		public DocumentRecord() {
		}
		internal long Id {
			get {
				return id;
			}
		}
		internal string Title {
			get {
				return title;
			}
		}
		internal string Author {
			get {
				return author;
			}
		}
		internal string Summary {
			get {
				return summary;
			}
		}
		internal string Location {
			get {
				return location;
			}
		}
		internal byte[] Content {
			get {
				return content;
			}
		}
		internal long SizeBytes {
			get {
				return sizeBytes;
			}
		}
		internal long Revision {
			get {
				return revision;
			}
		}
		internal static Dictionary<long, DocumentRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, DocumentRecord> result = new Dictionary<long, DocumentRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(9697), connection, transaction);
			try {
				using DbDataReader reader = command.ExecuteReader();
				// A negative ordinal makes the loop skip that column, which leaves the field at
				// its initializer.
				int idIndex = reader.GetOrdinal(StringTable.Get(9748));
				int titleIndex = reader.GetOrdinal(StringTable.Get(9779));
				int authorIndex = reader.GetOrdinal(StringTable.Get(9802));
				int summaryIndex = reader.GetOrdinal(StringTable.Get(9835));
				int locationIndex = reader.GetOrdinal(StringTable.Get(9858));
				int contentIndex = reader.GetOrdinal(StringTable.Get(9891));
				int sizeBytesIndex = reader.GetOrdinal(StringTable.Get(9916));
				int revisionIndex = reader.GetOrdinal(StringTable.Get(9941));
				while (reader.Read()) {
					DocumentRecord document = new DocumentRecord();
					if (idIndex >= 0) {
						// Unboxing needs a non-null value stored as long, and a NULL or any other
						// type throws InvalidCastException. The same rule holds for sizeBytes and
						// revision.
						document.id = (long)reader.GetValue(idIndex);
					}
					if (titleIndex >= 0) {
						document.title = !reader.IsDBNull(titleIndex) ? reader.GetValue(titleIndex) as string : null;
					}
					if (authorIndex >= 0) {
						document.author = !reader.IsDBNull(authorIndex) ? reader.GetValue(authorIndex) as string : null;
					}
					if (summaryIndex >= 0) {
						document.summary = !reader.IsDBNull(summaryIndex) ? reader.GetValue(summaryIndex) as string : null;
					}
					if (locationIndex >= 0) {
						document.location = !reader.IsDBNull(locationIndex) ? reader.GetValue(locationIndex) as string : null;
					}
					if (contentIndex >= 0) {
						document.content = !reader.IsDBNull(contentIndex) ? reader.GetValue(contentIndex) as byte[] : null;
					}
					if (sizeBytesIndex >= 0) {
						document.sizeBytes = (long)reader.GetValue(sizeBytesIndex);
					}
					if (revisionIndex >= 0) {
						document.revision = (long)reader.GetValue(revisionIndex);
					}
					// Add throws ArgumentException on a repeated id, which ends the load. If the
					// id column is skipped, every row keys as 0, so any second row throws.
					result.Add(document.id, document);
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
