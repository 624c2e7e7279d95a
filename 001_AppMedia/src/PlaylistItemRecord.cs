/*
 * Reads every PlaylistItem row through a connection and optional transaction that the caller
 * supplies. It builds an in-memory map of read-only records keyed by the long stored in
 * DateCreated.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Media
{
	internal sealed class PlaylistItemRecord
	{
		private long sourceId;

		private long? expiresTicks = null;

		internal long SourceId
		{
			get
			{
				return this.sourceId;
			}
		}

		internal long? ExpiresTicks
		{
			get
			{
				return this.expiresTicks;
			}
		}

		/// <summary>
		/// Runs one query on a connection the caller keeps owning. An empty table returns an empty
		/// dictionary, and duplicate DateCreated values make Add throw ArgumentException.
		/// </summary>
		internal static Dictionary<long, PlaylistItemRecord> LoadAll(ConnectionFactory CommandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, PlaylistItemRecord> dictionary = new Dictionary<long, PlaylistItemRecord>();
			DbCommand dbCommand = CommandFactory.CreateCommand("SELECT DateCreated, PlaylistPosition FROM PlaylistItem", connection, transaction);
			try
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int dateCreatedOrdinal = dbDataReader.GetOrdinal("DateCreated");
				int playlistPositionOrdinal = dbDataReader.GetOrdinal("PlaylistPosition");
				while (dbDataReader.Read())
				{
					PlaylistItemRecord record = new PlaylistItemRecord();
					if (dateCreatedOrdinal >= 0)
					{
						// Unboxes straight to long, so a NULL or non-long DateCreated throws
						// InvalidCastException.
						record.sourceId = (long)dbDataReader.GetValue(dateCreatedOrdinal);
					}
					if (playlistPositionOrdinal >= 0)
					{
						// A value that is not a long, such as a boxed int, becomes null through
						// the as cast instead of throwing.
						record.expiresTicks = (dbDataReader.IsDBNull(playlistPositionOrdinal) ? null : (dbDataReader.GetValue(playlistPositionOrdinal) as long?));
					}
					dictionary.Add(record.sourceId, record);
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
