/*
 * Maps roles rows, a roleid with its rolecode, without a key.
 */
using SQLite;

namespace Core.Data
{
    [Table("roles")]
    public class Roles
    {
        public int roleid { get; set; }
        public string rolecode { get; set; }
    }
}
