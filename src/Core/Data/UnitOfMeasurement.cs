/*
 * Maps unitofmeasurement rows, a uomid with its name, without a key.
 */
using SQLite;

namespace Core.Data
{
    [Table("unitofmeasurement")]
    public class UnitOfMeasurement
    {
        public int uomid { get; set; }
        public string uomname { get; set; }
    }
}
