/*
 * Loads every row of one database query into memory as read-only records, keyed by each row's
 * record key. LoadAll builds the command through the given factory, resolves each column's ordinal
 * once by name, then fills one DetailedRecord per row. Callers read the values through get-only
 * properties, since the fields are assigned only by LoadAll. The caller supplies and keeps the
 * connection and optional transaction; LoadAll opens, closes or commits neither.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
	internal sealed class DetailedRecord
	{
		internal long RecordKey
		{
			get
			{
				return this.recordKey;
			}
		}

		internal long? FirstValue
		{
			get
			{
				return this.firstValue;
			}
		}

		internal long? SecondValue
		{
			get
			{
				return this.secondValue;
			}
		}

		internal long? ThirdValue
		{
			get
			{
				return this.thirdValue;
			}
		}

		internal long? FourthValue
		{
			get
			{
				return this.fourthValue;
			}
		}

		internal long? FifthValue
		{
			get
			{
				return this.fifthValue;
			}
		}

		internal long? SixthValue
		{
			get
			{
				return this.sixthValue;
			}
		}

		internal long? SeventhValue
		{
			get
			{
				return this.seventhValue;
			}
		}

		internal double? Ratio
		{
			get
			{
				return this.ratio;
			}
		}

		internal long? EighthValue
		{
			get
			{
				return this.eighthValue;
			}
		}

		internal long? NinthValue
		{
			get
			{
				return this.ninthValue;
			}
		}

		internal long ParentKey
		{
			get
			{
				return this.parentKey;
			}
		}

		internal string Label
		{
			get
			{
				return this.label;
			}
		}

		/// <summary>
		/// Returns an empty dictionary when the query yields no rows; any exception from executing
		/// or reading escapes to the caller after the command is disposed.
		/// </summary>
		internal static Dictionary<long, DetailedRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, DetailedRecord> records = new Dictionary<long, DetailedRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(11624), connection, transaction);
			try
			{
				using DbDataReader reader = command.ExecuteReader();
				// Ordinals are looked up once before the loop, so each row is read by position
				// rather than by a name lookup per column.
				int recordKeyOrdinal = reader.GetOrdinal(StringTable.Get(10029));
				int firstValueOrdinal = reader.GetOrdinal(StringTable.Get(11673));
				int secondValueOrdinal = reader.GetOrdinal(StringTable.Get(11704));
				int thirdValueOrdinal = reader.GetOrdinal(StringTable.Get(11727));
				int fourthValueOrdinal = reader.GetOrdinal(StringTable.Get(11758));
				int fifthValueOrdinal = reader.GetOrdinal(StringTable.Get(11793));
				int sixthValueOrdinal = reader.GetOrdinal(StringTable.Get(11818));
				int seventhValueOrdinal = reader.GetOrdinal(StringTable.Get(11849));
				int ratioOrdinal = reader.GetOrdinal(StringTable.Get(11884));
				int eighthValueOrdinal = reader.GetOrdinal(StringTable.Get(10765));
				int ninthValueOrdinal = reader.GetOrdinal(StringTable.Get(11917));
				int parentKeyOrdinal = reader.GetOrdinal(StringTable.Get(11930));
				int labelOrdinal = reader.GetOrdinal(StringTable.Get(11959));
				while (reader.Read())
				{
					DetailedRecord record = new DetailedRecord();
					// A column is read only when its ordinal is non-negative; otherwise the field
					// keeps its initial value, which is 0 for the nullable longs and null for the
					// ratio and label.
					if (recordKeyOrdinal >= 0)
					{
						// The direct cast needs the value to be a boxed long, so a database null
						// or another numeric type such as a boxed int throws InvalidCastException.
						record.recordKey = (long)reader.GetValue(recordKeyOrdinal);
					}
					if (firstValueOrdinal >= 0)
					{
						// Because the cast uses "as long?", a non-null value boxed as another type
						// (for example an int 5) also yields null rather than throwing.
						record.firstValue = ((!reader.IsDBNull(firstValueOrdinal)) ? (reader.GetValue(firstValueOrdinal) as long?) : ((long?)null));
					}
					if (secondValueOrdinal >= 0)
					{
						record.secondValue = ((!reader.IsDBNull(secondValueOrdinal)) ? (reader.GetValue(secondValueOrdinal) as long?) : ((long?)null));
					}
					if (thirdValueOrdinal >= 0)
					{
						record.thirdValue = ((!reader.IsDBNull(thirdValueOrdinal)) ? (reader.GetValue(thirdValueOrdinal) as long?) : ((long?)null));
					}
					if (fourthValueOrdinal >= 0)
					{
						record.fourthValue = ((!reader.IsDBNull(fourthValueOrdinal)) ? (reader.GetValue(fourthValueOrdinal) as long?) : ((long?)null));
					}
					if (fifthValueOrdinal >= 0)
					{
						record.fifthValue = ((!reader.IsDBNull(fifthValueOrdinal)) ? (reader.GetValue(fifthValueOrdinal) as long?) : ((long?)null));
					}
					if (sixthValueOrdinal >= 0)
					{
						record.sixthValue = ((!reader.IsDBNull(sixthValueOrdinal)) ? (reader.GetValue(sixthValueOrdinal) as long?) : ((long?)null));
					}
					if (seventhValueOrdinal >= 0)
					{
						record.seventhValue = ((!reader.IsDBNull(seventhValueOrdinal)) ? (reader.GetValue(seventhValueOrdinal) as long?) : ((long?)null));
					}
					if (ratioOrdinal >= 0)
					{
						// The same rule applies here, so a value stored as a float or decimal
						// becomes null rather than being converted.
						record.ratio = ((!reader.IsDBNull(ratioOrdinal)) ? (reader.GetValue(ratioOrdinal) as double?) : ((double?)null));
					}
					if (eighthValueOrdinal >= 0)
					{
						record.eighthValue = ((!reader.IsDBNull(eighthValueOrdinal)) ? (reader.GetValue(eighthValueOrdinal) as long?) : ((long?)null));
					}
					if (ninthValueOrdinal >= 0)
					{
						record.ninthValue = ((!reader.IsDBNull(ninthValueOrdinal)) ? (reader.GetValue(ninthValueOrdinal) as long?) : ((long?)null));
					}
					if (parentKeyOrdinal >= 0)
					{
						record.parentKey = (long)reader.GetValue(parentKeyOrdinal);
					}
					if (labelOrdinal >= 0)
					{
						record.label = ((!reader.IsDBNull(labelOrdinal)) ? (reader.GetValue(labelOrdinal) as string) : null);
					}
					// Dictionary.Add throws ArgumentException on a repeated key, so two rows with
					// the same record key abort the whole load.
					records.Add(record.recordKey, record);
				}
			}
			finally
			{
				// The reader's using block has already closed it by this point, so only the
				// command is left to release.
				if (command != null)
				{
					command.Dispose();
				}
			}
			return records;
		}

		private long recordKey;

		/// <summary>
		/// Starting at 0 rather than null lets a missing column read as 0, while a database null in
		/// a present column reads as null.
		/// </summary>
		private long? firstValue = new long?(0L);

		private long? secondValue = new long?(0L);

		private long? thirdValue = new long?(0L);

		private long? fourthValue = new long?(0L);

		private long? fifthValue = new long?(0L);

		private long? sixthValue = new long?(0L);

		private long? seventhValue = new long?(0L);

		private double? ratio;

		private long? eighthValue = new long?(0L);

		private long? ninthValue = new long?(0L);

		private long parentKey;

		private string label;
	}
}
