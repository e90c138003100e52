/*
 * Models an inventory move within a warehouse: one origin location, destinations, and under each
 * destination the items and quantities going there, with serial numbers for serialized items. The
 * model also keeps bindable full and filtered collections of inventory records. A destination's
 * items list is derived, rebuilt from each record's moveItemObj whenever restInvItems is assigned.
 * A move item is built from an inventory record plus its item master, whose flags decide which
 * lot, expiry and serial fields are filled.
 */
using Core.Elements;
using SQLite;
using System.ComponentModel;

namespace Core.Data
{
    [Table("moveinventorymodel")]
    public class MoveInventoryModel : INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int moveInventoryModelId { get; set; }

        public int warehouseId { get; set; }

        public string warehouseName { get; set; }

        public int originLocationId { get; set; }

        public string originLocationName { get; set; }

        public string note { get; set; }

        /// <summary>
        /// Kept in memory only; each destination row has its own moveInventoryModelId column.
        /// </summary>
        [Ignore]
        public List<MoveInventoryDestination> destinations { get; set; }

        private ZenObservableCollection<InvItemsRestObject> _inventoryItems;

        [Ignore]
        public ZenObservableCollection<InvItemsRestObject> inventoryItems
        {
            get { return _inventoryItems; }
            set
            {
                _inventoryItems = value;
                OnPropertyChanged(nameof(inventoryItems));
            }
        }

        private ZenObservableCollection<InvItemsRestObject> _filteredInventoryItems;

        [Ignore]
        public ZenObservableCollection<InvItemsRestObject> filteredInventoryItems
        {
            get { return _filteredInventoryItems; }
            set
            {
                _filteredInventoryItems = value;
                OnPropertyChanged(nameof(filteredInventoryItems));
            }
        }

        #region PropChangedEvent
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Reads App.LoggedInUser.whid, so the logged-in user must be available whenever a model is
        /// created. Backing fields are assigned directly, so construction raises no
        /// PropertyChanged, and every collection starts empty.
        /// </summary>
        public MoveInventoryModel()
        {
            warehouseId = App.LoggedInUser.whid;
            destinations = new List<MoveInventoryDestination>();
            _inventoryItems = new ZenObservableCollection<InvItemsRestObject>();
            _filteredInventoryItems = new ZenObservableCollection<InvItemsRestObject>();
        }
    }

    [Table("moveinventorydestination")]
    public class MoveInventoryDestination
    {
        [PrimaryKey, AutoIncrement]
        public int moveInventoryDestinationId { get; set; }

        public int moveInventoryModelId { get; set; }

        /// <summary>
        /// Init-only, so the location is fixed once the constructor or an object initializer sets
        /// it.
        /// </summary>
        public int locationId { get; init; }

        public string locationName { get; init; }


        [Ignore]
        public List<MoveInventoryItem> items { get; set; }

        private List<InvItemsRestObject> _restInvItems;

        /// <summary>
        /// Assigning this rebuilds items: it clears items and adds each record's moveItemObj in
        /// order, so both lists match in length and order, and a record without a move object adds
        /// a null entry. Example: three records give three items. Editing the list in place does
        /// not resync; only assignment does, and the value must not be null because the loop walks
        /// it.
        /// </summary>
        [Ignore]
        public List<InvItemsRestObject> restInvItems
        {
            get { return _restInvItems; }
            set
            {
                _restInvItems = value;
                OnPropertyChanged(nameof(restInvItems));
                items.Clear();
                foreach (var restInvItem in restInvItems)
                {
                    items.Add(restInvItem.moveItemObj);
                }
                OnPropertyChanged(nameof(items));
            }
        }

        #region PropChangedEvent
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Both lists start empty, so items exists before the restInvItems setter first clears it.
        /// </summary>
        public MoveInventoryDestination(int locationId, string locationName)
        {
            this.locationId = locationId;
            this.locationName = locationName;
            items = new List<MoveInventoryItem>();
            _restInvItems = new List<InvItemsRestObject>();
        }
    }

    [Table("moveinventoryitem")]
    public class MoveInventoryItem : INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int moveInventoryItemId { get; set; }

        public int moveInventoryDestinationId { get; set; }

        public int itemId { get; init; }

        public string sku { get; init; }


        private int _quantity;

        public int quantity
        {
            get { return _quantity; }
            // Also notifies qtyToMoveOutOfStock, since that label is computed from quantity and
            // has no setter to raise its own event.
            set
            {
                _quantity = value;
                OnPropertyChanged(nameof(quantity));
                OnPropertyChanged(nameof(qtyToMoveOutOfStock));
            }
        }

        public bool moveAll { get; set; } = false;

        public string lotNumber { get; set; }

        /// <summary>
        /// Stored as text; the constructor uses the nullable date's ToString, giving an empty
        /// string when there is no expiry and the current culture's format otherwise.
        /// </summary>
        public string expirationDate { get; set; }

        [Ignore]
        public List<string> serialNumbers { get; set; }


        [Ignore]
        public ZenObservableCollection<SerialViewModelContainer> serials { get; set; }

        [Ignore]
        public double stock { get; set; }

        /// <summary>
        /// Example: quantity 3 with stock 10 shows "QTY: 3/10". Changing stock alone raises no
        /// notification for this label.
        /// </summary>
        [Ignore]
        public string qtyToMoveOutOfStock => $"QTY: {quantity}/{stock}";


        [Ignore]
        public string expiryString { get; set; }

        [Ignore]
        public string imgSource { get; set; } //temp to show for warehouse move stock in inv items list

        [Ignore]
        public string description { get; set; } //temp to show for warehouse move stock in inv items list

        [Ignore]
        public string lotNumberString { get; set; }

        private bool _detailMissing;

        [Ignore]
        public bool detailMissing
        {
            get { return _detailMissing; }
            set
            {
                _detailMissing = value;
                OnPropertyChanged(nameof(detailMissing));
            }
        }

        [Ignore]
        public ItemMaster itemMaster { get; set; }

        #region PropChangedEvent
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Looks up the item master by the record's imasterid, which must resolve since its fields
        /// are read at once. The perishable, tracklot and serialized flags, each compared with 1,
        /// decide which optional fields are filled; for a non-serialized item serialNumbers and
        /// serials stay null.
        /// </summary>
        public MoveInventoryItem(InvItemsRestObject invItem)
        {
            itemMaster = ItemMasterDataAccess.GetItemMasterById(invItem.imasterid);
            itemId = invItem.imasterid;
            sku = itemMaster.imastersku;

            if (itemMaster.perishable == 1)
            {
                expirationDate = invItem.expirationDate.ToString();
                expiryString = $"{Core.TelriLia.ZenStrings.Exp} {expirationDate}";
            }

            if (itemMaster.tracklot == 1)
            {
                lotNumber = invItem.lotNumber;
                lotNumberString = $"{Core.TelriLia.ZenStrings.LotNumber} {lotNumber}";
            }

            if (itemMaster.serialized == 1)
            {
                serialNumbers = new List<string>();
                serials = new ZenObservableCollection<SerialViewModelContainer>();
            }

            stock = invItem.inStock;
            // Example: service URL U and company 7 with image a.png give
            // U/customer/7/images/items/a.png.
            imgSource = App.Settings.webserviceurl + "/customer/" + App.Settings.lastcompanyid + "/images/items/" + itemMaster.imasterimage;
            description = itemMaster.imasterdesc;
        }


        /// <summary>
        /// Only for serialized items: replaces serialNumbers with each scanned container's serial
        /// number, in order, so it must run after scanning is done. Other items return early, which
        /// matters because their serial lists are null.
        /// </summary>
        public void AddSerialsForRest()
        {
            if (itemMaster.serialized != 1)
                return;

            serialNumbers.Clear();
            foreach (var serial in serials)
            {
                serialNumbers.Add(serial.SVM.SerialNumber);
            }
        }
    }

    [Table("moveinventoryserial")]
    public class MoveInventorySerial
    {
        [PrimaryKey, AutoIncrement]
        public int moveInventorySerialId { get; set; }

        public int moveInventoryItemId { get; set; }

        public string serialNo { get; set; }

        /// <summary>
        /// Copies the serial text from the container's view model; moveInventoryItemId stays 0
        /// until the caller sets it.
        /// </summary>
        public MoveInventorySerial(SerialViewModelContainer serial)
        {
            serialNo = serial.SVM.SerialNumber;
        }
    }
}
