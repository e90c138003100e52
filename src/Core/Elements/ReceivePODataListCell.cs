/*
 * Builds a list cell for receiving purchase order lines, whose labels and images are bound to a
 * ReceivePOViewModel and hosted in an ImprovedItemCard. The constructor creates and themes the
 * controls. OnAppearing reads the bound view model to fill in SKU, image, unit and quantity,
 * subscribes to two ReceivePOPage messages that set item-level status and location, and then hands
 * the controls to the card. The static POCount and LocationSet are shared by every cell instance.
 * CheckPickedItemsLessThanQty and SetItemOpacityOnComplete switch the card between an incomplete
 * look (red quantity, full opacity) and a complete look (checkmark, faded).
 */
using Core.Classes;
using Core.Data;
using Core.Helpers;
using Core.TelriLia;
using Microsoft.Maui.Controls.Shapes;
using Core.Views.Elements.DataLists.Cells;

namespace Core.Elements {
    public class ReceivePODataListCell : ViewCell {
        public ItemCardLabel SkuLabel;
        public ItemCardLabel LocationLabel;
        public ItemCardLabel DescLabel;
        public ItemCardLabel ItemLabel;
        public ItemCardLabel ItemIdLabel;
        public ItemCardLabel QtyLabel;
        public ItemCardLabel UomLabel;
        public ItemCardLabel ExpiryHolder;

        public Image Barcode;
        public Image Target;
        public Image Cart;
        public Image PickHand;
        public Image ItemImage;
        public Image checkmark;

        public ContentView BarcodeView;
        public ContentView ImageView;
        public ContentView CartView;
        public ContentView QtyView;
        public StackLayout ImageStack;

        private ImprovedItemCard itemCard;

        private int userID;
        private string imgsrc, itemImg, defaultLocationName;
        private string qtyFontFamily;
        private int itemID;
        private double itemQTY, itemDeliveredQty;
        private bool OrientationChanged;
        private bool itemComplete;
        /// <summary>
        /// Static, so one flag is shared by every cell; LocationSet reads and writes it.
        /// </summary>
        private static bool locationChanged = false;
        /// <summary>
        /// Shared across cells and used as an index into the purchase order's Items list; each
        /// delivery of "updateItemLevelLocation" to each subscribed cell adds one.
        /// </summary>
        public static int POCount = 0;
        private int polId = 0;
        private PurchaseOrderLine CurrentPOLineTapped = null;

        public static bool LocationSet
        {
            get { return locationChanged;}
            set
            {
                // An unchanged value returns early without assigning.
                if (value == locationChanged)
                    return;
                locationChanged = value;
            }
        }

        public ReceivePODataListCell() {
            userID = App.Settings.lastcompanyid;
            CurrentPOLineTapped = null;
            // Set default location to avoid null errors
            try {
                // If the default-location lookup throws, the fallback takes entry [0] of the
                // warehouse's locations, so the warehouse needs at least one location.
                defaultLocationName = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilname;
            }
            catch (Exception) {
                defaultLocationName = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid)[0].ilname;

            }
            polId = 0;
            SkuLabel = new ItemCardLabel();
            SkuLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
            SkuLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            // Opacity follows the row's GridOpacity, so the view model can dim a row without
            // touching the cell.
            SkuLabel.SetBinding(OpacityProperty, "GridOpacity");

            QtyLabel = new ItemCardLabel();
            QtyLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            // The label's starting font is saved before OnAppearing may switch it to the icon
            // font, so the text font can be restored later.
            qtyFontFamily = QtyLabel.FontFamily;
            QtyLabel.SetBinding(Label.TextProperty, "PercentageComplete");
            QtyLabel.SetBinding(OpacityProperty, "GridOpacity");
            // OnAppearing sets TextColor on the view model rather than on the label, and this
            // binding carries the colour across.
            QtyLabel.SetBinding(Label.TextColorProperty, "TextColor");

            LocationLabel = new ItemCardLabel();
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
            LocationLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            LocationLabel.SetBinding(OpacityProperty, "GridOpacity");

            DescLabel = new ItemCardLabel();
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
            DescLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            DescLabel.SetBinding(OpacityProperty, "GridOpacity");

            UomLabel = new ItemCardLabel();
            UomLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
            UomLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            UomLabel.SetBinding(OpacityProperty, "GridOpacity");

            ExpiryHolder = new ItemCardLabel();
            ExpiryHolder.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
            ExpiryHolder.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            ExpiryHolder.SetBinding(OpacityProperty, "GridOpacity");

            //Bind
            SkuLabel.SetBinding(Label.TextProperty, "polvitemno");
            SkuLabel.LineBreakMode = LineBreakMode.TailTruncation;
            SkuLabel.FontAttributes = FontAttributes.Bold;
            SkuLabel.SetBinding(OpacityProperty, "GridOpacity");

            LocationLabel.SetBinding(Label.TextProperty, "polocation");

            DescLabel.SetBinding(Label.TextProperty, "poldesc");

            // Bound here and also assigned directly in OnAppearing from the same view model
            // property.
            UomLabel.SetBinding(Label.TextProperty, "UomLabel");
            UomLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            UomLabel.HorizontalTextAlignment = TextAlignment.Center;

            // Same image for all
            Target = new Image() {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "locationicon.png"
            };

            ImageStack = new StackLayout();
            ImageView = new ContentView() {
                Content = ImageStack
            };

            try {
                ItemImage = new Image() {
                  HorizontalOptions = LayoutOptions.Center,
                  WidthRequest = 75,
                  HeightRequest = 75,
                };


                checkmark = new Image() {
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "orangecheck.png"
                };
                // The checkmark shows or hides with the view model's Completed flag.
                checkmark.SetBinding(IsVisibleProperty, "Completed");

                // The stack is new, so the count is 0 and both images are added: the item image at
                // index 0 and the checkmark at index 1, which CheckPickedItemsLessThanQty relies
                // on. A spacing of -70 pulls the checkmark up over the 75-unit-high image.
                if (ImageStack.Children.Count < 2) {
                    ImageStack.Children.Add(this.ItemImage);
                    ImageStack.Spacing = -70;
                    ImageStack.Children.Add(checkmark);
                }


            }
            catch (Exception) {

            }

            itemCard = new ImprovedItemCard(false);



            View = itemCard;
        }
        protected override void OnAppearing() {
            base.OnAppearing();

            // The BindingContext must be a ReceivePOViewModel: another type throws
            // InvalidCastException, and null fails at rpovm.Completed.
            ReceivePOViewModel rpovm = (ReceivePOViewModel)BindingContext;
            // Completed rows use the theme's normal text colour; incomplete rows turn red.
            if (rpovm.Completed) {
                rpovm.TextColor = Microsoft.Maui.Controls.Application.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark ? AppColors.ListHeaderTextDark : Colors.Black;
            } else {
                rpovm.TextColor = Colors.Red;
            }


            itemID = rpovm.imasterid;
            SkuLabel.SetValue(Label.TextProperty, Data.ItemMasterDataAccess.GetItemMasterById(itemID).imastersku);
            itemQTY = rpovm.polqty;
            UomLabel.Text = rpovm.UomLabel;


            int itemsSetLocationFromWebsite;
            try {
                int warehouseID = App.LoggedInUser.whid;
                // Reads the location set for this item in the user's warehouse; any failure is
                // treated as 0, and a value of zero or less means no preset location.
                itemsSetLocationFromWebsite = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(itemID, warehouseID);
            }
            catch (Exception) {
                itemsSetLocationFromWebsite = 0;
            }

            // Subscriber waits for "updateItemLevelLocation" to be passed
            MessagingCenter.Subscribe<ReceivePOPage, PurchaseOrderLine>(this, "updateItemLevelLocation", (sender, arg) => {
                // Records the tapped line, then checks whether the order line at position POCount
                // is this cell's item and the tapped line. For example, with POCount 2 and five
                // order lines, the check passes only if line [2] has this itemID and this polId.
                polId = arg.polid;
                CurrentPOLineTapped = arg;
                var POItems = PurchaseOrderDataAccess.GetPurchaseOrder(CurrentPOLineTapped.pohid);

                if (POCount < POItems.Items.Count && POItems.Items[POCount].polimasterid == itemID && POItems.Items[POCount].polid == polId) {
                    rpovm.ItemLevelStatus = true;
                }
                // Increments even when the check fails, so each cell that receives the message
                // moves the shared index on by one.
                POCount++;
            });
            MessagingCenter.Subscribe<ReceivePOPage, string>(this, "updateLocation", (sender, arg) => {
                // With no preset location, the main picker's selection is copied in unless the row
                // already has item-level status. A failed cast or a missing selection is
                // swallowed.
                if (itemsSetLocationFromWebsite <= 0) {
                    try {
                        if (!rpovm.ItemLevelStatus) {
                            ComboBoxListData item = (ComboBoxListData)(object)(sender.MainLevelLocationPicker.DropDown.SelectedItem);
                            rpovm.LocationId = item.Id;
                            rpovm.polocation = item.RowText;
                        }
                    }
                    catch (Exception) {
                        //nothing to do
                    }
                } else {
                    // With a preset location, the picker entry whose Id matches supplies the name;
                    // if several match, the last one wins, and if none match, polocation stays as
                    // it was.
                    foreach (var item in sender.MainLevelLocationPicker.ListItems) {
                        if (item.Id == itemsSetLocationFromWebsite) {
                            rpovm.polocation = item.RowText;
                        }
                    }
                }
            });
            itemImg = Data.ItemMasterDataAccess.GetItemImageById(itemID);
            // userID holds lastcompanyid, so for company 12 and image "a.png" the URL is the base
            // URL + "/customer/12/images/items/a.png".
            imgsrc = App.Settings.webserviceurl + "/customer/" + userID.ToString() + "/images/items/" + itemImg;
            ItemImage.Source = imgsrc;


            // When nothing has shipped, the label shows a glyph from the icon font; otherwise the
            // saved text font is restored.
            if (rpovm.Shipped == 0) {
                QtyLabel.FontFamily = "GoogleIcons";
                QtyLabel.Text = "\ue576";
            } else {
                QtyLabel.FontFamily = qtyFontFamily;
            }
            QtyLabel.FontAttributes = FontAttributes.Bold;
            // If OriginalDelivered differs from polqty, new deliveries are added to it (polqty 10,
            // OriginalDelivered 4, delivered 3 gives 7). If it equals polqty, delivered is ignored
            // and the total is 10.
            var totalDelivered = rpovm.OriginalDelivered != rpovm.polqty ? rpovm.delivered + rpovm.OriginalDelivered : rpovm.OriginalDelivered;
            QuantityLabelUtility.AdjustQtyLabelAfterPicking(QtyLabel, totalDelivered, rpovm.polqty);

            ItemCardDetail cardDetails = new ItemCardDetail {
                ItemCardImage = ItemImage,
                Checkmark = checkmark,
                Location = LocationLabel,
                Qty = QtyLabel,
                Sku = SkuLabel,
                Description = DescLabel,
                Uom = UomLabel
            };
            // The card receives the controls on each appearance, after all of them have been
            // filled in.
            itemCard.AddChildren(cardDetails);
        }

        private void CheckPickedItemsLessThanQty(double picked, double qty, ReceivePOViewModel item) {
            // A transfer-order line with zero ordered quantity leaves the cell as it is.
            if (item.TransferOrderItemId > 0 && item.polqty == 0) {
                return;
            }

            if (picked < qty) {
                try {
                    // Removes the checkmark at index 1; if it has already been removed, RemoveAt
                    // throws and the exception is ignored.
                    ImageStack.Children.RemoveAt(1);
                }
                catch (Exception) {

                }
                QtyLabel.TextColor = Colors.Red;

                // Restores the themed background and full opacity on every control, so that a fade
                // from an earlier completed state is undone.
                itemCard.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
                ItemImage.Opacity = 1;
                DescLabel.Opacity = 1;
                QtyLabel.Opacity = 1;
                SkuLabel.Opacity = 1;
                LocationLabel.Opacity = 1;
                UomLabel.Opacity = 1;
                ExpiryHolder.Opacity = 1;
                Target.Opacity = 1;



            } else {
                // The checkmark is re-added only when it is missing, and itemComplete is set only
                // in that branch, so it otherwise keeps its earlier value.
                if (ImageStack.Children.Count < 2) {
                    ImageStack.Children.Add(checkmark);
                    itemComplete = true;
                }
                SetItemOpacityOnComplete(itemComplete);
                // Setting Completed drives the checkmark's bound visibility and the text colour
                // chosen in OnAppearing.
                item.Completed = true;
            }
        }
        private void SetItemOpacityOnComplete(bool complete) {

            // The controls fade to 0.25 opacity only when the row is complete and the card holds
            // more than one child.
            if (complete && itemCard.Children.Count > 1) {
                ItemImage.Opacity = 0.25;
                DescLabel.Opacity = 0.25;
                QtyLabel.Opacity = 0.25;
                SkuLabel.Opacity = 0.25;
                LocationLabel.Opacity = 0.25;
                Target.Opacity = 0.25;
                UomLabel.Opacity = 0.25;
                ExpiryHolder.Opacity = 0.25;
                complete = false;
            }
        }
    }
}
