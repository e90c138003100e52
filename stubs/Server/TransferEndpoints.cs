// Stand-in for the app's web service: transfer orders, new api (rest/transfer-orders...): the open list (requests and
// orders to receive), request (create, allocated at the origin), edit, cancel, and receive (adds stock at the destination).
namespace Server;

public static class TransferEndpoints
{
    public static void Map(WebApplication app)
    {
        var g = app.MapGroup("/rest/transfer-orders");
        g.Map("GET", "/", List);
        g.Map("POST", "/", c => Json(c.S, Create(c)));
        g.Map("PUT", "/{id}", Edit);
        g.Map("PUT", "/{id}/cancel", Cancel);
        g.Map("PUT", "/{id}/receive", Receive);
    }

    // ?open=true&perPage=100[&page=N]: {"transferOrders": [...], "meta": {"totalPages", ...}}.
    static object List(Ctx c)
    {
        int perPage = int.TryParse(c.Q("perPage"), out var pp) && pp > 0 ? pp : 100, page = int.TryParse(c.Q("page"), out var p) && p > 0 ? p : 1;
        var all = c.S.Rows($"SELECT orderid FROM transferorder {(c.QB("open") ? "WHERE cancelled = 0 AND completed = 0" : "")} ORDER BY orderid");
        return new
        {
            transferOrders = all.Skip((page - 1) * perPage).Take(perPage).Select(o => Json(c.S, o.Int("orderid"))).ToList(),
            meta = new { page, perPage, total = all.Count, totalPages = (all.Count + perPage - 1) / perPage },
        };
    }

    public static object Json(Store s, int id)
    {
        var o = s.One("SELECT * FROM transferorder WHERE orderid = ?", id);
        return new
        {
            id, originWarehouse = Api.WarehouseNew(s, o.Int("originwhid")), destinationWarehouse = Api.WarehouseNew(s, o.Int("destwhid")),
            draft = false, completed = o.Bool("completed"), requiredBy = Api.Iso(o["requiredby"]), createdDate = Api.Iso(o["prepareddate"]),
            preparedBy = Api.UserNew(s, o.Int("preparedby")), preparedDate = Api.Iso(o["prepareddate"]), shipVia = o.Str("shipvia"),
            shipped = o.Int("shipped"), deleted = false, deletedBy = (object)null, deletedDate = (string)null,
            cancelled = o.Bool("cancelled"), cancelledBy = Api.UserNew(s, o.Int("cancelledby")), cancelledDate = Api.Iso(o["cancelleddate"]),
            cancelledReason = o.Bool("cancelled") ? "Cancelled" : null, notes = o.Str("notes"), tags = Array.Empty<object>(),
            items = s.Rows("""
                SELECT oi.*, i.imastersku, i.imasterdesc, ifnull(sum(a.allocated), 0) alloc, ifnull(sum(a.picked), 0) picked
                FROM orderitem oi JOIN itemmaster i ON i.imasterid = oi.imasterid LEFT JOIN allocation a ON a.orderitemid = oi.orderitemid
                WHERE oi.ordertype = 'TO' AND oi.orderid = ? GROUP BY oi.orderitemid ORDER BY oi.orderitemid
                """, id).Select(i => new
            {
                id = i.Int("orderitemid"), itemId = i.Int("imasterid"), sku = i.Str("imastersku"), description = i.Str("imasterdesc"),
                quantity = i.Dbl("quantity"), uom = i.Str("uom"), allocatedQuantity = i.Dbl("alloc"), pickedQuantity = i.Dbl("picked"),
                deliveredQuantity = i.Dbl("delivered"), shippedCount = o.Bool("shipped") ? i.Dbl("picked") : 0,
            }).ToList(),
        };
    }

    // A request for stock from another warehouse: "items" [{itemId, quantity}] or "offlineItems" [{imasterid, requestCount}].
    static int Create(Ctx c)
    {
        var b = c.Body;
        int origin = b.Int("originWarehouseId"), dest = b.Int("destinationWarehouseId") is > 0 and var d ? d : c.Wh;
        if (c.S.One("SELECT 1 FROM warehouse WHERE whid = ?", origin) == null || origin == dest)
            throw new ApiError(400, "WAREHOUSE", "Choose another warehouse to request from");
        int id = (int)c.S.Insert("INSERT INTO transferorder (originwhid, destwhid, preparedby, prepareddate, requiredby, notes) VALUES (?,?,?,?,?,?)",
            origin, dest, c.UserId, Store.Now(), Api.Date(b.Str("requiredBy")), b.Str("notes") ?? "");
        AddItems(c, id, origin);
        return id;
    }

    static void AddItems(Ctx c, int id, int origin)
    {
        var lines = c.Body.Arr("items").Select(i => (Item: i.Int("itemId"), Qty: i.Num("quantity")))
            .Concat(c.Body.Arr("offlineItems").Select(i => (Item: i.Int("imasterid"), Qty: i.Num("requestCount"))));
        foreach (var (item, qty) in lines.Where(l => l.Qty > 0))
        {
            var im = c.S.One("SELECT imasteruom FROM itemmaster WHERE imasterid = ?", item) ?? throw new ApiError(400, "ITEM", $"Unknown item {item}");
            int oi = (int)c.S.Insert("INSERT INTO orderitem (ordertype, orderid, imasterid, quantity, uom) VALUES ('TO',?,?,?,?)", id, item, qty, im.Str("imasteruom"));
            c.S.Allocate(oi, origin, item, qty);
        }
    }

    static Row Open(Ctx c)
    {
        var o = c.S.One("SELECT * FROM transferorder WHERE orderid = ?", c.Id()) ?? throw new ApiError(404, "NOTFOUND", "Transfer order not found");
        if (o.Bool("cancelled") || o.Bool("completed")) throw new ApiError(400, "CLOSED", "The transfer order is closed");
        if (o.Bool("shipped") || c.S.One("SELECT 1 FROM allocation a JOIN orderitem oi ON oi.orderitemid = a.orderitemid WHERE oi.ordertype = 'TO' AND oi.orderid = ? AND a.picked > 0", c.Id()) != null)
            throw new ApiError(400, "PICKED", "The transfer order is already being picked");
        return o;
    }

    static void Release(Ctx c) =>
        c.S.Exec("DELETE FROM allocation WHERE orderitemid IN (SELECT orderitemid FROM orderitem WHERE ordertype = 'TO' AND orderid = ?)", c.Id());

    // Replaces the items (and required date, notes) of a transfer order nobody has picked from yet.
    static object Edit(Ctx c)
    {
        var o = Open(c);
        Release(c);
        c.S.Exec("DELETE FROM orderitem WHERE ordertype = 'TO' AND orderid = ?", c.Id());
        c.S.Exec("UPDATE transferorder SET requiredby = ifnull(?, requiredby), notes = ifnull(?, notes) WHERE orderid = ?",
            Api.Date(c.Body.Str("requiredBy")), c.Body.Str("notes"), c.Id());
        AddItems(c, c.Id(), o.Int("originwhid"));
        return Json(c.S, c.Id());
    }

    static object Cancel(Ctx c)
    {
        Open(c);
        Release(c);
        c.S.Exec("UPDATE transferorder SET cancelled = 1, cancelledby = ?, cancelleddate = ? WHERE orderid = ?",
            c.Body.P("user").Int("id") is > 0 and var u ? u : c.UserId, Store.Now(), c.Id());
        return Json(c.S, c.Id());
    }

    // Body {"locationId", "items": [{"id": order item, "quantity", "serialNumbers": [..]}]}: stock arrives at the location
    // (lot and expiry as picked); the order completes when all that was shipped is delivered. Answers the old-api transfer order.
    static object Receive(Ctx c)
    {
        var o = c.S.One("SELECT * FROM transferorder WHERE orderid = ? AND cancelled = 0", c.Id()) ?? throw new ApiError(404, "NOTFOUND", "Transfer order not found");
        int loc = c.Body.Int("locationId"), dest = o.Int("destwhid");
        if (c.S.One("SELECT 1 FROM invlocations WHERE ilid = ? AND warehouseid = ?", loc, dest) == null)
            throw new ApiError(400, "LOCATION", "The location is not in the destination warehouse");
        foreach (var i in c.Body.Arr("items"))
        {
            var oi = c.S.One("SELECT * FROM orderitem WHERE orderitemid = ? AND ordertype = 'TO' AND orderid = ?", i.Int("id"), c.Id())
                ?? throw new ApiError(400, "NOITEM", $"Item {i.Int("id")} is not on transfer order {c.Id()}");
            int item = oi.Int("imasterid");
            double qty = i.Num("quantity");
            var lot = c.S.One("SELECT lotnumber, expirydate FROM allocation WHERE orderitemid = ? AND picked > 0", oi.Int("orderitemid"));
            c.S.AddStock(dest, item, loc, qty, lot?.Str("lotnumber"), lot?.Str("expirydate"));
            c.S.PlaceSerials(item, i.Arr("serialNumbers").Select(x => x.ToString()), dest, loc);
            c.S.Exec("UPDATE orderitem SET delivered = delivered + ? WHERE orderitemid = ?", qty, oi.Int("orderitemid"));
        }
        c.S.Exec("""
            UPDATE transferorder SET completed = 1 WHERE orderid = ? AND shipped = 1 AND NOT EXISTS (SELECT 1 FROM orderitem oi
              WHERE oi.ordertype = 'TO' AND oi.orderid = ? AND oi.delivered < (SELECT ifnull(sum(picked), 0) FROM allocation a WHERE a.orderitemid = oi.orderitemid))
            """, c.Id(), c.Id());
        return OrderEndpoints.Json(c.S, "TO", OrderEndpoints.Order(c.S, "TO", c.Id()));
    }
}
