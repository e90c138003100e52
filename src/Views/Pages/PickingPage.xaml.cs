/*
 * Shows the list of orders waiting to be picked, with a search bar above it and a spinner over
 * both, and opens a pick page when a row is tapped. The constructor builds all of it: it loads the
 * localized text, sends the user home if there is no internet, listens for a refresh message,
 * wires row taps and search events, and reloads the list once the page has loaded. For a tapped
 * order, the tap handler fetches the claimer and the item allocations through RestManager, falling
 * back to OfflineManager on OfflineException. It then shows one alert or pushes PickCOPage or
 * PickTOPage. OnSizeAllocated keeps the static ScreenMode up to date and broadcasts it.
 */
#pragma warning disable IDE0028
#pragma warning disable IDE0045
#pragma warning disable IDE0090
#nullable disable

namespace Core;

using System;
using System.Collections.Generic;
using System.Linq;
using Core.Classes;
using Core.Elements;
using Core.Lang;
using Core.Rest;
using Core.TelriLia;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Networking;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Core.Views;
using Core.Views.Elements;
using Core.Helpers;
using Sentry;

public partial class PickingPage : ContentPage
{
    /// <summary>
    /// Set to true in OnDisappearing and back to false in the next OnAppearing.
    /// </summary>
    bool leftPage = false;

    /// <summary>
    /// The list control holding the orders; its Table raises the row taps, and it also does search,
    /// clear and reload.
    /// </summary>
    private PickDataListLoadable CustomerOrderList;

    /// <summary>
    /// This and the text fields below it are filled once by InitLexicon, which the constructor
    /// calls before Title, the offline redirect and the search bar read them.
    /// </summary>
    private string mTitle;

    private string mSearchBy;

    private string mOk;

    private string mAlreadyClaimedMessageCO;

    private string mAlreadyCompletedMessage;

    private string mFailedToScan;

    private string mPermissionDenied;

    private string mCameraOptional;

    private string mPartialOrderCompletedMessage;

    private string mUnallocatedOrderTitle;

    private string mUnallocatedOrderBody;

    private string offlineToRootTitle;

    private string offlineToRootMessage;

    private string offlineToRootAccept;

    /// <summary>
    /// Sits in the first grid row; its Entry's TextChanged and Unfocused events both filter
    /// CustomerOrderList.
    /// </summary>
    ZenSearchBar orderSearchBar;

    /// <summary>
    /// OnAppearing sets searchWidthReset when the page appears in landscape, and the next
    /// OnSizeAllocated clears it; searchWidthSet becomes true on the first appearance.
    /// </summary>
    bool searchWidthSet = false;
    bool searchWidthReset = false;

    /// <summary>
    /// Guard set at the start of handling a tap and cleared at the end, so an ItemSelected that
    /// fires while the REST calls are being awaited is ignored.
    /// </summary>
    bool itemClicked = false;
    /// <summary>
    /// Static, so every instance shares it; each constructor replaces both with empty collections,
    /// and the tap handler looks up entries by OrderId whose IsCompleted is 1.
    /// </summary>
    public static ZenObservableCollection<OrderProgress> percentComplete;
    public static ZenObservableCollection<OrderProgress> transferPercentComplete;

    /// <summary>
    /// Static and either "PickListPortrait" or "PickListLandscape"; rewritten and broadcast on
    /// every size allocation.
    /// </summary>
    public static string ScreenMode = "PickListPortrait";

    PermissionStatus camAccess;

    /// <summary>
    /// The order from the last accepted tap; it is passed by ref to the pick page constructors, so
    /// they can replace this field's reference.
    /// </summary>
    Order order;

    /// <summary>
    /// Turned on when a tap is accepted, and turned off on the UI thread once the claim and
    /// allocation lookups end.
    /// </summary>
    ActivityIndicator activityIndicator;

    /// <summary>
    /// Checks first and asks the user only when the status is not Granted, so an already granted
    /// camera returns without a prompt; the returned value is whatever the request gave, such as
    /// Denied.
    /// </summary>
    public async Task<PermissionStatus> CameraPermissionAtRuntime()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Camera>();
        }
        return status;
    }

    public PickingPage()
    {
        HideSoftInputOnTapped = true;
        SettingsToolBarMenu settingsToolBarMenu = new SettingsToolBarMenu();
        settingsToolBarMenu.AddSettingsToolBar(this);

        On<iOS>().SetUseSafeArea(true);

        // Recreating the static collections drops any progress left by an earlier instance of this
        // page.
        percentComplete = new ZenObservableCollection<OrderProgress>();
        transferPercentComplete = new ZenObservableCollection<OrderProgress>();

        // Must run before the offline check and Title below, which read fields that would still be
        // null without it.
        InitLexicon();

        // Connectivity is checked only here; navigating away does not end the constructor, which
        // goes on building the page.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            GenericPageRefresh.NavigateToHomePageFromCurrentPage(
                this,
                offlineToRootTitle,
                offlineToRootMessage,
                offlineToRootAccept);
        }

        searchWidthSet = false;
        searchWidthReset = false;

        Title = mTitle;
        activityIndicator = new ActivityIndicator { Color = AppColors.SaveButtonBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        // Created before the message handler and the event wiring below, since both use it.
        CustomerOrderList = new PickDataListLoadable();

        // Registered with this page as the recipient; any SimpleMessage other than
        // "RefreshPickPage" is ignored.
        WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r, m) =>
        {
            if (m.Value.Message == "RefreshPickPage")
            {
                ReloadList();
            }
        });

        SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        CustomerOrderList.Table.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

        // Using BatchItemSelected is causing multiple firings when a table row is tapped and EventHandler isn't
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
        CustomerOrderList.Table.ItemSelected += async (sender, e) =>
#pragma warning restore CS1998
        {
            // Setting SelectedItem to null below raises ItemSelected again; this check drops those
            // events.
            if (CustomerOrderList.Table.SelectedItem is not null)
            {
                if (!itemClicked)
                {
                    itemClicked = true;

                    // Goes on only if no PickCOPage or PickTOPage is already on the navigation
                    // stack, so two pick pages are never stacked; otherwise the else branch just
                    // resets the guard.
                    var pickCOCount = Navigation.NavigationStack.OfType<PickCOPage>().ToList().Count;
                    var pickTOCount = Navigation.NavigationStack.OfType<PickTOPage>().ToList().Count;

                    if (pickCOCount <= 0 && pickTOCount <= 0)
                    {
                        activityIndicator.IsRunning = true;

                        // The order is captured before the selection is cleared, so the same row
                        // can be tapped again later.
                        order = (Order)e.SelectedItem;
                        CustomerOrderList.Table.SelectedItem = null;

                        // A positive CustomerOrderId marks a customer order; anything else goes to
                        // the transfer-order branch, which uses TransferOrderId.
                        if (order.CustomerOrderId > 0)
                        {
                            // Customer Order
                            UserMini claimer = null;
                            try
                            {
                                // If a non-offline exception is reported, claimer stays null; the
                                // navigation step then falls back to order.PickClaimerId.
                                claimer =
                                await RestManager.GetPickClaimCustomerOrderByIdAsync(order.CustomerOrderId);
                            }
                            catch (OfflineException ex)
                            {
                                claimer = OfflineManager.GetClaimer(order);
                            }
                            catch (Exception ex)
                            {
                                App.ReportException(ex);
                            }

                            bool isCompleted = false;
                            // Scans the whole collection; any entry with this order's id and
                            // IsCompleted == 1 marks the order completed.
                            foreach (var p in percentComplete)
                            {
                                if (p.OrderId == order.CustomerOrderId)
                                {
                                    if (p.IsCompleted == 1)
                                    {
                                        isCompleted = true;
                                    }
                                }
                            }

                            bool partialOrderCompleted = false;
                            // Starts empty, so a reported failure leaves Count at 0, which leads
                            // to the unallocated alert unless an earlier check matches.
                            List<CustomerOrderItemAllocation> items = [];
                            try
                            {
                                items = await RestManager.GetCustomerOrderAllocationByIdAsync(order.CustomerOrderId);
                            }
                            catch (OfflineException ex)
                            {
                                items = OfflineManager.GetCustomerOrderItemsAllocationById(order.CustomerOrderId);
                            }
                            catch (Exception ex)
                            {
                                App.ReportException(ex);
                            }

                            // Only with partial orders enabled and a partially allocated order: if
                            // every allocation has AllocatedQuantity 0, the order counts as done.
                            // For quantities 0 and 0 it is done; for 0 and 3 it is not; an empty
                            // list also counts as done here.
                            if (App.Settings.enablepartialorders == 1 && order.PartiallyAllocated)
                            {
                                if (items.FindAll(nonEmptyOrder => nonEmptyOrder.AllocatedQuantity != 0).Count == 0)
                                {
                                    partialOrderCompleted = true;
                                }
                            }

                            // The spinner stops on the UI thread before any alert or navigation.
                            await Dispatcher.DispatchAsync(() => activityIndicator.IsRunning = false);

                            // The checks run in this order: claimed by someone else, completed,
                            // partial order done, no allocations, and otherwise open. A UserId of
                            // 0 counts as unclaimed, so the user is not blocked.
                            if (claimer != null &&
                                claimer.UserId != 0 &&
                                claimer.UserId != App.LoggedInUser.userid)
                            {
                                _ = await new ZenAlert(
                                    "",
                                    mAlreadyClaimedMessageCO,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                            }
                            else if (isCompleted)
                            {
                                _ = await new ZenAlert(
                                    "",
                                    mAlreadyCompletedMessage,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                            }
                            else if (partialOrderCompleted)
                            {
                                _ = await new ZenAlert(
                                    "",
                                    mPartialOrderCompletedMessage,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                            }
                            else if (items.Count == 0)
                            {
                                _ = await new ZenAlert(
                                    mUnallocatedOrderTitle,
                                    mUnallocatedOrderBody,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();

                            }
                            else
                            {
                                // If user claimed, or reclaimed, this order
                                if (claimer != null)
                                {
                                    // The third argument tells whether the current user holds the
                                    // claim, taken from the fetched claimer; the else branch uses
                                    // order.PickClaimerId when no claimer was obtained.
                                    await Navigation.PushAsync(
                                        new PickCOPage(
                                            order.CustomerOrderId,
                                            order.OrderNumber,
                                            claimer.UserId == App.LoggedInUser.userid,
                                            ref order));
                                }
                                else
                                {
                                    await Navigation.PushAsync(
                                        new PickCOPage(
                                            order.CustomerOrderId,
                                            order.OrderNumber,
                                            order.PickClaimerId == App.LoggedInUser.userid,
                                            ref order));
                                }
                            }
                        }
                        else // Transfer order
                        {
                            // Works like the customer-order branch, but here partialOrderCompleted
                            // holds the progress-table result and shows mAlreadyCompletedMessage,
                            // while isCompleted holds the zero-allocation result and shows
                            // mPartialOrderCompletedMessage.
                            UserMini claimer = null;
                            try
                            {
                                claimer = await RestManager.GetPickClaimTransferOrderByIdAsync(order.TransferOrderId);
                            }
                            catch (OfflineException ex)
                            {
                                claimer = OfflineManager.GetClaimer(order);
                            }
                            catch (Exception ex)
                            {
                                App.ReportException(ex);
                            }

                            bool partialOrderCompleted = false;
                            // Progress is read from transferPercentComplete and matched on
                            // TransferOrderId.
                            foreach (var p in transferPercentComplete)
                            {
                                if (p.OrderId == order.TransferOrderId)
                                {
                                    if (p.IsCompleted == 1)
                                    {
                                        partialOrderCompleted = true;
                                    }
                                }
                            }

                            bool isCompleted = false;
                            List<TransferOrderItemAllocation> items = [];
                            try
                            {
                                items = await RestManager.GetTransferOrderAllocationByIdAsync(order.TransferOrderId);
                            }
                            catch (OfflineException ex)
                            {
                                items = OfflineManager.GetTransferOrderItemsAllocationById(order.TransferOrderId);
                            }
                            catch (Exception ex)
                            {
                                App.ReportException(ex);
                            }

                            // Same rule as for customer orders: with the setting on and a
                            // partially allocated order, all-zero or empty allocations set
                            // isCompleted.
                            if (App.Settings.enablepartialorders == 1 && order.PartiallyAllocated)
                            {
                                if (items.FindAll(nonEmptyOrder => nonEmptyOrder.AllocatedQuantity != 0).Count == 0)
                                {
                                    isCompleted = true;
                                }
                            }

                            await Dispatcher.DispatchAsync(() => activityIndicator.IsRunning = false);

                            // Transfer orders claimed by another user get the same message text as
                            // customer orders.
                            if (claimer != null &&
                                claimer.UserId != 0 &&
                                claimer.UserId != App.LoggedInUser.userid)
                            {
                                _ = await new ZenAlert(
                                    "",
                                    mAlreadyClaimedMessageCO,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                            }
                            else if (partialOrderCompleted)
                            {
                                _ = await new ZenAlert(
                                    "",
                                    mAlreadyCompletedMessage,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                            }
                            else if (isCompleted)
                            {
                                _ = await new ZenAlert(
                                    "",
                                    mPartialOrderCompletedMessage,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                            }
                            else
                            {
                                // If user claimed, or reclaimed, this order
                                if (claimer != null && items.Count != 0)
                                {
                                    // The empty-allocation check comes only after the claim and
                                    // completion checks pass. With a claimer and items, ownership
                                    // comes from the claimer; with no items the alert below shows;
                                    // with items but no claimer, ownership comes from
                                    // order.PickClaimerId.
                                    await Navigation.PushAsync(
                                        new PickTOPage(
                                            order.TransferOrderId,
                                            claimer.UserId == App.LoggedInUser.userid,
                                            ref order));
                                }
                                else if (items.Count == 0)
                                {
                                    _ = await new ZenAlert(
                                    mUnallocatedOrderTitle,
                                    mUnallocatedOrderBody,
                                    mOk,
                                    "",
                                    true,
                                    false).DisplayZenAlert();
                                }
                                else
                                {
                                    await Navigation.PushAsync(
                                        new PickTOPage(
                                            order.TransferOrderId,
                                            order.PickClaimerId == App.LoggedInUser.userid,
                                            ref order));
                                }
                            }
                        }

                        // Runs after the awaited alert or push has finished, so further taps are
                        // accepted again only then.
                        itemClicked = false;
                        CustomerOrderList.Table.SelectedItem = null;
                    }
                    else
                    {
                        // A pick page is already open, so the tap is dropped and the row
                        // deselected.
                        itemClicked = false;
                        CustomerOrderList.Table.SelectedItem = null;
                    }
                }
            }
        };

        // ------ Search Bar -----

        orderSearchBar = new ZenSearchBar(mSearchBy, true);

        orderSearchBar.HorizontalOptions = LayoutOptions.Fill;
        orderSearchBar.VerticalOptions = LayoutOptions.Start;

#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).

        // Filters on every keystroke through SearchOrders, which passes the entry's focus state.
        orderSearchBar.Entry.TextChanged += SearchOrders;

        orderSearchBar.Entry.Unfocused += async (sender, e) =>
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;
            string searchText = bar.Text;

            // The text is copied on the UI thread before Task.Run, so the background search gets a
            // plain string; false is passed because the entry has just lost focus.
            await Task.Run(() => CustomerOrderList.SearchOrders(searchText, false));
        };

#pragma warning restore CS8622

        // ------ Grid -------

        Content = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            },
            Padding = 10d,
            RowSpacing = 10d,

            Children =
            {
                { orderSearchBar, 0, 0 },
                { CustomerOrderList, 0, 1 },
                { activityIndicator, 0, 0, 2 ,1 },
            },
        };

        // Both steps run through the dispatcher so the list reload and the focus call happen on
        // the UI thread after the page is in the visual tree.
        Loaded += async (object sender, EventArgs e) =>
        {
            await Dispatcher.DispatchAsync(() =>
            {
                CustomerOrderList.ReloadDataList();
                orderSearchBar.Entry.Focus(); // If we do this in OnAppearing, it scrolls the filters sheet over
            });
        };
    }

    /// <summary>
    /// Public, and also called by the "RefreshPickPage" message handler.
    /// </summary>
    public void ReloadList()
    {
        CustomerOrderList.ReloadDataList();
    }

    /// <summary>
    /// Marks that the user left the page, for example to open a pick page.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        leftPage = true;
    }

    /// <summary>
    /// Sets the search-width flags from the current ScreenMode; for example, returning to the page
    /// while in landscape arms searchWidthReset for the next size allocation.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // All this needs to be here for the iOS list to move correctly when filters are applied
        if (ScreenMode == "PickListLandscape")
        {
            searchWidthReset = true;
        }

        if (!searchWidthSet)
        {
            searchWidthSet = true;
        }

        if (leftPage)
        {
            leftPage = false;
        }
    }

    /// <summary>
    /// Width greater than height means landscape: 800 by 600 gives "PickListLandscape", while a
    /// square 600 by 600 stays portrait. The mode is sent through MessagingCenter with this page as
    /// the sender on every allocation, even when it has not changed.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (width > height)
        {
            ScreenMode = "PickListLandscape";
        }
        else
        {
            ScreenMode = "PickListPortrait";
        }

        // All this needs to be here for the iOS list to move correctly when filters are applied
        if (searchWidthReset)
        {
            searchWidthReset = false;
        }

        MessagingCenter.Send(this, ScreenMode);
    }

    private void InitLexicon()
    {
        // The title drops the lexicon's CUSTOMERORDER concept into the ZenStrings.Picking
        // template; the same title is used whether the list holds customer or transfer orders.
        mTitle = string.Format(ZenStrings.Picking, Lexicon.GetConcept("CUSTOMERORDER"));

        // The search placeholder is the lexicon's order-number field label, formatted with the
        // CUSTOMERS concept.
        mSearchBy = string.Format(Lexicon.GetField("CUSTOMERORDER", "COFORDERNO"), Lexicon.GetConcept("CUSTOMERS"));

        mOk = ZenStrings.Ok;

        mAlreadyClaimedMessageCO = string.Format(ZenStrings.AlreadyClaimedMessageCO, Lexicon.GetConcept("CUSTOMERORDER"));

        mAlreadyCompletedMessage = string.Format(ZenStrings.AlreadyCompletedMessage, Lexicon.GetConcept("CUSTOMERORDER"));

        mPartialOrderCompletedMessage = ZenStrings.PartialOrderCompletedMessage;

        mFailedToScan = ZenStrings.FailedToScan;

        mPermissionDenied = ZenStrings.PermissionDenied;

        mCameraOptional = ZenStrings.CameraOptional;

        mUnallocatedOrderTitle = ZenStrings.OrderUnallocatedTitle;
        mUnallocatedOrderBody = ZenStrings.OrderUnallocatedBody;

        offlineToRootTitle = ZenStrings.OfflineCurrentPageToRootHeader;
        offlineToRootMessage = ZenStrings.OfflineCurrentPageToRootBody;
        offlineToRootAccept = ZenStrings.Ok;
    }

    /// <summary>
    /// Async void event handler: empty or whitespace-only text clears the search at once, and any
    /// other text runs the search on the thread pool with the entry's focus state.
    /// </summary>
    private async void SearchOrders(object sender, EventArgs args)
    {
        ZenSearchEntry bar = (ZenSearchEntry)sender;
        if (String.IsNullOrWhiteSpace(bar.Text))
        {

            CustomerOrderList.ClearSearch();
        }
        else
        {
            await Task.Run(() => CustomerOrderList.SearchOrders(bar.Text, bar.IsFocused));
        }
    }
}
