/*
 * Loads one transfer order's allocations into a recycled list, falls back to offline data, and
 * filters the list by a search term. The constructor starts both REST requests, and
 * LoadDataListAsync only awaits results already in flight. SearchOrderItems and ClearSearch swap
 * the table source between _Items and a filtered list and renumber ColorIndex on the same item
 * objects. Every table change is posted to the main thread.
 */
using Core.Classes;
using Core.Data;
using Core.Helpers;
using Core.Rest;


namespace Core.Elements;

public class PickTransferItemDataListLoadable : DataListLoadable<TransferOrderItemAllocation>
{
    #region Variables

    /// <summary>
    /// Full allocation list from the last load; it is null until LoadDataListAsync sets it, and
    /// searches return -1 while it is null.
    /// </summary>
    public List<TransferOrderItemAllocation> _Items;

    private string _PreviousSearch;

    private bool _Modified;

    private Task<Dictionary<Tuple<int, int>, List<Serial>>> _AsyncSerialAction;

    private Dictionary<Tuple<int, int>, List<Serial>> _AvailableSerials;

    public Dictionary<Tuple<int, int>, List<Serial>> AvailableSerials { get { return _AvailableSerials; } }

    public int _TransferOrderId;

    #endregion

    #region Constructor

    public PickTransferItemDataListLoadable(int transferOrderId) : base(ListViewCachingStrategy.RecycleElement, false)
    {
        _TransferOrderId = transferOrderId;
        _AsyncAction = RestManager.GetTransferOrderAllocationByIdAsync(transferOrderId);
        _AsyncSerialAction = RestManager.GetAvailableSerialsForTransferOrder(transferOrderId);
        _Table.RowHeight = 150;
        _Table.ItemTemplate = new DataTemplate(typeof(PickTransferItemDataListCell));
        _Table.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);
        Children.Remove(_Header);
    }

    #endregion

    #region Methods
    public override async Task LoadDataListAsync()
    {
        _Table.BeginRefresh();
        _Table.ItemsSource = new List<TransferOrderItemAllocation>();
        try
        {
            // Allocations are awaited first, so an OfflineException there skips the serial await
            // and goes to the offline branch.
            _Items = await _AsyncAction;
            _AvailableSerials = await _AsyncSerialAction;
            // ColorIndex follows list position, e.g. three items get 0, 1 and 2.
            for (int i = 0; i < _Items.Count; i++)
            {
                _Items[i].ColorIndex = i;
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.ItemsSource = _Items;
            });
        }
        catch (OfflineException)
        {

            // Offline allocations are shown even if the offline serials fail, in which case
            // AvailableSerials is left null.
            _Items = CustomerOrderPickDataAccess.GetOfflineTransferOrderItems(_TransferOrderId);
            for (int i = 0; i < _Items.Count; i++)
            {
                _Items[i].ColorIndex = i;
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.ItemsSource = _Items;
            });
            try
            {
                _AvailableSerials = CustomerOrderPickDataAccess.GetAvailableOfflineTransferOrderSerials(_TransferOrderId);
            }
            catch (Exception)
            {
                _AvailableSerials = null;
            }
        }
        catch (Exception)
        {
            //Do nothing
        }
        // Runs after every outcome, including a swallowed error that leaves the empty list shown,
        // and repeats EndRefresh until IsRefreshing is false.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            while (_Table.IsRefreshing) { _Table.EndRefresh(); }

        });
    }

    public int SearchOrderItems(string searchTerm)
    {
        searchTerm = searchTerm.ToLower();
        // The lowercased terms "", "i" and "im" are not searched; they return -1 and leave the
        // list as it is.
        if (searchTerm != "" && searchTerm != "i" && searchTerm != "im")
        {
            _PreviousSearch = searchTerm;
            if (_Items != null)
            {
                // A term equal to an alternate barcode also matches every item with that UOM's
                // item master id.
                ItemMasterUom itemMasterUom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(searchTerm);
                List<TransferOrderItemAllocation> filteredOrders = _Items.FindAll(order => order.ItemMaster.SKU.ToLower().Contains(searchTerm) || order.ItemMaster.UPC.ToString().ToLower().Contains(searchTerm)
                                                                    || order.Userfield1.ToLower().Contains(searchTerm) || order.Userfield2.ToLower().Contains(searchTerm)
                                                                    || order.Userfield3.ToLower().Contains(searchTerm) || order.Userfield4.ToLower().Contains(searchTerm)
                                                                    || order.Userfield5.ToLower().Contains(searchTerm) || (itemMasterUom != null && order.ItemMaster.IMasterId == itemMasterUom.imasterid));
                // Filtered items are renumbered from 0, e.g. the third item matching alone gets
                // ColorIndex 0, and ClearSearch later resets it to 2.
                if (filteredOrders.Count != _Items.Count)
                {
                    for (int i = 0; i < filteredOrders.Count; i++)
                    {
                        filteredOrders[i].ColorIndex = i;
                    }
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        _Table.ItemsSource = filteredOrders;
                    });
                    _Modified = true;
                    return filteredOrders.Count;
                }
                else
                {
                    // When every item matches, the full list comes back if a narrower one is
                    // showing, but _Modified and ColorIndex stay as they are.
                    if (((List<TransferOrderItemAllocation>)_Table.ItemsSource).Count != _Items.Count)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            _Table.ItemsSource = _Items;
                        });
                    }
                    return _Items.Count;
                }
            }
        }
        return -1;
    }

    public void ClearSearch()
    {
        if (_Modified)
        {
            if (_Items != null)
            {
                // The filtered items are the same objects as in _Items, so their indexes are reset
                // to list position before the full list returns.
                for (int i = 0; i < _Items.Count; i++)
                {
                    _Items[i].ColorIndex = i;
                }
            }
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _Table.ItemsSource = _Items;
            });
            _Modified = false;
            _PreviousSearch = "";
        }
    }
    #endregion
}
