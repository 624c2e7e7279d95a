using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
	internal sealed class BinaryRecord
	{
		internal long RecordKey
		{
			get
			{
				return this.recordKey;
			}
		}

		internal byte[] Payload
		{
			get
			{
				return this.payload;
			}
		}

		/// <summary>
		/// Loads every payload row keyed by RecordKey; an empty result gives an empty dictionary.
		/// </summary>
		internal static Dictionary<long, BinaryRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, BinaryRecord> records = new Dictionary<long, BinaryRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(11998), connection, transaction);
			try
			{
				using DbDataReader reader = command.ExecuteReader();
				int recordKeyOrdinal = reader.GetOrdinal(StringTable.Get(10029));
				int payloadOrdinal = reader.GetOrdinal(StringTable.Get(12041));
				while (reader.Read())
				{
					BinaryRecord record = new BinaryRecord();
					if (recordKeyOrdinal >= 0)
					{
						record.recordKey = (long)reader.GetValue(recordKeyOrdinal);
					}
					if (payloadOrdinal >= 0)
					{
						// A NULL payload, or a value that is not a byte array, is stored as null.
						record.payload = ((!reader.IsDBNull(payloadOrdinal)) ? (reader.GetValue(payloadOrdinal) as byte[]) : null);
					}
					records.Add(record.recordKey, record);
				}
			}
			finally
			{
				if (command != null)
				{
					command.Dispose();
				}
			}
			return records;
		}

		private long recordKey;

		private byte[] payload;
	}
}
