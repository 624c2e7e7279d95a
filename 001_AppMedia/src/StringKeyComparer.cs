using System;
using System.Collections.Generic;

namespace App.Media {
    /// <summary>
    /// Compares collection keys (lower-cased paths, sanitized names) without regard to case.
    /// </summary>
    public sealed class StringKeyComparer : IEqualityComparer<string> {
        public bool Equals(string x, string y) {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj) {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
