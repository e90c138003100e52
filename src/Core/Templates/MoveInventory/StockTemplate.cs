/*
 * Builds a MAUI grid for choosing inventory lines to move out of stock. It has a search combo box
 * on top, a total line-item count, and a list of item cards bound to the model's filtered
 * inventory. Typing filters that list after a 300 ms pause. Leaving the search bar with text looks
 * for an exact match by "IM+" id, SKU, item master UPC or alternate UOM barcode and selects it,
 * and tapping a combo entry selects the matching card. Selecting a card either adds one to the
 * quantity (one-to-one scanning after a search match) or opens a quantity popup, with a serial
 * popup for partly moved serialized items. Messenger messages and the selectionMade and fromSearch
 * flags coordinate these paths.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Views;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using System.Collections.Generic;

namespace Core.Templates.MoveInventory
{
    public class StockTemplate : Grid
    {
        ZenObservableCollection<ComboBoxListData> data;
        ImprovedComboBox<ComboBoxListData> itemComboBox;
        MoveInventoryCarouselObject carouselObject;
        CollectionView collection;
        List<ItemMaster> itemMasters;
        /// <summary>
        /// Set true when a card is selected from a combo tap or a search match.
        /// SearchBar_ItemTapped returns early while it is true, so further taps are ignored until a
        /// popup closes, Cancel is pressed or a "removeSelection" message resets it.
        /// </summary>
        bool selectionMade;
        /// <summary>
        /// True only after SearchBar_Unfocused found an exact match. With one-to-one scanning
        /// enabled, it makes the selection handler add one unit instead of opening the quantity
        /// popup.
        /// </summary>
        bool fromSearch;
        ActivityIndicator activityIndicator;

        Grid totalLineItemsGrid;
        ZenGridLabel totalLineItemsLabel;
        ZenGridLabel totalLineItemCount;

        /// <summary>
        /// Debounce source for SearchBar_TextChanged. Each keystroke cancels the pending delay of
        /// the previous one, so only text left unchanged for 300 ms filters the list.
        /// </summary>
        CancellationTokenSource _textChangedCTS;
        public StockTemplate()
        {
            data = new ZenObservableCollection<ComboBoxListData>();
            itemMasters = new List<ItemMaster>();
            activityIndicator = new ActivityIndicator();
            this.HorizontalOptions = LayoutOptions.Fill;
            this.VerticalOptions = LayoutOptions.Fill;

            this.RowSpacing = 15;
            // Row 0 sizes to the combo box, row 1 is a fixed 50 units for the total line-items
            // strip, and row 2 takes the remaining height for the item list.
            RowDefinitionCollection rowDefinitionCollection = new RowDefinitionCollection();
            rowDefinitionCollection.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            rowDefinitionCollection.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            rowDefinitionCollection.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions = rowDefinitionCollection;

            
            totalLineItemsGrid = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto), },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto), }
                },
            };
            totalLineItemsGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            totalLineItemsLabel = new ZenGridLabel()
            {
                Text = "Total Line Items: ",
                HorizontalTextAlignment = TextAlignment.Center,
            };
            totalLineItemsLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            totalLineItemCount = new ZenGridLabel()
            {
                Text = "0",
                HorizontalTextAlignment = TextAlignment.Center,
            };
            totalLineItemCount.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            totalLineItemsGrid.Add(totalLineItemsLabel, 0, 0);
            totalLineItemsGrid.Add(totalLineItemCount, 1, 0);


            // Routes the combo box's focus, text and selection events to this class's handlers.
            // The search bar's focus changes drive scanning and its text drives filtering.
            ComboBoxActions cbA = new ComboBoxActions
            {
                SearchGainedFocus = SearchBar_Focused,
                SearchLostFocus = SearchBar_Unfocused,
                TextChanged = SearchBar_TextChanged,
                ItemSelected = SearchBar_ItemTapped,
                DisabledDropDown = true,
            };
            itemComboBox = new ImprovedComboBox<ComboBoxListData>(cbA, true)
            {
                Padding = 5,
            };

            // With single selection, picking a card raises Collection_SelectionChanged. Every
            // handled path sets SelectedItem back to null so the same card can be picked again.
            collection = new CollectionView { SelectionMode = SelectionMode.Single, ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10 } };
            // Each card is bound to an InvItemsRestObject. The SKU and description come from the
            // item itself, while the image, quantity, expiry, lot and warning overlay come from
            // its moveItemObj.
            collection.ItemTemplate = new DataTemplate(() =>
            {
                ImprovedItemCard card = new ImprovedItemCard(false);

                Image ItemCardImage = new Image { Aspect = Aspect.AspectFill, HeightRequest = 60, WidthRequest = 60 };
                ItemCardImage.SetBinding(Image.SourceProperty, "moveItemObj.imgSource");

                ItemCardLabel sku = new ItemCardLabel { FontAttributes = FontAttributes.Bold };
                sku.SetBinding(Label.TextProperty, "sku");
                ItemCardLabel qty = new ItemCardLabel { FontAttributes = FontAttributes.Italic };

                qty.SetBinding(Label.TextProperty, "moveItemObj.qtyToMoveOutOfStock");

                ItemCardLabel description = new ItemCardLabel();
                description.SetBinding(Label.TextProperty, "description");
                description.MaxLines = 3;

                ItemCardLabel expiration = new ItemCardLabel { Override = true };
                expiration.SetBinding(Label.TextProperty, "moveItemObj.expiryString");

                ItemCardLabel lot = new ItemCardLabel { Override = true };
                lot.SetBinding(Label.TextProperty, "moveItemObj.lotNumberString");

                Rectangle opacityBox = new Rectangle { Fill = Colors.Red, Opacity = 0.25, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                // The red overlay shows while detailMissing is true. The serial popup's close
                // handlers set that flag when the entered serial count differs from the quantity.
                opacityBox.SetBinding(Rectangle.IsVisibleProperty, "moveItemObj.detailMissing");

                ItemCardDetail itemCardDetail = new ItemCardDetail
                {
                    ItemCardImage = ItemCardImage,
                    Sku = sku,
                    Qty = qty,
                    Description = description,
                    Expiration = expiration,
                    OpacityBox = opacityBox,
                    Lot = lot,
                };
                card.AddChildren(itemCardDetail);

                return card;
            });
            this.Add(itemComboBox, 0, 0);
            this.Add(totalLineItemsGrid, 0, 1);
            this.Add(collection, 0, 2);
            activityIndicator.Color = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.SaveButtonBackground;
            activityIndicator.Scale = 0.5;
            // Spanning all three rows places the indicator over the whole template rather than one
            // section.
            this.AddWithSpan(activityIndicator, 0, 0, 3, 1);
            // "runIndicator" and "endIndicator" lock and unlock the list around outside work,
            // because Collection_SelectionChanged drops any selection while the list is disabled.
            // "removeSelection" clears the selection and the tap guard.
            WeakReferenceMessenger.Default.Register<SimpleMessage>(this, (r1, m1) =>
			{
				if (m1.Message == "removeSelection")
				{
					selectionMade = false;
					collection.SelectedItem = null;
				}
				if (m1.Message == "runIndicator")
				{
					activityIndicator.IsRunning = true;
					this.collection.IsEnabled = false;
				}
				if (m1.Message == "endIndicator")
				{
					activityIndicator.IsRunning = false;
					this.collection.IsEnabled = true;
				}
			});
            collection.SelectionChanged += Collection_SelectionChanged;

            // Fills the combo box with item masters once the view is loaded, on the dispatcher.
            // SetFinalData is called only after ListItems has been assigned.
            this.Loaded += async (sender, e) =>
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    itemComboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
                    itemComboBox.SetFinalData();
                });
            };
        }

        /// <summary>
        /// Handles a card selection. If the list is enabled and the card has a move item, it takes
        /// one of two paths. The one-to-one path adds a unit when the selection came from a search
        /// match. Otherwise it builds and pushes a modal popup where the quantity is edited and
        /// saved.
        /// </summary>
        private async void Collection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While "runIndicator" has disabled the list, selections are undone at once so nothing
            // is edited during outside work.
            if (!this.collection.IsEnabled)
			{
				this.collection.SelectedItem = null;
				return;
			}
            var inventoryItemObj = e.CurrentSelection.FirstOrDefault() as InvItemsRestObject;
            if (inventoryItemObj == null)
            {
                return;
            }
            var moveItem = inventoryItemObj.moveItemObj;
            MoveInventoryCarouselObject carouselObject = (MoveInventoryCarouselObject)BindingContext;
            MoveInventoryModel model = carouselObject.Model;
            if (moveItem == null)
            {
                return;
            }

            if (itemComboBox.SearchBar.IsFocused)
            {
                itemComboBox.SearchBar.Unfocus();
            }

            // One-to-one scanning adds a unit up to the stock. For example, with stock 5 and
            // quantity 3, the quantity becomes 4 and moveAll stays false; at 4 it becomes 5 and
            // moveAll turns true. At 5 nothing changes, and the selection is cleared and the
            // search bar refocused for the next scan.
            if (App.Settings.enableonetoonescanning == 1 && fromSearch)
            {
                if (moveItem.quantity < moveItem.stock)
                {
                    moveItem.quantity++;
                    moveItem.moveAll = moveItem.quantity == moveItem.stock;
                   
                }
                else
                {
                    selectionMade = false;
                    collection.SelectedItem = null;
                    itemComboBox.SearchBar.Focus();
                    return;
                }
                // Serials are asked for only when a serialized item is moved in part. The popup
                // receives the item's serials at the origin location, the quantity and the serials
                // already chosen.
                if (!moveItem.moveAll && moveItem.itemMaster.serialized == 1)
                {
                    MoveInventorySerialLayout moveInventorySerialLayout = new MoveInventorySerialLayout(SerialDataAccess.GetSerialsForItemMasterAndLocationId(moveItem.itemId, model.originLocationId), moveItem.quantity, moveItem.serials);
                    PopupElement popup = new PopupElement(moveInventorySerialLayout, true, true);

                    // On close, the chosen serials are added for the request and the confirm list
                    // is refreshed. detailMissing is then set if the serial count differs from the
                    // quantity in either direction, so 4 units with 3 serials shows the red
                    // overlay.
                    moveInventorySerialLayout.CloseButton.Clicked += async (closeSender, closeArgs) =>
                    {
                        WeakReferenceMessenger.Default.Send(new SimpleMessage("removeFocus"));
                        itemComboBox.SearchBar.Focus();

                        moveItem.AddSerialsForRest();
                        WeakReferenceMessenger.Default.Send(new ComplexMessage<ZenObservableCollection<InvItemsRestObject>>("UpdateConfirmListForEasyMove", model.inventoryItems));

                        if (moveItem.serials.Count < moveItem.quantity)
                        {
                            moveItem.detailMissing = true;
                        }
                        else if (moveItem.serials.Count > moveItem.quantity)
                        {
                            moveItem.detailMissing = true;
                        }
                        else
                        {
                            moveItem.detailMissing = false;
                        }
                        await popup.ClosePopupElement();
                    };
                    await Navigation.PushModalAsync(popup);
                }
                else
                {
                    itemComboBox.SearchBar.Focus();
                    WeakReferenceMessenger.Default.Send(new ComplexMessage<ZenObservableCollection<InvItemsRestObject>>("UpdateConfirmListForEasyMove", model.inventoryItems));
                }
                // Runs as soon as the serial popup has been pushed, not when it closes. This
                // clears the flags and selection so the next scan starts a fresh selection.
                fromSearch = false;
                selectionMade = false;
                collection.SelectedItem = null;
                return;
            }


            // Builds the quantity popup. Its rows are the SKU, the quantity-to-move label, an
            // optional lot and expiry row, the picker, Move All, and Cancel and Save.
            ZenGrid zenGrid = new ZenGrid(false) { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill };
            zenGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            ItemPicker itemPicker = new ItemPicker(false, false);
            // The picker's upper bound is the item's stock, and Move All copies that bound into
            // the entry. With stock 12, Move All enters 12.
            itemPicker.PickerEntry.Max = (int)moveItem.stock;
            itemPicker.PickerEntry.Text = moveItem.quantity.ToString();
            itemPicker.VerticalOptions = LayoutOptions.Center;

            EnhancedButton button1 = new EnhancedButton
            {
                BackgroundColor = AppColors.ZenBlueGray,
                Text = ZenStrings.MoveAll,
                TextColor = Colors.White,
            };
            button1.Clicked += (moveAllSender, moveAllArgs) =>
            {
                itemPicker.PickerEntry.Text = itemPicker.PickerEntry.Max.ToString();
            };

            ZenGrid buttonGrid = new ZenGrid(false) { Padding = 10, ColumnSpacing = 10 };
            buttonGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            EnhancedButton saveButton = new EnhancedButton
            {
                BackgroundColor = AppColors.SaveButtonBackground,
                Text = ZenStrings.Save,
                TextColor = Colors.White,
            };
            saveButton.Clicked += async (saveSender, saveArgs) =>
            {
                itemPicker.PickerEntry.Unfocus();
                bool shownSerialPanel = false;
                // The entered quantity decides moveAll. With stock 10, entering 10 makes moveAll
                // true and skips the serial popup, while entering 6 on a serialized item opens it.
                moveItem.quantity = int.Parse(itemPicker.PickerEntry.Text);
                moveItem.moveAll = moveItem.quantity == moveItem.stock;
                if (!moveItem.moveAll && moveItem.itemMaster.serialized == 1)
                {
                    shownSerialPanel = true;
                    MoveInventorySerialLayout moveInventorySerialLayout = new MoveInventorySerialLayout(SerialDataAccess.GetSerialsForItemMasterAndLocationId(moveItem.itemId, model.originLocationId), moveItem.quantity, moveItem.serials);
                    PopupElement popup = new PopupElement(moveInventorySerialLayout, true, true);

                    moveInventorySerialLayout.CloseButton.Clicked += async (closeSender, closeArgs) =>
                    {
                        WeakReferenceMessenger.Default.Send(new SimpleMessage("removeFocus"));
                        moveItem.AddSerialsForRest();
                        WeakReferenceMessenger.Default.Send(new ComplexMessage<ZenObservableCollection<InvItemsRestObject>>("UpdateConfirmListForEasyMove", model.inventoryItems));
                        selectionMade = false;
                        fromSearch = false;
                        collection.SelectedItem = null;
                        if (moveItem.serials.Count < moveItem.quantity)
                        {
                            moveItem.detailMissing = true;
                        }
                        else if (moveItem.serials.Count > moveItem.quantity)
                        {
                            moveItem.detailMissing = true;
                        }
                        else
                        {
                            moveItem.detailMissing = false;
                        }
                        await popup.ClosePopupElement();
                    };
                    // The quantity popup is popped before the serial popup is pushed, so only one
                    // of the two is shown at a time.
                    await this.Navigation.PopModalAsync();
                    await this.Navigation.PushModalAsync(popup);
                }

                // Without serials, the popup closes, focus returns to the combo box and the
                // confirm list is refreshed with the full inventory list.
                if (!shownSerialPanel)
                {
                    fromSearch = false;
                    selectionMade = false;
                    collection.SelectedItem = null;
                    await this.Navigation.PopModalAsync();
                    this.itemComboBox.Focus();
                    WeakReferenceMessenger.Default.Send(new ComplexMessage<ZenObservableCollection<InvItemsRestObject>>("UpdateConfirmListForEasyMove", model.inventoryItems));
                }
            };

            EnhancedButton cancelButton = new EnhancedButton
            {
                BackgroundColor = AppColors.CancelButtonBackground,
                Text = ZenStrings.Cancel,
                TextColor = Colors.White,
            };
            // Cancel leaves the move item's quantity as it was and only clears the selection state
            // and closes the popup.
            cancelButton.Clicked += async (cancelSender, cancelArgs) =>
            {
                itemPicker.PickerEntry.Unfocus();
                selectionMade = false;
                collection.SelectedItem = null;
                fromSearch = false;

                await this.Navigation.PopModalAsync();
            };

            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);

            zenGrid.RowSpacing = 15;

            ZenGrid lpnLotGrid = new ZenGrid(true);
            lpnLotGrid.AddColumn();

            ZenLabel lotLabel = new ZenLabel();
            lotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            ZenLabel expiryDate = new ZenLabel();
            expiryDate.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            lpnLotGrid.VerticalOptions = LayoutOptions.Center;

            // showLpn tracks whether a lot number is present; showExp tracks an expiration date.
            bool showLpn = false;
            bool showExp = false;
            if (moveItem.expirationDate != null)
            {
                expiryDate.Text = moveItem.expiryString;
                expiryDate.FontSize = 16;
                showExp = true;
            }
            if (moveItem.lotNumber != null)
            {
                lotLabel.Text = $"{ZenStrings.LotNumber} {moveItem.lotNumber}";
                lotLabel.FontSize = 16;
                showLpn = true;
            }
            // With both present, the lot sits left and the expiry right-aligned in the second
            // column. With only one present, it takes column 0.
            if (showLpn && showExp)
            {
                lpnLotGrid.Add(lotLabel, 0, 0);
                expiryDate.HorizontalTextAlignment = TextAlignment.End;
                lpnLotGrid.Add(expiryDate, 1, 0);
            }
            else if (showExp)
            {
                lpnLotGrid.Add(expiryDate, 0, 0);
            }
            else
            {
                lpnLotGrid.Add(lotLabel, 0, 0);
            }
            ZenLabel skuLabel = new ZenLabel();
            skuLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            skuLabel.Text = moveItem.sku;
            skuLabel.FontAttributes = FontAttributes.Bold;
            skuLabel.VerticalOptions = LayoutOptions.Start;
            skuLabel.HorizontalOptions = LayoutOptions.Center;
            skuLabel.HorizontalTextAlignment = TextAlignment.Center;
            skuLabel.FontSize = 30;

            ZenLabel binLocation = new ZenLabel();
            binLocation.BindingContext = moveItem;
            binLocation.FontAttributes = FontAttributes.Bold;
            binLocation.VerticalOptions = LayoutOptions.Start;
            binLocation.HorizontalOptions = LayoutOptions.Center;
            binLocation.HorizontalTextAlignment = TextAlignment.Center;
            binLocation.FontSize = 22;
            binLocation.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Shows the move item's qtyToMoveOutOfStock under the SKU, bound directly to the move
            // item.
            binLocation.SetBinding(Label.TextProperty, "qtyToMoveOutOfStock");
            // Five rows are needed for the fixed content, and a sixth is added when a lot or
            // expiry row is shown. For example, with only a lot, the picker moves to row 3, Move
            // All to row 4 and the buttons to row 5.
            zenGrid.AddRow(1, GridUnitType.Star);
            zenGrid.AddRow(1, GridUnitType.Star);
            zenGrid.AddRow(1, GridUnitType.Star);
            zenGrid.AddRow(1, GridUnitType.Star);
            zenGrid.AddRow(1, GridUnitType.Star);

            if (showExp || showLpn)
            {
                zenGrid.AddRow(1, GridUnitType.Star);
                zenGrid.Add(lpnLotGrid, 0, 2);
            }


            zenGrid.Add(skuLabel, 0, 0);
            zenGrid.Add(binLocation, 0, 1);
            zenGrid.Add(itemPicker, 0, showLpn || showExp ? 3 : 2);
            zenGrid.Add(button1, 0, showLpn || showExp ? 4 : 3);
            zenGrid.Add(buttonGrid, 0, showLpn || showExp ? 5 : 4);

            ScrollView scrollView = new ScrollView();
            this.HorizontalOptions = LayoutOptions.Fill;
            this.VerticalOptions = LayoutOptions.Fill;
            scrollView.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            scrollView.Content = zenGrid;

            PopupElement popupElement = new PopupElement(scrollView, true, true);

            await this.Navigation.PushModalAsync(popupElement, true);
        }

        /// <summary>
        /// Clears leftover text when the search bar gains focus, so a new scan does not append to
        /// the old one. The resulting empty text makes SearchBar_TextChanged restore the full list.
        /// </summary>
        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            if (StringHelper.StringContainsText(itemComboBox.SearchBar.Text))
            {
                itemComboBox.SearchBar.Text = string.Empty;
            }
        }

        /// <summary>
        /// Acts as the submit step for scans and typed codes. When focus leaves with text, it looks
        /// for one exact match in the filtered list and selects it with fromSearch set. That makes
        /// Collection_SelectionChanged take the one-to-one path when it is enabled.
        /// </summary>
        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            ZenSearchEntry searchBar = sender as ZenSearchEntry;
            if (searchBar == null)
            {
                return;
            }
            MoveInventoryCarouselObject carouselObject = BindingContext as MoveInventoryCarouselObject;
            if (carouselObject == null)
            {
                return;
            }
            var searchText = searchBar.Text;
            if (!StringHelper.StringContainsText(searchText))
            {
                return;
            }
            // Scanned SKU
            if (searchText.StartsWith("IM+"))
            {
                // The text after the first "+" must parse as an integer. "IM+123" gives id 123 and
                // an exact imasterid match, while "IM+12a" returns without selecting anything.
                if (!int.TryParse(searchText.Substring(searchText.IndexOf("+") + 1), out int id))
                {
                    return;
                }
                var foundItem = carouselObject.Model.filteredInventoryItems.Find(item => item.imasterid == id);
                if (foundItem != null)
                {
                    fromSearch = true;
                    selectionMade = true;
                    collection.SelectedItem = foundItem;
                }
            }
            else
            {
                // search by sku. some skus use the upc as the sku so searching for a 'upc' will
                // return the item instead
                var foundItem = carouselObject.Model.filteredInventoryItems.Find(item => item.sku.Equals(searchText, StringComparison.CurrentCultureIgnoreCase)
                || (item.moveItemObj != null && item.moveItemObj.itemMaster.imasterupc.Equals(searchText, StringComparison.CurrentCultureIgnoreCase)));
                // If no SKU or UPC matched, the text is tried as an alternate UOM barcode. The
                // filtered item with that UOM's item master id is chosen.
                if (foundItem == null)
                {
                    var uom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(searchText);
                    if (uom != null)
                    {
                        foundItem = carouselObject.Model.filteredInventoryItems.Find(im => im.imasterid == uom.imasterid);

                    }
                }
                if (foundItem != null)
                {
                    fromSearch = true;
                    selectionMade = true;
                    collection.SelectedItem = foundItem;
                }
            }
        }

        /// <summary>
        /// Filters the inventory list as the user types. After the debounce, the filtered
        /// collection is rebuilt on the dispatcher from the full inventory list, so it never
        /// narrows a previous result.
        /// </summary>
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = e.NewTextValue;
            _textChangedCTS?.Cancel();
            _textChangedCTS = new CancellationTokenSource();
            var cancellationToken = _textChangedCTS.Token;
            try
            {
                await Task.Delay(300, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            MoveInventoryCarouselObject carouselObject = BindingContext as MoveInventoryCarouselObject;
            if (carouselObject == null)
            {
                return;
            }

            // Empty or blank text restores every inventory item to the filtered list.
            if (!StringHelper.StringContainsText(text))
            {
                await Dispatcher.DispatchAsync(() =>
                 {
                     carouselObject.Model.filteredInventoryItems.Clear();
                     carouselObject.Model.filteredInventoryItems.AddRange(carouselObject.Model.inventoryItems);
                 });
            }
            // Scanned SKU
            else if (text.StartsWith("IM+"))
            {
                if (!int.TryParse(text.Substring(text.IndexOf("+") + 1), out int id))
                {
                    return;
                }
                // Here the id is matched as a substring, not exactly. "IM+12" keeps items with ids
                // such as 12, 112 and 1203.
                await Dispatcher.DispatchAsync(() =>
                 {
                     carouselObject.Model.filteredInventoryItems.Clear();
                     carouselObject.Model.filteredInventoryItems.AddRange(carouselObject.Model.inventoryItems.FindAll(item => item.imasterid.ToString().Contains(id.ToString())));
                 });

            }
            else
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    carouselObject.Model.filteredInventoryItems.Clear();
                    // Other text keeps items whose SKU, description, UPC or category contains it,
                    // ignoring case.
                    carouselObject.Model.filteredInventoryItems.AddRange(carouselObject.Model.inventoryItems.FindAll(item => item.sku.Contains(text, StringComparison.CurrentCultureIgnoreCase) || item.description.Contains(text, StringComparison.CurrentCultureIgnoreCase) || item.upc.Contains(text, StringComparison.CurrentCultureIgnoreCase) || item.category.Contains(text, StringComparison.CurrentCultureIgnoreCase)));
                });
                // This check runs after the awaited dispatch has rebuilt the list. When nothing
                // matched, the alternate barcode lookup replaces the empty result with that item
                // master's lines.
                if (carouselObject.Model.filteredInventoryItems.Count == 0)
                {
                    var uom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(text);
                    if (uom != null)
                    {
                        await Dispatcher.DispatchAsync(() =>
                        {
                            carouselObject.Model.filteredInventoryItems.Clear();
                            carouselObject.Model.filteredInventoryItems.AddRange(carouselObject.Model.inventoryItems.FindAll(item => item.imasterid == uom.imasterid));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Turns a combo box pick into a card selection. Only items in the filtered list can be
        /// found, and fromSearch stays false, so this path always opens the quantity popup.
        /// </summary>
        private void SearchBar_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (selectionMade)
            {
                return;
            }
            MoveInventoryCarouselObject carouselObject = BindingContext as MoveInventoryCarouselObject;
            if (carouselObject == null)
            {
                return;
            }
            // The guard is set before the lookup, so it stays set even when no card matches. It is
            // cleared later by a popup, Cancel or "removeSelection".
            selectionMade = true;
            ComboBoxListData tappedData = e.SelectedItem as ComboBoxListData;
            if (tappedData != null)
            {
                var foundItem = carouselObject.Model.filteredInventoryItems.Find(item => item.imasterid == tappedData.Id);
                if (foundItem != null)
                {
                    collection.SelectedItem = foundItem;
                }
            }
        }

        /// <summary>
        /// The list follows the filtered items, while the count is bound to the full inventory
        /// list. The total therefore does not change while a search narrows the cards.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            collection.BindingContext = BindingContext;
            collection.SetBinding(ItemsView.ItemsSourceProperty, "Model.filteredInventoryItems");

            totalLineItemCount.BindingContext = BindingContext;
            totalLineItemCount.SetBinding(Label.TextProperty, "Model.inventoryItems.Count");
        }
    }
}
