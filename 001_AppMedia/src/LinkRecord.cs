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
		/// Stays null both when the column is missing and when the stored value is NULL.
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
		/// <summary>
		/// Absent columns keep their defaults, and NULL values or values of another type become
		/// null. The id is unboxed directly and must be a non-null integer.
		/// </summary>
		internal static Dictionary<long, LinkRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, LinkRecord> result = LinkMapFactory.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(9988), connection, transaction);
			try {
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int idIndex = OrdinalLookup.Invoke(reader, StringTable.Get(10029));
				int timestampIndex = OrdinalLookup.Invoke(reader, StringTable.Get(10046));
				int labelIndex = OrdinalLookup.Invoke(reader, StringTable.Get(10063));
				while (SharedHolder05.Invoke(reader)) {
					LinkRecord link = new LinkRecord();
					if (idIndex >= 0) {
						link.id = (long)InstanceHolder071.Invoke(reader, idIndex);
					}
					if (timestampIndex >= 0) {
						LinkRecord target = link;
						// A timestamp stored as text or real reads as null rather than raising an
						// error.
						long? value = !NullChecker.Invoke(reader, timestampIndex) ? InstanceHolder071.Invoke(reader, timestampIndex) as long? : null;
						target.timestamp = value;
					}
					if (labelIndex >= 0) {
						LinkRecord target = link;
						string value = !NullChecker.Invoke(reader, labelIndex) ? InstanceHolder071.Invoke(reader, labelIndex) as string : null;
						target.label = value;
					}
					SharedHolder127.Invoke(result, link.id, link);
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
