/*
 * Defines a SQLite row that ties one picked serial number to a customer order item and location,
 * scoped by company and warehouse.
 */
using SQLite;

namespace Core.Data
{
    [Table("customerorderpickserial")]
    public class CustomerOrderPickSerial
    {
        [PrimaryKey, AutoIncrement] public int customerorderpickserialid { get; set; }
        public int customerorderid { get; set; }
        public int customerorderitemid { get; set; }
        public int locationid { get; set; }
        public string? serial { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }
}
