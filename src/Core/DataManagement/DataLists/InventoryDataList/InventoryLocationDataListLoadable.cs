/*
 * Lists the locations holding one item master, under a two-column header for location and
 * quantity. The constructor stores the item master id and starts a fetch. LoadDataListAsync then
 * starts a fresh fetch and falls back to locally stored locations when offline. It numbers each
 * row and hands the list to the table.
 */
using Core.Lang;
using Core.Rest;
using Core.TelriLia;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics.Platform;

namespace Core.Elements
{
    public class InventoryLocationDataListLoadable : DataListLoadable<InventoryItemLocation>
    {
        public List<InventoryItemLocation> _InventoryItems;
        private bool _Modified = false;
        /// <summary>
        /// Id of the item master whose locations are listed; every reload reuses it.
        /// </summary>
        private int IMasterId;

        public InventoryLocationDataListLoadable(int imasterid) :
            base(ListViewCachingStrategy.RetainElement, false)
        {
            IMasterId = imasterid;
            // The constructor already starts a request, and LoadDataListAsync replaces this task
            // with a new one before awaiting.
            _AsyncAction = RestManager.GetItemLocationsAsync(imasterid);

            SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven,
                AppColors.ListCellBackgroundEvenDark);

            // The location column is twice as wide as the quantity column.
            _Header.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            var label = new DataListCellLabel();
            label.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);

            label.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                AppColors.ListHeaderBackgroundDark);
           


            var label2 = new DataListCellLabel();
            label2.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);

            label2.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                AppColors.ListHeaderBackgroundDark);


            label.Text = ZenStrings.Location;
            label2.Text = string.Format(Lexicon.GetField("ITEMMASTER", "IMFQTY"));

            // Only the location label is wrapped, giving it a 10-unit left padding on a background
            // that matches the header.
            var labelContent = new ContentView();
            labelContent.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                AppColors.PageBackgroundDark);
           
            labelContent.Content = label;
            labelContent.Padding = new Thickness(10, 0, 0, 0);


            _Header.Add(labelContent, 0, 0);
            _Header.Add(label2, 1, 0);

            _Table.ItemTemplate = new DataTemplate(typeof(InventoryLocationItemDataListCell));
            _Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        }

        public override async Task LoadDataListAsync()
        {
            // The table shows an empty list while the refresh runs.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.BeginRefresh();
                _Table.ItemsSource = null;
                _Table.ItemsSource = new List<InventoryItemLocation>();
            });

            try
            {
                if (_InventoryItems != null) _InventoryItems.Clear();
                _AsyncAction = RestManager.GetItemLocationsAsync(IMasterId);
                try
                {
                    _InventoryItems = await _AsyncAction;
                }
                catch (OfflineException)
                {
                    // When offline, locations come from OfflineManager instead of the REST call.
                    // Other errors are ignored. _InventoryItems then stays cleared, or stays null
                    // on a first load, in which case the outer catch skips the rest and the table
                    // keeps its empty list.
                    _InventoryItems = OfflineManager.GetInvetoryItemLocations(IMasterId);
                }
                catch (Exception)
                {
                }


                // Each row gets its position as ColorIndex: 0 for the first row, 1 for the second,
                // and so on.
                for (var i = 0; i < _InventoryItems.Count; i++)
                    _InventoryItems[i].ColorIndex = i;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _Table.ItemsSource = _InventoryItems;
                });
            }
            catch (Exception)
            {
            }

            // Queued on every path, including swallowed errors, so each refresh that started above
            // is ended.
            MainThread.BeginInvokeOnMainThread(() => { _Table.EndRefresh(); });
        }
    }
}
