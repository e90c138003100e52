// Stand-in for the app's web service: customer orders and transfer orders to pick (old api, services/rest/...):
// lists and counts, claims, allocations to pick, picks (take stock away), available serial numbers.
namespace Server;

/// <summary>
/// The same routes are registered twice: once for customer orders (type CO, table custorder) and
/// once for transfer orders (TO, table transferorder), and every query uses the type to select its
/// orderitem rows. Orders builds one SQL query that totals the ordered, allocated and picked
/// quantities per order, and Order, Is, Json and the list and count routes all read those totals.
/// Pick removes the stock through Store, then spends the picked quantity over the item's open
/// allocations, taking those at the picked location and lot first, and records any surplus as a new
/// allocation that is already fully picked. A transfer order is marked shipped once nothing
/// allocated is left to pick. Claim and Unclaim are shared with the cycle count routes through
/// their table and key arguments.
/// </summary>
public static class OrderEndpoints
{
    static string Table(string type) => type == "CO" ? "custorder" : "transferorder";

    public static void Map(WebApplication app)
    {
        var g = app.MapGroup("/services/rest");
        foreach (var (path, type) in new[] { ("customerorders", "CO"), ("transferorders", "TO") })
        {
            g.Map("GET", $"/{path}", c => Orders(c.S, type, "isopen AND (? OR whid = ?)", c.QB("includeAllWarehouses"), c.Wh)
                .Where(o => Is(o, c.Q("status"), false)).Select(o => Json(c.S, type, o)).ToList());
            g.Map("GET", $"/{path}/count", c => new
            {
                count = Orders(c.S, type, "isopen AND whid = ?", c.Wh).Count(o => Is(o, c.Q("status"), c.QB("partiallyAllocated")))
            });
            g.Map("GET", $"/{path}/{{id}}/claim", c => Api.UserMini(c.S, Order(c.S, type, c.Id()).Int("claimerid")));
            g.Map("PUT", $"/{path}/{{id}}/claim", c => Claim(c, Table(type), "orderid"));
            g.Map("DELETE", $"/{path}/{{id}}/claim", c => Unclaim(c, Table(type), "orderid"));
            g.Map("GET", $"/{path}/{{id}}/items/pick", c => Allocations(c.S, type, Order(c.S, type, c.Id()).Int("orderid")));
            g.Map("PUT", $"/{path}/{{id}}/items/pick", c => Pick(c, type));
        }
        g.Map("GET", "/serials", c => c.Q("customer_order") is { } co
            ? AvailableSerials(c.S, "CO", int.Parse(co)) : AvailableSerials(c.S, "TO", int.Parse(c.Q("transfer_order") ?? "0")));
    }

    // Orders with their totals: ordered, allocated (incl. picked), picked, and how many lines are not fully allocated;
    // whid is the warehouse that picks (a transfer order's origin), isopen false for finished or cancelled transfer orders.
    public static List<Row> Orders(Store s, string type, string where, params object[] args) => s.Rows($"""
        SELECT * FROM (SELECT o.*, {(type == "CO" ? "1" : "o.originwhid whid, o.cancelled = 0 AND o.completed = 0")} isopen,
          t.ordered, t.alloc, t.picked, t.partial FROM {Table(type)} o JOIN (
          SELECT orderid, sum(quantity) ordered, sum(alloc) alloc, sum(picked) picked, sum(alloc < quantity) partial FROM (
            SELECT oi.orderid, oi.quantity, ifnull(sum(a.allocated), 0) alloc, ifnull(sum(a.picked), 0) picked
            FROM orderitem oi LEFT JOIN allocation a ON a.orderitemid = oi.orderitemid WHERE oi.ordertype = '{type}' GROUP BY oi.orderitemid)
          GROUP BY orderid) t ON t.orderid = o.orderid) o
        WHERE {where} ORDER BY orderid
        """, args);

    public static Row Order(Store s, string type, int id) =>
        Orders(s, type, "orderid = ?", id).FirstOrDefault() ?? throw new ApiError(404, "NOTFOUND", $"Order {id} not found");

    // "pick": something allocated is left to pick (and, unless partially allocated orders are asked for, fully allocated);
    // "open": not fully picked yet.
    static bool Is(Row o, string status, bool partiallyAllocated)
    {
        bool toPick = o.Dbl("alloc") - o.Dbl("picked") > 1e-9;
        return status == "pick" ? toPick && (partiallyAllocated || o.Int("partial") == 0)
            : o.Dbl("picked") < o.Dbl("ordered") && (!partiallyAllocated || toPick);
    }

    public static object Json(Store s, string type, Row o)
    {
        int id = o.Int("orderid");
        var common = new Dictionary<string, object>
        {
            ["pickclaimer"] = Api.UserMini(s, o.Int("claimerid")), ["partiallyallocated"] = o.Int("partial") > 0,
            ["pickedcount"] = (int)o.Dbl("picked"), ["orderedcount"] = (int)o.Dbl("ordered"), ["dropshipcount"] = 0,
            ["items"] = Allocations(s, type, id), ["availableserials"] = AvailableSerials(s, type, id),
        };
        var own = type == "CO" ? new Dictionary<string, object>
        {
            ["customerorderid"] = id, ["ordernumber"] = o.Str("ordernumber"), ["ordereddate"] = Api.Iso(o["ordereddate"]),
            ["preferwhid"] = o.Int("whid"),
            ["customer"] = new { customerid = o.Int("customerid"), fullname = s.One("SELECT fullname FROM customers WHERE customerid = ?", o.Int("customerid"))?.Str("fullname") ?? "" },
        } : new Dictionary<string, object>
        {
            ["transferorderid"] = id, ["company"] = Api.Company(s), ["ordernumber"] = id.ToString(),
            ["originwarehouse"] = Api.WarehouseMini(s, o.Int("originwhid")), ["destinationwarehouse"] = Api.WarehouseMini(s, o.Int("destwhid")),
            ["preparedby"] = Api.UserMini(s, o.Int("preparedby")), ["prepareddate"] = Api.Iso(o["prepareddate"]),
            ["createddate"] = Api.Iso(o["prepareddate"]), ["requiredbydate"] = Api.Iso(o["requiredby"]), ["shipmethod"] = o.Str("shipvia"),
            ["notes"] = o.Str("notes"), ["isdraft"] = false, ["completed"] = o.Bool("completed"), ["deleted"] = false,
            ["clientid"] = 0, ["weight"] = 0, ["packages"] = 0,
        };
        return own.Concat(common).ToDictionary();
    }

    // What is left to pick of an order, one entry per order item and location (and lot).
    public static List<Dictionary<string, object>> Allocations(Store s, string type, int orderId) => s.Rows("""
        SELECT a.*, oi.orderid, oi.quantity, oi.uom, oi.price, i.imastersku, i.imasterupc, i.imasterdesc, i.serialized
        FROM allocation a JOIN orderitem oi ON oi.orderitemid = a.orderitemid JOIN itemmaster i ON i.imasterid = a.imasterid
        WHERE oi.ordertype = ? AND oi.orderid = ? AND a.allocated > a.picked ORDER BY a.allocid
        """, type, orderId).Select(a => new Dictionary<string, object>
    {
        [type == "CO" ? "customerorderitemid" : "transferorderitemid"] = a.Int("orderitemid"),
        [type == "CO" ? "customerorder" : "transferorder"] = type == "CO" ? new { customerorderid = orderId } : new { transferorderid = orderId },
        ["company"] = Api.Company(s), ["itemmaster"] = Api.ItemMini(a), ["quantity"] = a.Dbl("quantity"), ["uom"] = a.Str("uom"),
        ["orderquantity"] = a.Dbl("quantity"), ["orderuom"] = a.Str("uom"), ["customerprice"] = a.Dbl("price"),
        ["discountpercentage"] = 0, ["partofkit"] = false, ["shippedquantity"] = 0,
        ["warehouse"] = Api.WarehouseMini(s, a.Int("whid")), ["location"] = Api.LocationMini(s, a.Int("invlocationid")),
        ["allocatedquantity"] = a.Dbl("allocated") - a.Dbl("picked"), ["pickedquantity"] = 0,
        ["lotnumber"] = a.Str("lotnumber"), ["expirationdate"] = Api.Iso(a["expirydate"]), ["serialized"] = a.Bool("serialized"),
    }).ToList();

    // Serial numbers in stock where serialized items of the order are allocated.
    public static List<object> AvailableSerials(Store s, string type, int orderId) => s.Rows("""
        SELECT DISTINCT a.imasterid, a.invlocationid, a.whid FROM allocation a JOIN orderitem oi ON oi.orderitemid = a.orderitemid
        JOIN itemmaster i ON i.imasterid = a.imasterid WHERE oi.ordertype = ? AND oi.orderid = ? AND i.serialized = 1 AND a.allocated > a.picked
        """, type, orderId).Select(a => (object)new
    {
        imasterid = a.Int("imasterid"), locationid = a.Int("invlocationid"),
        serials = s.Rows("""
            SELECT s.*, i.imastersku, i.imasterupc, i.imasterdesc FROM serials s JOIN itemmaster i ON i.imasterid = s.imasterid
            WHERE s.imasterid = ? AND s.invlocationid = ? AND s.whid = ? AND s.reserved = 0 AND s.limbo = 0 AND s.damaged = 0 ORDER BY s.serialno
            """, a.Int("imasterid"), a.Int("invlocationid"), a.Int("whid")).Select(r => new
        {
            serialid = r.Int("serialid"), serialno = r.Str("serialno"), company = Api.Company(s), item = Api.ItemMini(r),
            warehouse = Api.WarehouseMini(s, r.Int("whid")), location = Api.LocationMini(s, r.Int("invlocationid")), clientid = 0,
            reservefororderid = r.Int("reservefororderid"), reservefortransferid = r.Int("reservefortransferid"),
        }).ToList(),
    }).ToList();

    // Body {"userId": n, "User": {...}}: the order gets that claimer unless another user holds it (then that one is answered).
    public static object Claim(Ctx c, string table, string key)
    {
        var o = c.S.One($"SELECT claimerid FROM {table} WHERE {key} = ?", c.Id()) ?? throw new ApiError(404, "NOTFOUND", "Not found");
        int user = c.Body.Int("userId") is > 0 and var u ? u : c.UserId, claimer = o.Int("claimerid");
        if (claimer == 0) c.S.Exec($"UPDATE {table} SET claimerid = ? WHERE {key} = ?", user, c.Id());
        return Api.UserMini(c.S, claimer == 0 ? user : claimer);
    }

    public static object Unclaim(Ctx c, string table, string key)
    {
        if (c.S.Exec($"UPDATE {table} SET claimerid = 0 WHERE {key} = ?", c.Id()) == 0)
            throw new ApiError(404, "NOTFOUND", "Not found");
        return Api.UserMini(c.S, 0);
    }

    // Body: [{"customerorderitemid"|"transferorderitemid", "locationid", "lotnumber", "serials": [..], "quantity"}].
    // Takes the stock away at the location, counts the picks against the item's allocations there (then elsewhere);
    // picked serial numbers leave stock (customer order) or travel with the transfer order. Answers what is left to pick.
    static object Pick(Ctx c, string type)
    {
        var order = Order(c.S, type, c.Id());
        int id = order.Int("orderid"), wh = order.Int("whid");
        foreach (var p in c.Body.Arr())
        {
            int itemId = p.Int(type == "CO" ? "customerorderitemid" : "transferorderitemid"), loc = p.Int("locationid");
            var oi = c.S.One("SELECT * FROM orderitem WHERE orderitemid = ? AND ordertype = ? AND orderid = ?", itemId, type, id)
                ?? throw new ApiError(400, "NOITEM", $"Item {itemId} is not on order {id}");
            int item = oi.Int("imasterid");
            var serials = p.Arr("serials").Select(x => x.ToString()).ToList();
            double qty = serials.Count > 0 ? serials.Count : p.Num("quantity");
            string lot = p.Str("lotnumber");
            c.S.RemoveStock(wh, item, loc, qty, lot);
            if (type == "CO") foreach (var sn in serials) c.S.Exec("DELETE FROM serials WHERE imasterid = ? AND serialno = ?", item, sn);
            else c.S.PlaceSerials(item, serials, 0, 0, id);
            double left = qty;
            foreach (var a in c.S.Rows("SELECT * FROM allocation WHERE orderitemid = ? AND allocated > picked ORDER BY invlocationid <> ?, lotnumber <> ifnull(?, lotnumber)",
                         itemId, loc, lot))
            {
                double take = Math.Min(left, a.Dbl("allocated") - a.Dbl("picked"));
                c.S.Exec("UPDATE allocation SET picked = picked + ? WHERE allocid = ?", take, a.Int("allocid"));
                left -= take;
            }
            if (left > 1e-9)
                c.S.Exec("INSERT INTO allocation (orderitemid, imasterid, whid, invlocationid, lotnumber, allocated, picked) VALUES (?,?,?,?,?,?,?)",
                    itemId, item, wh, loc, lot ?? "", left, left);
        }
        if (type == "TO")
            c.S.Exec("UPDATE transferorder SET shipped = 1 WHERE orderid = ? AND NOT EXISTS (SELECT 1 FROM allocation a JOIN orderitem oi ON oi.orderitemid = a.orderitemid WHERE oi.ordertype = 'TO' AND oi.orderid = ? AND a.allocated > a.picked)",
                id, id);
        return Allocations(c.S, type, id);
    }
}
