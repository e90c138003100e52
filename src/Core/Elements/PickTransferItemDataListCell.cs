/*
 * Shows one transfer-order pick allocation as an item card with SKU, description, location, lot,
 * expiration, an item image and a picked/required quantity label. The constructor builds the
 * controls once and binds SKU, location name and description to the binding context. OnAppearing
 * reads the bound TransferOrderItemAllocation, fills the other fields, loads the image from the
 * web service and subscribes to a per-line message so a PickTOPage can refresh the quantity.
 * CheckPickedItemsLessThanQty switches the card between a pending look and a done look.
 * OnDisappearing removes the subscription.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Internals;
using System.Threading.Tasks;
using Core.Rest;
using Core.Classes;

namespace Core.Elements
{
    public class PickTransferItemDataListCell : ViewCell
    {
        protected Task<List<TransferOrderItemAllocation>> _AsyncAction;
        public ItemCardLabel SkuLabel, LocationLabel, DescLabel, ItemLabel, ItemIdLabel, QtyLabel, ExpLabel, LotLabel;
        public Microsoft.Maui.Controls.Image Barcode, Target, Cart, PickHand, ItemImage, checkmark;
        public Microsoft.Maui.Controls.ContentView BarcodeView, ImageStackView, CartView, QtyView;
        public StackLayout ImageView, LocationView;
        string mItem;
        int userID;
        string imgsrc;
        string itemImg;
        private string locationName;
        private LocationMini location;
        private int itemID;
        private double itemQTY;
        private bool itemQTYLessThanPicked;
        private bool itemPickedStartedAtZero;
        /// <summary>
        /// Becomes true the first time OnAppearing sees an item that QuantityLabelUtility reports
        /// as having one location.
        /// </summary>
        private bool initialLoad;
        double totalQty;
        double remainingQty;
        ImprovedItemCard itemCard;
        /// <summary>
        /// Holds the per-line message name so OnDisappearing unsubscribes from exactly the name
        /// OnAppearing subscribed to.
        /// </summary>
        private string updatePickItemMessage;

        public PickTransferItemDataListCell()
        {            
            mItem = Lang.Lexicon.GetConcept("ITEMMASTER");
            // The company id kept here becomes the customer segment of the image URL built in
            // OnAppearing.
            userID = App.Settings.lastcompanyid;
            itemQTYLessThanPicked = false;
            totalQty = 0;

            SkuLabel = new ItemCardLabel();
            SkuLabel.SetAppThemeColor(ItemCardLabel.TextColorProperty, Colors.Black, Colors.White);
            QtyLabel = new ItemCardLabel();
            LocationLabel = new ItemCardLabel() { };
            LocationLabel.SetAppThemeColor(ItemCardLabel.TextColorProperty, Colors.Black, Colors.White);
            LocationLabel.SetAppThemeColor(ItemCardLabel.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            DescLabel = new ItemCardLabel() { };
            DescLabel.SetAppThemeColor(ItemCardLabel.TextColorProperty, Colors.Black, Colors.White);
            DescLabel.SetAppThemeColor(ItemCardLabel.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            // Binding paths resolve against the TransferOrderItemAllocation set as BindingContext,
            // so SKU, location name and description update without code in OnAppearing.
            SkuLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "ItemMaster.SKU");
            SkuLabel.LineBreakMode = LineBreakMode.TailTruncation;
            SkuLabel.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            SkuLabel.FontAttributes = FontAttributes.Bold;
            ExpLabel = new ItemCardLabel();
            ExpLabel.SetAppThemeColor(ItemCardLabel.TextColorProperty, Colors.Black, Colors.White);
            ExpLabel.SetAppThemeColor(ItemCardLabel.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            LotLabel = new ItemCardLabel();
            LotLabel.SetAppThemeColor(ItemCardLabel.TextColorProperty, Colors.Black, Colors.White);
            LotLabel.SetAppThemeColor(ItemCardLabel.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            LocationLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "Location.Name");
            DescLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "ItemMaster.Description");

            // The checkmark is shown or hidden only by CheckPickedItemsLessThanQty, marking a line
            // whose pick is complete.
            checkmark = new Microsoft.Maui.Controls.Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "orangecheck.png",
            };
             Target = new Microsoft.Maui.Controls.Image
            {
                Source = "locationicon.png",
            };
            this.LocationView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    Target,
                    LocationLabel,
                },
            };
            ImageView = new StackLayout();
            ImageStackView = new Microsoft.Maui.Controls.ContentView
            {
                Content = ImageView,
            };

            // The card is the cell's root view; its detail controls are handed to it later through
            // AddChildren in OnAppearing.
            itemCard = new ImprovedItemCard(false);
            View = itemCard;
            try
            {
                ItemImage = new Microsoft.Maui.Controls.Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 85,
                    HeightRequest = 85,
                };
                // The count check keeps the item image from being added to ImageView more than
                // once; the negative spacing draws later children over the image.
                if (this.ImageView.Children.Count < 1)
                {
                    this.ImageView.Children.Add(this.ItemImage);
                    this.ImageView.Spacing = -70;
                }
            }
            catch (Exception) { }
            // Until OnAppearing decides the state, the quantity starts red on the cancel-style
            // background.
            QtyLabel.TextColor = Colors.Red;
            itemCard.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, AppColors.PopupCancelBackground, AppColors.PopupCancelBackgroundDark);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must be a TransferOrderItemAllocation with non-null ItemMaster and
            // Location, or the following lines throw.
            var item = (TransferOrderItemAllocation)BindingContext;
            itemID = item.ItemMaster.IMasterId;
            itemQTY = item.LineItemQuantity;
            location = item.Location;
            locationName = location.Name;

            if (item.ExpirationDate != null)
            {
                // Only the text before the first space of the expiration value is kept, which
                // drops a time part when ToString gives date and time separated by a space.
                if (!string.IsNullOrEmpty(item.ExpirationDate.ToString()))
                {
                    ExpLabel.Text = "EXP. " + item.ExpirationDate.ToString().Split(" ")[0];
                }
                else { ExpLabel.Text = ""; }
            }
            else { ExpLabel.Text = ""; }
            if (item.LotNumber != null && !string.IsNullOrEmpty(item.LotNumber))
            {
                LotLabel.Text = "LOT # " + item.LotNumber;
            }
            else { LotLabel.Text = ""; }

            // In both branches itemQTY ends up as LineItemQuantity; the branches differ only in
            // setting initialLoad on the first single-location appearance.
            if (QuantityLabelUtility.CheckIfItemHasOneLocation(transferOrderItemAllocation: item) == 1 && !initialLoad)
            {
                itemQTY = item.LineItemQuantity;
                initialLoad = true;
            }
            else if (QuantityLabelUtility.CheckIfItemHasOneLocation(transferOrderItemAllocation: item) == 1 && initialLoad)
            {
                itemQTY = item.LineItemQuantity;
            }

            itemImg = Data.ItemMasterDataAccess.GetItemImageById(itemID);
            // The URL is webserviceurl + "/customer/" + company id + "/images/items/" + the image
            // file name returned for the item id.
            imgsrc = App.Settings.webserviceurl + "/customer/" + userID + "/images/items/" + itemImg;
            this.ItemImage.Source = imgsrc;
            var serialQtyNotSameAsPickQty = false;
            // A serialized line stays pending while its serial count does not match the picked
            // quantity, even if the picked quantity is reached.
            if (item.Serialized)
            {
                serialQtyNotSameAsPickQty = !item.SerialsQtyMatchPickedQty;
            }
            // The name is unique per transfer order line, e.g. TransferOrderItemId 42 gives
            // "updatePickItem42", so only this cell's handler receives that line's updates.
            updatePickItemMessage = "updatePickItem" + item.TransferOrderItemId.ToString();
            // The payload is [item master id, transfer order item id]; the handler acts only when
            // both match this cell's item. It re-reads the serial match and picked quantity from
            // the captured item.
            MessagingCenter.Subscribe<PickTOPage, long[]>(this, updatePickItemMessage, (sender, arg) =>
            {
                if (itemID == arg[0] && item.TransferOrderItemId == arg[1])
                {
                    if(item.Serialized)
                    {
                        serialQtyNotSameAsPickQty = !item.SerialsQtyMatchPickedQty;
                    }

                    // Produces "picked/required", e.g. 3 picked of 5 shows as "3/5", with each
                    // number formatted by QtyLabelAdjustment.
                    QtyLabel.Text = QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity) + "/";
                    QtyLabel.Text += QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY);
                    CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY, serialQtyNotSameAsPickQty);
                }
            });

            QtyLabel.Text = QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity) + "/";
            QtyLabel.Text += QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY);
            // The label is adjusted after the picked and required numbers are written.
            QuantityLabelUtility.AdjustQtyLabelAfterPicking(QtyLabel, item.PickedQuantity, itemQTY);
            CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY, serialQtyNotSameAsPickQty);
            QtyLabel.FontAttributes = FontAttributes.Bold;
            QtyLabel.SetAppThemeColor(ItemCardLabel.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);


            // Bundles the cell's controls so the card can lay them out in its own arrangement.
            var itemCardDetail = new ItemCardDetail
            {
                ItemCardImage = ItemImage,
                Checkmark = checkmark,
                Location = LocationLabel,
                Qty = QtyLabel,
                Sku = SkuLabel,
                Description = DescLabel,
                Expiration = ExpLabel,
                Lot = LotLabel,
            };

            itemCard.AddChildren(itemCardDetail);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The name is null when OnAppearing never ran, and then there is no subscription to
            // remove.
            if (updatePickItemMessage != null)
            {
                MessagingCenter.Unsubscribe<PickTOPage, long[]>(this, updatePickItemMessage);
            }
        }

        /// <summary>
        /// A line is pending when picked is below qty or serials mismatch; otherwise it is done, so
        /// picked 5 of 5 or 6 of 5 with matching serials both show the checkmark. Pending uses full
        /// opacity and red quantity text; done fades the card contents to 25%.
        /// </summary>
        private void CheckPickedItemsLessThanQty(double picked, double qty, bool serialQtyNotSameAsPickedQty = false)
        {
            if (picked < qty || serialQtyNotSameAsPickedQty == true)
            {
                checkmark.IsVisible = false;
                QtyLabel.TextColor = Colors.Red;
                // Pending lines get the grid cell background, unlike the cancel-style background
                // set in the constructor.
                itemCard.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
                ItemImage.Opacity = 1;
                DescLabel.Opacity = 1;
                QtyLabel.Opacity = 1;
                SkuLabel.Opacity = 1;
                LocationLabel.Opacity = 1;
                Target.Opacity = 1;
                ExpLabel.Opacity = 1;
                LotLabel.Opacity = 1;
            }
            else
            {
                // Done lines use theme-dependent text color, black in light and white in dark, in
                // place of red.
                QtyLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                checkmark.IsVisible = true;
                try
                {
                    ItemImage.Opacity = .25;
                    DescLabel.Opacity = .25;
                    QtyLabel.Opacity = .25;
                    SkuLabel.Opacity = .25;
                    LocationLabel.Opacity = .25;
                    Target.Opacity = .25;
                    ExpLabel.Opacity = .25;
                    LotLabel.Opacity = .25;
                }
                catch (Exception) { }
            }
        }
    }
}
