// Stand-in for the app's web service: the tables. The three databases the app downloads (core, reference,
// inventory) hold the tables and columns the app reads (src/Core/Data); the server keeps the same tables in its own
// store, plus its own tables (Private), and copies the first into a fresh file for each download.
namespace Server;

public static class Schema
{
    public const string Core = """
        -- Dates here are .NET ticks (the app opens this file and the reference one with storeDateTimeAsTicks).
        CREATE TABLE company (companyid INTEGER PRIMARY KEY, companyname TEXT DEFAULT '');
        CREATE TABLE users (userid INTEGER PRIMARY KEY, userloginname TEXT, userpassword TEXT, username TEXT DEFAULT '',
          usertype TEXT DEFAULT 'user', whid INTEGER DEFAULT 0, companyid INTEGER DEFAULT 0, securekey TEXT, mobiletoken TEXT,
          specifyputaway INTEGER DEFAULT 0, restrictcategories INTEGER DEFAULT 0, restrictcustomers INTEGER DEFAULT 0,
          restrictsuppliers INTEGER DEFAULT 0, restrictwarehouses INTEGER DEFAULT 0, usertheme INTEGER DEFAULT 0);
        CREATE TABLE roles (roleid INTEGER PRIMARY KEY, rolecode TEXT, rolename TEXT DEFAULT '', lft INTEGER DEFAULT 0, rgt INTEGER DEFAULT 0);
        CREATE TABLE userrole (userid INTEGER, roleid INTEGER);
        CREATE VIEW improveduserrole AS SELECT ur.userid, r.roleid, r.rolecode, r.rolename, r.lft, r.rgt
          FROM userrole ur JOIN roles r ON r.roleid = ur.roleid;
        CREATE TABLE warehouse (whid INTEGER PRIMARY KEY, whname TEXT);
        CREATE TABLE warehousegroupwarehouse (warehousegroupid INTEGER, warehouseid INTEGER);
        CREATE TABLE userrestrictwarehouses (userid INTEGER, warehouseid INTEGER DEFAULT 0, warehousegroupid INTEGER DEFAULT 0);
        CREATE TABLE userrestrictcustomers (userid INTEGER, customerid INTEGER);
        CREATE TABLE userrestrictsuppliers (userid INTEGER, supplierid INTEGER);
        CREATE TABLE invlocations (ilid INTEGER PRIMARY KEY, ilname TEXT, ildescription TEXT DEFAULT '', warehouseid INTEGER,
          ilgoodsin INTEGER DEFAULT 0, ildefault INTEGER DEFAULT 0, lft INTEGER DEFAULT 0, rgt INTEGER DEFAULT 0,
          LastCompletedDate INTEGER DEFAULT 0);
        CREATE TABLE suppliers (supplierid INTEGER PRIMARY KEY, suppliername TEXT, clientid INTEGER DEFAULT 0);
        CREATE TABLE unitofmeasurement (uomid INTEGER PRIMARY KEY, uomname TEXT);
        CREATE TABLE category (categoryid INTEGER PRIMARY KEY, categoryname TEXT DEFAULT '');
        CREATE TABLE cfconcept (cfconceptid INTEGER PRIMARY KEY, conceptcode TEXT, conceptname TEXT, conceptnameplural TEXT,
          conceptnameabbv TEXT, conceptnameabbvplural TEXT);
        CREATE TABLE cfvalues (conceptid INTEGER, fieldcode TEXT, fieldname TEXT, fieldnameabbv TEXT);
        CREATE TABLE cfsection (sectioncode TEXT, sectionname TEXT);
        """;

    public const string Reference = """
        CREATE TABLE itemmaster (imasterid INTEGER PRIMARY KEY, imastersku TEXT, imasterupc TEXT DEFAULT '', imasterdesc TEXT DEFAULT '',
          imasteruom TEXT DEFAULT 'Each', imastercategory TEXT DEFAULT '', categoryid INTEGER DEFAULT 0, imasterimage TEXT DEFAULT '',
          imasterprice REAL DEFAULT 0, imasterkit INTEGER DEFAULT 0, active INTEGER DEFAULT 1, clientid INTEGER DEFAULT 0,
          serialized INTEGER DEFAULT 0, perishable INTEGER DEFAULT 0, tracklot INTEGER DEFAULT 0, userfield1 TEXT DEFAULT '',
          userfield2 TEXT DEFAULT '', userfield3 TEXT DEFAULT '', userfield4 TEXT DEFAULT '', userfield5 TEXT DEFAULT '',
          imastereconorder REAL DEFAULT 0, imasterleadtime INTEGER DEFAULT 0, imasterweight REAL DEFAULT 0,
          leakageriskid INTEGER DEFAULT 0, minccfrequencyid INTEGER DEFAULT 0);
        CREATE TABLE itemmasteruom (imuomid INTEGER PRIMARY KEY, imasterid INTEGER, uomid INTEGER, quantity INTEGER, barcode TEXT DEFAULT '');
        CREATE TABLE itemmasterwh (imasterwhid INTEGER PRIMARY KEY, imasterid INTEGER, warehouseid INTEGER, reorderlvl REAL DEFAULT 0,
          parlevel REAL DEFAULT 0, defaultloc TEXT DEFAULT '', imasterwhilid INTEGER DEFAULT 0, instock INTEGER DEFAULT 0,
          requestqty INTEGER DEFAULT 0);
        CREATE TABLE userrestrictcategories (userid INTEGER, categoryid INTEGER);
        """;

    // Dates are text here ("yyyy-MM-dd HH:mm:ss"): the app opens this file with storeDateTimeAsTicks false.
    // The last nine tables are the change tables the app writes and uploads (receiving/process); they are served empty.
    public const string Inventory = """
        CREATE TABLE invitems (offlineinvitemid INTEGER PRIMARY KEY AUTOINCREMENT, invitemid INTEGER DEFAULT 0, whid INTEGER,
          imasterid INTEGER, stockquantity REAL DEFAULT 0, invlocationid INTEGER, targetlocationid INTEGER DEFAULT 0,
          lotnumber TEXT DEFAULT '', expirydate TEXT, deliveredquantity REAL DEFAULT 0, deliveryuom TEXT DEFAULT '',
          datedelivered TEXT DEFAULT '2024-01-01 00:00:00', putaway INTEGER DEFAULT 1, accepted INTEGER DEFAULT 1,
          purchasedprice REAL DEFAULT 0, picked INTEGER DEFAULT 0, pickedbyuserid INTEGER DEFAULT 0,
          datelost TEXT DEFAULT '0001-01-01 00:00:00', shipped INTEGER DEFAULT 0, limbo INTEGER DEFAULT 0, leaked INTEGER DEFAULT 0,
          temp INTEGER DEFAULT 0, imastersku TEXT, imasterupc TEXT, imasteruom TEXT, imasterdesc TEXT, category TEXT,
          userfield1 TEXT, userfield2 TEXT, userfield3 TEXT, userfield4 TEXT, userfield5 TEXT);
        CREATE TABLE serials (serialid INTEGER PRIMARY KEY, serialno TEXT, imasterid INTEGER, whid INTEGER, invlocationid INTEGER,
          reserved INTEGER DEFAULT 0, limbo INTEGER DEFAULT 0, damaged INTEGER DEFAULT 0, reservefororderid INTEGER DEFAULT 0,
          reservefortransferid INTEGER DEFAULT 0);
        CREATE TABLE poheader (pohid INTEGER PRIMARY KEY, pohaltid TEXT, whid INTEGER, pohrequiredby TEXT, pohshipmethod TEXT DEFAULT '',
          pohterms TEXT DEFAULT '', pohpreparedby TEXT DEFAULT '', pohprepareddate TEXT, pohsupplierid INTEGER, clientid INTEGER DEFAULT 0,
          pohcreateddate TEXT, purchasedforclient INTEGER DEFAULT 0, notes TEXT DEFAULT '', suppliername TEXT, closed INTEGER DEFAULT 0);
        CREATE TABLE poline (polid INTEGER PRIMARY KEY, pohid INTEGER, polimasterid INTEGER, polvitemno TEXT, poldesc TEXT,
          poluom TEXT DEFAULT 'Each', polqty REAL, polunitcost REAL DEFAULT 0, delivered REAL DEFAULT 0);
        CREATE TABLE cyclecount (ccid INTEGER PRIMARY KEY, whid INTEGER, userid INTEGER, claimerid INTEGER DEFAULT 0, datestarted TEXT,
          completed INTEGER DEFAULT 0, completedby INTEGER DEFAULT 0, completeddate TEXT, notifyemail TEXT DEFAULT '');
        CREATE TABLE cyclecountlocation (cclid INTEGER PRIMARY KEY, ccid INTEGER, invlocid INTEGER, completed INTEGER DEFAULT 0,
          completedby INTEGER DEFAULT 0, completeddate TEXT);
        CREATE TABLE cyclecountlocationhistory (invlocid INTEGER PRIMARY KEY, lastcompleted TEXT, active INTEGER DEFAULT 0);
        CREATE TABLE cyclecountitem (cyclecountitemid INTEGER PRIMARY KEY, cclid INTEGER, imasterid INTEGER, lotnumber TEXT,
          expirydate TEXT, serial TEXT, expected REAL, found REAL, damaged REAL);
        CREATE TABLE customerorder (customerorderid INTEGER PRIMARY KEY);
        CREATE TABLE customerorderitems (customerorderitemid INTEGER PRIMARY KEY);
        CREATE TABLE customerorderstatus (customerorderstatusid INTEGER PRIMARY KEY);
        CREATE TABLE itemserial (itemserialid INTEGER PRIMARY KEY);
        CREATE TABLE syncitem (syncitemid INTEGER PRIMARY KEY AUTOINCREMENT);
        CREATE TABLE itemmovement (itemmovementid INTEGER PRIMARY KEY AUTOINCREMENT);
        CREATE TABLE pickeditem (pickeditemid INTEGER PRIMARY KEY AUTOINCREMENT, pickedby INTEGER, customerorderid INTEGER,
          customerorderitemid INTEGER, transferorderid INTEGER, transferorderitemid INTEGER, pickedfromlocationid INTEGER,
          lotnumber TEXT, expirydate TEXT, pickedquantity REAL, pickeddate TEXT);
        CREATE TABLE itemstockchanges (itemstockchangeid INTEGER PRIMARY KEY AUTOINCREMENT);
        CREATE TABLE receiveditem (receiveditemid INTEGER PRIMARY KEY AUTOINCREMENT, polid INTEGER, pohid INTEGER,
          receiptid INTEGER DEFAULT 0, invlocationid INTEGER, delivereduom TEXT, deliveredquantity REAL, purchasedprice REAL,
          datedelivered TEXT, lotnumber TEXT, expirydate TEXT);
        CREATE TABLE receivedserial (receivedserialid INTEGER PRIMARY KEY AUTOINCREMENT, serialno TEXT, polid INTEGER,
          imasterid INTEGER, invlocationid INTEGER);
        CREATE TABLE receipt (receiptid INTEGER PRIMARY KEY AUTOINCREMENT, ponumber TEXT, invlocationid INTEGER, supplierid INTEGER,
          warehouseid INTEGER, datedelivered TEXT);
        CREATE TABLE receivednopoitem (receiveditemid INTEGER PRIMARY KEY AUTOINCREMENT, receiptid INTEGER, ponumber TEXT,
          imasterid INTEGER, invlocationid INTEGER, invtargetlocationid INTEGER, delivereduom TEXT, deliveredquantity REAL,
          purchasedprice REAL, datedelivered TEXT, lotnumber TEXT, expirydate TEXT);
        CREATE TABLE receivednoposerial (receivednoposerialid INTEGER PRIMARY KEY AUTOINCREMENT, receiptid INTEGER,
          receiveditemid INTEGER, ponumber TEXT, serialno TEXT, imasterid INTEGER, invlocationid INTEGER);
        """;

    // The server's own tables (not served). ordertype is 'CO' (customer order) or 'TO' (transfer order);
    // allocation rows reserve stock at a location (and lot) for an order item; picked counts up to allocated.
    public const string Private = """
        CREATE TABLE dataversion (db TEXT PRIMARY KEY, version INTEGER);
        CREATE TABLE sessions (sessionid TEXT PRIMARY KEY, userid INTEGER, created TEXT);
        CREATE TABLE customers (customerid INTEGER PRIMARY KEY, fullname TEXT);
        CREATE TABLE custorder (orderid INTEGER PRIMARY KEY, ordernumber TEXT, customerid INTEGER, whid INTEGER, ordereddate TEXT,
          claimerid INTEGER DEFAULT 0);
        CREATE TABLE transferorder (orderid INTEGER PRIMARY KEY, originwhid INTEGER, destwhid INTEGER, preparedby INTEGER,
          prepareddate TEXT, requiredby TEXT, notes TEXT DEFAULT '', shipvia TEXT DEFAULT '', claimerid INTEGER DEFAULT 0,
          shipped INTEGER DEFAULT 0, completed INTEGER DEFAULT 0, cancelled INTEGER DEFAULT 0, cancelledby INTEGER DEFAULT 0,
          cancelleddate TEXT);
        CREATE TABLE orderitem (orderitemid INTEGER PRIMARY KEY, ordertype TEXT, orderid INTEGER, imasterid INTEGER, quantity REAL,
          uom TEXT DEFAULT 'Each', price REAL DEFAULT 0, delivered REAL DEFAULT 0);
        CREATE TABLE allocation (allocid INTEGER PRIMARY KEY, orderitemid INTEGER, imasterid INTEGER, whid INTEGER, invlocationid INTEGER,
          lotnumber TEXT DEFAULT '', expirydate TEXT, allocated REAL, picked REAL DEFAULT 0);
        """;

    public static readonly Dictionary<string, string> Dbs = new() { ["core"] = Core, ["reference"] = Reference, ["inventory"] = Inventory };

    // Rows left out of a download: received purchase orders and finished cycle counts.
    public static readonly Dictionary<string, string> Filters = new()
    {
        ["poheader"] = "WHERE closed = 0",
        ["poline"] = "WHERE pohid IN (SELECT pohid FROM src.poheader WHERE closed = 0)",
        ["cyclecount"] = "WHERE completed = 0",
        ["cyclecountlocation"] = "WHERE ccid IN (SELECT ccid FROM src.cyclecount WHERE completed = 0)",
    };

    public static IEnumerable<string> Tables(string ddl) =>
        System.Text.RegularExpressions.Regex.Matches(ddl, @"CREATE TABLE (\w+)").Select(m => m.Groups[1].Value);
}
