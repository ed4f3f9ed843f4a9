// The stand-in web service: what it keeps between runs (accounts, sign-ins, synced word lists, suggestions), as JSON files.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Quavefen.Server
{
    /// <summary>One JSON file per kind under the data folder; every change is written at once.</summary>
    public sealed class Store(string folder)
    {
        public const int TokenSeconds = 30 * 24 * 3600;
        private readonly object _gate = new();

        /// <summary>Runs the change on the named file's object under one lock and writes it back.</summary>
        public T Change<T>(string name, Func<JsonObject, T> change)
        {
            lock (_gate)
            {
                var path = Path.Combine(folder, name + ".json");
                var root = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
                root ??= new JsonObject();
                var result = change(root);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path + ".tmp", root.ToJsonString(new() { WriteIndented = true }));
                File.Move(path + ".tmp", path, true);
                return result;
            }
        }

        public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        public static string Hash(string salt, string password) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password)));

        /// <summary>A new token for the account, kept with its expiry; answered in the login format the app parses.</summary>
        public JsonObject IssueToken(JsonObject account)
        {
            var token = NewId();
            var userid = (string)account["userid"];
            Change("tokens", tokens =>
            {
                tokens[token] = new JsonObject { ["userid"] = userid, ["expires"] = DateTimeOffset.UtcNow.AddSeconds(TokenSeconds).ToUnixTimeSeconds() };
                return 0;
            });
            return new JsonObject { ["username"] = (string)account["username"], ["userid"] = userid, ["token"] = token, ["expirein"] = TokenSeconds };
        }

        /// <summary>The user id a token belongs to, or null when it is unknown or expired.</summary>
        public string UserOf(string token) => token == null ? null : Change("tokens", tokens =>
            tokens[token] is JsonObject t && (long)t["expires"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? (string)t["userid"] : null);
    }
}
