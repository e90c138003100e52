using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Maui.Graphics;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.TelriLia;
using CommunityToolkit.Mvvm.Messaging;
using Core.Views.Elements.DataLists.Cells;
using Core.Views;
using Core.Views.Elements;
using Core.Data;
using Microsoft.Maui.ApplicationModel;
using Core.Rest;
using Microsoft.Maui.Controls.Shapes;
using Rectangle = Microsoft.Maui.Controls.Shapes.Rectangle;

namespace Core.Templates.MoveInventory;

/// <summary>
/// Template that displays a combo box for selecting a location and a grid that displays a summary of the items that will be moved to the destination.
/// </summary>
public class ConfirmTemplate : Grid
{

    /// <summary>
    /// Textblock label that is at the top of the template view.
    /// </summary>
    ZenGridLabel toConfirmLabel;

    /// <summary>
    /// Textblock displaying the text for the location you are moving from.
    /// </summary>
    ZenGridLabel originLabel;

    /// <summary>
    /// List of ComboBoxListData objects.
    /// </summary>
    List<ComboBoxListData> data;

    /// <summary>
    /// Combo box of the combobox we are going to be selecting a location from.
    /// </summary>
    ComboBox<ComboBoxListData> locationComboBox;

    /// <summary>
    /// List of invLocation objects.
    /// </summary>
    List<InvLocation> invLocations;

    /// <summary>
    /// Model holding the items and destinations of the move.
    /// </summary>
    MoveInventoryModel model;

    /// <summary>
    /// Collection view to display the summary of the items that will be moved to the destination.
    /// </summary>
    CollectionView confirmCollection;

    /// <summary>
    /// Button used to submit your selected locations and move the items to your selected destination.
    /// </summary>
    EnhancedButton confirmationButton;


    /// <summary>
    /// Instantiates the ConfirmTemplate class.
    /// </summary>
    public ConfirmTemplate()
    {

        // Setup starting values for the grid for this class.
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        RowSpacing = 10;
        Padding = 10;

        RowDefinitions =
        [
            new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) }, // "To Confirm" Label
            new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }, // "Origin" Label
            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, // Combo Box
            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, // Collection
            new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) } // Confirm Button
        ];

        Setup();

        this.Add(toConfirmLabel, 0, 0);
        this.Add(originLabel, 0, 1);
        this.Add(locationComboBox, 0, 2);
        this.Add(confirmCollection, 0, 3);
        this.Add(confirmationButton, 0, 4);

        WeakReferenceMessenger.Default.Register<ComplexMessage<ZenObservableCollection<InvItemsRestObject>>>(this, (r1, m1) =>
        {

            if (m1.Message == "UpdateConfirmListForEasyMove")
            {
                try
                {
                    List<InvItemsRestObject> items = m1.Data.ToList().FindAll(item => item.moveItemObj is not null && item.moveItemObj.quantity > 0);

                    if (model is not null && model.destinations.Any())
                    {
                        model.destinations.FirstOrDefault()!.restInvItems.Clear();
                        model.destinations.FirstOrDefault()!.restInvItems = model.inventoryItems.ToList().FindAll(item => item.moveItemObj != null && item.moveItemObj.quantity > 0);
                    }

                    confirmCollection.ItemsSource = items;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
            }
        });

        WeakReferenceMessenger.Default.Register<ComplexMessage<int>>(this, (r1, m1) =>
        {
            if (m1.Message == "RemoveSelectedLocation")
            {
                ComboBoxListData? locToRemove = data.Find(loc => loc.Id == m1.Data);
                if (locToRemove is not null)
                {
                    data.Remove(locToRemove);
                    originLabel.Text = $"{ZenStrings.Origin} {locToRemove.RowText}";
                    locationComboBox.DropDown.ItemsSource = data;
                    locationComboBox.DropDown.HeightRequest = data.Count < 3
                    ? locationComboBox.DropDown.RowHeight * data.Count
                    : locationComboBox.DropDown.RowHeight * 3;
                }
            }

            if (m1.Message == "clearConfirmData")
            {
                confirmCollection.ItemsSource = new ZenObservableCollection<InvItemsRestObject>();
                confirmationButton.IsEnabled = false;
                locationComboBox.DropDown.SelectedItem = null;

                if (model is not null)
                {
                    model.destinations.Clear();
                }
            }
        });

        WeakReferenceMessenger.Default.Register<SimpleMessage>(this, (r1, m1) =>
        {
            if (m1.Message == "WarehouseChanged" && locationComboBox is not null)
            {
                // Clear the selected item in the drop down to avoid an invalid selection
                locationComboBox.DropDown.SelectedItem = null;
                SetupComboBox(true);
            }
        });
    }

    /// <summary>
    /// Sets up the elements of the ConfirmTemplate class to be ready to be displayed to the user.
    /// </summary>
    public void Setup()
    {
        // If the the grid has already been setup, return the method.
        if (toConfirmLabel is not null)
        {
            return;
        }

        SetupLabels();
        SetupComboBox();
        SetupCollection();
        SetupConfirmationButton();

    }

    /// <summary>
    /// SetupLabels initializes the label for the canvas
    /// </summary>
    public void SetupLabels()
    {
        toConfirmLabel = new ZenGridLabel
        {
            Text = ZenStrings.ToCompleteInvMove,
            HorizontalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
            FontSize = 20,
            Padding = 5
        };
        toConfirmLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        originLabel = new ZenGridLabel
        {
            Text = "",
            HorizontalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
            FontSize = 20,
            Padding = 5
        };
        originLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
    }

    /// <summary>
    /// Sets up the combo box.
    /// </summary>
    public void SetupComboBox(bool updateItems = false)
    {
        // Grab all the locations for this warehouse.
        invLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

        // Create our data for the combobox.
        data = [];

        foreach (InvLocation invLocation in invLocations)
        {
            data.Add(new ComboBoxListData()
            {
                Id = invLocation.ilid,
                RowText = invLocation.ilname!
            });
        }

        if (updateItems)
        {
            locationComboBox.DropDown.ItemsSource = data;
            locationComboBox.SearchBar.Placeholder = ZenStrings.ScanOrSearchLocation;
            return;
        }

        // Add the ComboBoxActions.
        ComboBoxActions comboBoxActions = new()
        {
            TextChanged = SearchView_TextChanged,
            SearchLostFocus = SearchView_TextChanged,
            SearchGainedFocus = SearchView_GainedFocus,
            ItemSelected = LocationPicker_ItemTapped
        };

        // Create the combobox.
        locationComboBox = new(data, comboBoxActions);
    }

    /// <summary>
    /// The event handler for when the user taps on the search bar.
    /// </summary>
    /// <param name="sender"> The ZenSearchEntry that gained focus.</param>
    /// <param name="e"> The EventArgs of that focus event. </param>
    private void SearchView_GainedFocus(object? sender, EventArgs e)
    {
        locationComboBox.DropDown.IsVisible = true;

        if (locationComboBox.DropDown.SelectedItem is not null)
        {
            locationComboBox.DropDown.ScrollTo(locationComboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
        }

        ZenSearchEntry sender1 = (ZenSearchEntry)sender!;

        if (String.IsNullOrEmpty(sender1.Text) || string.IsNullOrWhiteSpace(sender1.Text))
        {
            sender1.Placeholder = ZenStrings.ScanOrSearchLocation;
        }
    }

    /// <summary>
    /// The event handler for when the text changes in the search bar.
    /// </summary>
    /// <param name="sender"> The ZenSearchEntry whose text was changed.</param>
    /// <param name="e"> The EventArgs of that text change event. </param>
    private void SearchView_TextChanged(object? sender, EventArgs e)
    {
        ZenSearchEntry bar = (ZenSearchEntry)sender!;
        locationComboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

        if (string.IsNullOrWhiteSpace(bar.Text))
        {
            locationComboBox.DropDown.ItemsSource = data;
            locationComboBox.DropDown.HeightRequest = data.Count < 3
            ? locationComboBox.DropDown.RowHeight * data.Count
            : locationComboBox.DropDown.RowHeight * 3;

            ComboBoxListData item = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;
            if (item is not null)
            {
                bar.Placeholder = $"{ZenStrings.Location} {item.RowText}";
            }
        }
        else
        {
            // Location scan code
            if (bar.Text.StartsWith("LOC+"))
            {
                string substring = bar.Text.Substring(4, bar.Text.Length - 4);
                try
                {
                    InvLocation invL = LocationDataAccess.GetInvLocation(Convert.ToInt32(substring));
                    bar.Text = invL.ilname;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                if (bar.IsFocused)
                {

                    List<ComboBoxListData> itemList;
                    // If user types the start of the scan prefix, show all locations containing that text
                    if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
                    {
                        itemList = data.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                        if (itemList.Count == 0)
                        {
                            locationComboBox.DropDown.IsVisible = false;
                        }
                        else
                        {
                            locationComboBox.DropDown.ItemsSource = itemList;
                        }
                    }
                    else
                    {
                        itemList = data.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                        locationComboBox.DropDown.ItemsSource = itemList;
                    }
                    locationComboBox.DropDown.HeightRequest = itemList.Count < 3
                    ? locationComboBox.DropDown.RowHeight * itemList.Count
                    : locationComboBox.DropDown.RowHeight * 3;

                }
                else
                {
                    if (data.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower())) is ComboBoxListData locationFound)
                    {
                        foreach (ComboBoxListData loc in data)
                        {
                            if (loc == locationFound)
                            {
                                locationComboBox.DropDown.SelectedItem = loc;
                                loc.BackgroundColor = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.ZenBlueGray;
                                bar.Text = string.Empty;
                                bar.Placeholder = $"{ZenStrings.Location} {loc.RowText}";
                            }
                            else
                            {
                                loc.BackgroundColor = this.BackgroundColor;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The event handler for when a user chooses an item from the dropdown.
    /// </summary>
    /// <param name="sender"> The drop down that raised the event.</param>
    /// <param name="e"> The EventArgs of that selection event. </param>
    private void LocationPicker_ItemTapped(object? sender, EventArgs e)
    {
        MoveInventoryCarouselObject modelObj = (MoveInventoryCarouselObject)BindingContext;
        model = modelObj.Model;

        try
        {
            ComboBoxListData item = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;

            locationComboBox.SearchBar.Placeholder = $"{ZenStrings.Location} {item.RowText}";

            locationComboBox.SearchBar.Text = string.Empty;

            model.destinations.Clear();

            MoveInventoryDestination newDestination = new(item.Id, item.RowText);

            newDestination.restInvItems = model.inventoryItems.ToList().FindAll(item => item.moveItemObj != null && item.moveItemObj.quantity > 0);

            model.destinations.Add(newDestination);

            if (!confirmationButton.IsEnabled)
            {
                confirmationButton.IsEnabled = true;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                locationComboBox.SearchBar.Unfocus();
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sets up the collection view.
    /// </summary>
    private void SetupCollection()
    {
        ZenGrid header = new(false);
        header.AddRow(50, GridUnitType.Absolute);
        header.AddColumn(1, GridUnitType.Star);
        header.AddColumn(1, GridUnitType.Star);
        header.BackgroundColor = AppColors.ZenCharcoalGray;
        header.Padding = 5;

        ItemCardLabel skuLabel = new()
        {
            FontAttributes = FontAttributes.Bold,
            Text = Lexicon.GetField("ITEMMASTER", "IMFSKU").ToUpper(),
        };
        skuLabel.TextColor = Colors.White;
        skuLabel.BackgroundColor = AppColors.ZenCharcoalGray;

        ItemCardLabel qtyLabel = new()
        {
            FontAttributes = FontAttributes.Bold,
            Text = ZenStrings.QTY.ToUpper(),
        };
        qtyLabel.TextColor = Colors.White;
        qtyLabel.BackgroundColor = AppColors.ZenCharcoalGray;

        header.Add(skuLabel, 0, 0);
        header.Add(qtyLabel, 1, 0);

        confirmCollection = new()
        {
            Header = header,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                ItemSpacing = 10
            },
            ItemTemplate = new DataTemplate(() =>
            {
                //Define a Grid element as a single table
                var grid = new ZenGrid(false);
                grid.AddRow(50, GridUnitType.Absolute);
                grid.AddColumn(1, GridUnitType.Star);
                grid.AddColumn(1, GridUnitType.Star);

                ItemCardLabel skuLabel = new ItemCardLabel();
                skuLabel.Padding = 5;
                skuLabel.SetBinding(ItemCardLabel.TextProperty, "sku");

                ItemCardLabel qtyLabel = new ItemCardLabel();
                qtyLabel.SetBinding(ItemCardLabel.TextProperty, "moveItemObj.quantity");

                Rectangle missingDetailsRect = new()
                {
                    Fill = Colors.Red,
                    Opacity = 0.25,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };

                missingDetailsRect.SetBinding(VisualElement.IsVisibleProperty, "moveItemObj.detailMissing");

                grid.Add(skuLabel, 0, 0);
                grid.Add(qtyLabel, 1, 0);

                grid.AddWithSpan(missingDetailsRect, 0, 0, 1, 2);

                return grid;

            })
        };

        confirmCollection.ItemsSource = new ZenObservableCollection<InvItemsRestObject>();
    }

    /// <summary>
    /// Sets up the confirmation button.
    /// </summary>
    void SetupConfirmationButton()
    {
        confirmationButton = new EnhancedButton()
        {
            TextColor = Colors.White,
            BackgroundColor = AppColors.ZenBlueGray,
            Text = ZenStrings.ConfirmItems,
            IsEnabled = false
        };

        confirmationButton.Clicked += ConfirmationButton_Clicked;
    }

    private bool checkEachDestinationHasItems()
    {
        foreach (MoveInventoryDestination dest in model.destinations)
        {
            if (dest.items.Count == 0)
            {
                return false;
            }
        }

        return true;
    }

    private async void ConfirmationButton_Clicked(object? sender, EventArgs e)
    {
        var missingItemDetails = new List<MoveInventoryItem>();

        foreach (MoveInventoryDestination destination in model.destinations)
        {
            missingItemDetails.AddRange(destination.items.FindAll(item => item.detailMissing == true));
        }

        if (!checkEachDestinationHasItems())
        {
            ZenAlert alert = new ZenAlert(ZenStrings.RequiredDetailMissing, String.Format(ZenStrings.DestinationMissingInventoryStock, model.destinations.First().locationName), ZenStrings.Ok, "");
            await alert.DisplayZenAlert();
            return;
        }

        if (missingItemDetails.Count > 0)
        {
            ZenAlert alert = new ZenAlert(ZenStrings.RequiredDetailMissing, ZenStrings.HighlightedItem, ZenStrings.Ok, "");
            await alert.DisplayZenAlert();
            return;
        };

        _ = Dispatcher.Dispatch(async () => await Navigation.PopAsync());

        try
        {
            await Task.Run(async () => await RestManager.MoveInventoryAsync(model));
        }
        catch (OfflineException)
        {
            await new ZenAlert(ZenStrings.OfflineCurrentPageToRootHeader, ZenStrings.OfflineCurrentPageToRootBody, ZenStrings.Ok, "").DisplayZenAlert();
        }
        catch (Exception)
        {
            await new ZenAlert(ZenStrings.Error, ZenStrings.ConnectionError, ZenStrings.Ok, "").DisplayZenAlert();
        }
    }
}
