/*
 * Reads every row of the Playlist table into a dictionary of read-only VersionRecord objects keyed
 * by the long in DateCreated. It works through a connection and optional transaction that the
 * caller supplies and keeps owning. All eight column ordinals are resolved once, then each row is
 * copied: the key is unboxed directly, while the three nullable long fields, two strings and two
 * byte arrays map a database NULL to null. Nothing is cached between calls, and each call issues a
 * fresh query.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Media
{
	internal sealed class VersionRecord
	{
		private long versionId;

		/// <summary>
		/// The three nullable tick fields stay null both for a NULL column and for a value the as
		/// long? cast cannot unbox, such as an int.
		/// </summary>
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
		/// An empty table yields an empty dictionary. If the query or any row fails, the exception
		/// escapes after the finally block disposes the command.
		/// </summary>
		internal static Dictionary<long, VersionRecord> LoadAll(ConnectionFactory CommandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, VersionRecord> dictionary = new Dictionary<long, VersionRecord>();
			DbCommand dbCommand = CommandFactory.CreateCommand("SELECT DateCreated, DateLastAccessed, Name, DateLastOutput, DateLastManualUpdate, FileName, ImageData, SearchCriteria FROM Playlist", connection, transaction);
			try
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int dateCreatedOrdinal = dbDataReader.GetOrdinal("DateCreated");
				int dateLastAccessedOrdinal = dbDataReader.GetOrdinal("DateLastAccessed");
				int nameOrdinal = dbDataReader.GetOrdinal("Name");
				int dateLastOutputOrdinal = dbDataReader.GetOrdinal("DateLastOutput");
				int dateLastManualUpdateOrdinal = dbDataReader.GetOrdinal("DateLastManualUpdate");
				int fileNameOrdinal = dbDataReader.GetOrdinal("FileName");
				int imageDataOrdinal = dbDataReader.GetOrdinal("ImageData");
				int searchCriteriaOrdinal = dbDataReader.GetOrdinal("SearchCriteria");
				while (dbDataReader.Read())
				{
					VersionRecord record = new VersionRecord();
					if (dateCreatedOrdinal >= 0)
					{
						// Only the key column is read without an IsDBNull check, so a NULL here
						// throws InvalidCastException.
						record.versionId = (long)dbDataReader.GetValue(dateCreatedOrdinal);
					}
					if (dateLastAccessedOrdinal >= 0)
					{
						record.publishedTicks = (dbDataReader.IsDBNull(dateLastAccessedOrdinal) ? null : (dbDataReader.GetValue(dateLastAccessedOrdinal) as long?));
					}
					if (nameOrdinal >= 0)
					{
						record.label = (dbDataReader.IsDBNull(nameOrdinal) ? null : (dbDataReader.GetValue(nameOrdinal) as string));
					}
					if (dateLastOutputOrdinal >= 0)
					{
						record.retiredTicks = (dbDataReader.IsDBNull(dateLastOutputOrdinal) ? null : (dbDataReader.GetValue(dateLastOutputOrdinal) as long?));
					}
					if (dateLastManualUpdateOrdinal >= 0)
					{
						record.archivedTicks = (dbDataReader.IsDBNull(dateLastManualUpdateOrdinal) ? null : (dbDataReader.GetValue(dateLastManualUpdateOrdinal) as long?));
					}
					if (fileNameOrdinal >= 0)
					{
						record.note = (dbDataReader.IsDBNull(fileNameOrdinal) ? null : (dbDataReader.GetValue(fileNameOrdinal) as string));
					}
					if (imageDataOrdinal >= 0)
					{
						// ImageData lands in signature and SearchCriteria in checksum. Each is
						// left null if the stored value is not a byte array.
						record.signature = (dbDataReader.IsDBNull(imageDataOrdinal) ? null : (dbDataReader.GetValue(imageDataOrdinal) as byte[]));
					}
					if (searchCriteriaOrdinal >= 0)
					{
						record.checksum = (dbDataReader.IsDBNull(searchCriteriaOrdinal) ? null : (dbDataReader.GetValue(searchCriteriaOrdinal) as byte[]));
					}
					// Duplicate DateCreated values make Add throw ArgumentException.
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
