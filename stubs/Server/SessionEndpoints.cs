// Stand-in for the app's web service: sign-in (password; no single sign-on), the three database downloads, the upload
// of the app's change tables (receiving/process) and the change of a user's warehouse.
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

namespace Server;

public static class SessionEndpoints
{
    public static void Map(WebApplication app)
    {
        app.Map("GET", "/api/auth/sso/status", c => new { body = (object)null }, anonymous: true);
        app.Map("GET", "/api/auth/sso/mobile", c => new { error = "Single sign-on is not enabled", status = "error", session = (object)null }, anonymous: true);
        app.Map("PUT", "/api/auth/mobile", Login, anonymous: true);
        var g = app.MapGroup("/services/rest");
        foreach (var (path, name, key) in new[] { ("referencedb", "reference", "referencedata"), ("coredb", "core", "coredata"), ("inventorydb", "inventory", "invdata") })
            g.Map("GET", "/users/" + path, c => new Dictionary<string, object> { [key] = Database(c, name) }, tx: false);
        g.Map("PUT", "/users/{id}/changewarehouse/{whid}", ChangeWarehouse);
        g.Map("POST", "/receiving/process", Upload);
        app.MapGet("/dbfiles/{name}/{version}", (string name, HttpContext http, Store s) =>
            s.One("SELECT 1 FROM sessions WHERE sessionid = ?", http.Request.Query["sessionId"].ToString()) == null || !Schema.Dbs.ContainsKey(name)
                ? Results.NotFound() : Results.File(s.Export(name).Gz, "application/octet-stream", name + ".sqlite.gz"));
    }

    // Body {"username", "password"}: a new session, or {"error": ...} for a wrong user name or password.
    static object Login(Ctx c)
    {
        var u = c.S.One("SELECT * FROM users WHERE userloginname = ? AND userpassword = ?", c.Body.Str("username"), Store.Sha1(c.Body.Str("password") ?? ""));
        if (u == null) return new { error = "Invalid username or password", status = "error", session = (object)null };
        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        c.S.Exec("INSERT INTO sessions VALUES (?,?,?)", id, u.Int("userid"), Store.Now());
        return new
        {
            error = (string)null, status = "ok",
            session = new
            {
                id,
                user = new
                {
                    userid = u.Str("userid"), username = u.Str("userloginname"), whid = u.Str("whid"), customerid = "0", companyid = u.Int("companyid"),
                    roles = c.S.Rows("SELECT r.roleid, r.rolecode, r.rolename FROM userrole ur JOIN roles r ON r.roleid = ur.roleid WHERE ur.userid = ?", u.Int("userid")),
                    siteskin = new { app_logo = "" }, sessionexpiry = 12,
                },
            },
        };
    }

    // ?{name}version=N: the download URL of the database, or "" when the app already has the current version.
    static object Database(Ctx c, string name)
    {
        var (version, gz) = c.S.Export(name);
        bool current = int.TryParse(c.Q(name + "version"), out var have) && have == version;
        var r = c.Http.Request;
        var session = r.Headers["Auth0Session"].FirstOrDefault() ?? c.Q("sessionId");
        return new
        {
            error = (string)null, status = "ok", changesonly = false,
            database = current ? "" : $"{r.Scheme}://{r.Host}{r.PathBase}/dbfiles/{name}/{version}?sessionId={session}",
            databaseMD5 = current ? "" : Convert.ToHexString(MD5.HashData(gz)).ToLowerInvariant(),
        };
    }

    static object ChangeWarehouse(Ctx c)
    {
        int user = c.Id(), wh = c.Id("whid");
        if (c.S.One("SELECT 1 FROM warehouse WHERE whid = ?", wh) == null) throw new ApiError(404, "NOTFOUND", $"Warehouse {wh} not found");
        if (c.S.Exec("UPDATE users SET whid = ? WHERE userid = ?", wh, user) == 0) throw new ApiError(404, "NOTFOUND", $"User {user} not found");
        return new { userid = user, whid = wh };
    }

    // Body {"zd": {"sessionId", "meta": {"userId", "warehouseId"}}, "db": base64(gzip(sqlite)), "checksum": md5 hex}:
    // the app's change tables. Purchase order receipts (receiveditem, receivedserial) and deliveries without a purchase
    // order (receipt, receivednopoitem, receivednoposerial) add stock; fully received purchase orders close.
    static object Upload(Ctx c)
    {
        var gz = Convert.FromBase64String(c.Body.Str("db") ?? "");
        if (!string.Equals(Convert.ToHexString(MD5.HashData(gz)), c.Body.Str("checksum"), StringComparison.OrdinalIgnoreCase))
            throw new ApiError(400, "CHECKSUM", "The database does not match its checksum");
        var file = Path.GetTempFileName();
        try
        {
            using (var z = new GZipStream(new MemoryStream(gz), CompressionMode.Decompress))
            using (var f = File.Create(file)) z.CopyTo(f);
            using var up = new SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False");
            up.Open();
            List<Row> Read(string table) { try { return c.S.RowsOn(up, $"SELECT * FROM {table}"); } catch (SqliteException) { return []; } }
            int wh = c.Body.P("zd")?.P("meta")?.Int("warehouseId") is > 0 and var w ? w : c.Wh;

            var received = Read("receiveditem");
            foreach (var r in received)
            {
                var line = c.S.One("SELECT l.*, h.whid FROM poline l JOIN poheader h ON h.pohid = l.pohid WHERE l.polid = ?", r.Int("polid"));
                if (line == null) continue;
                int item = line.Int("polimasterid");
                c.S.AddStock(line.Int("whid"), item, r.Int("invlocationid"), c.S.BaseQty(item, r.Str("delivereduom") ?? line.Str("poluom"), r.Dbl("deliveredquantity")),
                    r.Str("lotnumber"), Api.Date(r.Str("expirydate")));
                c.S.Exec("UPDATE poline SET delivered = delivered + ? WHERE polid = ?", r.Dbl("deliveredquantity"), r.Int("polid"));
            }
            foreach (var r in Read("receivedserial"))
                if (c.S.One("SELECT h.whid FROM poline l JOIN poheader h ON h.pohid = l.pohid WHERE l.polid = ?", r.Int("polid")) is { } po)
                    c.S.PlaceSerials(r.Int("imasterid"), [r.Str("serialno")], po.Int("whid"), r.Int("invlocationid"));
            c.S.Exec("UPDATE poheader SET closed = 1 WHERE closed = 0 AND NOT EXISTS (SELECT 1 FROM poline l WHERE l.pohid = poheader.pohid AND l.delivered < l.polqty)");

            var receiptWh = Read("receipt").ToDictionary(r => r.Int("receiptid"), r => r.Int("warehouseid") > 0 ? r.Int("warehouseid") : wh);
            var noPo = Read("receivednopoitem");
            foreach (var r in noPo)
            {
                int item = r.Int("imasterid");
                c.S.AddStock(receiptWh.GetValueOrDefault(r.Int("receiptid"), wh), item, r.Int("invlocationid"),
                    c.S.BaseQty(item, r.Str("delivereduom"), r.Dbl("deliveredquantity")), r.Str("lotnumber"), Api.Date(r.Str("expirydate")));
            }
            foreach (var r in Read("receivednoposerial"))
                c.S.PlaceSerials(r.Int("imasterid"), [r.Str("serialno")], receiptWh.GetValueOrDefault(r.Int("receiptid"), wh), r.Int("invlocationid"));
            return new { status = "ok", receiveditems = received.Count, receipts = receiptWh.Count, receivednopoitems = noPo.Count };
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            File.Delete(file);
        }
    }
}
