/*
 * A fixed-height grid card lays out an image view, SKU, description and quantity labels in a
 * landscape or a portrait arrangement. Setup installs equal star columns and rows for the chosen
 * mode and then empties the card. Callers then pass their views to AddChildren, which sizes and
 * offsets each view and places it by spans. Both methods compare mode against the exact,
 * case-sensitive strings "Landscape" and "Portrait".
 */
using Core.Elements;

namespace Core;

class SimpleItemCard : Grid {
	/// <summary>
	/// The background follows the app theme, switching between the light and dark cell colours.
	/// </summary>
	public SimpleItemCard() {
		this.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
		HorizontalOptions = LayoutOptions.Fill;
		Padding = new Thickness(0, 5, 0, 0);
		HeightRequest = 120;
		ColumnSpacing = 0;
		RowSpacing = -1;
	}

	/// <summary>
	/// New definitions replace any earlier ones, so calling this again with the other mode re-grids
	/// the card; an unknown mode string leaves the definitions as they were.
	/// </summary>
	public void Setup(string mode) {
		//Using spans to position items within the grid lets us do a lot of the formatting without using frames and explicitly setting the width/height to different ratios.
		if(mode == "Landscape") {
			// Eleven equal star columns give each column one eleventh of the card width.
			ColumnDefinitions = [
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
			];

			// Five equal rows share the height left after the 5-unit top padding, roughly 23 units
			// each from the remaining 115.
			RowDefinitions = [
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
			];
        } else if(mode == "Portrait") {
			// Portrait uses nine columns, so a one-column span is a ninth of the width rather than
			// an eleventh.
			ColumnDefinitions = [
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
			];

			RowDefinitions = [
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
			];
		}

		// Every view argument is null here, so this call only empties the grid; the views appear
		// once the caller invokes AddChildren with them.
		AddChildren(mode);
	}

	public void AddChildren(string mode, StackLayout? imageView = null, DataListCellLabel? skuLabel = null, DataListCellLabel? descriptionLabel = null, DataListCellLabel? qtyHeader = null, DataListCellLabel? qtyLabel = null) {
		// Clearing first lets this run again, for example after a mode change, without adding the
		// same views twice.
		this.Children.Clear();

		if(mode == "Landscape") {
			// A non-null qtyLabel requires a non-null qtyHeader, because the header is added with
			// it.
			if(qtyLabel != null) {
				qtyLabel.FontSize = 20;
				// The header and the value share column arguments and differ only in row
				// arguments, so the value sits below the header.
				this.AddWithSpan(qtyHeader!, 9, 11, 0, 1);
				this.AddWithSpan(qtyLabel!, 9, 11, 2, 3);
			}
			if(imageView != null) {
				// Negative left padding pulls the image content left past its cell edge, by 75
				// here and 35 in portrait.
				imageView.Padding = new Thickness(-75, 5, 0, 0);
				this.AddWithSpan(imageView, 0, 3, 1, 6);
			}
			if(skuLabel != null) {
				skuLabel.FontSize = 20;
				// The negative left margin shifts the SKU text left into the columns given to the
				// image.
				skuLabel.Margin = new Thickness(-68, 0, 0, 0);
				this.AddWithSpan(skuLabel, 3, 11, 0, 1);
			}
			if(descriptionLabel != null) {
				descriptionLabel.Margin = new Thickness(-68, 0, 0, 3);
				this.AddWithSpan(descriptionLabel, 3, 11, 2, 4);
			}
        } else {
			if(qtyLabel != null) {
				qtyLabel.FontSize = 20;
				qtyLabel.HorizontalOptions = LayoutOptions.Center;
				// qtyHeader is dereferenced directly here, so passing qtyLabel without it throws.
				qtyHeader!.HorizontalOptions = LayoutOptions.Center;
				this.AddWithSpan(qtyHeader, 6, 8, 0, 1);
				this.AddWithSpan(qtyLabel, 6, 8, 2, 3);
			}
			if(imageView != null) {
				imageView.Padding = new Thickness(-35, 5, 0, 0);
				this.AddWithSpan(imageView, 0, 3, 0, 3);
			}
			if(skuLabel != null) {
				// Portrait gives the SKU a 15 font inside a three-column span, against 20 across
				// eight columns in landscape.
				skuLabel.FontSize = 15;
				skuLabel.Margin = new Thickness(-30, 0, -2, 0);
				this.AddWithSpan(skuLabel, 3, 6, 0, 1);
			}
			if(descriptionLabel != null) {
				descriptionLabel.Margin = new Thickness(-28, 0, 0, 0);
				this.AddWithSpan(descriptionLabel, 3, 6, 2, 3);
			}
		}
	}
}
