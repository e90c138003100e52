/*
 * Shows one inventory item as an ImprovedItemCard with an image, a SKU, a description and a stock
 * quantity. The constructor creates the bound views and sets the card as the cell's view. Each
 * time the cell appears, the views are packed into a new ItemCardDetail and passed to the card's
 * AddChildren.
 */
using Core.Rest;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;

namespace Core.Elements
{
    public class InventoryItemDataListCell : ViewCell
    {
        public ItemCardLabel skuLabel;
        public ItemCardLabel descLabel;
        public ItemCardLabel stockLabel;
        public ContentView cv;
        private Image ItemImage;
        private StackLayout ImageStack = new StackLayout();
        ImprovedItemCard itemCard = null;
        public InventoryItemDataListCell()
        {

            // The image is bound to ItemMasterImage and fixed at 75 by 75.
            ItemImage = new Image { HorizontalOptions = LayoutOptions.Center, WidthRequest = 75, HeightRequest = 75 };
            ItemImage.SetBinding(Image.SourceProperty, new Binding("ItemMasterImage"));
            // ImageStack is a fresh field at this point, so the image is added exactly once.
            if (ImageStack.Children.Count < 1)
            {
                ImageStack.Children.Add(this.ItemImage);
                ImageStack.Spacing = -70;
            }

            skuLabel = new ItemCardLabel();
            // Text and ClassId use separate binding paths on the same context: imastersku for the
            // display text, sku for ClassId.
            skuLabel.SetBinding(Label.TextProperty, new Binding("imastersku"));
            skuLabel.SetBinding(Label.ClassIdProperty, new Binding("sku"));
            // Middle truncation keeps both the start and the end of a long SKU visible.
            skuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            skuLabel.FontAttributes = FontAttributes.Bold;
            
            descLabel = new ItemCardLabel();
            descLabel.SetBinding(Label.TextProperty, new Binding("imasterdesc"));
            descLabel.SetBinding(Label.ClassIdProperty, new Binding("description"));
            descLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // Long descriptions stop at three lines, ending in an ellipsis.
            descLabel.MaxLines = 3;
            
            stockLabel = new ItemCardLabel();
            stockLabel.SetBinding(Label.TextProperty, new Binding("stockquantity"));
            stockLabel.SetBinding(Label.ClassIdProperty, new Binding("stock"));
            stockLabel.FontAttributes = FontAttributes.Bold;

            itemCard = new ImprovedItemCard(true);
            this.View = itemCard;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new ItemCardDetail is built on every appearance, but it always wraps the same four
            // view instances created in the constructor.
            ItemCardDetail itemCardLayout = new ItemCardDetail()
            {
                ItemCardImage = this.ItemImage,
                Sku = this.skuLabel,
                Description = this.descLabel,
                Qty = this.stockLabel
            };
            this.itemCard.AddChildren(itemCardLayout);
        }
    }
}
