/*
 * Maps tagoffline rows linked to an offline transfer-order receipt through
 * OfflineTransferOrderReceiveId. SQLite assigns OfflineTagId on insert.
 */
using SQLite;

namespace Core.Data
{
    [Table("tagoffline")]
    public class TagOffline
    {
        [PrimaryKey, AutoIncrement] public int OfflineTagId { get; set; }
        public int TagId { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public int OfflineTransferOrderReceiveId { get; set; }
        public int CompanyId { get; set; }
    }
}
