using System;

namespace Common.Core.Serialization
{
    /// <summary>
    /// Keeps settings objects, one per type.
    /// </summary>
    public abstract class SettingsSaverBase
    {
        /// <summary>
        /// The stored object of the given type, or null when none is stored.
        /// </summary>
        public abstract object Get(Type type);

        /// <summary>
        /// Stores the object in place of the stored one of its type; false when it cannot be stored.
        /// </summary>
        public abstract bool Set(object value);
    }
}
