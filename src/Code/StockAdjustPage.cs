/*
 * Builds, entirely in code, a modal page that records a stock adjustment for one StockAdjustItem:
 * found and damaged counts, a note and, when adding an unexpected item, a location chosen by typed
 * search or scan plus lot, serial and expiry inputs. The constructor creates grids, labels,
 * steppers and buttons in a fixed order, and once the content has loaded it fetches the item's
 * other inventory records and the cycle counts. Submitting checks required fields, rejects
 * duplicates and locations in an incomplete cycle count, then sends a StockAdjustment through
 * RestManager, saving it locally when offline. It then updates the parent's quantities and closes
 * the modal. The page is its own binding context, so several properties raise PropertyChanged to
 * refresh labels and the location list.
 */
using System.ComponentModel;
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Lang;
using Core.Rest;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using Newtonsoft.Json;
using Sentry;

namespace Core;

/// <summary>
/// Content page for conducting stock inventory adjustments.
/// This is a Code-Behind only Page (no XAML code).
/// </summary>
internal class StockAdjustPage : ContentPage, INotifyPropertyChanged
{
    /// <summary>
    /// The grid.
    /// </summary>
    private Grid grid;

    /// <summary>
    /// The editor content.
    /// </summary>
    private Grid editorContent;

    /// <summary>
    /// The SAYT grid.
    /// </summary>
    private Grid SAYTGrid;

    /// <summary>
    /// The lot or serial grid.
    /// </summary>
    private Grid lotOrSerialGrid;

    /// <summary>
    /// The date grid.
    /// </summary>
    private Grid dateGrid;

    /// <summary>
    /// The location label grid.
    /// </summary>
    private Grid locationLabelGrid;

    /// <summary>
    /// The found entry stepper.
    /// </summary>
    private EntryStepper foundEntryStepper;

    /// <summary>
    /// The damaged entry stepper.
    /// </summary>
    private EntryStepper damagedEntryStepper;

    /// <summary>
    /// The lot or serial entry.
    /// </summary>
    private ZenSearchBar lotOrSerialEntry;

    /// <summary>
    /// The sayt.
    /// </summary>
    private ZenSearchBar sayt;

    /// <summary>
    /// The sku label.
    /// </summary>
    private Label skuLabel;

    /// <summary>
    /// The expected label.
    /// </summary>
    private Label expectedLabel;

    /// <summary>
    /// The found label.
    /// </summary>
    private Label foundLabel;

    /// <summary>
    /// The damaged label.
    /// </summary>
    private Label damagedLabel;

    /// <summary>
    /// The lot label.
    /// </summary>
    private Label lotLabel;

    /// <summary>
    /// The expiry label.
    /// </summary>
    private Label expiryLabel;

    /// <summary>
    /// The serial label.
    /// </summary>
    private Label serialLabel;

    /// <summary>
    /// The editor label.
    /// </summary>
    private Label editorLabel;

    /// <summary>
    /// The header.
    /// </summary>
    private Label header;

    /// <summary>
    /// The location label.
    /// </summary>
    private Label locationLabel;

    /// <summary>
    /// The lot edit label.
    /// </summary>
    private Label lotEditLabel;

    /// <summary>
    /// Save Button.
    /// </summary>
    private EnhancedButton saveBtn;

    /// <summary>
    /// Cancel Button.
    /// </summary>
    private EnhancedButton cancelBtn;

    /// <summary>
    /// The note editor.
    /// </summary>
    private Microsoft.Maui.Controls.Entry noteEditor;

    /// <summary>
    /// The capsule.
    /// </summary>
    private StackLayout capsule;

    /// <summary>
    /// The contents.
    /// </summary>
    private ScrollView contents;

    /// <summary>
    /// The damaged
    /// </summary>
    private string mDamaged;

    /// <summary>
    /// The sku
    /// </summary>
    private string mSku;

    /// <summary>
    /// The found
    /// </summary>
    private string mFound;

    /// <summary>
    /// The notes
    /// </summary>
    private string mNotes;

    /// <summary>
    /// The ok
    /// </summary>
    private string mOk;

    /// <summary>
    /// The stock adjustment error
    /// </summary>
    private string mStockAdjustmentError;

    /// <summary>
    /// The location in active cycle count
    /// </summary>
    private string mLocationInActiveCycleCount;

    /// <summary>
    /// The offline to root title
    /// </summary>
    private string offlineToRootTitle;

    /// <summary>
    /// The offline to root message
    /// </summary>
    private string offlineToRootMessage;

    /// <summary>
    /// The offline to root accept
    /// </summary>
    private string offlineToRootAccept;

    /// <summary>
    /// True if [unexpected item added]
    /// </summary>
    private bool unexpectedItemAdded;

    /// <summary>
    /// True if [sayt visibility]
    /// </summary>
    private bool saytVisibility;

    /// <summary>
    /// True if [location tapped]
    /// </summary>
    private bool locationTapped;

    /// <summary>
    /// True if [save pressed]
    /// </summary>
    private bool savePressed;

    /// <summary>
    /// True if [cancel pressed]
    /// </summary>
    private bool cancelPressed;

    /// <summary>
    /// The sai
    /// </summary>
    private StockAdjustItem sai;

    /// <summary>
    /// The locations for warehouse.
    /// </summary>
    private List<InvLocation> allLocsForWarehouse;

    /// <summary>
    /// The sayt locs
    /// </summary>
    private List<InvLocation> saytLocs;

    /// <summary>
    /// The selected location.
    /// </summary>
    private InvLocation selectedLocation;

    /// <summary>
    /// The date picker
    /// </summary>
    private DatePicker datePicker;

    /// <summary>
    /// The split locations
    /// </summary>
    private List<InventoryStockAdjustItem> splitLocations;

    /// <summary>
    /// The CYCLE count list
    /// </summary>
    private List<CycleCountLocation> cclList;

    /// <summary>
    /// The property changed event handler
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called when [property changed].
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected void OnPropertyChanged(string propertyName)
    {
        // Copies the delegate to a local before the null check, so a handler removed between the
        // check and the call cannot leave a null delegate to invoke.
        PropertyChangedEventHandler handler = this.PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The location name.
    /// </summary>
    private string locationName = "LOCATION: ";

    /// <summary>
    /// The lot or serial
    /// </summary>
    private string lotNoStr = "";

    /// <summary>
    /// Gets or sets the lot or serial string.
    /// </summary>
    /// <value>
    /// The lot or serial string.
    /// </value>
    public string LotOrSerialStr
    {
        get
        {
            return this.lotNoStr;
        }

        set
        {
            this.lotNoStr = value;

            // The two bare prefixes are the empty states set by LotOrSerialSetup and
            // RemoveLotOrSerial. The red X shows only when a value follows the prefix, such as
            // "Lot # A12". removeLotOrSerial comes from a field initializer, which runs before any
            // constructor code, so it exists by the time LotOrSerialSetup first assigns this
            // property.
            if (this.lotNoStr.Equals("Lot # ") || this.lotNoStr.Equals("SN: "))
            {
                this.removeLotOrSerial.IsVisible = false;
            }
            else
            {
                this.removeLotOrSerial.IsVisible = true;
            }

            // Refreshes lotEditLabel, which LotOrSerialSetup binds to this property name.
            this.OnPropertyChanged("LotOrSerialStr");
        }
    }

    /// <summary>
    /// Gets or sets the name of the location.
    /// </summary>
    /// <value>
    /// The name of the location.
    /// </value>
    public string LocationName
    {
        get
        {
            return this.locationName;
        }

        set
        {
            this.locationName = value;
            this.OnPropertyChanged("LocationName");
        }
    }

    /// <summary>
    /// Gets or sets the location.
    /// </summary>
    /// <value>
    /// The location.
    /// </value>
    public InvLocation Location
    {
        get
        {
            return this.selectedLocation;
        }

        set
        {
            this.selectedLocation = value;
            // A null value resets the text to the bare "LOCATION: " prefix; otherwise the
            // location's ilname is appended to it.
            this.LocationName = value != null ? "LOCATION: " + this.selectedLocation.ilname : "LOCATION: ";

            // When the value is null, reading ilname throws and the empty catch leaves
            // sai.Location and sai.InvId as they were. Clearing the selection therefore changes
            // the page's Location but not the item's stored location.
            try
            {
                this.sai.Location = this.selectedLocation.ilname;
                this.sai.InvId = this.selectedLocation.ilid;
            }
            catch (Exception)
            {
            }

            this.OnPropertyChanged("Location");
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [sayt visibility].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [sayt visibility]; otherwise, <c>false</c>.
    /// </value>
    public bool SAYTVisibility
    {
        get
        {
            return this.saytVisibility;
        }

        set
        {
            this.saytVisibility = value;
            // Row 1 of SAYTGrid holds the result ListView. It takes a fixed 110 units while
            // matches are shown and a star height otherwise. The ListView's IsVisible is also
            // bound to this property.
            this.SAYTGrid.RowDefinitions[1].Height = value ? new GridLength(110.0) : new GridLength(1.0, GridUnitType.Star);
            this.OnPropertyChanged("SAYTVisibility");
        }
    }

    /// <summary>
    /// Gets or sets the sayt locs.
    /// </summary>
    /// <value>
    /// The sayt locs.
    /// </value>
    public List<InvLocation> SaytLocs
    {
        get
        {
            return this.saytLocs;
        }

        set
        {
            this.saytLocs = value;
            // LocationSAYTSetup binds the ListView's ItemsSource to this property, so assigning a
            // new list here is what replaces the shown matches.
            this.OnPropertyChanged("SaytLocs");
        }
    }

    /// <summary>
    /// The lot or serial
    /// </summary>
    private Image removeLotOrSerial = new Image { Source = "redx.png" };

    /// <summary>
    /// Gets the stock adjust item.
    /// </summary>
    /// <value>
    /// The stock adjust item.
    /// </value>
    public StockAdjustItem StockAdjustItem
    {
        get
        {
            // Exposes sai so labels whose binding context is the page can use paths such as
            // "StockAdjustItem.LotNo".
            return this.sai;
        }
    }

    /// <summary>
    /// Gets the contents.
    /// </summary>
    /// <value>
    /// The contents.
    /// </value>
    public ScrollView Contents
    {
        get
        {
            return this.contents;
        }
    }

    /// <summary>
    /// The cycle counts
    /// </summary>
    private List<CycleCountNewRest> cycleCounts = new List<CycleCountNewRest>();

    /// <summary>
    /// Gets the remove lot or serial.
    /// </summary>
    /// <value>
    /// The remove lot or serial.
    /// </value>
    public Command RemoveLotOrSerial
    {
        get
        {
            // Returns a new Command on every read; LotOrSerialSetup reads it once to attach it to
            // the tap gesture on the red X.
            return new Command(() =>
            {
                string valueToInsert = "";
                // Rebuilds only the prefix from the current text. A first word of "Lot" gives "Lot
                // # ". Any other first word is kept with a trailing space, so "SN: X9" becomes
                // "SN: ".
                if (lotNoStr.Split(" ")[0].Equals("Lot"))
                {
                    valueToInsert = "Lot # ";
                }
                else
                {
                    valueToInsert = lotNoStr.Split(" ")[0] + " ";
                }

                // Assigning the bare prefix hides the red X through the LotOrSerialStr setter.
                this.LotOrSerialStr = valueToInsert;
                this.lotOrSerialEntry.Entry.Text = string.Empty;

                // Clears only the field that matches the item's tracking mode, so SaveBtn_Pressed
                // sees it as empty. For an unexpected item, that field is then reported as
                // missing.
                if (this.sai.Serialized)
                {
                    this.sai.SerialNo = "";
                }
                else
                {
                    this.sai.LotNo = "";
                }
            });
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StockAdjustPage"/> class.
    /// </summary>
    /// <param name="sai">The sai.</param>
    /// <param name="unexpectedItemAdded">if set to <c>true</c> [unexpected item added].</param>
    public StockAdjustPage(StockAdjustItem sai, bool unexpectedItemAdded = false)
    {
        // Lets a tap on the page background dismiss the soft keyboard opened by the search bars,
        // steppers or note entry.
        this.HideSoftInputOnTapped = true;
        this.sai = sai;
        this.unexpectedItemAdded = unexpectedItemAdded;

        // Loads the localised strings first, because the offline alert below and the labels built
        // by LabelSetup read these fields.
        this.InitLexicon();

        // Without internet access the page asks GenericPageRefresh to return to the home page with
        // the offline message, but construction still continues below.
        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, this.offlineToRootTitle, this.offlineToRootMessage, this.offlineToRootAccept);
        }

        // Order matters here: AddChildren places controls created by the setup methods before it,
        // and LocationSAYTSetup assigns Location, which writes into sai and LocationName.
        this.GridSetup();
        this.LabelSetup();
        this.EntrySetup();
        this.ButtonSetup();
        this.LocationSAYTSetup();
        this.AddChildren();

        // The capsule stacks the main grid, the optional lot/serial and expiry grids, and then the
        // notes and buttons grid, in that order.
        this.capsule = new StackLayout();
        this.capsule.Add(this.grid);

        // Lot, serial and expiry inputs are built only when adding an unexpected item. For an
        // existing item, these values appear read-only through the bound labels in the main grid.
        if (unexpectedItemAdded)
        {
            if (sai.Serialized || sai.TrackLot)
            {
                // A serialized item gets the serial entry even when it also tracks lots, because
                // LotOrSerialSetup picks serial whenever Serialized is true.
                this.LotOrSerialSetup();
                this.capsule.Add(this.lotOrSerialGrid);
            }

            if (sai.Perishable == true)
            {
                this.PerishableSetup();
                this.capsule.Add(this.dateGrid);
            }
        }

        this.capsule.Add(this.editorContent);

        this.contents = new ScrollView
        {
            Content = this.capsule
        };

        // The ScrollView lets the whole form scroll when the steppers and editor do not fit on
        // screen.
        this.contents.Padding = new Thickness(10);

        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        this.Content = this.contents;

        // Remote loading is deferred to the Loaded event because a constructor cannot await.
        this.Content.Loaded += this.Content_Loaded;
    }

    /// <summary>
    /// Handles the Loaded event of the Content control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private async void Content_Loaded(object sender, EventArgs e)
    {
        try
        {
            // Loads the other inventory records of the same item master, which SaveBtn_Pressed
            // uses for its duplicate check.
            this.splitLocations = await RestManager.GetItemLocationsSplitAsync(this.sai.Parent.imasterid);
        }
        catch (OfflineException)
        {
            // Offline, the same records are read from local storage.
            this.splitLocations = OfflineManager.GetSplitInventoryStockAdjustItems(this.sai.Parent.imasterid);
        }
        catch (Exception)
        {
            // Any other failure leaves an empty list, so the duplicate check finds nothing.
            this.splitLocations = new List<InventoryStockAdjustItem>();
        }

        try
        {
            // When online, cycle counts come from the API into cycleCounts, and cclList stays
            // null.
            this.cycleCounts = await RestManager.GetCycleCountsNewApiAsync();
        }
        catch (OfflineException)
        {
            // Offline, cycleCounts keeps its initial empty list and cclList is filled from local
            // storage. SaveBtn_Pressed checks whether cclList is null to choose which source to
            // search.
            this.cclList = OfflineManager.GetAllCycleCountLocations();
        }
        catch (Exception ex)
        {
            // Other failures are reported, and cycleCounts stays as its initial empty list, so the
            // cycle-count check cannot block a save.
            await App.ReportException(ex);
        }
    }

    /// <summary>
    /// Builds the strings for the current language.
    /// </summary>
    private void InitLexicon()
    {
        this.mDamaged = ZenStrings.DamagedWithColon;
        this.mFound = ZenStrings.FoundWithColon;
        this.mSku = ZenStrings.SkuWithColonAndTrailingSpace;
        this.mNotes = ZenStrings.NotesWithColon;
        this.mOk = ZenStrings.Ok;
        this.mStockAdjustmentError = ZenStrings.StockAdjustmentError;
        // Fills the localised template with the concept names for location and cycle count, the
        // latter lowercased. The result is the message shown when a save targets a location in an
        // active cycle count.
        this.mLocationInActiveCycleCount = string.Format(ZenStrings.LocationInActiveCycleCount, Lexicon.GetConcept("LOCATION"), Lexicon.GetConcept("CYCLECOUNT").ToLower());
        this.offlineToRootTitle = ZenStrings.OfflineCurrentPageToRootHeader;
        this.offlineToRootMessage = ZenStrings.OfflineCurrentPageToRootBody;
        this.offlineToRootAccept = ZenStrings.Ok;
    }

    /// <summary>
    /// Lays out the main grid on ten rows and two columns,
    /// and the editor grid on three rows and two columns.
    /// </summary>
    private void GridSetup()
    {
        // For an unexpected item the rows use fixed heights: header 40, SKU 20, separator 1,
        // location search as star, separator 1, found label 30, found stepper 100, damaged label
        // 30, damaged stepper 100, separator 1. AddChildren relies on these row indexes.
        if (unexpectedItemAdded)
        {
            this.grid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(40) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(1) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1) },
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(100) },
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(100) },
                        new RowDefinition { Height = new GridLength(1) }
                    }
            };

            this.grid.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        }
        else
        {
            // The same ten row slots with proportional star heights. For an existing item, row 2
            // holds the location and quantity and row 3 the lot, serial and expiry labels, instead
            // of the search grid.
            this.grid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.03, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.03, GridUnitType.Star) }
                    }
            };

            this.grid.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        }

        // Three equal rows: the notes label, the note entry, then the cancel and submit buttons
        // side by side.
        this.editorContent = new Grid
        {
            ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
            RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
            RowSpacing = 20
        };

        this.editorContent.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
    }

    /// <summary>
    /// Sets some labels for the Stock Adjust page.
    /// </summary>
    private void LabelSetup()
    {
        // The heading text is fixed English and depends only on whether an unexpected item is
        // being added.
        this.header = new Label
        {
            Text = unexpectedItemAdded ? "Add Unexpected Item" : "Stock Adjustment",
            FontSize = 25,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Start,
            FontAttributes = FontAttributes.Bold
        };

        this.header.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);

        this.skuLabel = new Label
        {
            Text = this.mSku + this.sai.Sku
        };

        this.skuLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.skuLabel.FontSize = 16;
        this.skuLabel.FontAttributes = FontAttributes.Bold;
        // Middle truncation keeps the start and end of a long SKU visible.
        this.skuLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
        this.skuLabel.HorizontalOptions = LayoutOptions.Fill;
        
        // The expected quantity and the read-only location line exist only for an existing item;
        // AddChildren adds them under the same condition.
        if (unexpectedItemAdded == false)
        {
            this.expectedLabel = new Label
            {
                Text = ZenStrings.QTYWithColonAndTrialingSpace + this.sai.Expected.Split(" ")[1]
            };

            this.expectedLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            this.expectedLabel.FontSize = 16;
            this.expectedLabel.FontAttributes = FontAttributes.Bold;
            this.expectedLabel.HorizontalOptions = LayoutOptions.End;

            this.locationLabelGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(25) },
                        new ColumnDefinition()
                    }
            };

            Image locationImage = new Image
            {
                Source = "locationicon.png",
                Scale = 0.5,
                VerticalOptions = LayoutOptions.Start
            };

            this.locationLabel = new Label
            {
                BindingContext = this
            };

            // Binds through the page's StockAdjustItem property to the item's Location text, not
            // to LocationName.
            this.locationLabel.SetBinding(Label.TextProperty, "StockAdjustItem.Location");
            this.locationLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
            this.locationLabel.FontSize = 16;
            this.locationLabel.MaxLines = 1;
            // Head truncation keeps the end of a long location name, dropping its start.
            this.locationLabel.LineBreakMode = LineBreakMode.HeadTruncation;
            this.locationLabel.FontAttributes = FontAttributes.Bold;

            this.locationLabelGrid.Add(locationImage, 0, 0);
            this.locationLabelGrid.Add(this.locationLabel, 1, 0);
        }

        // The lot, expiry and serial labels are built in both modes, but AddChildren adds them to
        // the grid only for an existing item.
        this.lotLabel = new Label
        {
            BindingContext = this
        };

        this.lotLabel.SetBinding(Label.TextProperty, "StockAdjustItem.LotNo");
        this.lotLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.lotLabel.FontSize = 16;
        this.lotLabel.FontAttributes = FontAttributes.Bold;

        this.expiryLabel = new Label
        {
            BindingContext = this
        };

        // Shows Date, which PerishableSetup, DatePicker_DateSelected and UpdateCards write with an
        // "EXP" prefix.
        this.expiryLabel.SetBinding(Label.TextProperty, "StockAdjustItem.Date");
        this.expiryLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.expiryLabel.FontSize = 16;
        this.expiryLabel.FontAttributes = FontAttributes.Bold;
        this.expiryLabel.HorizontalOptions = LayoutOptions.End;

        this.serialLabel = new Label
        {
            BindingContext = this
        };

        this.serialLabel.SetBinding(Label.TextProperty, "StockAdjustItem.SerialNo");
        this.serialLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.serialLabel.FontSize = 16;
        this.serialLabel.FontAttributes = FontAttributes.Bold;

        this.foundLabel = new Label()
        {
            Text = this.mFound
        };

        this.foundLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.foundLabel.FontSize = 20;

        this.damagedLabel = new Label()
        {
            Text = this.mDamaged
        };

        this.damagedLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.damagedLabel.FontSize = 20;

        this.editorLabel = new Label
        {
            Text = this.mNotes
        };

        this.editorLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        this.editorLabel.FontSize = 20;
    }

    /// <summary>
    /// Sets the date grid.
    /// </summary>
    private void PerishableSetup()
    {
        this.dateGrid = new Grid();
        this.dateGrid.ColumnDefinitions.Add(new ColumnDefinition());
        this.dateGrid.ColumnDefinitions.Add(new ColumnDefinition());
        // Row 0 holds the "EXP: " label and the picker, row 3 is a 15-unit spacer and row 4 holds
        // the separator line.
        this.dateGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
        this.dateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        this.dateGrid.RowDefinitions.Add(new RowDefinition());
        this.dateGrid.RowDefinitions.Add(new RowDefinition { Height = 15 });
        this.dateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.1) });
        this.dateGrid.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        this.datePicker = new DatePicker();
        this.datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Colors.Black, Colors.White);
        this.datePicker.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);

        Label expLabel = new Label
        {
            Text = "EXP: ",
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 20
        };

        expLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);

        // A separator 800 units wide spanning both columns, matching the lines drawn between the
        // other sections.
        var boxView = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start };

        this.dateGrid.Add(expLabel, 0, 0);
        this.dateGrid.Add(this.datePicker, 1, 0);
        this.dateGrid.Add(boxView, 0, 4);

        Grid.SetColumnSpan(boxView, 2);

        // Seeds the item from the picker's initial date right away, so sai.Date is non-empty even
        // if the user never opens the picker. The text is "EXP: " followed by DateTime.ToString,
        // whose date part is later taken as token 1 by the duplicate check.
        this.sai.ExactDate = this.datePicker.Date;
        this.sai.Date = "EXP: " + this.sai.ExactDate.ToString();

        this.datePicker.DateSelected += this.DatePicker_DateSelected;
    }

    /// <summary>
    /// Handles the DateSelected event of the DatePicker control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DateChangedEventArgs"/> instance containing the event data.</param>
    private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Keeps ExactDate, which is sent to the server, and the displayed Date text in step
        // whenever a date is chosen.
        this.sai.ExactDate = this.datePicker.Date;
        this.sai.Date = "EXP: " + this.sai.ExactDate.ToString();
    }

    /// <summary>
    /// Sets the lot grid.
    /// </summary>
    private void LotOrSerialSetup()
    {
        this.lotOrSerialGrid = new Grid();
        this.lotOrSerialGrid.ColumnDefinitions.Add(new ColumnDefinition());
        this.lotOrSerialGrid.ColumnDefinitions.Add(new ColumnDefinition());
        this.lotOrSerialGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
        this.lotOrSerialGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
        this.lotOrSerialGrid.RowDefinitions.Add(new RowDefinition { Height = 15 });
        this.lotOrSerialGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
        this.lotOrSerialGrid.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        // The placeholder depends on Serialized alone, so serial takes precedence over lot for an
        // item that has both.
        this.lotOrSerialEntry = new ZenSearchBar(sai.Serialized ? "Enter/Scan Serial#" : "Enter/Scan Lot#", true);
        // UnfocusEvents switches on this AutomationId, so it must match the case label there.
        this.lotOrSerialEntry.Entry.AutomationId = "lotOrSerialEntry";
        this.lotOrSerialEntry.Entry.Unfocused += this.UnfocusEvents;

        // Starts at the bare prefix, which hides the red X until a value is entered.
        this.LotOrSerialStr = sai.Serialized ? "SN: " : "Lot # ";

        this.lotEditLabel = new Label
        {
            BindingContext = this
        };

        this.lotEditLabel.SetBinding(Label.TextProperty, "LotOrSerialStr");
        this.lotEditLabel.HorizontalTextAlignment = TextAlignment.Start;
        this.lotEditLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        this.lotEditLabel.VerticalTextAlignment = TextAlignment.Center;

        var boxView = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start };

        this.removeLotOrSerial.HeightRequest = 25;
        this.removeLotOrSerial.WidthRequest = 25;
        this.removeLotOrSerial.HorizontalOptions = LayoutOptions.End;
        this.removeLotOrSerial.VerticalOptions = LayoutOptions.Center;
        // Tapping the red X runs RemoveLotOrSerial, which resets the prefix and clears the stored
        // lot or serial.
        this.removeLotOrSerial.GestureRecognizers.Add(new TapGestureRecognizer { Command = this.RemoveLotOrSerial });

        // Row 0 holds the prefix label and the red X, row 1 the entry spanning both columns, and
        // row 3 the separator.
        this.lotOrSerialGrid.Add(this.lotEditLabel, 0, 0);
        this.lotOrSerialGrid.Add(this.removeLotOrSerial, 1, 0);
        this.lotOrSerialGrid.Add(this.lotOrSerialEntry, 0, 1);
        this.lotOrSerialGrid.Add(boxView, 0, 3);

        Grid.SetColumnSpan(this.lotOrSerialEntry, 2);
        Grid.SetColumnSpan(boxView, 2);
    }

    /// <summary>
    /// Sets the location SAYT.
    /// </summary>
    private void LocationSAYTSetup()
    {
        this.SAYTGrid = new Grid
        {
            ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
            RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
        };

        this.SAYTGrid.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        // Current Implementation (New API) gets warehouse from designation / selected warehouses.  Keeping with that logic.
        this.Location = LocationDataAccess.GetInvLocation(this.sai.InvId);

        // Create the SAYT to search for locations.
        this.sayt = new ZenSearchBar(this.sai.Location, true);
        // This AutomationId is the key UnfocusEvents uses to tell the location search bar from the
        // lot or serial entry.
        this.sayt.Entry.AutomationId = "locationSearchBar";
        // Typing filters the list through Sayt_TextChanged. Losing focus resolves a scanned or
        // exactly typed location through UnfocusEvents.
        this.sayt.Entry.TextChanged += this.Sayt_TextChanged;
        this.sayt.Entry.Unfocused += this.UnfocusEvents;

        // Create the SAYT ListView.
        ListView locs = new ListView
        {
            ItemTemplate = new DataTemplate(() =>
            {
                // Each row shows the location's ilname centred, bound to the InvLocation item.
                Grid grid = new Grid();
                Label locName = new Label();
                locName.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
                locName.SetBinding(Label.TextProperty, "ilname");
                locName.VerticalTextAlignment = TextAlignment.Center;
                locName.HorizontalTextAlignment = TextAlignment.Center;

                grid.Add(locName);

                return new ViewCell { View = grid };
            })
        };

        // All locations of the logged-in user's warehouse, loaded once. Both the typed filter and
        // the exact-name match on unfocus search only this list.
        this.allLocsForWarehouse = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

        locs.BindingContext = this;
        // The list's visibility and items follow SAYTVisibility and SaytLocs through bindings on
        // the page itself.
        locs.SetBinding(IsVisibleProperty, "SAYTVisibility");
        locs.SetBinding(ListView.ItemsSourceProperty, "SaytLocs");
        locs.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
        locs.ItemTapped += new EventHandler<ItemTappedEventArgs>(this.Locations_ItemTapped);

        Image locationImage = new Image
        {
            Source = "locationicon.png"
        };

        // The icon sits in the narrow first column, the search bar spans the other two, and the
        // list spans all three columns in the row below.
        this.SAYTGrid.Add(locationImage, 0, 0);
        this.SAYTGrid.Add(this.sayt, 1, 0);
        this.SAYTGrid.Add(locs, 0, 1);

        Grid.SetColumnSpan(this.sayt, 2);
        Grid.SetColumnSpan(locs, 3);
    }

    /// <summary>
    /// Handles the ItemTapped event of the Locations control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ItemTappedEventArgs"/> instance containing the event data.</param>
    private void Locations_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        // The tapped row is the InvLocation itself. Clearing the text fires Sayt_TextChanged with
        // empty text, which hides the list and can set the generic prompt; setting the placeholder
        // afterwards overwrites that prompt with the chosen name.
        InvLocation location = (InvLocation)e.Item;

        this.sayt.Entry.Text = string.Empty;
        this.sayt.Entry.Placeholder = location.ilname;

        // Marks the choice as made by tap, so later empty text in Sayt_TextChanged keeps the name
        // as placeholder.
        this.locationTapped = true;
        this.Location = location;
    }

    /// <summary>
    /// Handles the TextChanged event of the Sayt control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
    private void Sayt_TextChanged(object sender, TextChangedEventArgs e)
    {
        ZenSearchEntry sayt = (ZenSearchEntry)sender;

        if (string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            try
            {
                // saytLocs starts null, so before the first search Clear throws and the empty
                // catch ignores it.
                this.SaytLocs.Clear();
            }
            catch (Exception)
            {
            }

            // The generic prompt appears only while no location is picked; otherwise the
            // placeholder keeps showing the chosen name.
            if (!this.locationTapped && this.selectedLocation == null)
            {
                this.sayt.Entry.Placeholder = "Scan/Search Location";
            }
        }
        else
        {
            // Case-insensitive substring match on the name: typing "a1" matches "A1-01" and
            // "BA12".
            this.SaytLocs = this.allLocsForWarehouse.FindAll(locs => locs.ilname.ToLower().Contains(e.NewTextValue.ToLower()));

            this.locationTapped = false;

            // Typing discards any earlier choice. The label reverts to "LOCATION: " while sai
            // keeps its last values, and saving an unexpected item reports Location as missing
            // until a location is tapped, scanned or typed exactly.
            this.Location = null;
        }

        // The list is shown only while it has at least one match.
        this.SAYTVisibility = this.SaytLocs != null && this.SaytLocs.Count > 0 ? true : false;
    }

    /// <summary>
    /// Unfocuses the events.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The e.</param>
    private void UnfocusEvents(object sender, FocusEventArgs e)
    {
        // Both search bars share this handler and are told apart by the AutomationId set in
        // LotOrSerialSetup and LocationSAYTSetup.
        switch (e.VisualElement.AutomationId)
        {
            case "locationSearchBar":
                // Blank text is normalised to empty and the current location is left unchanged.
                if (string.IsNullOrEmpty(this.sayt.Entry.Text) || string.IsNullOrWhiteSpace(this.sayt.Entry.Text))
                {
                    this.sayt.Entry.Text = string.Empty;
                    break;
                }

                if (this.sayt.Entry.Text.StartsWith("LOC+"))
                {
                    try
                    {
                        // Text of the form "LOC+42" is read as a location id: the part after the
                        // first "+" is converted to 42 and looked up. A non-numeric part throws,
                        // and the empty catch leaves the text and location as they were.
                        var locationId = this.sayt.Entry.Text.Split("+")[1];

                        this.Location = LocationDataAccess.GetInvLocation(Convert.ToInt32(locationId));

                        if (this.selectedLocation != null)
                        {
                            // On success the name moves to the placeholder and the text is
                            // cleared. Clearing fires Sayt_TextChanged, which hides the list and,
                            // with a location selected, keeps this placeholder.
                            this.sayt.Entry.Placeholder = this.selectedLocation.ilname;
                            this.sayt.Entry.Text = string.Empty;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    /* Exact text match? */
                    this.Location = this.allLocsForWarehouse.Find(loc => loc.ilname.ToLower() == this.sayt.Entry.Text.ToLower());

                    // No exact match leaves Location null, so the typed text stays in the box and
                    // the label shows only "LOCATION: ".
                    if (this.selectedLocation != null)
                    {
                        this.sayt.Entry.Placeholder = this.selectedLocation.ilname;
                        this.sayt.Entry.Text = string.Empty;
                    }
                }

                break;

            case "lotOrSerialEntry":
                if (string.IsNullOrEmpty(this.lotOrSerialEntry.Entry.Text) || string.IsNullOrWhiteSpace(this.lotOrSerialEntry.Entry.Text))
                {
                    this.lotOrSerialEntry.Entry.Text = string.Empty;
                    break;
                }

                string valueToInsert = "";
                // Rebuilds the prefix the same way RemoveLotOrSerial does, so a new entry replaces
                // the previous value instead of appending to it. With "Lot # A12" shown, entering
                // "B7" gives "Lot # B7".
                if (lotNoStr.Split(" ")[0].Equals("Lot"))
                {
                    valueToInsert = "Lot # ";
                }
                else
                {
                    valueToInsert = lotNoStr.Split(" ")[0] + " ";
                }

                this.LotOrSerialStr = valueToInsert + this.lotOrSerialEntry.Entry.Text;

                // Clearing the entry leaves the value visible only in the prefix label, next to
                // its red X.
                this.lotOrSerialEntry.Entry.Text = string.Empty;

                if (this.sai.Serialized == true)
                {
                    // The stored value keeps its prefix. SaveBtn_Pressed later takes token 1 of a
                    // serial ("SN: X9" gives "X9") and token 2 of a lot ("Lot # B7" gives "B7"),
                    // so only the first word after the prefix is sent.
                    this.sai.SerialNo = this.LotOrSerialStr;
                }
                else
                {
                    this.sai.LotNo = this.LotOrSerialStr;
                }

                break;
        }
    }

    /// <summary>
    /// Sets the entries.
    /// </summary>
    private void EntrySetup()
    {
        // An unexpected item starts from its own Found value. An existing one starts from the
        // number in sai.Expected, for example 12 from "QTY: 12", so the stepper opens at the
        // current quantity.
        double foundVal = this.unexpectedItemAdded ? this.sai.Found : Convert.ToDouble(this.sai.Expected.Split(" ")[1]);

        this.foundEntryStepper = new EntryStepper()
        {
            Minimum = 0,
            Maximum = sai.Serialized ? 1 : 10000000, // max 1 for serialized items
            Step = 1,
            IsInteger = true,
            Format = "F0",
            Value = foundVal,
            ButtonWidth = 75,
            EntryWidth = 100,
            ButtonHeight = 75,
            HorizontalOptions = LayoutOptions.Center
        };

        // Damaged is bounded by found: its maximum starts at the found value, and it starts
        // disabled when found is zero.
        this.damagedEntryStepper = new EntryStepper()
        {
            Minimum = 0,
            Maximum = this.foundEntryStepper.Value > 0 ? this.foundEntryStepper.Value : 0,
            Step = 1,
            IsInteger = true,
            Format = "F0",
            Value = this.sai.Damaged,
            ButtonWidth = 75,
            EntryWidth = 100,
            ButtonHeight = 75,
            IsEnabled = this.foundEntryStepper.Value > 0,
            HorizontalOptions = LayoutOptions.Center
        };

        // dynamically allows damaged total to conform to found total
        this.foundEntryStepper.PropertyChanged += (s, e) =>
        {
            // Reacts only to Value changes. Example: with found 5 and damaged 4, lowering found to
            // 3 sets the damaged maximum to 3 and clamps damaged to 3. Lowering found to 0 forces
            // damaged to 0 and disables it.
            if (e.PropertyName == "Value")
            {
                var val = this.foundEntryStepper.Value;

                if (val <= 0)
                {
                    this.damagedEntryStepper.Maximum = 0;
                    this.damagedEntryStepper.Value = 0;
                    this.damagedEntryStepper.Enabled = false;
                }
                else
                {
                    this.damagedEntryStepper.Maximum = val;
                    this.damagedEntryStepper.Enabled = true;

                    if (this.damagedEntryStepper.Value > val)
                    {
                        this.damagedEntryStepper.Value = val;
                    }
                }
            }
        };

        // The note is limited to 500 characters and sent as saItem.note on submit.
        this.noteEditor = new Microsoft.Maui.Controls.Entry { MaxLength = 500, HeightRequest = 75 };

        this.noteEditor.Completed += async (sender, e) =>
        {
            // Hides the keyboard when the user presses return in the note field and again when the
            // field loses focus.
            await this.noteEditor.HideSoftInputAsync(CancellationToken.None);
        };

        this.noteEditor.Unfocused += async (sender, e) =>
        {
            await this.noteEditor.HideSoftInputAsync(CancellationToken.None);
        };

        this.noteEditor.SetAppThemeColor(Microsoft.Maui.Controls.Editor.TextColorProperty, Colors.Black, Colors.White);
        this.noteEditor.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
    }

    /// <summary>
    /// Sets the buttons.
    /// </summary>
    private void ButtonSetup()
    {
        this.saveBtn = new EnhancedButton
        {
            Text = ZenStrings.Submit,
            BackgroundColor = AppColors.SaveButtonBackground
        };

        this.saveBtn.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, Colors.Black, Colors.White);

        this.cancelBtn = new EnhancedButton
        {
            Text = ZenStrings.Cancel
        };

        this.cancelBtn.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, Colors.Black, Colors.White);
        this.cancelBtn.SetAppThemeColor(BackgroundColorProperty, AppColors.PopupCancelBackground, AppColors.PopupCancelBackgroundDark);

        // Both buttons react to Pressed. Each handler has its own flag against repeated presses.
        this.cancelBtn.Pressed += this.CancelBtn_Pressed;
        this.saveBtn.Pressed += this.SaveBtn_Pressed;
    }

    /// <summary>
    /// Handles the Pressed event of the SaveBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private async void SaveBtn_Pressed(object sender, EventArgs e)
    {
        // make sure something isn't still in focus when save is pressed.
        if (this.foundEntryStepper.EntryFocused)
        {
            // Unfocusing first lets a value still being typed into a stepper reach its Value
            // before the counts are read below.
            await foundEntryStepper.UnfocusEntry();
        }

        if (this.damagedEntryStepper.EntryFocused)
        {
            await damagedEntryStepper.UnfocusEntry();
        }

        // Blocks a second submission while one is running. Every early return below clears the
        // flag again so the user can retry.
        if (savePressed)
        {
            return;
        }
        else
        {
            this.savePressed = true;
        }

        var saItem = new StockAdjustment();
        saItem.itemId = this.sai.ItemId;
        saItem.itemSku = this.sai.Sku;
        saItem.note = this.noteEditor.Text;

        // The single inventory line carries the item's location id and name and the stepper values
        // cast to int.
        InventoryItemNewRest ii = new InventoryItemNewRest()
        {
            locationId = this.sai.InvId,
            locationName = this.sai.Location,
            found = (int)this.foundEntryStepper.Value,
            damaged = (int)this.damagedEntryStepper.Value
        };

        if (unexpectedItemAdded)
        {
            // For an unexpected item, each required but empty field is collected by display name.
            // A serialized item with no serial number and no location gives "Serial Number" and
            // "Location".
            List<string> locations = new List<string>();

            if (!string.IsNullOrEmpty(sai.Date))
            {
                ii.expirationDate = sai.ExactDate;
            }
            else if (string.IsNullOrEmpty(sai.Date) && sai.Perishable == true)
            {
                locations.Add("Date");
            }
            
            if (!string.IsNullOrEmpty(sai.SerialNo))
            {
                // Token 1 drops the "SN: " prefix, so "SN: X9" sends "X9".
                ii.serialNumber = sai.SerialNo.Split(" ")[1];
            }
            else if (string.IsNullOrEmpty(sai.SerialNo) && sai.Serialized == true)
            {
                locations.Add("Serial Number");
            }
            
            if (!string.IsNullOrEmpty(sai.LotNo))
            {
                // Token 2 drops the "Lot # " prefix, so "Lot # B7" sends "B7".
                ii.lotNumber = sai.LotNo.Split(" ")[2];
            }
            else if (string.IsNullOrEmpty(sai.LotNo) && sai.TrackLot == true)
            {
                locations.Add("Lot Number");
            }
            
            if (this.Location == null && unexpectedItemAdded == true)
            {
                locations.Add("Location");
            }

            if (locations.Count > 0)
            {
                string alert = ZenStrings.MissingFieldsBody;
                // Joins the names with ", " and adds nothing after the last one, so the example
                // above appends "Serial Number, Location" to the localised body.
                for (int i = 0; i < locations.Count; ++i)
                {
                    if (locations.Count - i == 1)
                    {
                        alert += locations[i];
                    }
                    else
                    {
                        alert += locations[i] + ", ";
                    }
                }

                await new ZenAlert(ZenStrings.MissingFieldsHeader, alert, this.mOk).DisplayZenAlert();

                this.savePressed = false;

                return;
            }
        }
        else
        {
            // Non-expected Item //
            if (!string.IsNullOrEmpty(this.sai.Date))
            {
                // For an existing item, whichever stored values are non-empty are sent, without a
                // missing-field check.
                ii.expirationDate = this.sai.ExactDate;
            }

            if (!string.IsNullOrEmpty(this.sai.SerialNo))
            {
                ii.serialNumber = this.sai.SerialNo.Split(" ")[1];
            }

            if (!string.IsNullOrEmpty(this.sai.LotNo))
            {
                ii.lotNumber = this.sai.LotNo.Split(" ")[2];
            }
        }

        if (!string.IsNullOrEmpty(this.sai.ClientId))
        {
            // The client id is stored as text and converted to int only when present, together
            // with the client name.
            saItem.clientId = Convert.ToInt32(this.sai.ClientId);
            saItem.clientName = this.sai.ClientName;
        }

        // Check for Duplicates on Unexpected OR in Stock Adjust editor to prevent adjusting negative inventory
        if (this.sai.ItemInStock)
        {
            // Runs only for an item that already has stock and compares against splitLocations
            // from Content_Loaded. Only the unexpected-item branch sets foundAdj, so for an
            // existing item the loop finds nothing and the save proceeds.
            bool foundAdj = false;
            foreach (var item in this.splitLocations)
            {
                // Takes the date part of the record's expiry text, the token before the first
                // space, to compare with token 1 of sai.Date.
                string[] dateOnly = item.ExpiryDate.ToString().Split(' ');

                // Once a record has matched, later records are skipped; the matching branches also
                // break out of the loop.
                if (!foundAdj)
                {
                    if (unexpectedItemAdded)
                    {
                        if (item.Serialized && sai.Serialized)
                        {
                            // Serialized item: a duplicate is a record at the same location id
                            // with the same serial number, compared without regard to case.
                            // LocationId is text, so ilid is compared as a string.
                            if (item.SerialNo.ToUpper() == sai.SerialNo.Split(" ")[1].ToUpper() && item.LocationId.Equals(this.Location.ilid.ToString()))
                            {
                                foundAdj = true;
                                break;
                            }
                        }
                        else if (sai.Perishable && sai.TrackLot)
                        {
                            // Perishable lot item: the location, the expiry date part and the lot
                            // number must all match.
                            if (item.LocationId.Equals(this.Location.ilid.ToString()) && sai.Date.Split(" ")[1].Equals(dateOnly[0]) && sai.LotNo.Split(" ")[2].Equals(item.LotNumber))
                            {
                                foundAdj = true;
                                break;
                            }
                        }
                        else if (sai.Perishable == true || sai.TrackLot == true)
                        {
                            // Tracks only one of expiry or lot: at the same location, the expiry
                            // date is compared when sai.Date is set, otherwise the lot number.
                            if (item.LocationId.Equals(this.Location.ilid.ToString()))
                            {
                                if (!string.IsNullOrEmpty(sai.Date))
                                {
                                   foundAdj = sai.Date.Split(" ")[1].Equals(dateOnly[0]);
                                    if (foundAdj)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    foundAdj = sai.LotNo.Split(" ")[2].Equals(item.LotNumber);
                                    if (foundAdj)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Untracked item: any record at the same location counts as a
                            // duplicate, and the guard above keeps foundAdj true for the remaining
                            // records.
                            foundAdj = item.LocationId.Equals(this.Location.ilid.ToString());
                        }
                    }
                }
            }

            if (foundAdj)
            {
                // The alert text here is fixed English, not from ZenStrings.
                await new ZenAlert("Unexpected Item Error", "The item already exists.", "Ok").DisplayZenAlert();
                this.savePressed = false;
                return;
            }
        }

        // old
        if (cclList != null)
        {
            // cclList is set only when Content_Loaded got an OfflineException. The incomplete
            // local cycle counts are searched for one whose location name equals sai.Location.
            CycleCountLocation alertCCLoc = this.cclList.FindAll(cc => cc.Completed == false).Find(l => l.Location.Name == this.sai.Location);

            if (alertCCLoc != null)
            {
                var alert = new ZenAlert(this.mStockAdjustmentError, this.mLocationInActiveCycleCount, this.mOk);
                await alert.DisplayZenAlert();
                this.savePressed = false;
                return;
            }
        }
        else
        {
            // new
            List<CycleCountNewRest> activeCCLList = cycleCounts.FindAll(cc => cc.Completed == false);
            // Otherwise each incomplete cycle count from the API is searched, keeping the first
            // location whose name equals sai.Location. If loading did not complete, cycleCounts is
            // still empty and nothing blocks the save.
            LocationMiniNewRest alertCCLoc = null;
            foreach (var activeCC in activeCCLList)
            {
                if (alertCCLoc == null)
                {
                    alertCCLoc = activeCC.Locations.Find(l => l.Location.Name == this.sai.Location);
                }
            }

            if (alertCCLoc != null)
            {
                var alert = new ZenAlert(this.mStockAdjustmentError, this.mLocationInActiveCycleCount, this.mOk);
                await alert.DisplayZenAlert();
                this.savePressed = false;
                return;
            }
        }

        int newOfflineInvItemId = 0;  // used for unexpected item, to avoid combining with existing items in inventory page

        // The inventory line is attached only after every check has passed, just before sending.
        saItem.inventory.Add(ii);
        try
        {
            // Logs the whole serialized payload to Sentry at info level, only for company ids
            // listed in App.companyIdsForLogging.
            if (App.companyIdsForLogging.Contains(App.Settings.lastcompanyid))
            {
                SentrySdk.CaptureMessage($"Stock Adjustment made by userid {App.LoggedInUser.userid} via inventory page on mobile app : {JsonConvert.SerializeObject(saItem)}", SentryLevel.Info);
            }

            // ConfigureAwait(false) lets the rest of this method resume off the UI thread, which
            // is why the error alert and the page pop below are marshalled to the main thread.
            await RestManager.UpdateStockLevelsAsync(saItem).ConfigureAwait(false);
            SyncManager.ForceSync(false);
        }
        catch (OfflineException)
        {
            // Offline, the adjustment is stored locally and the local inventory row is changed to
            // match. newOfflineInvItemId receives the new row's id for an unexpected item.
            OfflineManager.SaveStockAdjustmentOffline(saItem);
            newOfflineInvItemId = this.UpdateOfflineInventory(ii);
        }
        catch (Exception ex)
        {
            // Any other error keeps the page open, clears the flag and shows the exception message
            // so the user can retry.
            App.ReportException(ex, "");
            this.savePressed = false;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await new ZenAlert(this.mStockAdjustmentError, ex.Message, this.mOk).DisplayZenAlert();
            });
            return;
        }

        // Card quantities are refreshed only for an item already in stock. For an unexpected item
        // this also appends it to the parent's children.
        if (sai.ItemInStock)
        {
            this.UpdateCards(newOfflineInvItemId);
        }

        this.savePressed = false;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await this.Navigation.PopModalAsync();
        });
    }

    /// <summary>
    /// Updates the offline inventory.
    /// </summary>
    /// <param name="ii">The ii.</param>
    private int UpdateOfflineInventory(InventoryItemNewRest ii)
    {
        if (this.unexpectedItemAdded)
        {
            var currentItem = ItemMasterDataAccess.GetItemMasterById(this.sai.ItemId);
            // Unexpected item offline: inserts a fresh local row with invitemid 0, marked put away
            // and accepted, priced from the item master. Found 10 and damaged 2 give
            // deliveredquantity 10 and stockquantity 8. The returned value becomes
            // newOfflineInvItemId in SaveBtn_Pressed.
            return InventoryDataAccess.InsertNewInvItem(new InvItem
            {
                invitemid = 0,  // force new inventory item to NOT be combined with same ItemId/Expiry/LotNo
                whid = App.LoggedInUser.whid,
                imasterid = this.sai.ItemId,
                deliveredquantity = ii.found,
                datedelivered = DateTime.UtcNow,
                expirydate = ii.expirationDate,
                putaway = 1,
                accepted = 1,
                stockquantity = ii.found - ii.damaged,
                invlocationid = ii.locationId,
                targetlocationid = ii.locationId,
                purchasedprice = currentItem.imasterprice,
                lotnumber = ii.lotNumber,
                picked = 0,
                pickedbyuserid = 0,
                datelost = DateTime.MinValue,
                temp = 1
            });
        }
        else
        {
            // Existing item offline: sets the local row named by sai.OfflineInvItemId to found
            // minus damaged and returns 0.
            InventoryDataAccess.UpdateInvItem(this.sai.OfflineInvItemId, ii.found - ii.damaged);

            return 0;
        }
    }

    /// <summary>
    /// Updates the cards.
    /// </summary>
    private void UpdateCards(int newOfflineInvItemId = 0)
    {
        // Rewrites sai.Expected in the "QTY: n" shape that LabelSetup and EntrySetup split; found
        // 6 and damaged 1 give "QTY: 5".
        this.sai.Expected = ZenStrings.QTY + ": " + (this.foundEntryStepper.Value - this.damagedEntryStepper.Value).ToString();

        double stockQ = 0;
        // Sums token 1 of every other child's Expected, skipping this item by reference. An
        // unexpected item is not in Children yet, so every existing child is summed.
        foreach (var item in this.sai.Parent.Children)
        {
            if (item != this.sai)
            {
                string temp = item.Expected.Split(" ")[1];
                stockQ += Convert.ToDouble(temp);
            }
        }

        // Adds this item's net count: siblings at 4 and 3 with found 6 and damaged 1 give 12 for
        // the parent's stockquantity.
        stockQ += this.foundEntryStepper.Value - this.damagedEntryStepper.Value;
        this.sai.Parent.stockquantity = stockQ;

        if (this.unexpectedItemAdded)
        {
            // Keeps the local id, so a later edit of this new item targets the row inserted by
            // UpdateOfflineInventory.
            this.sai.OfflineInvItemId = newOfflineInvItemId;

            if (sai.Perishable == true)
            {
                // The display date is cut to its date part with an "EXP. " prefix for the card.
                sai.Date = "EXP. " + sai.ExactDate.ToString().Split(" ")[0];
            }

            this.sai.Parent.Children.Add(this.sai);
        }
    }

    /// <summary>
    /// Handles the Pressed event of the CancelBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private async void CancelBtn_Pressed(object sender, EventArgs e)
    {
        // The flag is never cleared, so repeated presses cannot request a second modal pop while
        // the first is under way.
        if (!this.cancelPressed)
        {
            this.cancelPressed = true;
            await this.Navigation.PopModalAsync();
        }
    }

    /// <summary>
    /// Adds the children.
    /// </summary>
    private void AddChildren()
    {
        // The header sits in row 0 across both columns, with 15 units of spacing between rows.
        this.grid.Add(this.header, 0, 0);

        Grid.SetColumnSpan(this.header, 2);

        this.grid.RowSpacing = 15;

        this.grid.Add(this.skuLabel, 0, 1);

        if (!unexpectedItemAdded)
        {
            // Existing item: row 2 holds the location line and quantity. Row 3 holds the lot and
            // serial labels together in cell (0,3), with the expiry label at (1,3).
            this.grid.Add(this.locationLabelGrid, 0, 2);
            this.grid.Add(this.expectedLabel, 1, 2);

            this.grid.Add(this.lotLabel, 0, 3);
            this.grid.Add(this.serialLabel, 0, 3);
            this.grid.Add(this.expiryLabel, 1, 3);
        }
        else
        {
            // Unexpected item: the location search grid fills row 3 across both columns instead.
            this.grid.Add(this.SAYTGrid, 0, 3);
            Grid.SetColumnSpan(this.SAYTGrid, 2);
        }

        var boxView1 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800, VerticalOptions = LayoutOptions.Start };
        var boxView2 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800 };
        var boxView3 = new BoxView { Color = AppColors.PopupLineSeperator, HeightRequest = 1, WidthRequest = 800 };

        // Separators sit in rows 2, 4 and 9. The first is top-aligned, so in row 2 it is drawn at
        // the top of the cell rather than centred.
        this.grid.Add(boxView1, 0, 2);
        this.grid.Add(boxView2, 0, 4);
        this.grid.Add(boxView3, 0, 9);

        Grid.SetColumnSpan(boxView1, 2);
        Grid.SetColumnSpan(boxView2, 2);
        Grid.SetColumnSpan(boxView3, 2);

        this.grid.Add(this.foundLabel, 0, 5);

        // AddWithSpan takes row, column, row span and column span, so each stepper sits in its own
        // row across both columns.
        this.grid.AddWithSpan(this.foundEntryStepper, 6, 0, 1, 2);
        this.grid.Add(this.damagedLabel, 0, 7);

        this.grid.AddWithSpan(this.damagedEntryStepper, 8, 0, 1, 2);

        this.editorContent.Add(this.editorLabel, 0, 0);

        this.editorContent.Add(this.noteEditor, 0, 1);

        Grid.SetColumnSpan(this.noteEditor, 2);

        this.cancelBtn.Padding = new Thickness(10, 10, 5, 10);
        this.saveBtn.Padding = new Thickness(10, 5, 10, 10);

        // Cancel sits on the left and submit on the right in the editor grid's last row.
        this.editorContent.Add(this.cancelBtn, 0, 2);
        this.editorContent.Add(this.saveBtn, 1, 2);
    }
}
