/*
 * Holds one editable stock-adjustment line: identifying data for an inventory item (SKU, location,
 * lot, serial, date), counted and damaged quantities, a reference to its InvItem parent and flags
 * describing how the item is tracked. Only Location, Expected, Date, LotNo and SerialNo raise
 * PropertyChanged when set. The rest are plain properties, so bound views refresh only for those
 * five.
 */
using System;
using System.ComponentModel;
using Core.Data;


namespace Core.Views.Elements.DataLists.Cells
{
    public class StockAdjustItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The backing strings start as empty strings rather than null.
        /// </summary>
        private string sku = "";
        public string Sku
        {
            get       {  return sku; }
            // Unlike the neighbouring setters, this one raises no change event.
            set       { sku = value;}
        }

        private string location = "";
        public string Location
        {
            get    { return location;  }
            set
            {
                location = value;
                OnPropertyChanged("Location");
            }
        }

        private string expected ="";
        public string Expected
        {
            get { return expected; }
            set
            {
                expected = value;
                OnPropertyChanged("Expected");
            }
        }

        /// <summary>
        /// Found and Damaged are auto-properties without notification, so a view bound to them
        /// keeps the old value if they change in code.
        /// </summary>
        public double Found { get; set; }
        public double Damaged { get; set; }

        private string date = "";
        public string Date
        {
            get { return date; }
            set
            {
                date = value;
                OnPropertyChanged("Date");
            }
        }

        public DateTime ExactDate
        {
            get; set;
        }

        private string lotNo = "";
        public string LotNo
        {
            get { return lotNo; }
            set
            {
                lotNo = value;
                OnPropertyChanged("LotNo");
            }
        }

        private InvItem parent;

        public InvItem Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public int ItemId { get; set; }

        private string serialno = "";
        public string SerialNo
        {
            get { return serialno; }
            set
            {
                serialno = value;
                OnPropertyChanged("SerialNo");
            }
        }


        public string Description { get; set; }
        public string ItemImageSource { get; set; } = "";
        public bool BasicItem { get; set; }
        public bool Serialized { get; set; }
        public bool Perishable { get; set; }
        public bool TrackLot { get; set; }
        public bool GridNeedsEditing { get; set; } = false;
        public int InvId { get; set; }
        public string ClientId { get; set; }
        public string ClientName { get; set; }

        public bool ItemInStock { get; set; }
        public int OfflineInvItemId { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local first, so a subscriber removed between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed == null)
                return;

            changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
