/*
 * Maps the items of an offline transfer-order request, linked by offlineTransferOrderRequestId,
 * and lets a bound view react when the requested quantity changes. Only requestCount raises
 * PropertyChanged; edits to the other columns send no notification.
 */
using System.ComponentModel;
using SQLite;

namespace Core.Data
{
    [Table("offlinetransferorderrequestitems")]
    public class OfflineTransferOrderRequestItems : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        double _requestCount;
        [PrimaryKey, AutoIncrement] public int offlineTransferOrderRequestItemId { get; set; }
        public int offlineTransferOrderRequestId { get; set; }
        public int companyId { get; set; }
        public int transferOrderItemId { get; set; }
        public int imasterid { get; set; }
        public string sku { get; set; }
        public string description { get; set; }
        public string iMasterImage { get; set; }
        /// <summary>
        /// Raises the event on every assignment, even one that repeats the current value.
        /// </summary>
        public double requestCount { get => _requestCount; set { _requestCount = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(requestCount))); } }
        public double stock { get; set; }
        public double stockAtRequestedWarehouse { get; set; }
        public double parLevel { get; set; }
    }
}
