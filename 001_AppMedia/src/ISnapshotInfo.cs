/*
 * Declares getter methods for a snapshot's id, name, tags, path, length and timestamp.
 */
namespace App.Media {
    internal interface ISnapshotInfo {
        long GetId();
        string GetName();
        System.Collections.Generic.List<string> GetTags();
        string GetPath();
        long GetLength();
        System.DateTime GetTimestamp();
    }
}
