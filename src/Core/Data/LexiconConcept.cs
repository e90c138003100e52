/*
 * Maps cfconcept rows holding singular, plural and abbreviated names. The fields dictionary is
 * [Ignore], so it stays null until code fills it with LexiconField entries.
 */
using SQLite;

namespace Core.Data
{
    [Table("cfconcept")]
    public class LexiconConcept
    {
        public int cfconceptid { get; set; }
        public string conceptcode { get; set; }
        public string conceptname { get; set; }
        public string conceptnameplural { get; set; }
        public string conceptnameabbv { get; set; }
        public string conceptnameabbvplural { get; set; }
        [Ignore] public Dictionary<string, LexiconField> fields { get; set; }
    }
}
