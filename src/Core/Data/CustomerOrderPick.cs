/*
 * Defines a SQLite row for one pick: a quantity taken for a customer order item from a location,
 * with optional lot and expiry, tagged with user, company and warehouse.
 */
using SQLite;

namespace Core.Data
{
    [Table("customerorderpick")]
    public class CustomerOrderPick
    {
        [PrimaryKey, AutoIncrement] public int customerorderpickid { get; set; }
        public int userid { get; set; }
        public int customerorderid { get; set; }
        public int customerorderitemid { get; set; }
        public int locationid { get; set; }
        public string? lotnumber { get; set; }
        public DateTime? expirationdate { get; set; }
        public Double quantity { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }
}
