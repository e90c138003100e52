using Core.Data;
using CommunityToolkit.Maui.Views;
using Core.Views;


namespace Core.Views;

public class WarehousePopupPage : ContentPage
{
    /// <summary>
    /// This will be changed once an item is selected
    /// </summary>
    private bool PopupExited = false;
    /// <summary>
    /// This is just a warehouse selection popup.
    /// </summary>
    public WarehousePopupPage()
	{
        BackgroundColor = Colors.Transparent;
        //Make sure the warehouse popup isn't the full size of the screen 

        Padding = new Thickness(40, 40, 40, 40);

        Picker warehousePicker = new Picker()
        {
            Title = "Select Warehouse to Change to",
            TextColor = AppColors.CancelButtonBackground,
        };
        var warehouses = WarehouseDataAccess.GetWarehouses();
        foreach (var warehouse in warehouses)
        {
            warehousePicker.Items.Add(warehouse.whname);
        }
        Content = warehousePicker;
        //Give it focus so that the warehouse gets changed after selecting from the dropdown
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Posted so focus is requested after the constructor returns and the picker is the
            // page content.
            warehousePicker.Focus();
        });
        warehousePicker.SelectedIndexChanged += (sender, e) =>
        {
            // Set before popping so the Unfocused event that follows a selection does not pop the
            // modal a second time.
            PopupExited = true;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();
            });
        };
        // Dismissing the picker without choosing still closes the popup.
        warehousePicker.Unfocused += (sender, e) =>
        {
            if (!PopupExited)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();
                });
            }
        };
    }
}
