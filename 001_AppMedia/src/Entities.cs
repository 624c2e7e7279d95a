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
		/// Runs one query and returns every row keyed by RecordKey; an empty result gives an empty
		/// dictionary. The transaction may be null when the caller has none.
		/// </summary>
		internal static Dictionary<long, DetailedRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, DetailedRecord> records = InstanceHolder008.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(11624), connection, transaction);
			// The command is released in the finally block even when a read or a cast throws
			// partway through the rows.
			try
			{
				using DbDataReader reader = SharedHolder48.Invoke(command);
				// Ordinals are looked up once, before the loop, and reused for every row. A
				// negative ordinal means the column is absent, and the matching field then keeps
				// its initial value.
				int recordKeyOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(10029));
				int firstValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11673));
				int secondValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11704));
				int thirdValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11727));
				int fourthValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11758));
				int fifthValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11793));
				int sixthValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11818));
				int seventhValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11849));
				int ratioOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11884));
				int eighthValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(10765));
				int ninthValueOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11917));
				int parentKeyOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11930));
				int labelOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11959));
				while (SharedHolder05.Invoke(reader))
				{
					DetailedRecord record = new DetailedRecord();
					if (recordKeyOrdinal >= 0)
					{
						// This is a direct unboxing cast, so a NULL or a value that is not a boxed
						// long throws and ends the whole load.
						record.recordKey = (long)InstanceHolder071.Invoke(reader, recordKeyOrdinal);
					}
					if (firstValueOrdinal >= 0)
					{
						// With "as", a value of another boxed type, such as an Int32, becomes null
						// instead of throwing. A NULL column also gives null, while an absent
						// column leaves the initial 0.
						record.firstValue = ((!NullChecker.Invoke(reader, firstValueOrdinal)) ? (InstanceHolder071.Invoke(reader, firstValueOrdinal) as long?) : ((long?)null));
					}
					if (secondValueOrdinal >= 0)
					{
						record.secondValue = ((!NullChecker.Invoke(reader, secondValueOrdinal)) ? (InstanceHolder071.Invoke(reader, secondValueOrdinal) as long?) : ((long?)null));
					}
					if (thirdValueOrdinal >= 0)
					{
						record.thirdValue = ((!NullChecker.Invoke(reader, thirdValueOrdinal)) ? (InstanceHolder071.Invoke(reader, thirdValueOrdinal) as long?) : ((long?)null));
					}
					if (fourthValueOrdinal >= 0)
					{
						record.fourthValue = ((!NullChecker.Invoke(reader, fourthValueOrdinal)) ? (InstanceHolder071.Invoke(reader, fourthValueOrdinal) as long?) : ((long?)null));
					}
					if (fifthValueOrdinal >= 0)
					{
						record.fifthValue = ((!NullChecker.Invoke(reader, fifthValueOrdinal)) ? (InstanceHolder071.Invoke(reader, fifthValueOrdinal) as long?) : ((long?)null));
					}
					if (sixthValueOrdinal >= 0)
					{
						record.sixthValue = ((!NullChecker.Invoke(reader, sixthValueOrdinal)) ? (InstanceHolder071.Invoke(reader, sixthValueOrdinal) as long?) : ((long?)null));
					}
					if (seventhValueOrdinal >= 0)
					{
						record.seventhValue = ((!NullChecker.Invoke(reader, seventhValueOrdinal)) ? (InstanceHolder071.Invoke(reader, seventhValueOrdinal) as long?) : ((long?)null));
					}
					if (ratioOrdinal >= 0)
					{
						// A stored value that is not a boxed double, such as a boxed long 3,
						// becomes null here instead of 3.0.
						record.ratio = ((!NullChecker.Invoke(reader, ratioOrdinal)) ? (InstanceHolder071.Invoke(reader, ratioOrdinal) as double?) : ((double?)null));
					}
					if (eighthValueOrdinal >= 0)
					{
						record.eighthValue = ((!NullChecker.Invoke(reader, eighthValueOrdinal)) ? (InstanceHolder071.Invoke(reader, eighthValueOrdinal) as long?) : ((long?)null));
					}
					if (ninthValueOrdinal >= 0)
					{
						record.ninthValue = ((!NullChecker.Invoke(reader, ninthValueOrdinal)) ? (InstanceHolder071.Invoke(reader, ninthValueOrdinal) as long?) : ((long?)null));
					}
					if (parentKeyOrdinal >= 0)
					{
						record.parentKey = (long)InstanceHolder071.Invoke(reader, parentKeyOrdinal);
					}
					if (labelOrdinal >= 0)
					{
						record.label = ((!NullChecker.Invoke(reader, labelOrdinal)) ? (InstanceHolder071.Invoke(reader, labelOrdinal) as string) : null);
					}
					// The record is added under its key after all fields are filled. If the key
					// column is absent, every row is added under key 0.
					InstanceHolder073.Invoke(records, record.recordKey, record);
				}
			}
			finally
			{
				if (command != null)
				{
					CommandDisposer.Invoke(command);
				}
			}
			return records;
		}

		private long recordKey;

		/// <summary>
		/// These optional values start at 0, not null. A caller therefore sees 0 when the column is
		/// missing from the result, and null only when the column is present and its value is NULL.
		/// </summary>
		private long? firstValue = new long?(0L);

		private long? secondValue = new long?(0L);

		private long? thirdValue = new long?(0L);

		private long? fourthValue = new long?(0L);

		private long? fifthValue = new long?(0L);

		private long? sixthValue = new long?(0L);

		private long? seventhValue = new long?(0L);

		/// <summary>
		/// Unlike the other optional values, Ratio starts as null, so a missing column and a NULL
		/// value look the same.
		/// </summary>
		private double? ratio;

		private long? eighthValue = new long?(0L);

		private long? ninthValue = new long?(0L);

		private long parentKey;

		private string label;
	}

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
			Dictionary<long, BinaryRecord> records = SingletonHolder041.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(11998), connection, transaction);
			try
			{
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int recordKeyOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(10029));
				int payloadOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(12041));
				while (SharedHolder05.Invoke(reader))
				{
					BinaryRecord record = new BinaryRecord();
					if (recordKeyOrdinal >= 0)
					{
						record.recordKey = (long)InstanceHolder071.Invoke(reader, recordKeyOrdinal);
					}
					if (payloadOrdinal >= 0)
					{
						// A NULL payload, or a value that is not a byte array, is stored as null.
						record.payload = ((!NullChecker.Invoke(reader, payloadOrdinal)) ? (InstanceHolder071.Invoke(reader, payloadOrdinal) as byte[]) : null);
					}
					BinaryRecordAdder.Invoke(records, record.recordKey, record);
				}
			}
			finally
			{
				if (command != null)
				{
					CommandDisposer.Invoke(command);
				}
			}
			return records;
		}

		private long recordKey;

		private byte[] payload;
	}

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
			Dictionary<long, TextRecord> records = Shared15.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(12066), connection, transaction);
			try
			{
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int identifierOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(11568));
				int textOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(12111));
				while (SharedHolder05.Invoke(reader))
				{
					TextRecord record = new TextRecord();
					if (identifierOrdinal >= 0)
					{
						record.identifier = (long)InstanceHolder071.Invoke(reader, identifierOrdinal);
					}
					if (textOrdinal >= 0)
					{
						// A NULL, or a value that is not a string, gives null text.
						record.text = ((!NullChecker.Invoke(reader, textOrdinal)) ? (InstanceHolder071.Invoke(reader, textOrdinal) as string) : null);
					}
					SingletonHolder101.Invoke(records, record.identifier, record);
				}
			}
			finally
			{
				if (command != null)
				{
					CommandDisposer.Invoke(command);
				}
			}
			return records;
		}

		private long identifier;

		private string text;
	}

	internal sealed class MetricRecord
	{
		internal long FirstMetric
		{
			get
			{
				return this.firstMetric;
			}
		}

		internal long SecondMetric
		{
			get
			{
				return this.secondMetric;
			}
		}

		internal long ThirdMetric
		{
			get
			{
				return this.thirdMetric;
			}
		}

		internal long FourthMetric
		{
			get
			{
				return this.fourthMetric;
			}
		}

		/// <summary>
		/// The dictionary key is FirstMetric, so rows are indexed by that value and there is no
		/// separate id column.
		/// </summary>
		internal static Dictionary<long, MetricRecord> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, MetricRecord> records = SingletonHolder064.Create();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(12128), connection, transaction);
			try
			{
				using DbDataReader reader = SharedHolder48.Invoke(command);
				int firstMetricOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(6524));
				int secondMetricOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(12187));
				int thirdMetricOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(12208));
				int fourthMetricOrdinal = OrdinalLookup.Invoke(reader, StringTable.Get(12223));
				while (SharedHolder05.Invoke(reader))
				{
					MetricRecord record = new MetricRecord();
					if (firstMetricOrdinal >= 0)
					{
						// All four metrics use unboxing casts, so a NULL or non-long value in any
						// of these columns throws. An absent column leaves that metric at 0.
						record.firstMetric = (long)InstanceHolder071.Invoke(reader, firstMetricOrdinal);
					}
					if (secondMetricOrdinal >= 0)
					{
						record.secondMetric = (long)InstanceHolder071.Invoke(reader, secondMetricOrdinal);
					}
					if (thirdMetricOrdinal >= 0)
					{
						record.thirdMetric = (long)InstanceHolder071.Invoke(reader, thirdMetricOrdinal);
					}
					if (fourthMetricOrdinal >= 0)
					{
						record.fourthMetric = (long)InstanceHolder071.Invoke(reader, fourthMetricOrdinal);
					}
					MetricRecordAdder.Invoke(records, record.firstMetric, record);
				}
			}
			finally
			{
				if (command != null)
				{
					CommandDisposer.Invoke(command);
				}
			}
			return records;
		}

		private long firstMetric;

		private long secondMetric;

		private long thirdMetric;

		private long fourthMetric;
	}
}
