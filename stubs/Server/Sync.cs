// The stand-in web service: merging a user's word lists (study ratings, word books, notes) on POST /api/v2/sync.
using System.Text.Json.Nodes;

namespace Quavefen.Server
{
    /// <summary>
    /// Each list holds JSON objects kept whole; an item is known by its key fields and carries "time" (ms since 1970)
    /// and, once removed, "deleted": true. For each key the newer item wins; the answer is every list as merged.
    /// </summary>
    public static class Sync
    {
        private static readonly Dictionary<string, string[]> Keys = new()
        {
            ["ratings"] = new[] { "book", "word" },
            ["books"] = new[] { "id" },
            ["notes"] = new[] { "word" },
        };

        public static JsonObject Merge(JsonObject stored, JsonObject sent)
        {
            var answer = new JsonObject();
            foreach (var (list, keyFields) in Keys)
            {
                var items = (stored[list] ??= new JsonObject()).AsObject();
                foreach (var item in (sent[list] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var key = string.Join("\u001f", keyFields.Select(f => item[f]?.ToString() ?? ""));
                    if (items[key] is not JsonObject old || Time(item) > Time(old)) items[key] = item.DeepClone();
                }
                answer[list] = new JsonArray(items.Select(pair => pair.Value.DeepClone()).ToArray());
            }
            answer["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return answer;
        }

        private static double Time(JsonObject item) => item["time"] is JsonValue v && v.TryGetValue(out double t) ? t : 0;
    }
}
