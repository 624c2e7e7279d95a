namespace App.Media {
    internal enum ImageKind {
        Cover
    }
}
