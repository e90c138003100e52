/*
 * A list cell that shows one ReceiveNoPOViewModel row as an ImprovedItemCard. The constructor
 * builds labels, an image and a red rectangle that follow the light or dark theme, binds most of
 * them to properties of the row, and sets the still-empty card as the cell's view. OnAppearing
 * reads the bound view model, sets the expiry, lot and UomLabel texts directly instead of by
 * binding, and hands every piece to the card in an ItemCardDetail. The card gets its children only
 * there, so nothing shows until the cell appears with a ReceiveNoPOViewModel as its binding
 * context.
 */
using Core.Classes;
using Core.Data;
using Core.Helpers;
using Core.TelriLia;
using Microsoft.Maui.Controls.Shapes;
using Core.Views.Elements.DataLists.Cells;

namespace Core.Elements {
    public class ReceiveNoPODataListCell : ViewCell {
        ItemCardLabel SkuLabel, QtyLabel, LocationLabel, DescLabel, UomLabel, ExpiryLabel, LotLabel;
        Image ItemImage, Alert;
        ImprovedItemCard itemCard;
        Rectangle opacityBox;

        public ReceiveNoPODataListCell() {

            SkuLabel = new();
            // Each label takes the grid cell background for the light theme and its dark variant,
            // with black or white text, so the whole card follows the system theme.
            SkuLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);

            QtyLabel = new();
            QtyLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);

            LocationLabel = new();
            LocationLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            DescLabel = new();
            DescLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            UomLabel = new();
            UomLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            UomLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            ExpiryLabel = new();
            ExpiryLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            ExpiryLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            LotLabel = new();
            LotLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
            LotLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            SkuLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            SkuLabel.LineBreakMode = LineBreakMode.TailTruncation;
            SkuLabel.FontAttributes = FontAttributes.Bold;

            // These paths resolve against the cell's BindingContext. A property the row lacks
            // leaves its label empty instead of failing.
            LocationLabel.SetBinding(Label.TextProperty, "polocation");
            LocationLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            QtyLabel.SetBinding(Label.TextProperty, "QtyString");
            SkuLabel.SetBinding(Label.TextProperty, "polvitemno");
            DescLabel.SetBinding(Label.TextProperty, "poldesc");
            DescLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            ExpiryLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            LotLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            // Only UomLabel is centred, both as a view and in its text.
            UomLabel.HorizontalOptions = LayoutOptions.Center;
            UomLabel.HorizontalTextAlignment = TextAlignment.Center;

            ItemImage = new Image {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 75,
                HeightRequest = 75,
            };

            // The item picture comes from the row's ItemImageSource, drawn at a fixed 75 by 75
            // size.
            ItemImage.SetBinding(Image.SourceProperty, "ItemImageSource");

            // This is a red fill at a quarter opacity that marks a row; the binding below shows it
            // only while the row's DetailMissing is true.
            opacityBox = new Rectangle {
                Fill = Colors.Red,
                Opacity = 0.25,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            opacityBox.SetBinding(IsVisibleProperty, "DetailMissing");

            itemCard = new ImprovedItemCard(false);

            // The card is the view from the start, but it stays empty until OnAppearing adds the
            // labels and image to it.
            View = itemCard;



        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // A binding context of another type, or none, ends the method here, so the card gets
            // no children.
            ReceiveNoPOViewModel rvm = this.BindingContext as ReceiveNoPOViewModel;
            if (rvm == null)
                return;
            // The whole DateString is shown only when the part after its first '.' passes
            // StringContainsText; otherwise the expiry label is cleared.
            if (StringHelper.StringContainsText(rvm.DateString.Split('.')[1]))
                ExpiryLabel.Text = rvm.DateString;
            else
                ExpiryLabel.Text = "";

            // The label reads as the localized LotNumber prefix, a colon and the lot, so with a
            // prefix "Lot" and lot "A7" it shows "Lot: A7".
            if (StringHelper.StringContainsText(rvm.LotNumber))
                LotLabel.Text = string.Format("{0}: {1}", ZenStrings.LotNumber, rvm.LotNumber);

            // The UomLabel text is copied from the view model here rather than bound, so it is set
            // each time the cell appears.
            UomLabel.Text = rvm.UomLabel;

            // This bundles every view built in the constructor, plus the overlay, so the card can
            // place them in its own layout.
            ItemCardDetail cardDetails = new ItemCardDetail {
                ItemCardImage = ItemImage,
                Location = LocationLabel,
                Sku = SkuLabel,
                Qty = QtyLabel,
                Description = DescLabel,
                Uom = UomLabel,
                Expiration = ExpiryLabel,
                Lot = LotLabel,
                OpacityBox = opacityBox
            };
            itemCard.AddChildren(cardDetails);
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
        }
    }
}
