using System.Collections.Generic;
using System.Data.Common;

namespace App.Media
{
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
			Dictionary<long, MetricRecord> records = new Dictionary<long, MetricRecord>();
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(12128), connection, transaction);
			try
			{
				using DbDataReader reader = command.ExecuteReader();
				int firstMetricOrdinal = reader.GetOrdinal(StringTable.Get(6524));
				int secondMetricOrdinal = reader.GetOrdinal(StringTable.Get(12187));
				int thirdMetricOrdinal = reader.GetOrdinal(StringTable.Get(12208));
				int fourthMetricOrdinal = reader.GetOrdinal(StringTable.Get(12223));
				while (reader.Read())
				{
					MetricRecord record = new MetricRecord();
					if (firstMetricOrdinal >= 0)
					{
						// All four metrics use unboxing casts, so a NULL or non-long value in any
						// of these columns throws. An absent column leaves that metric at 0.
						record.firstMetric = (long)reader.GetValue(firstMetricOrdinal);
					}
					if (secondMetricOrdinal >= 0)
					{
						record.secondMetric = (long)reader.GetValue(secondMetricOrdinal);
					}
					if (thirdMetricOrdinal >= 0)
					{
						record.thirdMetric = (long)reader.GetValue(thirdMetricOrdinal);
					}
					if (fourthMetricOrdinal >= 0)
					{
						record.fourthMetric = (long)reader.GetValue(fourthMetricOrdinal);
					}
					records.Add(record.firstMetric, record);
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

		private long firstMetric;

		private long secondMetric;

		private long thirdMetric;

		private long fourthMetric;
	}
}
