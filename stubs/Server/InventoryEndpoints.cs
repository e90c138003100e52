// Stand-in for the app's web service: stock lookups (old api services/rest/inventory/...) and moving stock between
// locations (new api rest/inventory/move).
namespace Server;

public static class InventoryEndpoints
{
    public static void Map(WebApplication app)
    {
        var g = app.MapGroup("/services/rest/inventory");
        g.Map("GET", "/{id:int}", AtLocation);
        g.Map("GET", "/{id:int}/locations", ItemLocations);
        g.Map("GET", "/{id:int}/locations/split", Split);
        app.Map("PUT", "/rest/inventory/move", Move);
    }

    // Stock at a location, one entry per item and lot: in stock, allocated to orders, sellable.
    static object AtLocation(Ctx c) => c.S.Rows("""
        SELECT i.imasterid, m.imastersku, m.imasterupc, m.imasterdesc, m.imastercategory, m.imasteruom uom, i.lotnumber, i.expirydate,
          i.invlocationid, i.whid warehouseid, sum(i.stockquantity) instock, m.userfield1, m.userfield2, m.userfield3, m.userfield4, m.userfield5,
          (SELECT ifnull(sum(a.allocated - a.picked), 0) FROM allocation a WHERE a.imasterid = i.imasterid AND a.invlocationid = i.invlocationid
            AND a.lotnumber = i.lotnumber) allocated
        FROM invitems i JOIN itemmaster m ON m.imasterid = i.imasterid
        WHERE i.invlocationid = ? AND i.whid = ? GROUP BY i.imasterid, i.lotnumber, i.expirydate ORDER BY m.imastersku
        """, c.Id(), int.TryParse(c.Q("warehouseId"), out var wh) ? wh : c.Wh).Select(r =>
    {
        r["instock"] = (int)r.Dbl("instock");
        r["allocated"] = (int)r.Dbl("allocated");
        r["sellable"] = r.Int("instock") - r.Int("allocated");
        r["expirydate"] = Api.Iso(r["expirydate"]);
        r["underpar"] = 0;
        r["inbound"] = 0;
        r["companyid"] = c.S.One("SELECT companyid FROM company")?.Int("companyid") ?? 0;
        return r;
    }).ToList();

    // Where an item is in the user's warehouse: quantity per location (and expiry).
    static object ItemLocations(Ctx c) => c.S.Rows("""
        SELECT i.imasterid, i.invlocationid, l.ilname, sum(i.stockquantity) qty, i.expirydate FROM invitems i JOIN invlocations l ON l.ilid = i.invlocationid
        WHERE i.imasterid = ? AND i.whid = ? GROUP BY i.invlocationid, i.expirydate ORDER BY l.ilname
        """, c.Id(), c.Wh).Select(r => new
    {
        imasterid = r.Int("imasterid"), locationid = r.Str("invlocationid"), location = r.Str("ilname"), quantity = (int)r.Dbl("qty"),
        expirydate = r.Str("expirydate") ?? "0000-00-00 00:00:00",
    }).ToList();

    // Stock of an item in the user's warehouse split by location, lot and serial number (what a stock adjustment starts from).
    static object Split(Ctx c) => c.S.Rows("""
        SELECT i.*, l.ilname, m.serialized, s.serialno FROM invitems i JOIN invlocations l ON l.ilid = i.invlocationid
        JOIN itemmaster m ON m.imasterid = i.imasterid
        LEFT JOIN serials s ON m.serialized = 1 AND s.imasterid = i.imasterid AND s.invlocationid = i.invlocationid AND s.whid = i.whid
        WHERE i.imasterid = ? AND i.whid = ? AND i.stockquantity > 0 ORDER BY l.ilname, i.lotnumber, s.serialno
        """, c.Id(), c.Wh).Select(r => new
    {
        invitemid = r.Int("invitemid"), imasterid = r.Int("imasterid"), invlocationid = r.Str("invlocationid"),
        targetlocationid = r.Str("targetlocationid"), locationname = r.Str("ilname"),
        instock = r.Str("serialno") != null ? 1 : (int)r.Dbl("stockquantity"), lotnumber = r.Str("lotnumber"),
        expirydate = r.Str("expirydate") ?? "0000-00-00 00:00:00", serialized = r.Str("serialno") != null, serialno = r.Str("serialno") ?? "",
        clientid = "0", clientname = "",
    }).ToList();

    // Body MoveInventoryModel {"warehouseId", "originLocationId", "destinations": [{"locationId", "items": [{"itemId", "quantity",
    // "moveAll", "lotNumber", "serialNumbers": [..]}]}]}: stock (with its lots and expiry dates) goes from the origin to each destination.
    static object Move(Ctx c)
    {
        int origin = c.Body.Int("originLocationId"), moved = 0;
        int wh = c.S.One("SELECT warehouseid FROM invlocations WHERE ilid = ?", origin)?.Int("warehouseid") ?? throw new ApiError(400, "LOCATION", "Unknown origin location");
        foreach (var d in c.Body.Arr("destinations"))
        {
            int dest = d.Int("locationId");
            if (c.S.One("SELECT 1 FROM invlocations WHERE ilid = ? AND warehouseid = ?", dest, wh) == null) throw new ApiError(400, "LOCATION", $"Unknown location {dest}");
            foreach (var i in d.Arr("items"))
            {
                int item = i.Int("itemId");
                string lot = i.Str("lotNumber");
                var serials = i.Arr("serialNumbers").Select(x => x.ToString()).ToList();
                double qty = i.Num("moveAll") > 0
                    ? c.S.Rows("SELECT stockquantity FROM invitems WHERE whid = ? AND imasterid = ? AND invlocationid = ? AND (ifnull(?, '') = '' OR lotnumber = ?)", wh, item, origin, lot, lot).Sum(r => r.Dbl("stockquantity"))
                    : serials.Count > 0 ? serials.Count : i.Num("quantity");
                foreach (var (l, exp, q) in c.S.RemoveStock(wh, item, origin, qty, lot)) c.S.AddStock(wh, item, dest, q, l, exp);
                c.S.PlaceSerials(item, serials, wh, dest);
                moved++;
            }
        }
        return new { status = "ok", moved };
    }
}
