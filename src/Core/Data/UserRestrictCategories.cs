/*
 * Maps userrestrictcategories rows pairing a userid with a categoryid.
 */
using SQLite;

namespace Core.Data
{
    [Table("userrestrictcategories")]
    public class UserRestrictCategories
    {
        public int userid { get; set; }
        public int categoryid { get; set; }
    }
}
