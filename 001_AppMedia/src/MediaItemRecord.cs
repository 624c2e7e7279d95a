/*
 * Runs one database query and turns each result row into an in-memory record of 64-bit integer
 * values, gathered into a dictionary keyed by the record's id column. The query text and every
 * column name are fetched from StringTable by number, so the SQL and the column set are defined
 * there, not here. The caller supplies the command factory, the connection and an optional
 * transaction, and keeps ownership of the connection and transaction. Each record exposes its
 * values through read-only properties. The kind column is also available through Kind, which
 * converts it into the nested ItemType enum.
 */
namespace App.Media
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// Immutable from outside: every field is private and has no setter, and in this class only
    /// LoadItems assigns the fields, so a record's values are fixed once loading finishes.
    /// </summary>
    internal sealed class MediaItemRecord
    {
        /// <summary>
        /// Used as the record's key in the dictionary built by LoadItems, so it must be unique
        /// across the query's rows.
        /// </summary>
        private long persistentId;
        /// <summary>
        /// Stored exactly as read, including values that ItemType does not name; the Kind property
        /// does the translation on each read.
        /// </summary>
        private long rawKind;
        private long value3;
        private long value4;
        private long value5;
        private long value6;
        private long value7;
        private long value8;
        private long value9;
        private long value10;
        private long value11;
        private long value12;
        private long value13;
        private long value14;
        private long value15;
        private long value16;
        private long value17;
        private long value18;
        private long value19;
        private long value20;
        private long value21;
        private long value22;
        private long value23;
        /// <summary>
        /// These start at 0 rather than null, which gives three distinguishable states. A value of
        /// 0 means LoadItems never assigned the field because the column's ordinal was negative. A
        /// value of null means the column was present but held DBNull or a non-long value. Any
        /// other number is the stored value.
        /// </summary>
        private long? optionalValue1 = 0L;
        private long? optionalValue2 = 0L;
        private long? optionalValue3 = 0L;
        private long? optionalValue4 = 0L;
        private long? optionalValue5 = 0L;
        /// <summary>
        /// Maps the raw column value to ItemType. Any value the enum does not list comes back as
        /// Unknown instead of as an unnamed enum value.
        /// </summary>
        public ItemType Kind
        {
            get
            {
                // ItemType is not a flags enum, so only exact listed values match. For example,
                // rawKind 8 gives Audio and 0x408 gives MusicVideo, but 0x808 gives Unknown even
                // though both of its bits appear in listed values. The boxed argument must be a
                // long to match the enum's underlying type, which rawKind guarantees.
                if (Enum.IsDefined(typeof(ItemType), (object) this.rawKind))
                {
                    return (ItemType) this.rawKind;
                }
                return ItemType.Unknown;
            }
        }

        internal long PersistentId
        {
            get
            {
                return this.persistentId;
            }
        }

        internal long RawKind
        {
            get
            {
                return this.rawKind;
            }
        }

        /// <summary>
        /// Value3 through Value23 return whatever LoadItems read for their columns, or 0 when a
        /// column's ordinal was negative and the field was never assigned.
        /// </summary>
        internal long Value3
        {
            get
            {
                return this.value3;
            }
        }

        internal long Value4
        {
            get
            {
                return this.value4;
            }
        }

        internal long Value5
        {
            get
            {
                return this.value5;
            }
        }

        internal long Value6
        {
            get
            {
                return this.value6;
            }
        }

        internal long Value7
        {
            get
            {
                return this.value7;
            }
        }

        internal long Value8
        {
            get
            {
                return this.value8;
            }
        }

        internal long Value9
        {
            get
            {
                return this.value9;
            }
        }

        internal long Value10
        {
            get
            {
                return this.value10;
            }
        }

        internal long Value11
        {
            get
            {
                return this.value11;
            }
        }

        internal long Value12
        {
            get
            {
                return this.value12;
            }
        }

        internal long Value13
        {
            get
            {
                return this.value13;
            }
        }

        internal long Value14
        {
            get
            {
                return this.value14;
            }
        }

        internal long Value15
        {
            get
            {
                return this.value15;
            }
        }

        internal long Value16
        {
            get
            {
                return this.value16;
            }
        }

        internal long Value17
        {
            get
            {
                return this.value17;
            }
        }

        internal long Value18
        {
            get
            {
                return this.value18;
            }
        }

        internal long Value19
        {
            get
            {
                return this.value19;
            }
        }

        internal long Value20
        {
            get
            {
                return this.value20;
            }
        }

        internal long Value21
        {
            get
            {
                return this.value21;
            }
        }

        /// <summary>
        /// Unlike the plain Value properties, these can be null. See the field initializers for how
        /// 0 and null differ.
        /// </summary>
        internal long? OptionalValue1
        {
            get
            {
                return this.optionalValue1;
            }
        }

        internal long? OptionalValue2
        {
            get
            {
                return this.optionalValue2;
            }
        }

        internal long Value22
        {
            get
            {
                return this.value22;
            }
        }

        internal long? OptionalValue3
        {
            get
            {
                return this.optionalValue3;
            }
        }

        internal long Value23
        {
            get
            {
                return this.value23;
            }
        }

        internal long? OptionalValue4
        {
            get
            {
                return this.optionalValue4;
            }
        }

        internal long? OptionalValue5
        {
            get
            {
                return this.optionalValue5;
            }
        }
        /// <summary>
        /// Builds a fresh dictionary on each call and does not cache it. The connection must
        /// already be open for ExecuteReader to succeed. The command and the reader are disposed
        /// when the method returns or throws, but the connection and the transaction are left to
        /// the caller. A query that returns no rows yields an empty dictionary.
        /// </summary>
        internal static Dictionary<long, MediaItemRecord> LoadItems(ConnectionFactory connectionFactory, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, MediaItemRecord> dictionary = new Dictionary<long, MediaItemRecord>();
            // The transaction is passed through to the factory, so when it is non-null the query
            // runs inside it. The reader's using declaration ends with this block, so the reader
            // is disposed before the command.
            using (DbCommand command = connectionFactory.CreateCommand(StringTable.Get(10865), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Every column position is looked up once, before any rows are read. The loop then
                // reads each row by index instead of repeating name lookups. Each ordinal is
                // paired with the field of the same position in the loop below.
                int idOrdinal = reader.GetOrdinal(StringTable.Get(10029));
                int kindOrdinal = reader.GetOrdinal(StringTable.Get(10902));
                int value3Ordinal = reader.GetOrdinal(StringTable.Get(10923));
                int value4Ordinal = reader.GetOrdinal(StringTable.Get(10946));
                int value5Ordinal = reader.GetOrdinal(StringTable.Get(9748));
                int value6Ordinal = reader.GetOrdinal(StringTable.Get(10985));
                int value7Ordinal = reader.GetOrdinal(StringTable.Get(11020));
                int value8Ordinal = reader.GetOrdinal(StringTable.Get(11071));
                int value9Ordinal = reader.GetOrdinal(StringTable.Get(11106));
                int value10Ordinal = reader.GetOrdinal(StringTable.Get(10648));
                int value11Ordinal = reader.GetOrdinal(StringTable.Get(11157));
                int value12Ordinal = reader.GetOrdinal(StringTable.Get(11180));
                int value13Ordinal = reader.GetOrdinal(StringTable.Get(10699));
                int value14Ordinal = reader.GetOrdinal(StringTable.Get(11219));
                int value15Ordinal = reader.GetOrdinal(StringTable.Get(11256));
                int value16Ordinal = reader.GetOrdinal(StringTable.Get(10218));
                int value17Ordinal = reader.GetOrdinal(StringTable.Get(11309));
                int value18Ordinal = reader.GetOrdinal(StringTable.Get(11338));
                int value19Ordinal = reader.GetOrdinal(StringTable.Get(11383));
                int value20Ordinal = reader.GetOrdinal(StringTable.Get(11400));
                int value21Ordinal = reader.GetOrdinal(StringTable.Get(11423));
                int optional1Ordinal = reader.GetOrdinal(StringTable.Get(11462));
                int optional2Ordinal = reader.GetOrdinal(StringTable.Get(11485));
                int value22Ordinal = reader.GetOrdinal(StringTable.Get(10131));
                int optional3Ordinal = reader.GetOrdinal(StringTable.Get(11510));
                int value23Ordinal = reader.GetOrdinal(StringTable.Get(11541));
                int optional4Ordinal = reader.GetOrdinal(StringTable.Get(11568));
                int optional5Ordinal = reader.GetOrdinal(StringTable.Get(11591));
                // Creates one new record per row, so no values carry over from the previous row.
                while (reader.Read())
                {
                    MediaItemRecord item = new MediaItemRecord();
                    // Every field follows the same pattern: it is assigned only when its ordinal
                    // is non-negative, and otherwise keeps its initial value.
                    if (idOrdinal >= 0)
                    {
                        // The direct unboxing cast requires the column to hold a non-null value
                        // boxed as long. A DBNull value or an Int32 value throws
                        // InvalidCastException, which aborts the whole load.
                        item.persistentId = (long) reader.GetValue(idOrdinal);
                    }
                    if (kindOrdinal >= 0)
                    {
                        item.rawKind = (long) reader.GetValue(kindOrdinal);
                    }
                    if (value3Ordinal >= 0)
                    {
                        item.value3 = (long) reader.GetValue(value3Ordinal);
                    }
                    if (value4Ordinal >= 0)
                    {
                        item.value4 = (long) reader.GetValue(value4Ordinal);
                    }
                    if (value5Ordinal >= 0)
                    {
                        item.value5 = (long) reader.GetValue(value5Ordinal);
                    }
                    if (value6Ordinal >= 0)
                    {
                        item.value6 = (long) reader.GetValue(value6Ordinal);
                    }
                    if (value7Ordinal >= 0)
                    {
                        item.value7 = (long) reader.GetValue(value7Ordinal);
                    }
                    if (value8Ordinal >= 0)
                    {
                        item.value8 = (long) reader.GetValue(value8Ordinal);
                    }
                    if (value9Ordinal >= 0)
                    {
                        item.value9 = (long) reader.GetValue(value9Ordinal);
                    }
                    if (value10Ordinal >= 0)
                    {
                        item.value10 = (long) reader.GetValue(value10Ordinal);
                    }
                    if (value11Ordinal >= 0)
                    {
                        item.value11 = (long) reader.GetValue(value11Ordinal);
                    }
                    if (value12Ordinal >= 0)
                    {
                        item.value12 = (long) reader.GetValue(value12Ordinal);
                    }
                    if (value13Ordinal >= 0)
                    {
                        item.value13 = (long) reader.GetValue(value13Ordinal);
                    }
                    if (value14Ordinal >= 0)
                    {
                        item.value14 = (long) reader.GetValue(value14Ordinal);
                    }
                    if (value15Ordinal >= 0)
                    {
                        item.value15 = (long) reader.GetValue(value15Ordinal);
                    }
                    if (value16Ordinal >= 0)
                    {
                        item.value16 = (long) reader.GetValue(value16Ordinal);
                    }
                    if (value17Ordinal >= 0)
                    {
                        item.value17 = (long) reader.GetValue(value17Ordinal);
                    }
                    if (value18Ordinal >= 0)
                    {
                        item.value18 = (long) reader.GetValue(value18Ordinal);
                    }
                    if (value19Ordinal >= 0)
                    {
                        item.value19 = (long) reader.GetValue(value19Ordinal);
                    }
                    if (value20Ordinal >= 0)
                    {
                        item.value20 = (long) reader.GetValue(value20Ordinal);
                    }
                    if (value21Ordinal >= 0)
                    {
                        item.value21 = (long) reader.GetValue(value21Ordinal);
                    }
                    if (optional1Ordinal >= 0)
                    {
                        // Optional columns are read more leniently. DBNull becomes null, and
                        // because the 'as long?' conversion only succeeds for a boxed long, any
                        // other type, such as a boxed int, also becomes null instead of throwing.
                        item.optionalValue1 = !reader.IsDBNull(optional1Ordinal) ? (reader.GetValue(optional1Ordinal) as long?) : null;
                    }
                    if (optional2Ordinal >= 0)
                    {
                        item.optionalValue2 = !reader.IsDBNull(optional2Ordinal) ? (reader.GetValue(optional2Ordinal) as long?) : null;
                    }
                    if (value22Ordinal >= 0)
                    {
                        item.value22 = (long) reader.GetValue(value22Ordinal);
                    }
                    if (optional3Ordinal >= 0)
                    {
                        item.optionalValue3 = !reader.IsDBNull(optional3Ordinal) ? (reader.GetValue(optional3Ordinal) as long?) : null;
                    }
                    if (value23Ordinal >= 0)
                    {
                        item.value23 = (long) reader.GetValue(value23Ordinal);
                    }
                    if (optional4Ordinal >= 0)
                    {
                        item.optionalValue4 = !reader.IsDBNull(optional4Ordinal) ? (reader.GetValue(optional4Ordinal) as long?) : null;
                    }
                    if (optional5Ordinal >= 0)
                    {
                        item.optionalValue5 = !reader.IsDBNull(optional5Ordinal) ? (reader.GetValue(optional5Ordinal) as long?) : null;
                    }
                    // Dictionary.Add throws ArgumentException on a repeated id. A duplicate
                    // therefore aborts the load, and the partly built dictionary is discarded.
                    dictionary.Add(item.persistentId, item);
                }
            }
            // Keys are the persistentId values; each value is the record that key was read from.
            return dictionary;
        }

        /// <summary>
        /// Some members combine the bits of others rather than being single bits. For example,
        /// MusicVideo 0x408 is 0x400 | Audio (8), ItunesU2 0x24 is 0x20 | Podcast (4), ItunesUVideo
        /// 0x1800 is 0x1000 | Video (0x800), and ItunesUVideo2 0x1100 is 0x1000 | VideoPodcast
        /// (0x100). Because Kind matches exact values only, these combined members are matched as
        /// single values and are not decomposed into their parts.
        /// </summary>
        public enum ItemType : long
        {
            Audio = 8L,
            Audiobook = 2L,
            ItunesU = 0x20L,
            ItunesU2 = 0x24L,
            ItunesUVideo = 0x1800L,
            ItunesUVideo2 = 0x1100L,
            MusicVideo = 0x408L,
            Podcast = 4L,
            TVShow = 0x200L,
            /// <summary>
            /// This is the fallback that Kind returns for any raw value not listed in the enum. A
            /// raw value of -1 also maps here, because it is itself defined.
            /// </summary>
            Unknown = -1L,
            Video = 0x800L,
            VideoPodcast = 0x100L
        }
    }
}
