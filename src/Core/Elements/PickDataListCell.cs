/*
 * Shows one order as a row in a picking list, with six equal columns: order number (with an
 * optional partial-allocation icon), ordered date, customer name, ordered count, picked count and
 * a progress bar. The three middle columns collapse in portrait mode. The mode is read from
 * PickingPage.ScreenMode when the cell is built and then changed by PickingPage messages. The
 * counts and the progress come either from the bound Order when the binding context changes, or
 * from awaiting _AsyncAction in LoadItemDataListAsync. When the progress is exactly 1, the order
 * is recorded as completed in one of PickingPage's static progress lists.
 */
using Core.Classes;
using Core.Data;
using Core.Rest;
using Sentry;
using System.Threading.Tasks;

namespace Core.Elements;

public class PickDataListCell : ViewCell
{
    /// <summary>
    /// Must be assigned before LoadItemDataListAsync runs, which awaits it to get the counts.
    /// </summary>
    protected Task<OrderCount> _AsyncAction;
    public DataListCellLabel colOne;
    public DataListCellLabel colTwo;
    public DataListCellLabel colThree;
    public DataListCellLabel colFour;
    public DataListCellLabel colFive;
    public Image colSeven;
	public ColorProgressBar colSix;

    public ContentView cv;
    public ContentView cvTwo;

    public PickDataListCell() : base()
    {
        // Six star columns of weight 1 share the width equally until portrait mode sets columns
        // 2–4 to zero.
        DataListCellGrid grid = new DataListCellGrid()
        {
            ColumnDefinitions = new Microsoft.Maui.Controls.ColumnDefinitionCollection
            {
                new Microsoft.Maui.Controls.ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new Microsoft.Maui.Controls.ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new Microsoft.Maui.Controls.ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new Microsoft.Maui.Controls.ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new Microsoft.Maui.Controls.ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new Microsoft.Maui.Controls.ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
            }
        };

        grid.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

        colOne = new DataListCellLabel();
        colTwo = new DataListCellLabel();
        colThree = new DataListCellLabel();
        colFour = new DataListCellLabel();
        colFive = new DataListCellLabel();
        // Hidden until OnBindingContextChanged shows it for a partially allocated order.
        colSeven = new Image{IsVisible = false, Source = "partialAllocationerrororange.png"};
        colSix = new ColorProgressBar{ ProgressColor = AppColors.ListProgressBar };

        colOne.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        colTwo.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        colThree.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        colFour.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        colFive.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

        colOne.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
        colTwo.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
        colThree.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
        colFour.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
        colFive.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

        // Reading the static mode here makes a cell created after a rotation match the current
        // layout. A zero-star width gives a column no share of the space, so the remaining three
        // columns split the whole width.
        if(PickingPage.ScreenMode != null && PickingPage.ScreenMode == "PickListPortrait")
        {
            colThree.IsVisible = false;
            colFour.IsVisible = false;
            colFive.IsVisible = false;

            // Indices 2, 3 and 4 are the columns holding colThree, colFour and colFive.
            grid.ColumnDefinitions[2].Width = new GridLength(0,GridUnitType.Star);
            grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
            grid.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Star);

        }
        else
        {
            colThree.IsVisible = true;
            colFour.IsVisible = true;
            colFive.IsVisible = true;

            grid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);

        }

        StackLayout stackLayout = new StackLayout()
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start, 
            VerticalOptions = LayoutOptions.Center
        };

        stackLayout.Children.Add(colOne);
        stackLayout.Children.Add(colSeven);

        cv = new ContentView();

        // Only when the setting equals 1 does the partial-allocation icon sit beside the order
        // number. Otherwise colSeven is never placed in the layout, and setting its visibility has
        // no visible effect.
        if (App.Settings.enablepartialorders == 1)
        {
            cv.Content = stackLayout;
        }
        else
        {
            cv.Content = colOne;
        }

        cv.Padding = new Thickness(10,0,-2,0);

        grid.ColumnSpacing = 0;
        grid.RowSpacing = 0;

        cvTwo = new ContentView();

        colSix.VerticalOptions = LayoutOptions.Center;

        cvTwo.Content = colSix;
        cvTwo.Padding = new Thickness(0,0,5,0);

        // Only three labels are bound. colFour, colFive and colSix are set in code from the
        // order's counts.
        colOne.SetBinding(Label.TextProperty, "OrderNumber");
        // The format gives a two-digit month, two-digit day and four-digit year, with slashes
        // between them.
        colTwo.SetBinding(Label.TextProperty, "OrderedDate", stringFormat: "{0:MM/dd/yyyy}");
		colThree.SetBinding(Label.TextProperty, "CustomerFullName");

        grid.Add(cv, 0, 0);
        grid.Add(colTwo, 1, 0);
        grid.Add(colThree, 2, 0);
        grid.Add(colFour, 3, 0);
        grid.Add(colFive, 4, 0);
        grid.Add(cvTwo, 5, 0);

        View = grid;

        // Each cell subscribes with itself as the subscriber and PickingPage as the sender type.
        // The handlers capture the local grid, so they resize this cell's columns directly,
        // mirroring the constructor's two branches.
        MessagingCenter.Subscribe(this, "PickListLandscape", (PickingPage sender) =>
        {
            colThree.IsVisible = true;
            colFour.IsVisible = true;
            colFive.IsVisible = true;

            grid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
        });

		MessagingCenter.Subscribe(this, "PickListPortrait", (PickingPage sender) =>
		{
            colThree.IsVisible = false;
            colFour.IsVisible = false;
            colFive.IsVisible = false;

			grid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
			grid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
			grid.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Star);
		});
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // The as-cast yields null for a null context or a non-Order context, and the whole update
        // is then skipped.
        var order = this.BindingContext as Order;

        if(order != null)
        {
            colSeven.IsVisible = order.PartiallyAllocated;

            // The counts are copied into doubles so that the ratio below is fractional.
            double pickedCount = order.PickedCount;
            double dropShipCount = order.DropShipCount;
		    double orderedCount = order.OrderedCount;

		    colFour.Text = orderedCount.ToString();
		    colFive.Text = pickedCount.ToString();
		    // Drop-shipped lines count toward completion. For example, picked 3, drop-shipped 1
		    // and ordered 8 gives 0.5. If nothing is picked, the progress is 0 even when there are
		    // drop-ship lines.
		    if(pickedCount > 0)
			    colSix.Progress = (pickedCount + dropShipCount)/orderedCount;
		    else
			    colSix.Progress = 0.0;

            // Only an exact ratio of 1 counts as complete. For example, picked 6, drop-shipped 2
            // and ordered 8 gives 8/8.
            if (colSix.Progress == 1)
            {
                // A positive CustomerOrderId marks a customer order. Otherwise the transfer id is
                // used, and the same test picks which static list receives the entry.
                var completedOrder = new OrderProgress() { OrderId = (order.CustomerOrderId > 0 ? order.CustomerOrderId : order.TransferOrderId), IsCompleted = 1 };

                var sites = order.CustomerOrderId > 0 ? PickingPage.percentComplete : PickingPage.transferPercentComplete;

                // Check if the item with the same OrderId already exists in the list
                var existingItem = sites.FirstOrDefault(p => p.OrderId == completedOrder.OrderId);
                // Removing any entry with the same OrderId before adding keeps one entry per order
                // from this path, even when the cell is rebound repeatedly.
                if (existingItem != null)
                {
                    // Remove the existing item if it exists
                    sites.Remove(existingItem);

                }

                // Add the new item
                sites.Add(completedOrder);
            }
        }
    }
    
    public async Task LoadItemDataListAsync()
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
            // label updates are posted to the main thread below.
            var counts = await _AsyncAction.ConfigureAwait(false);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A null result is replaced with all-zero counts, so the labels show "0" and the
                // progress is 0.
                if (counts == null)
                {
                    counts = new OrderCount
                    {
                        AllocatedCount = 0,
                        DropShipCount = 0,
                        NonMaterialCount = 0,
                        OrderedCount = 0,
                        PickedCount = 0,
                        ShippedCount = 0
                    };
                }

                colFour.Text = counts.OrderedCount.ToString();
                colFive.Text = counts.PickedCount.ToString();

                // Same formula as OnBindingContextChanged, but computed from the awaited counts
                // instead of the bound Order's own fields.
                if (counts.PickedCount != 0)
                    colSix.Progress = (counts.PickedCount + counts.DropShipCount) / counts.OrderedCount;
                else
                    colSix.Progress = 0.0;

                if(colSix.Progress == 1)
                {
                    // This is a hard cast, so a non-Order context throws inside the posted action.
                    // A null context just skips recording.
                    var order = (Order)this.BindingContext;
                    var completedOrder = new OrderProgress();
                        
                    if(order != null)
                    {
                        if (order.CustomerOrderId > 0)
                        {
                            completedOrder.OrderId = order.CustomerOrderId;
                            completedOrder.IsCompleted = 1;
                            // Unlike OnBindingContextChanged, this path appends without first
                            // removing an existing entry for the same OrderId.
                            PickingPage.percentComplete.Add(completedOrder);
                        }

                        else
                        {
                            completedOrder.OrderId = order.TransferOrderId;
                            completedOrder.IsCompleted = 1;
                            PickingPage.transferPercentComplete.Add(completedOrder);
                        }
                    }
                }
            });
        }
        catch(Exception e) {
            // Catches failures from awaiting the task. Code inside the main-thread action runs
            // later, outside this try block.
            App.ReportException(e);
        }
    }
}
