/*
 * Lays out an item card as a three-column grid. The image or checkmark fills the left column,
 * location, quantity and par level share the top row, and SKU and description fill the right two
 * columns. In the non-simple mode a sixth row shows a footer chosen from lot, expiration, unit of
 * measure and serial. The constructor fixes colors, spacing and rows from the simple flag.
 * AddChildren then clears the grid and places whichever members of an ItemCardDetail are non-null,
 * and can be called again to rebuild the card.
 */
using Core.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

namespace Core;

internal class ImprovedItemCard : Grid
{
    /// <summary>
    /// Set once in the constructor; picks five rows or six, the image row span, and whether
    /// AddChildren builds the footer row.
    /// </summary>
    bool isSimple;
    /// <summary>
    /// Created by the first AddChildren call that has a location and reused on later calls, which
    /// is why its children are cleared before each refill.
    /// </summary>
    Grid? locationGrid;

    public ImprovedItemCard(bool isSimple)
    {
        this.isSimple = isSimple;

        // Switches between the light and dark cell background as the app theme changes.
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        RowSpacing = 5;
        ColumnSpacing = 5;
        // The OpacityBox's margin of -10 at the end of AddChildren cancels this padding so the
        // overlay reaches the card edges.
        Padding = 10;

        // Star widths .65 : 1 : 1 split the width out of 2.65, so the image column gets about 25%
        // and each text column about 38%.
        ColumnDefinitions = new ColumnDefinitionCollection
        {
            new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
        };
        // Simple cards use rows 0–4 only; the full card adds row 5 for the footer.
        if (isSimple)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            };
        }
        else
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            };
        }
    }

    /// <summary>
    /// Rebuilds the card from the given detail in a fixed order. Elements sharing a cell are told
    /// apart by their horizontal alignment, and later additions draw above earlier ones.
    /// </summary>
    public void AddChildren(ItemCardDetail itemCard)
    {
        // Removes the previous card's views so repeated calls do not stack duplicates.
        Children.Clear();

        // A par level forces six rows, which in simple mode grows the constructor's five rows to
        // six; later calls do not restore five.
        if (itemCard.ParLevel != null)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            };
        }

        if (itemCard.ItemCardImage != null)
        {
            // Orientation is read once per call, so the 75 or 120 size holds until AddChildren
            // runs again.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {
                itemCard.ItemCardImage.HeightRequest = 75;
                itemCard.ItemCardImage.WidthRequest = 75;
            }
            else
            {
                itemCard.ItemCardImage.HeightRequest = 120;
                itemCard.ItemCardImage.WidthRequest = 120;
            }
            itemCard.ItemCardImage.Aspect = Aspect.AspectFit;
            itemCard.ItemCardImage.HorizontalOptions = LayoutOptions.Center;
            itemCard.ItemCardImage.VerticalOptions = LayoutOptions.Center;

            // The span matches the mode's row count (5 or 6), so the image is centred over the
            // whole card height.
            this.AddWithSpan(itemCard.ItemCardImage, row: 0, column: 0, rowSpan: isSimple ? 5 : 6, columnSpan: 1);
        }

        if (itemCard.Checkmark != null)
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {
                itemCard.Checkmark.HeightRequest = 75;
                itemCard.Checkmark.WidthRequest = 75;
            }
            else
            {
                itemCard.Checkmark.HeightRequest = 120;
                itemCard.Checkmark.WidthRequest = 120;
            }
            itemCard.Checkmark.Aspect = Aspect.AspectFit;
            itemCard.Checkmark.HorizontalOptions = LayoutOptions.Center;
            itemCard.Checkmark.VerticalOptions = LayoutOptions.Center;

            // Shares the image's cell and is added after it, so when both are set the checkmark
            // draws over the image.
            this.AddWithSpan(itemCard.Checkmark, row: 0, column: 0, rowSpan: isSimple ? 5 : 6, columnSpan: 1);
        }

        if (itemCard.Location != null)
        {
            // Icon column .3 against label column 1 gives the icon about 23% of this sub-grid's
            // width.
            locationGrid ??= new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };
            locationGrid.Children.Clear();

            // A fresh icon is created on every call because the cleared sub-grid no longer holds
            // the old one.
            Image locationImage = new Image
            {
                Source = "locationicon.png"
            };
            locationGrid.Add(locationImage, column: 0, row: 0);
            locationGrid.Add(itemCard.Location, column: 1, row: 0);
            locationGrid.HorizontalOptions = LayoutOptions.Start;
            itemCard.Location.HorizontalOptions = LayoutOptions.Start;

            // In portrait the location spans columns 0–1 over the image's top; in landscape it
            // stays in column 1 beside the image.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                this.AddWithSpan(locationGrid, row: 0, column: 0, rowSpan: 1, columnSpan: 2);
            else
                this.AddWithSpan(locationGrid, row: 0, column: 1, rowSpan: 1, columnSpan: 1);
        }

        if (itemCard.Qty != null)
        {
            itemCard.Qty.HorizontalOptions = LayoutOptions.End;
            // End alignment keeps the quantity at the right edge of the top row.
            this.AddWithSpan(itemCard.Qty, row: 0, column: 2, rowSpan: 1, columnSpan: 1);
        }

        if (itemCard.ParLevel != null)
        {
            itemCard.ParLevel.HorizontalOptions = LayoutOptions.Start;
            // Uses the same top-left cells as a portrait location, so the two overlap when both
            // are set.
            this.AddWithSpan(itemCard.ParLevel, row: 0, column: 0, rowSpan: 1, columnSpan: 2);
        }

        if (itemCard.Sku != null)
        {
            itemCard.Sku.HorizontalOptions = LayoutOptions.Start;
            // The SKU spans both text columns of row 1.
            this.AddWithSpan(itemCard.Sku, row: 1, column: 1, rowSpan: 1, columnSpan: 2);
        }

        if (itemCard.Description != null)
        {
            itemCard.Description.HorizontalOptions = LayoutOptions.Start;
            // The description takes rows 2–4 of the text columns, leaving row 5 free for the
            // footer.
            this.AddWithSpan(itemCard.Description, row: 2, column: 1, rowSpan: 3, columnSpan: 2);
        }

        // The footer branches are tried in order and only the first match is placed. For example,
        // Lot "A1", Expiration with empty text but Override true, and Uom "EA" fail the first test
        // because Expiration has no text. They match the second, so Expiration goes to column 1,
        // Lot to column 2, and Uom is not shown.
        if (!isSimple)
        {
            if (itemCard.Lot != null && StringHelper.StringContainsText(itemCard.Lot.Text) &&
            itemCard.Expiration != null && StringHelper.StringContainsText(itemCard.Expiration.Text) &&
            itemCard.Uom != null && StringHelper.StringContainsText(itemCard.Uom.Text))
            {
                // When lot, expiration and unit all have text, all three share row 5. Expiration
                // is start-aligned and Lot is centred across the full row, nudged 15 right. Uom is
                // end-aligned in column 2.
                itemCard.Expiration.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Expiration, row: 5, column: 0, rowSpan: 1, columnSpan: 3);
                itemCard.Lot.HorizontalOptions = LayoutOptions.Center;
                itemCard.Lot.Margin = new Thickness(15, 0, 0, 0);
                this.AddWithSpan(itemCard.Lot, row: 5, column: 0, rowSpan: 1, columnSpan: 3);
                itemCard.Uom.HorizontalOptions = LayoutOptions.End;
                itemCard.Uom.Padding = new Thickness(10, 0, 0, 0);
                this.AddWithSpan(itemCard.Uom, row: 5, column: 2, rowSpan: 1, columnSpan: 1);
            }
            else if ((itemCard.Lot != null && StringHelper.StringContainsText(itemCard.Lot.Text) || itemCard.Lot != null && itemCard.Lot.Override) &&
                (itemCard.Expiration != null && StringHelper.StringContainsText(itemCard.Expiration.Text) || itemCard.Expiration != null && itemCard.Expiration.Override))
            {
                // Lot and expiration sit side by side in columns 1 and 2 when each has text or is
                // marked Override; the unit is dropped here.
                itemCard.Expiration.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Expiration, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
                itemCard.Lot.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Lot, row: 5, column: 2, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Expiration != null && StringHelper.StringContainsText(itemCard.Expiration.Text) &&
            itemCard.Uom != null && StringHelper.StringContainsText(itemCard.Uom.Text))
            {
                // Without a lot, expiration takes column 1 and the unit takes the right edge of
                // column 2.
                itemCard.Expiration.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Expiration, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
                itemCard.Uom.HorizontalOptions = LayoutOptions.End;
                itemCard.Uom.Padding = new Thickness(10, 0, 0, 0);
                this.AddWithSpan(itemCard.Uom, row: 5, column: 2, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Expiration != null && StringHelper.StringContainsText(itemCard.Expiration.Text) || itemCard.Expiration != null && itemCard.Expiration.Override)
            {
                // Expiration alone, shown when it has text or Override is set.
                itemCard.Expiration.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Expiration, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Lot != null && StringHelper.StringContainsText(itemCard.Lot.Text) &&
                itemCard.Uom != null && StringHelper.StringContainsText(itemCard.Uom.Text))
            {
                // Lot with unit, used only when no expiration test above matched.
                itemCard.Lot.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Lot, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
                itemCard.Uom.HorizontalOptions = LayoutOptions.End;
                itemCard.Uom.Padding = new Thickness(10, 0, 0, 0);
                this.AddWithSpan(itemCard.Uom, row: 5, column: 2, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Lot != null && StringHelper.StringContainsText(itemCard.Lot.Text) || itemCard.Expiration != null && itemCard.Expiration.Override)
            {
                // Reached when the lot has text, or when Expiration.Override is set and every
                // earlier branch failed.
                itemCard.Lot.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Lot, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Serial != null && StringHelper.StringContainsText(itemCard.Serial.Text) &&
                itemCard.Uom != null && StringHelper.StringContainsText(itemCard.Uom.Text))
            {
                // Serial is considered only after every lot and expiration case, taking the same
                // column 1 slot.
                itemCard.Serial.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Serial, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
                itemCard.Uom.HorizontalOptions = LayoutOptions.End;
                itemCard.Uom.Padding = new Thickness(10, 0, 0, 0);
                this.AddWithSpan(itemCard.Uom, row: 5, column: 2, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Serial != null && StringHelper.StringContainsText(itemCard.Serial.Text))
            {
                itemCard.Serial.HorizontalOptions = LayoutOptions.Start;
                this.AddWithSpan(itemCard.Serial, row: 5, column: 1, rowSpan: 1, columnSpan: 1);
            }
            else if (itemCard.Uom != null && StringHelper.StringContainsText(itemCard.Uom.Text))
            {
                // The unit alone, right-aligned in column 2, with the same left padding of 10 it
                // gets in the other branches.
                itemCard.Uom.HorizontalOptions = LayoutOptions.End;
                itemCard.Uom.Padding = new Thickness(10, 0, 0, 0);
                this.AddWithSpan(itemCard.Uom, row: 5, column: 2, rowSpan: 1, columnSpan: 1);
            }
        }

        if (itemCard.OpacityBox != null)
        {
            // Added last so it draws over every other child. Its span uses the current row and
            // column counts, so it covers all six rows when the par-level rows are in use.
            this.AddWithSpan(itemCard.OpacityBox, row: 0, column: 0, rowSpan: RowDefinitions.Count, columnSpan: ColumnDefinitions.Count);
            itemCard.OpacityBox.Margin = new Thickness(-10);
        }
    }
}
