/*
 * Maps the web service's inventory JSON to objects that can also be stored as SQLite rows. The
 * list wrapper takes the array under the "inventory" key and starts empty, so a payload without
 * that key yields an empty list instead of null. Each inventory record reads stock counts and item
 * master fields from JSON names that differ from its property names, and both date fields go
 * through SafeNullableDateConverter. The Ignore-marked members stay in memory only, and the two
 * with explicit setters raise PropertyChanged.
 */
using Core.Helpers;
using Newtonsoft.Json;
using SQLite;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Core.Data
{
    public class InvItemsRestObjectList
    {
        [JsonProperty("inventory")]
        public List<InvItemsRestObject> inventory { get; set; }

        public InvItemsRestObjectList()
        {
            inventory = new List<InvItemsRestObject>();
        }
    }

    [Table("invitemsrest")]
    public class InvItemsRestObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Local key that SQLite assigns on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement] public int invitemrestid { get; set; }

        [Ignore]
        public SimpleItemObject item { get; set; }

        #region PropChangedEvent
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("instock")]
        public int inStock { get; set; }

        [JsonProperty("allocated")]
        public int allocated { get; set; }

        /// <summary>
        /// Nullable unlike the other counts, so a JSON null here deserializes to null instead of
        /// failing.
        /// </summary>
        [JsonProperty("sellable")]
        public int? sellable { get; set; }

        [JsonProperty("invlocationid")]
        public int invLocationId { get; set; }

        [JsonProperty("underpar")]
        public int underPar { get; set; }

        [JsonProperty("inbound")]
        public int inbound { get; set; }

        [JsonProperty("companyid")]
        public int companyid { get; set; }

        [JsonProperty("imasterid")]
        public int imasterid { get; set; }

        [JsonProperty("imastersku")]
        public string sku { get; set; }

        [JsonProperty("imasterupc")]
        public string upc { get; set; }

        [JsonProperty("imasterdesc")]
        public string description { get; set; }

        [JsonProperty("imastercategory")]
        public string category { get; set; }

        [JsonProperty("lotnumber")]
        public string lotNumber { get; set; }

        [JsonProperty("warehouseid")]
        public int warehouseId { get; set; }

        [JsonProperty("expirydate")]
        [JsonConverter(typeof(SafeNullableDateConverter))]
        public DateTime? expirationDate { get; set; }

        [JsonProperty("uom")]
        public string UOM { get; set; }

        [JsonProperty("userfield1")]
        public string Userfield1 { get; set; }

        [JsonProperty("userfield2")]
        public string Userfield2 { get; set; }

        [JsonProperty("userfield3")]
        public string Userfield3 { get; set; }

        [JsonProperty("userfield4")]
        public string Userfield4 { get; set; }

        [JsonProperty("userfield5")]
        public string Userfield5 { get; set; }

        /// <summary>
        /// Unlike the first five user fields this one is a date, read through the same converter as
        /// the expiry.
        /// </summary>
        [JsonProperty("userfield6")]
        [JsonConverter(typeof(SafeNullableDateConverter))]
        public DateTime? Userfield6 { get; set; }

        /// <summary>
        /// Created with the object, so Children is not null on a new instance; assigning a new
        /// collection notifies, while edits to it rely on the collection's own events.
        /// </summary>
        private ObservableCollection<Core.Views.Elements.DataLists.Cells.StockAdjustItem> saiList = new ObservableCollection<Core.Views.Elements.DataLists.Cells.StockAdjustItem>();

        [Ignore]
        public ObservableCollection<Core.Views.Elements.DataLists.Cells.StockAdjustItem> Children
        {
            get { return saiList; }
            set
            {
                saiList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        [Ignore]
        public List<SimpleSerialObject> serials { get; set; }

        /// <summary>
        /// MoveInventoryDestination's restInvItems setter reads this from each record to rebuild
        /// its items list.
        /// </summary>
        private MoveInventoryItem _invMoveObj;

        [Ignore]
        public MoveInventoryItem moveItemObj
        {
            get { return _invMoveObj; }
            set
            {
                _invMoveObj = value;
                OnPropertyChanged();
            }
        }

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    public class SimpleItemObject
    {
        public int id { get; set; }
        public string sku { get; set; }
        public string upc { get; set; }
        public string description { get; set; }
        public string category { get; set; }
    }
}
