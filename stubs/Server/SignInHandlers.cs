// The stand-in web service: QQ (graph.qq.com) and Weibo (api.weibo.com) sign-in, as LoginOpenIDPage calls them.
//   QQ    GET  /oauth2.0/authorize?response_type=code&client_id=&redirect_uri=&state=  -> 302 redirect_uri?code=&state=
//         GET  /oauth2.0/token?grant_type=authorization_code&client_id=&client_secret=&code=&redirect_uri=
//              -> text "access_token=<32 hex>&expires_in=7776000&refresh_token=<32 hex>"
//         GET  /oauth2.0/me?access_token=  -> text callback( {"client_id":"..","openid":"<32 hex>"} );
//   Weibo GET  /oauth2/authorize?client_id=&response_type=code&redirect_uri=&state=   -> 302 redirect_uri?code=&state=
//         POST /oauth2/access_token (form code, client_id, client_secret, redirect_uri)
//              -> JSON {"access_token","remind_in","expires_in","uid"}, every value a string
// There is no sign-in screen: each provider has one user, the phone's; a code is good once, for its client and redirect.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Quavefen.Server
{
    /// <summary>Codes and access tokens given out by the sign-in stand-ins, kept in the store ("signin").</summary>
    public sealed class SignIn(Store store)
    {
        public const int TokenSeconds = 7776000;

        public string NewCode(string provider, string clientId, string redirectUri) => store.Change("signin", s =>
        {
            var code = Store.NewId().ToUpperInvariant();
            Section(s, "codes")[code] = new JsonObject { ["provider"] = provider, ["client_id"] = clientId, ["redirect_uri"] = redirectUri };
            return code;
        });

        /// <summary>Takes the code once; answers the new access token, or null when the code does not hold.</summary>
        public string TakeCode(string provider, string code, string clientId, string redirectUri) => store.Change("signin", s =>
        {
            var codes = Section(s, "codes");
            if (code == null || codes[code] is not JsonObject c) return null;
            codes.Remove(code);
            if ((string)c["provider"] != provider || (string)c["client_id"] != clientId || Trim((string)c["redirect_uri"]) != Trim(redirectUri)) return null;
            var token = Store.NewId().ToUpperInvariant();
            Section(s, "tokens")[token] = new JsonObject
            {
                ["provider"] = provider, ["client_id"] = clientId,
                ["expires"] = DateTimeOffset.UtcNow.AddSeconds(TokenSeconds).ToUnixTimeSeconds(),
            };
            return token;
        });

        /// <summary>The client id a live access token of the provider was given to, or null.</summary>
        public string ClientOf(string provider, string token) => token == null ? null : store.Change("signin", s =>
            Section(s, "tokens")[token] is JsonObject t && (string)t["provider"] == provider && (long)t["expires"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                ? (string)t["client_id"] : null);

        /// <summary>The provider's one user as the client sees it: QQ's openid is 32 hex digits, Weibo's uid is digits.</summary>
        public static string UserId(string provider, string clientId)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(provider + ":phone user:" + clientId));
            return provider == "qq" ? Convert.ToHexString(hash) : (BitConverter.ToUInt32(hash) % 9000000000L + 1000000000L).ToString();
        }

        private static JsonObject Section(JsonObject s, string name) => (s[name] ??= new JsonObject()).AsObject();

        private static string Trim(string uri) => uri?.TrimEnd('/');
    }

    public static class SignInHandlers
    {
        public static void Map(WebApplication app)
        {
            var qq = app.MapGroup("/oauth2.0").RequireHost(Hosts.Qq);
            qq.MapGet("/authorize", (HttpRequest r, SignIn s) => Authorize(r, s, "qq"));
            qq.MapGet("/token", (HttpRequest r, SignIn s) =>
            {
                var q = r.Query;
                var token = q["grant_type"] == "authorization_code" ? s.TakeCode("qq", q["code"], q["client_id"], q["redirect_uri"]) : null;
                return token == null
                    ? Results.Text("callback( {\"error\":100019,\"error_description\":\"code to access token error\"} );\n", statusCode: 400)
                    : Results.Text($"access_token={token}&expires_in={SignIn.TokenSeconds}&refresh_token={Store.NewId().ToUpperInvariant()}");
            });
            qq.MapGet("/me", (HttpRequest r, SignIn s) =>
            {
                var client = s.ClientOf("qq", r.Query["access_token"]);
                return client == null
                    ? Results.Text("callback( {\"error\":100016,\"error_description\":\"access token check failed\"} );\n", statusCode: 400)
                    : Results.Text($"callback( {new JsonObject { ["client_id"] = client, ["openid"] = SignIn.UserId("qq", client) }.ToJsonString()} );\n");
            });

            var weibo = app.MapGroup("/oauth2").RequireHost(Hosts.Weibo);
            weibo.MapGet("/authorize", (HttpRequest r, SignIn s) => Authorize(r, s, "weibo"));
            weibo.MapPost("/access_token", async (HttpRequest r, SignIn s) =>
            {
                var f = r.HasFormContentType ? await r.ReadFormAsync() : null;
                var token = f == null ? null : s.TakeCode("weibo", f["code"], f["client_id"], f["redirect_uri"]);
                if (token == null) return Results.Json(new JsonObject { ["error"] = "invalid_grant", ["error_code"] = 21325 }, statusCode: 400);
                var seconds = SignIn.TokenSeconds.ToString();
                return Results.Json(new JsonObject
                {
                    ["access_token"] = token, ["remind_in"] = seconds, ["expires_in"] = seconds, ["uid"] = SignIn.UserId("weibo", f["client_id"]),
                });
            });
        }

        /// <summary>No sign-in screen: straight back to the redirect URI with a code and the state it was sent.</summary>
        private static IResult Authorize(HttpRequest r, SignIn s, string provider)
        {
            var q = r.Query;
            if (q["response_type"] != "code" || string.IsNullOrEmpty(q["client_id"]) || !Uri.TryCreate(q["redirect_uri"], UriKind.Absolute, out var back))
                return Results.Text("The sign-in request lacks response_type=code, client_id or an absolute redirect_uri.\n", statusCode: 400);
            var code = s.NewCode(provider, q["client_id"], q["redirect_uri"]);
            var query = "code=" + Uri.EscapeDataString(code) + (q.ContainsKey("state") ? "&state=" + Uri.EscapeDataString(q["state"]) : "");
            var target = new UriBuilder(back) { Query = string.IsNullOrEmpty(back.Query) ? query : back.Query[1..] + "&" + query };
            return Results.Redirect(target.Uri.AbsoluteUri);
        }
    }
}
