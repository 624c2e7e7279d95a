using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Media
{
	/// <summary>
	/// Holds one row of the SmartPlaylist query; fields are set only inside LoadAll.
	/// </summary>
	internal sealed class SmartPlaylistRecord
	{
		private long contentId;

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

		/// <summary>
		/// Reads every SmartPlaylist row into a dictionary keyed by the DateCreated value. An empty
		/// table gives an empty dictionary, and two rows with the same key make Add throw, so
		/// nothing is returned.
		/// </summary>
		internal static Dictionary<long, SmartPlaylistRecord> LoadAll(ConnectionFactory CommandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, SmartPlaylistRecord> dictionary = new Dictionary<long, SmartPlaylistRecord>();
			DbCommand dbCommand = CommandFactory.CreateCommand("SELECT DateCreated, Name, SearchCriteria, ImageData, SecondsPerUpdate, NodeID, RefreshSignMode FROM SmartPlaylist", connection, transaction);
			try
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int num = dbDataReader.GetOrdinal("DateCreated");
				int num2 = dbDataReader.GetOrdinal("Name");
				int num3 = dbDataReader.GetOrdinal("SearchCriteria");
				int num4 = dbDataReader.GetOrdinal("ImageData");
				int num5 = dbDataReader.GetOrdinal("SecondsPerUpdate");
				int num6 = dbDataReader.GetOrdinal("NodeID");
				while (dbDataReader.Read())
				{
					SmartPlaylistRecord record = new SmartPlaylistRecord();
					if (num >= 0)
					{
						// Unboxing needs an Int64 here, so a null or a value of another type
						// throws InvalidCastException.
						record.contentId = (long)dbDataReader.GetValue(num);
					}
					if (num2 >= 0)
					{
						// Summary keeps its empty-string default only when the column is absent; a
						// database null sets it to null.
						record.summary = (dbDataReader.IsDBNull(num2) ? null : (dbDataReader.GetValue(num2) as string));
					}
					if (num3 >= 0)
					{
						record.title = (dbDataReader.IsDBNull(num3) ? null : (dbDataReader.GetValue(num3) as string));
					}
					if (num4 >= 0)
					{
						record.payload = (dbDataReader.IsDBNull(num4) ? null : (dbDataReader.GetValue(num4) as byte[]));
					}
					if (num5 >= 0)
					{
						record.createdTicks = (long)dbDataReader.GetValue(num5);
					}
					if (num6 >= 0)
					{
						record.modifiedTicks = (long)dbDataReader.GetValue(num6);
					}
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
