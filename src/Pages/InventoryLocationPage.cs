/*
 * Page that lists the stock locations of a single item, loaded by
 * InventoryLocationDataListLoadable from the item's IMasterId. Any selection is cleared at once,
 * so the list is display-only. The list is the page's only content, wrapped in a padded stack.
 */
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Rest;
using Core.TelriLia;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace Core
{
    public class InventoryLocationPage : ContentPage
    {
        private string mInventory;

        private string offlineToRootTitle;
        private string offlineToRootMessage;
        private string offlineToRootAccept;

        private InventoryLocationDataListLoadable InventoryLocationListView;

        public InventoryLocationPage(InventoryItem imaster)
        {
            HideSoftInputOnTapped = true;
            Title = ZenStrings.Inventory;
            SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            InitLexicon();
           

            // Connectivity is checked once, here; the page is still built after starting the
            // navigation home.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
            }

            InventoryLocationListView = new InventoryLocationDataListLoadable(imaster.IMasterId);

            // Each selection is cleared on the main thread, so rows never stay highlighted.
            InventoryLocationListView.Table.ItemSelected += async (sender, e) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (InventoryLocationListView.Table.SelectedItem != null)
                    {
                        InventoryLocationListView.Table.SelectedItem = null;
                    }
                });
            };

            StackLayout popContent = new StackLayout() { Padding = new Thickness(20, 20, 20, 20) };

            popContent.Children.Add(InventoryLocationListView);

            Content = popContent;

            // Unlike InventoryList, data loads directly in the constructor rather than on a Loaded
            // event.
            InventoryLocationListView.LoadDataList();

        }

        private void InitLexicon()
        {
            mInventory = ZenStrings.Inventory;
            offlineToRootTitle = ZenStrings.OfflineCurrentPageToRootHeader;
            offlineToRootMessage = ZenStrings.OfflineCurrentPageToRootBody;
            offlineToRootAccept = ZenStrings.Ok;
        }
    }
}
