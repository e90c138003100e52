/*
 * Displays one ItemMaster as a list row whose four equal star-width columns are bound to Serial,
 * LotNumber, ExpirationDate and Expected. The constructor builds the grid, the data labels and a
 * matching set of bold header labels whose texts come from ZenStrings. Each time the cell appears
 * it picks one layout from the fields that are filled in. It collapses the unused columns to zero
 * width, hides their views and sends a numbered MessagingCenter message naming the chosen layout.
 * When the binding context changes, the cell subscribes once to "CycleDataItemSelected" from
 * CycleCountDetailPage.
 */
using System;
using Core.Rest;
using Core.TelriLia;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Core.Elements
{
    public class CycleCountItemListMiniCell : ViewCell
    {
        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public DataListCellLabel colThree;
        public DataListCellLabel colFour;
        public DataListCellLabel colOneHeader;
        public DataListCellLabel colTwoHeader;
        public DataListCellLabel colThreeHeader;
        public DataListCellLabel colFourHeader;
        public ContentView cv;
        public ContentView cvHeader;
        string mSerial;
        string mLotNumber;
        string mExp;
        string mExpected;
        DataListCellGrid grid;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The alreadySubscribed guard keeps the cell at one subscription, even though the
            // binding context changes many times. The flag is set only after a non-null context
            // arrives, so a null context leaves it false and the next change tries again. The
            // direct cast throws if the context is not an ItemMaster.
            if (!alreadySubscribed)
            {
                var tempItem = (ItemMaster)this.BindingContext;
                if (tempItem != null)
                {
                    alreadySubscribed = true;

                    MessagingCenter.Subscribe<CycleCountDetailPage>(this, "CycleDataItemSelected",

                    (sender) =>
                    {

                        // The handler reads BindingContext again when the message arrives, so it
                        // sees the item bound at that moment rather than the one captured when it
                        // subscribed.
                        tempItem = (ItemMaster)this.BindingContext;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                  
                        });
                    });
                }

            }

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The item is read before dispatching to the main thread. A null context skips all
            // layout work below.
            var ccli = (ItemMaster)this.BindingContext;


            Device.BeginInvokeOnMainThread(() =>
            {
                if (ccli != null)
                {
                    // This replaces the bound ExpirationDate text with a date-only format. A null
                    // date formats to an empty string.
                    colThree.Text = String.Format("{0:MM/dd/yyyy}", ccli.ExpirationDate);
                    if (ccli.Serial != null && ccli.Serial != "")
                    {
                        // Serial is tested first, so a serialised item shows only column 0 (cv
                        // with colOne), even if it also has a lot or an expiry.
                        grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                        colTwo.IsVisible = false;
                        colThree.IsVisible = false;
                        colFour.IsVisible = false;
                        MessagingCenter.Send(this, "CycleDataItemHeaderChanged1");
                    }
                    else if (ccli.ExpirationDate.HasValue && ccli.LotNumber != null && ccli.LotNumber != "")
                    {
                        // Expiry plus lot keeps columns 1 and 2. With columns 0 and 3 at zero,
                        // each remaining 1* column gets half the row. For example, Serial "",
                        // LotNumber "A1" and a date lead here and send
                        // CycleDataItemHeaderChanged2.
                        grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                        colOne.IsVisible = false;
                        cv.IsVisible = false;
                        colFour.IsVisible = false;
                        MessagingCenter.Send(this, "CycleDataItemHeaderChanged2");
                    }
                    else if (ccli.LotNumber != null && ccli.LotNumber != "")
                    {
                        // Lot without expiry keeps only column 1, so the lot number takes the full
                        // width.
                        grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                        colOne.IsVisible = false;
                        cv.IsVisible = false;
                        colThree.IsVisible = false;
                        colFour.IsVisible = false;
                        MessagingCenter.Send(this, "CycleDataItemHeaderChanged3");
                    }
                    else if (ccli.ExpirationDate.HasValue)
                    {
                        // Expiry without lot keeps only column 2. This branch is reached only when
                        // Serial and LotNumber are both null or empty.
                        grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                   
                        colOne.IsVisible = false;
                        cv.IsVisible = false;
                        colTwo.IsVisible = false;
                        colFour.IsVisible = false;
                        MessagingCenter.Send(this, "CycleDataItemHeaderChanged4");
                    } else
                    {
                        // With no serial, lot or expiry, only the Expected column remains.
                        grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                        grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                        colOne.IsVisible = false;
                        cv.IsVisible = false;
                        colTwo.IsVisible = false;
                        colThree.IsVisible = false;
                        // The constructor hides colFour, so it has to be shown explicitly here. No
                        // other branch turns it on.
                        colFour.IsVisible = true;
                        MessagingCenter.Send(this, "CycleDataItemHeaderChanged5");
                    }
           
                }
            });
        }
        public  CycleCountItemListMiniCell ()
        {
             // The localized header texts are read once per cell and used as the header label
             // texts below.
             mSerial = ZenStrings.SerialNumber;
             mLotNumber = ZenStrings.LotNumber;
             mExp = ZenStrings.Expiry;
             mExpected = ZenStrings.Expected;

            // There are four columns of 1* each, so every column starts at a quarter of the row
            // width. OnAppearing reshapes the row by setting widths to 0*.
            grid = new DataListCellGrid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(){
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },

                RowDefinitions = new RowDefinitionCollection(){
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                }

            };

            grid.ColumnSpacing = 0;
            grid.RowSpacing = -1;

            colOneHeader = new DataListCellLabel { Text = mSerial };
            colOneHeader.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            colOneHeader.FontAttributes = FontAttributes.Bold;

            colTwoHeader = new DataListCellLabel { Text = mLotNumber };
            colTwoHeader.FontAttributes = FontAttributes.Bold;
            colTwoHeader.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            colThreeHeader = new DataListCellLabel { Text = mExp };
            colThreeHeader.FontAttributes = FontAttributes.Bold;
            colThreeHeader.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            colFourHeader = new DataListCellLabel { Text = mExpected};
            colFourHeader.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors. ListCellBackgroundEvenDark);
            colFourHeader.FontAttributes = FontAttributes.Bold;

            // cvHeader wraps the serial header with the same padding that cv gives the serial data
            // label, so header and data line up.
            cvHeader = new ContentView { Content = colOneHeader };
            cvHeader.Padding = new Thickness(5, 0, -2, 0);


            colOne = new DataListCellLabel();
            colOne.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            colOne.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            colTwo = new DataListCellLabel();
            colTwo.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            colTwo.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            colThree = new DataListCellLabel();
            colThree.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            colThree.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            colFour = new DataListCellLabel();
            colFour.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            colFour.SetAppThemeColor(ContentView.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            // Column 0 holds cv, not colOne directly. That is why each branch that drops the
            // serial column hides cv as well as colOne.
            cv = new ContentView { Content = colOne };
            cv.Padding = new Thickness(5, 0, -2, 0);



            // colFour starts hidden. Only the final branch in OnAppearing shows it.
            colFour.IsVisible = false;
            new DataListCellLabel().SetBinding(Label.TextProperty, new Binding("IMasterId"));
            // These binding paths resolve against ItemMaster properties of the same names.
            colOne.SetBinding(Label.TextProperty, new Binding("Serial"));
            colTwo.SetBinding(Label.TextProperty, new Binding("LotNumber"));
            colThree.SetBinding(Label.TextProperty, new Binding("ExpirationDate"));
            colFour.SetBinding(Label.TextProperty, new Binding("Expected"));
            // The column indexes used here match the ColumnDefinitions indexes that OnAppearing
            // zeroes.
            grid.Add(cv, 0, 0);
            grid.Add(colTwo, 1, 0);
            grid.Add(colThree, 2, 0);
            grid.Add(colFour, 3, 0);
            this.View = grid;
        }
        /// <summary>
        /// Set once the MessagingCenter subscription exists, and never cleared.
        /// </summary>
        bool alreadySubscribed = false;
    }
}
