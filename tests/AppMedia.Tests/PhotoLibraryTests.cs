using System;
using System.Collections.Generic;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    public class PhotoLibraryTests {
        private sealed class Photo : ISnapshotInfo {
            internal long Id, Length;
            internal string Path;
            internal List<string> Tags = new List<string>();
            public long GetId() { return Id; }
            public string GetName() { return "n" + Id; }
            public List<string> GetTags() { return Tags; }
            public string GetPath() { return Path; }
            public long GetLength() { return Length; }
            public DateTime GetTimestamp() { return new DateTime(2010, 1, 1).AddDays(Id); }
        }

        private sealed class Index : IRecordIndex {
            internal Dictionary<long, ISnapshotInfo> Photos = new Dictionary<long, ISnapshotInfo>();
            public Dictionary<long, ISnapshotInfo> GetRecordMap() { return Photos; }
        }

        [Fact]
        public void SourceRootFilesPhotosUnderTheirTagGroups() {
            Index index = new Index();
            index.Photos[1] = new Photo { Id = 1, Length = 300, Path = "DCIM/a.jpg", Tags = { "Live", "Live " } };
            index.Photos[2] = new Photo { Id = 2, Length = 200, Path = "DCIM/b.jpg" };
            index.Photos[3] = new Photo { Id = 3, Length = 50, Path = null, Tags = { "Live" } };

            SourceRoot root = new SourceRoot("Photos", index);

            Assert.Equal(2, root.Children.Count);
            Assert.Equal(500L, root.TotalSize);
            Assert.Equal(new DateTime(2010, 1, 3), root.LastModified);
            StorageItem a = root.Children[0];
            Assert.Equal("n1DCIM_a.jpg", a.LocalPath);
            GroupNode live = Assert.Single(a.Children);
            Assert.Equal("Live", live.Name);
            Assert.Same(a, Assert.Single(live.Children));
            Assert.Equal("(No album)", Assert.Single(root.Children[1].Children).Name);
            Assert.Equal(new[] { root.Children[1] }, root.VisibleChildren);
        }
    }
}
