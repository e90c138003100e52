// Stand-in for the app's web service: an item's stock split by location (old api services/rest/inventory/...).
namespace Server;

public static class InventoryEndpoints
{
    public static void Map(WebApplication app)
    {
        var g = app.MapGroup("/services/rest/inventory");
        g.Map("GET", "/{id:int}/locations/split", Split);
    }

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
}
