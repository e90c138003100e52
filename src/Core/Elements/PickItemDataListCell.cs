/*
 * Shows one pick-list allocation (a CustomerOrderItemAllocation) as an item card with SKU,
 * location, description, picked/required quantity, expiry, lot and an item image loaded from the
 * web service. The constructor builds and themes the labels and images once. OnAppearing reads the
 * bound allocation, fills in the text and the image URL, and subscribes to a per-line message from
 * PickCOPage that refreshes the quantity. It then hands the views to the ImprovedItemCard.
 * OnDisappearing unsubscribes under the same message name, and CheckPickedItemsLessThanQty
 * switches the cell between the unfinished look and the dimmed, check-marked finished look.
 */
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Core.Rest;
using System;
using Core.Data;
using Microsoft.Maui.Devices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Core.Lang;
using Core.Classes;

namespace Core.Elements
{
    public class PickItemDataListCell : ViewCell
    {
        protected Task<List<CustomerOrderItemAllocation>> _AsyncAction;
        public ItemCardLabel SkuLabel;
        public ItemCardLabel LocationLabel;
        public ItemCardLabel DescLabel;
        public ItemCardLabel ItemLabel;
        public ItemCardLabel ItemIdLabel;
        public ItemCardLabel QtyLabel;
        public ItemCardLabel ExpLabel;
        public ItemCardLabel LotLabel;

        public Image Barcode;
        public Image Target;
        public Image Cart;
        public Image PickHand;
        public Image ItemImage;
        public Image checkmark;

        public ContentView BarcodeView, ImageStackView, CartView, QtyView;
        public StackLayout ImageView, LocationView;
        private string mItem = Lexicon.GetConcept("ITEMMASTER");
        private ImprovedItemCard itemCard;
        /// <summary>
        /// Read once when the cell is constructed; it fills the customer segment of the image URL
        /// built in OnAppearing.
        /// </summary>
        private int userID = App.Settings.lastcompanyid;
        private string imgsrc;
        private string itemImg;
        private string locationName;
        private LocationMini location;
        private int itemID;
        private double itemQTY;
        private double itemPickedQty;
        private string updatePickItemMessage;


        private DisplayInfo mainDisplay;
        private DisplayOrientation currentOrientation;
        private bool OrientationChanged;
        /// <summary>
        /// Becomes true the first time OnAppearing sees an allocation for which
        /// CheckIfItemHasOneLocation returns 1, and is never reset.
        /// </summary>
        private bool initialLoading;
        private bool itemQTYLessThanPicked = false;
        private bool itemPickedStartedAtZero;

        private double totalQty = 0;
        private double remainingQty;

        public PickItemDataListCell()
        {
            SkuLabel = new ItemCardLabel();
            SkuLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            QtyLabel = new ItemCardLabel();
            QtyLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            QtyLabel.Text = "";
            QtyLabel.VerticalTextAlignment = TextAlignment.Start;

            LocationLabel = new ItemCardLabel();
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            LocationLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

            DescLabel = new ItemCardLabel();
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            DescLabel.MaxLines = 3;
            DescLabel.LineBreakMode = LineBreakMode.TailTruncation;
            DescLabel.VerticalOptions = LayoutOptions.Start;


            // The binding paths resolve against the BindingContext, which OnAppearing treats as a
            // CustomerOrderItemAllocation, so SKU, location name and description update without
            // code.
            SkuLabel.SetBinding(Label.TextProperty, "ItemMaster.SKU");
            SkuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            SkuLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            SkuLabel.FontAttributes = FontAttributes.Bold;

            ExpLabel = new ItemCardLabel();
            ExpLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            ExpLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

            LotLabel = new ItemCardLabel();
            LotLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            LotLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

            LocationLabel.SetBinding(Label.TextProperty, "Location.Name");
            DescLabel.SetBinding(Label.TextProperty, "ItemMaster.Description");
            DescLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);


            checkmark = new Image() { HorizontalOptions = LayoutOptions.Center, Source = "orangecheck.png" };

            Target = new Image() { Source = "locationicon.png" };

            this.LocationView = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { Target, LocationLabel } };
            ImageView = new StackLayout();
            ImageStackView = new ContentView { Content = ImageView }; // ContentView is basically a UIView so this displays the picked checkmark on items when pick is complete

            // this is a cutom unbordered itemcard (it does not have a border nor is surrounded by padding)
            itemCard = new ImprovedItemCard(false);

            // The card starts empty; its child views are only supplied in OnAppearing through
            // AddChildren.
            View = itemCard;

            try
            {
                ItemImage = new Image() { HorizontalOptions = LayoutOptions.Center };

                ItemImage.WidthRequest = 75;
                ItemImage.HeightRequest = 75;

                // ImageView was created just above, so this guard lets the image be added exactly
                // once here.
                if (ImageView.Children.Count < 1)
                {
                    ImageView.Children.Add(ItemImage);
                    ImageView.Spacing = -70; // negative spacing because there is a checkmark that is above the picture
                }
            }
            catch (Exception ex)
            {

            }

            // Starting colour for an unpicked line; CheckPickedItemsLessThanQty sets it again each
            // time the cell appears or is updated.
            QtyLabel.TextColor = Colors.Red;

            itemCard.SetAppThemeColor(BackgroundColorProperty, AppColors.PopupCancelBackground, AppColors.PopupCancelBackgroundDark);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Assumes the context is a CustomerOrderItemAllocation with non-null ItemMaster and
            // Location, since their members are read directly below.
            var item = BindingContext as CustomerOrderItemAllocation;
            itemID = item.ItemMaster.IMasterId;
            itemQTY = item.LineItemQuantity;

            location = item.Location;
            locationName = location.Name;

            //create exp and lot labels
            if (item.ExpirationDate != null && !string.IsNullOrEmpty(item.ExpirationDate.ToString()))
            {
                // Keeps only the text before the first space of the formatted expiration value, so
                // a date-time string prints just its date part.
                ExpLabel.Text = $"EXP. {item.ExpirationDate.ToString().Split(" ")[0]}";
            }
            else
            {
                ExpLabel.Text = "";
            }
            if (item.LotNumber != null && !string.IsNullOrEmpty(item.LotNumber))
            {
                LotLabel.Text = $"LOT # {item.LotNumber}";
            }
            else
            {
                LotLabel.Text = "";
            }

            // set initial qty label (only want it to be loaded 1x to prevent the qty label from changing colors when updated
            if (QuantityLabelUtility.CheckIfItemHasOneLocation(item) == 1 && !initialLoading)
            {
                // Both branches assign the same LineItemQuantity already read above; the branch
                // only decides whether the one-location flag is set for the first time.
                itemQTY = item.LineItemQuantity;
                initialLoading = true;
            }
            else if (QuantityLabelUtility.CheckIfItemHasOneLocation(item) == 1 && initialLoading)
            {
                itemQTY = item.LineItemQuantity;
            }


            // gets item image name using the item id, and builds the url based off of that.
            itemImg = ItemMasterDataAccess.GetItemImageById(itemID);
            imgsrc = $"{App.Settings.webserviceurl}/customer/{userID}/images/items/{itemImg}";
            ItemImage.Source = imgsrc;

            // Serials must match qty after pick
            bool serialQtyNotSameAsPickQty = item.Serialized && !item.SerialsQtyMatchPickedQty;

            // Message to update picked item - is used to update the picked qty
            updatePickItemMessage = $"updatePickItem{itemID}{item.CustomerOrderItemId}";

            // The message name carries the item id and order line id, so each cell hears only
            // updates for its own line; the handler keeps the captured allocation and reads its
            // current PickedQuantity and serial state.
            MessagingCenter.Subscribe<PickCOPage, long[]>(this, updatePickItemMessage, (sender, arg) =>
            {
                // arg[0] is compared with the item id and arg[1] with CustomerOrderItemId; the int
                // itemID is widened to long for the comparison.
                if (itemID == arg[0] && item.CustomerOrderItemId == arg[1])
                {
                    // Recomputed because the serial count may have changed since the cell
                    // appeared.
                    serialQtyNotSameAsPickQty = item.Serialized && !item.SerialsQtyMatchPickedQty;

                    // slash was bold, so this seperates it
                    QtyLabel.Text = $"{QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity)}/";
                    QtyLabel.Text += $"{QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY)}";

                    CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY, serialQtyNotSameAsPickQty);
                }

            });

            
            // this section handles the updating of the items quantity depending on how many items have been picked
            // slash was bold, so this seperates it
            QtyLabel.Text = $"{QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, item.PickedQuantity)}/";
            QtyLabel.Text += $"{QuantityLabelUtility.QtyLabelAdjustment(QtyLabel, itemQTY)}";

            // Runs before CheckPickedItemsLessThanQty, so the colours and opacity that method sets
            // are the ones that remain.
            QuantityLabelUtility.AdjustQtyLabelAfterPicking(QtyLabel, item.PickedQuantity, itemQTY);

            CheckPickedItemsLessThanQty(item.PickedQuantity, itemQTY, serialQtyNotSameAsPickQty);

            QtyLabel.FontAttributes = FontAttributes.Bold;
            QtyLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

            // Gathers the cell's views into one detail object so the card can place them in its
            // own layout.
            var context = new ItemCardDetail()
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
            itemCard.AddChildren(context);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Falls back to a fixed name when OnAppearing never ran and the per-line message name
            // was never built.
            MessagingCenter.Unsubscribe<PickCOPage, long[]>(this, updatePickItemMessage ?? "updatePickItem");
        }

        /// <summary>
        /// Marks the line as unfinished when fewer units are picked than required or the serials
        /// don't match; e.g. picked 2 of 5, or 5 of 5 with mismatched serials, stays unfinished,
        /// while 5 of 5 or 6 of 5 with matching serials is finished.
        /// </summary>
        private void CheckPickedItemsLessThanQty(double picked, double qty, bool serialQtyNotSameAsPickedQty = false)
        {
            // The non-short-circuit | evaluates both bool operands but gives the same result as
            // ||.
            if (picked < qty | serialQtyNotSameAsPickedQty)
            {
                checkmark.IsVisible = false;
                // not fully picked yet - aka pickqty is less than itemqty

                QtyLabel.TextColor = Colors.Red;
                // The unfinished state uses the list-row background rather than the background set
                // in the constructor.
                itemCard.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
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
                // In the finished state the quantity text goes back to the theme's normal black or
                // white instead of red.
                QtyLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

                // now set the checkmark under the picture
                checkmark.IsVisible = true;

                try
                {
                    // Dims every content view to a quarter opacity; the checkmark is not in this
                    // list, so it stays fully visible over the faded image.
                    ItemImage.Opacity = .25;
                    DescLabel.Opacity = .25;
                    QtyLabel.Opacity = .25;
                    SkuLabel.Opacity = .25;
                    LocationLabel.Opacity = .25;
                    Target.Opacity = .25;
                    ExpLabel.Opacity = .25;
                    LotLabel.Opacity = .25;
                }
                catch (Exception ex)
                {

                }
            }
        }
    }
}
