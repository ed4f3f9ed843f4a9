// Part of the plain stand-in of the Windows Runtime: the JSON values of Windows.Data.Json, parsed with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Windows.Data.Json
{
    /// <summary>
    /// Parses text with System.Text.Json into wrappers of a cloned JsonElement; unlike
    /// Windows.Data.Json, where JsonObject can be built and changed, this JsonObject comes only
    /// from parsing and is read-only.
    /// </summary>
    public interface IJsonValue
    {
        JsonObject GetObject();
    }

    public sealed class JsonValue : IJsonValue
    {
        private readonly JsonElement _e;

        internal JsonValue(JsonElement e) { _e = e; }

        public static bool TryParse(string input, out JsonValue result) => (result = Parse(input, e => new JsonValue(e))) != null;

        public JsonObject GetObject() => _e.ValueKind == JsonValueKind.Object ? new JsonObject(_e) : throw new InvalidOperationException("The JSON value is not an object.");

        /// <summary>The value <paramref name="make"/> makes of the parsed text, or null when the text is not JSON.</summary>
        internal static T Parse<T>(string input, Func<JsonElement, T> make) where T : class
        {
            try
            {
                using (var doc = JsonDocument.Parse(input ?? "")) return make(doc.RootElement.Clone());
            }
            catch (JsonException) { return null; }
        }
    }

    public sealed class JsonObject
    {
        private readonly JsonElement _e;

        internal JsonObject(JsonElement e) { _e = e; }

        public string GetNamedString(string name) => _e.GetProperty(name).GetString();

        public double GetNamedNumber(string name) => _e.GetProperty(name).GetDouble();
    }

    public sealed class JsonArray : List<IJsonValue>
    {
        private JsonArray(IEnumerable<IJsonValue> items) : base(items) { }

        public static bool TryParse(string input, out JsonArray result) =>
            (result = JsonValue.Parse(input, e => e.ValueKind == JsonValueKind.Array ? new JsonArray(e.EnumerateArray().Select(x => new JsonValue(x))) : null)) != null;
    }
}
