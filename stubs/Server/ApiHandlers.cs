// The stand-in web service: the product's API on api.dictservice.example, under /api/v2/.
// Answers as QuavefenHttpApi parses them; the calls that QuavefenHttpApi and libdict make:
//   GET  auth/authorize?username=&password=   -> {"username","userid","token","expirein"}; 401 for an unknown name or wrong password
//   GET  auth/newaccount?username=&password=  -> the same for a new account; 400 not an email / empty password, 409 name taken
//   POST auth/LoginAccountWithOpenId (form openid_accesstoken, openid_type qq|weibo, openid) -> the same; 401 when the
//        sign-in stand-in did not give that token for that openid
//   GET  dictlib/list?...                     -> [{"dict_id","name","category","desc","ver","rec_count","type","file_size"}]
//   GET  dictlib/download?dict_id=            -> the dictionary as a .eudb file (application/octet-stream); 404 unknown id
//   GET  recite/booklist?lang_id=             -> [{"id","name","category","desc"}] ordered by category
//   POST appsupport/sendsuggestion (form email, qtype, q, product) -> 200 "OK"; 400 without a valid email or text
//   POST sync  (Authorization: Bearer <token>; JSON {"ratings":[..],"books":[..],"notes":[..]})
//        -> the merged lists {"ratings","books","notes","time"}; 401 without a live token
//   GET  translate?text=&from=auto&to=zh-CN|zh-TW|en -> {"from","to","text","result"}
//   GET  speak?text=&voice=(uk|us|4010|4005)  -> audio/wav
//   GET  onlinedict?word=&dict_id=            -> {"dict_id","name","word","exp"}; 404 when the word is not there
//   POST license/verify (form or query code, machinecode; GET too) -> always 403 {"result":0,"message"}
//   GET  license/package?code=&machinecode= (Authorization; POST too) -> always 402 {"result":0,"message"} (401 without a live token)
using System.Net.Mail;
using System.Text.Json.Nodes;

namespace Quavefen.Server
{
    public static class ApiHandlers
    {
        public static void Map(WebApplication app, string[] hosts)
        {
            var api = app.MapGroup("/api/v2").RequireHost(hosts);
            api.MapGet("/auth/authorize", (HttpRequest r, Store store) =>
            {
                string name = r.Query["username"], password = r.Query["password"];
                var account = store.Change("accounts", a => a[Key(name)]?.DeepClone() as JsonObject);
                if (account == null || (string)account["password"] != Store.Hash((string)account["salt"], password))
                    return Error(401, "wrong user name or password");
                return Results.Json(store.IssueToken(account));
            });
            api.MapGet("/auth/newaccount", (HttpRequest r, Store store) =>
            {
                string name = r.Query["username"], password = r.Query["password"];
                if (!MailAddress.TryCreate(name?.Trim(), out _)) return Error(400, "the user name must be an email address");
                if (string.IsNullOrEmpty(password)) return Error(400, "the password is empty");
                var account = store.Change("accounts", a =>
                {
                    if (a.ContainsKey(Key(name))) return null;
                    var salt = Store.NewId();
                    var added = new JsonObject
                    {
                        ["username"] = name.Trim(), ["userid"] = Store.NewId(), ["salt"] = salt, ["password"] = Store.Hash(salt, password),
                        ["created"] = DateTimeOffset.UtcNow.ToString("o"),
                    };
                    a[Key(name)] = added;
                    return (JsonObject)added.DeepClone();
                });
                return account == null ? Error(409, "this user name is taken") : Results.Json(store.IssueToken(account));
            });
            api.MapPost("/auth/LoginAccountWithOpenId", async (HttpRequest r, Store store, SignIn signIn) =>
            {
                var f = r.HasFormContentType ? await r.ReadFormAsync() : null;
                string type = f?["openid_type"], openid = f?["openid"];
                var client = type is "qq" or "weibo" ? signIn.ClientOf(type, f["openid_accesstoken"]) : null;
                if (client == null || SignIn.UserId(type, client) != openid) return Error(401, "the sign-in could not be checked");
                var account = store.Change("accounts", a =>
                {
                    var key = "openid:" + type + ":" + openid;
                    a[key] ??= new JsonObject
                    {
                        ["username"] = (type == "qq" ? "QQ user " : "Weibo user ") + openid[..8], ["userid"] = Store.NewId(),
                        ["openid_type"] = type, ["openid"] = openid, ["created"] = DateTimeOffset.UtcNow.ToString("o"),
                    };
                    return (JsonObject)a[key].DeepClone();
                });
                return Results.Json(store.IssueToken(account));
            });

            api.MapGet("/dictlib/list", (ServerData data) => Results.Json(new JsonArray(data.Dictionaries.OfType<JsonObject>().Select(d => (JsonNode)new JsonObject
            {
                ["dict_id"] = (int)d["dict_id"], ["name"] = (string)d["name"], ["category"] = (string)d["category"], ["desc"] = (string)d["desc"],
                ["ver"] = (int)d["ver"], ["rec_count"] = (bool?)d["online"] == true ? 0 : d["entries"].AsArray().Count, ["type"] = (int)d["type"],
                ["file_size"] = Eudb.Build(d).Length,
            }).ToArray())));
            api.MapGet("/dictlib/download", (HttpRequest r, ServerData data) =>
            {
                var dict = int.TryParse(r.Query["dict_id"], out var id) ? data.Dictionary(id) : null;
                return dict == null ? Error(404, "no such dictionary") : Results.File(Eudb.Build(dict), "application/octet-stream", id + ".eudb");
            });
            api.MapGet("/recite/booklist", (HttpRequest r, ServerData data) =>
            {
                var lang = int.TryParse(r.Query["lang_id"], out var l) ? l : 3;
                var books = data.Books.OfType<JsonObject>().Where(b => (int)b["lang_id"] == lang)
                    .GroupBy(b => (string)b["category"]).SelectMany(g => g)
                    .Select(b => (JsonNode)new JsonObject { ["id"] = (int)b["id"], ["name"] = (string)b["name"], ["category"] = (string)b["category"], ["desc"] = (string)b["desc"] });
                return Results.Json(new JsonArray(books.ToArray()));
            });
            api.MapPost("/appsupport/sendsuggestion", async (HttpRequest r, Store store) =>
            {
                var f = r.HasFormContentType ? await r.ReadFormAsync() : null;
                if (f == null || !MailAddress.TryCreate(f["email"].ToString().Trim(), out _)) return Error(400, "a valid email is needed");
                if (string.IsNullOrWhiteSpace(f["q"])) return Error(400, "the suggestion is empty");
                store.Change("suggestions", s =>
                {
                    var list = (s["items"] ??= new JsonArray()).AsArray();
                    list.Add(new JsonObject
                    {
                        ["email"] = f["email"].ToString(), ["qtype"] = f["qtype"].ToString(), ["q"] = f["q"].ToString(),
                        ["product"] = f["product"].ToString(), ["time"] = DateTimeOffset.UtcNow.ToString("o"),
                    });
                    return list.Count;
                });
                return Results.Text("OK");
            });

            api.MapPost("/sync", async (HttpRequest r, Store store) =>
            {
                var user = store.UserOf(Token(r));
                if (user == null) return Error(401, "sign in first");
                JsonObject body;
                try { body = await JsonNode.ParseAsync(r.Body) as JsonObject; }
                catch (Exception) { body = null; }
                if (body == null) return Error(400, "the body must be a JSON object");
                return Results.Json(store.Change("sync/" + user, lists => Sync.Merge(lists, body)));
            });
            api.MapGet("/translate", (HttpRequest r, ServerData data) =>
            {
                string text = r.Query["text"], from = r.Query["from"], to = r.Query["to"];
                return Results.Json(new JsonObject { ["from"] = from, ["to"] = to, ["text"] = text, ["result"] = data.Translate(text ?? "", from, to) });
            });
            api.MapGet("/speak", (HttpRequest r) => Results.File(ServerData.Speak(r.Query["text"].ToString(), r.Query["voice"]), "audio/wav"));
            api.MapGet("/onlinedict", (HttpRequest r, ServerData data) =>
            {
                var dict = int.TryParse(r.Query["dict_id"], out var id) ? data.Dictionary(id)
                    : data.Dictionaries.OfType<JsonObject>().FirstOrDefault(d => (bool?)d["online"] == true);
                var entry = dict == null ? null : ServerData.Entry(dict, r.Query["word"]);
                return entry == null ? Error(404, "the word is not in this dictionary") : Results.Json(new JsonObject
                {
                    ["dict_id"] = (int)dict["dict_id"], ["name"] = (string)dict["name"], ["word"] = (string)entry["word"], ["exp"] = (string)entry["exp"],
                });
            });

            string[] getOrPost = { "GET", "POST" };
            api.MapMethods("/license/verify", getOrPost, () => Error(403, "this registration code is not valid"));
            api.MapMethods("/license/package", getOrPost, (HttpRequest r, Store store) =>
                store.UserOf(Token(r)) == null ? Error(401, "sign in first") : Error(402, "no licence has been bought for this account"));
        }

        private static string Key(string name) => (name ?? "").Trim().ToLowerInvariant();

        /// <summary>The token of an "Authorization: Bearer token" header (any scheme, or the bare token).</summary>
        private static string Token(HttpRequest r) => r.Headers.Authorization.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

        private static IResult Error(int status, string message) =>
            Results.Json(new JsonObject { ["result"] = 0, ["message"] = message }, statusCode: status);
    }
}
