namespace App.Media {
    /// <summary>
    /// Shared shape for stored device items, so callers handle them alike.
    /// </summary>
    internal interface ISnapshotInfo {
        long GetSize();
        string GetName();
        System.Collections.Generic.List<string> GetTags();
        string GetPath();
        long GetOffset();
        System.DateTime GetTimestamp();
    }
}
