// Stand-in for the app's web service: cycle counts (old api services/rest/cyclecounts..., new api rest/cycle-counts)
// and stock adjustments. A finished count location sets the stock there to what was found (less damaged).
namespace Server;

/// <summary>
/// The routes all go through Api.Map, so each handler reads the request through Ctx and makes its
/// Store calls inside that request's transaction or lock. Open, Count, Locs and Location load rows.
/// Json and NewJson shape a count for the old and new routes. Locations lists each location's
/// lines: from cyclecountitem once the location is finished, and from current invitems and serials
/// otherwise. Complete and Remove both end in Finish, which marks the count completed once every
/// remaining location is, so removing the last location also completes it. Complete and Adjust both
/// go through Stock: for a serialized item with serial numbers, it places or deletes serials first
/// and then takes the quantity from the serial count.
/// </summary>
public static class CountEndpoints
{
    public static void Map(WebApplication app)
    {
        var g = app.MapGroup("/services/rest/cyclecounts");
        g.Map("GET", "/", c => Open(c).Select(cc => Json(c.S, cc)).ToList());
        g.Map("POST", "/", Create);
        g.Map("GET", "/count", c => new { count = Open(c).Count });
        g.Map("PUT", "/{id}/claim", c => OrderEndpoints.Claim(c, "cyclecount", "ccid"));
        g.Map("DELETE", "/{id}/claim", c => OrderEndpoints.Unclaim(c, "cyclecount", "ccid"));
        g.Map("GET", "/{id}/locations", c => Locations(c.S, Count(c).Int("ccid"), true));
        g.Map("PUT", "/{id}/locations/{cclid}", Complete);
        g.Map("DELETE", "/{id}/locations/{cclid}", Remove);
        g.Map("PUT", "/{id}/notifyemail", c =>
        {
            c.S.Exec("UPDATE cyclecount SET notifyemail = ? WHERE ccid = ?", c.Body.Str("notifyEmail") ?? "", Count(c).Int("ccid"));
            return Json(c.S, Count(c));
        });
        app.Map("GET", "/rest/cycle-counts/", c => new { cycleCounts = Open(c).Select(cc => NewJson(c.S, cc)).ToList() });
        app.Map("POST", "/rest/cycle-counts/adjustments/", Adjust);
    }

    static List<Row> Open(Ctx c) => c.S.Rows("SELECT * FROM cyclecount WHERE whid = ? AND completed = 0 ORDER BY ccid", c.Wh);

    static Row Count(Ctx c) => c.S.One("SELECT * FROM cyclecount WHERE ccid = ?", c.Id()) ?? throw new ApiError(404, "NOTFOUND", "Cycle count not found");

    static List<Row> Locs(Store s, int ccid) => s.Rows("SELECT * FROM cyclecountlocation WHERE ccid = ? ORDER BY cclid", ccid);

    // Percentage of counted lines whose stock (found less damaged) matched what was expected.
    static double Accuracy(Store s, int ccid) => s.One("""
        SELECT ifnull(100.0 * sum(found - damaged = expected) / count(*), 0) a FROM cyclecountitem
        WHERE cclid IN (SELECT cclid FROM cyclecountlocation WHERE ccid = ?)
        """, ccid).Dbl("a");

    static object Json(Store s, Row cc)
    {
        int id = cc.Int("ccid"), done = Locs(s, id).Count(l => l.Bool("completed"));
        return new
        {
            cyclecountid = id, company = Api.Company(s), warehouse = Api.WarehouseMini(s, cc.Int("whid")), user = Api.UserMini(s, cc.Int("userid")),
            counter = Api.UserMini(s, cc.Int("claimerid")), claimed = cc.Int("claimerid") > 0, claimer = Api.UserMini(s, cc.Int("claimerid")),
            datestarted = Api.Iso(cc["datestarted"]), inprogress = done > 0 && !cc.Bool("completed"), completed = cc.Bool("completed"),
            completedby = Api.UserMini(s, cc.Int("completedby")), completeddate = Api.Iso(cc["completeddate"]), approved = false,
            accuracy = Accuracy(s, id), locationcount = Locs(s, id).Count, completedlocationcount = done, locations = Locations(s, id),
        };
    }

    static object NewJson(Store s, Row cc)
    {
        var locs = Locs(s, cc.Int("ccid"));
        return new
        {
            id = cc.Int("ccid"), adjustment = false, progress = locs.Count == 0 ? 0 : 100 * locs.Count(l => l.Bool("completed")) / locs.Count,
            accuracy = (int)Accuracy(s, cc.Int("ccid")), warehouse = Api.WarehouseNew(s, cc.Int("whid")), createdDate = Api.Iso(cc["datestarted"]),
            createdBy = Api.UserNew(s, cc.Int("userid")), claimedBy = Api.UserNew(s, cc.Int("claimerid")), completed = cc.Bool("completed"),
            completedDate = Api.Iso(cc["completeddate"]), completedBy = Api.UserNew(s, cc.Int("completedby")), approved = false,
            locations = locs.Select(l => new
            {
                id = l.Int("cclid"), location = Api.LocationMini(s, l.Int("invlocid")), accuracy = 0, completed = l.Bool("completed"),
                completedDate = Api.Iso(l["completeddate"]), completedBy = Api.UserNew(s, l.Int("completedby")), approved = false,
            }).ToList(),
        };
    }

    // The locations (open: those still to count) with their lines: what was counted once finished, else what is in stock there now.
    static List<object> Locations(Store s, int ccid, bool open = false) => Locs(s, ccid).Where(l => !open || !l.Bool("completed")).Select(l => (object)new
    {
        cyclecountlocationid = l.Int("cclid"), cyclecountid = ccid, completed = l.Bool("completed"),
        location = Api.LocationMini(s, l.Int("invlocid")),
        items = (l.Bool("completed")
            ? s.Rows("SELECT c.*, m.imastersku, m.imasterdesc, m.imasteruom FROM cyclecountitem c JOIN itemmaster m ON m.imasterid = c.imasterid WHERE c.cclid = ? ORDER BY c.cyclecountitemid", l.Int("cclid"))
            : s.Rows("""
                SELECT i.imasterid, m.imastersku, m.imasterdesc, m.imasteruom, i.lotnumber, i.expirydate, s.serialno serial,
                  CASE WHEN s.serialno IS NULL THEN sum(i.stockquantity) ELSE 1 END expected, 0 found, 0 damaged
                FROM invitems i JOIN itemmaster m ON m.imasterid = i.imasterid
                LEFT JOIN serials s ON m.serialized = 1 AND s.imasterid = i.imasterid AND s.invlocationid = i.invlocationid AND s.whid = i.whid
                WHERE i.invlocationid = ? AND i.stockquantity > 0 GROUP BY i.imasterid, i.lotnumber, i.expirydate, s.serialno ORDER BY m.imastersku
                """, l.Int("invlocid")))
            .Select(i => new
            {
                imasterid = i.Int("imasterid"), sku = i.Str("imastersku"), description = i.Str("imasterdesc"), uom = i.Str("imasteruom"),
                lotnumber = i.Str("lotnumber"), expirationdate = Api.Iso(i["expirydate"]), serial = i.Str("serial"),
                expected = (int)i.Dbl("expected"), found = (int)i.Dbl("found"), damaged = (int)i.Dbl("damaged"), anomaly = 0,
            }).ToList(),
    }).ToList();

    // Body {"locationIds": [..], "claimerId": n}: a new count in the user's warehouse.
    static object Create(Ctx c)
    {
        var locs = c.Body.Arr("locationIds").Select(x => (int)x.GetValue<double>()).ToList();
        if (locs.Count == 0) throw new ApiError(400, "NOLOCATIONS", "Choose at least one location");
        int id = (int)c.S.Insert("INSERT INTO cyclecount (whid, userid, claimerid, datestarted) VALUES (?,?,?,?)",
            c.Wh, c.UserId, c.Body.Int("claimerId"), Store.Now());
        foreach (var loc in locs)
        {
            c.S.Exec("INSERT INTO cyclecountlocation (ccid, invlocid) VALUES (?,?)", id, loc);
            c.S.Exec("INSERT INTO cyclecountlocationhistory (invlocid, active) VALUES (?, 1) ON CONFLICT (invlocid) DO UPDATE SET active = 1", loc);
        }
        return Json(c.S, c.S.One("SELECT * FROM cyclecount WHERE ccid = ?", id));
    }

    static Row Location(Ctx c) =>
        c.S.One("SELECT * FROM cyclecountlocation WHERE cclid = ? AND ccid = ?", c.Id("cclid"), c.Id()) ?? throw new ApiError(404, "NOTFOUND", "Count location not found");

    // Body {"items": [{"imasterid", "lotnumber", "expirationdate", "serial", "expected", "found", "damaged"}]}.
    static object Complete(Ctx c)
    {
        var l = Location(c);
        int loc = l.Int("invlocid"), cclid = l.Int("cclid");
        c.S.Exec("DELETE FROM cyclecountitem WHERE cclid = ?", cclid);
        var lines = c.Body.Arr("items").Select(i => (Item: i.Int("imasterid"), Lot: i.Str("lotnumber") ?? "", Exp: Api.Date(i.Str("expirationdate")),
            Serial: i.Str("serial"), Expected: i.Num("expected"), Found: i.Num("found"), Damaged: i.Num("damaged"))).ToList();
        foreach (var i in lines)
            c.S.Exec("INSERT INTO cyclecountitem (cclid, imasterid, lotnumber, expirydate, serial, expected, found, damaged) VALUES (?,?,?,?,?,?,?,?)",
                cclid, i.Item, i.Lot, i.Exp, i.Serial, i.Expected, i.Found, i.Damaged);
        foreach (var g in lines.GroupBy(i => (i.Item, i.Lot, i.Exp)))
            Stock(c.S, g.Key.Item, loc, g.Key.Lot, g.Key.Exp, g.Sum(i => i.Found - i.Damaged), g.Select(i => (i.Serial, i.Found - i.Damaged > 0)));
        c.S.Exec("UPDATE cyclecountlocation SET completed = 1, completedby = ?, completeddate = ? WHERE cclid = ?", c.UserId, Store.Now(), cclid);
        c.S.CountedAt(loc, DateTime.Now);
        return Finish(c, l.Int("ccid"));
    }

    static object Remove(Ctx c)
    {
        var l = Location(c);
        c.S.Exec("DELETE FROM cyclecountitem WHERE cclid = ?", l.Int("cclid"));
        c.S.Exec("DELETE FROM cyclecountlocation WHERE cclid = ?", l.Int("cclid"));
        c.S.Exec("UPDATE cyclecountlocationhistory SET active = 0 WHERE invlocid = ?", l.Int("invlocid"));
        return Finish(c, l.Int("ccid"));
    }

    // A count with every location done (or none left: the app sets its notify email after removing the last) is completed.
    static object Finish(Ctx c, int ccid)
    {
        if (Locs(c.S, ccid).All(l => l.Bool("completed")))
            c.S.Exec("UPDATE cyclecount SET completed = 1, completedby = ?, completeddate = ? WHERE ccid = ?", c.UserId, Store.Now(), ccid);
        return Json(c.S, c.S.One("SELECT * FROM cyclecount WHERE ccid = ?", ccid));
    }

    // Sets the stock of an item at a location: serial numbers present or not, else the quantity (of a lot).
    static void Stock(Store s, int item, int loc, string lot, string exp, double qty, IEnumerable<(string Serial, bool Present)> serials)
    {
        int wh = s.One("SELECT warehouseid FROM invlocations WHERE ilid = ?", loc)?.Int("warehouseid") ?? throw new ApiError(400, "LOCATION", $"Unknown location {loc}");
        var numbers = serials.Where(x => !string.IsNullOrWhiteSpace(x.Serial)).ToList();
        if (s.Serialized(item) && numbers.Count > 0)
        {
            foreach (var (serial, present) in numbers)
                if (present) s.PlaceSerials(item, [serial], wh, loc);
                else s.Exec("DELETE FROM serials WHERE imasterid = ? AND serialno = ? AND invlocationid = ?", item, serial, loc);
            qty = s.One("SELECT count(*) n FROM serials WHERE imasterid = ? AND invlocationid = ?", item, loc).Dbl("n");
        }
        s.SetStock(wh, item, loc, lot, exp, Math.Max(qty, 0));
    }

    // Body StockAdjustment {"itemId", "inventory": [{"locationid", "found", "damaged", "serialNumber", "lotNumber", "expirationDate"}]}.
    static object Adjust(Ctx c)
    {
        int item = c.Body.Int("itemId");
        if (c.S.One("SELECT 1 FROM itemmaster WHERE imasterid = ?", item) == null) throw new ApiError(400, "ITEM", $"Unknown item {item}");
        var lines = c.Body.Arr("inventory").ToList();
        foreach (var i in lines)
        {
            double qty = i.Num("found") - i.Num("damaged");
            Stock(c.S, item, i.Int("locationid"), i.Str("lotNumber") ?? "", Api.Date(i.Str("expirationDate")), qty, [(i.Str("serialNumber"), qty > 0)]);
        }
        return new { status = "ok", itemId = item, adjusted = lines.Count };
    }
}
