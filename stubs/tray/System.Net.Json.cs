// Stand-in for the System.Net.Json library (JsonTextParser, JsonObject), which no package registry
// serves. The parsing is handed on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace System.Net.Json
{
    /// <summary>
    /// A parsed JSON value with the name it has in its object (null elsewhere). GetValue gives an
    /// object's members or an array's items as a List&lt;JsonObject&gt;, a string, a double, a bool,
    /// or null.
    /// </summary>
    public sealed class JsonObject
    {
        private readonly object m_Value;

        internal JsonObject(string name, JsonElement element)
        {
            this.Name = name;
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    this.m_Value = element.EnumerateObject().Select(p => new JsonObject(p.Name, p.Value)).ToList();
                    break;
                case JsonValueKind.Array:
                    this.m_Value = element.EnumerateArray().Select(e => new JsonObject(null, e)).ToList();
                    break;
                case JsonValueKind.String:
                    this.m_Value = element.GetString();
                    break;
                case JsonValueKind.Number:
                    this.m_Value = element.GetDouble();
                    break;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    this.m_Value = element.GetBoolean();
                    break;
            }
        }

        public string Name { get; private set; }

        public object GetValue()
        {
            return this.m_Value;
        }
    }

    public sealed class JsonTextParser
    {
        /// <summary>
        /// Parses a JSON text; text that is not JSON throws.
        /// </summary>
        public JsonObject Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return new JsonObject(null, document.RootElement);
            }
        }
    }
}
