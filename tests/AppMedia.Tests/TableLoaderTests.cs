using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// An in-memory SQLite database opened through the product's SqliteDatabase; rows go in with
    /// parameters @p0, @p1, ...
    /// </summary>
    internal sealed class TestDb : IDisposable {
        internal readonly SqliteDatabase Database;
        internal readonly ConnectionFactory Factory = new ConnectionFactory(":memory:");
        internal readonly DbConnection Connection;

        internal TestDb(string path = ":memory:") {
            Database = new SqliteDatabase(path);
            Connection = Database.OpenConnection();
        }

        internal TestDb Exec(string sql, params object[] values) {
            using (DbCommand command = Database.CreateCommand(sql, Connection)) {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.Add(new SQLiteParameter("@p" + i, values[i] ?? DBNull.Value));
                command.ExecuteNonQuery();
            }
            return this;
        }

        public void Dispose() {
            Connection.Dispose();
        }
    }

    public class TableLoaderTests {
        [Fact]
        public void VersionRecordReadsPlaylistRowsAndNullsAsNull() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE Playlist (DateCreated INTEGER, DateLastAccessed INTEGER, Name TEXT, DateLastOutput INTEGER, DateLastManualUpdate INTEGER, FileName TEXT, ImageData BLOB, SearchCriteria BLOB)")
                  .Exec("INSERT INTO Playlist VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 7L, null, "Mix", 30L, null, "mix.m3u", new byte[] { 1, 2 }, null);

                VersionRecord record = VersionRecord.LoadAll(db.Factory, db.Connection)[7];

                Assert.Null(record.PublishedTicks);
                Assert.Equal("Mix", record.Label);
                Assert.Equal(30L, record.RetiredTicks);
                Assert.Null(record.ArchivedTicks);
                Assert.Equal("mix.m3u", record.Note);
                Assert.Equal(new byte[] { 1, 2 }, record.Signature);
                Assert.Null(record.Checksum);
            }
        }

        [Fact]
        public void SmartPlaylistRecordReadsRowsAndANullNameReplacesTheEmptyDefault() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE SmartPlaylist (DateCreated INTEGER, Name TEXT, SearchCriteria TEXT, ImageData BLOB, SecondsPerUpdate INTEGER, NodeID INTEGER, RefreshSignMode INTEGER)")
                  .Exec("INSERT INTO SmartPlaylist VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1L, "Recent", "added>7", new byte[] { 9 }, 60L, 4L, 0L)
                  .Exec("INSERT INTO SmartPlaylist VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 2L, null, null, null, 0L, 0L, 0L);

                Dictionary<long, SmartPlaylistRecord> records = SmartPlaylistRecord.LoadAll(db.Factory, db.Connection);

                Assert.Equal("Recent", records[1].Summary);
                Assert.Equal("added>7", records[1].Title);
                Assert.Equal(new byte[] { 9 }, records[1].Payload);
                Assert.Equal(60L, records[1].CreatedTicks);
                Assert.Equal(4L, records[1].ModifiedTicks);
                Assert.Null(records[2].Summary);
                Assert.Null(records[2].Title);
            }
        }

        [Fact]
        public void PlaylistItemRecordReadsRowsAndARepeatedKeyFailsTheLoad() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE PlaylistItem (DateCreated INTEGER, PlaylistPosition INTEGER)")
                  .Exec("INSERT INTO PlaylistItem VALUES (@p0, @p1)", 5L, 2L)
                  .Exec("INSERT INTO PlaylistItem VALUES (@p0, @p1)", 6L, null);

                Dictionary<long, PlaylistItemRecord> records = PlaylistItemRecord.LoadAll(db.Factory, db.Connection);
                Assert.Equal(2L, records[5].ExpiresTicks);
                Assert.Null(records[6].ExpiresTicks);

                db.Exec("INSERT INTO PlaylistItem VALUES (@p0, @p1)", 5L, 3L);
                Assert.Throws<ArgumentException>(() => PlaylistItemRecord.LoadAll(db.Factory, db.Connection));
                // The failed load leaves no reader behind that keeps the table locked.
                db.Exec("DROP TABLE PlaylistItem");
            }
        }

        [Fact]
        public void ItemRecordReadsToneLibraryItems() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE ToneLibraryItem (Id INTEGER, AlbumId INTEGER, Title TEXT, SampleData, BasicModeModelId INTEGER, SerializedModelId INTEGER, FullyConvertedModelId INTEGER, AdvancedModeModelId INTEGER)")
                  .Exec("INSERT INTO ToneLibraryItem VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 3L, 1L, "Clean", "clean.wav", 9L, 10L, 11L, 12L)
                  .Exec("INSERT INTO ToneLibraryItem VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 4L, 1L, null, new byte[] { 4 }, 9L, 0L, 0L, 0L);

                Dictionary<long, ItemRecord> items = ItemRecord.LoadAll(db.Factory, db.Connection);

                Assert.Equal("Clean", items[3].Name);
                Assert.Equal("clean.wav", items[3].Title);
                Assert.Equal(new long[] { 10, 11, 12 }, new long[] { items[3].Size, items[3].Version, items[3].Revision });
                Assert.Null(items[4].Name);
                Assert.Equal(new byte[] { 4 }, items[4].Content);
            }
        }

        [Fact]
        public void DetailAndPrimaryRecordsAreKeyedByRowid() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE MED (ID INTEGER, PreviousID INTEGER, NextID INTEGER, Size INTEGER, ArtistTagID INTEGER, ComposerTagID INTEGER, AlbumTagID INTEGER, YearInt INTEGER, EnumFileTypeInt INTEGER, EnumFileFormatInt INTEGER, FileNameTagID INTEGER, TrackNameTagID INTEGER)")
                  .Exec("CREATE TABLE ALB (ID INTEGER, PreviousID INTEGER, NextID INTEGER, AlbumArtBlob BLOB)");
                for (int i = 0; i < 2; i++) {
                    // The same ID twice: only the rowid tells the rows apart.
                    db.Exec("INSERT INTO MED (ID, PreviousID, Size, YearInt, TrackNameTagID) VALUES (@p0, @p1, @p2, @p3, @p4)", 40L, null, 1000L + i, 1999L, 7L);
                    db.Exec("INSERT INTO ALB (ID, PreviousID, NextID) VALUES (@p0, @p1, @p2)", 50L, 49L, 51L);
                }

                Dictionary<long, DetailRecord> details = DetailRecord.LoadAll(db.Database, db.Connection);
                Dictionary<long, PrimaryRecord> albums = PrimaryRecord.LoadAll(db.Database, db.Connection);

                Assert.Equal(new long[] { 1, 2 }, details.Keys);
                Assert.Equal(40L, details[2].ParentId);
                Assert.Null(details[2].OwnerId);
                Assert.Equal(1001L, details[2].StartDay);
                Assert.Equal(1999L, details[2].Weight);
                Assert.Equal(7L, details[2].Notes);
                Assert.Equal(new long[] { 1, 2 }, albums.Keys);
                Assert.Equal(50L, albums[1].ParentId);
                Assert.Equal(49L, albums[1].OwnerId);
                Assert.Equal(51L, albums[1].Name);
            }
        }

        [Fact]
        public void SummaryRecordReadsTagsByIdAndARepeatedIdFailsTheLoad() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE TAG (ID INTEGER, PreviousID INTEGER, NextID INTEGER, TagText TEXT)")
                  .Exec("INSERT INTO TAG VALUES (@p0, @p1, @p2, @p3)", 9L, 8L, null, "Jazz");

                SummaryRecord tag = SummaryRecord.LoadAll(db.Database, db.Connection)[9];
                Assert.Equal("Jazz", tag.Label);
                Assert.Equal(8L, tag.StartValue);
                Assert.Null(tag.EndValue);

                db.Exec("INSERT INTO TAG VALUES (@p0, @p1, @p2, @p3)", 9L, null, null, "Blues");
                Assert.Throws<ArgumentException>(() => SummaryRecord.LoadAll(db.Database, db.Connection));
            }
        }

        [Fact]
        public void CodeLabelReadsFileTableAndTheLastRepeatedPathWins() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE file_tableft (dbpath TEXT, artpath TEXT)")
                  .Exec("INSERT INTO file_tableft VALUES (@p0, @p1)", "a.mp3", "a.jpg")
                  .Exec("INSERT INTO file_tableft VALUES (@p0, @p1)", "b.mp3", null)
                  .Exec("INSERT INTO file_tableft VALUES (@p0, @p1)", "a.mp3", "a2.jpg");

                Dictionary<string, CodeLabel> labels = CodeLabel.LoadAll(db.Factory, db.Connection);

                Assert.Equal(2, labels.Count);
                Assert.Equal("a2.jpg", labels["a.mp3"].Label);
                Assert.Null(labels["b.mp3"].Label);
            }
        }

        [Fact]
        public void IdTextReadsAlbumsAndAnAbsentColumnKeepsItsDefault() {
            using (TestDb db = new TestDb()) {
                db.Exec("CREATE TABLE album (id INTEGER, text TEXT)")
                  .Exec("INSERT INTO album VALUES (@p0, @p1)", 1L, "Blue")
                  .Exec("INSERT INTO album VALUES (@p0, @p1)", 2L, null);
                Dictionary<long, IdText> albums = IdText.LoadAll(db.Factory, db.Connection);
                Assert.Equal("Blue", albums[1].Text);
                Assert.Null(albums[2].Text);

                // Without an id column GetOrdinal gives -1 (System.Data.SQLite does not throw), so
                // every row keeps id 0 and the last one read stays.
                db.Exec("DROP TABLE album").Exec("CREATE TABLE album (text TEXT)")
                  .Exec("INSERT INTO album VALUES (@p0)", "first")
                  .Exec("INSERT INTO album VALUES (@p0)", "last");
                using (DbCommand command = db.Factory.CreateCommand("SELECT * FROM album", db.Connection))
                using (DbDataReader reader = command.ExecuteReader())
                    Assert.Equal(-1, reader.GetOrdinal("id"));
                albums = IdText.LoadAll(db.Factory, db.Connection);
                Assert.Equal("last", Assert.Single(albums).Value.Text);
            }
        }

        [Fact]
        public void HiddenSqlLoadersRunAndFailAsSqliteReports() {
            using (TestDb db = new TestDb()) {
                List<Action> loaders = new List<Action> {
                    () => AlbumRecord.LoadEntries(db.Factory, db.Connection),
                    () => InvoiceLine.LoadAll(db.Factory, db.Connection),
                    () => CacheEntry.LoadAll(db.Database, db.Connection),
                };
                foreach (Action load in loaders) {
                    SQLiteException error = Assert.Throws<SQLiteException>(load);
                    Assert.Contains("near \"<\": syntax error", error.Message);
                }
            }
        }
    }
}
