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
		/// Defaults differ. If a column is missing, parentId stays null but linkedId and ownerId
		/// stay 0. A NULL value gives null for all three.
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
		/// <summary>
		/// Builds one record per row, keyed by id. A negative ordinal means the column is absent,
		/// and that field keeps its default.
		/// </summary>
		internal static Dictionary<long, ItemRecord2> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null) {
			Dictionary<long, ItemRecord2> result = DefaultHolder40.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(9543), connection, transaction);
			try {
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int idIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9598));
				int parentIdIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9603));
				int linkedIdIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9618));
				int ownerIdIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9657));
				int payloadIndex = OrdinalLookup.Invoke(reader, StringTable.Get(9688));
				while (SharedHolder05.Invoke(reader)) {
					ItemRecord2 item = new ItemRecord2();
					if (idIndex >= 0) {
						// Unboxed directly, so the id must be a non-null 64-bit integer. Without
						// an id column, every row is keyed 0.
						item.id = (long)InstanceHolder071.Invoke(reader, idIndex);
					}
					if (parentIdIndex >= 0) {
						ItemRecord2 target = item;
						// The as-cast turns a value of any other storage type into null, the same
						// as a NULL.
						long? value = !NullChecker.Invoke(reader, parentIdIndex) ? InstanceHolder071.Invoke(reader, parentIdIndex) as long? : null;
						target.parentId = value;
					}
					if (linkedIdIndex >= 0) {
						ItemRecord2 target = item;
						long? value = !NullChecker.Invoke(reader, linkedIdIndex) ? InstanceHolder071.Invoke(reader, linkedIdIndex) as long? : null;
						target.linkedId = value;
					}
					if (ownerIdIndex >= 0) {
						ItemRecord2 target = item;
						long? value = !NullChecker.Invoke(reader, ownerIdIndex) ? InstanceHolder071.Invoke(reader, ownerIdIndex) as long? : null;
						target.ownerId = value;
					}
					if (payloadIndex >= 0) {
						ItemRecord2 target = item;
						byte[] value = !NullChecker.Invoke(reader, payloadIndex) ? InstanceHolder071.Invoke(reader, payloadIndex) as byte[] : null;
						target.payload = value;
					}
					InstanceHolder049.Invoke(result, item.id, item);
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
