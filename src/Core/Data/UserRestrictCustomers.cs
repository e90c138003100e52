/*
 * Maps userrestrictcustomers rows pairing a userid with a customerid.
 */
using SQLite;

namespace Core.Data
{
    [Table("userrestrictcustomers")]
    public class UserRestrictCustomers
    {
        public int userid { get; set; }
        public int customerid { get; set; }
    }
}
