/*
 * Holds one received item for a receiving list that has no purchase order, and tells bound views
 * when most of its values change. One constructor copies fields straight from a purchase order
 * line. The other starts from a saved received item: it looks up the item master and the location
 * by id, builds an image URL from app settings, and fills the quantity and expiry labels. Most
 * setters compare before writing, so assigning an unchanged value raises no event. Setting polqty
 * also rebuilds QtyString.
 */
using Core.TelriLia;
using System.ComponentModel;

namespace Core.Elements;

public class ReceiveNoPOViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _polvitemno;
    private string _poldesc;
    private string _polocation;
    private string _uomname;
    private string imgSrc;
    private string lotnumber;
    private string dateStr;
    private string qtyStr;

    private double _polqty;
    private int _colorIndex;
    private int _polocationid;

    /// <summary>
    /// Backing list for poserials. Its setter raises no change event, so replacing the list does
    /// not refresh bound views.
    /// </summary>
    private List<Data.ReceivedNoPoSerial> _poserials;
    
    private bool _itemLevelSet;
    
    private bool detailMissing;
    private int imasterId;

    private DateTime _expirydate;

    public bool ItemLevelStatus
    {
        get { return _itemLevelSet; }
        set {
            if (_itemLevelSet == value)
                return;
            
            _itemLevelSet = value;
            OnPropertyChanged(nameof(ItemLevelStatus));
        } 
    }

    public List<Data.ReceivedNoPoSerial> poserials 
    {
        get { return _poserials; } 
        set {
            if (_poserials == value)
                return;

            _poserials = value;
        }
    }

    public string polvitemno
    {
        get { return _polvitemno; }
        set {
            if (_polvitemno == value)
                return;
            _polvitemno = value;
            OnPropertyChanged(nameof(polvitemno));
        }
    }

    public string polocation
    {
        get { return _polocation; }
        set {
            if (_polocation == value)
                return;

            _polocation = value;
            OnPropertyChanged(nameof(polocation));
        }
    }

    public string poldesc
    {
        get { return _poldesc; }
        set
        {
            if (_poldesc == value)
                return;

            _poldesc = value;
            OnPropertyChanged(nameof(poldesc));
        }
    }

    public double polqty
    {
        get { return _polqty; }
        set
        {
            if (_polqty == value)
                return;
            
            _polqty = value;
            // QtyString is rebuilt before polqty's own event fires. For example, setting 12 gives
            // the ZenStrings.QTY text, then ": 12".
            QtyString = $"{ZenStrings.QTY}: {value}";
            OnPropertyChanged(nameof(polqty));
        }
    }

    public string QtyString
    {
        get { return qtyStr; }
        set
        {
            if (qtyStr == value)
                return;
            qtyStr = value;
            OnPropertyChanged(nameof(QtyString));
        }
    }

    public int colorIndex
    {
        get { return _colorIndex; }
        set
        {
            if (_colorIndex == value)
                return;

            _colorIndex = value;
            OnPropertyChanged(nameof(colorIndex));
        }
    }

    public int LocationId
    {
        get { return _polocationid; }
        set
        {
            if (_polocationid == value)
                return;

            _polocationid = value;
            OnPropertyChanged(nameof(LocationId));
        }
    }

    /// <summary>
    /// This value is set only by the constructors. UomLabel is derived from it and raises no event
    /// of its own.
    /// </summary>
    public string UomName {get{return _uomname;}}

    public int ViewModelId { get; set; }

    public string UomLabel => $"{ZenStrings.UOM}: {UomName}";

    /// <summary>
    /// This setter has no equality check, so every assignment raises events. It formats the value
    /// with the yyyy-MM-dd HH:mm:ss pattern and passes the text through DateString, which adds its
    /// prefix.
    /// </summary>
    public DateTime ExpiryDate {
        get {return _expirydate;} 
        set {
            _expirydate = value;
            DateString = string.Format("{0:yyyy-MM-dd HH:mm:ss}", value);
            OnPropertyChanged(nameof(ExpiryDate));
        }
    }

    public string DateString
    {
        get { return dateStr; }
        set {
            // The stored text is always "EXP. " followed by whatever was assigned. A null value
            // gives just "EXP. ".
            dateStr = $"EXP. {value}";
            OnPropertyChanged(nameof(DateString));
        }
    }

    public int ImasterId
    {
        get { return imasterId; }
        set
        {
            if (imasterId == value)
                return;
            imasterId = value;
            OnPropertyChanged(nameof(ImasterId));
        }
    }
    public string ItemImageSource
    {
        get { return imgSrc; }
        set
        {
            if (imgSrc == value)
                return;
            imgSrc = value;
            OnPropertyChanged(nameof(ItemImageSource));
        }
    }

    public string LotNumber
    {
        get { return lotnumber; }
        set 
        {
            if (lotnumber == value)
                return;
            lotnumber = value;
            OnPropertyChanged(nameof(LotNumber));
        }
    }

    public bool DetailMissing
    {
        get { return detailMissing; }
        set 
        {
            if (detailMissing == value)
                return;

            detailMissing = value;
            OnPropertyChanged(nameof(DetailMissing));
        }
    }

    /// <summary>
    /// Fields are written directly, so no events fire. QtyString, DateString, ItemImageSource,
    /// LotNumber, ImasterId and ViewModelId keep their defaults.
    /// </summary>
    public ReceiveNoPOViewModel(Data.PurchaseOrderLine item)
    {
        _polvitemno = item.polvitemno;
        _poldesc = item.poldesc;
        _polqty = item.polqty;
        _colorIndex = item.colorIndex;
        _polocation = item.location;
        _polocationid = item.locationid;
        _uomname = item.poluom;
    }

    public ReceiveNoPOViewModel(Data.ReceivedNoPoItem item)
    {
        // The SKU and description come from the item master record found by imasterid. The
        // location name comes from a separate lookup by target location id.
        Data.ItemMaster iMaster = Data.ItemMasterDataAccess.GetItemMasterById(item.imasterid);
            
        _polvitemno = iMaster.imastersku;
        _poldesc = iMaster.imasterdesc;
        _polqty = item.deliveredquantity;

        _polocation = Data.LocationDataAccess.GetInvLocation(item.invtargetlocationid).ilname;
        _polocationid = item.invtargetlocationid;
        _uomname = item.delivereduom;
        ViewModelId = item.ViewModelId;
        imasterId = item.imasterid;
        string itemimage = Data.ItemMasterDataAccess.GetItemImageById(imasterId);
        
        // The image URL is built as the web service URL, then "/customer/", then the last company
        // id, then "/images/items/", then the image name returned for this item.
        imgSrc = App.Settings.webserviceurl + "/customer/" + App.Settings.lastcompanyid.ToString() + "/images/items/" + itemimage;

        lotnumber = item.lotnumber;
        // expirydate arrives here as text and is shown with the "EXP. " prefix. ExpiryDate itself
        // keeps its default value.
        DateString = item.expirydate;
        QtyString = $"{ZenStrings.QTY}: {_polqty}";
    }

    /// <summary>
    /// PropertyChanged has no subscribers while a constructor runs, so the property assignments in
    /// the constructors raise nothing observable.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

}
