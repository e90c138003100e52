/*
 * Reads item master rows from the shared reference SQLite connection for lists, combo boxes,
 * searches, lookups by id or code, and item images. Every query except the one in
 * GetItemImageBySku runs inside the static locker inherited from ReferenceDataAccess, so only one
 * thread uses ReferenceConn at a time. When the logged-in user has restrictcategories set, several
 * methods add a join on userrestrictcategories so only items in that user's allowed categories
 * come back. The others fall back to the unrestricted queries. The kit flag (imasterkit) and
 * active flag are applied as extra filters depending on the method and its arguments.
 */
using Core.Rest;
using Core.Views.Elements.DataLists.Cells;
using SQLite;
using System.Linq;

namespace Core.Data
{
    /// <summary>
    /// Pairs a lowercased copy of an item with an unchanged copy, so callers can match on
    /// lowercased SKU/UPC and still use the original values.
    /// </summary>
    public class ItemMasterContainer
    {
        public ItemMaster ItemMasterToLower { get; set; }
        public ItemMaster Original { get; set; }
    }

    public class ItemMasterDataAccess : ReferenceDataAccess
    {
        /// <summary>
        /// Returns only active items, ordered by SKU. Passing false also drops rows whose
        /// imasterkit is nonzero.
        /// </summary>
        public static List<ItemMaster> GetItemMasters(bool includeImasterKits = true)
        {
            var sqlQuery = "";
            if (includeImasterKits)
            {
                sqlQuery = "select * from itemmaster where active = 1 order by imastersku";
            }
            else
            {
                sqlQuery = "select * from itemmaster where imasterkit = 0 and active = 1 order by imastersku";
            }

            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>(sqlQuery);
            }
        }

        /// <summary>
        /// Unlike GetItemMasters, this does not filter on active, so inactive items' ids are
        /// included. Full rows are loaded and only imasterid is kept.
        /// </summary>
        public static List<int> GetItemMasterIds(bool includeKits = true)
        {
            string query;

            if (includeKits)
            {
                query = "select * from itemmaster";
            }
            else
            {
                query = "select * from itemmaster where imasterkit = 0";
            }

            var itemMasterIds = new List<int>();
            lock (locker)
            {
                var itemMasters = ReferenceConn.Query<ItemMaster>(query);
                foreach (var itemMaster in itemMasters)
                {
                    itemMasterIds.Add(itemMaster.imasterid);
                }

                return itemMasterIds;
            }
        }

        /// <summary>
        /// Lists the category ids the given user is limited to. An unknown user gives an empty
        /// list.
        /// </summary>
        public static List<int> GetUserRestrictCategoryIds(int userid)
        {
            lock (locker)
            {
                return ReferenceConn
                                    .Query<UserRestrictCategories>("select categoryid from userrestrictcategories where userid = ?", userid)
                                    .Select(r => r.categoryid).ToList();
            }
        }

        /// <summary>
        /// When the user is not category-restricted, it delegates to GetItemMasters with the same
        /// kit flag. That call takes the lock itself, which is why the else branch has no lock of
        /// its own.
        /// </summary>
        public static List<ItemMaster> GetRestrictedItemMastersForLoggedInUser(bool includeKits = true)
        {
            string query;
            if(includeKits)
            {
                query = "select * from itemmaster im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = ? and im.active = 1";
            } else
            {
                query = "select * from itemmaster im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = ? and im.imasterkit = 0 and im.active = 1";
            }
            if (App.LoggedInUser.restrictcategories)
            {
                lock(locker)
                {
                    return ReferenceConn.Query<ItemMaster>(query, App.LoggedInUser.userid);
                }

            } else
            {
                return GetItemMasters(includeKits);
            }
        }

        /// <summary>
        /// The restricted queries omit the active filter, matching GetItemMasterIds, which is used
        /// when the user is not restricted.
        /// </summary>
        public static List<int> GetRestrictedItemMasterIdsForLoggedInUser(bool includeKits = true)
        {
            string query;
            if (includeKits)
            {
                query = "select im.imasterid from itemmaster im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = ?";
            }
            else
            {
                query = "select * from itemmaster im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = ? and im.imasterkit = 0";
            }
            if (App.LoggedInUser.restrictcategories)
            {
                lock (locker)
                {
                    var imasterids = new List<int>();
                    var itemMasters = ReferenceConn.Query<ItemMaster>(query, App.LoggedInUser.userid);
                    foreach (var itemMaster in itemMasters)
                    {
                        imasterids.Add(itemMaster.imasterid);
                    }
                    return imasterids;
                }

            }
            else
            {
                return GetItemMasterIds(includeKits);
            }
        }

        /// <summary>
        /// restrictJoin is spliced between the table name and the remaining conditions. For userid
        /// 7 with restriction it gives "from itemmaster im inner join userrestrictcategories urc on
        /// ... where urc.userid = 7 and active = 1". Without restriction it gives "from itemmaster
        /// where active = 1". Columns are aliased to the ComboBoxListData properties so the rows
        /// map straight onto combo box entries.
        /// </summary>
        public static ZenObservableCollection<ComboBoxListData> GetItemMastersForComboBox(bool includeImasterKits = true)
        {
            var sqlQuery = "";
            var restrictJoin = App.LoggedInUser.restrictcategories ? $" im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = {App.LoggedInUser.userid} and " : " where ";
            if (includeImasterKits)
            {
                sqlQuery = $@"select imastersku as RowText, imasterid as Id, imasterupc as Detail1, userfield1 as Detail2, userfield2 as Detail3, userfield3 as Detail4, userfield4 as Detail5, userfield5 as Detail6, imasterdesc as Description from itemmaster{restrictJoin}active = 1 order by imastersku";
            }
            else
            {
                sqlQuery = $@"select imastersku as RowText, imasterid as Id, imasterupc as Detail1, userfield1 as Detail2, userfield2 as Detail3, userfield3 as Detail4, userfield4 as Detail5, userfield5 as Detail6, imasterdesc as Description from itemmaster{restrictJoin}active = 1 and imasterkit = 0 order by imastersku";
            }

            lock (locker)
            {
                return new ZenObservableCollection<ComboBoxListData>(ReferenceConn.Query<ComboBoxListData>(sqlQuery));
            }
        }

        /// <summary>
        /// Builds the same base query as GetItemMastersForComboBox, then appends a substring match
        /// across SKU, UPC, description and the five user fields.
        /// </summary>
        public static ZenObservableCollection<ComboBoxListData> GetFilteredItems(string text, bool includeImasterKits = true)
        {
            var sqlQuery = "";
            var restrictJoin = App.LoggedInUser.restrictcategories ? $" im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = {App.LoggedInUser.userid} and " : " where ";
            if (includeImasterKits)
            {
                sqlQuery = $@"select imastersku as RowText, imasterid as Id, imasterupc as Detail1, userfield1 as Detail2, userfield2 as Detail3, userfield3 as Detail4, userfield4 as Detail5, userfield5 as Detail6, imasterdesc as Description from itemmaster{restrictJoin}active = 1";
            }
            else
            {
                sqlQuery = $@"select imastersku as RowText, imasterid as Id, imasterupc as Detail1, userfield1 as Detail2, userfield2 as Detail3, userfield3 as Detail4, userfield4 as Detail5, userfield5 as Detail6, imasterdesc as Description from itemmaster{restrictJoin}active = 1 and imasterkit = 0";
            }

            // For text "ab" the pattern is "%ab%". It is bound once per LIKE placeholder, eight
            // times in all. SQLite's LIKE ignores ASCII case by default.
            var pattern = $"%{text}%";
            sqlQuery = sqlQuery + " AND (imastersku LIKE ? OR imasterupc LIKE ? OR imasterdesc LIKE ? OR userfield1 LIKE ? OR userfield2 LIKE ? OR userfield3 LIKE ? OR userfield4 LIKE ? OR userfield5 LIKE ? ) ORDER BY imastersku";

            lock (locker)
            {
                return new ZenObservableCollection<ComboBoxListData>(ReferenceConn.Query<ComboBoxListData>(sqlQuery, pattern, pattern, pattern, pattern, pattern, pattern, pattern, pattern));
            }
        }

        /// <summary>
        /// Looks for an exact, case-insensitive match rather than a substring. Both sides are
        /// lowercased, the text here and each column through LOWER(). Among several matches, the
        /// one with the lowest SKU is returned, or null when nothing matches. A null text throws at
        /// ToLower.
        /// </summary>
        public static ItemMaster GetItemByFilter(string text, bool includeImasterKits = true)
        {
            var sqlQuery = "";
            var restrictJoin = App.LoggedInUser.restrictcategories ? $" im inner join userrestrictcategories urc on urc.categoryid = im.categoryid where urc.userid = {App.LoggedInUser.userid} and " : " where ";
            if (includeImasterKits)
            {
                sqlQuery = $@"select * from itemmaster{restrictJoin}active = 1";
            }
            else
            {
                sqlQuery = $@"select * from itemmaster{restrictJoin}active = 1 and imasterkit = 0";
            }
            var lowerText = text.ToLower();
            sqlQuery = sqlQuery + " AND (LOWER(imastersku) = ? OR LOWER(imasterupc) = ? OR LOWER(imasterdesc) = ? OR LOWER(userfield1) = ? OR LOWER(userfield2) = ? OR LOWER(userfield3) = ? OR LOWER(userfield4) = ? OR LOWER(userfield5) = ? ) ORDER BY imastersku";

            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>(sqlQuery, lowerText, lowerText, lowerText, lowerText, lowerText, lowerText, lowerText, lowerText).FirstOrDefault();
            }
        }

        /// <summary>
        /// sqlite-net's Get looks the row up by primary key and throws when no row has that key,
        /// rather than returning null.
        /// </summary>
        public static ItemMaster GetItemMasterById(int itemmasterId)
        {
            lock (locker)
            {
                return ReferenceConn.Get<ItemMaster>(itemmasterId);
            }
        }

        /// <summary>
        /// Exact match on either SKU or UPC under SQLite's default case-sensitive comparison, so
        /// one code can return several items. Inactive items are included.
        /// </summary>
        public static List<ItemMaster> GetItemMasterByCode(string code)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>(@"select * from itemmaster where imastersku = ? OR imasterupc = ? ",
                    code, code);
            }
        }

        /// <summary>
        /// Copies a fixed set of columns field by field into a separate instance. Fields not listed
        /// here, such as userfield1 to userfield5, stay at their defaults on the target.
        /// </summary>
        private static void SetItemMaster(ItemMaster newItem, ItemMaster original)
        {
            newItem.active = original.active;
            newItem.clientid = original.clientid;
            newItem.imastercategory = original.imastercategory;
            newItem.imasterdesc = original.imasterdesc;
            newItem.imastereconorder = original.imastereconorder;
            newItem.imasterid = original.imasterid;
            newItem.imasterimage = original.imasterimage;
            newItem.imasterkit = original.imasterkit;
            newItem.imasterleadtime = original.imasterleadtime;
            newItem.imasterprice = original.imasterprice;
            newItem.imastersku = original.imastersku;
            newItem.imasteruom = original.imasteruom;
            newItem.imasterupc = original.imasterupc;
            newItem.imasterweight = original.imasterweight;
            newItem.leakageriskid = original.leakageriskid;
            newItem.minccfrequencyid = original.minccfrequencyid;
            newItem.perishable = original.perishable;
            newItem.serialized = original.serialized;
            newItem.tracklot = original.tracklot;
        }

        /// <summary>
        /// Loads every item, including inactive ones and kits. For each it builds two independent
        /// copies, so lowercasing one leaves the Original untouched. A null SKU or UPC throws at
        /// ToLower.
        /// </summary>
        public static List<ItemMasterContainer> GetAllSkusAndUpcsToLower()
        {
            var result = new List<ItemMasterContainer>();
            lock (locker)
            {
                var itemmasters = ReferenceConn.Query<ItemMaster>("select * from itemmaster");
                foreach (var itemmaster in itemmasters)
                {
                    var container = new ItemMasterContainer();
                    var originalItem = new ItemMaster();
                    SetItemMaster(originalItem, itemmaster);
                    var itemMasterCopyToLower = new ItemMaster();
                    SetItemMaster(itemMasterCopyToLower, itemmaster);
                    container.Original = originalItem;
                    itemMasterCopyToLower.imastersku = itemMasterCopyToLower.imastersku.ToLower();
                    itemMasterCopyToLower.imasterupc = itemMasterCopyToLower.imasterupc.ToLower();
                    container.ItemMasterToLower = itemMasterCopyToLower;
                    result.Add(container);
                }
            }
            return result;
        }

        /// <summary>
        /// COLLATE NOCASE makes the equality ignore ASCII case, unlike GetItemMasterByCode.
        /// </summary>
        public static List<ItemMaster> GetItemMasterBySKU(string code)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>(@"select * from itemmaster where imastersku = ? COLLATE NOCASE",
                    code);
            }
        }

        public static List<ItemMaster> GetItemMasterByUPC(string code)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>(@"select * from itemmaster where imasterupc = ? COLLATE NOCASE",
                    code);
            }
        }

        /// <summary>
        /// Only imasterimage is selected, so other fields on the returned rows stay at their
        /// defaults. Returns the first matching row's image, or null when neither SKU nor UPC
        /// matches.
        /// </summary>
        public static string GetItemImageBySku(string code)
        {
            List<ItemMaster> itemMasterList = ReferenceConn.Query<ItemMaster>(@"select imasterimage from itemmaster 
                                        where imastersku = ? OR imasterupc = ?", code, code);

            if (itemMasterList != null && itemMasterList.Count > 0)
            {
                int size = itemMasterList.Count;
                var imageString = new string[size];
                var i = 0;

                foreach (var item in itemMasterList)
                {
                    imageString[i++] = item.imasterimage;
                }

                return imageString[0];

            }

            return null;
        }

        /// <summary>
        /// Yields the image of the row for this id, or null when the id is not found.
        /// </summary>
        public static string GetItemImageById(int itemmasterid)
        {
            var itemsData = ItemImageQuery(itemmasterid);

            if (itemsData != null && itemsData.Count > 0)
            {
                int size = itemsData.Count;
                var imageStringArr = new string[size];

                for (int i = 0; i < size; i++)
                {
                    foreach (var item in itemsData)
                    {
                        imageStringArr[i] = item.imasterimage;
                    }
                }

                return imageStringArr[0];
            }

            return null;
        }

        /// <summary>
        /// Selects only the image column for the given id.
        /// </summary>
        private static List<ItemMaster> ItemImageQuery(int itemmasterid)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>(@"select imasterimage from itemmaster where imasterid = ?",
                itemmasterid);
            }
        }

    }
}
