using System;
namespace App.Media {
    public sealed class LibraryLoader {
        public LibraryLoader() {
        }
        internal static SourceRoot LoadLibrary(string path, Version version, string name) {
            IRecordIndex index;
            if (path != null) {
                try {
                    // Versions from 5.0 upward, including 5.0.1, use CatalogLoader, and 4.9 uses
                    // Catalog. A null path or any load failure returns null instead of throwing.
                    if (version >= new Version(5, 0)) {
                        index = CatalogLoader.Create(path);
                    } else {
                        index = Catalog.Create(path);
                    }
                } catch {
                    index = null;
                }
            } else {
                index = null;
            }
            SourceRoot root;
            if (index != null) {
                root = new SourceRoot(name, index);
            } else {
                root = null;
            }
            return root;
        }
    }
}
