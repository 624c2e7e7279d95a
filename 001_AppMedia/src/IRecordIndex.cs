using System.Collections.Generic;

namespace App.Media {
    /// <summary>
    /// A photo catalogue: its stored items by id.
    /// </summary>
    internal interface IRecordIndex {
        Dictionary<long, ISnapshotInfo> GetRecordMap();
    }
}
