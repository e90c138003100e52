/*
 * Maps userrestrictsuppliers rows pairing a userid with a supplierid.
 */
using SQLite;

namespace Core.Data
{
    [Table("userrestrictsuppliers")]
    public class UserRestrictSuppliers
    {
        public int userid { get; set; }
        public int supplierid { get; set; }
    }
}
