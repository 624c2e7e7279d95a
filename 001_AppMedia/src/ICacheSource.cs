using System.Collections.Generic;

namespace App.Media {
    /// <summary>
    /// A source of track records: the device's media library, its binary track database, or
    /// several of them joined.
    /// </summary>
    internal interface ICacheSource {
        Dictionary<long, IMediaItem> GetRecordMap();
        IMediaItem GetEntry(long persistentId);
        bool ContainsKey(long persistentId);
        long Id { get; }
        long Version { get; }
        long Size { get; }
        Library TakeSnapshot();
    }
}
