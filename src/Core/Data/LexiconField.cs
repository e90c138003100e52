/*
 * Maps cfvalues rows: a field code with full and abbreviated names, under a conceptid.
 */
using SQLite;

namespace Core.Data
{
    [Table("cfvalues")]
    public class LexiconField
    {
        public int conceptid { get; set; }
        public string fieldcode { get; set; }
        public string fieldname { get; set; }
        public string fieldnameabbv { get; set; }
    }
}
