/*
 * Loads every row returned by one database query into in-memory records keyed by their id. LoadAll
 * asks the supplied ConnectionFactory for a command built from a StringTable entry and runs it on
 * the given connection and optional transaction. It resolves each result column to an ordinal
 * once, then fills a fresh PageRecord's private fields for each row and adds the record to a
 * dictionary. The records expose those fields only through getters, so once LoadAll has returned,
 * nothing in this class changes them. The command is disposed on every exit path, and the reader
 * is disposed by its using declaration when the try block ends.
 */
using System.Collections.Generic;
namespace App.Media {
    /// <summary>
    /// Holds the values of one result row. No member other than LoadAll assigns a field, so an
    /// instance created anywhere else keeps every field at its initializer or type default. Because
    /// LoadAll builds each instance from scratch and never reuses one, two records in the same
    /// dictionary share no state except array contents handed out by Blob12.
    /// </summary>
    internal sealed class PageRecord {
        /// <summary>
        /// Becomes the dictionary key when LoadAll adds the record. Two rows carrying the same
        /// value make Dictionary.Add throw ArgumentException, and the whole load ends without a
        /// result.
        /// </summary>
        private long _id;
        /// <summary>
        /// Exposed as Title. Of the string fields, only this one, _text92 and _text96 through
        /// _text99 start as an empty string. Every other string field starts as null.
        /// </summary>
        private string _text89 = "";
        private string _text02;
        /// <summary>
        /// Each nullable long field starts at 0, except _optional95, which starts at null. Once its
        /// column is read, the field holds the column value or null. A loaded record still showing
        /// 0 therefore means either that the row held 0 or that the column was not read.
        /// </summary>
        private long? _optional90 = 0;
        private long? _optional91 = 0;
        /// <summary>
        /// Plain long fields are filled by unboxing with (long), so the column must hold a boxed
        /// long in every row. A NULL arrives as DBNull, and a boxed int cannot be unboxed to long;
        /// either one makes LoadAll throw InvalidCastException.
        /// </summary>
        private long _number03;
        private long _number04;
        /// <summary>
        /// Exposed as MediaPath. Like _text89, its empty-string start can be replaced by null when
        /// a row holds NULL.
        /// </summary>
        private string _text92 = "";
        private long _number05;
        private long _number06;
        private long _number07;
        private long _number08;
        private long _number09;
        private long _number10;
        private long _number11;
        /// <summary>
        /// Filled through an as byte[] conversion. A non-null column value of any other type
        /// therefore leaves this field null rather than throwing.
        /// </summary>
        private byte[] _blob12;
        private long _number13;
        private long _number14;
        /// <summary>
        /// Exposed as TrackNumber rather than under a name built from the field.
        /// </summary>
        private long? _optional93 = 0;
        private long? _optional94 = 0;
        /// <summary>
        /// Unlike the other nullable fields, this one starts as null. On a record where this column
        /// is not read, Optional95 returns null rather than 0.
        /// </summary>
        private long? _optional95 = null;
        private long _number15;
        private long _number16;
        private long _number17;
        private long _number18;
        private long _number19;
        /// <summary>
        /// Double fields are filled by (double) unboxing, which accepts only a boxed double. A
        /// boxed float, a boxed decimal or DBNull throws InvalidCastException in LoadAll.
        /// </summary>
        private double _measure20;
        private double _measure21;
        private double _measure22;
        private double _measure23;
        /// <summary>
        /// String fields with no initializer are null on a new record, and stay null unless their
        /// column is read and holds a string.
        /// </summary>
        private string _text24;
        private long _number25;
        private string _text26;
        private string _text27;
        private string _text28;
        private string _text29;
        private string _text30;
        private long _number31;
        private long _number32;
        private long _number33;
        private long _number34;
        private string _text35;
        private long _number36;
        private long _number37;
        private long _number38;
        private string _text39;
        private string _text40;
        private long _number41;
        private long _number42;
        private long _number43;
        private long _number44;
        private long _number45;
        private long _number46;
        private long _number47;
        private long _number48;
        private long _number49;
        private long _number50;
        private long _number51;
        private long _number52;
        private long _number53;
        private string _text54;
        private string _text55;
        private string _text56;
        private string _text57;
        private long _number58;
        private long _number59;
        private long _number60;
        private long _number61;
        /// <summary>
        /// The only double field outside the _measure20 to _measure23 run. It follows the same
        /// unboxing rule in LoadAll.
        /// </summary>
        private double _measure62;
        private long _number63;
        private long _number64;
        private long _number65;
        private long _number66;
        private long _number67;
        private long _number68;
        private long _number69;
        private long _number70;
        private long _number71;
        private long _number72;
        private long _number73;
        private long _number74;
        private long _number75;
        private long _number76;
        private long _number77;
        private long _number78;
        private long _number79;
        private long _number80;
        private long _number81;
        private long _number82;
        private long _number83;
        private long _number84;
        private long _number85;
        private long _number86;
        /// <summary>
        /// These four strings start as empty, so they behave like _text89 and _text92 rather than
        /// like the other string fields.
        /// </summary>
        private string _text96 = "";
        private string _text97 = "";
        private string _text98 = "";
        private string _text99 = "";
        private long _number87;
        private long _number88;
        /// <summary>
        /// Each getter returns its field unchanged. No property has a setter, so a record's values
        /// are fixed once LoadAll has filled it.
        /// </summary>
        internal long Id {
            get { return this._id; }
        }
        /// <summary>
        /// Returns _text89. The result may be an empty string, null, or the row's text.
        /// </summary>
        internal string Title {
            get { return this._text89; }
        }
        /// <summary>
        /// Returns _text02. Because that field has no initializer, the result is null whenever the
        /// column is not read or the row holds NULL.
        /// </summary>
        internal string Artist {
            get { return this._text02; }
        }
        /// <summary>
        /// Returns 0 when the column was not read, null when the row held NULL or a non-long value,
        /// and otherwise the stored long.
        /// </summary>
        internal long? Optional90 {
            get { return this._optional90; }
        }
        internal long? Optional91 {
            get { return this._optional91; }
        }
        internal long Number03 {
            get { return this._number03; }
        }
        internal long Number04 {
            get { return this._number04; }
        }
        /// <summary>
        /// Returns _text92, with the same null-or-empty cases as Title.
        /// </summary>
        internal string MediaPath {
            get { return this._text92; }
        }
        internal long Number05 {
            get { return this._number05; }
        }
        internal long Number06 {
            get { return this._number06; }
        }
        /// <summary>
        /// Returns _number07. The property name does not follow the field name, so a search for
        /// Number07 finds no getter.
        /// </summary>
        internal long Size {
            get { return this._number07; }
        }
        internal long Number08 {
            get { return this._number08; }
        }
        internal long Number09 {
            get { return this._number09; }
        }
        internal long Number10 {
            get { return this._number10; }
        }
        internal long Number11 {
            get { return this._number11; }
        }
        /// <summary>
        /// Hands out the stored array itself, not a copy. Changing its bytes changes what every
        /// later read of this record sees.
        /// </summary>
        internal byte[] Blob12 {
            get { return this._blob12; }
        }
        internal long Number13 {
            get { return this._number13; }
        }
        /// <summary>
        /// Returns _number14, which LoadAll fills through ordinalOfNumber14.
        /// </summary>
        internal long ModifiedTime {
            get { return this._number14; }
        }
        /// <summary>
        /// Returns _optional93 and is the only nullable getter not named after its field. It gives
        /// 0 when the column was not read and null when the row held NULL, so the two cases stay
        /// distinguishable.
        /// </summary>
        internal long? TrackNumber {
            get { return this._optional93; }
        }
        internal long Number15 {
            get { return this._number15; }
        }
        internal long Number16 {
            get { return this._number16; }
        }
        internal long Number17 {
            get { return this._number17; }
        }
        internal long Number18 {
            get { return this._number18; }
        }
        internal long Number19 {
            get { return this._number19; }
        }
        internal double Measure20 {
            get { return this._measure20; }
        }
        internal double Measure21 {
            get { return this._measure21; }
        }
        internal double Measure22 {
            get { return this._measure22; }
        }
        internal double Measure23 {
            get { return this._measure23; }
        }
        /// <summary>
        /// From here on, the getters follow the order in which LoadAll reads the columns, not the
        /// order in which the fields are declared.
        /// </summary>
        internal long? Optional94 {
            get { return this._optional94; }
        }
        /// <summary>
        /// Null both when the row held NULL and when the column was not read, because the field
        /// starts at null.
        /// </summary>
        internal long? Optional95 {
            get { return this._optional95; }
        }
        /// <summary>
        /// Returns null, never an empty string, when its column was not read or held NULL, since
        /// _text24 has no initializer.
        /// </summary>
        internal string Text24 {
            get { return this._text24; }
        }
        internal long Number25 {
            get { return this._number25; }
        }
        internal string Text26 {
            get { return this._text26; }
        }
        internal string Text27 {
            get { return this._text27; }
        }
        internal string Text28 {
            get { return this._text28; }
        }
        internal string Text29 {
            get { return this._text29; }
        }
        internal string Text30 {
            get { return this._text30; }
        }
        internal long Number31 {
            get { return this._number31; }
        }
        internal long Number32 {
            get { return this._number32; }
        }
        internal long Number33 {
            get { return this._number33; }
        }
        internal long Number34 {
            get { return this._number34; }
        }
        internal string Text35 {
            get { return this._text35; }
        }
        internal long Number36 {
            get { return this._number36; }
        }
        internal long Number37 {
            get { return this._number37; }
        }
        internal long Number38 {
            get { return this._number38; }
        }
        internal string Text39 {
            get { return this._text39; }
        }
        internal string Text40 {
            get { return this._text40; }
        }
        internal long Number41 {
            get { return this._number41; }
        }
        internal long Number42 {
            get { return this._number42; }
        }
        internal long Number43 {
            get { return this._number43; }
        }
        internal long Number44 {
            get { return this._number44; }
        }
        internal long Number45 {
            get { return this._number45; }
        }
        internal long Number46 {
            get { return this._number46; }
        }
        internal long Number47 {
            get { return this._number47; }
        }
        internal long Number48 {
            get { return this._number48; }
        }
        internal long Number49 {
            get { return this._number49; }
        }
        internal long Number50 {
            get { return this._number50; }
        }
        internal long Number51 {
            get { return this._number51; }
        }
        internal long Number52 {
            get { return this._number52; }
        }
        internal long Number53 {
            get { return this._number53; }
        }
        internal string Text54 {
            get { return this._text54; }
        }
        internal string Text55 {
            get { return this._text55; }
        }
        internal string Text56 {
            get { return this._text56; }
        }
        internal string Text57 {
            get { return this._text57; }
        }
        internal long Number58 {
            get { return this._number58; }
        }
        internal long Number59 {
            get { return this._number59; }
        }
        internal long Number60 {
            get { return this._number60; }
        }
        internal long Number61 {
            get { return this._number61; }
        }
        /// <summary>
        /// Returns 0.0 when its column was not read, because double fields have no initializer.
        /// </summary>
        internal double Measure62 {
            get { return this._measure62; }
        }
        internal long Number63 {
            get { return this._number63; }
        }
        internal long Number64 {
            get { return this._number64; }
        }
        internal long Number65 {
            get { return this._number65; }
        }
        internal long Number66 {
            get { return this._number66; }
        }
        internal long Number67 {
            get { return this._number67; }
        }
        internal long Number68 {
            get { return this._number68; }
        }
        internal long Number69 {
            get { return this._number69; }
        }
        internal long Number70 {
            get { return this._number70; }
        }
        internal long Number71 {
            get { return this._number71; }
        }
        internal long Number72 {
            get { return this._number72; }
        }
        internal long Number73 {
            get { return this._number73; }
        }
        internal long Number74 {
            get { return this._number74; }
        }
        internal long Number75 {
            get { return this._number75; }
        }
        internal long Number76 {
            get { return this._number76; }
        }
        internal long Number77 {
            get { return this._number77; }
        }
        internal long Number78 {
            get { return this._number78; }
        }
        internal long Number79 {
            get { return this._number79; }
        }
        internal long Number80 {
            get { return this._number80; }
        }
        internal long Number81 {
            get { return this._number81; }
        }
        internal long Number82 {
            get { return this._number82; }
        }
        internal long Number83 {
            get { return this._number83; }
        }
        internal long Number84 {
            get { return this._number84; }
        }
        internal long Number85 {
            get { return this._number85; }
        }
        internal long Number86 {
            get { return this._number86; }
        }
        /// <summary>
        /// Returns _text96. Like Title, it can be the empty initializer, null, or the row's text.
        /// </summary>
        internal string Text96 {
            get { return this._text96; }
        }
        internal string Text97 {
            get { return this._text97; }
        }
        internal string Text98 {
            get { return this._text98; }
        }
        internal string Text99 {
            get { return this._text99; }
        }
        /// <summary>
        /// The last two long getters follow the trailing strings, matching the last two columns
        /// LoadAll reads.
        /// </summary>
        internal long Number87 {
            get { return this._number87; }
        }
        internal long Number88 {
            get { return this._number88; }
        }
        /// <summary>
        /// Runs one query and returns a new dictionary mapping each row's id to a PageRecord. The
        /// command text and every column name come from StringTable, so the reader's columns are
        /// matched by name, not by position. The transaction defaults to null and, like the
        /// connection, is passed unchanged to CommandFactory.CreateCommand. The connection is
        /// neither opened nor closed here, so its state is the caller's concern. Any exception from
        /// CreateCommand, ExecuteReader, GetOrdinal, a cast or Add propagates, and no partial
        /// dictionary is returned.
        /// </summary>
        internal static Dictionary<long, PageRecord> LoadAll(ConnectionFactory CommandFactory, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            // Filled only by the Add below, once per row.
            Dictionary<long, PageRecord> ret = new Dictionary<long, PageRecord>();
            // Created before the try. If CreateCommand throws, there is nothing to dispose and the
            // finally block is never entered; once it returns, the finally block owns disposal.
            System.Data.Common.DbCommand cmd = CommandFactory.CreateCommand(StringTable.Get(14257), connection, transaction);
            // The reader declared just inside this block is disposed when the block exits. That
            // happens before the finally block runs, so the reader is always closed before its
            // command is disposed.
            try {
                using System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                // Each column's ordinal is looked up once, before the first Read call, and reused
                // for every row. The per-row work is then indexed access rather than a name
                // search, and the lookup order need not match the query's column order.
                int ordinalOfId = rdr.GetOrdinal(StringTable.Get(10029));
                int ordinalOfText89 = rdr.GetOrdinal(StringTable.Get(14306));
                int ordinalOfText02 = rdr.GetOrdinal(StringTable.Get(14317));
                int ordinalOfOptional90 = rdr.GetOrdinal(StringTable.Get(14338));
                int ordinalOfOptional91 = rdr.GetOrdinal(StringTable.Get(14359));
                int ordinalOfNumber03 = rdr.GetOrdinal(StringTable.Get(10732));
                int ordinalOfNumber04 = rdr.GetOrdinal(StringTable.Get(14382));
                int ordinalOfText92 = rdr.GetOrdinal(StringTable.Get(14409));
                int ordinalOfNumber05 = rdr.GetOrdinal(StringTable.Get(14426));
                int ordinalOfNumber06 = rdr.GetOrdinal(StringTable.Get(13158));
                int ordinalOfNumber07 = rdr.GetOrdinal(StringTable.Get(14445));
                int ordinalOfNumber08 = rdr.GetOrdinal(StringTable.Get(14464));
                int ordinalOfNumber09 = rdr.GetOrdinal(StringTable.Get(14489));
                int ordinalOfNumber10 = rdr.GetOrdinal(StringTable.Get(14508));
                int ordinalOfNumber11 = rdr.GetOrdinal(StringTable.Get(14547));
                // The blob column is located by name like every other column. Its ordinal is used
                // only for the IsDBNull test and the single GetValue call below.
                int ordinalOfBlob12 = rdr.GetOrdinal(StringTable.Get(14584));
                int ordinalOfNumber13 = rdr.GetOrdinal(StringTable.Get(14603));
                int ordinalOfNumber14 = rdr.GetOrdinal(StringTable.Get(13183));
                int ordinalOfOptional93 = rdr.GetOrdinal(StringTable.Get(14624));
                int ordinalOfNumber15 = rdr.GetOrdinal(StringTable.Get(14633));
                int ordinalOfNumber16 = rdr.GetOrdinal(StringTable.Get(14662));
                int ordinalOfNumber17 = rdr.GetOrdinal(StringTable.Get(14703));
                int ordinalOfNumber18 = rdr.GetOrdinal(StringTable.Get(14736));
                int ordinalOfNumber19 = rdr.GetOrdinal(StringTable.Get(14771));
                int ordinalOfMeasure20 = rdr.GetOrdinal(StringTable.Get(14812));
                int ordinalOfMeasure21 = rdr.GetOrdinal(StringTable.Get(14839));
                int ordinalOfMeasure22 = rdr.GetOrdinal(StringTable.Get(14864));
                int ordinalOfMeasure23 = rdr.GetOrdinal(StringTable.Get(14891));
                int ordinalOfOptional94 = rdr.GetOrdinal(StringTable.Get(14928));
                int ordinalOfOptional95 = rdr.GetOrdinal(StringTable.Get(14935));
                // String and long ordinals are interleaved here exactly as the fields are read in
                // the loop. Moving a lookup does not change results, but keeping the order
                // parallel makes the two lists easy to compare.
                int ordinalOfText24 = rdr.GetOrdinal(StringTable.Get(14966));
                int ordinalOfNumber25 = rdr.GetOrdinal(StringTable.Get(12293));
                int ordinalOfText26 = rdr.GetOrdinal(StringTable.Get(14985));
                int ordinalOfText27 = rdr.GetOrdinal(StringTable.Get(15000));
                int ordinalOfText28 = rdr.GetOrdinal(StringTable.Get(13312));
                int ordinalOfText29 = rdr.GetOrdinal(StringTable.Get(15017));
                int ordinalOfText30 = rdr.GetOrdinal(StringTable.Get(15050));
                int ordinalOfNumber31 = rdr.GetOrdinal(StringTable.Get(15095));
                int ordinalOfNumber32 = rdr.GetOrdinal(StringTable.Get(15128));
                int ordinalOfNumber33 = rdr.GetOrdinal(StringTable.Get(15157));
                int ordinalOfNumber34 = rdr.GetOrdinal(StringTable.Get(15180));
                int ordinalOfText35 = rdr.GetOrdinal(StringTable.Get(15223));
                int ordinalOfNumber36 = rdr.GetOrdinal(StringTable.Get(15242));
                int ordinalOfNumber37 = rdr.GetOrdinal(StringTable.Get(15281));
                int ordinalOfNumber38 = rdr.GetOrdinal(StringTable.Get(15336));
                int ordinalOfText39 = rdr.GetOrdinal(StringTable.Get(15357));
                int ordinalOfText40 = rdr.GetOrdinal(StringTable.Get(10821));
                int ordinalOfNumber41 = rdr.GetOrdinal(StringTable.Get(15384));
                int ordinalOfNumber42 = rdr.GetOrdinal(StringTable.Get(15405));
                int ordinalOfNumber43 = rdr.GetOrdinal(StringTable.Get(15434));
                int ordinalOfNumber44 = rdr.GetOrdinal(StringTable.Get(15461));
                int ordinalOfNumber45 = rdr.GetOrdinal(StringTable.Get(15482));
                int ordinalOfNumber46 = rdr.GetOrdinal(StringTable.Get(15507));
                int ordinalOfNumber47 = rdr.GetOrdinal(StringTable.Get(15538));
                int ordinalOfNumber48 = rdr.GetOrdinal(StringTable.Get(15551));
                int ordinalOfNumber49 = rdr.GetOrdinal(StringTable.Get(15578));
                int ordinalOfNumber50 = rdr.GetOrdinal(StringTable.Get(15609));
                int ordinalOfNumber51 = rdr.GetOrdinal(StringTable.Get(15644));
                int ordinalOfNumber52 = rdr.GetOrdinal(StringTable.Get(15673));
                int ordinalOfNumber53 = rdr.GetOrdinal(StringTable.Get(15708));
                int ordinalOfText54 = rdr.GetOrdinal(StringTable.Get(15735));
                int ordinalOfText55 = rdr.GetOrdinal(StringTable.Get(15784));
                int ordinalOfText56 = rdr.GetOrdinal(StringTable.Get(15807));
                int ordinalOfText57 = rdr.GetOrdinal(StringTable.Get(15826));
                int ordinalOfNumber58 = rdr.GetOrdinal(StringTable.Get(15851));
                int ordinalOfNumber59 = rdr.GetOrdinal(StringTable.Get(15878));
                int ordinalOfNumber60 = rdr.GetOrdinal(StringTable.Get(15919));
                int ordinalOfNumber61 = rdr.GetOrdinal(StringTable.Get(15970));
                // The ordinal for the lone later double column. It is read with the same (double)
                // unboxing as the earlier measure columns.
                int ordinalOfMeasure62 = rdr.GetOrdinal(StringTable.Get(15995));
                int ordinalOfNumber63 = rdr.GetOrdinal(StringTable.Get(16018));
                int ordinalOfNumber64 = rdr.GetOrdinal(StringTable.Get(16035));
                int ordinalOfNumber65 = rdr.GetOrdinal(StringTable.Get(16080));
                int ordinalOfNumber66 = rdr.GetOrdinal(StringTable.Get(16125));
                int ordinalOfNumber67 = rdr.GetOrdinal(StringTable.Get(16170));
                int ordinalOfNumber68 = rdr.GetOrdinal(StringTable.Get(16223));
                int ordinalOfNumber69 = rdr.GetOrdinal(StringTable.Get(16268));
                int ordinalOfNumber70 = rdr.GetOrdinal(StringTable.Get(16303));
                int ordinalOfNumber71 = rdr.GetOrdinal(StringTable.Get(16358));
                int ordinalOfNumber72 = rdr.GetOrdinal(StringTable.Get(16377));
                int ordinalOfNumber73 = rdr.GetOrdinal(StringTable.Get(16392));
                int ordinalOfNumber74 = rdr.GetOrdinal(StringTable.Get(16423));
                int ordinalOfNumber75 = rdr.GetOrdinal(StringTable.Get(16472));
                int ordinalOfNumber76 = rdr.GetOrdinal(StringTable.Get(16529));
                int ordinalOfNumber77 = rdr.GetOrdinal(StringTable.Get(16568));
                int ordinalOfNumber78 = rdr.GetOrdinal(StringTable.Get(16607));
                int ordinalOfNumber79 = rdr.GetOrdinal(StringTable.Get(16634));
                int ordinalOfNumber80 = rdr.GetOrdinal(StringTable.Get(10838));
                int ordinalOfNumber81 = rdr.GetOrdinal(StringTable.Get(10419));
                int ordinalOfNumber82 = rdr.GetOrdinal(StringTable.Get(16645));
                int ordinalOfNumber83 = rdr.GetOrdinal(StringTable.Get(16680));
                int ordinalOfNumber84 = rdr.GetOrdinal(StringTable.Get(10448));
                int ordinalOfNumber85 = rdr.GetOrdinal(StringTable.Get(16709));
                int ordinalOfNumber86 = rdr.GetOrdinal(StringTable.Get(16750));
                int ordinalOfText96 = rdr.GetOrdinal(StringTable.Get(16785));
                int ordinalOfText97 = rdr.GetOrdinal(StringTable.Get(16806));
                int ordinalOfText98 = rdr.GetOrdinal(StringTable.Get(16831));
                int ordinalOfText99 = rdr.GetOrdinal(StringTable.Get(16878));
                int ordinalOfNumber87 = rdr.GetOrdinal(StringTable.Get(16899));
                // The last lookup. All ordinals are fixed from here on, and each one is compared
                // with zero in the loop for every row.
                int ordinalOfNumber88 = rdr.GetOrdinal(StringTable.Get(16916));
                // Reads until Read returns false. An empty result set skips the
                // body entirely.
                while (rdr.Read()) {
                    // A fresh instance for every row, so no value carries over from the previous
                    // row. Fields whose column is not read keep their initializers for this row.
                    PageRecord value = new PageRecord();
                    // If the id column is missing, every record keeps _id at 0, and every row is
                    // added under the same key 0.
                    if (ordinalOfId >= 0)
                        value._id = (long)rdr.GetValue(ordinalOfId);
                    // The empty-string initializer survives only when this column is missing from
                    // the result. When the column is present and the row holds NULL, the field is
                    // set to null. Callers of Title, MediaPath and Text96 through Text99 must
                    // therefore handle both null and "".
                    if (ordinalOfText89 >= 0)
                        value._text89 = !rdr.IsDBNull(ordinalOfText89) ? rdr.GetValue(ordinalOfText89) as string
                        : null;
                    // Strings are checked with IsDBNull first because a NULL arrives as
                    // DBNull.Value. The as string conversion turns DBNull, or any other non-string
                    // value, into null rather than throwing.
                    if (ordinalOfText02 >= 0)
                        value._text02 = !rdr.IsDBNull(ordinalOfText02) ? rdr.GetValue(ordinalOfText02) as string
                        : null;
                    // Nullable longs use as long?, which yields null for NULL and also for a boxed
                    // int or any other non-long type. For example, a boxed int 5 gives null here,
                    // while (long) on the same boxed int throws.
                    if (ordinalOfOptional90 >= 0)
                        value._optional90 = !rdr.IsDBNull(ordinalOfOptional90) ? rdr.GetValue(ordinalOfOptional90) as long?
                        : null;
                    if (ordinalOfOptional91 >= 0)
                        value._optional91 = !rdr.IsDBNull(ordinalOfOptional91) ? rdr.GetValue(ordinalOfOptional91) as long?
                        : null;
                    // No IsDBNull check: a NULL in this column throws InvalidCastException from
                    // the unboxing cast and ends the load. The reader and command are still
                    // disposed on the way out.
                    if (ordinalOfNumber03 >= 0)
                        value._number03 = (long)rdr.GetValue(ordinalOfNumber03);
                    if (ordinalOfNumber04 >= 0)
                        value._number04 = (long)rdr.GetValue(ordinalOfNumber04);
                    // Feeds MediaPath. A NULL row replaces the empty-string start with null.
                    if (ordinalOfText92 >= 0)
                        value._text92 = !rdr.IsDBNull(ordinalOfText92) ? rdr.GetValue(ordinalOfText92) as string
                        : null;
                    if (ordinalOfNumber05 >= 0)
                        value._number05 = (long)rdr.GetValue(ordinalOfNumber05);
                    if (ordinalOfNumber06 >= 0)
                        value._number06 = (long)rdr.GetValue(ordinalOfNumber06);
                    // Feeds Size, and follows the same boxed-long rule as every plain long field.
                    if (ordinalOfNumber07 >= 0)
                        value._number07 = (long)rdr.GetValue(ordinalOfNumber07);
                    if (ordinalOfNumber08 >= 0)
                        value._number08 = (long)rdr.GetValue(ordinalOfNumber08);
                    if (ordinalOfNumber09 >= 0)
                        value._number09 = (long)rdr.GetValue(ordinalOfNumber09);
                    if (ordinalOfNumber10 >= 0)
                        value._number10 = (long)rdr.GetValue(ordinalOfNumber10);
                    if (ordinalOfNumber11 >= 0)
                        value._number11 = (long)rdr.GetValue(ordinalOfNumber11);
                    // The array is whatever object GetValue returns for this column. The IsDBNull
                    // test keeps DBNull out, and as byte[] turns any other non-array value into
                    // null.
                    if (ordinalOfBlob12 >= 0)
                        value._blob12 = !rdr.IsDBNull(ordinalOfBlob12) ? rdr.GetValue(ordinalOfBlob12) as byte[]
                        : null;
                    if (ordinalOfNumber13 >= 0)
                        value._number13 = (long)rdr.GetValue(ordinalOfNumber13);
                    // Feeds ModifiedTime. It must be a boxed long in every row, like the other
                    // plain long columns.
                    if (ordinalOfNumber14 >= 0)
                        value._number14 = (long)rdr.GetValue(ordinalOfNumber14);
                    // Feeds TrackNumber. On a NULL row, the initial 0 is replaced by null.
                    if (ordinalOfOptional93 >= 0)
                        value._optional93 = !rdr.IsDBNull(ordinalOfOptional93) ? rdr.GetValue(ordinalOfOptional93) as long?
                        : null;
                    if (ordinalOfNumber15 >= 0)
                        value._number15 = (long)rdr.GetValue(ordinalOfNumber15);
                    if (ordinalOfNumber16 >= 0)
                        value._number16 = (long)rdr.GetValue(ordinalOfNumber16);
                    if (ordinalOfNumber17 >= 0)
                        value._number17 = (long)rdr.GetValue(ordinalOfNumber17);
                    if (ordinalOfNumber18 >= 0)
                        value._number18 = (long)rdr.GetValue(ordinalOfNumber18);
                    if (ordinalOfNumber19 >= 0)
                        value._number19 = (long)rdr.GetValue(ordinalOfNumber19);
                    // (double) unboxing accepts only a boxed double. A boxed float such as 1.5f
                    // throws InvalidCastException even though the value itself would convert.
                    if (ordinalOfMeasure20 >= 0)
                        value._measure20 = (double)rdr.GetValue(ordinalOfMeasure20);
                    if (ordinalOfMeasure21 >= 0)
                        value._measure21 = (double)rdr.GetValue(ordinalOfMeasure21);
                    if (ordinalOfMeasure22 >= 0)
                        value._measure22 = (double)rdr.GetValue(ordinalOfMeasure22);
                    if (ordinalOfMeasure23 >= 0)
                        value._measure23 = (double)rdr.GetValue(ordinalOfMeasure23);
                    if (ordinalOfOptional94 >= 0)
                        value._optional94 = !rdr.IsDBNull(ordinalOfOptional94) ? rdr.GetValue(ordinalOfOptional94) as long?
                        : null;
                    // Because _optional95 already starts at null, a NULL row leaves it exactly as
                    // a missed column would.
                    if (ordinalOfOptional95 >= 0)
                        value._optional95 = !rdr.IsDBNull(ordinalOfOptional95) ? rdr.GetValue(ordinalOfOptional95) as long?
                        : null;
                    if (ordinalOfText24 >= 0)
                        value._text24 = !rdr.IsDBNull(ordinalOfText24) ? rdr.GetValue(ordinalOfText24) as string
                        : null;
                    // A lone long column between two string columns, read with the same unboxing
                    // cast.
                    if (ordinalOfNumber25 >= 0)
                        value._number25 = (long)rdr.GetValue(ordinalOfNumber25);
                    if (ordinalOfText26 >= 0)
                        value._text26 = !rdr.IsDBNull(ordinalOfText26) ? rdr.GetValue(ordinalOfText26) as string
                        : null;
                    if (ordinalOfText27 >= 0)
                        value._text27 = !rdr.IsDBNull(ordinalOfText27) ? rdr.GetValue(ordinalOfText27) as string
                        : null;
                    if (ordinalOfText28 >= 0)
                        value._text28 = !rdr.IsDBNull(ordinalOfText28) ? rdr.GetValue(ordinalOfText28) as string
                        : null;
                    if (ordinalOfText29 >= 0)
                        value._text29 = !rdr.IsDBNull(ordinalOfText29) ? rdr.GetValue(ordinalOfText29) as string
                        : null;
                    if (ordinalOfText30 >= 0)
                        value._text30 = !rdr.IsDBNull(ordinalOfText30) ? rdr.GetValue(ordinalOfText30) as string
                        : null;
                    if (ordinalOfNumber31 >= 0)
                        value._number31 = (long)rdr.GetValue(ordinalOfNumber31);
                    if (ordinalOfNumber32 >= 0)
                        value._number32 = (long)rdr.GetValue(ordinalOfNumber32);
                    if (ordinalOfNumber33 >= 0)
                        value._number33 = (long)rdr.GetValue(ordinalOfNumber33);
                    if (ordinalOfNumber34 >= 0)
                        value._number34 = (long)rdr.GetValue(ordinalOfNumber34);
                    // Read with the same IsDBNull then as string pattern as the other nullable
                    // text columns.
                    if (ordinalOfText35 >= 0)
                        value._text35 = !rdr.IsDBNull(ordinalOfText35) ? rdr.GetValue(ordinalOfText35) as string
                        : null;
                    if (ordinalOfNumber36 >= 0)
                        value._number36 = (long)rdr.GetValue(ordinalOfNumber36);
                    if (ordinalOfNumber37 >= 0)
                        value._number37 = (long)rdr.GetValue(ordinalOfNumber37);
                    if (ordinalOfNumber38 >= 0)
                        value._number38 = (long)rdr.GetValue(ordinalOfNumber38);
                    if (ordinalOfText39 >= 0)
                        value._text39 = !rdr.IsDBNull(ordinalOfText39) ? rdr.GetValue(ordinalOfText39) as string
                        : null;
                    if (ordinalOfText40 >= 0)
                        value._text40 = !rdr.IsDBNull(ordinalOfText40) ? rdr.GetValue(ordinalOfText40) as string
                        : null;
                    if (ordinalOfNumber41 >= 0)
                        value._number41 = (long)rdr.GetValue(ordinalOfNumber41);
                    if (ordinalOfNumber42 >= 0)
                        value._number42 = (long)rdr.GetValue(ordinalOfNumber42);
                    if (ordinalOfNumber43 >= 0)
                        value._number43 = (long)rdr.GetValue(ordinalOfNumber43);
                    if (ordinalOfNumber44 >= 0)
                        value._number44 = (long)rdr.GetValue(ordinalOfNumber44);
                    if (ordinalOfNumber45 >= 0)
                        value._number45 = (long)rdr.GetValue(ordinalOfNumber45);
                    if (ordinalOfNumber46 >= 0)
                        value._number46 = (long)rdr.GetValue(ordinalOfNumber46);
                    if (ordinalOfNumber47 >= 0)
                        value._number47 = (long)rdr.GetValue(ordinalOfNumber47);
                    if (ordinalOfNumber48 >= 0)
                        value._number48 = (long)rdr.GetValue(ordinalOfNumber48);
                    if (ordinalOfNumber49 >= 0)
                        value._number49 = (long)rdr.GetValue(ordinalOfNumber49);
                    if (ordinalOfNumber50 >= 0)
                        value._number50 = (long)rdr.GetValue(ordinalOfNumber50);
                    if (ordinalOfNumber51 >= 0)
                        value._number51 = (long)rdr.GetValue(ordinalOfNumber51);
                    if (ordinalOfNumber52 >= 0)
                        value._number52 = (long)rdr.GetValue(ordinalOfNumber52);
                    if (ordinalOfNumber53 >= 0)
                        value._number53 = (long)rdr.GetValue(ordinalOfNumber53);
                    // The start of four consecutive string columns. Each keeps null as its
                    // starting value, so only a string read here makes it non-null.
                    if (ordinalOfText54 >= 0)
                        value._text54 = !rdr.IsDBNull(ordinalOfText54) ? rdr.GetValue(ordinalOfText54) as string
                        : null;
                    if (ordinalOfText55 >= 0)
                        value._text55 = !rdr.IsDBNull(ordinalOfText55) ? rdr.GetValue(ordinalOfText55) as string
                        : null;
                    if (ordinalOfText56 >= 0)
                        value._text56 = !rdr.IsDBNull(ordinalOfText56) ? rdr.GetValue(ordinalOfText56) as string
                        : null;
                    if (ordinalOfText57 >= 0)
                        value._text57 = !rdr.IsDBNull(ordinalOfText57) ? rdr.GetValue(ordinalOfText57) as string
                        : null;
                    if (ordinalOfNumber58 >= 0)
                        value._number58 = (long)rdr.GetValue(ordinalOfNumber58);
                    if (ordinalOfNumber59 >= 0)
                        value._number59 = (long)rdr.GetValue(ordinalOfNumber59);
                    if (ordinalOfNumber60 >= 0)
                        value._number60 = (long)rdr.GetValue(ordinalOfNumber60);
                    if (ordinalOfNumber61 >= 0)
                        value._number61 = (long)rdr.GetValue(ordinalOfNumber61);
                    // Shares the boxed-double requirement with the earlier measure columns. Its
                    // field stays 0.0 if the column is not read.
                    if (ordinalOfMeasure62 >= 0)
                        value._measure62 = (double)rdr.GetValue(ordinalOfMeasure62);
                    if (ordinalOfNumber63 >= 0)
                        value._number63 = (long)rdr.GetValue(ordinalOfNumber63);
                    if (ordinalOfNumber64 >= 0)
                        value._number64 = (long)rdr.GetValue(ordinalOfNumber64);
                    if (ordinalOfNumber65 >= 0)
                        value._number65 = (long)rdr.GetValue(ordinalOfNumber65);
                    if (ordinalOfNumber66 >= 0)
                        value._number66 = (long)rdr.GetValue(ordinalOfNumber66);
                    if (ordinalOfNumber67 >= 0)
                        value._number67 = (long)rdr.GetValue(ordinalOfNumber67);
                    if (ordinalOfNumber68 >= 0)
                        value._number68 = (long)rdr.GetValue(ordinalOfNumber68);
                    if (ordinalOfNumber69 >= 0)
                        value._number69 = (long)rdr.GetValue(ordinalOfNumber69);
                    if (ordinalOfNumber70 >= 0)
                        value._number70 = (long)rdr.GetValue(ordinalOfNumber70);
                    if (ordinalOfNumber71 >= 0)
                        value._number71 = (long)rdr.GetValue(ordinalOfNumber71);
                    if (ordinalOfNumber72 >= 0)
                        value._number72 = (long)rdr.GetValue(ordinalOfNumber72);
                    if (ordinalOfNumber73 >= 0)
                        value._number73 = (long)rdr.GetValue(ordinalOfNumber73);
                    if (ordinalOfNumber74 >= 0)
                        value._number74 = (long)rdr.GetValue(ordinalOfNumber74);
                    if (ordinalOfNumber75 >= 0)
                        value._number75 = (long)rdr.GetValue(ordinalOfNumber75);
                    if (ordinalOfNumber76 >= 0)
                        value._number76 = (long)rdr.GetValue(ordinalOfNumber76);
                    if (ordinalOfNumber77 >= 0)
                        value._number77 = (long)rdr.GetValue(ordinalOfNumber77);
                    if (ordinalOfNumber78 >= 0)
                        value._number78 = (long)rdr.GetValue(ordinalOfNumber78);
                    if (ordinalOfNumber79 >= 0)
                        value._number79 = (long)rdr.GetValue(ordinalOfNumber79);
                    // The long columns from here on keep the same pattern. Each assignment is
                    // independent, so their order affects nothing but readability.
                    if (ordinalOfNumber80 >= 0)
                        value._number80 = (long)rdr.GetValue(ordinalOfNumber80);
                    if (ordinalOfNumber81 >= 0)
                        value._number81 = (long)rdr.GetValue(ordinalOfNumber81);
                    if (ordinalOfNumber82 >= 0)
                        value._number82 = (long)rdr.GetValue(ordinalOfNumber82);
                    if (ordinalOfNumber83 >= 0)
                        value._number83 = (long)rdr.GetValue(ordinalOfNumber83);
                    if (ordinalOfNumber84 >= 0)
                        value._number84 = (long)rdr.GetValue(ordinalOfNumber84);
                    if (ordinalOfNumber85 >= 0)
                        value._number85 = (long)rdr.GetValue(ordinalOfNumber85);
                    if (ordinalOfNumber86 >= 0)
                        value._number86 = (long)rdr.GetValue(ordinalOfNumber86);
                    // The four trailing strings start as empty. After these reads each one holds
                    // the column text or null, and keeps the empty string only when its column is
                    // not read.
                    if (ordinalOfText96 >= 0)
                        value._text96 = !rdr.IsDBNull(ordinalOfText96) ? rdr.GetValue(ordinalOfText96) as string
                        : null;
                    if (ordinalOfText97 >= 0)
                        value._text97 = !rdr.IsDBNull(ordinalOfText97) ? rdr.GetValue(ordinalOfText97) as string
                        : null;
                    if (ordinalOfText98 >= 0)
                        value._text98 = !rdr.IsDBNull(ordinalOfText98) ? rdr.GetValue(ordinalOfText98) as string
                        : null;
                    if (ordinalOfText99 >= 0)
                        value._text99 = !rdr.IsDBNull(ordinalOfText99) ? rdr.GetValue(ordinalOfText99) as string
                        : null;
                    // The final two long columns. Once they are read, the record is complete and
                    // ready to be added.
                    if (ordinalOfNumber87 >= 0)
                        value._number87 = (long)rdr.GetValue(ordinalOfNumber87);
                    if (ordinalOfNumber88 >= 0)
                        value._number88 = (long)rdr.GetValue(ordinalOfNumber88);
                    // Keyed by the id just read, so the dictionary holds one entry per row. A
                    // repeated id makes Add throw ArgumentException, and the dictionary is
                    // discarded with the exception. For example, rows with ids 7, 9 and 7 add 7
                    // and 9, then throw on the second 7.
                    ret.Add(value._id, value);
                }
            }
            finally {
                // This runs even when a cast or read above throws, so the command is
                // disposed on every path out of the try block.
                if (cmd != null)
                    cmd.Dispose();
            }
            // Reached only after Read has reported no further rows. An empty result gives an
            // empty, non-null dictionary.
            return ret;
        }
    }
}
