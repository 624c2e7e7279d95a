using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Media
{
	/// <summary>
	/// Holds one row of the Playlist query. The nullable tick fields stay null when their column is
	/// absent or null.
	/// </summary>
	internal sealed class VersionRecord
	{
		private long versionId;

		private long? publishedTicks = null;

		private string label;

		private long? retiredTicks = null;

		private long? archivedTicks = null;

		private string note;

		private byte[] signature;

		private byte[] checksum;

		internal long VersionId
		{
			get
			{
				return this.versionId;
			}
		}

		internal long? PublishedTicks
		{
			get
			{
				return this.publishedTicks;
			}
		}

		internal string Label
		{
			get
			{
				return this.label;
			}
		}

		internal long? RetiredTicks
		{
			get
			{
				return this.retiredTicks;
			}
		}

		internal long? ArchivedTicks
		{
			get
			{
				return this.archivedTicks;
			}
		}

		internal string Note
		{
			get
			{
				return this.note;
			}
		}

		internal byte[] Signature
		{
			get
			{
				return this.signature;
			}
		}

		internal byte[] Checksum
		{
			get
			{
				return this.checksum;
			}
		}

		/// <summary>
		/// Reads every Playlist row into a dictionary keyed by the DateCreated value. Duplicate
		/// keys make Add throw, and the finally block disposes the command in either case.
		/// </summary>
		internal static Dictionary<long, VersionRecord> LoadAll(ConnectionFactory CommandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, VersionRecord> dictionary = new Dictionary<long, VersionRecord>();
			DbCommand dbCommand = CommandFactory.CreateCommand("SELECT DateCreated, DateLastAccessed, Name, DateLastOutput, DateLastManualUpdate, FileName, ImageData, SearchCriteria FROM Playlist", connection, transaction);
			try
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int num = dbDataReader.GetOrdinal("DateCreated");
				int num2 = dbDataReader.GetOrdinal("DateLastAccessed");
				int num3 = dbDataReader.GetOrdinal("Name");
				int num4 = dbDataReader.GetOrdinal("DateLastOutput");
				int num5 = dbDataReader.GetOrdinal("DateLastManualUpdate");
				int num6 = dbDataReader.GetOrdinal("FileName");
				int num7 = dbDataReader.GetOrdinal("ImageData");
				int num8 = dbDataReader.GetOrdinal("SearchCriteria");
				while (dbDataReader.Read())
				{
					VersionRecord record = new VersionRecord();
					if (num >= 0)
					{
						// Only the key column is unboxed directly, so a null or non-Int64 value
						// here throws; the other columns accept nulls.
						record.versionId = (long)dbDataReader.GetValue(num);
					}
					if (num2 >= 0)
					{
						// The as-cast also gives null when the stored value is not an Int64, so a
						// value of the wrong type reads as missing instead of failing.
						record.publishedTicks = (dbDataReader.IsDBNull(num2) ? null : (dbDataReader.GetValue(num2) as long?));
					}
					if (num3 >= 0)
					{
						record.label = (dbDataReader.IsDBNull(num3) ? null : (dbDataReader.GetValue(num3) as string));
					}
					if (num4 >= 0)
					{
						record.retiredTicks = (dbDataReader.IsDBNull(num4) ? null : (dbDataReader.GetValue(num4) as long?));
					}
					if (num5 >= 0)
					{
						record.archivedTicks = (dbDataReader.IsDBNull(num5) ? null : (dbDataReader.GetValue(num5) as long?));
					}
					if (num6 >= 0)
					{
						record.note = (dbDataReader.IsDBNull(num6) ? null : (dbDataReader.GetValue(num6) as string));
					}
					if (num7 >= 0)
					{
						record.signature = (dbDataReader.IsDBNull(num7) ? null : (dbDataReader.GetValue(num7) as byte[]));
					}
					if (num8 >= 0)
					{
						record.checksum = (dbDataReader.IsDBNull(num8) ? null : (dbDataReader.GetValue(num8) as byte[]));
					}
					dictionary.Add(record.versionId, record);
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
