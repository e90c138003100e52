/*
 * Builds a modal page for recording a cycle-count result for one item at one inventory location:
 * found and damaged quantities, plus a lot or serial number and an expiry date when the item's
 * master record calls for them. The constructor snapshots the incoming row's Found, Damaged,
 * expiry, serial and lot values, then builds labels, grids, steppers and buttons, and on Loaded
 * dispatches AddChildren to place them in the page. Several properties raise PropertyChanged so
 * bound labels and the submit button's IsEnabled follow the state. For unexpected items an item
 * search combo box lets the user pick an item, which rewrites the row and reruns AddChildren.
 * Submit writes the counts back, checks required fields for unexpected items and adds them to the
 * list; Cancel restores the snapshot.
 */
using System.ComponentModel;
using Core.Data;
using Core.Elements;
using Core.Rest;
using ItemMaster = Core.Rest.ItemMaster;
using Core.Lang;
using Core.Views;

using Microsoft.Maui.Dispatching;
using Core.Views.Elements.DataLists.Cells;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Core.TelriLia;
using Core.Views.Elements;
using ZXing.Net.Maui;
using Core.Helpers;

namespace Core
{
    class CountModal : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Ten-row layout built in GridSetup and filled by AddChildren: header, SKU, location and
        /// expected, lot and expiry text, divider, found label and stepper, damaged label and
        /// stepper, closing divider.
        /// </summary>
        Grid detailContent;
        Grid editorContent;
        Grid SAYTGrid;
        Grid lotOrSerialGrid;
        Grid dateGrid;
        Grid locationLabelGrid;
        /// <summary>
        /// Entry for typing or scanning a lot or serial number; its text is committed into the row
        /// when it loses focus (UnfocusEvents).
        /// </summary>
        ZenSearchBar lotOrSerialEntry;

        Label skuLabel;
        Label expectedLabel, foundLabel, damagedLabel;
        Label lotLabel, expiryLabel, editorLabel;
        Label header;
        Label locationLabel;

        EnhancedButton saveBtn;
        EnhancedButton cancelBtn;

        Editor noteEditor;

        /// <summary>
        /// Localized label texts filled by InitLexicon, which must run before LabelSetup reads
        /// them.
        /// </summary>
        string mDamaged;
        string mSku;
        string mFound;
        string mNotes;
        string mOk;
        string mFailedToScan;
        /// <summary>
        /// Backing field of LotOrSerialStr; holds "&lt;field label&gt;: &lt;value&gt;", or just
        /// "&lt;field label&gt;: " when nothing is entered.
        /// </summary>
        string lotNoStr;
        string expiryString = "";
        string expectedLotOrSerialString = "";
        string mEnterCount;

        /// <summary>
        /// Set when the item was not on the count list; together with unexpectedFromButton this
        /// selects the unexpected-item flow that enables item search, required-field checks and
        /// adding the item on submit.
        /// </summary>
        bool unexpectedFromSearch = false;
        bool saytVisibility = false;
        /// <summary>
        /// Only the button flow also places the item search combo box on the page.
        /// </summary>
        bool unexpectedFromButton = false;

        String mLotOrSerialPlaceholder = "";

        /// <summary>
        /// The count row passed in by the caller; every edit in this page is written straight onto
        /// this object, so the caller's reference sees the changes.
        /// </summary>
        ItemMaster ccItemMaster;
        List<InvLocation> saytLocs;
        InvLocation selectedLocation;

        /// <summary>
        /// Tapping this icon runs RemoveLotOrSerial; it is shown only while a lot or serial value
        /// is committed.
        /// </summary>
        Image removeLotOrSerial = new Image { Source = "redx.png" };

        Image barcode;
        Image ItemImage;

        DatePicker datePicker;

        /// <summary>
        /// Full item master record; its perishable, serialized and tracklot flags decide which
        /// sections are shown and which fields Submit requires.
        /// </summary>
        Data.ItemMaster itemMaster = null;
        private int locationId;
        /// <summary>
        /// List that receives the row on submit in the unexpected-item flow.
        /// </summary>
        private CycleItemListLoadable ccItemsLoadable;

        List<ItemMaster> comboBoxItemMasterData;

        List<ComboBoxListData> comboData;
        ImprovedComboBox<ComboBoxListData> itemSearchBar;

        Microsoft.Maui.ApplicationModel.PermissionStatus camAccess;

        /// <summary>
        /// Backing field for SaveBtnEnabled, which is bound to the submit button's IsEnabled.
        /// </summary>
        bool saveBtnEnabled = false;

        // Debounce token
        private System.Threading.CancellationTokenSource? _textChangedCTS;

        /// <summary>
        /// Replaced each time EntryStepperSetup runs; AddChildren places whichever instance is
        /// current.
        /// </summary>
        private Core.Views.Elements.EntryStepper foundEntryStepper;
        private Core.Views.Elements.EntryStepper damagedEntryStepper;
        /// <summary>
        /// Snapshot of the row taken in the constructor; CancelBtn_Pressed writes these five values
        /// back.
        /// </summary>
        private DateTime? oldDate;
        private int oldFound;
        private int oldDamaged;
        private string oldSerial;
        private string oldLotNo;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Labels and the submit button use this page as BindingContext, so they refresh only when
        /// a setter calls this with the matching property name.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks the camera permission and prompts only when it is not already granted; returns
        /// whatever status results, granted or not.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();

            }
            return status;
        }

        /// <summary>
        /// Assigning a non-null record enables submit and null disables it; handlers that write the
        /// itemMaster field directly leave SaveBtnEnabled as it was.
        /// </summary>
        public Data.ItemMaster DataItemMaster
        {
            get => itemMaster;
            set
            {
                itemMaster = value;
                if (itemMaster != null)
                {
                    SaveBtnEnabled = true;
                }
                else
                {
                    SaveBtnEnabled = false;
                }
                OnPropertyChanged("DataItemMaster");
            }
        }

        /// <summary>
        /// The setter ignores its own getter state: it reloads the record by the row's IMasterId
        /// and prefixes the value with the lot label if the item is lot-tracked, else the serial
        /// label if serialized, else stores an empty string. Example: a lot-tracked item and "A12"
        /// gives "&lt;lot label&gt;: A12". Lot tracking is checked before serialization here.
        /// </summary>
        public string ExpectedLotOrSerial
        {
            get => expectedLotOrSerialString;
            set
            {
                Data.ItemMaster item = Data.ItemMasterDataAccess.GetItemMasterById(ItemMaster.IMasterId);
                if (item.tracklot == 1)
                {
                    expectedLotOrSerialString = string.Format("{0}: {1}", Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true), value);
                }
                else if (item.serialized == 1)
                {
                    expectedLotOrSerialString = string.Format("{0}: {1}", Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", true), value);
                }
                else
                {
                    expectedLotOrSerialString = "";
                }

                OnPropertyChanged("ExpectedLotOrSerial");
            }
        }

        /// <summary>
        /// A value without text (per StringContainsText) is stored as given so the label clears;
        /// any other value gets the localized perish-date label prefixed, e.g. "&lt;perish
        /// label&gt;: &lt;date text&gt;".
        /// </summary>
        public string ExpiryString
        {
            get => expiryString;
            set
            {
                if (!value.StringContainsText())
                {
                    expiryString = value;
                }
                else
                {
                    expiryString = string.Format("{0}: {1}", Lexicon.GetField("ITEMMASTER", "IMFPERISHDATE", true), value);
                }

                OnPropertyChanged("ExpiryString");
            }
        }

        /// <summary>
        /// When the value is only a bare "&lt;lot label&gt;: " or "&lt;serial label&gt;: " prefix,
        /// nothing is committed, so the entry is enabled and the remove icon hidden; any other
        /// value locks the entry and shows the icon. Example: "&lt;lot label&gt;: L7" disables the
        /// entry.
        /// </summary>
        public string LotOrSerialStr
        {
            get => lotNoStr;
            set
            {
                lotNoStr = value;
                if (lotNoStr.Equals(string.Format("{0}: ", Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true))) || lotNoStr.Equals(string.Format("{0}: ", Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", true))))
                {
                    lotOrSerialEntry.IsEnabled = true;
                    removeLotOrSerial.IsVisible = false;
                }
                else
                {
                    lotOrSerialEntry.IsEnabled = false;
                    removeLotOrSerial.IsVisible = true;
                }
                OnPropertyChanged("LotOrSerialStr");
            }
        }

        public InvLocation Location
        {
            get => selectedLocation;
            set
            {
                selectedLocation = value;
                OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// True fixes row 1 of SAYTGrid at 110 units, false lets it take the remaining space;
        /// SAYTGrid must already exist with at least two rows when this is set.
        /// </summary>
        public bool SAYTVisibility
        {
            set
            {
                saytVisibility = value;
                if(value == true)
                {
                    SAYTGrid.RowDefinitions[1].Height = new GridLength(110);
                }
                else
                {
                    SAYTGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                }

                OnPropertyChanged("SAYTVisibility");
            }
            get => saytVisibility;
        }

        public List<InvLocation> SaytLocs
        {
            get => saytLocs;
            set
            {
                saytLocs = value;
                OnPropertyChanged("SaytLocs");
            }
        }

        /// <summary>
        /// Read-only access to the row being edited; ExpectedLotOrSerial uses its IMasterId to
        /// reload the record.
        /// </summary>
        public ItemMaster ItemMaster
        {
            get => ccItemMaster;
        }

        /// <summary>
        /// Each read builds a new command. It resets the label to the bare prefix (which through
        /// LotOrSerialStr re-enables the entry and hides the icon), empties the entry and the
        /// expected text, and clears Serial for serialized items or LotNumber otherwise.
        /// </summary>
        public Command RemoveLotOrSerial
        {
            get => new Command(() =>
            {
                lotOrSerialEntry.IsEnabled = true;
                LotOrSerialStr = string.Format("{0}: ", Lexicon.GetField("ITEMMASTER", itemMaster.serialized == 1 ? "IMFSERIALNO" : "IMFLOTNO", true));
                lotOrSerialEntry.Entry.Text = string.Empty;
                ExpectedLotOrSerial = string.Empty;
                if (itemMaster.serialized == 1)
                {
                    ccItemMaster.Serial = "";
                }
                else
                {
                    ccItemMaster.LotNumber = "";
                }
            });
        }

        /// <summary>
        /// Raising the change lets the bound submit button enable or disable immediately.
        /// </summary>
        public bool SaveBtnEnabled
        {
            get => saveBtnEnabled;
            set
            {
                saveBtnEnabled = value;
                OnPropertyChanged("SaveBtnEnabled");
            }
        }
        /// <summary>
        /// im is kept as ccItemMaster and edited in place. The setup calls run in a fixed order:
        /// InitLexicon before LabelSetup for the texts, LotOrSerialSetup before anything sets
        /// LotOrSerialStr (its setter touches lotOrSerialEntry), and controls exist before
        /// AddChildren runs on Loaded.
        /// </summary>
        public CountModal(ref ItemMaster im, int locationId, ref CycleItemListLoadable ccItemsLoadable, bool unexpectedFromSearch = false, bool unexpectedFromButton = false)
        {
            // Tapping outside an input closes the on-screen keyboard.
            HideSoftInputOnTapped = true;

            ccItemMaster = im;

            // Fill the full item master in if we need to make an adjustment based on data from a scan etc.
            try
            {
                // Going through DataItemMaster also enables submit when the record is found; any
                // failure in this block is swallowed and the constructor continues.
                DataItemMaster = Data.ItemMasterDataAccess.GetItemMasterById(ccItemMaster.IMasterId);

                // Send the Date of the perishable item if one is set
                if (itemMaster.perishable == 1)
                {
                    // Keeps the text before the first space of the formatted date, which drops the
                    // time part under cultures that print date then time.
                    ExpiryString = ccItemMaster.ExpirationDate.ToString().Split(" ")[0];
                }

                // If it is serialized then send it
                // If it is tracklot then send it
                if (itemMaster.serialized == 1)
                {
                    ExpectedLotOrSerial = ccItemMaster.Serial;
                }
                else if(itemMaster.tracklot == 1)
                {
                    ExpectedLotOrSerial = ccItemMaster.LotNumber;
                }
            }
            catch (Exception)
            {

            }

            // unexpectedFromButton is copied only when true; otherwise the field keeps its false
            // default.
            this.unexpectedFromSearch = unexpectedFromSearch;

            if (unexpectedFromButton == true)
            {
                this.unexpectedFromButton = unexpectedFromButton;
            }

            this.ccItemsLoadable = ccItemsLoadable;
            this.locationId = locationId;

            // Snapshot taken before any control can change the row, so Cancel can restore it.
            oldFound = im.Found;
            oldDamaged = im.Damaged;
            oldDate = im.ExpirationDate;
            oldSerial = im.Serial;
            oldLotNo = im.LotNumber;

            // Created once here because AddChildren reuses this image and only swaps its Source.
            ItemImage = new Image { HorizontalOptions = LayoutOptions.End, WidthRequest = 60, HeightRequest = 60 };

            InitLexicon();

            GridSetup();
            LabelSetup();
            LotOrSerialSetup();
            PerishableSetup();
            EntrySetup();
            // Failures while building the steppers are swallowed; AddChildren builds them again
            // for unexpected items.
            try
            {
                EntryStepperSetup();
            }catch (Exception) { }
            ButtonSetup();

            // Layout is assembled after the page has loaded, on the dispatcher, rather than in the
            // constructor.
            Loaded += async (sender, e) =>
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    AddChildren();
                });
            };
        }

        /// <summary>
        /// Also wired as the search box's lost-focus handler. Each call cancels the previous token
        /// and waits 300 ms, so only the last of a burst of keystrokes runs the logic. Empty text
        /// restores the full list; "IM+" text is treated as an item id; other text filters the list
        /// while focused or, once focus is gone, commits the best match and rebuilds the page.
        /// </summary>
        private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;

            // Debounce: cancel any previous debounce task
            _textChangedCTS?.Cancel();
            _textChangedCTS = new System.Threading.CancellationTokenSource();
            var token = _textChangedCTS.Token;

            try
            {
                // Wait 300ms, can cancel if user keeps typing
                await Task.Delay(300, token);
            }
            catch (TaskCanceledException)
            {

                return; // User kept typing, so don't run this logic
            }

            await Dispatcher.DispatchAsync(() =>
            {
                // The drop-down is shown only while the search box has focus.
                itemSearchBar.DropDown.IsVisible = bar.IsFocused ? true : false;
            });

            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                await Dispatcher.DispatchAsync(() => { return itemSearchBar.ListItems = itemSearchBar.AllData; });

            }
            else if (bar.Text.StartsWith("IM+"))
            {
                // Drops the three-character prefix, e.g. "IM+42" gives "42", which is converted to
                // an int id and looked up; the box text is then replaced with that item's SKU.
                string im = bar.Text.Substring(3, bar.Text.Length - 3);

                try
                {
                    var item = Data.ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(im));
                    bar.Text = item.imastersku;
                }
                catch (Exception)
                {
                    // A non-numeric id or a failed lookup throws; the error is ignored either way
                    // and the text is left as typed.
                    if (!bar.IsFocused)
                    {
                        return;
                    }
                }
            }
            else
            {
                string textToLower = bar.Text.ToLower();
                if (bar.IsFocused)
                {
                    await Dispatcher.DispatchAsync(() =>
                    {
                        itemSearchBar.ListItems = Data.ItemMasterDataAccess.GetFilteredItems(textToLower);
                    });
                }
                else
                {
                    // Leaving the box with text commits the first match from the filter instead of
                    // waiting for a pick from the list.
                    var selectedItem = Data.ItemMasterDataAccess.GetItemByFilter(textToLower, true);

                    if (selectedItem != null)
                    {
                        // Written to the field directly; AddChildren later reloads the record
                        // through DataItemMaster, which is what enables submit.
                        itemMaster = selectedItem;
                        ccItemMaster.Description = selectedItem.imasterdesc;
                        ccItemMaster.IMasterId = selectedItem.imasterid;
                        ccItemMaster.UOM = selectedItem.imasteruom;
                        ccItemMaster.SKU = selectedItem.imastersku;
                        // A newly picked unexpected item starts with nothing expected and one
                        // found.
                        ccItemMaster.Expected = 0;
                        ccItemMaster.Found = 1;

                        await Dispatcher.DispatchAsync(() => { AddChildren(); });
                    }
                }
            }
        }
        /// <summary>
        /// Clears any previous selection when the box gains focus; with empty text it moves focus
        /// off the combo box and drop-down and onto its search bar on the main thread.
        /// </summary>
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            if(itemSearchBar.DropDown.SelectedItem is not null)
            {
                itemSearchBar.DropDown.SelectedItem = null;
            }

            ZenSearchEntry bar = (ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    itemSearchBar.Unfocus();
                    itemSearchBar.DropDown.Unfocus();
                    itemSearchBar.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Copies the chosen item's id, description, UOM and SKU onto the row, then rebuilds the
        /// page and empties and hides the search UI. A null selection throws at selectedData.Id and
        /// is swallowed by the catch.
        /// </summary>
        private async void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                ComboBoxListData selectedData = (ComboBoxListData)itemSearchBar.DropDown.SelectedItem;
                itemMaster = Data.ItemMasterDataAccess.GetItemMasterById(selectedData.Id);

                if (itemMaster != null)
                {
                    ccItemMaster.Description = itemMaster.imasterdesc;
                    ccItemMaster.IMasterId = itemMaster.imasterid;
                    ccItemMaster.UOM = itemMaster.imasteruom;
                    ccItemMaster.SKU = itemMaster.imastersku;
                    ccItemMaster.Expected = 0;
                    ccItemMaster.Found = 1;

                    await Dispatcher.DispatchAsync(() => {
                        AddChildren();
                        itemSearchBar.SearchBar.Text = string.Empty;
                        itemSearchBar.SearchBar.Unfocus();
                        itemSearchBar.DropDown.IsVisible = false;
                    });
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Found and damaged texts end in ":" without a space; the SKU text ends in ": " because
        /// LabelSetup appends the SKU directly.
        /// </summary>
        private void InitLexicon()
        {
            mDamaged = string.Format("{0}:", Lexicon.GetField("CYCLECOUNT", "CCFDAMAGED"));
            mFound = string.Format("{0}:", Lexicon.GetField("CYCLECOUNT", "CCFFOUND"));
            mSku = string.Format("{0}: ", Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            mNotes = ZenStrings.NotesWithColon;
            mOk = ZenStrings.Ok;
            mEnterCount = ZenStrings.CycleCountEnterCount;
            mFailedToScan = ZenStrings.FailedToScan;
        }

        /// <summary>
        /// Both variants have the same ten rows that AddChildren indexes (0 header through 9
        /// divider); the unexpected-item layout uses a 20-unit row 3 and default row spacing, the
        /// regular one a 50-unit row 3 and spacing 10.
        /// </summary>
        private void GridSetup()
        {
            if (unexpectedFromSearch || unexpectedFromButton)
            {
                detailContent = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { },
                        new ColumnDefinition { },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }, // Header
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) }, // SKU:
                        new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }, // Location / Expected

                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) }, // Lot or Serial / Expiry
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }, // Divider
                        new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }, // Found:
                        new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) },// Found stepper
                        new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }, // Damaged:
                        new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) },// Damaged stepper
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },// Divider

                    },
                };

                detailContent.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            }
            else
            {
                detailContent = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {},
                        new ColumnDefinition { },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }, // Header
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) }, // SKU:
                        new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }, // Location / Expected

                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }, // Lot or Serial / Expiry
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }, // Divider
                        new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }, // Found:
                        new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) },// Found stepper
                        new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }, // Damaged:
                        new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) },// Damaged stepper
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },// Divider

                    },
                    RowSpacing = 10
                };

                detailContent.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            }

            // Three proportional rows; AddChildren places the cancel and submit buttons in row 2.
            editorContent = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { },
                    new ColumnDefinition { },
                    
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) }, //Notes Label
                    new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) }, //Notes Entry
                    new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) }, //Buttons
                },
                RowSpacing = 10
            };

            editorContent.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        }
        /// <summary>
        /// Also rerun by AddChildren in the unexpected flow, creating new label instances so SKU
        /// and expected text reflect the newly picked item.
        /// </summary>
        private void LabelSetup()
        {
            header = new Label
            {
                Text = mEnterCount,
                FontSize = 25,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
            }; header.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);

            skuLabel = new Label();
            skuLabel.Text = mSku + ccItemMaster.SKU;
            skuLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            skuLabel.FontSize = 16;
            skuLabel.FontAttributes = FontAttributes.Bold;
            skuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            skuLabel.HorizontalOptions = LayoutOptions.Fill;

            expectedLabel = new Label();
            // Shows the row's Expected value, which is 0 for an item picked through the search
            // box.
            expectedLabel.Text = $"{Lexicon.GetField("CYCLECOUNT", "CCFEXPECTED")}: " + ccItemMaster.Expected;
            expectedLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            expectedLabel.FontSize = 16;
            expectedLabel.FontAttributes = FontAttributes.Bold;
            expectedLabel.HorizontalOptions = LayoutOptions.End;

            // Location label setup
            locationLabelGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) }, // Pin icon
                    new ColumnDefinition {},

                },
            };

            Image pin = new Image()
            {
                Source = "locationicon.png",
                Scale = 0.5,
                VerticalOptions = LayoutOptions.Start,

            };

            locationLabel = new Label();
            // Loaded by the constructor's locationId and assigned through the property so
            // listeners are notified.
            Location = Data.LocationDataAccess.GetInvLocation(locationId);
            locationLabel.Text = Location.ilname;
            locationLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            locationLabel.FontSize = 16;
            locationLabel.MaxLines = 1;
            locationLabel.LineBreakMode = LineBreakMode.HeadTruncation;
            locationLabel.FontAttributes = FontAttributes.Bold;

            locationLabelGrid.Add(pin, 0, 0);
            locationLabelGrid.Add(locationLabel, 1, 0);

            /* Serial/Lot Expected Label */
            lotLabel = new Label();
            // Bound to this page, so the text follows every ExpectedLotOrSerial assignment.
            lotLabel.BindingContext = this;
            lotLabel.SetBinding(Label.TextProperty, "ExpectedLotOrSerial");
            lotLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            lotLabel.FontSize = 16;
            lotLabel.FontAttributes = FontAttributes.Bold;
            
            expiryLabel = new Label();
            expiryLabel.BindingContext = this;
            // Follows ExpiryString, which DatePicker_DateSelected and AddChildren update.
            expiryLabel.SetBinding(Label.TextProperty, "ExpiryString");
            expiryLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            expiryLabel.FontSize = 16;
            expiryLabel.FontAttributes = FontAttributes.Bold;
            expiryLabel.HorizontalOptions = LayoutOptions.End;


            foundLabel = new Label();
            foundLabel.Text = mFound;
            foundLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            foundLabel.FontSize = 20;

            damagedLabel = new Label();
            damagedLabel.Text = mDamaged;
            damagedLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            damagedLabel.FontSize = 20;

            editorLabel = new Label();
            editorLabel.Text = mNotes;
            editorLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            editorLabel.FontSize = 20;

        }

        /// <summary>
        /// Five-row expiry section with the label and picker in row 0 and a full-width divider in
        /// row 4. The picker starts from the row's expiry date only when the record is perishable
        /// and a date is set; otherwise it keeps the picker's default.
        /// </summary>
        private void PerishableSetup()
        {
            dateGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { },
                    new ColumnDefinition { },
                    
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }, //Expiry 
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition(),
                    new RowDefinition { Height = new GridLength(15, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(.1, GridUnitType.Absolute) }, //Divider
                },
            };

            dateGrid.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            datePicker = new DatePicker();
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
            datePicker.SetAppThemeColor(DatePicker.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);

            Label pickerLabel = new Label();
            pickerLabel.Text = $"{Lexicon.GetField("ITEMMASTER", "IMFPERISHDATE")}: ";
            pickerLabel.HorizontalTextAlignment = TextAlignment.Start;
            pickerLabel.VerticalTextAlignment = TextAlignment.Center;
            pickerLabel.FontSize = 20;
            pickerLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);

            BoxView divider2 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start };

            dateGrid.Add(pickerLabel, 0, 0);
            dateGrid.Add(datePicker, 1, 0);
            dateGrid.Add(divider2, 0, 4);
            Grid.SetColumnSpan(divider2, 2);

            // Picking a date writes it straight onto the row.
            datePicker.DateSelected += DatePicker_DateSelected;


            if (ccItemMaster != null)
            {
                if (ccItemMaster.IMasterId != 0)
                {
                    if (Data.ItemMasterDataAccess.GetItemMasterById(ccItemMaster.IMasterId).perishable == 1)
                    {
                        if (ccItemMaster.ExpirationDate != null)
                        {
                            datePicker.Date = ccItemMaster.ExpirationDate.Value;
                        }
                    }
                }
            }
       }

        /// <summary>
        /// Copies the picked date onto the row and shows it using the "u" format ("yyyy-MM-dd
        /// HH:mm:ssZ"); splitting on the space keeps only the "yyyy-MM-dd" part.
        /// </summary>
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            this.ccItemMaster.ExpirationDate = datePicker.Date;
            ExpiryString = datePicker.Date.ToString("u").Split(" ")[0];
        }


        /// <summary>
        /// Four-row section: bound lot/serial label with the remove icon in row 0, the full-width
        /// entry in row 1, a spacer, and a divider in row 3.
        /// </summary>
        private void LotOrSerialSetup()
        {
            lotOrSerialGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {},
                    new ColumnDefinition {},

                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }, //Serial/Lot Number 
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }, //Serial Entry/Lot Entry
                    new RowDefinition { Height = new GridLength(15, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }, //Divider
                },
            };

            lotOrSerialGrid.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            
            lotOrSerialEntry = new ZenSearchBar("", true);
            // UnfocusEvents matches on this AutomationId to know the event came from this entry.
            lotOrSerialEntry.Entry.AutomationId = "lotOrSerialEntry";
            lotOrSerialEntry.Entry.SetAppThemeColor(Entry.TextColorProperty, AppColors.SearchBarText, AppColors.SearchBarTextDark);
            lotOrSerialEntry.Entry.SetAppThemeColor(Entry.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            lotOrSerialEntry.Entry.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
            // Committing on unfocus means a value is stored when the user leaves the field, not on
            // each keystroke.
            lotOrSerialEntry.Entry.Unfocused += UnfocusEvents;

            Label labelBindedToLotNumber = new Label();
            labelBindedToLotNumber.BindingContext = this;
            // Bound to LotOrSerialStr, whose setter also toggles the entry and remove icon.
            labelBindedToLotNumber.SetBinding(Label.TextProperty, "LotOrSerialStr");
            labelBindedToLotNumber.HorizontalTextAlignment = TextAlignment.Start;
            labelBindedToLotNumber.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
            labelBindedToLotNumber.VerticalTextAlignment = TextAlignment.Center;

            BoxView divider2 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start };

            //Size of the remove image for lotnumber/serialnumber
            removeLotOrSerial.HeightRequest = 25;
            removeLotOrSerial.WidthRequest = 25;
            removeLotOrSerial.HorizontalOptions = LayoutOptions.End;
            removeLotOrSerial.VerticalOptions = LayoutOptions.Center;

            //Tapped clears the lot/serial number
            removeLotOrSerial.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = RemoveLotOrSerial
            });
            //Add children to lotorSerial grid
            lotOrSerialGrid.Add(labelBindedToLotNumber, 0, 0);
            lotOrSerialGrid.Add(removeLotOrSerial, 1, 0);

            lotOrSerialGrid.Add(lotOrSerialEntry, 0, 1);
           

            lotOrSerialGrid.Add(divider2, 0, 3);

            
            Grid.SetColumnSpan(lotOrSerialEntry, 2);
            Grid.SetColumnSpan(divider2, 2);
        }

        /// <summary>
        /// Blank or whitespace text is cleared and nothing is committed. Otherwise the label
        /// becomes "&lt;field label&gt;: &lt;text&gt;" (locking the entry), the text is stored as
        /// Serial for serialized items or LotNumber otherwise, the expected label is refreshed and
        /// the entry emptied. Example: a lot-tracked item and "L7" sets LotNumber to "L7".
        /// </summary>
        private void UnfocusEvents(object sender, FocusEventArgs e)
        {
            if (e.VisualElement.AutomationId == "lotOrSerialEntry")
            {
                if (string.IsNullOrEmpty(lotOrSerialEntry.Entry.Text) || string.IsNullOrWhiteSpace(lotOrSerialEntry.Entry.Text))
                {
                    lotOrSerialEntry.Entry.Text = string.Empty;
                    return;
                }
                LotOrSerialStr = string.Format("{0}: {1}", Lexicon.GetField("ITEMMASTER", itemMaster.serialized == 1 ? "IMFSERIALNO" : "IMFLOTNO", true), lotOrSerialEntry.Entry.Text);

                if (itemMaster.serialized == 1)
                {
                    ccItemMaster.Serial = lotOrSerialEntry.Entry.Text;
                    ExpectedLotOrSerial = ccItemMaster.Serial;
                }
                else
                {
                    ccItemMaster.LotNumber = lotOrSerialEntry.Entry.Text;
                    ExpectedLotOrSerial = ccItemMaster.LotNumber;
                }

                lotOrSerialEntry.Entry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Found starts at 1 for unexpected items; otherwise at Found when positive, else Expected
        /// (Found 0, Expected 12 gives 12; Found 5 gives 5). Serialized items cap found at 1.
        /// Damaged is capped at the found value and disabled while found is 0.
        /// </summary>
        private void EntryStepperSetup()
        {
            int foundValue = (unexpectedFromButton || unexpectedFromSearch) ? 1 : ccItemMaster.Found > 0 ? ccItemMaster.Found : ccItemMaster.Expected;

            foundEntryStepper = new EntryStepper
            {
                Minimum = 0,
                Maximum = itemMaster.serialized == 1 ? 1 : 10000000, // This sets the max of the +
                Step = 1,
                IsInteger = true,
                Format = "F0",
                Value = foundValue,
                ButtonWidth = 75,
                EntryWidth = 100, // This sets the max width of the entry, IT IS BASED ON THE WIDTH OF THE BUTTONS
                ButtonHeight = 75,
                HorizontalOptions = LayoutOptions.Center
            };

            damagedEntryStepper = new EntryStepper
            {
                Minimum = 0,
                Maximum = foundEntryStepper.Value > 0 ? foundEntryStepper.Value : 0, // Dynamic from foundEntryStepper
                Step = 1,
                IsInteger = true,
                Format = "F0",
                Value = ccItemMaster.Damaged,
                ButtonWidth = 75,
                EntryWidth = 100, // This sets the max width of the entry, IT IS BASED ON THE WIDTH OF THE BUTTONS
                ButtonHeight = 75,
                IsEnabled = foundEntryStepper.Value > 0,
                HorizontalOptions = LayoutOptions.Center
            };

            // Listen for changes in foundEntryStepper
            foundEntryStepper.PropertyChanged += (s, e) =>
            {
                
                // Keeps damaged at or below found: found dropping from 8 to 3 with damaged at 5
                // sets damaged's maximum to 3 and clamps it to 3; found reaching 0 zeroes and
                // disables damaged.
                if (e.PropertyName == nameof(foundEntryStepper.Value))
                {
                    double newFoundValue = foundEntryStepper.Value;

                    if (newFoundValue <= 0)
                    {
                        damagedEntryStepper.Maximum = 0;
                        damagedEntryStepper.Value = 0;
                        damagedEntryStepper.Enabled = false;
                    }
                    else
                    {
                        damagedEntryStepper.Maximum = newFoundValue;
                        damagedEntryStepper.Enabled = true;

                        // Clamp Damaged if it's now out of range
                        if (damagedEntryStepper.Value > newFoundValue)
                        {
                            damagedEntryStepper.Value = newFoundValue;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds the notes editor (500-character limit) and, in the unexpected flow, the item
        /// search combo box. Lost focus is routed to the same handler as text changes, so leaving
        /// the box runs the debounced commit path.
        /// </summary>
        private void EntrySetup()
        {
            noteEditor = new Editor
            {
                
                MaxLength = 500,
            };

            noteEditor.SetAppThemeColor(Editor.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
            noteEditor.SetAppThemeColor(Editor.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);

            if (unexpectedFromButton || unexpectedFromSearch)
            {
                ComboBoxActions actions = new ComboBoxActions
                {
                    TextChanged = ItemMasterComboBox_TextChanged,
                    SearchLostFocus = ItemMasterComboBox_TextChanged,
                    SearchGainedFocus = ItemMasterComboBox_GainedFocus,
                    ItemSelected = ItemMasterComboBox_ItemSelected
                };

                itemSearchBar = new ImprovedComboBox<ComboBoxListData>(actions, true);
                itemSearchBar.HorizontalOptions = LayoutOptions.Fill;
                itemSearchBar.VerticalOptions = LayoutOptions.Fill;
                itemSearchBar.SearchBar.Placeholder = ZenStrings.ScanOrSearchItems;
                // The item list is queued on the dispatcher, and SetFinalData is called after it
                // is assigned.
                this.Dispatcher.Dispatch(() =>
                {
                    itemSearchBar.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
                    itemSearchBar.SetFinalData();
                });
            }
        }

        /// <summary>
        /// Submit's IsEnabled is bound to SaveBtnEnabled, so it stays disabled until DataItemMaster
        /// holds a record.
        /// </summary>
        private void ButtonSetup()
        {
            // Handle the submit / save button press
            saveBtn = new EnhancedButton() { Text = ZenStrings.Submit, BackgroundColor = AppColors.SaveButtonBackground };
            saveBtn.SetAppThemeColor(Button.TextColorProperty, Colors.Black, Colors.White);
            saveBtn.BindingContext = this;
            saveBtn.SetBinding(Button.IsEnabledProperty, "SaveBtnEnabled");

            cancelBtn = new EnhancedButton() { Text = ZenStrings.Cancel };
            cancelBtn.SetAppThemeColor(Button.TextColorProperty, Colors.Black, Colors.White);
            cancelBtn.SetAppThemeColor(Button.BackgroundColorProperty, AppColors.PopupCancelBackground, AppColors.PopupCancelBackgroundDark);
            cancelBtn.Pressed += CancelBtn_Pressed;

            saveBtn.Pressed += SaveBtn_Pressed;
        }

        /// <summary>
        /// Any focused stepper entry is unfocused and awaited first, so the Values are read after
        /// the entries have lost focus.
        /// </summary>
        private async void SaveBtn_Pressed(object sender, EventArgs e)
        {
            // Check if entry is focused to un-focus
            if (foundEntryStepper.EntryFocused)
            {
                await foundEntryStepper.UnfocusEntry();
            }

            if (damagedEntryStepper.EntryFocused)
            {
                await damagedEntryStepper.UnfocusEntry();
            }

            // Both steppers are integer-only with step 1, so the casts drop nothing.
            ccItemMaster.Found = (int)foundEntryStepper.Value;
            ccItemMaster.Damaged = (int)damagedEntryStepper.Value;


            if (unexpectedFromButton || unexpectedFromSearch)
            {
                // Required fields are checked only for unexpected items, matching the flags on the
                // reloaded record.
                List<string> reqFields = new List<string>();
                if (ccItemMaster.ExpirationDate == null && itemMaster.perishable == 1)
                {
                    reqFields.Add("Date");
                }

                if (string.IsNullOrEmpty(ccItemMaster.Serial) && itemMaster.serialized == 1)
                {
                    reqFields.Add("Serial Number");
                }

                if (string.IsNullOrEmpty(ccItemMaster.LotNumber) && itemMaster.tracklot == 1)
                {
                    reqFields.Add("Lot Number");
                }

                if (reqFields.Count > 0)
                {
                    string reqHeader = ZenStrings.MissingFieldsBody;
                    // Joins the names with ", " except after the last, e.g. ["Date", "Lot Number"]
                    // appends "Date, Lot Number" to the alert body.
                    for (int i = 0; i < reqFields.Count; i++)
                    {
                        if(reqFields.Count - i == 1)
                        {
                            reqHeader += reqFields[i];
                        }
                        else
                        {
                            reqHeader += reqFields[i] + ", ";
                        }
                    }
                    // After the alert the method returns, leaving the modal open with all edits
                    // kept.
                    ZenAlert reqAlert = new ZenAlert(ZenStrings.MissingFieldsHeader, reqHeader, mOk, "", true, false);
                    await reqAlert.DisplayZenAlert();
                    return;
                }

                // Marks the row as not having been on the original count list.
                ccItemMaster.Unexpected = 1;
            }

            // Both flows mark the row counted and mirror Found as text.
            ccItemMaster.AccountedForInCycleCount = true;
            ccItemMaster.FoundString = ccItemMaster.Found.ToString();

            if ((unexpectedFromButton || unexpectedFromSearch))
            {
                // Only unexpected rows are added; a regular row is already in the list and was
                // edited in place.
                await ccItemsLoadable.AddItem(ccItemMaster);
            }

            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Restores only the five snapshot fields; other values changed by picking an item in the
        /// search box stay on the row, which is added to the list only by Submit.
        /// </summary>
        private async void CancelBtn_Pressed(object sender, EventArgs e)
        {
            // Revert back
            ccItemMaster.Found = oldFound;
            ccItemMaster.Damaged = oldDamaged;
            ccItemMaster.ExpirationDate = oldDate;
            ccItemMaster.Serial = oldSerial;
            ccItemMaster.LotNumber = oldLotNo;

            await Navigation.PopModalAsync();
        }


        /// <summary>
        /// In the unexpected flow it first reloads the record and rebuilds labels and steppers for
        /// the current item. It then refills detailContent and editorContent in place; the item
        /// image and steppers are placed only when a record is loaded. The scrolling page content
        /// is created on the first call only, so later calls update the existing grids.
        /// </summary>
        private void AddChildren()
        {
            if (unexpectedFromButton || unexpectedFromSearch)
            {
                // Update the fields and rebuild the UI

                // Fill the full item master in if we need to make an adjustment based on data from a scan etc.
                try
                {
                    DataItemMaster = Data.ItemMasterDataAccess.GetItemMasterById(ccItemMaster.IMasterId);

                    // Send the Date of the perishable item if one is set
                    if (itemMaster.perishable == 1)
                    {
                        ExpiryString = ccItemMaster.ExpirationDate.ToString().Split(" ")[0];
                    }

                    // If it is serialized then send it
                    // If it is tracklot then send it
                    if (itemMaster.serialized == 1)
                    {
                        ExpectedLotOrSerial = ccItemMaster.Serial;
                    }
                    else if (itemMaster.tracklot == 1)
                    {
                        ExpectedLotOrSerial = ccItemMaster.LotNumber;
                    }

                    LabelSetup();
                    // Skipped once the combo box exists, so a rebuild does not replace the search
                    // box the user is typing in.
                    if (itemSearchBar == null)
                    {
                        EntrySetup();
                    }
                    EntryStepperSetup();
                }
                catch (Exception)
                {

                }
                    
            }
            // AddChildren runs again after each item pick, so the grid is emptied first to avoid
            // stacking duplicate controls.
            detailContent.Children.Clear();
            detailContent.Add(header, 0, 0);
            Grid.SetColumnSpan(header, 1);

            detailContent.Add(skuLabel, 0, 1);
            //DEFAULT LOCATION LABEL
            detailContent.Add(locationLabelGrid, 0, 2);
            detailContent.Add(expectedLabel, 1, 2);

            detailContent.Add(lotLabel, 0, 3);
            detailContent.Add(expiryLabel, 1, 3);

            BoxView divider1 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start };
            BoxView divider2 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800 };
            BoxView divider3 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800 };

            // Shares row 2 with the location and expected labels and is pinned to the top of that
            // row.
            detailContent.Add(divider1, 0, 2);
            detailContent.Add(divider2, 0, 4);
            detailContent.Add(divider3, 0, 9);
            Grid.SetColumnSpan(divider1, 2);
            Grid.SetColumnSpan(divider2, 2);
            Grid.SetColumnSpan(divider3, 2);

            if (itemMaster != null)
            {
                string itemImage = ItemMasterDataAccess.GetItemImageById(itemMaster.imasterid);
                // Image location is the configured web service address, the last company id and
                // the item's image file name.
                string url = App.Settings.webserviceurl + "/customer/" + App.Settings.lastcompanyid.ToString() + "/images/items/" + itemImage;
                ItemImage.Source = url;
                // Column 1 across rows 0 and 1, beside the header and SKU.
                detailContent.Add(ItemImage, 1, 2, 0, 2);

                detailContent.Add(foundLabel, 0, 5);
                // Row 6, column 0, one row high and spanning both columns; the damaged stepper
                // follows the same pattern in row 8.
                detailContent.AddWithSpan(foundEntryStepper, 6, 0, 1, 2);
                detailContent.Add(damagedLabel, 0, 7);
                detailContent.AddWithSpan(damagedEntryStepper, 8, 0, 1, 2);
                
            }

            // Cleared for the same reason as detailContent; cancel goes in column 0 and submit in
            // column 1 of row 2.
            editorContent.Clear();
            editorContent.Add(cancelBtn, 0, 2);
            editorContent.Add(saveBtn, 1, 2);

            StackLayout stackedStuff = new StackLayout { Spacing = 10 };
            // The search bar is added only in the button flow and only on the first build; rows
            // opened from search never get a search box here.
            if (unexpectedFromButton && this.Content == null)
            {
                ZenGrid searchBarGrid = new ZenGrid(false) { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                searchBarGrid.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    };

                searchBarGrid.Add(itemSearchBar);
                stackedStuff.Children.Add(searchBarGrid); 
            }

            if (unexpectedFromButton || unexpectedFromSearch)
            {
                try
                {
                    if(itemMaster.serialized == 1 || itemMaster.tracklot == 1)
                    {
                        // Placeholder names the serial field for serialized items and the lot
                        // field otherwise.
                        mLotOrSerialPlaceholder = string.Format(ZenStrings.EnterOrScan, itemMaster.serialized == 1 ? Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", true) : Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true));
                        lotOrSerialEntry.Entry.Placeholder = mLotOrSerialPlaceholder;
                        // Setting the bare prefix re-enables the entry and hides the remove icon
                        // for the new item.
                        LotOrSerialStr = string.Format("{0}: ", Lexicon.GetField("ITEMMASTER", itemMaster.serialized == 1 ? "IMFSERIALNO" : "IMFLOTNO", true));
                        lotOrSerialGrid.IsVisible = true;
                    }
                    if (itemMaster.perishable == 1)
                    {
                        // A perishable unexpected item takes the picker's current date as its
                        // expiry, so the Date requirement in Submit is already met.
                        ccItemMaster.ExpirationDate = datePicker.Date;
                        ExpiryString = datePicker.Date.ToString("u").Split(" ")[0];
                        dateGrid.IsVisible = true;
                    }
                    if(itemMaster.serialized != 1 && itemMaster.tracklot != 1)
                    {
                        lotOrSerialGrid.IsVisible = false;
                        // Keeps the first word plus a space, e.g. "<label>: L7" becomes "<label>:
                        // ".
                        if(LotOrSerialStr is not null)
                        {
                            // Because we remove the "thing" out of the string we need to add spaces so we can split the string by " "
                            LotOrSerialStr = LotOrSerialStr.Split(" ")[0] + " ";
                        }
                        // Drops lot and serial values carried over from a previously picked item
                        // that this item does not track.
                        ccItemMaster.LotNumber = "";
                        ccItemMaster.Serial = "";
                        ExpectedLotOrSerial = "";
                    }
                    if(itemMaster.perishable != 1)
                    {
                        // Clears expiry carried over from a previously picked perishable item.
                        ExpiryString = "";
                        ccItemMaster.ExpirationDate = null;
                        dateGrid.IsVisible = false;
                    }
                    
                }
                catch (Exception)
                {
                    // Reached when the record failed to load; both optional sections are hidden.
                    lotOrSerialGrid.IsVisible = false;
                    dateGrid.IsVisible = false;
                }
            }
            else
            {
                // Regular rows never show the lot/serial or expiry sections; only counts can be
                // changed.
                lotOrSerialGrid.IsVisible = false;
                dateGrid.IsVisible = false;
            }
            //Serial number entry logic END

            if (this.Content == null)
            {
                // Stack order is details, lot/serial, expiry, then buttons, inside a scroll view
                // with 10 units of padding.
                stackedStuff.Children.Add(detailContent);
                stackedStuff.Children.Add(lotOrSerialGrid);
                stackedStuff.Children.Add(dateGrid);
                stackedStuff.Children.Add(editorContent);
                ScrollView scrollContent = new ScrollView
                {
                    Content = stackedStuff,
                    Padding = new Thickness(10)
                };
                this.SetAppThemeColor(Page.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
                this.Content = scrollContent;
            }
        }
    }
}
