/*
 * Maps cfsection rows of a section code and name, without a key.
 */
using SQLite;

namespace Core.Data
{
    [Table("cfsection")]
    public class LexiconSection
    {
        public string sectioncode { get; set; }
        public string sectionname { get; set; }
    }
}
