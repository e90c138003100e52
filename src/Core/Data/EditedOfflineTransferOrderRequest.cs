/*
 * Maps editedofflinetransferorderrequest rows, whose editedId SQLite assigns on insert. Each row
 * refers to an offline transfer order through offlineTransferOrderId.
 */
using SQLite;

namespace Core.Data
{
    [Table("editedofflinetransferorderrequest")]
    public class EditedOfflineTransferOrderRequest
    {
        [PrimaryKey, AutoIncrement] public int editedId { get; set; }
        public int companyId { get; set; }
        public int offlineTransferOrderId { get; set; }
        public bool isCancelEdit { get; set; }
        public int userId { get; set; }
        public string userName { get; set; }
    }
}
