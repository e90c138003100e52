/*
 * Maps suppliers rows, each a supplier name under a clientid.
 */
using SQLite;

namespace Core.Data
{
    [Table("suppliers")]
    public class Supplier
    {
        public int supplierid { get; set; }
        public string suppliername { get; set; }
        public int clientid { get; set; }
    }
}
