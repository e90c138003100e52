using Core.Elements;

namespace Core.Views.Elements.DataLists.Cells
{
    /// <summary>
    /// List cell for a StockAdjustItem. It fills its item card each time it appears.
    /// </summary>
    class StockAdjustListCell : ViewCell
    {
        ImprovedItemCard itemCard;
        ItemCardLabel skuLabel;
        ItemCardLabel locationLabel;
        ItemCardLabel expectedLabel;
        ItemCardLabel lotLabel;
        ItemCardLabel expiryLabel;
        ItemCardLabel descriptionLabel;
        ItemCardLabel serialLabel;
        Image itemImage;
        Image target;
        StackLayout imageView;
        public StockAdjustListCell()
        {
            LabelSetup();
            ImageSetup();

            // The card starts empty; OnAppearing adds the detail labels to it.
            itemCard = new ImprovedItemCard(false);
            View = itemCard;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must be a StockAdjustItem, or this cast throws.
            StockAdjustItem item = (StockAdjustItem)BindingContext;

            var orientation = DeviceDisplay.MainDisplayInfo.Orientation;

            // These set lot, expiry and serial directly from the current item, in addition to the
            // bindings on the same labels.
            lotLabel.Text = item.LotNo;
            expiryLabel.Text = item.Date;
            serialLabel.Text = item.SerialNo;

            
            ItemCardDetail detail = new ItemCardDetail()
            {
                ItemCardImage = itemImage,
                Location = locationLabel,
                Qty = expectedLabel,
                Sku = skuLabel,
                Description = descriptionLabel,
                Expiration = expiryLabel,
                Lot = lotLabel,
                Serial = serialLabel
            };
            
            // Any exception from AddChildren is discarded so the cell still appears.
            try
            {
                itemCard.AddChildren(detail);
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
            }
        }

        void ImageSetup()
        {
            target = new Image()
            {
                Source = "locationicon.png"
            };

            itemImage = new Image
            {
                WidthRequest = 75,
                HeightRequest = 75
            };
            // The image source is bound to ItemImageSource on the cell's data.
            itemImage.SetBinding(Image.SourceProperty, "ItemImageSource");

            imageView = new StackLayout();
            imageView.Children.Add(itemImage);
        }

        void LabelSetup()
        {
            skuLabel = new ItemCardLabel();

            skuLabel.SetBinding(Label.TextProperty, "Sku");
            // SKU and lot stay on one truncated line; the description wraps to at most 3 lines.
            skuLabel.MaxLines = 1;
            skuLabel.LineBreakMode = LineBreakMode.TailTruncation;

            expectedLabel = new ItemCardLabel();
            expectedLabel.SetBinding(Label.TextProperty, "Expected");

            locationLabel = new ItemCardLabel();
            locationLabel.SetBinding(Label.TextProperty, "Location");

            descriptionLabel = new ItemCardLabel();
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
            descriptionLabel.MaxLines = 3;

            lotLabel = new ItemCardLabel();
            lotLabel.SetBinding(Label.TextProperty, "LotNo");
            lotLabel.MaxLines = 1;
            lotLabel.LineBreakMode = LineBreakMode.TailTruncation;

            expiryLabel = new ItemCardLabel();
            expiryLabel.SetBinding(Label.TextProperty, "Date");

            serialLabel = new ItemCardLabel();
            serialLabel.SetBinding(Label.TextProperty, "SerialNo");
        }
    }
}
