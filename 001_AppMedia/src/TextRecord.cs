using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
	internal sealed class TextRecord
	{
		internal long Identifier
		{
			get
			{
				return this.identifier;
			}
		}

		internal string Text
		{
			get
			{
				return this.text;
			}
		}

		/// <summary>
		/// Loads every text row keyed by Identifier, which is read from a different column than
		/// RecordKey in the other loaders.
		/// </summary>
		internal static Dictionary<long, TextRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, TextRecord> records = new Dictionary<long, TextRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(12066), connection, transaction);
			try
			{
				using DbDataReader reader = command.ExecuteReader();
				int identifierOrdinal = reader.GetOrdinal(StringTable.Get(11568));
				int textOrdinal = reader.GetOrdinal(StringTable.Get(12111));
				while (reader.Read())
				{
					TextRecord record = new TextRecord();
					if (identifierOrdinal >= 0)
					{
						record.identifier = (long)reader.GetValue(identifierOrdinal);
					}
					if (textOrdinal >= 0)
					{
						// A NULL, or a value that is not a string, gives null text.
						record.text = ((!reader.IsDBNull(textOrdinal)) ? (reader.GetValue(textOrdinal) as string) : null);
					}
					records.Add(record.identifier, record);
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

		private long identifier;

		private string text;
	}
}
