/*
 * Loads each SmartPlaylist row into a read-only record keyed by its DateCreated value, using the
 * caller's connection and optional transaction. Column ordinals are looked up by name once, then
 * every row is copied field by field. The command is disposed in a finally block after the
 * reader's using scope ends, so neither is left open when a read throws.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Media
{
	internal sealed class SmartPlaylistRecord
	{
		private long contentId;

		/// <summary>
		/// Starts as an empty string, but a NULL Name column overwrites it with null, so readers
		/// still need a null check.
		/// </summary>
		private string summary = "";

		private string title;

		private byte[] payload;

		private long createdTicks;

		private long modifiedTicks;

		internal long ContentId
		{
			get
			{
				return this.contentId;
			}
		}

		internal string Summary
		{
			get
			{
				return this.summary;
			}
		}

		internal string Title
		{
			get
			{
				return this.title;
			}
		}

		internal byte[] Payload
		{
			get
			{
				return this.payload;
			}
		}

		internal long CreatedTicks
		{
			get
			{
				return this.createdTicks;
			}
		}

		internal long ModifiedTicks
		{
			get
			{
				return this.modifiedTicks;
			}
		}

		internal static Dictionary<long, SmartPlaylistRecord> LoadAll(ConnectionFactory CommandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, SmartPlaylistRecord> dictionary = new Dictionary<long, SmartPlaylistRecord>();
			DbCommand dbCommand = CommandFactory.CreateCommand("SELECT DateCreated, Name, SearchCriteria, ImageData, SecondsPerUpdate, NodeID, RefreshSignMode FROM SmartPlaylist", connection, transaction);
			try
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				// Ordinals are resolved once before the loop, so each row reads by index.
				int dateCreatedOrdinal = dbDataReader.GetOrdinal("DateCreated");
				int nameOrdinal = dbDataReader.GetOrdinal("Name");
				int searchCriteriaOrdinal = dbDataReader.GetOrdinal("SearchCriteria");
				int imageDataOrdinal = dbDataReader.GetOrdinal("ImageData");
				int secondsPerUpdateOrdinal = dbDataReader.GetOrdinal("SecondsPerUpdate");
				int nodeIdOrdinal = dbDataReader.GetOrdinal("NodeID");
				while (dbDataReader.Read())
				{
					SmartPlaylistRecord record = new SmartPlaylistRecord();
					if (dateCreatedOrdinal >= 0)
					{
						record.contentId = (long)dbDataReader.GetValue(dateCreatedOrdinal);
					}
					if (nameOrdinal >= 0)
					{
						// The as string cast yields null for a non-string value rather than
						// throwing.
						record.summary = (dbDataReader.IsDBNull(nameOrdinal) ? null : (dbDataReader.GetValue(nameOrdinal) as string));
					}
					if (searchCriteriaOrdinal >= 0)
					{
						record.title = (dbDataReader.IsDBNull(searchCriteriaOrdinal) ? null : (dbDataReader.GetValue(searchCriteriaOrdinal) as string));
					}
					if (imageDataOrdinal >= 0)
					{
						// This is a binary column, and as byte[] gives null for any value that is
						// not a byte array.
						record.payload = (dbDataReader.IsDBNull(imageDataOrdinal) ? null : (dbDataReader.GetValue(imageDataOrdinal) as byte[]));
					}
					if (secondsPerUpdateOrdinal >= 0)
					{
						// Filled from SecondsPerUpdate here and from NodeID below. Both are
						// unboxed to long, so a NULL in either throws InvalidCastException and
						// aborts the whole load.
						record.createdTicks = (long)dbDataReader.GetValue(secondsPerUpdateOrdinal);
					}
					if (nodeIdOrdinal >= 0)
					{
						record.modifiedTicks = (long)dbDataReader.GetValue(nodeIdOrdinal);
					}
					// A second row with the same DateCreated makes Add throw ArgumentException,
					// and the records already read are lost.
					dictionary.Add(record.contentId, record);
				}
			}
			finally
			{
				if (dbCommand != null)
				{
					dbCommand.Dispose();
				}
			}
			return dictionary;
		}
	}
}
