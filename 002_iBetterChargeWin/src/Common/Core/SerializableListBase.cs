using System.Collections.Generic;

namespace Common.Core
{
    /// <summary>
    /// A list that XmlSerializer writes as one element per item.
    /// </summary>
    public class SerializableListBase<T> : List<T>
    {
    }
}
