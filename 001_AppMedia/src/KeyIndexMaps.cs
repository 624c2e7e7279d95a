using System.Collections.Generic;

namespace App.Media {
    /// <summary>
    /// Lookup tables that DeviceModelResolver builds on first use.
    /// </summary>
    internal static class KeyIndexMaps {
        internal static Dictionary<string, int> ModelCodeMap;
        internal static Dictionary<string, int> ProductTypeMap;
    }
}
