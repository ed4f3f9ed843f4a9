// The stand-in web service: a dictionary of its own data written as a .eudb file, the format libdict reads
// (libdict/EuDictionary.cs: one UTF-8 JSON object, "format": "eudb 1"). The online dictionary's file holds no entries:
// it says "online": true and where its explanations are asked for ("online_url", the onlinedict endpoint).
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Quavefen.Server
{
    public static class Eudb
    {
        public const string OnlineUrl = "http://api.dictservice.example/api/v2/onlinedict";
        private static readonly ConcurrentDictionary<int, byte[]> Built = new();
        private static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static byte[] Build(JsonObject dict) => Built.GetOrAdd((int)dict["dict_id"], _ =>
        {
            var online = (bool?)dict["online"] == true;
            var title = (string)dict["section"] ?? "Meanings";
            var file = new JsonObject
            {
                ["format"] = "eudb 1", ["id"] = (int)dict["dict_id"], ["name"] = (string)dict["name"], ["category"] = (string)dict["category"],
                ["type"] = (int)dict["type"], ["version"] = (int)dict["ver"], ["info"] = (string)dict["desc"],
            };
            if (online)
            {
                file["online"] = true;
                file["online_url"] = OnlineUrl + "?dict_id=" + (int)dict["dict_id"] + "&word=";
            }
            file["entries"] = new JsonArray(online ? Array.Empty<JsonNode>() : dict["entries"].AsArray().OfType<JsonObject>().Select(e => (JsonNode)new JsonObject
            {
                ["word"] = (string)e["word"],
                ["sections"] = new JsonArray(new JsonObject
                {
                    ["title"] = title,
                    ["lines"] = new JsonArray(((string)e["exp"]).Split(" / ").Select(line => (JsonNode)line).ToArray()),
                }),
            }).ToArray());
            return JsonSerializer.SerializeToUtf8Bytes(file, Options);
        });
    }
}
