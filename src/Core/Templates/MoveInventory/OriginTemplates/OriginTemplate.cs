/*
 * Builds a two-row grid with a prompt label above a searchable combo box listing the locations of
 * the logged-in user's warehouse. Search bar events filter that list, turn "LOC+" codes into
 * location names and show the current choice in the placeholder. Picking a location stores its id
 * and name in the model from the BindingContext, then loads that location's inventory on a
 * background task between runIndicator and endIndicator messages. A WarehouseChanged message
 * clears the selection and the confirm data, then reloads the list into the same combo box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Rest;
using Core.Views;
using Core.Views.Elements.DataLists.Cells;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Core.Templates.MoveInventory
{
    /// <summary>
    /// The first screen of the move inventory process. 
    /// Allows the user to select locations to move inventory from.
    /// </summary>
    public class OriginTemplate : Grid
    {
        private ZenGridLabel toBeginLabel;

        /// <summary>
        /// Searched by SearchView_TextChanged for a case-insensitive exact name match once the
        /// search bar is no longer focused.
        /// </summary>
        private List<ComboBoxListData> data = new();

        private ImprovedComboBox<ComboBoxListData> locationComboBox;

        /// <summary>
        /// Reloaded on every SetupComboBox call, so it always reflects the warehouse at the time of
        /// the last call.
        /// </summary>
        private List<InvLocation> invLocations;
        /// <summary>
        /// Replaced from the BindingContext on each selection; null until the first item is picked.
        /// </summary>
        private MoveInventoryModel model;

        public OriginTemplate()
        {
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            RowSpacing = 10;
            Padding = 10;

            // Row 0 has a fixed height of 80 for the label, and row 1 takes all remaining height
            // for the combo box and its drop-down.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(80) },
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
            };

            // Setup creates toBeginLabel and locationComboBox, so it must run before the Add calls
            // below or they would add null children.
            Setup();

            Add(toBeginLabel, 0, 0);
            Add(locationComboBox, 0, 1);

            // When the warehouse changes, the confirm data and the selection are cleared and the
            // list is rebuilt with updateItems true. That reuses the combo box already in the
            // grid; false would build a new one that is never added.
            WeakReferenceMessenger.Default.Register<SimpleMessage>(this, (r, m) =>
            {
                if (m.Message == "WarehouseChanged")
                {
                    WeakReferenceMessenger.Default.Send(new ComplexMessage<int>("clearConfirmData", 0));
                    locationComboBox.DropDown.SelectedItem = null;
                    SetupComboBox(true);
                }
            });
        }

        /// <summary>
        /// Main setup for the page.
        /// </summary>
        public void Setup()
        {
            SetupLabels();
            SetupComboBox();
        }

        /// <summary>
        /// Setup the aesthetics of the page's labels.
        /// </summary>
        public void SetupLabels()
        {
            toBeginLabel = new ZenGridLabel
            {
                Text = TelriLia.ZenStrings.ToBeginInvMove,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 20
            };
            toBeginLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        }

        /// <summary>
        /// Setup the location combobox
        /// </summary>
        public void SetupComboBox(bool updateItems = false)
        {
            // Reads App.LoggedInUser.whid on every call, so a rebuild after a warehouse change
            // lists the new warehouse's locations.
            invLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

            // The true branch needs locationComboBox to exist already and only refills its items.
            // The false branch creates the box and wires its handlers.
            if (updateItems)
            {
                locationComboBox.ListItems.Clear();
                foreach (InvLocation loc in invLocations)
                {
                    ComboBoxListData item = new ComboBoxListData
                    {
                        Id = loc.ilid,
                        RowText = loc.ilname
                    };
                    locationComboBox.ListItems.Add(item);
                }

                locationComboBox.SetFinalData();
            }
            else
            {
                ComboBoxActions actions = new()
                {
                    TextChanged = SearchView_TextChanged,
                    SearchLostFocus = SearchView_TextChanged,
                    SearchGainedFocus = SearchView_GainedFocus,
                    ItemSelected = LocationPicker_ItemTapped
                };

                locationComboBox = new ImprovedComboBox<ComboBoxListData>(actions, true);

                foreach (InvLocation loc in invLocations)
                {
                    ComboBoxListData item = new ComboBoxListData
                    {
                        Id = loc.ilid,
                        RowText = loc.ilname
                    };
                    locationComboBox.ListItems.Add(item);
                }

                locationComboBox.SetFinalData();
            }

            locationComboBox.SearchBar.Placeholder = TelriLia.ZenStrings.ScanOrSearchLocation;
        }

        private void SearchView_GainedFocus(object sender, EventArgs e)
        {
            // Shows the drop-down on the main thread, then scrolls to any current selection so the
            // chosen location is visible.
            MainThread.BeginInvokeOnMainThread(() => { locationComboBox.DropDown.IsVisible = true; });

            if (locationComboBox.DropDown.SelectedItem != null)
            {
                locationComboBox.DropDown.ScrollTo(locationComboBox.DropDown.SelectedItem,
                    ScrollToPosition.MakeVisible, true);
            }


            ZenSearchEntry bar = (ZenSearchEntry)sender;

            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
            {
                bar.Placeholder = TelriLia.ZenStrings.ScanOrSearchLocation;
            }

            MainThread.BeginInvokeOnMainThread(() => { bar.Focus(); });
        }

        private void SearchView_TextChanged(object sender, EventArgs e)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;

            // The drop-down stays visible only while the bar has focus.
            locationComboBox.DropDown.IsVisible = bar.IsFocused;

            // Blank text restores the full list. If an item is selected, its name goes into the
            // placeholder and the method returns.
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                locationComboBox.ListItems = locationComboBox.AllData;

                if (locationComboBox.DropDown.SelectedItem is ComboBoxListData c)
                {
                    bar.Placeholder = $"{TelriLia.ZenStrings.Location} {c.RowText}";
                    return;
                }
            }
            else if (bar.Text.StartsWith("LOC+"))
            {
                // Drops the four-character prefix, so "LOC+42" gives "42", which Convert.ToInt32
                // turns into location id 42. A non-numeric tag throws, and the catch leaves the
                // text unchanged.
                string tagId = bar.Text.Substring(4, bar.Text.Length - 4);

                try
                {
                    InvLocation loc = LocationDataAccess.GetInvLocation(Convert.ToInt32(tagId));

                    bar.Text = loc.ilname;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                if (bar.IsFocused)
                {
                    // While focused, the list shows entries whose name contains the typed text,
                    // ignoring case. For example, "a1" matches "Aisle A1".
                    ZenObservableCollection<ComboBoxListData> filteredItems;
                    if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
                    {
                        filteredItems = locationComboBox.AllData.FindAll(loc =>
                            loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    }
                    else
                    {
                        filteredItems = locationComboBox.AllData.FindAll(loc =>
                            loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    }

                    locationComboBox.ListItems = filteredItems;

                    return;
                }

                // Without focus, only an exact case-insensitive name match selects an entry. The
                // match is highlighted, its name moves into the placeholder and the text is
                // cleared, while every other entry gets the grid's background color.
                ComboBoxListData data = this.data.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower()));
                if (data != null)
                {
                    foreach (ComboBoxListData t in this.data)
                    {
                        if (t == data)
                        {
                            locationComboBox.DropDown.SelectedItem = t;
                            // The highlight color depends on the App.QuaralixMode flag.
                            t.BackgroundColor = App.QuaralixMode
                                ? AppColors.QuaralixBlue
                                : AppColors.ZenBlueGray;
                            bar.Text = string.Empty;
                            bar.Placeholder = $"{TelriLia.ZenStrings.Location} {t.RowText}";
                        }
                        else
                        {
                            t.BackgroundColor = BackgroundColor;
                        }
                    }
                }
            }
        }

        private async void LocationPicker_ItemTapped(object sender, EventArgs e)
        {
            // Get BindingContext object from page.
            MoveInventoryCarouselObject boundObject = (MoveInventoryCarouselObject)BindingContext;

            model = boundObject.Model;

            try
            {
                // Get the item that was selected.
                if (locationComboBox.DropDown.SelectedItem is ComboBoxListData selectedItem)
                {
                    locationComboBox.SearchBar.Placeholder =
                        $"{TelriLia.ZenStrings.Location} {selectedItem.RowText}";
                    locationComboBox.SearchBar.Text = string.Empty;
                    // Origin id and name are written to the model before the inventory fetch, and
                    // the fetch reads originLocationId back from the model.
                    model.originLocationId = selectedItem.Id;
                    model.originLocationName = selectedItem.RowText;

                    // Sends runIndicator before the load. endIndicator is sent inside the task on
                    // success, or by the catch block when the awaited task throws, so it is sent
                    // in both cases.
                    WeakReferenceMessenger.Default.Send(new SimpleMessage("runIndicator"));

                    await Task.Run(async () =>
                    {
                        // Both collections are emptied before the request, so the previous
                        // location's items are not kept while the new ones load.
                        model.filteredInventoryItems = new ZenObservableCollection<InvItemsRestObject>();
                        model.inventoryItems = new ZenObservableCollection<InvItemsRestObject>();

                        List<InvItemsRestObject> items = await RestManager.GetInventoryForWarehouseLocationId(model.originLocationId);

                        model.filteredInventoryItems = new(items);
                        model.inventoryItems = new(items);

                        WeakReferenceMessenger.Default.Send(new SimpleMessage("endIndicator"));

                    }).ConfigureAwait(false);

                    MainThread.BeginInvokeOnMainThread(() => { locationComboBox.SearchBar.Unfocus(); });

                    // Sent only after the new location's inventory has loaded.
                    WeakReferenceMessenger.Default.Send(new ComplexMessage<int>("clearConfirmData", 0));
                }
            }
            catch (Exception)
            {
                WeakReferenceMessenger.Default.Send(new SimpleMessage("endIndicator"));
            }
        }
    }
}
