// The stand-in web service: the shop page PurchasePage opens (GET /payment/mobile_dict?appkey=&userid=), always unpaid.
// It never leads to payment/mobilelicense, so no licence code comes from it.
using System.Net;

namespace Quavefen.Server
{
    public static class ShopHandlers
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/payment/mobile_dict", (HttpRequest r) =>
            {
                var user = WebUtility.HtmlEncode(r.Query["userid"].ToString());
                var body = string.IsNullOrEmpty(user)
                    ? "<p>No account was given: sign in to the app first.</p>"
                    : $"<p>Order: Quavefen Pro licence for account {user}.</p><p>Status: unpaid.</p><p>No payment can be made here.</p>";
                return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Quavefen shop</title></head><body><h1>Quavefen shop</h1>{body}</body></html>\n", "text/html; charset=utf-8");
            }).RequireHost(Hosts.Shop);
        }
    }
}
