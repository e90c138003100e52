/*
 * Lists the item allocations of one customer order for picking and filters them by a search term.
 * The constructor starts the allocation request and the available-serials request immediately, and
 * LoadDataListAsync awaits both, numbers each item's ColorIndex by position and binds the list.
 * When offline, the items and serials are read from local storage instead. SearchOrderItems and
 * ClearSearch swap the table between _Items and a filtered subset, renumbering ColorIndex for
 * whichever list is shown.
 */
using Core.Rest;
using Core.Data;
using Core.Lang;
using Core.TelriLia;

namespace Core.Elements;

public class PickItemDataListLoadable : DataListLoadable<CustomerOrderItemAllocation>
{
    #region Members

    public List<CustomerOrderItemAllocation> _Items;
    private string _PreviousSearch;
    private bool _Modified = false;
    private Task<Dictionary<Tuple<int, int>, List<Serial>>> _AsyncSerialAction;
    private Dictionary<Tuple<int, int>, List<Serial>> _AvailableSerials;
    public int _CustomerOrderId;

    #endregion

    #region Constructors

    public Dictionary<Tuple<int, int>, List<Serial>> AvailableSerials
    {
        get
        {
            return this._AvailableSerials;
        }
    }

    /// <summary>
    /// Both requests start here, before LoadDataListAsync awaits them, and the shared header row is
    /// removed from this list.
    /// </summary>
    public PickItemDataListLoadable(int customerOrderId)
        : base(ListViewCachingStrategy.RecycleElement, false)
    {
        _CustomerOrderId = customerOrderId;
        _AsyncAction =
            RestManager.GetCustomerOrderAllocationByIdAsync(customerOrderId);

        _AsyncSerialAction =
            RestManager.GetAvailableSerialsForCustomerOrder(customerOrderId);

        _Table.RowHeight = 150;
        _Table.ItemTemplate = new DataTemplate(typeof(PickItemDataListCell));

        _Table.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);
        _Table.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        Children.Remove(_Header);
    }

    #endregion

    #region Methods

    public override async Task LoadDataListAsync()
    {
        _Table.BeginRefresh();
        _Table.ItemsSource = new List<CustomerOrderItemAllocation>();

        try
        {
            // Items are awaited before serials; if the items request throws OfflineException, the
            // serials task is never awaited and offline serials are read instead.
            _Items = await this._AsyncAction;
            _AvailableSerials = await this._AsyncSerialAction;
            for (int i = 0; i < _Items.Count; i++)
            {
                // ColorIndex follows list position, so three items get 0, 1 and 2.
                _Items[i].ColorIndex = i;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.ItemsSource = _Items;
            }
            );
        }
        catch (OfflineException)
        {
            _Items = CustomerOrderPickDataAccess.GetOfflineCustomerOrderItems(_CustomerOrderId);
            for (int i = 0; i < _Items.Count; i++)
            {
                _Items[i].ColorIndex = i;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.ItemsSource = _Items;
            }
            );

            try
            {
                // If the offline serials cannot be read, AvailableSerials returns null.
                _AvailableSerials = CustomerOrderPickDataAccess.GetAvailableOfflineCustomerOrderSerials(_CustomerOrderId);
            }
            catch (Exception)
            {

                _AvailableSerials = null;
            }

        }
        catch (Exception)
        {
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            while (_Table.IsRefreshing)
                _Table.EndRefresh();
        });
    }

    /// <summary>
    /// Returns the number of items now shown, or -1 when the term is empty, "i" or "im", or when no
    /// items are loaded. A match is a case-insensitive substring of the SKU, UPC or any of the five
    /// user fields, or an item master found through the alternate-barcode lookup.
    /// </summary>
    public int

    SearchOrderItems(string searchTerm)
    {
        searchTerm = searchTerm.ToLower();
        if ((searchTerm != "" && searchTerm != "i" && searchTerm != "im"))
        {
            _PreviousSearch = searchTerm;
            if (_Items != null)
            {
                var item = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(searchTerm);
                var filteredOrders = this._Items.FindAll(
                    orders => (orders.ItemMaster.SKU.ToLower().Contains(searchTerm) ||
                        orders.ItemMaster.UPC.ToString().ToLower().Contains(searchTerm) ||
                        orders.Userfield1.ToLower().Contains(searchTerm) ||
                        orders.Userfield2.ToLower().Contains(searchTerm) ||
                        orders.Userfield3.ToLower().Contains(searchTerm) ||
                        orders.Userfield4.ToLower().Contains(searchTerm) ||
                        orders.Userfield5.ToLower().Contains(searchTerm) ||
                        (item != null && orders.ItemMaster.IMasterId == item.imasterid)
                        )
                    );

                // With 5 items and 2 matches, the two get ColorIndex 0 and 1, are bound, and 2 is
                // returned.
                if (filteredOrders.Count != _Items.Count)
                {
                    for (int i = 0; i < filteredOrders.Count; i++)
                    {
                        filteredOrders[i].ColorIndex = i;
                    }
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        _Table.ItemsSource = filteredOrders;
                    }
                    );

                    _Modified = true;
                    return filteredOrders.Count;//Sent back to display the number of items found in the search
                }
                else
                {
                    // When every item matches, the full list is rebound only if the bound list's
                    // count differs from _Items.
                    if (((List<CustomerOrderItemAllocation>)_Table.ItemsSource).Count != _Items.Count)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            _Table.ItemsSource = _Items;
                        });
                    }

                    return this._Items.Count;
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
                // The filtered list shares its objects with _Items, so filtering overwrote their
                // ColorIndex values; renumbering restores positions 0 to n-1 in the full list.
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
