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
		/// Empty only when the column is missing; a NULL value sets null, so readers must handle
		/// both cases.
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
		/// <summary>
		/// Absent columns keep their defaults. NULL values and values of another type become null.
		/// </summary>
		internal static Dictionary<long, DocumentRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, DocumentRecord> result = SingletonHolder153.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(9697), connection, transaction);
			try {
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int idIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9748));
				int titleIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9779));
				int authorIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9802));
				int summaryIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9835));
				int locationIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9858));
				int contentIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9891));
				int sizeBytesIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9916));
				int revisionIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9941));
				while (SharedHolder05.Invoke(reader)) {
					DocumentRecord document = new DocumentRecord();
					if (idIndex >= 0) {
						// Unboxed directly, so the id must be a non-null integer. Without an id
						// column, every row is keyed 0.
						document.id = (long)InstanceHolder071.Invoke(reader, idIndex);
					}
					if (titleIndex >= 0) {
						DocumentRecord target = document;
						// A value that is not text reads as null through the as-cast.
						string value = !NullChecker.Invoke(reader, titleIndex) ? InstanceHolder071.Invoke(reader, titleIndex) as string : null;
						target.title = value;
					}
					if (authorIndex >= 0) {
						DocumentRecord target = document;
						string value = !NullChecker.Invoke(reader, authorIndex) ? InstanceHolder071.Invoke(reader, authorIndex) as string : null;
						target.author = value;
					}
					if (summaryIndex >= 0) {
						DocumentRecord target = document;
						string value = !NullChecker.Invoke(reader, summaryIndex) ? InstanceHolder071.Invoke(reader, summaryIndex) as string : null;
						target.summary = value;
					}
					if (locationIndex >= 0) {
						DocumentRecord target = document;
						string value = !NullChecker.Invoke(reader, locationIndex) ? InstanceHolder071.Invoke(reader, locationIndex) as string : null;
						target.location = value;
					}
					// Content and sizeBytes are read separately; nothing here ties sizeBytes to
					// the blob's length.
					if (contentIndex >= 0) {
						DocumentRecord target = document;
						byte[] value = !NullChecker.Invoke(reader, contentIndex) ? InstanceHolder071.Invoke(reader, contentIndex) as byte[] : null;
						target.content = value;
					}
					if (sizeBytesIndex >= 0) {
						// sizeBytes and revision are unboxed without a null check. When present,
						// these columns must hold non-null integers.
						document.sizeBytes = (long)InstanceHolder071.Invoke(reader, sizeBytesIndex);
					}
					if (revisionIndex >= 0) {
						document.revision = (long)InstanceHolder071.Invoke(reader, revisionIndex);
					}
					SharedHolder147.Invoke(result, document.id, document);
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
