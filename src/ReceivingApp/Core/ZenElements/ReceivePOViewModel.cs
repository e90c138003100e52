/*
 * Tracks one line being received against a purchase order or a transfer order, comparing the
 * ordered quantity with the delivered quantity. Setting delivered rebuilds the "delivered/ordered"
 * text, the Completed flag, the text colour and the grid opacity, in that order, and each raises
 * its own change event. Three constructors build the same derived state directly from fields, so
 * no events fire. The first reads a purchase order line, the second copies an existing row with a
 * new delivered amount, and the third reads a transfer order item. The last two reload the user
 * fields from the item master.
 */
using Core.TelriLia;
using System.ComponentModel;
using static Microsoft.Maui.Controls.ItemsLayout;
namespace Core.Elements;

public class ReceivePOViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _polvitemno;
    private string _poldesc;
    private string _polocation;
    private string _lot;
    private string _userfield1;
    private string _userfield2;
    private string _userfield3;
    private string _userfield4;
    private string _userfield5;
    private string _poluom;
    private double _polqty;
    private double _delivered;
    private double _gridOpacity;
    private double _originalDelivered;
    private int _colorIndex;
    private int _imasterid; 
    private int _polocationid;
    private int _transferOrderItemId;
    
    private int _polid;
    private bool _itemLevelSet;
    private bool _itemCompleted;

    /// <summary>
    /// Its setter raises no change event.
    /// </summary>
    private Core.Views.Elements.DataLists.Cells.ComboBoxListData _lastSelectedLocation;

    private string percentComplete = "";
    private Color _textColor;

    private decimal _unitcost;
    private string _serials;
    private DateTime _expirydate;

    private string itemModelId;
    public bool Completed
    {
        get { return _itemCompleted;}
        set {
            // Only the write is guarded by this check. PropertyChanged fires on every assignment,
            // even when the value is unchanged.
            if (_itemCompleted != value)
                _itemCompleted = value;

            OnPropertyChanged(nameof(Completed));
        }
    }

    public Views.Elements.DataLists.Cells.ComboBoxListData LastLocationSelected
    {
        get { return _lastSelectedLocation; }
        set {
            if (_lastSelectedLocation == value)
                return;

            _lastSelectedLocation = value;
        }
    }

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


    public int imasterid
    {
        get { return _imasterid; }
        set
        {
            if (_imasterid == value)
                return;
            _imasterid = value;
            OnPropertyChanged(nameof(imasterid));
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

    public string Lot
    {
        get { return _lot; }
        set {
            if (_lot == value)
                return;

            _lot = value;
            OnPropertyChanged(nameof(Lot));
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
            OnPropertyChanged(nameof(polqty));
        }
    }

    /// <summary>
    /// Completed is true only when delivered is at least polqty and polqty is not zero. With polqty
    /// 10 and delivered 10, the row is complete, opacity becomes 0.25 and the text is black, or the
    /// dark-theme header colour. With delivered 4, the text is red and opacity is 1. Changing
    /// polqty alone does not recompute any of this.
    /// </summary>
    public double delivered
    {
        get { return _delivered; }
        set
        {
            if (_delivered == value)
                return;

            _delivered = value;
            PercentageComplete = string.Format("{0}/{1}", Helpers.NumberHelper.KiloFormat(value), Helpers.NumberHelper.KiloFormat(polqty));
            Completed = (_delivered >= polqty && polqty != 0);
            // The theme is read when this runs, so a later theme switch does not recolour rows
            // that were already set.
            TextColor = Completed ? (Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? AppColors.ListHeaderTextDark : Colors.Black) : Colors.Red;
            GridOpacity = Completed ? .25 : 1.00;
            OnPropertyChanged(nameof(delivered));
        }
    }

    /// <summary>
    /// The purchase order and transfer constructors set this to the first delivered value. The copy
    /// constructor carries it over, so it keeps the amount delivered when the row was first loaded.
    /// </summary>
    public double OriginalDelivered
    {
        get { return _originalDelivered; }
        set
        {
            if (_originalDelivered == value)
                return;

            _originalDelivered = value;
            OnPropertyChanged(nameof(OriginalDelivered));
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

    public string Userfield1
    {
        get { return _userfield1; }
        set
        {
            if (_userfield1 == value)
                return;
            _userfield1 = value;
            OnPropertyChanged(nameof(Userfield1));
        }
    }

    public string Userfield2
    {
        get { return _userfield2; }
        set
        { 
            if (_userfield2 == value)
                return;
            
            _userfield2 = value;
            OnPropertyChanged(nameof(Userfield2));
        }
    }

    public string Userfield3
    {
        get { return _userfield3; }
        set
        {
            if (_userfield3 == value)
                return;

            _userfield3 = value;
            OnPropertyChanged(nameof(Userfield3));
        }
    }

    public string Userfield4
    {
        get { return _userfield4; }
        set
        {
            if (_userfield4 == value)
                return;

            _userfield4 = value;
            OnPropertyChanged(nameof(Userfield4));
        }
    }

    public string Userfield5
    {
        get { return _userfield5; }
        set
        {
            if (_userfield5 == value)
                return;

            _userfield5 = value;
            OnPropertyChanged(nameof(Userfield5));
        }
    }

    public int TransferOrderItemId
    {
        get { return _transferOrderItemId; }
        set
        {
            if (_transferOrderItemId == value)
                return;

            _transferOrderItemId = value;
            OnPropertyChanged(nameof(TransferOrderItemId));
        }
    }

    /// <summary>
    /// Despite the name, this holds "delivered/ordered" text built with KiloFormat, not a
    /// percentage.
    /// </summary>
    public string PercentageComplete
    {
        get { return percentComplete; }
        set
        {
            if (percentComplete == value)
                return;

            percentComplete = value;
            OnPropertyChanged(nameof(PercentageComplete));
        }
    }

    public double GridOpacity
    {
        get { return _gridOpacity; }
        set
        {
            if (_gridOpacity == value)
                return;

            _gridOpacity = value;
            OnPropertyChanged(nameof(GridOpacity));
        } 
    }

    public Color TextColor
    {
        get { return _textColor; }
        set
        {
            if (_textColor == value)
                return;

            _textColor = value;
            OnPropertyChanged(nameof(TextColor));
        }
    }

    /// <summary>
    /// polid, unitcost, SerialNumbers and ExpiryDate are plain storage and raise no change events.
    /// </summary>
    public int polid {
        get {return _polid;} 
        set {_polid = value;}
    }
    
    public decimal unitcost {
        get {return _unitcost;} 
        set {_unitcost = value;}
    }
    public string SerialNumbers {
        get {return _serials;} 
        set {_serials = value;} 
    }
    public DateTime ExpiryDate {
        get {return _expirydate;} 
        set {_expirydate = value;}
    }

    /// <summary>
    /// EditId is not set by any constructor here.
    /// </summary>
    public int EditId { get; set; }  
    public string UomName {get{return _poluom;}}

    /// <summary>
    /// This is a 32-digit hex GUID created by the purchase order and transfer constructors. The
    /// copy constructor reuses it, so a copied row keeps the id of the row it came from.
    /// </summary>
    public string ItemModelId {get{return itemModelId;}}

    public string UomLabel => $"{ZenStrings.UOM}: {UomName}";

    /// <summary>
    /// Shipped is 1.0 for purchase order lines, comes from the shipped argument for transfer items
    /// (default 0), and is kept by the copy constructor.
    /// </summary>
    public float Shipped { get; set; }

    /// <summary>
    /// Lot, ExpiryDate and TransferOrderItemId keep their defaults here. location may be null when
    /// not given.
    /// </summary>
    public ReceivePOViewModel(Data.PurchaseOrderLine item, string location=null)
    {
        _polid = item.polid;
        _polvitemno = item.polvitemno;
        _poldesc = item.poldesc;
        _polqty = item.polqty;
        _delivered = item.delivered;
        _colorIndex = item.colorIndex;
        _imasterid = item.polimasterid; 
        _polocation = location;
        _userfield1 = item.userfield1;
        _userfield2 = item.userfield2;
        _userfield3 = item.userfield3;
        _userfield4 = item.userfield4;
        _userfield5 = item.userfield5;
        
        // This reads the delivered and polqty getters. It must stay below the assignments to
        // _delivered and _polqty, or it would format zeros.
        percentComplete = string.Format("{0}/{1}", Helpers.NumberHelper.KiloFormat(delivered), Helpers.NumberHelper.KiloFormat(polqty));
        
        _itemCompleted = (_delivered >= polqty && polqty != 0);
        _gridOpacity = _itemCompleted ? .25 : 1.00;
        _textColor = _itemCompleted ? (Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? AppColors.ListHeaderTextDark : Colors.Black) : Colors.Red;
        _originalDelivered = _delivered;
        _serials = "";
        _poluom = item.poluom;
        _polocationid = item.locationid;
        itemModelId = GenerateId();
        _unitcost = item.polunitcost;
        Shipped = 1.0f;
    }

    /// <summary>
    /// colorIndex is reset to 0, and the user fields are reloaded from the item master rather than
    /// copied. A null or empty Lot becomes "".
    /// </summary>
    public ReceivePOViewModel(ReceivePOViewModel poViewModel, double delivered)
    {
        _polid = poViewModel.polid;
        _polvitemno = poViewModel.polvitemno;
        _poldesc = poViewModel.poldesc;
        _polqty = poViewModel.polqty;
        _delivered = delivered;
        _colorIndex = 0;
        _imasterid = poViewModel.imasterid; 
        _polocation = poViewModel.polocation;
        _polocationid = poViewModel.LocationId;

        Data.ItemMaster item = Data.ItemMasterDataAccess.GetItemMasterById(poViewModel.imasterid);
        _userfield1 = item.userfield1;
        _userfield2 = item.userfield2;
        _userfield3 = item.userfield3;
        _userfield4 = item.userfield4;
        _userfield5 = item.userfield5;

        percentComplete = string.Format("{0}/{1}", Helpers.NumberHelper.KiloFormat(_delivered), Helpers.NumberHelper.KiloFormat(polqty));

        _itemCompleted = (_delivered >= polqty && polqty != 0);
        _gridOpacity = _itemCompleted ? .25 : 1.00;
        _textColor = _itemCompleted ? (Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? AppColors.ListHeaderTextDark : Colors.Black) : Colors.Red;
        _originalDelivered = poViewModel.OriginalDelivered;
        _serials = poViewModel.SerialNumbers;
        _expirydate = poViewModel.ExpiryDate;
        // Normalising to "" keeps Lot non-null on copied rows even when the source had none.
        _lot = string.IsNullOrEmpty(poViewModel.Lot) == true ? "" : poViewModel.Lot;
        _poluom = poViewModel.UomName;
        itemModelId = poViewModel.ItemModelId;
        Shipped = poViewModel.Shipped;

        _transferOrderItemId = poViewModel.TransferOrderItemId;
        unitcost = poViewModel.unitcost;
    }

    /// <summary>
    /// polid and unitcost stay 0 for transfer items. ItemId serves both as imasterid and as the key
    /// for the item master lookup.
    /// </summary>
    public ReceivePOViewModel(Rest.TransferOrderItemReceiveExtra item, string location=null, float shipped = 0f)
    {
        _polvitemno = item.Sku;
        _poldesc = item.Description;
        _polqty = item.Quantity;
        _delivered = item.DeliveredQuantity;
        _colorIndex = 0;
        _imasterid = item.ItemId; 
        _polocation = location;
        _transferOrderItemId = item.OfflineTransferOrderItemId;

        Data.ItemMaster serverItem = Data.ItemMasterDataAccess.GetItemMasterById(item.ItemId);
        _userfield1 = serverItem.userfield1;
        _userfield2 = serverItem.userfield2;
        _userfield3 = serverItem.userfield3;
        _userfield4 = serverItem.userfield4;
        _userfield5 = serverItem.userfield5;
        
        percentComplete = string.Format("{0}/{1}", Helpers.NumberHelper.KiloFormat(delivered), Helpers.NumberHelper.KiloFormat(polqty));
        
        _itemCompleted = (_delivered >= polqty && polqty != 0);
        _gridOpacity = _itemCompleted ? .25 : 1.00;
        _textColor = _itemCompleted ? (Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? AppColors.ListHeaderTextDark : Colors.Black) : Colors.Red;
        _originalDelivered = _delivered;
        _serials = "";
        _poluom = item.UOM;
        _polocationid = item.LocationId;
        itemModelId =  GenerateId();
        Shipped = shipped;
    }

    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    private string GenerateId()
    {
        // The "N" format gives 32 hex digits with no hyphens.
        return System.Guid.NewGuid().ToString("N");
    }
}
