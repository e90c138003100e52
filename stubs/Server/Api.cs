// Stand-in for the app's web service: request plumbing shared by the endpoint groups (auth, JSON in and out,
// one transaction per request) and the small JSON objects that many answers carry.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

public class Ctx
{
    public HttpContext Http;
    public Store S;
    public Row User;
    public JsonNode Body;
    public int Wh => User.Int("whid");
    public int UserId => User.Int("userid");
    public int Id(string name = "id") => int.Parse((string)Http.Request.RouteValues[name]);
    public string Q(string name) => Http.Request.Query[name].FirstOrDefault();
    public bool QB(string name) => string.Equals(Q(name), "true", StringComparison.OrdinalIgnoreCase);
}

public static class Api
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };

    // Maps an endpoint: reads the JSON body, finds the user (unless anonymous), runs the work in one transaction
    // (tx false: under the store's lock only) and answers its result as JSON.
    public static void Map(this IEndpointRouteBuilder app, string method, string pattern, Func<Ctx, object> work,
        bool anonymous = false, bool tx = true) =>
        app.MapMethods(pattern, [method], async (HttpContext http, Store s) =>
        {
            JsonNode body = null;
            try { body = JsonNode.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync()); } catch (JsonException) { }
            try
            {
                return Results.Text(s.Run(tx, () =>
                {
                    var ctx = new Ctx { Http = http, S = s, Body = body, User = Authenticate(http, s) };
                    if (ctx.User == null && !anonymous) throw new ApiError(401, "UNAUTHORIZED", "Not logged in");
                    return JsonSerializer.Serialize(work(ctx), Json);
                }), "application/json");
            }
            catch (ApiError e)
            {
                return Results.Json(new { code = e.Code, message = e.Message, parameter = "" }, Json, statusCode: e.Status);
            }
        });

    // SecureKey header (old api), Basic base64(securekey:mobiletoken) (new api), or the session id (database calls).
    static Row Authenticate(HttpContext http, Store s)
    {
        var h = http.Request.Headers;
        if (!string.IsNullOrEmpty(h["SecureKey"]))
            return s.One("SELECT * FROM users WHERE securekey = ?", h["SecureKey"].ToString());
        var auth = h.Authorization.ToString();
        if (auth.StartsWith("Basic "))
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2);
            return s.One("SELECT * FROM users WHERE securekey = ? AND mobiletoken = ?", pair[0], pair.ElementAtOrDefault(1));
        }
        var session = h["Auth0Session"].FirstOrDefault() ?? http.Request.Query["sessionId"].FirstOrDefault();
        return session == null ? null : s.One("SELECT u.* FROM sessions x JOIN users u ON u.userid = x.userid WHERE x.sessionid = ?", session);
    }

    // ---- JSON bodies (keys matched case-insensitively, as the app's Newtonsoft does) ----

    public static JsonNode P(this JsonNode n, string name) =>
        n is JsonObject o ? o.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

    public static IEnumerable<JsonNode> Arr(this JsonNode n, string name = null) =>
        (name == null ? n : n?.P(name)) is JsonArray a ? a.Where(x => x != null) : [];

    public static double Num(this JsonNode n, string name)
    {
        var v = n?.P(name);
        return v?.GetValueKind() switch
        {
            JsonValueKind.Number => v.GetValue<double>(),
            JsonValueKind.True => 1,
            JsonValueKind.String => double.TryParse(v.GetValue<string>(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0,
            _ => 0
        };
    }

    public static int Int(this JsonNode n, string name) => (int)Math.Round(n.Num(name));

    public static string Str(this JsonNode n, string name) =>
        n?.P(name) is { } v && v.GetValueKind() != JsonValueKind.Null ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString()) : null;

    // A date from the app (ISO, or culture text) as stored here ("yyyy-MM-dd HH:mm:ss"); null when empty or DateTime.MinValue.
    public static string Date(string s) =>
        (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) || DateTime.TryParse(s, out d)) && d.Year > 1
            ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : null;

    // A stored date as the app reads it (ISO 8601), or null.
    public static string Iso(object s) => Date(s?.ToString())?.Replace(' ', 'T');

    // ---- small objects many answers carry ----

    public static object UserMini(Store s, int id) =>
        new { userid = id, username = id == 0 ? "" : s.User(id)?.Str("userloginname") ?? "", usertheme = 0 };

    public static object UserNew(Store s, int id) => id == 0 ? null : new { id, name = s.User(id)?.Str("userloginname") ?? "" };

    public static object WarehouseMini(Store s, int whid) =>
        new { whid, whname = s.One("SELECT whname FROM warehouse WHERE whid = ?", whid)?.Str("whname") ?? "" };

    public static object WarehouseNew(Store s, int whid) =>
        new { id = whid, name = s.One("SELECT whname FROM warehouse WHERE whid = ?", whid)?.Str("whname") ?? "" };

    public static object LocationMini(Store s, int ilid) =>
        new { id = ilid, name = s.One("SELECT ilname FROM invlocations WHERE ilid = ?", ilid)?.Str("ilname") ?? "" };

    public static object Company(Store s) => new { companyid = s.One("SELECT companyid FROM company")?.Int("companyid") ?? 0 };

    public static object ItemMini(Row item) =>
        new { imasterid = item.Int("imasterid"), sku = item.Str("imastersku"), upc = item.Str("imasterupc"), description = item.Str("imasterdesc") };
}
