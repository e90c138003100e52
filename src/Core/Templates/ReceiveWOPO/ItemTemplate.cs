/*
 * Builds the screen for receiving items without a purchase order: a searchable item box on top and
 * the list of received lines below. The item and location boxes, and the list, are bound through a
 * BindingContext that handlers cast to ReceiveWOPOCarouselObject to reach the model. Typing or
 * scanning into the item box filters it after a short debounce. Leaving the box or picking an
 * entry builds a ReceivedNoPoItem with computed source and target locations and passes it to
 * AddAction. AddAction either merges one scanned unit into an existing line or opens DetailModal,
 * whose save merges, adds or removes lines and moves staged serial numbers into the model. The
 * viewModelId counter links each data line, its list view model and its serials.
 */
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.TelriLia;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Core.Views;
using Core.Views.Elements;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading;
using System.Globalization;

namespace Core.Templates.ReceiveWOPO;

/// <summary>
/// A grid with two rows: the item combo box in row 0 and the received-lines list in row 1. Most
/// handlers re-read the model from BindingContext before touching it, so they always work on the
/// current page's model.
/// </summary>
public class ItemTemplate : Grid, INotifyPropertyChanged
{
    /// <summary>
    /// Item search box. Its ListItems are replaced while filtering and restored from AllData when
    /// the search is cleared or an item is picked.
    /// </summary>
    private Core.Views.ImprovedComboBox<Core.Views.Elements.DataLists.Cells.ComboBoxListData> itemComboBox;
    /// <summary>
    /// Location box. It is only placed inside the detail modal, and its DropDown.SelectedItem is
    /// what the modal's save reads as the target location.
    /// </summary>
    private Core.Views.ComboBox<Core.Views.Elements.DataLists.Cells.ComboBoxListData> locationComboBox;
    /// <summary>
    /// One entry per restricted item master, holding the SKU as text and the item id as Id.
    /// </summary>
    private List<Core.Views.Elements.DataLists.Cells.ComboBoxListData> itemComboData;
    /// <summary>
    /// Unfiltered entries for every location in the user's warehouse. The location dropdown falls
    /// back to this list when the search is empty or after a pick.
    /// </summary>
    private List<Core.Views.Elements.DataLists.Cells.ComboBoxListData> locationComboData;


    private ListView itemList = null;
    /// <summary>
    /// Cached model, reassigned from BindingContext at the start of most handlers rather than set
    /// once.
    /// </summary>
    private ReceiveWOPOModel model = null;

    private Label supplierHeader;
    private Label supplierLabel;
    private Grid supplierGrid;
    private Grid contentGrid;
    /// <summary>
    /// Grid of the currently open detail modal. It is rebuilt on each DetailModal call, and the
    /// location handlers resize its row 1 to make room for the dropdown.
    /// </summary>
    private Grid modalGrid;

    /// <summary>
    /// Items the user may see. The unfocus handler matches exact SKU, UPC and user fields against
    /// this list, not against the combo box data.
    /// </summary>
    private List<Core.Data.ItemMaster> items;
    /// <summary>
    /// Locations of the logged-in user's warehouse. Name and description searches run over this
    /// list.
    /// </summary>
    private List<Core.Data.InvLocation> locations;


    /// <summary>
    /// Counter that gives each new ReceivedNoPoItem its ViewModelId. That id is the only key
    /// joining a data line, its ReceiveNoPOViewModel and its ReceivedNoPoSerial records. It starts
    /// at 0 for each template instance.
    /// </summary>
    private int viewModelId = 0;

    /// <summary>
    /// Staging list for the serial numbers of the open modal. It is filled from the model when
    /// editing, replaced when the serial popup closes, copied into the model by HandleSerials and
    /// then cleared.
    /// </summary>
    private ObservableList<SerialViewModelContainer> Serials = new ObservableList<SerialViewModelContainer>();

    /// <summary>
    /// Token source of the pending debounce delay in ItemComboBox_TextChanged. Each new keystroke
    /// cancels the previous one.
    /// </summary>
    private CancellationTokenSource _textChangedCTS;
    

    /// <summary>
    /// Creates the layout and child controls immediately, but fills the item box's list only once
    /// the view has loaded.
    /// </summary>
    public ItemTemplate()
    {
        // Define the row and column structure
        this.RowDefinitions = new RowDefinitionCollection
        {
                new RowDefinition { Height = GridLength.Auto },       // Row 1: Auto-sizing (for ComboBox)
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } // Row 2: Remaining space for list view
        };
        this.RowSpacing = 10;   // Add space between elements
        this.Padding = 10;

        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        ScrollView scrollView = new ScrollView()
        {
            Content = contentGrid
        };


        scrollView.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        // Creates the combo boxes and the list and places them in the two rows declared above.
        Setup();


        // On load, fetches the item entries for the combo box on the dispatcher and hands them to
        // the box through ListItems and SetFinalData.
        this.Loaded += async (sender, e) =>
        {
            await this.Dispatcher.DispatchAsync(() =>
            {
                itemComboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(false);
                itemComboBox.SetFinalData();
            });
        };
        
    }

    /// <summary>
    /// The controls must exist before they are added. That is why the Init calls run first. Only
    /// the item box (row 0) and the list (row 1) are placed in this grid.
    /// </summary>
    private void Setup()
    {
        InitSupplierInfo();
        InitComboBoxes();
        InitList();

        Add(this.itemComboBox, 0, 0);
        Add(this.itemList, 0, 1);
        
    }

    /// <summary>
    /// Builds a header and value pair of labels in a two-column grid. The value is bound rather
    /// than set, so it follows whatever model the BindingContext provides.
    /// </summary>
    private void InitSupplierInfo()
    {
        this.supplierHeader = new Label
        {
            Text = $"{Core.Lang.Lexicon.GetConcept("SUPPLIER")}:",
        };
        supplierHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        supplierHeader.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        supplierHeader.FontSize = 20;
        supplierHeader.HorizontalOptions = LayoutOptions.Fill;
        supplierHeader.VerticalOptions = LayoutOptions.Fill;
        supplierHeader.HorizontalTextAlignment = TextAlignment.Start;
        supplierHeader.VerticalTextAlignment = TextAlignment.Center;


        this.supplierLabel = new Label();
        // The binding path is resolved against the BindingContext, so the context is expected to
        // expose Model.Supplier.suppliername.
        supplierLabel.SetBinding(Label.TextProperty, "Model.Supplier.suppliername");
        supplierLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        supplierLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        supplierLabel.FontSize = 20;
        supplierLabel.HorizontalOptions = LayoutOptions.Fill;
        supplierLabel.VerticalOptions = LayoutOptions.Fill;
        supplierLabel.HorizontalTextAlignment = TextAlignment.End;
        supplierLabel.VerticalTextAlignment = TextAlignment.Center;

        // Two equal star columns: the header is left-aligned in one and the supplier name
        // right-aligned in the other, inside a single 50-unit row.
        this.supplierGrid = new Grid()
        {
            RowDefinitions =
                   {
                       new RowDefinition { Height = 50},
                   },
            ColumnDefinitions =
                   {
                       new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                       new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                   },
            Padding = 5

        };

        supplierGrid.Add(this.supplierHeader, 0, 0);
        supplierGrid.Add(this.supplierLabel, 1, 0);

    }

    /// <summary>
    /// Loads the restricted item masters and the warehouse locations once and converts each record
    /// into ComboBoxListData (display text plus id). The location box receives its data at
    /// construction. The item box's list is filled later, in the Loaded handler.
    /// </summary>
    private void InitComboBoxes()
    {
        items = ItemMasterDataAccess.GetRestrictedItemMastersForLoggedInUser(true);
        itemComboData = new List<Core.Views.Elements.DataLists.Cells.ComboBoxListData>();
        foreach (var item in items)
        {
            Core.Views.Elements.DataLists.Cells.ComboBoxListData data = new Core.Views.Elements.DataLists.Cells.ComboBoxListData
            {
                RowText = item.imastersku,
                Id = item.imasterid
            };
            itemComboData.Add(data);
        }
        // Connects the box's search events to this class's handlers. Text changes filter, focus
        // changes show or hide the dropdown, and leaving or picking adds a line.
        Core.Views.ComboBoxActions itemComboActions = new Core.Views.ComboBoxActions
        {
            TextChanged = ItemComboBox_TextChanged,
            SearchLostFocus = ItemComboBox_Unfocused,
            ItemSelected = ItemComboBox_ItemSelected,
            SearchGainedFocus = ItemComboBox_Focused
        };

        this.itemComboBox = new Core.Views.ImprovedComboBox<Core.Views.Elements.DataLists.Cells.ComboBoxListData>(itemComboActions, true);

        // Pressing the search bar's completion key only broadcasts a message and adds nothing
        // itself.
        this.itemComboBox.SearchBar.Completed += SearchBar_Completed;

        // Locations are restricted to the logged-in user's warehouse. A location id from elsewhere
        // will therefore not be found in locationComboData.
        this.locations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
        locationComboData = new List<Core.Views.Elements.DataLists.Cells.ComboBoxListData>();
        foreach (var location in this.locations)
        {
            Core.Views.Elements.DataLists.Cells.ComboBoxListData data = new Core.Views.Elements.DataLists.Cells.ComboBoxListData
            {
                RowText = location.ilname,
                Id = location.ilid
            };
            locationComboData.Add(data);
        }
        Core.Views.ComboBoxActions locationComboActions = new Core.Views.ComboBoxActions
        {
            TextChanged = LocationComboBox_TextChanged,
            SearchLostFocus = LocationComboBox_Unfocused,
            ItemSelected = LocationComboBox_ItemSelected,
            SearchGainedFocus = LocationComboBox_Focused
        };

        this.locationComboBox = new Core.Views.ComboBox<Core.Views.Elements.DataLists.Cells.ComboBoxListData>(locationComboData, locationComboActions, true);
    }

    /// <summary>
    /// Sends a "stayOnPage" SimpleMessage through the weak-reference messenger; whichever recipient
    /// is registered decides how to react.
    /// </summary>
    private void SearchBar_Completed(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("stayOnPage")));
    }

    /// <summary>
    /// Filters the location dropdown as the user types. Text starting with "LOC+" is matched by id
    /// substring. Any other text is matched case-insensitively against location name or
    /// description. The dropdown shows at most three rows, and the modal's row 1 grows to that
    /// height plus 50 for the search bar. Example: with RowHeight 40, two matches give 80 and a
    /// 130-unit row; five matches are capped at 120 and a 170-unit row.
    /// </summary>
    private void LocationComboBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        string newValue = e.NewTextValue;
        if (StringHelper.StringContainsText(newValue))
        {
            List<Core.Views.Elements.DataLists.Cells.ComboBoxListData> filteredData;
            if (newValue.StartsWith("LOC+"))
            {
                // Takes the text between the first and second plus sign. For "LOC+12" this is
                // "12", which matches ids 12, 112 and 120 because Contains is used. A bare "LOC+"
                // gives an empty string, which matches every id.
                string idString = newValue.Split("+")[1];
                filteredData = this.locationComboData.FindAll(data =>
                {
                    return data.Id.ToString().Contains(idString);
                });
            }
            else
            {
                // Name and description are matched with the current culture and case ignored, so
                // "dock" finds "Dock A" or a description containing "DOCK".
                List<Core.Data.InvLocation> filteredLocations = this.locations.FindAll(im =>
                {
                    
                    return im.ilname.Contains(newValue, StringComparison.CurrentCultureIgnoreCase) ||
                           im.ildescription.Contains(newValue, StringComparison.CurrentCultureIgnoreCase);
                });
                filteredData = new List<Core.Views.Elements.DataLists.Cells.ComboBoxListData>();
                foreach (var location in filteredLocations)
                {
                    Core.Views.Elements.DataLists.Cells.ComboBoxListData data = new Core.Views.Elements.DataLists.Cells.ComboBoxListData
                    {
                        RowText = location.ilname,
                        Id = location.ilid
                    };
                    filteredData.Add(data);
                }
            }
            this.locationComboBox.DropDown.ItemsSource = filteredData;
            this.locationComboBox.DropDown.HeightRequest = filteredData.Count < 3 ? this.locationComboBox.DropDown.RowHeight * filteredData.Count : this.locationComboBox.DropDown.RowHeight * 3;
            modalGrid.RowDefinitions[1].Height = new GridLength(this.locationComboBox.DropDown.HeightRequest + 50, GridUnitType.Absolute);
        }
        else
        {
            // An empty search restores the full location list and sizes the dropdown the same way,
            // capped at three rows.
            this.locationComboBox.DropDown.ItemsSource = this.locationComboData;
            this.locationComboBox.DropDown.HeightRequest = locationComboData.Count < 3 ? this.locationComboBox.DropDown.RowHeight * this.locationComboData.Count : this.locationComboBox.DropDown.RowHeight * 3;
            modalGrid.RowDefinitions[1].Height = new GridLength(this.locationComboBox.DropDown.HeightRequest + 50, GridUnitType.Absolute);
        }
    }
    /// <summary>
    /// When the location search loses focus, resolves the typed text to one location and selects it
    /// in the dropdown. That selection is what save later reads. "LOC+id" is parsed and fetched by
    /// id; failures to parse or fetch simply leave nothing selected. Other text must equal a name
    /// or description exactly, ignoring case. Afterwards the dropdown is hidden and row 1 shrinks
    /// back to 50.
    /// </summary>
    private void LocationComboBox_Unfocused(object sender, FocusEventArgs e)
    {
        ZenSearchEntry text = sender as ZenSearchEntry;
        this.locationComboBox.DropDown.IsVisible = false;
        InvLocation location = null;
        if (text != null && StringHelper.StringContainsText(text.Text))
        {
            if (text.Text.StartsWith("LOC+"))
            {
                int id;
                // Non-numeric text after "LOC+" makes TryParse return false, so no lookup is
                // attempted.
                bool success = int.TryParse(text.Text.Split('+')[1], out id);
                if (success)
                {
                    try
                    {
                        location = LocationDataAccess.GetInvLocation(id);
                    }
                    catch (Exception)
                    { }
                }
            }
            else
            {
                location = this.locations.Find(l =>
                {
                    return l.ilname.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) || l.ildescription.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase);
                });
            }
            if (location != null)
            {
                // The match runs against this warehouse's entries. A location fetched by id that
                // is not in that list yields null, which clears the selection.
                this.locationComboBox.DropDown.SelectedItem = locationComboData.Find(l =>
                {
                    return l.Id == location.ilid;
                });
            }

        }
        this.locationComboBox.DropDown.IsVisible = false;
        // Posted to the main thread so the layout change happens on the UI thread after the focus
        // event finishes.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.modalGrid.RowDefinitions[1].Height = new GridLength(50, GridUnitType.Absolute);
        });
    }
    /// <summary>
    /// Shows the dropdown and grows modal row 1 by the dropdown's current HeightRequest plus the
    /// 50-unit search row.
    /// </summary>
    private void LocationComboBox_Focused(object sender, FocusEventArgs e)
    {
        this.locationComboBox.DropDown.IsVisible = true;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.modalGrid.RowDefinitions[1].Height = new GridLength(this.locationComboBox.DropDown.HeightRequest + 50, GridUnitType.Absolute);
        });
    }
    /// <summary>
    /// Keeps the chosen location as DropDown.SelectedItem for save. The search text is cleared and
    /// the name shown as the placeholder instead. The dropdown then gets the full list again and
    /// row 1 collapses to 50.
    /// </summary>
    private void LocationComboBox_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Ignores null or foreign selections, such as the null raised when the selection is
        // cleared elsewhere.
        if (!(e.SelectedItem is Core.Views.Elements.DataLists.Cells.ComboBoxListData selectedItem))
        {
            return;
        }
        this.locationComboBox.SearchBar.Text = String.Empty;
        this.locationComboBox.SearchBar.Placeholder = selectedItem.RowText;

        this.locationComboBox.DropDown.ItemsSource = this.locationComboData;
        this.locationComboBox.DropDown.HeightRequest = locationComboData.Count < 3 ? this.locationComboBox.DropDown.RowHeight * this.locationComboData.Count : this.locationComboBox.DropDown.RowHeight * 3;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.modalGrid.RowDefinitions[1].Height = new GridLength(50, GridUnitType.Absolute);
        });
    }

    /// <summary>
    /// Shows the item dropdown and grows this grid's row 0 to the dropdown height plus 50 so the
    /// list has room above the received lines.
    /// </summary>
    private void ItemComboBox_Focused(object sender, FocusEventArgs e)
    {
        this.itemComboBox.DropDown.IsVisible = true;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.RowDefinitions[0].Height = new GridLength(this.itemComboBox.DropDown.HeightRequest + 50, GridUnitType.Absolute);
        });
    }
    /// <summary>
    /// Debounced filter for the item box. Each keystroke cancels the previous 300 ms delay, so only
    /// text that stays unchanged for 300 ms is processed. Typing "ABC" quickly filters once, for
    /// "ABC". Because this is async void, the delay does not block the UI thread. ListItems is
    /// always replaced on the dispatcher.
    /// </summary>
    private async void ItemComboBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        string newValue = e.NewTextValue;

        // Cancel the previous debounce task
        _textChangedCTS?.Cancel();
        // A fresh source per keystroke. The old one is only cancelled, so its pending delay throws
        // and that older call returns.
        _textChangedCTS = new CancellationTokenSource();
        var token = _textChangedCTS.Token;

        try
        {
            // Wait before executing (debounce)
            await Task.Delay(300, token);
        }
        catch (TaskCanceledException)
        {
            return; // If new input happens, abort old task
        }

        if (StringHelper.StringContainsText(newValue))
        {
            // "IM+" text narrows the list that is currently shown rather than AllData. Successive
            // "IM+" inputs therefore filter the already filtered entries by id substring.
            if (newValue.StartsWith("IM+"))
            {
                string idString = newValue.Split("+")[1];

                await this.Dispatcher.DispatchAsync(() => this.itemComboBox.ListItems = 
                    this.itemComboBox.ListItems.FindAll(data => data.Id.ToString().Contains(idString))
                );
            }
            else
            {
                // Plain text is searched through the data layer. If that yields nothing, the text
                // is tried as an alternate UOM barcode, and a hit narrows AllData to the one item
                // the barcode belongs to.
                await this.Dispatcher.DispatchAsync(() => this.itemComboBox.ListItems = ItemMasterDataAccess.GetFilteredItems(newValue, false));
                // Count is read only after the awaited dispatch has assigned the filtered list.
                if (this.itemComboBox.ListItems.Count == 0)
                {
                    ItemMasterUom iMUom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(newValue);
                    if (iMUom != null)
                    {
                        await this.Dispatcher.DispatchAsync(() => this.itemComboBox.ListItems = this.itemComboBox.AllData.FindAll(item => item.Id == iMUom.imasterid));
                    }
                }
                
            }
        }
        else
        {
            // Empty text restores every entry from AllData.
            await this.Dispatcher.DispatchAsync(() => this.itemComboBox.ListItems = this.itemComboBox.AllData);
        }
    }

    

    /// <summary>
    /// Turns the text left in the item search into a new received line when the box loses focus.
    /// This is how a scan is handled. "IM+id" fetches the item by id with UOM "Each". Other text
    /// must equal SKU, UPC or one of the five user fields, ignoring case. Failing that, it is tried
    /// as an alternate UOM barcode, which also supplies the UOM name. Unmatched text adds nothing.
    /// The dropdown hides and row 0 collapses to 50 in every case.
    /// </summary>
    private void ItemComboBox_Unfocused(object sender, FocusEventArgs e)
    {
        // Assumes the BindingContext is a ReceiveWOPOCarouselObject. The model is refreshed here
        // because AddAction and the location helpers read it.
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;
        ZenSearchEntry text = sender as ZenSearchEntry;
        this.itemComboBox.DropDown.IsVisible = false;
        if (text != null && StringHelper.StringContainsText(text.Text))
        {
            if (text.Text.StartsWith("IM+"))
            {
                int id;
                bool success = int.TryParse(text.Text.Split('+')[1], out id);
                if (success)
                {
                    ItemMaster item = null;
                    try
                    {
                        item = ItemMasterDataAccess.GetItemMasterById(id);
                    }
                    catch (Exception)
                    { }
                    if (item != null)
                    {
                        ReceivedNoPoItem noPoItem = new ReceivedNoPoItem();
                        string uom = "Each";
                        
                        // Delivery time is recorded in UTC as text formatted "yyyy-MM-dd
                        // HH:mm:ss".
                        noPoItem.datedelivered = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}";
                        noPoItem.deliveredquantity = 0;
                        noPoItem.delivereduom = uom;
                        noPoItem.imasterid = item.imasterid;
                        noPoItem.purchasedprice = item.imasterprice;
                        // Post-increment: the first line built by this template gets 0, the next
                        // 1, and so on.
                        noPoItem.ViewModelId = viewModelId++;
                        // Source and target locations are computed separately and can differ; see
                        // SetInvLocation and SetTargetLocation.
                        noPoItem.invlocationid = SetInvLocation(this.model, item.imasterid);
                        noPoItem.invtargetlocationid = SetTargetLocation(this.model, item.imasterid);

                        AddAction(item, noPoItem);

                    }
                }
            }
            else
            {
                ItemMaster matchingItem = null;
                ItemMasterUom iMUom = null;
                matchingItem = this.items.Find(im =>
                {
                    return im.imastersku.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) ||
                           im.imasterupc.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) ||
                           im.userfield1.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) ||
                           im.userfield2.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) ||
                           im.userfield3.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) ||
                           im.userfield4.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase) ||
                           im.userfield5.Equals(text.Text, StringComparison.CurrentCultureIgnoreCase);
                });
                if (matchingItem == null)
                {
                    iMUom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(text.Text);
                    if (iMUom != null)
                    {
                        // A barcode hit only counts if its item is among the user's restricted
                        // items.
                        matchingItem = this.items.Find(im => im.imasterid == iMUom.imasterid);
                    }
                }
                if (matchingItem != null)
                {
                    
                    ReceivedNoPoItem noPoItem = new ReceivedNoPoItem();
                    // The UOM comes from the matched barcode when there is one. The merge checks
                    // compare delivereduom, so the same item scanned under different UOMs stays on
                    // separate lines.
                    string uom = iMUom != null ? UnitOfMeasurementDataAccess.GetById(iMUom.uomid).uomname : "Each";
                    noPoItem.datedelivered = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}";
                    noPoItem.deliveredquantity = 0;
                    noPoItem.delivereduom = uom;
                    noPoItem.imasterid = matchingItem.imasterid;
                    noPoItem.purchasedprice = matchingItem.imasterprice;
                    noPoItem.ViewModelId = viewModelId++;
                    noPoItem.invlocationid = SetInvLocation(this.model, matchingItem.imasterid);
                    noPoItem.invtargetlocationid = SetTargetLocation(this.model, matchingItem.imasterid);
                    AddAction(matchingItem, noPoItem);

                }
            }
            
        }

        this.itemComboBox.DropDown.IsVisible = false;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.RowDefinitions[0].Height = new GridLength(50, GridUnitType.Absolute);
        });
        
    }
    /// <summary>
    /// Adds the clicked entry as a new line with UOM "Each" and then resets the box. Clearing
    /// SelectedItem lets the same entry be picked again. The list is restored from AllData and row
    /// 0 collapses on the main thread.
    /// </summary>
    private void ItemComboBox_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;
        Core.Views.Elements.DataLists.Cells.ComboBoxListData selectedItem = e.SelectedItem as Core.Views.Elements.DataLists.Cells.ComboBoxListData;
        ItemMaster item = null;
        if (selectedItem != null)
        {
            // The entry's Id is the item master id, so the full record is fetched for price and
            // tracking flags.
            item = ItemMasterDataAccess.GetItemMasterById(selectedItem.Id);
        }
        if (item != null)
        {
            ReceivedNoPoItem noPoItem = new ReceivedNoPoItem();
            string uom = "Each";
            noPoItem.datedelivered = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}";
            noPoItem.deliveredquantity = 0;
            noPoItem.delivereduom = uom;
            noPoItem.imasterid = item.imasterid;
            noPoItem.purchasedprice = item.imasterprice;
            noPoItem.ViewModelId = viewModelId++;
            noPoItem.invlocationid = SetInvLocation(this.model, item.imasterid);
            noPoItem.invtargetlocationid = SetTargetLocation(this.model, item.imasterid);

            AddAction(item, noPoItem);

        }

        // Clearing the selection likely raises ItemSelected again with null; the null checks above
        // make that call add nothing.
        this.itemComboBox.DropDown.SelectedItem = null;
                                                  
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.itemComboBox.ListItems = this.itemComboBox.AllData;
            this.RowDefinitions[0].Height = new GridLength(50, GridUnitType.Absolute);
        });
    }
    /// <summary>
    /// Target location priority: specified put-away with no item-specific warehouse location uses
    /// the model's location. Otherwise an item-specific location (non-zero) wins, and failing that
    /// the warehouse default. Examples: put-away 1, imwid 0 gives model.Location.ilid; put-away 1,
    /// imwid 7 gives 7; put-away 0, imwid 0 gives the default's ilid.
    /// </summary>
    private int SetTargetLocation(ReceiveWOPOModel model, int imasterId)
    {
        int imwid = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(imasterId, App.LoggedInUser.whid);
        InvLocation setTargetLocationId = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);

        if (App.LoggedInUser.specifyputaway == 1 && imwid == 0)
        {
            return model.Location.ilid;
        }

        if (imwid != 0)
        {
            return imwid;
        }

        return setTargetLocationId.ilid;

    }

    /// <summary>
    /// Source location: with specified put-away it is always the model's location, whatever the
    /// item's own location. Otherwise the item-specific location or the warehouse default is used.
    /// With put-away 1 and imwid 7, the source is model.Location while SetTargetLocation returns 7.
    /// </summary>
    private int SetInvLocation(ReceiveWOPOModel model, int imasterId)
    {
        int imwid = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(imasterId, App.LoggedInUser.whid);

        InvLocation defaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);


        if (App.LoggedInUser.specifyputaway == 1)
        {
            return model.Location.ilid;
        }
        if (imwid != 0)
        {
            return imwid;
        }

        return defaultLocation.ilid;

    }

    /// <summary>
    /// Decides how a freshly built line enters the model. With one-to-one scanning on and a basic
    /// item, each scan counts one unit. A line matching item, UOM, source location, lot and expiry
    /// gets its quantity and its view model's polqty incremented; otherwise a new line with
    /// quantity 1 is added. Every other case opens DetailModal so the user can enter quantity and
    /// details. The search text is cleared so the next scan starts empty.
    /// </summary>
    private void AddAction(Core.Data.ItemMaster item, Core.Data.ReceivedNoPoItem noPoItem)
    {
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;

        bool isBasicItem = CheckItemIsBasic(item);

        // The single & evaluates both operands, which are plain values here, so the result is the
        // same as with &&.
        if (App.Settings.enableonetoonescanning == 1 & isBasicItem)
        {
            foreach (var existingNoPoItem in this.model.ReceiveNoPoItems)
            {
                // The combo handlers never set lotnumber or expirydate on the new line. The
                // comparison therefore merges only with lines whose lot and expiry equal those
                // unset values, which basic items keep.
                if (noPoItem.imasterid == existingNoPoItem.imasterid && noPoItem.delivereduom == existingNoPoItem.delivereduom
                    && noPoItem.invlocationid == existingNoPoItem.invlocationid && noPoItem.lotnumber == existingNoPoItem.lotnumber
                    && noPoItem.expirydate == existingNoPoItem.expirydate)
                {
                    existingNoPoItem.deliveredquantity++;

                    ReceiveNoPOViewModel viewItem = GetViewItem(existingNoPoItem);
                    if (viewItem != null) 
                    {
                        viewItem.polqty++;
                    }

                    this.itemComboBox.SearchBar.Text = string.Empty;
                    // The early return skips the clear at the end of the method, so the search
                    // text is cleared here too.
                    return;
                }
            }
            noPoItem.deliveredquantity = 1;
            // The view model and the data line are added together and share ViewModelId. Later
            // lookups rely on that pairing.
            this.model.ItemListView.Add(new ReceiveNoPOViewModel(noPoItem));
            this.model.ReceiveNoPoItems.Add(noPoItem);
        }
        else if (App.Settings.enableonetoonescanning == 1 && !isBasicItem)
        {
            DetailModal(item, noPoItem);
        }
        else
        {
            DetailModal(item, noPoItem);
        }
        this.itemComboBox.SearchBar.Text = string.Empty;
    }

    /// <summary>
    /// Returns the first line matching item, UOM and source location, plus the given lot and expiry
    /// strings; null arguments match lines whose lot or expiry is null. Returns null when nothing
    /// matches.
    /// </summary>
    private ReceivedNoPoItem CheckItemInList(ReceivedNoPoItem noPoItem, string lotno = null, string date = null) 
    {
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;
        foreach (var existingNoPoItem in this.model.ReceiveNoPoItems)
        {
            if (noPoItem.imasterid == existingNoPoItem.imasterid
                && noPoItem.delivereduom == existingNoPoItem.delivereduom
                && noPoItem.invlocationid == existingNoPoItem.invlocationid
                && lotno == existingNoPoItem.lotnumber
                && date == existingNoPoItem.expirydate)
            {
                return existingNoPoItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the list view model sharing the line's ViewModelId. Returns null for a null line or
    /// when no view model carries that id.
    /// </summary>
    private ReceiveNoPOViewModel GetViewItem(ReceivedNoPoItem existingItem)
    {
        if (existingItem == null)
        {
            return null;
        }

        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;

        ReceiveNoPOViewModel viewItem = null;

        foreach (var viewItemTemp in this.model.ItemListView)
        {
            if (viewItemTemp.ViewModelId == existingItem.ViewModelId)
            {
                viewItem = viewItemTemp;
                break;
            }
        }
        return viewItem;
    }



    /// <summary>
    /// An item is basic when none of the perishable, lot-tracking or serialized flags equals 1. Any
    /// value other than 1 counts as off.
    /// </summary>
    private bool CheckItemIsBasic(ItemMaster item)
    {
        return item.perishable != 1 &&
                        item.tracklot != 1 &&
                        item.serialized != 1;
    }

    /// <summary>
    /// Builds and shows the detail popup for a line. Rows: 0 SKU, 1 location box, 2 one-unit
    /// separator, 3 quantity picker (120). Then come optional 50-unit rows for lot, expiry and the
    /// serial button in that order, and finally a star row for the buttons. Example: a lot-tracked,
    /// perishable item gets lot at 4, date at 5 and buttons at 6. isEdit is true when opened from
    /// the list and adds a Remove button.
    /// </summary>
    private async void DetailModal(Core.Data.ItemMaster item, Core.Data.ReceivedNoPoItem noPoItem, bool isEdit = false)
    {
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;
        // The model's serial list, read to preload serials already tied to this line.
        List<ReceivedNoPoSerial> serials = carouselObject.Model.ReceiveNoPoSerials;
        
        bool isBasicItem = CheckItemIsBasic(item);
       

        Grid skuGrid = new Grid()
        {
            ColumnDefinitions =
                   {
                       new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                       new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                   },
        };

        Label skuHeader = new Label
        {
            Text = $"{Core.Lang.Lexicon.GetField("ITEMMASTER", "IMFSKU")}:",
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center
        };
        
        Label sku = new Label
        {
            Text = item.imastersku,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = TextAlignment.End,
            VerticalTextAlignment = TextAlignment.Center
        };

         skuGrid.Add(skuHeader, 0, 0);
         skuGrid.Add(sku, 1, 0);

        BoxView orangeLineSeparator = new BoxView()
        {
            Color = AppColors.PopupLineSeperator,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        // The picker starts at the line's quantity, 0 for new lines. Save parses its text with
        // int.Parse.
        Core.Views.ItemPicker deliverPicker = new Core.Views.ItemPicker(false, true);
        deliverPicker.PickerEntry.Text = noPoItem.deliveredquantity.ToString();


        DatePicker datePicker = null;
        Entry lotEntry = null;
        EnhancedButton serialBtn = null;

        // Stored in the field so the location handlers can resize row 1 while this modal is open.
        this.modalGrid = new Grid()
        {
            Padding = 10,
            RowSpacing = 10,
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)},//0
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)},//1
                new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute)}, //2
                new RowDefinition { Height = new GridLength(120, GridUnitType.Absolute)},//3
            }
        };
        // Preselects the line's target location. If that id is not among this warehouse's entries,
        // the selection is cleared.
        this.locationComboBox.DropDown.SelectedItem = locationComboData.Find(l =>
        {
            return l.Id == noPoItem.invtargetlocationid;
        });

        if (!isBasicItem)
        {
            if (item.tracklot == 1)
            {
                // Each optional field adds its own row before placement, so RowDefinitions.Count
                // tracks where the next control goes.
                this.modalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

                lotEntry = new Entry 
                { 
                    Text = noPoItem.lotnumber,
                    Placeholder = ZenStrings.LotNumber,
                };
                lotEntry.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
                lotEntry.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
                lotEntry.SetAppThemeColor(Entry.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            }
            if (item.perishable == 1)
            {
                this.modalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                datePicker = new DatePicker() 
                {
                    
                };
                if (StringHelper.StringContainsText(noPoItem.expirydate))
                {
                    // Expiry dates are stored as "MM/dd/yyyy" text. Save writes the same format,
                    // so an edited line's date round-trips into the picker.
                    datePicker.Date = DateTime.ParseExact(noPoItem.expirydate, "MM/dd/yyyy", CultureInfo.CurrentCulture);
                }
                datePicker.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
                datePicker.SetAppThemeColor(DatePicker.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            }
            if (item.serialized == 1)
            {
                this.modalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

                serialBtn = new EnhancedButton()
                {
                    Text = string.Format(ZenStrings.ScanSerial, Lexicon.GetField("ITEMMASTER", "IMFSERIALNO")),
                    BackgroundColor = AppColors.SaveButtonBackground,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };

                

            }
            

            // Lot always takes row 4; the date follows it or takes row 4 when there is no lot
            // field.
            if (item.tracklot == 1 && item.perishable == 1)
            {
                modalGrid.Add(lotEntry, 0, 4);
                modalGrid.Add(datePicker, 0, 5);
            }
            else if (item.tracklot == 1)
            {
                modalGrid.Add(lotEntry, 0, 4);
            }
            else if (item.perishable == 1)
            {
                modalGrid.Add(datePicker, 0, 4);
            }
            if (serialBtn != null)
            {
                // The serial button goes in the last row added so far. That is row 4, 5 or 6,
                // depending on whether lot and date rows precede it.
                modalGrid.Add(serialBtn, 0, this.modalGrid.RowDefinitions.Count - 1);
            }
        }

        // Preloads serials already stored for this exact line (same item, UOM and ViewModelId)
        // into the staging list, newest first because each is inserted at index 0. Each entry's
        // remove command calls RemoveSerial. A freshly built line has a new ViewModelId, so
        // nothing is loaded for it.
        if (serialBtn != null) 
        {
            foreach (var itemWithSerials in serials)
            {
                if (itemWithSerials.imasterid == item.imasterid && 
                    itemWithSerials.tiedWithUom == noPoItem.delivereduom && 
                    itemWithSerials.tiedToViewModelId == noPoItem.ViewModelId) 
                {
                    SerialViewModel serialModel = new SerialViewModel(itemWithSerials.serialno, new Command<string>(s =>
                    {
                        RemoveSerial(s);
                    }));
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Serials.Insert(0, new SerialViewModelContainer(itemWithSerials.serialno, serialModel));
                    });
                    
                }
                
            }

            // Opens the serial scanner with the quantity currently typed, converted to double, and
            // the shared staging list. When it closes, the staging list is replaced by the panel's
            // list for HandleSerials to use.
            serialBtn.Clicked += (sender, e) =>
            {
                StackLayout serialPanelHolder = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                ReceiveNoPOSerialLayout serialPanel = new ReceiveNoPOSerialLayout(item.imasterid, Convert.ToDouble(deliverPicker.PickerEntry.Text), Serials, noPoItem.delivereduom);
                serialPanelHolder.Add(serialPanel);
                PopupElement serialPopup = new PopupElement(serialPanelHolder, true, true);
                serialPanel.CloseButton.Clicked += (serialSender, serialEvent) =>
                {
                    Serials = serialPanel.Serials;
                    serialPopup.ClosePopupElement();
                };
                Navigation.PushModalAsync(serialPopup);
            };
        }


        // The final star row takes the remaining height and holds the buttons for non-basic items.
        this.modalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});

        Grid buttonGrid = new Grid()
        {
            RowSpacing = 25,
            RowDefinitions =
                   {
                       new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)},
                       new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)},
                   },
            ColumnDefinitions =
                   {
                       new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                   },
        VerticalOptions = LayoutOptions.Fill,
        HorizontalOptions = LayoutOptions.Fill,
        Margin = new Thickness(0, 20, 0, 0)
        };
        // This button, despite its variable name, is the Cancel button.
        EnhancedButton fillQtyBtn = new EnhancedButton()
        {
            Text = ZenStrings.Cancel,
            BackgroundColor = AppColors.CancelButtonBackground,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };

        // Cancel closes the modal, discards any staged serials and clears the location selection
        // so the next modal does not inherit it.
        fillQtyBtn.Clicked += (sender, e) =>
        {
            Navigation.PopModalAsync();
            Serials.Clear();
            this.locationComboBox.DropDown.SelectedItem = null;
        };

        // wire main save btn
        EnhancedButton mainSaveBtn = new EnhancedButton()
        {
            Text = ZenStrings.Save,
            BackgroundColor = AppColors.SaveButtonBackground,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };
        // Save writes the quantity and target location into the line. Without specified put-away,
        // the source becomes the target too. It then looks for a line with the same item, UOM,
        // source, lot and expiry. On a match, the quantity is merged into it or the match is
        // removed when the quantity is 0. Without a match, a new line is added only for a positive
        // quantity.
        mainSaveBtn.Clicked += (saveSender, saveEvent) =>
        {
            Core.Views.Elements.DataLists.Cells.ComboBoxListData locationSelect = this.locationComboBox.DropDown.SelectedItem as Core.Views.Elements.DataLists.Cells.ComboBoxListData;

            // Same reference as noPoItem, so its quantity is the value just parsed.
            ReceivedNoPoItem newNoPoItemTemp = noPoItem;
            noPoItem.deliveredquantity = int.Parse(deliverPicker.PickerEntry.Text);
            noPoItem.invtargetlocationid = locationSelect.Id;
            if (App.LoggedInUser.specifyputaway != 1) 
            {
                noPoItem.invlocationid = noPoItem.invtargetlocationid;
            }
            string lotnumber = null;
            string date = null;
            if (lotEntry != null)
            {
                lotnumber = lotEntry.Text;
            }
            if (datePicker != null)
            {
                date = datePicker.Date.ToString("MM/dd/yyyy");
            }
            // Runs after the location update above, so the match uses the location chosen in this
            // modal.
            ReceivedNoPoItem existingItem = CheckItemInList(noPoItem, lotnumber, date);
            ReceiveNoPOViewModel existingViewItem = GetViewItem(existingItem);
            bool modalClosed = false;
            if (existingItem != null && existingViewItem != null)
            {
                existingItem.invtargetlocationid = locationSelect.Id;
                // Editing a line into the same key as a different line merges them: quantities
                // add, staged serials are appended to the survivor, and the edited line is
                // removed. RemoveItem pops the modal, so the pop below is skipped.
                if (isEdit && existingItem.ViewModelId != noPoItem.ViewModelId && noPoItem.deliveredquantity > 0)
                {
                    existingItem.deliveredquantity += noPoItem.deliveredquantity;
                    HandleSerials(existingItem, true);
                    RemoveItem(noPoItem.ViewModelId);
                    modalClosed = true;
                }
                else if (isEdit && existingItem.ViewModelId == noPoItem.ViewModelId && noPoItem.deliveredquantity > 0)
                {
                    existingItem.deliveredquantity = noPoItem.deliveredquantity;
                    HandleSerials(existingItem);
                }
                else if (!isEdit && newNoPoItemTemp.deliveredquantity > 0) 
                {
                    existingItem.deliveredquantity += newNoPoItemTemp.deliveredquantity;
                    HandleSerials(existingItem, true);
                }
                else
                {
                    // A quantity of 0 or less on a matched line removes that line. RemoveItem also
                    // closes the modal, hence the immediate return.
                    RemoveItem(existingItem.ViewModelId);
                    return;
                }
                existingItem.lotnumber = lotnumber;
                existingItem.expirydate = date;

                // An empty lot field marks the line as missing detail; otherwise the flag is
                // cleared.
                if (lotEntry != null && !StringHelper.StringContainsText(lotEntry.Text))
                {
                    existingViewItem.DetailMissing = true;
                }
                else
                {
                    existingViewItem.DetailMissing = false;
                }
                // Removing and reinserting at the same index makes the collection raise change
                // notifications, so the row redraws with the updated lot, date, location and
                // quantity.
                int index = this.model.ItemListView.IndexOf(existingViewItem);
                this.model.ItemListView.Remove(existingViewItem);
                existingViewItem.LotNumber = lotnumber;
                existingViewItem.DateString = date;
                existingViewItem.polocation = locationSelect.RowText;
                existingViewItem.LocationId = locationSelect.Id;
                existingViewItem.polqty = existingItem.deliveredquantity;
                this.model.ItemListView.Insert(index, existingViewItem);
            }
            else
            {
                // Saving a new key with quantity 0 adds nothing and just closes the modal.
                if (noPoItem.deliveredquantity > 0)
                {
                    noPoItem.lotnumber = lotnumber;
                    noPoItem.expirydate = date;
                    ReceiveNoPOViewModel newViewItem = new ReceiveNoPOViewModel(noPoItem);
                    if (lotEntry != null && !StringHelper.StringContainsText(lotEntry.Text))
                    {
                        newViewItem.DetailMissing = true;
                    }
                    this.model.ItemListView.Add(newViewItem);
                    this.model.ReceiveNoPoItems.Add(noPoItem);
                    
                    // Called after the view model is added so HandleSerials can find it and set
                    // DetailMissing.
                    HandleSerials(noPoItem);
                }
            }
            
            // Prevents a second PopModalAsync when RemoveItem already closed the modal.
            if (!modalClosed)
            {
                Navigation.PopModalAsync();
            }
            this.locationComboBox.DropDown.SelectedItem = null;
        };
        PopupElement popModal;
        // In edit mode a third 50-unit row is added, with Remove on top. Cancel and Save shift
        // down one row each.
        if (isEdit)
        {
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            EnhancedButton removeModalBtn = new EnhancedButton()
            {
                Text = ZenStrings.Remove,
                BackgroundColor = AppColors.ZenCharcoalGray,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            removeModalBtn.Clicked += (removeSender, removeEvent) =>
            {
                RemoveItem(noPoItem.ViewModelId);
            };
            buttonGrid.Add(removeModalBtn, 0, 0);
        }
        buttonGrid.Add(fillQtyBtn, 0, isEdit ? 1 : 0);
        buttonGrid.Add(mainSaveBtn, 0, isEdit ? 2 : 1);

        this.modalGrid.Add(skuGrid, 0, 0);
        this.modalGrid.Add(locationComboBox, 0, 1);
        this.modalGrid.Add(orangeLineSeparator, 0, 2);
        this.modalGrid.Add(deliverPicker, 0, 3);
        // Basic items have no optional rows, so the button grid takes row 4, which is the star
        // row. Other items put it in the last row, also the star row.
        this.modalGrid.Add(buttonGrid, 0, isBasicItem ? 4 : this.modalGrid.RowDefinitions.Count - 1);

        popModal = new PopupElement(new ScrollView()
        {
            Content = this.modalGrid
        }, true, true);
        await Navigation.PushModalAsync(popModal);
        
        
    }

    /// <summary>
    /// Deletes everything tied to one ViewModelId: its serials, its data line and its view model.
    /// ItemListView is then replaced with a copied collection so the bound list re-reads its
    /// source. SingleOrDefault expects at most one view model per id. The location selection is
    /// cleared and the open modal is popped.
    /// </summary>
    private void RemoveItem(int viewModelId)
    {
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;
        this.model.ReceiveNoPoSerials.RemoveAll(s => s.tiedToViewModelId == viewModelId);
        this.model.ReceiveNoPoItems.RemoveAll(item => item.ViewModelId == viewModelId);
        this.model.ItemListView.Remove(this.model.ItemListView.SingleOrDefault(vm => vm.ViewModelId == viewModelId));

        ObservableCollection<ReceiveNoPOViewModel> itemList = new ObservableCollection<ReceiveNoPOViewModel>();
        foreach (var vm in this.model.ItemListView)
        {
            itemList.Add(vm);
        }
        this.model.ItemListView = itemList;
        this.locationComboBox.DropDown.SelectedItem = null;
        Navigation.PopModalAsync();
    }

    /// <summary>
    /// Moves staged serials into the model for a serialized line; other items return immediately.
    /// With fromDifferentItem false, serials already tied to the line are replaced; with true, the
    /// staged ones are appended. Each record takes the line's item, source location, UOM and
    /// ViewModelId, the receipt's PO number or "", and receipt id 0. Afterwards DetailMissing is
    /// false only if the serial count equals polqty: 3 units with 2 serials stay flagged.
    /// </summary>
    private void HandleSerials(ReceivedNoPoItem item, bool fromDifferentItem = false)
    {
        if (ItemMasterDataAccess.GetItemMasterById(item.imasterid).serialized != 1)
        {
            return;
        }
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;

        if (!fromDifferentItem && this.model.ReceiveNoPoSerials.FindAll(s => s.tiedToViewModelId == item.ViewModelId).Count > 0)
        {
            this.model.ReceiveNoPoSerials.RemoveAll(s => s.tiedToViewModelId == item.ViewModelId);
        }

        foreach (var vm in this.Serials)
        {
            ReceivedNoPoSerial serial = new ReceivedNoPoSerial();
            serial.imasterid = item.imasterid;
            serial.invlocationid = item.invlocationid;
            serial.ponumber = this.model.Receipt != null ? this.model.Receipt.ponumber : "";
            serial.receiptid = 0;
            serial.serialno = vm.SN;
            serial.tiedWithUom = item.delivereduom;
            serial.tiedToViewModelId = item.ViewModelId;

            this.model.ReceiveNoPoSerials.Add(serial);
        }
        // Clearing the staging list keeps these serials from being copied again by the next
        // modal's save.
        Serials.Clear();
        ReceiveNoPOViewModel viewModelItem = GetViewItem(item);
        if (viewModelItem != null)
        {
            if (this.model.ReceiveNoPoSerials.FindAll(s => s.tiedToViewModelId == viewModelItem.ViewModelId).Count == viewModelItem.polqty)
            {
                viewModelItem.DetailMissing = false;
            }
            else
            {
                viewModelItem.DetailMissing = true;
            }
        }
        
    }

    /// <summary>
    /// Removes the first staged serial with the given number; duplicates beyond the first stay. A
    /// successful removal broadcasts "updateSerials" so any registered recipient can refresh.
    /// </summary>
    private void RemoveSerial(string serialNo)
    {
        SerialViewModelContainer containerToRemove = null;
        foreach (SerialViewModelContainer container in Serials)
        {
            if (container.SVM.SerialNumber == serialNo)
            {
                containerToRemove = container;
                break;
            }
        }

        if (containerToRemove != null)
        {
            // Remove the serial from the list
            bool removed = this.Serials.Remove(containerToRemove);
            if (removed)
            {
                WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("updateSerials")));
            }
        }
    }
    

    /// <summary>
    /// The list shows the model's ItemListView through ReceiveNoPODataListCell rows of height 150.
    /// Tapping a row opens it for editing.
    /// </summary>
    private void InitList()
    {
        this.itemList = new ListView()
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            ItemTemplate = new DataTemplate(typeof(ReceiveNoPODataListCell))
        };
        this.itemList.SetBinding(ListView.ItemsSourceProperty, "Model.ItemListView");
        this.itemList.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
        this.itemList.RowHeight = 150;
        this.itemList.ItemSelected += ItemList_ItemSelected;
    }
    /// <summary>
    /// Opens the tapped line in edit mode by finding its data line through ViewModelId and
    /// reloading its item master. Clearing the selection lets the same row be tapped again. The
    /// null selection this raises is ignored by the check below.
    /// </summary>
    private void ItemList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        ReceiveNoPOViewModel viewModel = e.SelectedItem as ReceiveNoPOViewModel;
        ReceiveWOPOCarouselObject carouselObject = this.BindingContext as ReceiveWOPOCarouselObject;
        this.model = carouselObject.Model;
        if (viewModel != null)
        {
            ReceivedNoPoItem item = this.model.ReceiveNoPoItems.Find(i => i.ViewModelId == viewModel.ViewModelId);
            Core.Data.ItemMaster iMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
            DetailModal(iMaster, item, true);
        }
        this.itemList.SelectedItem = null;
    }

    /// <summary>
    /// Has an event-handler signature. It refetches the item entries on the dispatcher the same way
    /// the Loaded handler does.
    /// </summary>
    private async void ReloadItems(object sender, EventArgs e)
    {
        await this.Dispatcher.DispatchAsync(() =>
        {
            this.itemComboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(false);
            this.itemComboBox.SetFinalData();
        });
    }
}
