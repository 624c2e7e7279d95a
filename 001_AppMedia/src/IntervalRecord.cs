using System.Collections.Generic;

using System.Data.Common;

namespace App.Media 
{
    /// <summary>
    /// One linked key pair with an optional weight. It loads by the same rules as SpanRecord.
    /// </summary>
    internal sealed class IntervalRecord
    {
        private long leftValue;
        private long rightValue;
        private long? weight = null;
        
        internal long LeftValue
        {
            get { return this.leftValue; }
        }
        internal long RightValue
        {
            get { return this.rightValue; }
        }
        internal long? Weight
        {
            get { return this.weight; }
        }
        
        /// <summary>
        /// Rows are returned in reader order with duplicates kept, and an empty result gives an
        /// empty list.
        /// </summary>
        internal static List<IntervalRecord> LoadIntervals(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            List<IntervalRecord> intervals = new List<IntervalRecord>();
            DbCommand command = database.CreateCommand("c22385b1570d38f67201c95d2ec2020b0d5427af555ae3069cf95b652c03fde9c", connection, transaction);
            try
            {
                using DbDataReader reader = command.ExecuteReader();
                int leftValueOrdinal = reader.GetOrdinal("c37d020fbd2bcce374aeb36256197c584");
                int rightValueOrdinal = reader.GetOrdinal("c7ef83f9422b4bca994100db2845b22b6");
                int weightOrdinal = reader.GetOrdinal("c1ddf57ccccaeb48aef53307ad4684fda");
                while (reader.Read())
                {
                    IntervalRecord interval = new IntervalRecord();
                    if (leftValueOrdinal >= 0)
                        interval.leftValue = (long)reader.GetValue(leftValueOrdinal);
                    if (rightValueOrdinal >= 0)
                        interval.rightValue = (long)reader.GetValue(rightValueOrdinal);
                    if (weightOrdinal >= 0)
                        interval.weight = reader.GetValue(weightOrdinal) as long?;
                    intervals.Add(interval);
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
            return intervals;
        }
    }
}
