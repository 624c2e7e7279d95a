/*
 * Loads rows from a database query into read-only record objects and returns them keyed by their
 * id. The static LoadAll creates a command through the given SqliteDatabase, runs it on the
 * supplied connection and optional transaction, and copies each row's columns into the private
 * fields of a new StoredRecord. Callers can only read the values afterwards, through the internal
 * getters. The command and reader are disposed before the dictionary is returned.
 */
using System.Collections.Generic;
using System.Data.Common;

#nullable enable

namespace App
{
	namespace Media
	{
		#region Domain classes
		/// <summary>
		/// Has no setters, so only code inside this class, in practice LoadAll, fills the fields
		/// once per row.
		/// </summary>
		sealed class StoredRecord
		{
			/// <summary>
			/// Not nullable, so it always holds a value and serves as the dictionary key; a record
			/// built with the constructor alone keeps 0 here.
			/// </summary>
			long _id;
			/// <summary>
			/// These nullable fields stay null when their column is absent, holds SQL NULL, or
			/// holds a value of another type, because LoadAll reads them with the as operator.
			/// </summary>
			long? _parentId;
			long? _ownerId;
			long? _size;
			long? _width;
			long? _height;
			long? _depth;
			long? _priority;
			long? _weight;
			long? _offset;
			long? _length;
			long? _checksum;
			long? _timestamp;
			long? _expires;
			double? _ratio;
			string? _title;
			string? _description;
			string? _key;
			byte[]? _payload;
			byte[]? _thumbnail;

            /// <summary>
            /// Leaves every field at its default, so only LoadAll makes a record with data.
            /// </summary>
            public StoredRecord()
			{
			}
			internal long Id { get { return _id; } }
			internal long? ParentId { get { return _parentId; } }
			internal long? OwnerId { get { return _ownerId; } }
			internal long? Size { get { return _size; } }
			internal long? Width { get { return _width; } }
			internal long? Height { get { return _height; } }
			internal long? Depth { get { return _depth; } }
			internal long? Priority { get { return _priority; } }
			internal long? Weight { get { return _weight; } }
			internal long? Offset { get { return _offset; } }
			internal long? Length { get { return _length; } }
			internal long? Checksum { get { return _checksum; } }
			internal long? Timestamp { get { return _timestamp; } }
			internal long? Expires { get { return _expires; } }

			internal double? Ratio { get { return _ratio; } }
			internal string? Title { get { return _title; } }
            internal string? Description { get { return _description; } }
            internal string? Key { get { return _key; } }
            internal byte[]? Payload { get { return _payload; } }
            internal byte[]? Thumbnail { get { return _thumbnail; } }
            /// <summary>
            /// The transaction is optional and is handed to CreateCommand together with the
            /// connection, so the query can run inside a caller's open transaction.
            /// </summary>
            static internal Dictionary<long, StoredRecord> LoadAll(SqliteDatabase daoSupport, DbConnection conn, DbTransaction? trans = null)
			{
				Dictionary<long, StoredRecord> result = new Dictionary<long, StoredRecord>();
				// The SQL text comes from StringTable, and the column names looked up below come
				// from there too, so the query must return columns with those names.
				DbCommand cmd = daoSupport.CreateCommand(StringTable.Get(17258), conn, trans);
				try
				{
					using DbDataReader reader = cmd.ExecuteReader();
					// Ordinals are resolved once before the loop so each row is read by index
					// rather than by name.
					int idIdx = reader.GetOrdinal(StringTable.Get(17339));
					int parentIdIdx = reader.GetOrdinal(StringTable.Get(17348));
					int ownerIdIdx = reader.GetOrdinal(StringTable.Get(17359));
					int sizeIdx = reader.GetOrdinal(StringTable.Get(17370));
					int widthIdx = reader.GetOrdinal(StringTable.Get(17419));
					int heightIdx = reader.GetOrdinal(StringTable.Get(17468));
					int depthIdx = reader.GetOrdinal(StringTable.Get(17517));
					int priorityIdx = reader.GetOrdinal(StringTable.Get(17564));
					int weightIdx = reader.GetOrdinal(StringTable.Get(17607));
					int offsetIdx = reader.GetOrdinal(StringTable.Get(17642));
					int lengthIdx = reader.GetOrdinal(StringTable.Get(17673));
					int checksumIdx = reader.GetOrdinal(StringTable.Get(17714));
					int timestampIdx = reader.GetOrdinal(StringTable.Get(17743));
					int expiresIdx = reader.GetOrdinal(StringTable.Get(17756));
					int ratioIdx = reader.GetOrdinal(StringTable.Get(17775));
					int titleIdx = reader.GetOrdinal(StringTable.Get(17794));
					int descriptionIdx = reader.GetOrdinal(StringTable.Get(17827));
					int keyIdx = reader.GetOrdinal(StringTable.Get(17862));
					int payloadIdx = reader.GetOrdinal(StringTable.Get(17889));
					int thumbnailIdx = reader.GetOrdinal(StringTable.Get(17922));

                    while (reader.Read())
					{
						// Each row gets a fresh object, so records in the result never share
						// state.
						StoredRecord d = new StoredRecord();
						if (idIdx >= 0) // should always be
						{
							// A direct cast, unlike the as reads below, so a NULL or non-long id
							// throws InvalidCastException and ends the load.
							d._id = (long)reader[idIdx];
						}
                        if (parentIdIdx >= 0)
                        {
                            // A SQL NULL comes back as DBNull.Value, which the as operator turns
                            // into null.
                            d._parentId = (reader[parentIdIdx] as long?);
                        }
						if (ownerIdIdx >= 0)
						{
							d._ownerId = (reader[ownerIdIdx] as long?);
						}
                        if (sizeIdx >= 0)
                        {
                            d._size = (reader[sizeIdx] as long?);
                        }
						if (widthIdx >= 0)
						{
							d._width = (reader[widthIdx] as long?);
						}
						if (heightIdx >= 0)
						{
							d._height = (reader[heightIdx] as long?);
						}
						if (depthIdx >= 0)
						{
							d._depth = (reader[depthIdx] as long?);
						}
						if (priorityIdx >= 0)
						{
							d._priority = (reader[priorityIdx] as long?);
						}
						if (weightIdx >= 0)
						{
							d._weight = (reader[weightIdx] as long?);
						}
						if (offsetIdx >= 0)
						{
							d._offset = (reader[offsetIdx] as long?);
						}
						if (lengthIdx >= 0)
						{
							d._length = (reader[lengthIdx] as long?);
						}
						if (checksumIdx >= 0)
						{
							d._checksum = (reader[checksumIdx] as long?);
						}
						if (timestampIdx >= 0)
						{
							d._timestamp = (reader[timestampIdx] as long?);
						}
						if (expiresIdx >= 0)
						{
							d._expires = (reader[expiresIdx] as long?);
						}
                        if (ratioIdx >= 0)
                        {
                            // Only a boxed double becomes a value here; any other type leaves the
                            // ratio null.
                            d._ratio = (reader[ratioIdx] as double?);
                        }
                        if (titleIdx >= 0)
                        {
                            // Text and blob columns follow the same rule: a string or byte array
                            // is kept, anything else becomes null.
                            d._title = reader[titleIdx] as string;
                        }
                        if (descriptionIdx >= 0)
                        {
                            d._description = reader[descriptionIdx] as string;
                        }
                        if (keyIdx >= 0)
                        {
                            d._key = reader[keyIdx] as string;
                        }
                        if (payloadIdx >= 0)
                        {
                            d._payload = reader[payloadIdx] as byte[];
                        }
                        if (thumbnailIdx >= 0)
                        {
                            d._thumbnail = reader[thumbnailIdx] as byte[];
                        }
                        // Dictionary.Add throws on a repeated id, so the query must return unique
                        // ids or the whole load fails.
                        result.Add(d._id, d);
					}
				}
				finally
				{
					// The reader's using declaration disposes it when the try block ends, before
					// this finally disposes the command.
					if (cmd != null)
					{
						cmd.Dispose();
					}
				}
				// With no rows the method returns an empty dictionary, not null.
				return result;
			}

        }
		#endregion
	}
}
