namespace App.Media {
    /// <summary>
    /// The data class a track is synced under. One shared instance per kind, so instances compare
    /// by reference.
    /// </summary>
    public sealed class DataInfo {
        public enum DataKind {
            Music,
            Book,
            Ringtone,
            VoiceMemo
        }

        public static readonly DataInfo Music = new DataInfo(DataKind.Music);
        public static readonly DataInfo Book = new DataInfo(DataKind.Book);
        public static readonly DataInfo Ringtone = new DataInfo(DataKind.Ringtone);
        public static readonly DataInfo VoiceMemo = new DataInfo(DataKind.VoiceMemo);

        private readonly DataKind kind;

        private DataInfo(DataKind kind) {
            this.kind = kind;
        }

        public DataKind Kind {
            get { return this.kind; }
        }
    }
}
