/*
 * Shows the orders open for picking in a six-column list, limited to the orders the current user
 * may pick. LoadDataListAsync fetches orders through the partial-order path or a REST call, as a
 * setting picks. It drops orders claimed by another user, orders already recorded locally as
 * picked and, when the user is restricted, orders for other customers, then binds _Orders to the
 * table. RefreshWithOfflineOrders and PopulateWithOfflineOrders merge locally stored claims into
 * _Orders. SearchOrders and ClearSearch swap the table between _Orders and a filtered copy, and
 * PickingPage messages show or hide three middle columns for landscape or portrait.
 */
using Core.Rest;
using Core.Data;
using Core.TelriLia;
using Core.Lang;

namespace Core.Elements;

public class PickDataListLoadable : DataListLoadable<Order>
{
    #region Members

    /// <summary>
    /// Full list from the last load plus any merged offline orders; search results are built from
    /// it, and ClearSearch or a search that matches everything rebinds it.
    /// </summary>
    private List<Order> _Orders;
    private string _PreviousSearch;
    /// <summary>
    /// True while the table shows a filtered subset instead of _Orders, so SearchOrders and
    /// ClearSearch know whether the full list must be rebound.
    /// </summary>
    private bool _Modified = false;
    private static int forceEndRefresh = 0;
    /// <summary>
    /// Debounce token: each focused search cancels the previous search's 300 ms delay, so only the
    /// last keystroke in a burst reaches the filter.
    /// </summary>
    private CancellationTokenSource _textChangedCts;

    #endregion

    #region Constructors

    public PickDataListLoadable()
        : base(ListViewCachingStrategy.RecycleElement, false)
    {
        // Six equal star columns; the headers added below fill columns 0 to 5 in the order order,
        // date, customer, ordered, picked, complete.
        _Header.ColumnDefinitions = new ColumnDefinitionCollection()
        {
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
        };

        ColumnSpacing = 10;
        var headerOne = new DataListCellLabel();
        headerOne.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        headerOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

        var headerTwo = new DataListCellLabel();
        headerTwo.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        headerTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

        var headerThree = new DataListCellLabel();
        headerThree.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        headerThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

        var headerFour = new DataListCellLabel();
        headerFour.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        headerFour.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

        var headerFive = new DataListCellLabel();
        headerFive.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        headerFive.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

        var headerSix = new DataListCellLabel();
        headerSix.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        headerSix.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

        headerOne.Text = ZenStrings.Order;
        headerTwo.Text = ZenStrings.Date;
        headerThree.Text = Lexicon.GetConcept("CUSTOMERS");
        headerFour.Text = ZenStrings.Ordered;
        headerFive.Text = ZenStrings.Picked;
        headerSix.Text = ZenStrings.Complete;

        // Assigning TextColor directly replaces the theme-bound text color set above, so header
        // text is white in both light and dark themes.
        headerOne.TextColor = Colors.White;
        headerTwo.TextColor = Colors.White;
        headerThree.TextColor = Colors.White;
        headerFour.TextColor = Colors.White;
        headerFive.TextColor = Colors.White;
        headerSix.TextColor = Colors.White;


        // Only the first header is wrapped, so it can take 10 units of left padding; its
        // dark-theme background uses the page background color rather than the list header one.
        var headerOneCont = new ContentView();
        headerOneCont.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.PageBackgroundDark);
        headerOneCont.Content = headerOne;
        headerOneCont.Padding = new Thickness(10, 0, 0, 0);

        _Header.Add(headerOneCont, 0, 0);
        _Header.Add(headerTwo, 1, 0);
        _Header.Add(headerThree, 2, 0);
        _Header.Add(headerFour, 3, 0);
        _Header.Add(headerFive, 4, 0);
        _Header.Add(headerSix, 5, 0);

        // Landscape restores columns 2 to 4 to one star each, so all six headers again share the
        // width equally.
        MessagingCenter.Subscribe<PickingPage>(this, "PickListLandscape",
            (sender) =>
            {

                headerThree.IsVisible = true;
                headerFour.IsVisible = true;
                headerFive.IsVisible = true;

                _Header.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                _Header.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                _Header.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
            });
        // Portrait hides the customer, ordered and picked headers and collapses their columns to
        // zero width, leaving order, date and complete; the header height is also set to 20.
        MessagingCenter.Subscribe<PickingPage>(this, "PickListPortrait",
      (sender) =>
      {
          headerThree.IsVisible = false;
          headerFour.IsVisible = false;
          headerFive.IsVisible = false;

          _Header.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
          _Header.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
          _Header.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Star);
          _Header.HeightRequest = 20;
      });

        _Table.ItemTemplate = new DataTemplate(typeof(PickDataListCell));
    }

    #endregion
    #region Methods

    /// <summary>
    /// Clears the table, awaits the chosen order source, filters the result, binds it, saves
    /// offline data and then ends any refresh animation, with each stage's errors caught
    /// separately.
    /// </summary>
    public override async Task LoadDataListAsync()
    {
        // An empty list is bound first, so stale orders vanish from the table while the new
        // request is pending.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _Table.ItemsSource = new List<Order>();
        }
        );

        // Only the value 1 takes the partial-order path; any other value fetches "pick" orders
        // through the REST manager.
        if (App.Settings.enablepartialorders == 1)
        {
            _AsyncAction = PartialOrderManagement.RemoveUnallocatedOrders(false, false);
        }
        else
        {
            _AsyncAction = RestManager.GetOrdersAysnc("pick", false, false, false);
        }

        try
        {
            _Orders?.Clear();


            _Orders = await _AsyncAction;
            // Keeps an order only if it is unclaimed (claimer 0) or claimed by the logged-in user;
            // for user 7, claimers 7 and 0 stay and claimer 9 is removed.
            _Orders.RemoveAll(order => order.PickClaimerId != App.LoggedInUser.userid //if the logged in user didn't claim it
                && order.PickClaimerId != 0);//and someone claimed it

            // Remove orders that are already picked in the records.
            HashSet<int> savedPickedCustomerOrders = CustomerOrderPickDataAccess.GetPickedCustomerOrderIds();
            // The greater-than-zero guard limits the check to orders that carry a customer order
            // ID; the transfer-order filter below works the same way.
            _Orders.RemoveAll(order => order.CustomerOrderId > 0 && savedPickedCustomerOrders.Contains(order.CustomerOrderId));

            HashSet<int> savedPickedTransferOrders = TransferOrderPickDataAccess.GetPickedTransferOrderIds();
            _Orders.RemoveAll(order => order.TransferOrderId > 0 && savedPickedTransferOrders.Contains(order.TransferOrderId));

            // For a restricted user only orders whose CustomerId is in the user's allowed set
            // survive, so an empty set removes every order.
            if (App.LoggedInUser.restrictcustomers)
            {
                var restrictedCustomers = UserDataAccess.GetUserRestrictCustomerIds(App.LoggedInUser.userid);
                _Orders.RemoveAll(order => !restrictedCustomers.Contains(order.CustomerId));
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.ItemsSource = _Orders;
            });
        }
        catch (OfflineException)
        {
            // When offline the table is emptied; any other exception is swallowed and leaves the
            // empty list bound at the start in place.
            _Table.ItemsSource = new List<Order>();
        }
        catch (Exception)
        {
        }


        try
        {
            // Offline table data is saved whether or not the load succeeded, and its failures are
            // ignored. After ConfigureAwait(false) the method may continue off the UI thread, so
            // the refresh below is ended through the main thread.
            await OfflineManager.SaveOfflineTableData(true).ConfigureAwait(false);
        }
        catch (Exception)
        {
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // EndRefresh is called repeatedly until the table reports it is no longer refreshing.
            while (_Table.IsRefreshing)
                _Table.EndRefresh();
        });

    }

    // Keep the _Orders list updated with latest pick progress from the database.
    // For instance, if a user saved a condition vs completed an order, the progress
    // should be reflected in the _Orders objects.
    public void RefreshWithOfflineOrders()
    {
        // When nothing has been loaded yet, the list starts empty, so every stored claim finds no
        // match below and is deleted from local storage.
        if (_Orders is null)
        {
            _Orders = new List<Order>();
        }

        // Each locally stored claim copies its PickClaimerId onto entries of _Orders with the same
        // non-zero customer or transfer order ID. A stored claim matching nothing is deleted, by
        // customer order ID when that is set, otherwise by transfer order ID.
        var offlineOrders = CustomerOrderPickDataAccess.GetOfflineClaimedOrders();
        foreach (var offlineOrder in offlineOrders)
        {
            bool orderFoundInRefreshedOrders = false;
            // Index counts along with the foreach so the matching entry can be written through the
            // list indexer.
            int index = 0;
            foreach (Order refreshedOrder in _Orders)
            {
                if (refreshedOrder.CustomerOrderId != 0 && refreshedOrder.CustomerOrderId == offlineOrder.CustomerOrderId)
                {
                    _Orders[index].PickClaimerId = offlineOrder.PickClaimerId;
                    orderFoundInRefreshedOrders = true;
                }
                else if (refreshedOrder.TransferOrderId != 0 && refreshedOrder.TransferOrderId == offlineOrder.TransferOrderId)
                {
                    _Orders[index].PickClaimerId = offlineOrder.PickClaimerId;
                    orderFoundInRefreshedOrders = true;
                }

                index++;
            }

            if (!orderFoundInRefreshedOrders)
            {
                if (offlineOrder.CustomerOrderId != 0)
                {
                    CustomerOrderPickDataAccess.DeleteClaimedCustomerOrderOfflineById(offlineOrder.CustomerOrderId);
                }
                else if (offlineOrder.TransferOrderId != 0)
                {
                    CustomerOrderPickDataAccess.DeleteClaimedTransferOrderOfflineById(offlineOrder.TransferOrderId);
                }
            }
        }
    }

    // The orders that have been fetched from the pick claimed offline storage
    // need to be merged with the orders detrieved from the database. For instance,
    // the user might have gotten orders from the database and started their pick,
    // then they decided to force logout without saving their pick progress. The fetched
    // orders from the database in the next sync might not have the pick claimed
    // and quantities that can be used immediately, so we must populate the list
    // with cached, offline orders that contain this data and can be readily used immediately.
    public void PopulateWithOfflineOrders()
    {
        if (_Orders is null)
        {
            _Orders = new List<Order>();
        }

        // Offline orders are appended without checking _Orders for the same order, so an order
        // that was both fetched and stored offline appears twice.
        var offlineOrders = OfflineManager.GetOfflineOrders(true);
        foreach (var offlineOrder in offlineOrders)
        {
            _Orders.Add(offlineOrder);
        }
    }

    /// <summary>
    /// Focused calls come from typing and are debounced; unfocused calls run at once, and an exact
    /// order-number match then goes straight to selection instead of filtering. Filtering keeps
    /// orders whose number or customer name contains the term, ignoring case.
    /// </summary>
    public async Task SearchOrders(string searchTerm, bool isFocused)
    {
        if (isFocused)
        {
            _textChangedCts?.Cancel();
            _textChangedCts = new CancellationTokenSource();
            var token = _textChangedCts.Token;

            try
            {
                // Typing "a" then "b" within 300 ms cancels the first delay, so only "ab" is
                // searched.
                await Task.Delay(300, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
        }

        // A null term becomes empty, and an empty term skips all work below, leaving the table as
        // it is.
        string localSearchTerm = searchTerm?.ToLower() ?? "";

        if ((localSearchTerm != "" && _Orders != null))
        {
            var selectedItem = _Orders.Find(orders => orders.OrderNumber.ToLower().Equals(localSearchTerm));

            if (selectedItem != null && !isFocused)
            {
                // Setting SelectedItem and then null raises selection for the matched order and
                // leaves no row highlighted.
                await this.Dispatcher.DispatchAsync(() =>
                {
                    _Table.SelectedItem = selectedItem;
                    _Table.SelectedItem = null;
                });

                return;
            }

            var filteredOrders = _Orders.FindAll(orders =>
                orders.OrderNumber.ToLower().Contains(localSearchTerm) ||
                orders.CustomerFullName.ToLower().Contains(localSearchTerm));

            // With 10 orders and 3 matches, the 3 are bound and _Modified is set; a later term
            // matching all 10 rebinds _Orders and clears the flag.
            if (filteredOrders.Count != _Orders.Count)
            {
                await this.Dispatcher.DispatchAsync(() =>
                {
                    _Table.ItemsSource = filteredOrders;
                });

                _Modified = true;
            }
            else if (_Modified)
            {
                await this.Dispatcher.DispatchAsync(() =>
                {
                    _Table.ItemsSource = _Orders;
                });

                _Modified = false;
            }


        }
    }

    /// <summary>
    /// Unlike SearchOrders, this sets ItemsSource directly without dispatching to the main thread.
    /// </summary>
    public void ClearSearch()
    {
        if (_Modified)
        {
            _Table.ItemsSource = _Orders;
            _Modified = false;
            _PreviousSearch = "";
        }
    }

    #endregion
}
