// Stand-in for the app's web service: the data store. One SQLite file (server.sqlite in the data folder) seeded from
// seed.json at start; stock, allocation and serial bookkeeping; the gzip'd downloads of the three app databases.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Server;

public class Row : Dictionary<string, object>
{
    public Row() : base(StringComparer.OrdinalIgnoreCase) { }
    public int Int(string c) => this.GetValueOrDefault(c) is { } v ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
    public double Dbl(string c) => this.GetValueOrDefault(c) is { } v ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
    public string Str(string c) => this.GetValueOrDefault(c)?.ToString();
    public bool Bool(string c) => Int(c) != 0;
}

public class Store : IDisposable
{
    public readonly object Gate = new();
    /// <summary>Requests being answered, and when the last one ended: a test waits for the app's work to end.</summary>
    public int InFlight;
    public DateTime LastRequest;
    readonly string dir, path;
    readonly SqliteConnection db;
    readonly Dictionary<string, (int Version, byte[] Gz)> exports = new();

    public Store(string dataDir)
    {
        dir = dataDir;
        Directory.CreateDirectory(dir);
        path = Path.Combine(dir, "server.sqlite");
        foreach (var f in Directory.GetFiles(dir, "server.sqlite*")) File.Delete(f);
        db = new SqliteConnection($"Data Source={path};Pooling=False");
        db.Open();
        Exec("PRAGMA synchronous = OFF");
        Run(true, () =>
        {
            Exec(string.Join("\n", Schema.Dbs.Values) + Schema.Private);
            Seed();
            // Every change to a served table raises the version of its database.
            foreach (var (name, ddl) in Schema.Dbs)
            {
                Exec("INSERT INTO dataversion VALUES (?, 1)", name);
                foreach (var t in Schema.Tables(ddl))
                    foreach (var op in new[] { "INSERT", "UPDATE", "DELETE" })
                        Exec($"CREATE TRIGGER v_{t}_{op} AFTER {op} ON {t} BEGIN UPDATE dataversion SET version = version + 1 WHERE db = '{name}'; END");
            }
            return 0;
        });
    }

    public void Dispose() { lock (Gate) db.Dispose(); }

    public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    public static string Sha1(string s) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    // SQL with '?' placeholders, bound in order.
    SqliteCommand Cmd(string sql, object[] args, SqliteConnection c = null)
    {
        var parts = sql.Split('?');
        var cmd = (c ?? db).CreateCommand();
        cmd.CommandText = string.Concat(parts.Select((p, i) => i == 0 ? p : $"@p{i - 1}{p}"));
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue($"@p{i}", args[i] ?? DBNull.Value);
        return cmd;
    }

    // One connection: each statement holds the gate, so a test may read while the server answers.
    public int Exec(string sql, params object[] args) { lock (Gate) { using var c = Cmd(sql, args); return c.ExecuteNonQuery(); } }

    public long Insert(string sql, params object[] args)
    {
        lock (Gate)
        {
            Exec(sql, args);
            return (long)Cmd("SELECT last_insert_rowid()", []).ExecuteScalar();
        }
    }

    public List<Row> Rows(string sql, params object[] args) { lock (Gate) return ReadRows(Cmd(sql, args)); }

    public List<Row> RowsOn(SqliteConnection c, string sql) => ReadRows(Cmd(sql, [], c));

    public Row One(string sql, params object[] args) => Rows(sql, args).FirstOrDefault();

    static List<Row> ReadRows(SqliteCommand cmd)
    {
        var list = new List<Row>();
        using (cmd)
        using (var r = cmd.ExecuteReader())
            while (r.Read())
            {
                var row = new Row();
                for (int i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                list.Add(row);
            }
        return list;
    }

    public T Run<T>(bool transaction, Func<T> work)
    {
        lock (Gate)
        {
            if (!transaction) return work();
            Exec("BEGIN");
            try
            {
                var result = work();
                Exec("COMMIT");
                return result;
            }
            catch
            {
                Exec("ROLLBACK");
                throw;
            }
        }
    }

    // seed.json: { "table": [ {column: value, ...}, ... ], ... } (keys starting with _ are notes); users carry "password",
    // stored as its SHA-1. Order items without allocation rows are then allocated from stock.
    void Seed()
    {
        using var stream = typeof(Store).Assembly.GetManifestResourceStream("Server.seed.json");
        using var json = JsonDocument.Parse(stream);
        foreach (var table in json.RootElement.EnumerateObject().Where(t => !t.Name.StartsWith('_')))
            foreach (var row in table.Value.EnumerateArray())
            {
                var cols = row.EnumerateObject().ToDictionary(p => p.Name == "password" ? "userpassword" : p.Name,
                    p => p.Name == "password" ? Sha1(p.Value.GetString()) : Value(p.Value));
                Exec($"INSERT INTO {table.Name} ({string.Join(",", cols.Keys)}) VALUES ({string.Join(",", cols.Keys.Select(_ => "?"))})",
                    cols.Values.ToArray());
            }
        Exec(FixInvItems);
        Exec(StockLevels);
        Exec("UPDATE invlocations SET lft = ilid * 2, rgt = ilid * 2 + 1 WHERE lft = 0");
        foreach (var h in Rows("SELECT * FROM cyclecountlocationhistory WHERE lastcompleted IS NOT NULL"))
            Exec("UPDATE invlocations SET LastCompletedDate = ? WHERE ilid = ?", DateTime.Parse(h.Str("lastcompleted"), CultureInfo.InvariantCulture).Ticks, h.Int("invlocid"));
        foreach (var oi in Rows("SELECT o.*, ifnull(c.whid, t.originwhid) whid FROM orderitem o LEFT JOIN custorder c ON o.ordertype = 'CO' AND c.orderid = o.orderid LEFT JOIN transferorder t ON o.ordertype = 'TO' AND t.orderid = o.orderid WHERE NOT EXISTS (SELECT 1 FROM allocation a WHERE a.orderitemid = o.orderitemid)"))
            Allocate(oi.Int("orderitemid"), oi.Int("whid"), oi.Int("imasterid"), oi.Dbl("quantity"));
    }

    static object Value(JsonElement v) => v.ValueKind switch
    {
        JsonValueKind.Number => v.TryGetInt64(out var l) ? l : v.GetDouble(),
        JsonValueKind.True => 1, JsonValueKind.False => 0, JsonValueKind.Null => null,
        _ => v.GetString()
    };

    // Copies the item master fields into new stock rows (the app reads them from invitems).
    const string FixInvItems = """
        UPDATE invitems SET invitemid = offlineinvitemid, targetlocationid = invlocationid,
          deliveredquantity = CASE WHEN deliveredquantity = 0 THEN stockquantity ELSE deliveredquantity END,
          imastersku = i.imastersku, imasterupc = i.imasterupc, imasteruom = i.imasteruom, imasterdesc = i.imasterdesc,
          category = i.imastercategory, deliveryuom = i.imasteruom, purchasedprice = i.imasterprice, userfield1 = i.userfield1,
          userfield2 = i.userfield2, userfield3 = i.userfield3, userfield4 = i.userfield4, userfield5 = i.userfield5
        FROM itemmaster i WHERE i.imasterid = invitems.imasterid AND invitems.invitemid = 0
        """;

    // The stock of each item per warehouse in itemmasterwh and what it lacks to its par level (the app's par-level and transfer request screens read it).
    const string StockLevels = """
        UPDATE itemmasterwh SET instock = (SELECT ifnull(sum(stockquantity), 0) FROM invitems i
          WHERE i.imasterid = itemmasterwh.imasterid AND i.whid = itemmasterwh.warehouseid)
        WHERE instock <> (SELECT ifnull(sum(stockquantity), 0) FROM invitems i
          WHERE i.imasterid = itemmasterwh.imasterid AND i.whid = itemmasterwh.warehouseid);
        UPDATE itemmasterwh SET requestqty = max(parlevel - instock, 0) WHERE requestqty <> max(parlevel - instock, 0);
        """;

    public int Version(string name) { lock (Gate) return Convert.ToInt32(Cmd("SELECT version FROM dataversion WHERE db = ?", [name]).ExecuteScalar()); }

    // The database as the app stores it: a fresh SQLite file with the served tables, PRAGMA user_version = version, gzip'd.
    public (int Version, byte[] Gz) Export(string name)
    {
        lock (Gate)
        {
            Exec(StockLevels);
            int version = Version(name);
            if (exports.TryGetValue(name, out var cached) && cached.Version == version) return cached;
            var file = Path.Combine(dir, $"{name}-{version}.sqlite");
            File.Delete(file);
            using (var c = new SqliteConnection($"Data Source={file};Pooling=False"))
            {
                c.Open();
                Cmd(Schema.Dbs[name], [], c).ExecuteNonQuery();
                Cmd($"ATTACH DATABASE '{path}' AS src", [], c).ExecuteNonQuery();
                foreach (var t in Schema.Tables(Schema.Dbs[name]))
                    Cmd($"INSERT INTO {t} SELECT * FROM src.{t} {Schema.Filters.GetValueOrDefault(t)}", [], c).ExecuteNonQuery();
                Cmd("DETACH DATABASE src", [], c).ExecuteNonQuery();
                Cmd($"PRAGMA user_version = {version}", [], c).ExecuteNonQuery();
            }
            var gz = new MemoryStream();
            using (var z = new GZipStream(gz, CompressionLevel.Optimal, true)) z.Write(File.ReadAllBytes(file));
            File.Delete(file);
            return exports[name] = (version, gz.ToArray());
        }
    }

    // ---- stock ----

    // A location finished counting: when (the app lists it when creating a count), and no longer in an open count.
    public void CountedAt(int loc, DateTime when)
    {
        Exec("UPDATE invlocations SET LastCompletedDate = ? WHERE ilid = ?", when.Ticks, loc);
        Exec("INSERT INTO cyclecountlocationhistory (invlocid, lastcompleted) VALUES (?, ?) ON CONFLICT (invlocid) DO UPDATE SET lastcompleted = excluded.lastcompleted, active = 0",
            loc, when.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
    }

    public Row User(int id) => One("SELECT * FROM users WHERE userid = ?", id);

    // Reserves stock of an item in a warehouse for an order item: first expiring lots first, stock not yet allocated.
    public double Allocate(int orderItemId, int wh, int item, double qty)
    {
        var free = Rows("""
            SELECT invlocationid, lotnumber, expirydate, sum(stockquantity) - ifnull((SELECT sum(a.allocated - a.picked) FROM allocation a
              WHERE a.whid = i.whid AND a.imasterid = i.imasterid AND a.invlocationid = i.invlocationid AND a.lotnumber = i.lotnumber), 0) free
            FROM invitems i JOIN invlocations l ON l.ilid = i.invlocationid
            WHERE i.whid = ? AND i.imasterid = ? AND l.ilgoodsin = 0
            GROUP BY invlocationid, lotnumber ORDER BY ifnull(expirydate, '9999'), invlocationid
            """, wh, item);
        double left = qty;
        foreach (var f in free.Where(f => f.Dbl("free") > 0 && left > 0))
        {
            double take = Math.Min(left, f.Dbl("free"));
            Exec("INSERT INTO allocation (orderitemid, imasterid, whid, invlocationid, lotnumber, expirydate, allocated) VALUES (?,?,?,?,?,?,?)",
                orderItemId, item, wh, f.Int("invlocationid"), f.Str("lotnumber"), f.Str("expirydate"), take);
            left -= take;
        }
        return qty - left;
    }

    public void AddStock(int wh, int item, int loc, double qty, string lot, string expiry)
    {
        if (qty <= 0) return;
        lot ??= "";
        var row = One("SELECT offlineinvitemid FROM invitems WHERE whid = ? AND imasterid = ? AND invlocationid = ? AND lotnumber = ? AND ifnull(expirydate, '') = ifnull(?, '')",
            wh, item, loc, lot, expiry);
        if (row != null)
            Exec("UPDATE invitems SET stockquantity = stockquantity + ? WHERE offlineinvitemid = ?", qty, row.Int("offlineinvitemid"));
        else
        {
            Exec("INSERT INTO invitems (whid, imasterid, invlocationid, stockquantity, deliveredquantity, lotnumber, expirydate, datedelivered) VALUES (?,?,?,?,?,?,?,?)",
                wh, item, loc, qty, qty, lot, expiry, Now());
            Exec(FixInvItems);
        }
    }

    // Takes stock away at a location (a lot if given, else first expiring first); fails when there is not enough.
    // Answers what was taken: (lot, expiry, quantity). A row used up stays, at 0 (the app can list items out of stock).
    public List<(string Lot, string Expiry, double Qty)> RemoveStock(int wh, int item, int loc, double qty, string lot)
    {
        double left = qty;
        var taken = new List<(string, string, double)>();
        foreach (var r in Rows("SELECT * FROM invitems WHERE whid = ? AND imasterid = ? AND invlocationid = ? AND (ifnull(?, '') = '' OR lotnumber = ?) AND stockquantity > 0 ORDER BY ifnull(expirydate, '9999')",
                     wh, item, loc, lot, lot).TakeWhile(_ => left > 1e-9))
        {
            double take = Math.Min(left, r.Dbl("stockquantity"));
            Exec("UPDATE invitems SET stockquantity = stockquantity - ? WHERE offlineinvitemid = ?", take, r.Int("offlineinvitemid"));
            taken.Add((r.Str("lotnumber"), r.Str("expirydate"), take));
            left -= take;
        }
        if (left > 1e-9) throw new ApiError(400, "NOSTOCK", $"Not enough stock of item {item} at location {loc}");
        return taken;
    }

    // Sets the stock of an item at a location (and lot) to a counted quantity.
    public void SetStock(int wh, int item, int loc, string lot, string expiry, double qty)
    {
        lot ??= "";
        double have = Convert.ToDouble(Cmd("SELECT ifnull(sum(stockquantity), 0) FROM invitems WHERE whid = ? AND imasterid = ? AND invlocationid = ? AND lotnumber = ?",
            [wh, item, loc, lot]).ExecuteScalar());
        if (qty > have) AddStock(wh, item, loc, qty - have, lot, expiry);
        else if (qty < have) RemoveStock(wh, item, loc, have - qty, lot);
    }

    // Puts serial numbers of an item at a location (whid/location 0 = in transit on a transfer order).
    public void PlaceSerials(int item, IEnumerable<string> serials, int wh, int loc, int transferId = 0)
    {
        foreach (var s in serials.Where(s => !string.IsNullOrWhiteSpace(s)))
            if (Exec("UPDATE serials SET whid = ?, invlocationid = ?, reservefortransferid = ?, reservefororderid = 0 WHERE imasterid = ? AND serialno = ?",
                    wh, loc, transferId, item, s) == 0)
                Exec("INSERT INTO serials (serialno, imasterid, whid, invlocationid, reservefortransferid) VALUES (?,?,?,?,?)", s, item, wh, loc, transferId);
    }

    public bool Serialized(int item) => One("SELECT serialized FROM itemmaster WHERE imasterid = ?", item)?.Bool("serialized") == true;

    // Quantity in the item's base unit for a quantity given in a unit of measure (itemmasteruom), 1:1 otherwise.
    public double BaseQty(int item, string uom, double qty) =>
        qty * (One("SELECT q.quantity FROM itemmasteruom q JOIN unitofmeasurement u ON u.uomid = q.uomid WHERE q.imasterid = ? AND u.uomname = ?", item, uom)?.Dbl("quantity") ?? 1);
}

public class ApiError(int status, string code, string message) : Exception(message)
{
    public int Status => status;
    public string Code => code;
}
