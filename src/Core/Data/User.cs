/*
 * Maps users rows keyed by userid. The four restrict flags are bools, beside the
 * UserRestrictCategories, Customers, Suppliers and Warehouses tables, which hold ids per user.
 */
using SQLite;

namespace Core.Data
{
    [Table("users")]
    public class User
    {
        [PrimaryKey] public int userid { get; set; }
        public string userloginname { get; set; }
        public string userpassword { get; set; }
        public string usertype { get; set; }
        public int whid { get; set; }
        public string securekey { get; set; }
        public string mobiletoken { get; set; }
        public int specifyputaway { get; set; }
        public bool restrictcategories { get; set; }
        public bool restrictcustomers { get; set; }
        public bool restrictsuppliers { get; set; }
        public bool restrictwarehouses { get; set; }
    }
}
