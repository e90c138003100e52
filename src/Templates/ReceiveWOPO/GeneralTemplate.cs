/*
 * Builds a themed card with a three-row form: a receipt number entry, a supplier picker and, for
 * some users, a searchable goods-in location combo box. Typing a receipt number or picking a
 * supplier writes into the Model of the ReceiveWOPOCarouselObject held in BindingContext. A
 * location is chosen from a list, a search, an exact name or a scanned "LOC+" code, and the chosen
 * location is broadcast as a "ReceiveWOPOUpdateGeneralLocation" message. Setup must create every
 * control before InitGrids places them, and contentGrid must exist before Setup runs. The card
 * also listens for "ForceUnfocus" and "ShowSupplierPicker" messages.
 */
using CommunityToolkit.Mvvm.Messaging;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Views;
using Core.Views.Elements.DataLists.Cells;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Core.TelriLia;
using Microsoft.Maui.ApplicationModel;

namespace Core.Templates.ReceiveWOPO
{
    public class GeneralTemplate : Frame
    {
        Grid receiptGrid;
        Grid supplierGrid;
        Grid contentGrid;

        Label receiptLabel;
        Label supplierLabel;

        Entry receiptEntry;
        Picker supplierPicker;

        ComboBox<ComboBoxListData> locationComboBox;

        List<ComboBoxListData> comboBoxData;

        /// <summary>
        /// Not set at construction; each input handler reloads it from BindingContext before
        /// writing to it.
        /// </summary>
        ReceiveWOPOModel model;

        public GeneralTemplate()
        {
            // Rows 0 and 1 hold the receipt and supplier rows at 50 units each; the star row takes
            // the location combo box, which is only added for users with specifyputaway set to 1.
            contentGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) },
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 50,
            };

            this.SetAppThemeColor(Frame.BorderColorProperty, AppColors.ZenCharcoalGray, AppColors.CancelButtonBackground);
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            this.CornerRadius = 10;
            this.Margin = -10;
            this.HasShadow = true;

            ScrollView scrollView = new ScrollView()
            {
                Content = contentGrid,
            };

            scrollView.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Runs after contentGrid exists because InitGrids adds the sub-grids and combo box
            // into it.
            Setup();

            Content = scrollView;

            // Each message's UI work is queued with MainThread.BeginInvokeOnMainThread, so senders
            // need not be on the UI thread.
            WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r, m) =>
            {
                if (m.Value.Message == "ForceUnfocus")
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        supplierPicker.Unfocus();
                        receiptEntry.Unfocus();
                        locationComboBox.Unfocus();
                    });
                else if (m.Value.Message == "ShowSupplierPicker")
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // If the picker already has focus, it is unfocused first so that the Focus
                        // call below takes effect again.
                        if (supplierPicker.IsFocused)
                            supplierPicker.Unfocus();
                        supplierPicker.Focus();
                    });
                    return;
                }
            });
        }

        private void Setup()
        {
            InitLabels();
            InitEntries();
            InitPicker();
            InitComboBox();
            InitGrids();
        }

        private void InitLabels()
        {
            receiptLabel = new Label()
            {
                Text = ZenStrings.ReceiptNo
            };
            receiptLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            receiptLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            receiptLabel.VerticalTextAlignment = TextAlignment.Center;

            supplierLabel = new Label()
            {
                Text = $"{Lexicon.GetConcept("SUPPLIER")}:"
            };
            supplierLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            supplierLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            supplierLabel.VerticalTextAlignment = TextAlignment.Center;
        }

        private void InitEntries()
        {
            receiptEntry = new Entry()
            {
                Placeholder = ZenStrings.ReceiptNo
            };

            receiptEntry.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            receiptEntry.SetAppThemeColor(Entry.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            receiptEntry.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
            receiptEntry.TextChanged += ReceiptEntry_TextChanged;
        }

        private void InitPicker()
        {
            // The supplier list comes from the logged-in user's restrictsuppliers flag and userid,
            // and is loaded once at construction.
            List<Supplier> suppliers = SupplierDataAccess.GetSuppliers(App.LoggedInUser.restrictsuppliers, App.LoggedInUser.userid);

            supplierPicker = new Picker();
            supplierPicker.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            supplierPicker.SetAppThemeColor(Picker.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            supplierPicker.ItemsSource = suppliers;
            // The binding path is a string, so it must match the Supplier property name exactly
            // for items to show a label.
            supplierPicker.ItemDisplayBinding = new Binding("suppliername");
            supplierPicker.SelectedIndexChanged += SupplierPicker_SelectedIndexChanged;
        }

        private void SupplierPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // BindingContext must be a ReceiveWOPOCarouselObject by the time the user interacts;
            // otherwise the cast or the Model access throws.
            ReceiveWOPOCarouselObject view = (ReceiveWOPOCarouselObject)BindingContext;
            model = view.Model;

            int selectedIndex = ((Picker)sender).SelectedIndex;
            Supplier selectedItem = null;

            // SelectedIndex -1 means nothing is selected; the model is then left as it was, so
            // clearing the picker never clears model.Supplier.
            if (selectedIndex != -1)
            {
                selectedItem = (Supplier)supplierPicker.ItemsSource[selectedIndex];
                // Only a change of supplierid updates the model and sends "updateTitle";
                // re-selecting the same supplier sends nothing.
                if (model.Supplier == null || model.Supplier.supplierid != selectedItem.supplierid)
                {
                    model.Supplier = selectedItem;
                    WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("updateTitle")));
                }
            }
        }

        private void ReceiptEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReceiveWOPOCarouselObject view = (ReceiveWOPOCarouselObject)BindingContext;
            model = view.Model;
            // Each keystroke replaces the whole Receipt with a new object carrying only ponumber,
            // so any other fields on the previous Receipt are dropped.
            model.Receipt = new Receipt()
            {
                ponumber = receiptEntry.Text
            };
        }

        private void InitComboBox()
        {
            List<InvLocation> locations = LocationDataAccess.GetGoodsInLocationsForWarehouse(App.LoggedInUser.whid);
            comboBoxData = new List<ComboBoxListData>();
            ComboBoxListData defaultLoc = default;
            foreach (InvLocation location in locations)
            {
                ComboBoxListData comboBoxListData = new ComboBoxListData()
                {
                    RowText = location.ilname,
                    Id = location.ilid
                };

                // If several locations have ildefault == 1, the last one in the list becomes the
                // default.
                if (location.ildefault == 1)
                    defaultLoc = comboBoxListData;

                comboBoxData.Add(comboBoxListData);
            }

            ComboBoxActions comboBoxActions = new ComboBoxActions()
            {
                TextChanged = SearchView_TextChanged,
                SearchLostFocus = SearchView_TextChanged,
                SearchGainedFocus = SearchView_GainedFocus,
                ItemSelected = LocationPicker_ItemTapped,
            };

            // assigned before the default is selected: the selection's handlers use locationComboBox
            locationComboBox = new ComboBox<ComboBoxListData>(comboBoxData, comboBoxActions, true);
            locationComboBox.DropDown.SelectedItem = defaultLoc;

            // With no flagged default, the warehouse default comes from GetDefaultLocation;
            // otherwise the full record is reloaded by Id. Either way, listeners get a starting
            // location before the user touches the box, even when the box is not shown.
            InvLocation invLocation = defaultLoc == null ? LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid) : LocationDataAccess.GetInvLocation(defaultLoc.Id);
            ComplexMessage<InvLocation> complexMessage = new("ReceiveWOPOUpdateGeneralLocation", invLocation);
            WeakReferenceMessenger.Default.Send(new MessageHelper<ComplexMessage<InvLocation>>(complexMessage));
        }

        private void SearchView_GainedFocus(object sender, EventArgs e)
        {
            // Opening the dropdown scrolls to the current selection so it is visible among the
            // rows.
            locationComboBox.DropDown.IsVisible = true;
            if (locationComboBox.DropDown.SelectedItem != null)
                locationComboBox.DropDown.ScrollTo(locationComboBox.DropDown.SelectedItem, position: ScrollToPosition.MakeVisible, animated: true);
            ZenSearchEntry bar = (ZenSearchEntry)sender;

            // The prompt placeholder only replaces the "Location: ..." text while the box holds no
            // typed text.
            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
                bar.Placeholder = ZenStrings.ScanOrSearchLocation;
        }

        private void SearchView_TextChanged(object sender, EventArgs e)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;

            // This handler also runs on focus loss, so the dropdown hides once the search bar is
            // no longer focused.
            locationComboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                locationComboBox.DropDown.ItemsSource = comboBoxData;
                // The dropdown height is capped at three rows, e.g. 2 locations give 2 × RowHeight
                // and 5 give 3 × RowHeight.
                locationComboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? locationComboBox.DropDown.RowHeight * comboBoxData.Count : locationComboBox.DropDown.RowHeight * 3;

                ComboBoxListData selectedItem = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;
                if (selectedItem != null)
                    bar.Placeholder = $"Location: {selectedItem.RowText}";
                return;
            }

            // A scanned code such as "LOC+42" yields the id "42"; the location is looked up and
            // the bar text becomes its name. If the id does not convert to an int or the lookup
            // throws, the handler returns and leaves the text as typed.
            if (bar.Text.StartsWith("LOC+"))
            {
                string locationId = bar.Text.Substring(4, bar.Text.Length - 4);

                try
                {
                    InvLocation location = Core.Data.LocationDataAccess.GetInvLocation(Convert.ToInt32(locationId));
                    bar.Text = location.ilname;
                }
                catch (Exception)
                {
                    return;
                }
            }

            else if (bar.IsFocused)
            {
                List<ComboBoxListData> list;

                // The exact uppercase texts "L", "LO" and "LOC" are partial scan prefixes. When
                // nothing matches them, the dropdown is hidden rather than shown empty; lowercase
                // input goes to the general filter below.
                if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
                {
                    list = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));

                    if (list.Count == 0)
                        locationComboBox.DropDown.IsVisible = false;
                    else
                        locationComboBox.DropDown.ItemsSource = list;
                }

                else
                {
                    // The filter is a case-insensitive substring match, so "bay" matches "Goods
                    // Bay 1"; an empty result still replaces ItemsSource.
                    list = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    locationComboBox.DropDown.ItemsSource = list;
                }

                // The height uses the same three-row cap as the empty-text case, based on the
                // filtered count.
                locationComboBox.DropDown.HeightRequest = list.Count < 3 ? locationComboBox.DropDown.RowHeight * list.Count : locationComboBox.DropDown.RowHeight * 3;
            }

            else
            {
                // When the bar is not focused, typed text only counts if it equals a location
                // name, ignoring case. The match becomes the selection and is highlighted in a
                // colour chosen by QuaralixMode. Every other entry is reset to the card's
                // BackgroundColor, and the text moves into the placeholder.
                ComboBoxListData result = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower()));
                if (result is not null)
                {
                    foreach (ComboBoxListData loc in comboBoxData)
                    {
                        if (loc == result)
                        {
                            locationComboBox.DropDown.SelectedItem = loc;
                            loc.BackgroundColor = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.ZenBlueGray;
                            bar.Text = string.Empty;
                            bar.Placeholder = $"Location: {loc.RowText}";
                        }
                        else
                        {
                            loc.BackgroundColor = BackgroundColor;
                        }
                    }
                }
                else
                    return;
            }
        }

        private void LocationPicker_ItemTapped(object sender, EventArgs e)
        {
            // Any exception here, such as a null selection, ends the handler silently without
            // updating the placeholder or sending a message.
            try
            {
                ComboBoxListData selectedItem = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;

                locationComboBox.SearchBar.Placeholder = $"Location: {selectedItem.RowText}";
                // The text is cleared so the placeholder, which now names the choice, is what
                // shows.
                locationComboBox.SearchBar.Text = string.Empty;

                // The full InvLocation is fetched by Id so listeners get the whole record rather
                // than the combo box row. The unfocus is queued on the main thread and runs after
                // this handler returns.
                InvLocation invLocation = LocationDataAccess.GetInvLocation(selectedItem.Id);
                ComplexMessage<InvLocation> complexMessage = new("ReceiveWOPOUpdateGeneralLocation", invLocation);
                WeakReferenceMessenger.Default.Send(new MessageHelper<ComplexMessage<InvLocation>>(complexMessage));
                MainThread.BeginInvokeOnMainThread(() => locationComboBox.SearchBar.Unfocus());
            }
            catch (Exception)
            {
            }
        }

        private void InitGrids()
        {
            // Each form row uses a fixed 75-unit label column, with the input control taking the
            // remaining width.
            receiptGrid = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Absolute) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                },
            };

            receiptGrid.Add(receiptLabel, 0, 0);
            receiptGrid.Add(receiptEntry, 1, 0);

            supplierGrid = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Absolute) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                },
            };

            supplierGrid.Add(supplierLabel, 0, 0);
            supplierGrid.Add(supplierPicker, 1, 0);

            contentGrid.Add(receiptGrid, 0, 0);
            contentGrid.Add(supplierGrid, 0, 1);
            // Without specifyputaway the combo box is still built and the default location message
            // is still sent; it is just never placed in the layout.
            if (App.LoggedInUser.specifyputaway == 1)
                contentGrid.Add(locationComboBox, 0, 2);
        }
    }
}
