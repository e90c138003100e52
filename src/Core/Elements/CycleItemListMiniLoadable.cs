/*
 * Shows a compact list of the rows passed in, under a two-column header whose captions change at
 * run time. The constructor reads four localized captions and builds the header with a padded
 * first label and a plain second one, both blank at first. It subscribes to five messages sent by
 * CycleCountItemListMiniCell, and each message switches the header to serial only, lot and expiry,
 * lot only, expiry only, or expected only. The given rows are bound directly, with no loading or
 * grouping.
 */
using Core.Rest;
using Microsoft.Maui.Controls;

namespace Core.Elements
{
    public class CycleItemListMiniLoadable : DataListLoadable<ItemMaster>
    {
        /// <summary>
        /// Localized captions read once in the constructor and used by the header message handlers.
        /// </summary>
        private string mSerial;
        private string mLotNumber;
        private string mExp;
        private string mExpected;

        public CycleItemListMiniLoadable(List<ItemMaster> skuItems) : base(ListViewCachingStrategy.RecycleElement, false)
        {
            {
                mSerial = TelriLia.ZenStrings.SerialNumber;
                mLotNumber = TelriLia.ZenStrings.LotNumber;
                mExp = TelriLia.ZenStrings.Expiry;
                mExpected = TelriLia.ZenStrings.Expected;

                // Two equal star columns; the handlers later set the second one to zero stars to
                // hide it.
                _Header.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };

                var headerOne = new DataListCellLabel();
                headerOne.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText,
                    AppColors.ListHeaderTextDark);
                headerOne.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                    AppColors.ListHeaderBackgroundDark);

                var headerTwo = new DataListCellLabel();
                headerTwo.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText,
                    AppColors.ListHeaderTextDark);
                headerTwo.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                    AppColors.ListHeaderBackgroundDark);

                // Both captions stay empty until the first header message arrives.
                headerOne.Text = "";
                headerTwo.Text = "";

                headerOne.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText,
                    AppColors.ListHeaderTextDark);
                headerTwo.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText,
                    AppColors.ListHeaderTextDark);

                // Only the first label is wrapped, so it alone gets the 5-unit left padding; in
                // dark theme the wrapper uses the page background rather than the header
                // background.
                var cont = new ContentView();
                cont.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                    AppColors.PageBackgroundDark);
                cont.Content = headerOne;
                cont.Content.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground,
                    AppColors.PageBackgroundDark);
                cont.Padding = new(5, 0, 0, 0);
                _Header.Add(cont, 0, 0);
                _Header.Add(headerTwo, 1, 0);

                // The header keeps a fixed height of 20 units whatever layout is chosen.
                _Header.HeightRequest = 20;

                // Each handler changes the labels on the main thread, where view changes must be
                // made; this instance is the subscriber and only senders of the cell type are
                // handled.
                MessagingCenter.Subscribe(this, "CycleDataItemHeaderChanged1", (CycleCountItemListMiniCell sender) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        headerOne.Text = mSerial;
                        headerTwo.IsVisible = false;
                        // Widths of 1 and 0 stars give the first column all the space, so a
                        // 300-unit header splits 300 and 0.
                        _Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        _Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                    });
                });

                // The only layout that shows both captions, lot and expiry, each taking half the
                // width.
                MessagingCenter.Subscribe(this, "CycleDataItemHeaderChanged2", (CycleCountItemListMiniCell sender) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        headerOne.Text = mLotNumber;
                        headerTwo.Text = mExp;
                        headerTwo.IsVisible = true;
                        _Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        _Header.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                    });
                });

                // Shows only the lot caption, with the second column collapsed.
                MessagingCenter.Subscribe(this, "CycleDataItemHeaderChanged3", (CycleCountItemListMiniCell sender) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        headerOne.Text = mLotNumber;
                        headerTwo.IsVisible = false;
                        _Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        _Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                    });
                });

                // Shows only the expiry caption, with the second column collapsed.
                MessagingCenter.Subscribe(this, "CycleDataItemHeaderChanged4", (CycleCountItemListMiniCell sender) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        headerOne.Text = mExp;
                        headerTwo.IsVisible = false;
                        _Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        _Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                    });
                });

                // Shows only the expected caption, with the second column collapsed.
                MessagingCenter.Subscribe(this, "CycleDataItemHeaderChanged5", (CycleCountItemListMiniCell sender) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        headerOne.Text = mExpected;
                        headerTwo.IsVisible = false;
                        _Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        _Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                    });
                });

                // build details list
                _Table.RowHeight = 40;
                // In dark theme the table background uses the even-row cell color.
                _Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground,
                    AppColors.ListCellBackgroundEvenDark);
                _Table.ItemTemplate = new DataTemplate(typeof(CycleCountItemListMiniCell));
                // The refresh is ended right away because no asynchronous load runs for this list.
                _Table.EndRefresh();

                // The list passed in is bound as it is; a plain List does not report changes, so
                // rows added to it later do not show.
                MainThread.BeginInvokeOnMainThread(() => { _Table.ItemsSource = skuItems; });
            }
        }
    }
}
