using System;
using System.Collections.Generic;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    public class MediaLibraryTests {
        private sealed class Source : ICacheSource {
            internal Dictionary<long, IMediaItem> Items = new Dictionary<long, IMediaItem>();
            internal long SourceId = -1;
            public Dictionary<long, IMediaItem> GetRecordMap() { return new Dictionary<long, IMediaItem>(Items); }
            public IMediaItem GetEntry(long id) { IMediaItem item; return Items.TryGetValue(id, out item) ? item : null; }
            public bool ContainsKey(long id) { return Items.ContainsKey(id); }
            public long Id { get { return SourceId; } }
            public long Version { get { return -1; } }
            public long Size { get { return -1; } }
            public Library TakeSnapshot() { return null; }
        }

        [Fact]
        public void CompositeResolverWrapsItemsThatSourcesShare() {
            TrackLibraryTests.Item first = new TrackLibraryTests.Item { Title = "One" }, second = new TrackLibraryTests.Item { Title = "Uno", Artist = "Band" }, only = new TrackLibraryTests.Item { Title = "Two" };
            Source a = new Source(), b = new Source { SourceId = 8 };
            a.Items[1] = first;
            b.Items[1] = second;
            b.Items[2] = only;
            CompositeResolver resolver = new CompositeResolver(a, b);

            Dictionary<long, IMediaItem> map = resolver.GetRecordMap();

            Assert.Equal(2, map.Count);
            TagMetadataCache merged = Assert.IsType<TagMetadataCache>(map[1]);
            Assert.Equal(1L, merged.GetPersistentId());
            Assert.Equal("One", merged.GetTitle());
            Assert.Equal("Band", merged.GetArtist());
            Assert.Same(only, map[2]);
            Assert.Equal("One", resolver.GetEntry(1).GetTitle());
            Assert.Same(only, resolver.GetEntry(2));
            Assert.Null(resolver.GetEntry(3));
            Assert.True(resolver.ContainsKey(2));
            Assert.Equal(8L, resolver.Id);
        }
    }
}
