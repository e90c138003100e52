/*
 * Runs the counting screen for one cycle count location: a scan or search bar, the location's item
 * list, and Cancel, Save Draft and Complete buttons, plus a toolbar menu for completing the
 * location, adding an unexpected item or removing the location. The constructor loads any stored
 * draft counts, hands them to the item list and wires every command, while OnAppearing builds the
 * layout the first time it runs. Counts are edited in CountModal pages opened from a list tap or a
 * search match. ProcessCycleCountLocation copies every row into the static ItemsToSave, then posts
 * the counts, saves them locally as a draft, or stores them offline. After that it updates the
 * offline cycle count's progress and the warehouse stock, forces a sync and pops the page. The
 * savePressed field is shared by the complete, draft and remove paths so that only one of them
 * runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Core.Elements;
using Core.Helpers;
using Core.Rest;
using Core.Views;
using Core.Views.Elements;
using Core.TelriLia;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using XLabs.Forms.Controls;

namespace Core
{
    /// <summary>
    /// Page bound to the single CycleCountLocation passed to its constructor. Several public static
    /// fields (ItemsToSave, currentMessageSKU, SelectedItemStatic, itemSearchBar, LastCompletedSku,
    /// LastCancelledSku) belong to the type, not to one page, so each new page resets or overwrites
    /// them.
    /// </summary>
    public class CycleCountDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the location's rows. GroupedItems is the full set of rows, while Table.ItemsSource
        /// can be narrowed to a filtered subset while the search bar has focus.
        /// </summary>
        private CycleItemListLoadable CycleCountItemList;
        private CycleCountLocation CycleCountLocation;
        private EnhancedButton cancelButton;
        private EnhancedButton saveButton;
        /// <summary>
        /// Set once by the cancel command and never cleared, so the Cancel button pops the page at
        /// most once.
        /// </summary>
        private bool cancelPressed = false;
        /// <summary>
        /// True only while a confirmation alert shows the email entry in place of its body. It
        /// gates every read of the email entry's text and is cleared at the end of the remove and
        /// process flows.
        /// </summary>
        private bool notifyEmailAdded = false;
        /// <summary>
        /// Shared re-entry guard for Complete, Save Draft and Remove. It is set when one of them
        /// starts. It is cleared only on paths that leave the page open: a declined prompt, an
        /// error alert, or an empty draft just before popping.
        /// </summary>
        private bool savePressed = false;
        /// <summary>
        /// Guards ItemMasterComboBox_ItemSelected against running twice. Only
        /// ItemMasterComboBox_GainedFocus clears it.
        /// </summary>
        private bool comboBoxPressed = false;

        /// <summary>
        /// Display strings copied from ZenStrings in the constructor. The alerts and buttons below
        /// read these copies.
        /// </summary>
        private string mCancel;
        private string mSave;
        private string mSKU;
        private string mDescription;
        private string mLot;
        private string mExpiration;
        private string mSerial;
        private string mFound;
        private string mDamaged;
        private string mDone;
        private string mComplete;
        private string mAdd;
        private string mRemove;
        private string mRemoveLocationConfirmTitle;
        private string mRemoveLocationConfirmMessage;
        private string mCompleteLocationConfirmTitle;
        private string mCompleteLocationConfirmMessage;
        private string mYes;
        private string mNo;
        private string mOk;
        private string mError;
        private string mConnectionError;
        private string mConfirmAllItemsTitle;
        private string mConfirmAllItemsMessage;
        private string mFailedToScan;
        /// <summary>
        /// Controls for an item-details dialog, created in the constructor. The Done and Cancel
        /// inside buttons read Sku.Text and the Found and Damaged entries from this set.
        /// </summary>
        PopupLayout Popup;
        DialogButton CancelInsideButton;
        DialogButton CancelMenuButton;
        DialogButton DoneInsideButton;
        DataListCellLabel SkuHeader;
        DataListCellLabel DescriptionHeader;
        DataListCellLabel LotHeader;
        DataListCellLabel ExpirationHeader;
        DataListCellLabel SerialHeader;
        DataListCellLabel FoundHeader;
        DataListCellLabel DamagedHeader;
        DataListCellLabel Sku;
        DataListCellLabel Description;
        DataListCellLabel Lot;
        DataListCellLabel Expiration;
        DataListCellLabel Serial;
        DataListCellEntry Found;
        DataListCellEntry Damaged;
        /// <summary>
        /// Id, expected quantity and expiration of the item shown in the details dialog.
        /// ItemMasterComboBox_ItemSelected sets ItemIMasterId.
        /// </summary>
        int ItemIMasterId;
        int ItemExpected;
        DateTime? ExpirationValue;
        ContentView RowZeroWrapper;
        ContentView RowOneWrapper;
        ContentView RowSixWrapper;
        ContentView RowSevenWrapper;
        bool isDraft = false;
        /// <summary>
        /// Counts waiting to be submitted. The Done dialog button inserts or replaces entries by
        /// IMasterId, expiration, lot and serial, and the Cancel dialog button drops all entries
        /// for one IMasterId. ProcessCycleCountLocation discards all of that and rebuilds the list
        /// from the grid rows. Because the field is static, the constructor replaces it with a new
        /// list for each page.
        /// </summary>
        public static List<CycleCountItemCount> ItemsToSave;
        /// <summary>
        /// Cleared by the Cancel dialog button.
        /// </summary>
        List<CycleCountItemCount> ItemsChangedToSave;
        /// <summary>
        /// Set to the dialog's SKU text just before the show or hide checkbox message is sent for
        /// that SKU.
        /// </summary>
        public static string currentMessageSKU = "";
        /// <summary>
        /// Item being edited in the details dialog. Done writes the parsed counts into it only when
        /// it is non-null, and both dialog buttons reset it to null.
        /// </summary>
        private ItemMaster selectedDialogItem = null;
        private CycleItemListMiniLoadable SKUItemDetailsListLoadable;
        /// <summary>
        /// Static, so the constructor and the Done button clear it to keep a selection from
        /// carrying over to another page.
        /// </summary>
        public static ItemMaster SelectedItemStatic = null;
        private List<ItemMaster> unexpectedSkuItems;
        /// <summary>
        /// New ItemMaster created for an item that is not already a row here, or that is
        /// serialized, lot-tracked or perishable. It is passed by ref to CountModal with Expected
        /// set to 0.
        /// </summary>
        private ItemMaster unexpectedItem;
        /// <summary>
        /// Static search bar, created the first time a page's OnAppearing builds its Content.
        /// Handlers on this page clear its text after they open a count modal.
        /// </summary>
        public static ZenSearchBar itemSearchBar;
        /// <summary>
        /// Menu popup page. CloseDialog pops a modal only once this has been created.
        /// </summary>
        private PopupElement popupElement;
        private StackLayout pop;
        private InputGrid lotGrid;
        private InputGrid expiryGrid;
        private InputGrid serialGrid;
        ActivityIndicator activityIndicator;
        /// <summary>
        /// Debounce token for ItemMasterComboBox_TextChanged. Each text change cancels the previous
        /// token before it creates a new one.
        /// </summary>
        CancellationTokenSource _textChangedCTS;
        EnhancedButton saveDraft;
        /// <summary>
        /// Menu captions and icons, created once and placed into a new grid each time the menu
        /// opens. The check and cross share tap recognizers with their labels.
        /// </summary>
        Label Complete;
        Label Add;
        Label Remove;
        Image GreenCheck;
        Image BluePlus;
        Image RedX;

        /// <summary>
        /// Builds every control and command but leaves Content null, since OnAppearing assembles
        /// the layout. Draft counts for the location are read before the item list is created so
        /// the list can start from them.
        /// </summary>
        public CycleCountDetailPage(CycleCountLocation ccl)
        {
            // Dismisses the soft keyboard when the user taps outside an input, which matters for
            // the numeric Found and Damaged entries.
            HideSoftInputOnTapped = true;
            mCancel = ZenStrings.Cancel;
            mSave = ZenStrings.SaveMyEdits;
            mSKU = ZenStrings.SKU;
            mDescription = ZenStrings.Description;
            mLot = ZenStrings.LotNumber;
            mExpiration = ZenStrings.Exp;
            mSerial = ZenStrings.SerialNumber;
            mFound = ZenStrings.Found;
            mDamaged = ZenStrings.Damaged;
            mDone = ZenStrings.Done;
            mComplete = ZenStrings.CompleteLocation;
            mAdd = ZenStrings.AddUnexpectedItem;
            mRemove = ZenStrings.RemoveLocation;
            mRemoveLocationConfirmTitle = ZenStrings.RemoveLocationConfirmTitle;
            mRemoveLocationConfirmMessage = ZenStrings.RemoveLocationConfirmMessage;
            mCompleteLocationConfirmTitle = ZenStrings.CompleteLocationConfirmTitle;
            mCompleteLocationConfirmMessage = ZenStrings.CompleteLocationConfirmMessage;
            mYes = ZenStrings.Yes;
            mNo = ZenStrings.No;
            mOk = ZenStrings.Ok;
            mError = ZenStrings.Error;
            mConnectionError = ZenStrings.ConnectionError;
            mConfirmAllItemsTitle = ZenStrings.ConfirmItems;
            // The confirmation message gets the lexicon's "LOCATION" concept in lower case as its
            // format argument.
            mConfirmAllItemsMessage = string.Format(ZenStrings.ConfirmItemsMessage, Lang.Lexicon.GetConcept("LOCATION").ToLower());
            IPhoneManager.SetSafeZoneArea(this);
            new SettingsToolBarMenu().AddSettingsToolBar(this);

            // Secondary toolbar action. It walks the rows currently in Table.ItemsSource, so
            // during a search filter only the visible rows change. Each row not yet accounted for
            // gets Found set to Expected and is marked accounted for. Rows already counted keep
            // their values.
            ToolbarItem autofill = new ToolbarItem();
            autofill.Order = ToolbarItemOrder.Secondary;
            autofill.Text = "Auto Fill Found Counts";
            autofill.Clicked += (sender, e) =>
            {
                foreach (ItemMaster im in (IEnumerable<ItemMaster>)CycleCountItemList.Table.ItemsSource)
                {
                    if (!im.AccountedForInCycleCount)
                    {
                        im.Found = im.Expected;
                        im.AccountedForInCycleCount = true;
                        // Damaged may not exceed Found. For example, Expected 5 with Damaged 7
                        // becomes Found 5 and Damaged 5, while Damaged 2 stays 2.
                        if (im.Damaged > im.Found)
                        {
                            im.Damaged = im.Found;
                        }
                    }
                }
            };

            ToolbarItems.Add(autofill);

            // ItemsToSave is static, so without this new list a previous page's pending counts
            // would still be in it.
            ItemsToSave = new List<CycleCountItemCount>();
            ItemsChangedToSave = new List<CycleCountItemCount>();

            // Stored draft counts for this location. A non-empty list marks the page as a draft,
            // and the same list seeds CycleCountItemList so the saved counts show again. A null
            // result leaves isDraft false because the null-conditional comparison is false.
            draftCounts = Core.Data.CycleCountLocationCountDataAccess.GetCycleCountLocationsDraftCounts(ccl);

            if (draftCounts?.Count > 0) {
                isDraft = true;
            }

            // Static selection from an earlier page is cleared so this page starts with nothing
            // selected.
            SelectedItemStatic = null;

            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Placed over all three rows of the page grid in OnAppearing. It spins only while a
            // notification email is being sent with a completion or removal.
            activityIndicator = new ActivityIndicator
            {
                Color = AppColors.SaveButtonBackground,
                Scale = 0.25
            };

            // Shared by the Remove and Complete confirmation alerts. It is added to an alert only
            // when this location is the last one in its cycle count, and the text the user typed
            // is read back through the id that AddView returns.
            emailNotificationEntry = new Entry
            {
                Placeholder = "Add Notification Email (Optional)",
                Keyboard = Keyboard.Email,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLength = 80
            };

            emailNotificationEntry.SetAppThemeColor(Entry.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            emailNotificationEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            emailNotificationEntry.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
            emailNotificationEntry.Margin = new Thickness(20, 0, 20, 0);

            Complete = new Label { Text = mComplete, VerticalTextAlignment = TextAlignment.Center, ClassId = mComplete };
            Complete.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            Complete.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            Add = new Label { Text = mAdd, VerticalTextAlignment = TextAlignment.Center, ClassId = mAdd };
            Add.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            Add.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            Remove = new Label { Text = mRemove, VerticalTextAlignment = TextAlignment.Center, ClassId = mRemove };
            Remove.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            Remove.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            GreenCheck = new Image { Source = "greencheckmark.png", WidthRequest = 30 };
            GreenCheck.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            BluePlus = new Image { Source = "blueplussign.png", WidthRequest = 30 };
            BluePlus.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            RedX = new Image { Source = "redx.png", WidthRequest = 30 };
            RedX.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            // Closes the menu popup without doing anything else.
            CancelMenuButton = new DialogButton(mCancel)
            {
                BackgroundColor = (Color)AppColors.ZenCharcoalGray,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
            };
            CancelMenuButton.Clicked += async (sender, e) =>
            {
                CloseDialog();
            };

            // Tap handler shared by the Complete caption and the green check. It applies the same
            // savePressed guard and navigation-stack check as the Complete button, so a tap during
            // another save is ignored.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.NumberOfTapsRequired = 1;
            tgr.Command = new Command(async() =>
            {
                if (!savePressed)
                {
                    savePressed = true;

                    // ProcessCycleCountLocation runs only while this page is still on the
                    // navigation stack, for example not after it has been popped.
                    if (Navigation.NavigationStack.Contains(this))
                    {
                        await ProcessCycleCountLocation();
                    }
                }
            });

            Complete.GestureRecognizers.Add(tgr);
            GreenCheck.GestureRecognizers.Add(tgr);

            // The Add caption and the blue plus open the same unexpected-item modal.
            Add.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    UnexpectedItemPopup();
                })
            });

            BluePlus.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    UnexpectedItemPopup();
                })
            });

            // Removes the location from the cycle count after a Yes/No confirmation. When this is
            // the last location, the alert body is replaced by the email entry. The REST removal
            // is attempted first. On OfflineException the removal is recorded locally instead.
            // Either way, a successful path shrinks the offline location count, recalculates stock
            // and leaves the page.
            TapGestureRecognizer removeTgr = new TapGestureRecognizer();
            removeTgr.NumberOfTapsRequired = 1;
            removeTgr.Command = new Command(async () =>
            {
                if (!savePressed)
                {
                    // A fresh Guid matches no view until AddView replaces it. When no email entry
                    // was added, the lookup below may return nothing, but foundView is only read
                    // behind notifyEmailAdded.
                    Guid idForNotifyEmail = Guid.NewGuid();
                    ZenAlert answer = new ZenAlert(mRemoveLocationConfirmTitle, mRemoveLocationConfirmMessage, mYes, mNo, true);

                    if (Core.Data.CycleCountLocationCountDataAccess.LastLocationInCycleCount(ccl.CycleCountId, ccl.OfflineCycleCountId))
                    {
                        answer.RemoveBody();
                        idForNotifyEmail = answer.AddView(emailNotificationEntry);
                        notifyEmailAdded = true;
                    }

                    await answer.DisplayZenAlert();

                    if (answer.Result)
                    {
                        // Spins only when an email will be sent, matching the completion flow.
                        activityIndicator.IsRunning = notifyEmailAdded;
                        savePressed = true;
                        bool error = false;
                        Entry foundView = (Entry)answer.GetElementById(idForNotifyEmail);
                        // The removal request is started before the offline record lookup and the
                        // email update, so they overlap with it. It is awaited inside the try, so
                        // an OfflineException carried by the task reaches the offline branch.
                        Task<string> removeTask = Core.Rest.RestManager.RemoveCycleCountLocationAsync(ccl.CycleCountId, ccl.CycleCountLocationId);
                        Core.Data.OfflineCycleCount offCC = Core.Data.CycleCountLocationCountDataAccess.GetOfflineCycleCount(ccl.CycleCountId, ccl.OfflineCycleCountId);

                        try
                        {
                            if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                            {
                                await Core.Rest.RestManager.UpdateNotifyEmailAsync(ccl.CycleCountId, foundView.Text);
                            }

                            // The offline claim record is deleted only after the server confirms
                            // the removal. The online path uses 0 for both offline ids.
                            await removeTask;

                            if (Core.Data.CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(ccl.CycleCountLocationId, 0))
                            {
                                Core.Data.CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(ccl.CycleCountId, ccl.CycleCountLocationId, 0, 0);
                            }
                        }
                        catch (OfflineException)
                        {
                            // Offline: the removal is stored for later, the offline claim is
                            // deleted using the location's offline ids, and the email is kept
                            // against the offline cycle count instead of being posted.
                            Core.Data.CycleCountLocationCountDataAccess.AddRemoveCycleCountLocation(ccl.CycleCountId, ccl.CycleCountLocationId, ccl.OfflineCycleCountId, ccl.OfflineCycleCountLocationId);
                            if (Core.Data.CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(ccl.CycleCountLocationId, ccl.OfflineCycleCountLocationId))
                            {
                                Core.Data.CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(ccl.CycleCountId, ccl.CycleCountLocationId, ccl.OfflineCycleCountId, ccl.OfflineCycleCountLocationId);
                            }
                            if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text))
                            {
                                Core.Data.CycleCountLocationCountDataAccess.UpdateNotifyEmail(foundView.Text, ccl.OfflineCycleCountId);
                            }
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            App.ReportException(ex, "", 0, Sentry.SentryLevel.Info);
                        }

                        if (!error)
                        {
                            // One fewer location remains in the cycle count. If the completed
                            // count now equals the remaining count, the whole cycle count is
                            // marked completed. For example, with 4 locations and 3 completed,
                            // removing this one gives 3 == 3.
                            offCC.LocationCount -= 1;
                            if (offCC.CompletedLocationCount == offCC.LocationCount)
                            {
                                offCC.Completed = true;
                            }
                            Core.Data.CycleCountLocationCountDataAccess.UpdateOfflineCycleCount(offCC);

                            // Recomputes in-stock figures after the change. For each item with
                            // accounted stock from completed counts, the new quantity is its stock
                            // in the current warehouse outside completed locations plus the
                            // counted quantity. For example, 10 elsewhere plus 4 counted gives
                            // instock 14. Items without a warehouse record are skipped.
                            List<int> completedLocations = Core.Data.CycleCountLocationCountDataAccess.GetCompletedLocations();
                            foreach (Core.Data.InvItem invItem in Core.Data.CycleCountLocationCountDataAccess.GetAccountedStockForCompletedCycleCounts())
                            {
                                int stockQuantity = Core.Data.InventoryDataAccess.GetInvItemStockQtyForCurrentWarehouseExcludingLocations(invItem.imasterid, completedLocations) + (int)invItem.stockquantity;
                                ItemMasterWh itemMasterWh = Core.Data.ItemMasterWarehouseDataAccess.GetItemMasterWhByImasterId(invItem.imasterid);
                                if (itemMasterWh != null)
                                {
                                    itemMasterWh.instock = stockQuantity;
                                    Core.Data.ItemMasterWarehouseDataAccess.UpdateItemMasterWarehouseStockQuantity(itemMasterWh);
                                }
                            }

                            // A sync failure is ignored because the local records above are
                            // already updated.
                            try
                            {
                                SyncManager.ForceSync(false, true);
                            }
                            catch (Exception)
                            {
                            }

                            activityIndicator.IsRunning = false;
                            // UI work runs on the main thread: close the menu popup, tell cycle
                            // count lists to reload, then leave the page.
                            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                CloseDialog();
                                WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("CycleDataListReload")));
                                await Navigation.PopAsync();
                            });
                        }
                        else
                        {
                            // On failure the page stays open. savePressed is cleared only after
                            // the connection error alert is dismissed, so the user cannot start
                            // another save while the alert is showing.
                            activityIndicator.IsRunning = false;
                            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await new ZenAlert(mError, mConnectionError, mOk, "", true).DisplayZenAlert();
                                savePressed = false;
                            });
                        }

                        // Sent whenever the user confirmed the removal, whether it succeeded or
                        // not.
                        MessagingCenter.Send<CycleCountDetailPage>(this, "updateLocationList");
                    }
                }
                // Cleared even when the guard skipped the flow or the user answered No, so the
                // next alert starts without the email entry.
                notifyEmailAdded = false;
            });

            Remove.GestureRecognizers.Add(removeTgr);
            RedX.GestureRecognizers.Add(removeTgr);

            // Builds a new two-column, three-row grid each time the menu opens. It moves the same
            // six caption and icon controls into that grid, adds the Cancel button below it, and
            // pushes the result as a modal PopupElement. popupElement is kept so CloseDialog can
            // dismiss it.
            var menuCommand = new Command<Type>(async (pageType) =>
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    StackLayout pop = new StackLayout();
                    pop.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

                    DataListCellGrid popGrid = new DataListCellGrid();
                    popGrid.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

                    popGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    };
                    popGrid.RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    };

                    popGrid.Add(GreenCheck, 0, 0);
                    popGrid.Add(Complete, 1, 0);
                    popGrid.Add(BluePlus, 0, 1);
                    popGrid.Add(Add, 1, 1);
                    popGrid.Add(RedX, 0, 2);
                    popGrid.Add(Remove, 1, 2);
                    popGrid.ColumnSpacing = 0;
                    popGrid.RowSpacing = 75;
                    popGrid.Padding = 10;

                    pop.Children.Add(popGrid);
                    CancelMenuButton.Padding = 10;
                    pop.Children.Add(CancelMenuButton);
                    pop.Spacing = 30;

                    popupElement = new PopupElement(null, pop, true, true);

                    Navigation.PushModalAsync(popupElement);
                });
            });

            ToolbarItems.Add(new ToolbarItem
            {
                ClassId = "Menu",
                IconImageSource = "menuiconsmall.png",
                Command = menuCommand,
                CommandParameter = typeof(HomePage),
                Text = ZenStrings.Menu
            });


            // The location is stored before the list and the modals that read
            // CycleCountLocation.Location.Id are created. The title is set only when the location
            // and its Location are present.
            CycleCountLocation = ccl;

            if (ccl != null && ccl.Location != null)
            {
                Title = ccl.Location.Name;
            }

            // Pops the page without saving. Pending counts and drafts are left as they are.
            var cancelCommand = new Command<Type>(async (pageType) =>
            {
                if (!cancelPressed)
                {
                    cancelPressed = true;
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                    });
                }
            });

            cancelButton = new EnhancedButton()
            {
                Text = mCancel,
                BackgroundColor = (Color)AppColors.ZenCharcoalGray,
                TextColor = AppColors.ButtonText,
                HorizontalOptions = LayoutOptions.Fill,
            };
            cancelButton.BackgroundColor = (Color)AppColors.ZenCharcoalGray;
            cancelButton.TextColor = Colors.White;
            cancelButton.Command = cancelCommand;

            // The Complete button runs the full completion flow under the savePressed guard.
            var saveCommand = new Command<Type>(async (pageType) =>
            {
                if (!savePressed)
                {
                    savePressed = true;

                    if (Navigation.NavigationStack.Contains(this))
                    {
                        await ProcessCycleCountLocation();
                    }
                }
            });

            saveButton = new EnhancedButton()
            {
                Text = mComplete,
                BackgroundColor = (Color)AppColors.PickerLabelBackground,
                TextColor = AppColors.ButtonText,
                HorizontalOptions = LayoutOptions.Fill,
            };
            saveButton.Command = saveCommand;

            // Save Draft sets saveAsDraft and passes it, so ProcessCycleCountLocation runs with
            // draft true. That skips every prompt except the empty-list exit and saves only to
            // local storage.
            var saveDraftCommand = new Command<Type>(async (pageType) =>
            {
                if (!savePressed)
                {
                    savePressed = true;
                    this.saveAsDraft = true;

                    if (Navigation.NavigationStack.Contains(this))
                    {
                        await ProcessCycleCountLocation(saveAsDraft);
                    }
                }
            });

            saveDraft = new EnhancedButton()
            {
                Text = "Save Draft",
                BackgroundColor = (Color)AppColors.ZenBlueGray,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Fill
            };
            saveDraft.Command = saveDraftCommand;

            // The list starts from the location's items combined with any stored draft counts.
            CycleCountItemList = new CycleItemListLoadable(CycleCountLocation, draftCounts);
            // Tapping a row opens its CountModal by ref, so edits in the modal land on the row
            // object. itemToScrollTo lets OnAppearing scroll back to the row after the modal
            // closes. Clearing SelectedItem lets the same row be tapped again, and the null check
            // ignores the selection event that this clearing raises.
            CycleCountItemList.Table.ItemSelected += async (sender, e) =>
            {
                if (CycleCountItemList.Table.SelectedItem != null)
                {
                    itemToScrollTo = (ItemMaster)e.SelectedItem;
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        CountModal modal = new CountModal(ref itemToScrollTo, CycleCountLocation.Location.Id, ref CycleCountItemList, false);
                        await Navigation.PushModalAsync(modal);
                        CycleCountItemList.Table.SelectedItem = null;
                    });
                }
            };

            Popup = new PopupLayout(true);
            Popup.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);

            SkuHeader = new DataListCellLabel();
            SkuHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            SkuHeader.Text = mSKU;
            SkuHeader.FontAttributes = FontAttributes.Bold;

            DescriptionHeader = new DataListCellLabel();
            DescriptionHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            DescriptionHeader.Text = mDescription;
            DescriptionHeader.FontAttributes = FontAttributes.Bold;

            LotHeader = new DataListCellLabel();
            LotHeader.Text = mLot;
            LotHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            LotHeader.FontAttributes = FontAttributes.Bold;

            ExpirationHeader = new DataListCellLabel();
            ExpirationHeader.Text = mExpiration;
            ExpirationHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            ExpirationHeader.FontAttributes = FontAttributes.Bold;

            SerialHeader = new DataListCellLabel();
            SerialHeader.Text = mSerial;
            SerialHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            SerialHeader.FontAttributes = FontAttributes.Bold;

            FoundHeader = new DataListCellLabel();
            FoundHeader.Text = mFound;
            FoundHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            FoundHeader.HorizontalOptions = LayoutOptions.Center;
            FoundHeader.FontAttributes = FontAttributes.Bold;

            DamagedHeader = new DataListCellLabel();
            DamagedHeader.Text = mDamaged;
            DamagedHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            DamagedHeader.HorizontalOptions = LayoutOptions.Center;
            DamagedHeader.FontAttributes = FontAttributes.Bold;

            Sku = new DataListCellLabel();
            Sku.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            Description = new DataListCellLabel();
            Description.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            Lot = new DataListCellLabel();
            Lot.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            Expiration = new DataListCellLabel();
            Expiration.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            Serial = new DataListCellLabel();
            Serial.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            // Numeric entries for the details dialog. The Done button parses their text.
            Found = new DataListCellEntry
            {
                ClassId = "FoundEntry",
                Keyboard = Keyboard.Numeric
            };
            Found.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.ListCellBackgroundOddDark);
            Found.HorizontalOptions = LayoutOptions.Center;
            Found.WidthRequest = 60;

            Damaged = new DataListCellEntry
            {
                ClassId = "DamagedEntry",
                Keyboard = Keyboard.Numeric
            };
            Damaged.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.ListCellBackgroundOddDark);
            Damaged.HorizontalOptions = LayoutOptions.Center;
            Damaged.WidthRequest = 60;

            CancelInsideButton = new DialogButton(mCancel)
            {
                BackgroundColor = (Color)AppColors.ZenCharcoalGray,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
            };
            // Throws away the dialog's pending changes. Every ItemsToSave entry with the IMasterId
            // of the first details row is removed, which covers all its lots and serials. A
            // hide-checkbox message is then sent keyed by SKU, e.g. Sku "ABC" sends
            // "CycleDataHideCheckboxABC". An empty details list removes nothing.
            CancelInsideButton.Clicked += async (sender, e) =>
            {
                var detailItems = (List<ItemMaster>)SKUItemDetailsListLoadable.Table.ItemsSource;
                if (detailItems.Count > 0)
                {
                    int tempIMasterId = detailItems[0].IMasterId;
                    ItemsToSave.RemoveAll(item => item.IMasterId == tempIMasterId);
                }
                selectedDialogItem = null;
                ItemsChangedToSave.Clear();
                currentMessageSKU = Sku.Text;
                LastCancelledSku = Sku.Text;
                MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataHideCheckbox" + Sku.Text);
                CloseDialog();
            };

            DoneInsideButton = new DialogButton(mDone)
            {
                BackgroundColor = (Color)AppColors.PopupSaveBackground,
                TextColor = (Color)AppColors.ButtonText,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            // Saves the dialog's counts. Found and Damaged are parsed as doubles, and empty or
            // non-numeric text counts as 0. The row object gets truncated integers while the
            // pending entry keeps the double. For example, "2.7" gives Found 2 on the item and 2.7
            // in ItemsToSave. A show-checkbox message keyed by SKU follows.
            DoneInsideButton.Clicked += async (sender, e) =>
            {
                if (selectedDialogItem != null)
                {
                    CycleCountItemCount itemChangedToSave = new CycleCountItemCount();
                    bool damagedParsed = double.TryParse(Damaged.Text, out double damagedValue);
                    bool foundParsed = double.TryParse(Found.Text, out double foundValue);
                    if (!damagedParsed)
                    {
                        damagedValue = 0;
                    }
                    if (!foundParsed)
                    {
                        foundValue = 0;
                    }

                    try
                    {
                        itemChangedToSave.Damaged = damagedValue;
                        selectedDialogItem.Damaged = (int)itemChangedToSave.Damaged;
                    }
                    catch (FormatException)
                    {
                        itemChangedToSave.Damaged = 0;
                    }

                    try
                    {
                        itemChangedToSave.Found = foundValue;
                        selectedDialogItem.Found = (int)itemChangedToSave.Found;
                    }
                    catch (FormatException)
                    {
                        itemChangedToSave.Found = 0;
                    }

                    itemChangedToSave.ExpirationDate = selectedDialogItem.ExpirationDate;
                    itemChangedToSave.IMasterId = selectedDialogItem.IMasterId;
                    itemChangedToSave.Expected = selectedDialogItem.Expected;
                    itemChangedToSave.LotNumber = selectedDialogItem.LotNumber;
                    itemChangedToSave.Serial = selectedDialogItem.Serial;

                    // One pending entry is kept per IMasterId, expiration, lot and serial. A match
                    // is replaced with the newer counts, and anything else is appended.
                    if (ItemsToSave.Count > 0)
                    {
                        int index = ItemsToSave.FindIndex(item =>
                            item.IMasterId == itemChangedToSave.IMasterId
                            && item.ExpirationDate == itemChangedToSave.ExpirationDate
                            && item.LotNumber == itemChangedToSave.LotNumber
                            && item.Serial == itemChangedToSave.Serial);

                        if (index != -1)
                        {
                            ItemsToSave[index] = itemChangedToSave;
                        }
                        else
                        {
                            ItemsToSave.Add(itemChangedToSave);
                        }
                    }
                    else
                    {
                        ItemsToSave.Add(itemChangedToSave);
                    }
                }

                selectedDialogItem = null;
                SelectedItemStatic = null;
                currentMessageSKU = Sku.Text;
                LastCompletedSku = Sku.Text;
                MessagingCenter.Send<CycleCountDetailPage>(this, "CycleDataShowCheckbox" + Sku.Text);
                CloseDialog();
            };

            // Stops any refresh indicator on the list once construction is finished.
            CycleCountItemList.Table.EndRefresh();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Opens CountModal for a blank item with the extra flag set to true. The menu popup is
        /// dismissed first so the new modal is not stacked on top of it.
        /// </summary>
        private async void UnexpectedItemPopup()
        {
            unexpectedItem = new ItemMaster();
            CountModal modal = new CountModal(ref unexpectedItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false, true);
            CloseDialog();
            await Navigation.PushModalAsync(modal);
        }

        /// <summary>
        /// Handles both TextChanged and Unfocused on the search entry. Each call cancels the
        /// previous one's delay and waits 300 ms, so typing "AB" quickly lets only the call made
        /// after "B" continue. After the wait, empty text restores the full list, an "IM+" prefix
        /// is looked up as an item master id, and any other text is searched.
        /// </summary>
        private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var bar = (ZenSearchEntry)sender;

            _textChangedCTS?.Cancel();
            _textChangedCTS = new CancellationTokenSource();
            var token = _textChangedCTS.Token;

            try
            {
                await Task.Delay(300, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // The full row set is reassigned on the dispatcher because this code runs after an
            // await.
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                await Dispatcher.DispatchAsync(
                    () => CycleCountItemList.Table.ItemsSource = CycleCountItemList.GroupedItems
                );
            }
            else if (bar.Text.StartsWith("IM+"))
            {
                // For example, "IM+123" gives "123", which is looked up as id 123. Non-numeric
                // text makes Convert.ToInt32 throw, and the catch turns that into error 1.
                string serialSplit = bar.Text.Substring(3, (bar.Text.Length - 3)); //Remove IM+
                int error = 0;
                try
                {
                    Core.Data.ItemMaster foundItem = Core.Data.ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(serialSplit));
                    ItemMaster localItem = null;

                    if (foundItem != null)
                    {
                        var gridItemSource = (List<ItemMaster>)CycleCountItemList.Table.ItemsSource;
                        bool alreadyExists = false;

                        // Scans the currently shown rows, and the last row with the same IMasterId
                        // wins.
                        foreach (ItemMaster item in gridItemSource)
                        {
                            if (item.IMasterId == foundItem.imasterid)
                            {
                                localItem = item;
                                alreadyExists = true;
                            }
                        }

                        // Items not already on this location, and serialized, lot-tracked or
                        // perishable items even if they are listed, open as a new unexpected entry
                        // with Expected 0. Only a plain item that is already listed opens its
                        // existing row.
                        if (!alreadyExists || foundItem.serialized == 1 || foundItem.tracklot == 1 || foundItem.perishable == 1)
                        {
                            unexpectedItem = new ItemMaster();
                            unexpectedItem.Description = foundItem.imasterdesc;
                            unexpectedItem.IMasterId = foundItem.imasterid;
                            unexpectedItem.UOM = foundItem.imasteruom;
                            unexpectedItem.SKU = foundItem.imastersku;
                            unexpectedItem.Expected = 0;
                            CountModal modal = new CountModal(ref unexpectedItem, CycleCountLocation.Location.Id, ref CycleCountItemList, true);
                            await Navigation.PushModalAsync(modal);
                        }
                        else
                        {
                            // The search text is cleared before the modal is pushed, on the
                            // dispatcher because this code runs after awaits.
                            CountModal modal = new CountModal(ref localItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false);
                            await Dispatcher.DispatchAsync(async () =>
                            {
                                itemSearchBar.Entry.Text = "";
                                await Navigation.PushModalAsync(modal);
                            });
                        }
                    }
                }
                catch (Exception exe)
                {
                    error = 1;
                }

                // The not-found alert appears only once the entry has lost focus, and the search
                // text is cleared after it.
                if (error == 1 && !bar.IsFocused)
                {
                    await new ZenAlert("", string.Format(ZenStrings.SerialNotFound, ZenStrings.SKU), mOk, "", true).DisplayZenAlert();
                    itemSearchBar.Entry.Text = "";
                }
            }
            else
            {
                // All matching below is case-insensitive because both sides are lower-cased.
                string textToLower = bar.Text.ToLower();

                // While the user is typing, rows are filtered live by substring on SKU, UPC,
                // description or any of userfield1 to userfield5. Each row's full record is loaded
                // by id on every filter pass. The list scrolls to the first match if there is one.
                if (bar.IsFocused)
                {
                    var list = CycleCountItemList.GroupedItems.FindAll(im =>
                    {
                        Core.Data.ItemMaster item = Core.Data.ItemMasterDataAccess.GetItemMasterById(im.IMasterId);
                        return item.imastersku.ToLower().Contains(textToLower)
                            || item.imasterupc.ToLower().Contains(textToLower)
                            || item.imasterdesc.ToLower().Contains(textToLower)
                            || item.userfield1.ToLower().Contains(textToLower)
                            || item.userfield2.ToLower().Contains(textToLower)
                            || item.userfield3.ToLower().Contains(textToLower)
                            || item.userfield4.ToLower().Contains(textToLower)
                            || item.userfield5.ToLower().Contains(textToLower);
                    });
                    CycleCountItemList.Table.ItemsSource = list;
                    if (list.Count > 0)
                    {
                        CycleCountItemList.Table.ScrollTo(list[0], ScrollToPosition.Start, false);
                    }
                }
                else
                {
                    // After the entry loses focus, an exact match is looked for among this
                    // location's items, including the description field.
                    var gridItemSource = CycleCountItemList.GroupedItems;
                    List<Core.Data.ItemMaster> fullDataSet = new List<Core.Data.ItemMaster>();

                    foreach (ItemMaster item in gridItemSource)
                    {
                        fullDataSet.Add(Core.Data.ItemMasterDataAccess.GetItemMasterById(item.IMasterId));
                    }

                    Core.Data.ItemMaster foundItem = fullDataSet.Find(im =>
                        im.imastersku.ToLower().Equals(textToLower)
                        || im.imasterdesc.ToLower().Equals(textToLower)
                        || im.imasterupc.ToLower().Equals(textToLower)
                        || im.userfield1.ToLower().Equals(textToLower)
                        || im.userfield2.ToLower().Equals(textToLower)
                        || im.userfield3.ToLower().Equals(textToLower)
                        || im.userfield4.ToLower().Equals(textToLower)
                        || im.userfield5.ToLower().Equals(textToLower));

                    // With no match on the location, or with a tracked match, every item master is
                    // searched by exact SKU, UPC or userfield, but not by description. A hit opens
                    // as a new unexpected entry, and a miss does nothing.
                    if (foundItem == null || foundItem.serialized == 1 || foundItem.tracklot == 1 || foundItem.perishable == 1)
                    {
                        Core.Data.ItemMaster newItem = Core.Data.ItemMasterDataAccess.GetItemMasters(true).Find(im =>
                            im.imastersku.ToLower().Equals(textToLower)
                            || im.imasterupc.ToLower().Equals(textToLower)
                            || im.userfield1.ToLower().Equals(textToLower)
                            || im.userfield2.ToLower().Equals(textToLower)
                            || im.userfield3.ToLower().Equals(textToLower)
                            || im.userfield4.ToLower().Equals(textToLower)
                            || im.userfield5.ToLower().Equals(textToLower));

                        if (newItem != null)
                        {
                            unexpectedItem = new ItemMaster();
                            unexpectedItem.Description = newItem.imasterdesc;
                            unexpectedItem.IMasterId = newItem.imasterid;
                            unexpectedItem.UOM = newItem.imasteruom;
                            unexpectedItem.SKU = newItem.imastersku;
                            unexpectedItem.Expected = 0;
                            CountModal modal = new CountModal(ref unexpectedItem, CycleCountLocation.Location.Id, ref CycleCountItemList, true);
                            await Navigation.PushModalAsync(modal);
                        }
                    }
                    else if (foundItem != null)
                    {
                        // A plain item that is already on the location opens its existing row in
                        // the full row set.
                        ItemMaster localItem = gridItemSource.Find(im => im.IMasterId.Equals(foundItem.imasterid));
                        CountModal modal = new CountModal(ref localItem, CycleCountLocation.Location.Id, ref CycleCountItemList, false);
                        await Navigation.PushModalAsync(modal);
                    }
                }
            }
        }


        /// <summary>
        /// When true, ItemMasterComboBox_ItemSelected fills unexpectedItem from the selection with
        /// Found 1.
        /// </summary>
        bool unexpectedOpen = false;
        /// <summary>
        /// Row to scroll back to when the page reappears. Set by a row tap and cleared after a
        /// successful scroll.
        /// </summary>
        ItemMaster itemToScrollTo = null;

        /// <summary>
        /// Clears comboBoxPressed and disables the list while searching. When the entry is empty,
        /// focus is dropped and taken again on the main thread.
        /// </summary>
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            comboBoxPressed = false;
            CycleCountItemList.IsEnabled = false;
            var bar = (ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    itemSearchBar.Unfocus();
                    itemSearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// comboBoxPressed blocks a second run until the search entry gains focus again. Exceptions
        /// in the body are caught and discarded.
        /// </summary>
        private async void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            if (!comboBoxPressed)
            {
                comboBoxPressed = true;
                try
                {
                    Core.Data.ItemMaster selectedItem = null;
                    ItemMaster selectedModel = null;

                    if (selectedItem != null)
                    {
                        var gridItemSource = (List<ItemMaster>)CycleCountItemList.Table.ItemsSource;
                        bool alreadyExists = false;

                        foreach (ItemMaster item in gridItemSource)
                        {
                            if (item.IMasterId == selectedItem.imasterid)
                            {
                                selectedModel = item;
                                alreadyExists = true;
                            }
                        }

                        // A new or serialized item fills the dialog's SKU and id fields instead of
                        // opening a modal. An already-listed item opens its own row.
                        if (!alreadyExists || selectedItem.serialized == 1)
                        {
                            if (unexpectedOpen)
                            {
                                unexpectedItem = new ItemMaster();
                                unexpectedItem.Description = selectedItem.imasterdesc;
                                unexpectedItem.IMasterId = selectedItem.imasterid;
                                unexpectedItem.UOM = selectedItem.imasteruom;
                                unexpectedItem.SKU = selectedItem.imastersku;
                                unexpectedItem.Expected = 0;
                                unexpectedItem.Found = 1;
                            }

                            Description.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                            ItemIMasterId = selectedItem.imasterid;
                            Sku.Text = selectedItem.imastersku;
                            Sku.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                        }
                        else
                        {
                            CountModal modal = new CountModal(ref selectedModel, CycleCountLocation.Location.Id, ref CycleCountItemList, false);
                            await Navigation.PushModalAsync(modal);
                            itemSearchBar.Entry.Text = "";
                        }
                    }
                    else
                    {
                        await new ZenAlert("", string.Format(ZenStrings.SerialNotFound, ZenStrings.SKU), mOk, "", true).DisplayZenAlert();
                        itemSearchBar.Entry.Text = "";
                    }
                    // Every path that does not throw clears the search text, unfocuses the entry
                    // on the main thread and enables the list again.
                    itemSearchBar.Entry.Text = string.Empty;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        itemSearchBar.Entry.Unfocus();
                    });

                    CycleCountItemList.IsEnabled = true;
                }
                catch (Exception ex)
                {
                }
            }
        }


        /// <summary>
        /// OnAppearing also runs again when a CountModal closes, so Content is built only on the
        /// first call. Each call then tries to scroll back to the row the user last opened.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Content == null)
            {
                // TextChanged and Unfocused share one handler. Leaving the entry runs the
                // exact-match path, which handles a finished scan.
                itemSearchBar = new ZenSearchBar(ZenStrings.ScanOrSearchItems, true);

                itemSearchBar.Entry.TextChanged += ItemMasterComboBox_TextChanged;
                itemSearchBar.Entry.Unfocused += ItemMasterComboBox_TextChanged;

                Grid itemButtonGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    ColumnDefinitions = {
                        new ColumnDefinition{
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition{
                            Width = new GridLength(1,GridUnitType.Star)
                        },
                        new ColumnDefinition{
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    }

                };

                itemButtonGrid.Add(cancelButton, 0, 0);
                itemButtonGrid.Add(saveDraft, 1, 0);
                itemButtonGrid.Add(saveButton, 2, 0);

                // Page rows: 50-unit search bar, list filling the rest, 50-unit button strip. The
                // indicator spans all three rows.
                Grid pageGrid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                    },
                    Padding = 10,
                    RowSpacing = 10
                };

                pageGrid.Add(itemSearchBar, 0, 0);
                pageGrid.Add(CycleCountItemList, 0, 1);
                pageGrid.Add(itemButtonGrid, 0, 2);
                pageGrid.AddWithSpan(activityIndicator, 0, 0, 3, 1);

                Content = pageGrid;
            }

            try
            {
                // Any exception from scrolling is ignored. itemToScrollTo is cleared only when the
                // scroll succeeds.
                CycleCountItemList.Table.ScrollTo(itemToScrollTo, ScrollToPosition.Start, false);
                itemToScrollTo = null;
            }
            catch (Exception exe)
            {
                //Ignore The error
            }
        }

        /// <summary>
        /// Static SKU text of the last item confirmed or cancelled in the details dialog.
        /// </summary>
        public static string LastCompletedSku = "";
        public static string LastCancelledSku = "";

        /// <summary>
        /// Completes or drafts the location. It rebuilds ItemsToSave from every row in
        /// GroupedItems, which drops the dialog's pending entries. It classifies the rows, picks a
        /// confirmation, and then posts, saves locally or saves offline. On success it updates
        /// progress and stock and leaves the page, and on error it shows an alert and stays.
        /// </summary>
        private async Task ProcessCycleCountLocation(bool draft = false)
        {
            ItemsToSave = new List<CycleCountItemCount>();

            foreach (ItemMaster item in CycleCountItemList.GroupedItems)
            {
                CycleCountItemCount currentItem = new CycleCountItemCount();
                currentItem.Serial = item.Serial;
                currentItem.IMasterId = item.IMasterId;
                currentItem.ExpirationDate = item.ExpirationDate;
                currentItem.LotNumber = item.LotNumber;
                currentItem.Expected = item.Expected;
                currentItem.Found = item.Found;
                currentItem.Damaged = item.Damaged;
                currentItem.Unexpected = item.Unexpected;
                ItemsToSave.Add(currentItem);
            }

            bool finalize = false;

            // A row counts as uncounted when FoundString is "-". For rows {Expected 5, "-", no
            // anomaly}, {Expected 3, "3"} and {Expected 0, "1"}, this gives one incomplete, one
            // complete and one unexpected row. Uncounted rows with an anomaly are not treated as
            // incomplete.
            var incompleteItems = CycleCountItemList.GroupedItems.FindAll(groupItem => groupItem.FoundString == "-" && groupItem.Expected > 0  && groupItem.Anomaly == 0);
            var completeItems = CycleCountItemList.GroupedItems.FindAll(groupItem => groupItem.FoundString != "-" && groupItem.Expected > 0);
            var unexpectedItems = CycleCountItemList.GroupedItems.FindAll(groupItem => groupItem.FoundString != "-" && groupItem.Expected == 0);

            // Created before the branch because foundView is looked up on it later, even when a
            // different alert was shown. In that case the lookup uses a Guid that matches nothing
            // and notifyEmailAdded stays false.
            ZenAlert answer = new ZenAlert(mCompleteLocationConfirmTitle, mCompleteLocationConfirmMessage, "Finalize", "Back", true);
            Guid idForNotifyEmail = Guid.NewGuid();

            // A draft with nothing counted just closes any popup and leaves the page without
            // saving. Completing with nothing counted asks the user to confirm all items.
            if ((completeItems.Count + unexpectedItems.Count) == 0 & draft)
            {
                savePressed = false;
                CloseDialog();
                await Navigation.PopAsync();
                return;
            }
            else if ((completeItems.Count + unexpectedItems.Count) == 0)
            {
                ZenAlert noItemsSavedAlert = new ZenAlert(mConfirmAllItemsTitle, mConfirmAllItemsMessage, mOk, mCancel, true);
                await noItemsSavedAlert.DisplayZenAlert();
                finalize = noItemsSavedAlert.Result;
            }
            else if (incompleteItems.Count > 0 && !draft)
            {
                ZenAlert noItemsSavedAlert = new ZenAlert(mConfirmAllItemsTitle, string.Format(ZenStrings.MissingItemsConfirmation, Lang.Lexicon.GetConcept("CYCLECOUNT").ToLower()), mOk, mCancel, true);
                await noItemsSavedAlert.DisplayZenAlert();
                finalize = noItemsSavedAlert.Result;
            }
            else if (!draft)
            {
                // Completing with every row counted shows the Finalize prompt. It includes the
                // email entry only for the last location of the cycle count.
                if (Core.Data.CycleCountLocationCountDataAccess.LastLocationInCycleCount(CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountId))
                {
                    answer.RemoveBody();
                    idForNotifyEmail = answer.AddView(emailNotificationEntry);
                    notifyEmailAdded = true;
                }

                await answer.DisplayZenAlert();
                finalize = answer.Result;
            }
            else
            {
                // A draft with counts skips every prompt.
                finalize = draft;
            }

            // A declined prompt re-enables the buttons and leaves the page and counts as they are.
            if (!finalize)
            {
                savePressed = false;
                return;
            }

            activityIndicator.IsRunning = notifyEmailAdded;

            Core.Rest.RestRecoveryManager.ProcessSavedRequests();
            bool error = false;
            Entry foundView = (Entry)answer.GetElementById(idForNotifyEmail);

            Core.Data.OfflineCycleCount offCC = Core.Data.CycleCountLocationCountDataAccess.GetOfflineCycleCount(CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountId);

            // When an offline record exists for the location, its offline ids are copied onto
            // CycleCountLocation so the offline save and cleanup below use them.
            Core.Data.OfflineCycleCountLocation offCCL = Core.Data.CycleCountLocationCountDataAccess.GetOfflineCycleCountLocation(CycleCountLocation.CycleCountLocationId, CycleCountLocation.CycleCountId, CycleCountLocation.OfflineCycleCountLocationId, CycleCountLocation.OfflineCycleCountId);

            if (offCCL != null)
            {
                CycleCountLocation.OfflineCycleCountId = offCCL.OfflineCycleCountId;
                CycleCountLocation.OfflineCycleCountLocationId = offCCL.offlinecyclecountlocationid;
            }

            // Complete: post the email if one was given, post ItemsToSave, delete the stored
            // drafts, then delete the claimed offline record using 0 for the offline ids. Draft:
            // save locally only, without any network call.
            try
            {
                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text) && !draft)
                {
                    await Core.Rest.RestManager.UpdateNotifyEmailAsync(CycleCountLocation.CycleCountId, foundView.Text);
                }

                if (!draft) {
                    await Core.Rest.RestManager.ProcessCycleCountLocationAsync(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, ItemsToSave);

                    Core.Data.CycleCountLocationCountDataAccess.deleteDraftCountsForCycleCountLocation(CycleCountLocation);

                    if (Core.Data.CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, 0))
                    {
                        Core.Data.CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, 0, 0);
                    }
                } else {
                    Core.Data.CycleCountLocationCountDataAccess.SaveCycleCountLocationCountFromRest(CycleCountLocation, ItemsToSave, draft);
                }
            }
            catch (OfflineException exe)
            {
                //Offline Save
                Core.Data.CycleCountLocationCountDataAccess.SaveCycleCountLocationCountFromRest(CycleCountLocation, ItemsToSave, draft);
                if (!draft) {
                    if (Core.Data.CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountLocationId))
                    {
                        Core.Data.CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(CycleCountLocation.CycleCountId, CycleCountLocation.CycleCountLocationId, CycleCountLocation.OfflineCycleCountId, CycleCountLocation.OfflineCycleCountLocationId);
                    }
                }
                if (notifyEmailAdded && !String.IsNullOrEmpty(foundView.Text) && !draft)
                {
                    Core.Data.CycleCountLocationCountDataAccess.UpdateNotifyEmail(foundView.Text, offCC.offlinecyclecountid);
                }

            }
            catch (Exception e)
            {
                error = true;
                await App.ReportException(e, "", 0, Sentry.SentryLevel.Info);
            }

            //This check checks for the error due to a crash or network issue
            if (!error)
            {
                // Only a completion advances progress. For example, LocationCount 4 with 3
                // completed becomes 4 of 4, and the cycle count is marked completed.
                if (!draft) {
                    offCC.CompletedLocationCount += 1;
                    if (offCC.CompletedLocationCount == offCC.LocationCount)
                    {
                        offCC.Completed = true;
                    }
                    OfflineManager.UpdateCycleCount(offCC);
                }

                // Same stock recalculation as removal: stock outside completed locations plus the
                // counted quantity, written only for items with a warehouse record. Sync failures
                // are ignored.
                if (!draft) {
                    List<int> completedLocations = Core.Data.CycleCountLocationCountDataAccess.GetCompletedLocations();
                    foreach (Core.Data.InvItem invItem in Core.Data.CycleCountLocationCountDataAccess.GetAccountedStockForCompletedCycleCounts())
                    {
                        int stockQuantity = Core.Data.InventoryDataAccess.GetInvItemStockQtyForCurrentWarehouseExcludingLocations(invItem.imasterid, completedLocations) + (int)invItem.stockquantity;
                        ItemMasterWh itemMasterWh = Core.Data.ItemMasterWarehouseDataAccess.GetItemMasterWhByImasterId(invItem.imasterid);
                        if (itemMasterWh != null)
                        {
                            itemMasterWh.instock = stockQuantity;
                            Core.Data.ItemMasterWarehouseDataAccess.UpdateItemMasterWarehouseStockQuantity(itemMasterWh);
                        }
                    }

                    try
                    {
                        SyncManager.ForceSync(false, true);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Both drafts and completions close the popup, request a fresh cycle count total
                // without awaiting it, broadcast a list reload and leave the page.
                activityIndicator.IsRunning = false;

                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    CloseDialog();
                    Core.Rest.RestManager.GetCycleCountsCountAsync();
                    WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("CycleDataListReload")));
                    await Navigation.PopAsync();
                });
            }
            else
            {
                // The page stays open, and savePressed is cleared only after the connection error
                // alert is dismissed.
                activityIndicator.IsRunning = false;
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await new ZenAlert(mError, mConnectionError, mOk, "", true).DisplayZenAlert();
                    savePressed = false;
                });
            }
            // Cleared on every path past the prompt, so the next alert does not treat an old email
            // entry as present.
            notifyEmailAdded = false;
        }

        Entry emailNotificationEntry;
        /// <summary>
        /// Set by the Save Draft command, which passes it to ProcessCycleCountLocation.
        /// </summary>
        bool saveAsDraft = false;
        /// <summary>
        /// Stored draft counts loaded in the constructor for this location.
        /// </summary>
        List<Core.Data.CycleCountLocationCount> draftCounts;

        /// <summary>
        /// Pops the top modal page on the main thread, but only once the menu command has created
        /// popupElement. Before the menu has ever opened it does nothing. The pop is not awaited.
        /// </summary>
        private void CloseDialog()
        {
            if (popupElement != null)
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopModalAsync();
                });
            }
        }
    }
}
