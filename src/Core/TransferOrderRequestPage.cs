/*
 * Shows a pull-to-refresh list of transfer order requests and receives stored on the device, and
 * opens a popup that starts a new request or edits an existing one before handing off to
 * TransferOrderRequestDetailPage. Every list load goes through ReloadList, which cancels any
 * earlier load's token and runs LoadDataList. LoadDataList clears ExistingRequests and refills it
 * with receives converted to TransferOrderRequest rows, then with requests, each tagged with a
 * TransferOrderRequestOrReceive that records which store it came from. The list is bound to
 * ExistingRequests on this page, and each row is a SwipeView whose left items call
 * RequestTransfer_Clicked (edit) or Delete_Invoked (cancel) with that tag. Selecting a row opens
 * its swipe items, UI changes from async work go through the Dispatcher, and one ActivityIndicator
 * overlays the page while work runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Core.Data;
using Core.Elements;
using Core.Lang;
using Core.Rest;
using Core.Views;
using Core.Views.Elements;
using Core.TelriLia;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Sentry;

namespace Core {
    public class TransferOrderRequestPage : ContentPage, INotifyPropertyChanged {

        /// <summary>
        /// Declared here in addition to the base class's own notification; OnPropertyChanged raises
        /// both, so the ExistingRequests binding sees a replaced collection.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Main list, built in SetupCollectionView and placed inside the RefreshView, so Setup must
        /// run before the constructor creates the RefreshView.
        /// </summary>
        Microsoft.Maui.Controls.CollectionView requests;

        Microsoft.Maui.Controls.CollectionView warehousesView;
        /// <summary>
        /// Opens the new-request popup from the fixed 50-high bottom row of the page grid.
        /// </summary>
        EnhancedButton requestTransfer;
        EnhancedButton requestTransferInEmptyList;
        /// <summary>
        /// Replenishment mode toggle pair shown only in the new-request popup;
        /// AdjustmentType_Clicked gives the chosen one the save colour and records the choice in
        /// autoSelected.
        /// </summary>
        EnhancedButton autoAdjust;
        EnhancedButton manuallyAdust;

        Microsoft.Maui.Controls.Label headerLabel;

        Microsoft.Maui.Controls.StackLayout headerStack;

        ZenSearchBar warehouseSearchBar;
        /// <summary>
        /// Warehouse passed to the detail page. The submit handler treats 0 as no selection, and
        /// RequestTransfer_Clicked resets it to 0 each time it builds a popup.
        /// </summary>
        int selectedWarehouseId = 0;

        List<Data.Warehouse> warehouseListData;
        /// <summary>
        /// Recreated for each popup by RequestTransfer_Clicked, and the submit handler reads these
        /// fields at click time, so it reads the pickers of the most recently built popup.
        /// </summary>
        Microsoft.Maui.Controls.DatePicker datePicker;
        Microsoft.Maui.Controls.TimePicker timePicker;
        Microsoft.Maui.Controls.Grid content;
        /// <summary>
        /// Re-entry guard for RequestTransfer_Clicked so a double tap does not push two popups;
        /// cleared after the popup is pushed and whenever the page content loads.
        /// </summary>
        bool buttonPressed = false;

        //Text for Strings
        string mNoTransfersInProgress;
        string mRequestWarehouseTransfer;
        string mAuto;
        string mManually;
        string mRequestTransfer;
        string mSelecteWarehouse;
        string mSelectReplenishmentOption;
        string mOk;
        string mCancel;
        string mSubmit;
        string mYes;
        string mNo;
        string mRequiredBy;
        string mOrigin;
        string mActiveRequests;
        string mEdit;
        string mCancelWarehouseTransferRequestHeader;
        string mCancelWarehouseTransferRequestBody;
        string mTransferOrderRequestErrorHeader;
        string mTransferOrderRequestErrorBody;

        /// <summary>
        /// One spinner shared by loading, cancelling and submitting; the constructor adds it across
        /// both page rows so it overlays both the list and the button.
        /// </summary>
        ActivityIndicator activityIndicator = new ActivityIndicator { Color = AppColors.SaveButtonBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        /// <summary>
        /// Token source for the load in flight; ReloadList replaces it for each load, and the
        /// Unloaded handler cancels and disposes it.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Items source of the list through the binding set in SetupCollectionView. The setter
        /// notifies, so assigning a new collection rebinds the list, while LoadDataList edits the
        /// existing instance in place.
        /// </summary>
        public ZenObservableCollection<TransferOrderRequest> ExistingRequests {
            get => existingRequests;
            set {
                existingRequests = value;
                OnPropertyChanged();
            }
        }
        private ZenObservableCollection<TransferOrderRequest> existingRequests = new ZenObservableCollection<TransferOrderRequest>();
        /// <summary>
        /// Replenishment choice passed to the detail page. It starts true, matching autoAdjust's
        /// initial save colour, and is not reset between popups, so an edit passes whatever was
        /// last chosen.
        /// </summary>
        bool autoSelected = true;

        bool initialLandingOnPage = true;
        /// <summary>
        /// Every SwipeView created by the item template is appended here, so that
        /// Requests_SelectionChanged can find a row's SwipeView by its AutomationId.
        /// </summary>
        ZenObservableCollection<SwipeView> swipeViewList = new ZenObservableCollection<SwipeView>();

        public TransferOrderRequestPage() {
            HideSoftInputOnTapped = true;

            // Implicit SwipeView style whose Selected state sets a transparent background, so a
            // selected row is not highlighted. Selection is used instead by
            // Requests_SelectionChanged to open the row's swipe items.
            Setter s1 = new() {
                Property = BackgroundColorProperty,
                Value = Colors.Transparent
            };

            VisualState selected = new() {
                Name = "Selected",
                Setters = { s1 }
            };

            // Normal has no setters, so when a row leaves Selected it returns to its own
            // background.
            VisualState normal = new() {
                Name = "Normal"
            };

            VisualStateGroup group = new() {
                Name = "CommonStates",
                States = { selected, normal }
            };

            VisualStateGroupList sgl = new();
            sgl.Add(group);

            Setter sg = new() {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = sgl
            };
            Style buttonStyle = new(typeof(SwipeView)) { Setters = { sg } };
            // Added without a key, so the style applies to SwipeViews under this page, including
            // the list rows.
            Resources.Add(buttonStyle);

            // Must run before Setup, because the buttons and labels copy these strings when they
            // are created.
            InitLexicon();
            Title = mRequestWarehouseTransfer;

            new SettingsToolBarMenu().AddSettingsToolBar(this);

            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Row 0 takes the remaining height for the list; row 1 is a fixed 50 for the request
            // button.
            content = new Microsoft.Maui.Controls.Grid {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RowDefinitions =
                    {
                        new RowDefinition { },
                        new RowDefinition { Height = 50 }
                    },
                RowSpacing = 0
            };

            // Creates requests and requestTransfer, which the RefreshView and grid below need.
            Setup();

            var rv = new RefreshView {
                Content = requests,
                RefreshColor = AppColors.SaveButtonBackground,
                IsRefreshing = false
            };
            // IsRefreshing is cleared only after the reload finishes, which stops the pull-down
            // indicator.
            rv.Command = new Command(async () => {
                await ReloadList();
                rv.IsRefreshing = false;
            });
            content.Add(rv, 0, 0);
            content.Add(requestTransfer, 0, 1);
            // AddWithSpan takes row, column, row span and column span: row 0, column 0, two rows,
            // so the spinner covers the whole page.
            content.AddWithSpan(activityIndicator, 0, 0, 2, 1);

            Content = content;

            // Runs on every load of the content: it releases the popup guard and rebuilds the
            // list.
            Content.Loaded += async (object s, EventArgs e) => {
                buttonPressed = false;
                await ReloadList();
            };

            // Stops any load still running when the page content is unloaded.
            Content.Unloaded += (object s, EventArgs e) => {
                if (_cts is not null) {
                    _cts.Cancel();
                    _cts.Dispose();
                }
            };
        }

        /// <summary>
        /// Mimics OnPropertyChanged interface.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // Raises the bindable-object notification first and then this class's own event, so
            // listeners on either one see the change.
            base.OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Order matters: SetupStacks puts the headerLabel from SetupLabels into headerStack, and
        /// SetupCollectionView uses headerStack as the list header.
        /// </summary>
        void Setup() {
            SetupButtons();
            SetupLabels();
            SetupStacks();
            SetupCollectionView();
        }

        void InitLexicon() {
            mOk = ZenStrings.Ok;
            mSubmit = ZenStrings.Submit;
            mCancel = ZenStrings.Cancel;
            mYes = ZenStrings.Yes;
            mNo = ZenStrings.No;
            // Each string.Format fills the resource's placeholder with a term from Lexicon; the
            // error body further down lowercases that term first.
            mRequestWarehouseTransfer = string.Format(ZenStrings.RequestWarehouseTransfer, Lexicon.GetConcept("WAREHOUSETRANSFER"));
            mAuto = ZenStrings.Auto;
            mManually = ZenStrings.Manually;
            mNoTransfersInProgress = ZenStrings.NoTransfersInProgress;
            mRequestTransfer = ZenStrings.RequestTransfer;
            mRequiredBy = ZenStrings.RequiredBy;
            mOrigin = ZenStrings.Origin;
            mSelecteWarehouse = string.Format(ZenStrings.SelectWarehouse, Lexicon.GetConcept("WAREHOUSE"));
            mSelectReplenishmentOption = ZenStrings.SelectReplenishmentOption;
            mActiveRequests = ZenStrings.ActiveRequests;
            mEdit = ZenStrings.Edit;
            mCancelWarehouseTransferRequestHeader = string.Format(ZenStrings.CancelWarehouseTransferRequestHeader, Lexicon.GetConcept("WAREHOUSETRANSFER"));
            mCancelWarehouseTransferRequestBody = ZenStrings.CancelWarehouseTransferRequestBody;
            mTransferOrderRequestErrorHeader = string.Format(ZenStrings.TransferOrderRequestErrorHeader, Lexicon.GetConcept("TRANSFERORDER"));
            mTransferOrderRequestErrorBody = string.Format(ZenStrings.TransferOrderRequestErrorBody, Lexicon.GetConcept("TRANSFERORDER").ToLower());
        }

        void SetupButtons() {
            requestTransferInEmptyList = new EnhancedButton {
                TextColor = Colors.White,
                Text = mRequestTransfer,
                BackgroundColor = AppColors.SaveButtonBackground
            };

            requestTransfer = new EnhancedButton {
                TextColor = Colors.White,
                Text = mRequestTransfer,
                BackgroundColor = AppColors.SaveButtonBackground
            };

            // autoAdjust starts with the save colour and manuallyAdust with the cancel colour,
            // matching the initial autoSelected = true.
            autoAdjust = new EnhancedButton {
                AutomationId = "auto",
                Text = mAuto,
                TextColor = Colors.White,
                BackgroundColor = AppColors.SaveButtonBackground
            };

            manuallyAdust = new EnhancedButton {
                AutomationId = "manual",
                Text = mManually,
                TextColor = Colors.White,
                BackgroundColor = AppColors.CancelButtonBackground
            };

            // Both request buttons share one handler, and both mode buttons share another that
            // tells them apart by AutomationId.
            requestTransfer.Clicked += RequestTransfer_Clicked;
            requestTransferInEmptyList.Clicked += RequestTransfer_Clicked;
            autoAdjust.Clicked += AdjustmentType_Clicked;
            manuallyAdust.Clicked += AdjustmentType_Clicked;
        }

        /// <summary>
        /// Gives the tapped mode button the save colour and the other one the cancel colour.
        /// AutomationId "manual" selects manual mode, and any other sender counts as auto.
        /// </summary>
        async void AdjustmentType_Clicked(object sender, EventArgs e) {
            EnhancedButton button = (EnhancedButton)sender;

            if (button.AutomationId == "manual") {
                autoSelected = false;
                button.BackgroundColor = AppColors.SaveButtonBackground;
                autoAdjust.BackgroundColor = AppColors.CancelButtonBackground;
            }
            else {
                autoSelected = true;
                button.BackgroundColor = AppColors.SaveButtonBackground;
                manuallyAdust.BackgroundColor = AppColors.CancelButtonBackground;
            }
        }

        /// <summary>
        /// Shared by the request buttons (new request) and the edit swipe item. A SwipeItemView
        /// sender carries the row's TransferOrderRequestOrReceive as its CommandParameter. If
        /// isRequest is set, the request is found by OfflineRequestId; otherwise the receive is
        /// loaded by offline id for the last company. Finding a record turns on edit mode, and a
        /// failed lookup is reported and leaves the popup in new mode.
        /// </summary>
        async void RequestTransfer_Clicked(object sender, EventArgs e) {

            TransferOrderReceive toReceive = null;
            TransferOrderRequest toRequest = null;


            try {
                //For Editing
                if (sender is SwipeItemView) {

                    var sw = (SwipeItemView)sender;
                    var item = (TransferOrderRequestOrReceive)sw.CommandParameter;

                    if (item.isRequest) {
                        // The ?. yields null if the request store returns null, which also leaves
                        // the popup in new mode.
                        toRequest = TransferOrderRequestDataAccess.GetTransferOrderRequests()?.Find(o => o.OfflineRequestId == item.offlineId);
                    }
                    else {
                        toReceive = OfflineManager.GetTransferOrderReceive(0, App.Settings.lastcompanyid, item.offlineId);
                    }
                }
            }
            catch (Exception ex) { await App.ReportException(ex, "Failed to get order for edit"); }

            bool isEdit = toReceive is not null || toRequest is not null;
            // The guard is checked after the lookup, so a second tap still runs the lookup but
            // returns before building another popup.
            if (buttonPressed)
                return;

            buttonPressed = true;

            // The edit layout has five rows: title, separator, required-by, separator, buttons.
            // The new layout has eight and adds the 100-high mode selector and the 200-high
            // warehouse picker. The 2-high rows hold the 1-high separators.
            Microsoft.Maui.Controls.Grid mainGrid = new Microsoft.Maui.Controls.Grid {
                RowDefinitions = isEdit ?
                    new RowDefinitionCollection {
                        new RowDefinition { Height = 50 },
                        new RowDefinition { Height = 2 },
                        new RowDefinition { Height = 50 },
                        new RowDefinition { Height = 2 },
                        new RowDefinition { }
                    } :
                    new RowDefinitionCollection {
                        new RowDefinition { Height = 50 },
                        new RowDefinition { Height = 2 },
                        new RowDefinition { Height = 100 },
                        new RowDefinition { Height = 2 },
                        new RowDefinition { Height = 50 },
                        new RowDefinition { Height = 2 },
                        new RowDefinition { Height = 200 },
                        new RowDefinition { }
                    }
            };

            Microsoft.Maui.Controls.Label selectWHLabel = new Microsoft.Maui.Controls.Label {
                Text = mSelecteWarehouse,
                FontSize = 25,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            selectWHLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);

            BoxView topLineSeperator = new BoxView {
                Color = AppColors.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800,
            };

            Microsoft.Maui.Controls.Label replenishmentTypeLabel = new Microsoft.Maui.Controls.Label {
                Text = mSelectReplenishmentOption,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 0, 10)
            };
            replenishmentTypeLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            replenishmentTypeLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);

            // Mode selector: the prompt spans both columns of row 0, with auto in column 0 and
            // manual in column 1 of row 1 (Grid.Add takes column, then row).
            Microsoft.Maui.Controls.Grid selectType = new Microsoft.Maui.Controls.Grid {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            selectType.AddWithSpan(replenishmentTypeLabel, 0, 0, 1, 2);
            selectType.Add(autoAdjust, 0, 1);
            selectType.Add(manuallyAdust, 1, 1);

            BoxView bottom = new BoxView {
                Color = AppColors.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800,
            };

            BoxView mSeperator2 = new BoxView {
                Color = AppColors.PopupLineSeperator,
                HeightRequest = 1,
                WidthRequest = 800,
            };

            // Warehouse choice for a new request; its SelectedWhid is read on submit, and it
            // appears only in the new-request layout.
            WarehouseComboBox warehouseComboBox = new WarehouseComboBox(true);
            // Shared by both popup buttons. It is set once Cancel runs or a Submit passes its
            // checks, so later taps on either button do nothing.
            bool cancelPressed = false;

            EnhancedButton cancel = new EnhancedButton {
                BackgroundColor = AppColors.CancelButtonBackground,
                TextColor = Colors.White,
                Text = mCancel,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };
            // Cancel only closes the popup; nothing is saved or passed on.
            cancel.Clicked += async (object buttonSender, EventArgs buttonEvent) => {
                if (cancelPressed)
                    return;

                cancelPressed = true;
                await Navigation.PopModalAsync();
            };

            EnhancedButton close = new EnhancedButton {
                BackgroundColor = AppColors.SaveButtonBackground,
                TextColor = Colors.White,
                Text = mSubmit,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };

            // Submit first hides the keyboard and starts the spinner, then reads the warehouse. It
            // returns early if Cancel already ran, or if a new request has no warehouse (0). In
            // edit mode, the origin warehouse of the record being edited replaces the combo value.
            close.Clicked += async (object buttonSender, EventArgs buttonEvent) => {
                await Dispatcher.DispatchAsync(() => {
                    warehouseComboBox.UnfocusEntry();
                    activityIndicator.IsRunning = true;
                });
                selectedWarehouseId = warehouseComboBox.SelectedWhid;

                if (cancelPressed || (selectedWarehouseId == 0 && !isEdit))
                    return;

                if (isEdit) {
                    selectedWarehouseId = toReceive is not null ? toReceive.OriginWarehouse.WarehouseId : toRequest.OriginWarehouse.WarehouseId;
                }
                cancelPressed = true;
                // Combines the picked day, with its time dropped, with the picked time of day. For
                // example, a day at 00:00 plus 14:30 gives that day at 14:30. The kind is set to
                // Unspecified, so no time-zone meaning is attached.
                DateTime requiredBy = DateTime.SpecifyKind(datePicker.Date.Date.Add(timePicker.Time), DateTimeKind.Unspecified);

                // The popup is closed before the detail page is pushed onto the page's stack, and
                // the spinner is stopped in between.
                await Navigation.PopModalAsync();
                // For a new request toReceive and toRequest are both null; in edit mode one of
                // them carries the record being edited.
                TransferOrderRequestDetailPage torDetail = new TransferOrderRequestDetailPage(selectedWarehouseId, autoSelected, requiredBy, toReceive, toRequest);
                await Dispatcher.DispatchAsync(() => {
                    activityIndicator.IsRunning = false;
                });
                await Navigation.PushAsync(torDetail);
            };

            // The buttons sit at the top of their last row in edit mode and at the bottom in new
            // mode.
            Microsoft.Maui.Controls.Grid buttons = new Microsoft.Maui.Controls.Grid {
                VerticalOptions = isEdit ? LayoutOptions.Start : LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };
            buttons.Add(cancel, 0, 0);
            buttons.Add(close, 1, 0);

            Microsoft.Maui.Controls.Label requiredByLabel = new Microsoft.Maui.Controls.Label {
                Text = mRequiredBy,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
            };
            requiredByLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            requiredByLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);

            // In edit mode the date comes from the record's RequiredBy; a receive's value is
            // turned into a DateTime by formatting it to text and parsing it back. A new request
            // starts on today.
            datePicker = new DatePicker {
                Date = isEdit ? (toRequest is not null ? toRequest.RequiredBy : DateTime.Parse(toReceive.RequiredBy.ToString())) : DateTime.Today,
                Format = "MM/dd/yyyy",
                HorizontalOptions = LayoutOptions.Fill
            };
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Colors.Black, Colors.White);

            timePicker = new TimePicker {
                Format = "h:mm tt",
                HorizontalOptions = LayoutOptions.Fill
            };
            timePicker.SetAppThemeColor(DatePicker.TextColorProperty, Colors.Black, Colors.White);

            // In edit mode the time of day is copied by formatting it as HH:mm:ss and parsing that
            // as a TimeSpan, so 14:30:00 becomes 14 h 30 min. reqDT starts as today and is
            // replaced only for a receive. A new request keeps the picker's default time.
            if (isEdit) {
                DateTime reqDT = DateTime.Today;
                if (toReceive is not null) {
                    reqDT = DateTime.Parse(toReceive.RequiredBy.ToString());
                }
                timePicker.Time = toRequest is not null ? TimeSpan.Parse(toRequest.RequiredBy.ToString("HH:mm:ss"))
                    : TimeSpan.Parse(reqDT.ToString("HH:mm:ss"));
            }

            StackLayout reqByStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                    requiredByLabel,
                    datePicker,
                    timePicker
                }
            };

            // Grid.Add takes column then row, so each view goes into column 0 of the row given as
            // the third argument.
            if (!isEdit) {
                mainGrid.Add(selectWHLabel, 0, 0);
                mainGrid.Add(topLineSeperator, 0, 1);
                mainGrid.Add(selectType, 0, 2);
                mainGrid.Add(bottom, 0, 3);
                mainGrid.Add(reqByStack, 0, 4);
                mainGrid.Add(mSeperator2, 0, 5);
                mainGrid.Add(warehouseComboBox, 0, 6);
                mainGrid.Add(buttons, 0, 7);
            }

            else {
                mainGrid.Add(selectWHLabel, 0, 0);
                mainGrid.Add(bottom, 0, 1);
                mainGrid.Add(reqByStack, 0, 2);
                mainGrid.Add(mSeperator2, 0, 3);
                mainGrid.Add(buttons, 0, 4);
            }

            // Cleared so that an earlier popup's value cannot carry over; Submit reads the combo
            // again anyway.
            selectedWarehouseId = 0;
            mainGrid.RowSpacing = 10;

            // The grid is wrapped in a ScrollView so the tall new-request layout can scroll inside
            // the popup.
            PopupElement popupElement = new PopupElement(new ScrollView { Content = mainGrid }, null, true, false);

            popupElement.HideSoftInputOnTapped = true;
            // buttonPressed is released once the modal push has been awaited; from then on,
            // cancelPressed guards the popup's own buttons.
            await Navigation.PushModalAsync(popupElement);
            buttonPressed = false;
        }

        /// <summary>
        /// Bold list header text; SetupStacks places it in headerStack.
        /// </summary>
        void SetupLabels() {
            headerLabel = new Microsoft.Maui.Controls.Label {
                Text = mActiveRequests,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20
            };

            headerLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
            headerLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
        }

        void SetupStacks() {
            headerStack = new StackLayout {
                Children =
                {
                    headerLabel
                },
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill
            };
            headerStack.SetAppThemeColor(Microsoft.Maui.Controls.StackLayout.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
        }

        /// <summary>
        /// Builds one row's left swipe strip: a cancel item and an edit item, each a Border holding
        /// an icon glyph above an uppercased caption. Both items bind CommandParameter to
        /// bindingPath on the row's binding context. This is how Delete_Invoked and
        /// RequestTransfer_Clicked learn which record was swiped.
        /// </summary>
        SwipeItems SetupSwipeItems(string bindingPath) {
            Border swipeToEdit = new Border {
                StrokeThickness = 2,
                BackgroundColor = AppColors.SaveButtonBackground,
                Padding = new Thickness(5, 5),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = new Grid {
                    RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = 75 }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = 75 }
                    },
                    Children = {
                        new Microsoft.Maui.Controls.Label{
                            FontFamily = "GoogleIcons",
                            Text = "\ue3c9",
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 30,
                            BackgroundColor = AppColors.SaveButtonBackground,
                            TextColor = Colors.White
                        },
                        new Microsoft.Maui.Controls.Label{
                            Text = mEdit.ToUpper(),
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.End,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 15,
                            BackgroundColor = AppColors.SaveButtonBackground,
                            TextColor = Colors.White
                        }
                    },
                    BackgroundColor = AppColors.SaveButtonBackground
                }
            };
            // The stroke follows the page background, so the item edges blend into the page in
            // both themes.
            swipeToEdit.SetAppThemeColor(Microsoft.Maui.Controls.Border.StrokeProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            Border swipeToCancel = new Border {
                StrokeThickness = 2,
                BackgroundColor = AppColors.CancelButtonBackground,
                Padding = new Thickness(5, 5),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = new Grid {
                    RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = 75 }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = 75 }
                    },
                    Children = {
                        new Microsoft.Maui.Controls.Label{
                            FontFamily = "GoogleIcons",
                            Text = "\ue5c9",
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 30,
                            BackgroundColor = AppColors.CancelButtonBackground,
                            TextColor = Colors.White
                        },
                        new Microsoft.Maui.Controls.Label{
                            Text = mCancel.ToUpper(),
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.End,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 15,
                            BackgroundColor = AppColors.CancelButtonBackground,
                            TextColor = Colors.White
                        }
                    },
                    BackgroundColor = AppColors.CancelButtonBackground
                }
            };
            swipeToCancel.SetAppThemeColor(Microsoft.Maui.Controls.Border.StrokeProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            SwipeItemView editSwipeView = new SwipeItemView {
                Content = swipeToEdit
            };
            editSwipeView.Invoked += RequestTransfer_Clicked;

            SwipeItemView cancelSwipeViewCancel = new SwipeItemView {
                Content = swipeToCancel
            };
            cancelSwipeViewCancel.Invoked += Delete_Invoked;

            editSwipeView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
            cancelSwipeViewCancel.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);

            // Cancel is added before edit, which sets their order in the revealed strip.
            SwipeItems dynamicItems = new SwipeItems();
            dynamicItems.Add(cancelSwipeViewCancel);
            dynamicItems.Add(editSwipeView);
            return dynamicItems;
        }

        /// <summary>
        /// Asks for confirmation, then cancels according to the record's kind. A request is deleted
        /// from local storage by its offline id, and the list is reloaded. A receive is marked
        /// cancelled with the current user and time, and an EditedOfflineTransferOrderRequest with
        /// isCancelEdit set describes the change.
        /// </summary>
        async void Delete_Invoked(object sender, EventArgs e) {
            var sw = (SwipeItemView)sender;
            var item = (TransferOrderRequestOrReceive)sw.CommandParameter;

            ZenAlert result = new ZenAlert(mCancelWarehouseTransferRequestHeader, mCancelWarehouseTransferRequestBody, mYes, mNo);
            await result.DisplayZenAlert();

            if (result.Result) {
                TransferOrderReceiveOffline? offlineReceive = null;
                //cancel both offline and online
                if (item.isRequest) {
                    TransferOrderRequestDataAccess.DeleteTransferOrderRequestById(item.offlineId);
                    await ReloadList();
                }
                else {
                    offlineReceive = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(0, App.Settings.lastcompanyid, item.offlineId);
                    offlineReceive.Cancelled = true;
                    offlineReceive.CancelledDate = DateTime.Now;
                    offlineReceive.CancelledByUserId = App.LoggedInUser.userid;
                    offlineReceive.CancelledByUserName = App.LoggedInUser.userloginname;

                    EditedOfflineTransferOrderRequest edit = new EditedOfflineTransferOrderRequest {
                        companyId = offlineReceive.CompanyId,
                        offlineTransferOrderId = offlineReceive.OfflineTransferOrderReceiveId,
                        isCancelEdit = true,
                        userId = App.LoggedInUser.userid,
                        userName = App.LoggedInUser.userloginname
                    };

                    // Online path: cancels on the server by TransferOrderId, then refreshes the
                    // offline receives and reloads the list.
                    try {
                        if (offlineReceive is not null) {
                            await Dispatcher.DispatchAsync(() => activityIndicator.IsRunning = true);
                            await RestManager.CancelTransferOrders(offlineReceive.TransferOrderId, edit);



                            await OfflineManager.SaveTransferOrderReceivesOffline();
                            await ReloadList();
                        }
                    }
                    catch (OfflineException ex1) {
                        // When the call raises OfflineException, the cancelled receive and the
                        // edit record are saved on the device instead, and the list is reloaded.
                        await Dispatcher.DispatchAsync(() => activityIndicator.IsRunning = true);
                        TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(offlineReceive);
                        TransferOrderRequestDataAccess.SaveEditedTransferOrderRequest(edit);
                        await ReloadList();
                    }
                    catch (ApiException ea) {
                        // For ApiException, the alert shows the exception's Code and Message.
                        await new ZenAlert(ea.Code, ea.Message, mOk).DisplayZenAlert();
                    }
                    catch (Exception ex) {
                        // Any other failure gets a generic alert and is reported.
                        await new ZenAlert("Cancel Error", "There was an error cancelling the transfer order", mOk).DisplayZenAlert();
                        await App.ReportException(ex, "Failed to cancel transfer order");
                    }
                    // Runs after whichever branch completed and hides the spinner.
                    await Dispatcher.DispatchAsync(() => activityIndicator.IsRunning = false);
                }
            }
        }

        /// <summary>
        /// Builds the list: the header, the empty-state label, the row template and the binding to
        /// ExistingRequests.
        /// </summary>
        void SetupCollectionView() {
            Microsoft.Maui.Controls.Label emptyListLabel = new Microsoft.Maui.Controls.Label {
                Text = mNoTransfersInProgress
            };
            emptyListLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
            requests = new Microsoft.Maui.Controls.CollectionView {
                Header = headerStack,
                EmptyView = new ContentView {
                    Content = new StackLayout {
                        Children = {
                            emptyListLabel
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Spacing = 10
                    }
                }
            };

            // Each row is a SwipeView whose AutomationId is bound to the row's offline id;
            // Requests_SelectionChanged uses that id to find it. Reveal mode slides the content
            // aside to show the items, and Close shuts the strip after an item is invoked.
            requests.ItemTemplate = new DataTemplate(() => {
                SwipeView sv = new SwipeView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                sv.SetBinding(AutomationIdProperty, "RequestOrReceive.offlineId");
                swipeViewList.Add(sv);
                var swipeItems = SetupSwipeItems("RequestOrReceive");
                swipeItems.Mode = SwipeMode.Reveal;
                swipeItems.SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close;
                sv.LeftItems = swipeItems;
                // Three 25-high rows. The columns are half a star for captions, one star for
                // values, and a fixed 30 for the arrow.
                Microsoft.Maui.Controls.Grid sGrid = new Microsoft.Maui.Controls.Grid {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 25 },
                        new RowDefinition { Height = 25 },
                        new RowDefinition { Height = 25 },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
                        new ColumnDefinition { },
                        new ColumnDefinition { Width = 30 }
                    },
                    Padding = 5,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                Microsoft.Maui.Controls.Label origin = new Microsoft.Maui.Controls.Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1
                };
                // The label named origin holds the RequiredBy caption; the bound value is in reqBy
                // on the same row.
                origin.Text = mRequiredBy;
                origin.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                origin.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                Microsoft.Maui.Controls.Label reqBy = new Microsoft.Maui.Controls.Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                };
                reqBy.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "RequiredBy");
                reqBy.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                reqBy.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                Microsoft.Maui.Controls.Label originTitle = new Microsoft.Maui.Controls.Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center
                };
                // originTitle holds the origin caption; the value bound from
                // OriginWarehouse.WarehouseName is in dest.
                originTitle.Text = mOrigin;
                originTitle.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                originTitle.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                Microsoft.Maui.Controls.Label dest = new Microsoft.Maui.Controls.Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                };
                dest.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "OriginWarehouse.WarehouseName");
                dest.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                dest.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                Microsoft.Maui.Controls.Label transferOrderLabel = new Microsoft.Maui.Controls.Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center
                };
                // Caption from Lexicon followed by a colon.
                transferOrderLabel.Text = string.Format("{0}:", Lexicon.GetField("TRANSFERORDER", "COFTRANSFERNO"));
                transferOrderLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                transferOrderLabel.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                Microsoft.Maui.Controls.Label transferOrderId = new Microsoft.Maui.Controls.Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center
                };
                transferOrderId.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, "TransferOrderId");
                transferOrderId.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, Colors.Black, Colors.White);
                transferOrderId.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                Microsoft.Maui.Controls.Label arrow = new Microsoft.Maui.Controls.Label {
                    FontFamily = "GoogleIcons",
                    Text = "\ue315",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 40,
                    TextColor = AppColors.SaveButtonBackground
                };
                arrow.SetAppThemeColor(Microsoft.Maui.Controls.Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                sGrid.Add(transferOrderLabel, 0, 0);
                sGrid.Add(transferOrderId, 1, 0);
                sGrid.Add(origin, 0, 1);
                sGrid.Add(reqBy, 1, 1);
                sGrid.Add(originTitle, 0, 2);
                sGrid.Add(dest, 1, 2);
                // Row 0, column 2, spanning all three rows, so the arrow fills the narrow right
                // column of the card.
                sGrid.AddWithSpan(arrow, 0, 2, 3, 1);
                sGrid.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                // Card frame; the SetAppThemeColor calls below replace the stroke and background
                // given in the initializer.
                Border border = new Border {
                    StrokeThickness = 2,
                    BackgroundColor = AppColors.SaveButtonBackground,
                    Padding = new Thickness(5, 5),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Content = sGrid,
                    Stroke = AppColors.CancelButtonBackground,
                };
                border.SetAppThemeColor(Microsoft.Maui.Controls.Border.StrokeProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
                border.SetAppThemeColor(Microsoft.Maui.Controls.Border.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                arrow.BindingContext = sv;
                sv.Content = border;

                return sv;
            });

            requests.SetAppThemeColor(Microsoft.Maui.Controls.Grid.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            // The list's binding context is this page, so ItemsSource follows ExistingRequests.
            requests.BindingContext = this;
            requests.SetBinding(ItemsView.ItemsSourceProperty, "ExistingRequests");
            // Single selection drives Requests_SelectionChanged, which opens swipe items instead
            // of highlighting the row.
            requests.SelectionMode = SelectionMode.Single;
            requests.SelectionChanged += Requests_SelectionChanged;
        }

        /// <summary>
        /// Closes the previously selected row's swipe items and opens the left items of the newly
        /// selected row. Rows are matched by comparing each SwipeView's AutomationId with the
        /// item's offline id as text, and nothing happens when no match is found. Open and Close
        /// run on the UI thread through the Dispatcher, and failures are reported rather than
        /// rethrown.
        /// </summary>
        async void Requests_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var oldSelection = e.PreviousSelection.FirstOrDefault() as TransferOrderRequest;
            var currentSelection = e.CurrentSelection.FirstOrDefault() as TransferOrderRequest;

            try {
                if (oldSelection != null) {

                    var foundOldSv = swipeViewList.Find(sv => sv.AutomationId == oldSelection.RequestOrReceive.offlineId.ToString());
                    if (foundOldSv is not null) {
                        await Dispatcher.DispatchAsync(() => { foundOldSv.Close(true); });
                    }
                }

                if (currentSelection != null) {
                    var foundNewSv = swipeViewList.Find(sv => sv.AutomationId == currentSelection.RequestOrReceive.offlineId.ToString());
                    if (foundNewSv is not null) {
                        await Dispatcher.DispatchAsync(() => { foundNewSv.Open(OpenSwipeItem.LeftItems, true); });
                    }
                }
            }
            catch (Exception ex) {
                var m = ex.Message;
                await App.ReportException(ex, "SwipeView Not Found", 0, SentryLevel.Error);
            }
        }

        /// <summary>
        /// Clears ExistingRequests and refills it in two steps, receives first and then requests.
        /// Each receive becomes a TransferOrderRequest row tagged isRequest = false with its
        /// offline id. Each request is tagged isRequest = true with its OfflineRequestId. A failed
        /// read is reported and leaves that kind empty, so the other kind still shows.
        /// </summary>
        async Task LoadDataList(CancellationToken token) {

            // A token cancelled before the load starts throws here, outside every handler, so the
            // exception reaches the caller of ReloadList.
            token.ThrowIfCancellationRequested();
            List<TransferOrderReceive> offlineReceives = [];
            List<TransferOrderRequest> offlineRequests = [];

            await Dispatcher.DispatchAsync(() => { activityIndicator.IsRunning = true; });
            // The clear goes through the Dispatcher because the collection is bound to the list.
            if (ExistingRequests.Count > 0)
                await Dispatcher.DispatchAsync(() => { ExistingRequests.Clear(); });

            //Doing this at the start of each page load to get all receives that were created within the app
            try {
                // Task.Run keeps the receive read off the UI thread; the request read below runs
                // on the calling thread.
                offlineReceives = await Task.Run(() => OfflineManager.GetTransferOrderReceives());
            }
            catch (Exception e) {
                await App.ReportException(e, "Failed To Get Transfer Order Receives Initially");
            }
            //move receives to existing requests
            try {
                offlineRequests = TransferOrderRequestDataAccess.GetTransferOrderRequests();
            }
            catch (Exception e) {
                await App.ReportException(e, "Failed To Get Transfer Order Requests Initially");
            }
            try {
                // Rows are added on the UI thread. A cancellation seen between rows ends this step
                // early with the spinner hidden, and the request step below still runs.
                await Dispatcher.DispatchAsync(() => {
                    foreach (TransferOrderReceive r in offlineReceives) {
                        token.ThrowIfCancellationRequested();
                        ExistingRequests.Add(new TransferOrderRequest {
                            originWarehouseId = r.OriginWarehouse.WarehouseId,
                            originWarehouseName = r.OriginWarehouse.WarehouseName,
                            destinationWarehouseId = r.DestinationWarehouse.WarehouseId,
                            destinationWarehouseName = r.DestinationWarehouse.WarehouseName,
                            requiredBy = DateTime.Parse(r.RequiredBy.ToString()),
                            TransferOrderId = r.TransferOrderId.ToString(),
                            RequestOrReceive = new TransferOrderRequestOrReceive() {
                                offlineId = r.OfflineTransferOrderReceiveId,
                                isRequest = false,
                            }
                        });
                    }
                });

            }
            catch (OperationCanceledException o) {
                await Dispatcher.DispatchAsync(() => { activityIndicator.IsRunning = false; });
            }
            catch (Exception e) {
                await App.ReportException(e, "Failed To Add Offline Receives");
            }

            try {
                // A token cancelled here stops before any request is added, and the finally block
                // hides the spinner whatever happened.
                foreach (TransferOrderRequest r in offlineRequests) {
                    token.ThrowIfCancellationRequested();
                    r.RequestOrReceive = new TransferOrderRequestOrReceive() {
                        offlineId = r.OfflineRequestId,
                        isRequest = true
                    };
                }
                await Dispatcher.DispatchAsync(() => {
                    // All requests are added in one call after every one has been tagged.
                    ExistingRequests.AddRange(offlineRequests);
                });
            }
            catch (OperationCanceledException o) {
                await Dispatcher.DispatchAsync(() => { activityIndicator.IsRunning = false; });
            }
            catch (Exception e) {
                await App.ReportException(e, "Failed To Add Offline Requests");
            }
            finally {
                await Dispatcher.DispatchAsync(() => { activityIndicator.IsRunning = false; });
            }
        }

        /// <summary>
        /// Cancels and disposes the previous token source, so an older LoadDataList that is still
        /// running stops at its next token check. It then starts a new load with a fresh token and
        /// waits for it to finish.
        /// </summary>
        public async Task ReloadList() {
            if (ExistingRequests is not null) {
                if (_cts is not null) {
                    if (!_cts.IsCancellationRequested) {
                        _cts.Cancel();
                    }
                    _cts.Dispose();
                }
                _cts = new CancellationTokenSource();
                CancellationToken token = _cts.Token;
                await LoadDataList(token);
            }
        }
    }



}
