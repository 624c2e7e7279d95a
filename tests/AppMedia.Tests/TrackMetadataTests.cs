using System;
using System.IO;
using App.Media;
using WelteVio.Media;
using Xunit;

namespace AppMedia.Tests {
    public class TrackMetadataTests {
        private static readonly byte[] Png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };

        // Twenty MPEG-1 layer III frames (128 kbit/s, 44.1 kHz, 417 bytes each), tagged by TagLib.
        internal static MemoryStream TaggedMp3(Action<TagLib.Tag> tag) {
            MemoryStream stream = new MemoryStream();
            for (int i = 0; i < 20; i++) {
                byte[] frame = new byte[417];
                frame[0] = 0xFF;
                frame[1] = 0xFB;
                frame[2] = 0x90;
                stream.Write(frame, 0, frame.Length);
            }
            using (TagLib.File file = TagLib.File.Create(new StreamFileAbstraction("song.mp3", stream))) {
                tag(file.Tag);
                file.Save();
            }
            stream.Position = 0;
            return stream;
        }

        private static TrackMetadata Read(TrackMetadata earlier, MemoryStream stream) {
            using (TagLib.File file = TagLib.File.Create(new StreamFileAbstraction("song.mp3", stream)))
                return earlier == null ? new TrackMetadata(file) : new TrackMetadata(earlier, file);
        }

        [Fact]
        public void TagsOfAFileAreReadUnderTheirNames() {
            MemoryStream stream = TaggedMp3(tag => {
                tag.Title = "The Song";
                tag.Performers = new[] { "Singer" };
                tag.Album = "The Album";
                tag.AlbumArtists = new[] { "Band" };
                tag.Genres = new[] { "Jazz" };
                tag.Composers = new[] { "Writer" };
                tag.Track = 3;
                tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(Png)) };
            });

            TrackMetadata metadata = Read(null, stream);

            Assert.Equal("The Song", metadata.Title);
            Assert.Equal("Singer", metadata.Artist);
            Assert.Equal("The Album", metadata.Album);
            Assert.Equal("Band", metadata.AlbumArtist);
            Assert.Equal("Jazz", metadata.Genre);
            Assert.Equal("Jazz", metadata.GenreSort);
            Assert.Equal("Writer", metadata.Composer);
            Assert.Equal(3u, metadata.TrackNumber);
            // From the audio properties: sample rate, channels and bitrate (kbit/s).
            Assert.Equal(44100, metadata.Bpm);
            Assert.Equal(2, metadata.Rating);
            Assert.Equal(128, metadata.PlayCount);
            Assert.InRange(metadata.Duration.TotalSeconds, 0.4, 0.6);
            Assert.Equal((ulong)(metadata.Duration.TotalSeconds * 128), metadata.DurationTicks);
            Assert.Equal(".mp3", metadata.KindName);
            Assert.Equal(TracksSectionType.Audio, metadata.MediaKind);
            Assert.False(metadata.IsVideo);
            Assert.Equal(TracksSection.GetSectionName(TracksSectionType.Audio), metadata.Description);
            Assert.Equal(Png, ((MemoryStream)Assert.Single(metadata.Pictures)).ToArray());
        }

        [Fact]
        public void EarlierValuesWinAndAlbumAndGenreFillEachOther() {
            MemoryStream stream = TaggedMp3(tag => {
                tag.Performers = new[] { "Singer" };
                tag.Album = "The Album";
                tag.Track = 3;
            });
            TrackMetadata earlier = new TrackMetadata();
            earlier.Artist = "Earlier";
            earlier.PlayCount = 4;

            TrackMetadata metadata = Read(earlier, stream);

            Assert.Equal("Earlier", metadata.Artist);
            Assert.Equal("Earlier", metadata.ArtistSort);
            Assert.Equal("The Album", metadata.Genre);
            Assert.Equal(3u, metadata.TrackNumber);
            Assert.Equal(4, metadata.PlayCount);
            Assert.Equal((ulong)(metadata.Duration.TotalSeconds * 4), metadata.DurationTicks);
        }

        [Fact]
        public void TrackStillToBeSentTakesItsValuesFromItsFile() {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp3");
            try {
                File.WriteAllBytes(path, TaggedMp3(tag => {
                    tag.Title = "The Song";
                    tag.Album = "The Album";
                    tag.Composers = new[] { "Writer" };
                }).ToArray());
                MediaTrack track = new MediaTrack(path, null);
                MediaTrack unreadable = new MediaTrack(path + ".missing", null);

                TrackMetadata metadata = track.CreateSnapshot();
                track.ApplySnapshot(true, metadata);

                Assert.True(track.HasNoSource);
                Assert.Equal(new FileInfo(path).Length, metadata.FileSize);
                Assert.Equal("The Song", track.SortTitle);
                Assert.Equal("The Album", track.AlbumName);
                Assert.Equal("Writer", track.ComposerName);
                Assert.Null(unreadable.CreateSnapshot());
            }
            finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void GarbledTextIsDropped() {
            MemoryStream stream = TaggedMp3(tag => {
                tag.Title = "\uFFFD\uFFFD\uFFFDab";
                tag.Album = "\u0001\u0002x";
                tag.Genres = new[] { "Rock?" };
            });

            TrackMetadata metadata = Read(null, stream);

            Assert.Null(metadata.Title);
            Assert.Equal("Rock?", metadata.Album);
        }
    }
}
