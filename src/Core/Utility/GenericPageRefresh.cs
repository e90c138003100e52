/*
 * Reacts to connectivity changes or data reloads by updating whatever page is on screen.
 * RefreshPage takes the top page of the main navigation stack and runs a series of independent
 * checks on the main thread. Pages that need the network get an alert and are sent back to the
 * root when the device is offline. When online, they reload their lists, get a refresh message or
 * get a snackbar. NavigateToHomePageFromCurrentPage shows the alert, closes every modal and pops
 * to root.
 */
using Core.Data;
using Core.Lang;
using Core.Rest;
using Core.Views;
using Microsoft.Maui.Networking;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Core.Helpers;
using CommunityToolkit.Maui.Alerts;
using System.Timers;
using static Core.TelriLia.ZenStrings;

namespace Core.Classes
{
    public static class GenericPageRefresh
    {
        /// <summary>
        /// This is async void, so callers cannot await it. Exceptions raised after its first await
        /// do not reach the caller's try blocks.
        /// </summary>
        public static async void NavigateToHomePageFromCurrentPage(Page currentPage, string alertTitle, string alertMessage, string alertAccept, string alertCancel = "")
        {
            // An empty or null alertCancel shows a one-button alert. Otherwise the alert has
            // accept and cancel buttons.
            if (String.IsNullOrEmpty(alertCancel))
            {
                await currentPage.DisplayAlert(alertTitle, alertMessage, alertAccept);
            }
            else
            {
                await currentPage.DisplayAlert(alertTitle, alertMessage, alertAccept, alertCancel);
            }


            bool modalsOpen = true;
            // Pops modals one at a time until a pop throws, and that exception is what ends the
            // loop. All modals must be closed before PopToRootAsync can show the root page.
            while (modalsOpen)
            {
                try
                {
                    await App.Current.MainPage.Navigation.PopModalAsync();
                }
                catch (Exception)
                {
                    modalsOpen = false;
                }
            }

            await App.Current.MainPage.Navigation.PopToRootAsync();
        }

        public static void RefreshPage(bool fromReconnect = false, bool changedWarehouse = false)
        {
            // This function is responsible for refreshing any page that has a list within it, used to refresh pages automatically when dealing with online and offline
            var currentPage = Enumerable.Last(App.Current.MainPage.Navigation.NavigationStack); // Currently displayed page
            // These alert texts are read before the work is queued to the main thread, so the
            // lambda uses these captured values.
            string offlineToRootTitle = OfflineCurrentPageToRootHeader;
            string offlineToRootMessage = OfflineCurrentPageToRootBody;
            string offlineToRootAccept = Ok;

            // Each block below has its own try/catch, so a failure in one check does not skip the
            // later checks.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Covers the inventory list, inventory location and stock adjust pages. When
                    // offline they return to the root. When online they reload the shared static
                    // InventoryList list view.
                    if (currentPage != null && typeof(InventoryList) == currentPage.GetType() || typeof(InventoryLocationPage) == currentPage.GetType() || typeof(StockAdjustPage) == currentPage.GetType())
                    {
                        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                        }
                        else
                        {
                            InventoryList.InventoryListView.ReloadDataList();
                        }
                    }
                }
                catch (Exception)
                { }

                try
                {
                    // Runs on every call, whatever page is showing. If the static list is not set
                    // up, the empty catch swallows the error.
                    CycleCountPage.CycleCountList.LoadDataList();
                }
                catch (Exception)
                { }

                try
                {
                    // The move inventory page is only sent to the root when offline. Nothing is
                    // reloaded for it when online.
                    if (currentPage != null && typeof(MoveInventoryPage) == currentPage.GetType() && Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                    }
                }
                catch (Exception)
                { }
                
                try
                {
                    if (currentPage != null && typeof(PickingPage) == currentPage.GetType())
                    {
                        PickingPage pickingPage = (PickingPage)currentPage;
                        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                        }
                        else
                        {
                            pickingPage.ReloadList();
                        }
                        
                    }
                }
                catch (Exception)
                { }

                try
                {
                    // Unlike the other checks, this one searches the whole navigation stack. A
                    // pick page buried under other pages still forces a return to the root when
                    // offline.
                    List<PickCOPage> COPickingPages = App.Current.MainPage.Navigation.NavigationStack.OfType<PickCOPage>().ToList();
                    List<PickTOPage> TOPickingPages = App.Current.MainPage.Navigation.NavigationStack.OfType<PickTOPage>().ToList();
                    
                    if (COPickingPages.Count > 0 || TOPickingPages.Count > 0)
                    {
                        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            NavigateToHomePageFromCurrentPage(currentPage, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
                        }
                    }
                }
                catch (Exception)
                { }
                try
                {
                    if (currentPage != null && typeof(ReceivePage) == currentPage.GetType())
                    {
                        // The receive page is not reloaded directly. It gets a
                        // "RefreshReceivePage" message through the shared weak-reference
                        // messenger.
                        WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("RefreshReceivePage")));
                    }
                }
                catch (Exception)
                { }

                try
                {
                    if (currentPage != null && typeof(TransferOrderRequestPage) == currentPage.GetType())
                    {
                        TransferOrderRequestPage transferOrderRequestPage = (TransferOrderRequestPage)currentPage;
                        
                        // fromReconnect takes priority over changedWarehouse. After a reconnect
                        // the user gets a four-second snackbar that reloads only on tap, while a
                        // warehouse change reloads at once.
                        if (fromReconnect)
                        {
                            await new Snackbar
                            {
                                Text = "Background sync finished downloading data, pull down to refresh or tap this button",
                                Action = async () => 
                                {
                                    try
                                    {
                                        await transferOrderRequestPage.ReloadList();
                                    }
                                    catch(Exception)
                                    {

                                    }
                                },
                                ActionButtonText = "Update List",
                                Duration = TimeSpan.FromSeconds(4)
                            }.Show();
                        }
                        else if (changedWarehouse)
                        {
                            await transferOrderRequestPage.ReloadList();
                        }
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    // The login page's SSOAvailable is refreshed from App.CanUseSSO on every call.
                    if (currentPage != null && typeof(LoginPage) == currentPage.GetType())
                    {
                        ((LoginPage)currentPage).SSOAvailable = App.CanUseSSO;
                    }
                }
                catch (Exception)
                {

                }
            });
        }
    }
}
