/*
 * Maps the category table's categoryid column; no key is declared.
 */
using SQLite;

namespace Core.Data
{
    [Table("category")]
    public class Category
    {
        public int categoryid { get; set; }
    }
}
