/*
 * Loads every row of an item table into ItemRecord2 objects keyed by id. Each object carries a
 * byte payload and three nullable long values. The fields are set only inside LoadAll, which reads
 * the columns by ordinal and disposes its command in a finally block.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace App.Media {
	sealed class ItemRecord2 {
		long id;
		byte[] payload;
		/// <summary>
		/// parentId defaults to null, while linkedId and ownerId default to 0. These defaults
		/// survive only when their column is skipped, because a NULL cell always becomes null.
		/// </summary>
		long? parentId = null;
		long? linkedId = 0;
		long? ownerId = 0;
		public ItemRecord2() {
		}
		internal long Id {
			get {
				return id;
			}
		}
		internal long? ParentId {
			get {
				return parentId;
			}
		}
		internal long? LinkedId {
			get {
				return linkedId;
			}
		}
		internal long? OwnerId {
			get {
				return ownerId;
			}
		}
		internal byte[] Payload {
			get {
				return payload;
			}
		}
		internal static Dictionary<long, ItemRecord2> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, ItemRecord2> result = new Dictionary<long, ItemRecord2>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(9543), connection, transaction);
			try {
				using DbDataReader reader = command.ExecuteReader();
				int idIndex = reader.GetOrdinal(StringTable.Get(9598));
				int parentIdIndex = reader.GetOrdinal(StringTable.Get(9603));
				int linkedIdIndex = reader.GetOrdinal(StringTable.Get(9618));
				int ownerIdIndex = reader.GetOrdinal(StringTable.Get(9657));
				int payloadIndex = reader.GetOrdinal(StringTable.Get(9688));
				while (reader.Read()) {
					ItemRecord2 item = new ItemRecord2();
					if (idIndex >= 0) {
						item.id = (long)reader.GetValue(idIndex);
					}
					if (parentIdIndex >= 0) {
						// The as long? cast gives null for any value that is not a boxed long,
						// such as a boxed int. So a non-NULL value of another type also ends up as
						// null.
						item.parentId = !reader.IsDBNull(parentIdIndex) ? reader.GetValue(parentIdIndex) as long? : null;
					}
					if (linkedIdIndex >= 0) {
						item.linkedId = !reader.IsDBNull(linkedIdIndex) ? reader.GetValue(linkedIdIndex) as long? : null;
					}
					if (ownerIdIndex >= 0) {
						item.ownerId = !reader.IsDBNull(ownerIdIndex) ? reader.GetValue(ownerIdIndex) as long? : null;
					}
					if (payloadIndex >= 0) {
						item.payload = !reader.IsDBNull(payloadIndex) ? reader.GetValue(payloadIndex) as byte[] : null;
					}
					// A duplicate id makes Add throw, and the partly filled dictionary is lost.
					result.Add(item.id, item);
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
