/*
 * Loads every row of one query result into read-only records held in a dictionary keyed by the id
 * column. LoadAll builds a command through the caller's factory, resolves each column's ordinal
 * once, then walks the reader, filling one PageEntry per row and adding it under its id. The query
 * text and every column name come from StringTable lookups, so each field is tied to whatever its
 * entry names. After loading, values are exposed only through getters, and nothing shown writes a
 * field outside LoadAll.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace App.Media {
	/// <summary>
	/// Holds one row as thirty-two long values, three strings and one byte array, with id as the
	/// key. The fields are private and the properties have only getters, so LoadAll is the only
	/// shown place that sets them.
	/// </summary>
	internal sealed class PageEntry
	{
		/// <summary>
		/// Runs the query stored in the string table over the given connection, inside the
		/// transaction when one is passed, and returns one entry per row keyed by id. The caller
		/// owns the connection and transaction. This method disposes only the command and reader it
		/// creates.
		/// </summary>
		internal static Dictionary<long, PageEntry> LoadAll(ConnectionFactory commandFactory, DbConnection connection, DbTransaction transaction = null)
		{
			// Created empty up front, so a query with no rows returns an empty dictionary rather
			// than null.
			Dictionary<long, PageEntry> result = new Dictionary<long, PageEntry>();
			// Created before the try block, so if CreateCommand throws there is nothing to
			// dispose. Once it returns, the finally block disposes it whatever happens in the read
			// loop.
			DbCommand command = commandFactory.CreateCommand(StringTable.Get(13074), connection, transaction);
			try
			{
				using DbDataReader reader = command.ExecuteReader();
				// Ordinals are resolved once and reused for every row, so the loop does only index
				// lookups per row.
				int idOrdinal = reader.GetOrdinal(StringTable.Get(12517));
				int value02Ordinal = reader.GetOrdinal(StringTable.Get(13121));
				int value03Ordinal = reader.GetOrdinal(StringTable.Get(13158));
				int value04Ordinal = reader.GetOrdinal(StringTable.Get(13183));
				int text01Ordinal = reader.GetOrdinal(StringTable.Get(12680));
				int value05Ordinal = reader.GetOrdinal(StringTable.Get(12689));
				int value06Ordinal = reader.GetOrdinal(StringTable.Get(13210));
				int value07Ordinal = reader.GetOrdinal(StringTable.Get(13231));
				int value08Ordinal = reader.GetOrdinal(StringTable.Get(13254));
				int value09Ordinal = reader.GetOrdinal(StringTable.Get(13293));
				int text02Ordinal = reader.GetOrdinal(StringTable.Get(13312));
				int value10Ordinal = reader.GetOrdinal(StringTable.Get(13335));
				int value11Ordinal = reader.GetOrdinal(StringTable.Get(13366));
				int value12Ordinal = reader.GetOrdinal(StringTable.Get(13399));
				int value13Ordinal = reader.GetOrdinal(StringTable.Get(13434));
				int value14Ordinal = reader.GetOrdinal(StringTable.Get(13465));
				int value15Ordinal = reader.GetOrdinal(StringTable.Get(13502));
				int value16Ordinal = reader.GetOrdinal(StringTable.Get(13535));
				int value17Ordinal = reader.GetOrdinal(StringTable.Get(13568));
				int value18Ordinal = reader.GetOrdinal(StringTable.Get(13603));
				int value19Ordinal = reader.GetOrdinal(StringTable.Get(13638));
				int dataOrdinal = reader.GetOrdinal(StringTable.Get(13689));
				int value20Ordinal = reader.GetOrdinal(StringTable.Get(13718));
				int value21Ordinal = reader.GetOrdinal(StringTable.Get(13739));
				int value22Ordinal = reader.GetOrdinal(StringTable.Get(13762));
				int value23Ordinal = reader.GetOrdinal(StringTable.Get(13797));
				int value24Ordinal = reader.GetOrdinal(StringTable.Get(13820));
				int value25Ordinal = reader.GetOrdinal(StringTable.Get(13847));
				int text03Ordinal = reader.GetOrdinal(StringTable.Get(13882));
				int value26Ordinal = reader.GetOrdinal(StringTable.Get(13899));
				int value27Ordinal = reader.GetOrdinal(StringTable.Get(13922));
				int value28Ordinal = reader.GetOrdinal(StringTable.Get(13949));
				int value29Ordinal = reader.GetOrdinal(StringTable.Get(13986));
				int value30Ordinal = reader.GetOrdinal(StringTable.Get(14015));
				int value31Ordinal = reader.GetOrdinal(StringTable.Get(14078));
				int value32Ordinal = reader.GetOrdinal(StringTable.Get(14115));
				while (reader.Read())
				{
					PageEntry entry = new PageEntry();
					// Each field is assigned only when its ordinal is non-negative. Otherwise the
					// field keeps its initializer, which is zero for longs and null or empty
					// string for text.
					if (idOrdinal >= 0)
					{
						// Unboxing with (long) needs a boxed 64-bit integer, so a boxed int or
						// DBNull here raises InvalidCastException. The same holds for every long
						// column below.
						entry.id = (long)reader.GetValue(idOrdinal);
					}
					if (value02Ordinal >= 0)
					{
						entry.value02 = (long)reader.GetValue(value02Ordinal);
					}
					if (value03Ordinal >= 0)
					{
						entry.value03 = (long)reader.GetValue(value03Ordinal);
					}
					if (value04Ordinal >= 0)
					{
						entry.value04 = (long)reader.GetValue(value04Ordinal);
					}
					if (text01Ordinal >= 0)
					{
						// DBNull becomes null, and "as string" also yields null for a non-string
						// value. A present column therefore always overwrites the empty-string
						// default, possibly with null.
						entry.text01 = (reader.IsDBNull(text01Ordinal) ? null : (reader.GetValue(text01Ordinal) as string));
					}
					if (value05Ordinal >= 0)
					{
						entry.value05 = (long)reader.GetValue(value05Ordinal);
					}
					if (value06Ordinal >= 0)
					{
						entry.value06 = (long)reader.GetValue(value06Ordinal);
					}
					if (value07Ordinal >= 0)
					{
						entry.value07 = (long)reader.GetValue(value07Ordinal);
					}
					if (value08Ordinal >= 0)
					{
						entry.value08 = (long)reader.GetValue(value08Ordinal);
					}
					if (value09Ordinal >= 0)
					{
						entry.value09 = (long)reader.GetValue(value09Ordinal);
					}
					if (text02Ordinal >= 0)
					{
						// text02 has no initializer, so it ends up null both for DBNull and when
						// the column is skipped.
						entry.text02 = (reader.IsDBNull(text02Ordinal) ? null : (reader.GetValue(text02Ordinal) as string));
					}
					if (value10Ordinal >= 0)
					{
						entry.value10 = (long)reader.GetValue(value10Ordinal);
					}
					if (value11Ordinal >= 0)
					{
						entry.value11 = (long)reader.GetValue(value11Ordinal);
					}
					if (value12Ordinal >= 0)
					{
						entry.value12 = (long)reader.GetValue(value12Ordinal);
					}
					if (value13Ordinal >= 0)
					{
						entry.value13 = (long)reader.GetValue(value13Ordinal);
					}
					if (value14Ordinal >= 0)
					{
						entry.value14 = (long)reader.GetValue(value14Ordinal);
					}
					if (value15Ordinal >= 0)
					{
						entry.value15 = (long)reader.GetValue(value15Ordinal);
					}
					if (value16Ordinal >= 0)
					{
						entry.value16 = (long)reader.GetValue(value16Ordinal);
					}
					if (value17Ordinal >= 0)
					{
						entry.value17 = (long)reader.GetValue(value17Ordinal);
					}
					if (value18Ordinal >= 0)
					{
						entry.value18 = (long)reader.GetValue(value18Ordinal);
					}
					if (value19Ordinal >= 0)
					{
						entry.value19 = (long)reader.GetValue(value19Ordinal);
					}
					if (dataOrdinal >= 0)
					{
						// Same pattern for the binary column: DBNull or a value that is not a
						// byte[] leaves data null.
						entry.data = (reader.IsDBNull(dataOrdinal) ? null : (reader.GetValue(dataOrdinal) as byte[]));
					}
					if (value20Ordinal >= 0)
					{
						entry.value20 = (long)reader.GetValue(value20Ordinal);
					}
					if (value21Ordinal >= 0)
					{
						entry.value21 = (long)reader.GetValue(value21Ordinal);
					}
					if (value22Ordinal >= 0)
					{
						entry.value22 = (long)reader.GetValue(value22Ordinal);
					}
					if (value23Ordinal >= 0)
					{
						entry.value23 = (long)reader.GetValue(value23Ordinal);
					}
					if (value24Ordinal >= 0)
					{
						entry.value24 = (long)reader.GetValue(value24Ordinal);
					}
					if (value25Ordinal >= 0)
					{
						entry.value25 = (long)reader.GetValue(value25Ordinal);
					}
					if (text03Ordinal >= 0)
					{
						// Like text01, a present column replaces the empty-string default, even
						// with null.
						entry.text03 = (reader.IsDBNull(text03Ordinal) ? null : (reader.GetValue(text03Ordinal) as string));
					}
					if (value26Ordinal >= 0)
					{
						entry.value26 = (long)reader.GetValue(value26Ordinal);
					}
					if (value27Ordinal >= 0)
					{
						entry.value27 = (long)reader.GetValue(value27Ordinal);
					}
					if (value28Ordinal >= 0)
					{
						entry.value28 = (long)reader.GetValue(value28Ordinal);
					}
					if (value29Ordinal >= 0)
					{
						entry.value29 = (long)reader.GetValue(value29Ordinal);
					}
					if (value30Ordinal >= 0)
					{
						entry.value30 = (long)reader.GetValue(value30Ordinal);
					}
					if (value31Ordinal >= 0)
					{
						entry.value31 = (long)reader.GetValue(value31Ordinal);
					}
					if (value32Ordinal >= 0)
					{
						entry.value32 = (long)reader.GetValue(value32Ordinal);
					}
					// Add, not the indexer, so a second row with the same id throws
					// ArgumentException. The finally block still disposes the command, and the
					// partial dictionary is never returned.
					result.Add(entry.id, entry);
				}
			}
			finally
			{
				if (command != null)
				{
					// Runs on success and on any exception from reading or casting. The caller's
					// connection and transaction are left open.
					command.Dispose();
				}
			}
			// If the table has no rows, the dictionary comes back exactly as it was
			// produced it.
			return result;
		}

		/// <summary>
		/// Accessors only read the private fields, so values stay as LoadAll filled them.
		/// </summary>
		internal long Id
		{
			get
			{
				return this.id;
			}
		}

		internal long Value02
		{
			get
			{
				return this.value02;
			}
		}

		internal long Value03
		{
			get
			{
				return this.value03;
			}
		}

		internal long Value04
		{
			get
			{
				return this.value04;
			}
		}

		/// <summary>
		/// Can be "" when the column was skipped, null when the value was DBNull or not a string,
		/// or the stored text.
		/// </summary>
		internal string Text01
		{
			get
			{
				return this.text01;
			}
		}

		internal long Value05
		{
			get
			{
				return this.value05;
			}
		}

		internal long Value06
		{
			get
			{
				return this.value06;
			}
		}

		internal long Value07
		{
			get
			{
				return this.value07;
			}
		}

		internal long Value08
		{
			get
			{
				return this.value08;
			}
		}

		internal long Value09
		{
			get
			{
				return this.value09;
			}
		}

		internal string Text02
		{
			get
			{
				return this.text02;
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

		/// <summary>
		/// Returns the stored array itself, so a caller that changes its bytes changes this entry's
		/// data.
		/// </summary>
		internal byte[] Data
		{
			get
			{
				return this.data;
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

		internal long Value22
		{
			get
			{
				return this.value22;
			}
		}

		internal long Value23
		{
			get
			{
				return this.value23;
			}
		}

		internal long Value24
		{
			get
			{
				return this.value24;
			}
		}

		internal long Value25
		{
			get
			{
				return this.value25;
			}
		}

		/// <summary>
		/// Same three possible states as Text01: "", null or the stored text.
		/// </summary>
		internal string Text03
		{
			get
			{
				return this.text03;
			}
		}

		internal long Value26
		{
			get
			{
				return this.value26;
			}
		}

		internal long Value27
		{
			get
			{
				return this.value27;
			}
		}

		internal long Value28
		{
			get
			{
				return this.value28;
			}
		}

		internal long Value29
		{
			get
			{
				return this.value29;
			}
		}

		internal long Value30
		{
			get
			{
				return this.value30;
			}
		}

		internal long Value31
		{
			get
			{
				return this.value31;
			}
		}

		internal long Value32
		{
			get
			{
				return this.value32;
			}
		}

		/// <summary>
		/// Doubles as the dictionary key in LoadAll, so it must be unique across the query's rows.
		/// </summary>
		private long id;

		private long value02;

		private long value03;

		private long value04;

		/// <summary>
		/// Empty string rather than null, so the field reads as empty only when its column is
		/// skipped. A present DBNull still gives null.
		/// </summary>
		private string text01 = "";

		private long value05;

		private long value06;

		private long value07;

		private long value08;

		private long value09;

		private string text02;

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

		/// <summary>
		/// Stays null unless a non-null byte[] value was read for this row.
		/// </summary>
		private byte[] data;

		private long value20;

		private long value21;

		private long value22;

		private long value23;

		private long value24;

		private long value25;

		/// <summary>
		/// Same default rule as text01: empty only when the column is skipped.
		/// </summary>
		private string text03 = "";

		private long value26;

		private long value27;

		private long value28;

		private long value29;

		private long value30;

		private long value31;

		/// <summary>
		/// Like every long field, it stays 0 when its column is skipped.
		/// </summary>
		private long value32;
	}
}
