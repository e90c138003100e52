/*
 * Renders one cycle-count item as a .NET MAUI list cell built on an item card. The constructor
 * creates the labels and the item image once, gives them light/dark theme colors and makes the
 * card the cell's View. Each time a new ItemMaster is bound, OnBindingContextChanged fills the
 * image URL and the lot, expiry, serial and par-level text, chooses anomaly or theme colors, and
 * hands the labels to the card. The labels and card are fields that persist between bindings, so
 * whatever one binding sets stays until a later binding overwrites it, and OnDisappearing removes
 * the SKU-keyed MessagingCenter subscriptions.
 */
namespace Core.Elements;

using Core.Data;
using Core.Helpers;
using Core.Lang;
using Core.Rest;
using ItemMaster = Core.Rest.ItemMaster;
using Core.TelriLia;

/// <summary>
/// Cycle Count Item List Cell
/// </summary>
public class CycleCountItemListCell : ViewCell
{
    #region Variables

    /// <summary>
    /// Column One
    /// </summary>
    public ItemCardLabel colOne;

    /// <summary>
    /// Column Two
    /// </summary>
    public ItemCardLabel colTwo;

    /// <summary>
    /// Column Three
    /// </summary>
    public ItemCardLabel colThree;

    /// <summary>
    /// Column Four
    /// </summary>
    public ItemCardLabel colFour;

    /// <summary>
    /// Column Five
    /// </summary>
    public ItemCardLabel colFive;

    /// <summary>
    /// Column Six
    /// </summary>
    public ItemCardLabel colSix;

    /// <summary>
    /// Column seven
    /// </summary>
    public ItemCardLabel colSeven;

    /// <summary>
    /// col one header
    /// </summary>
    public ItemCardLabel colOneHeader;

    /// <summary>
    /// col two header
    /// </summary>
    public ItemCardLabel colTwoHeader;

    /// <summary>
    /// col three header
    /// </summary>
    public ItemCardLabel colThreeHeader;

    /// <summary>
    /// col four header
    /// </summary>
    public ItemCardLabel colFourHeader;

    /// <summary>
    /// col five header
    /// </summary>
    public ItemCardLabel colFiveHeader;

    /// <summary>
    /// col six header
    /// </summary>
    public ItemCardLabel colSixHeader;

    /// <summary>
    /// Bold label bound to FoundString; it fills the card's Qty slot.
    /// </summary>
    public ItemCardLabel expected;

    /// <summary>
    /// The found
    /// </summary>
    public ItemCardLabel foundLabel;

    /// <summary>
    /// The serial no
    /// </summary>
    public ItemCardLabel serialLabel;

    /// <summary>
    /// The expiry
    /// </summary>
    public ItemCardLabel expiryLabel;

    /// <summary>
    /// The lot
    /// </summary>
    public ItemCardLabel lotLabel;

    /// <summary>
    /// The parlevel
    /// </summary>
    public ItemCardLabel parLevelLabel;

    #endregion

    #region Pertinent Information for columns

    /// <summary>
    /// The column one
    /// </summary>
    public ContentView cv;

    /// <summary>
    /// The column two
    /// </summary>
    public ContentView cvTwo;

    /// <summary>
    /// The column one header
    /// </summary>
    public ContentView cvHeader;

    /// <summary>
    /// The column two header
    /// </summary>
    public ContentView cvTwoHeader;

    /// <summary>
    /// The column three
    /// </summary>
    public ContentView cvThree;

    /// <summary>
    /// The column four
    /// </summary>
    public ContentView cvFour;

    /// <summary>
    /// The column five
    /// </summary>
    public ContentView cvFive;

    private Image colFourI;

    private Image colFiveI;

    private Image colSixI;

    private Image colSevenI;

    /// <summary>
    /// The item image
    /// </summary>
    private Image ItemImage;

    // The SKU caption
    private string mSKU;

    // Description
    private string mDescription;

    // UOM
    private string mUOM;

    // The lot number string
    private string mLotNumber;

    // The in expiration string
    private string mExp;

    // the in serial number
    private string mSerialNumber;

    /// <summary>
    /// Set back to false in OnDisappearing when the SKU-keyed messages are unsubscribed.
    /// </summary>
    private bool alreadySubscribed;

    /// <summary>
    /// The grid
    /// </summary>
    private ImprovedItemCard grid;

    /// <summary>
    /// The image stack
    /// </summary>
    private StackLayout ImageStack;

    /// <summary>
    /// The imgsrc
    /// </summary>
    private string imgsrc;

    /// <summary>
    /// The item img
    /// </summary>
    private string itemImg;

    /// <summary>
    /// The item identifier
    /// </summary>
    private int itemID;

    /// <summary>
    /// The company id
    /// </summary>
    private int companyId;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="CycleCountItemListCell"/> class.
    /// </summary>
    public CycleCountItemListCell()
    {
        // The localized captions are read once here, so each cell keeps the strings current at the
        // time it was built.
        mSKU = ZenStrings.SKU;
        mDescription = ZenStrings.Description;
        mUOM = ZenStrings.UOM;
        mLotNumber = ZenStrings.LotNumber;
        mExp = ZenStrings.Exp;
        mSerialNumber = ZenStrings.SerialNumber;
        // The company id is captured once at construction and used for every image URL this cell
        // builds, so a later change to lastcompanyid does not reach cells that already exist.
        companyId = App.Settings.lastcompanyid;

        // The card is created empty; its children are supplied per binding through AddChildren in
        // OnBindingContextChanged.
        grid = new ImprovedItemCard(false);

        colOne = new ItemCardLabel();
        // SetAppThemeColor takes the light-theme value first and the dark-theme value second;
        // every label below follows the same pattern, and resetColor re-applies the same pairs.
        colOne.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        // Long SKUs are cut at the end instead of wrapping, so the row height stays fixed.
        colOne.LineBreakMode = LineBreakMode.TailTruncation;

        colTwo = new ItemCardLabel();
        colTwo.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        // WordWrap combined with MaxLines = 1 keeps the description to a single visible line.
        colTwo.LineBreakMode = LineBreakMode.WordWrap;
        colTwo.MaxLines = 1;

        colThree = new ItemCardLabel();
        colThree.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colThree.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        colFour = new ItemCardLabel();
        colFour.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colFour.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        colFive = new ItemCardLabel();
        colFive.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colFive.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        colSix = new ItemCardLabel();
        colSix.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colSix.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        colSeven = new ItemCardLabel();
        colSeven.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colSeven.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        expected = new ItemCardLabel();
        expected.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        expected.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        foundLabel = new ItemCardLabel();
        foundLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        foundLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        // Caption text comes from the Lexicon CYCLECOUNT/CCFFOUND field with a colon appended; the
        // label gets colors here and in both color methods but is not one of the views passed to
        // the card.
        foundLabel.Text = string.Format("{0}:", Lexicon.GetField("CYCLECOUNT", "CCFFOUND"));

        // Wraps the SKU label with a negative right padding of 2.
        cv = new ContentView();
        cv.Content = colOne;
        cv.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        cv.Padding = new Thickness(5, 0, -2, 0);

        // These three labels use bindings, so they follow the ItemMaster's SKU, Description and
        // FoundString properties; the lot, expiry, serial and par-level labels are instead
        // assigned by hand on each binding change.
        colOne.SetBinding(Label.TextProperty, "SKU");
        colOne.FontAttributes = FontAttributes.Bold;

        colTwo.SetBinding(Label.TextProperty, "Description");

        expected.SetBinding(Label.TextProperty, "FoundString");
        expected.FontAttributes = FontAttributes.Bold;

        serialLabel = new ItemCardLabel();
        serialLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        serialLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        expiryLabel = new ItemCardLabel();
        expiryLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        expiryLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        lotLabel = new ItemCardLabel();
        lotLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        lotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        parLevelLabel = new ItemCardLabel();
        parLevelLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        parLevelLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);

        #region ItemImage

        // Holds the item image.
        ImageStack = new StackLayout();

        ItemImage = new Image
        {
            WidthRequest = 75,
            HeightRequest = 75,
            HorizontalOptions = LayoutOptions.Center,
        };
        // The stack was created just above and is empty, so this check always passes here and the
        // image is added exactly once.
        if (ImageStack.Children.Count < 1)
        {
            ImageStack.Children.Add(ItemImage);
        }
        #endregion

        // The card is the cell's visible content from construction on, before any data is bound.
        View = grid;
    }

    /// <summary>
    /// When overridden, allows applications to respond to the setting or changing of the parent element's binding context.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // The explicit cast throws if the context is some other type; a null context returns early
        // and leaves the previous text, colors and image in place.
        var itemmaster = (ItemMaster)BindingContext;
        if (itemmaster == null)
        {
            return;
        }

        itemID = itemmaster.IMasterId;
        itemImg = ItemMasterDataAccess.GetItemImageById(itemID);
        // Built by plain concatenation: with webserviceurl "<base>", companyId 12 and an image
        // name "a.png", the source is "<base>/customer/12/images/items/a.png". The image name
        // comes from a data-access lookup on every binding change.
        imgsrc = App.Settings.webserviceurl + "/customer/" + companyId.ToString() + "/images/items/" + itemImg;
        ItemImage.Source = imgsrc;

        // The "/" in the custom MM/dd/yyyy format is replaced by the current culture's date
        // separator; a missing date yields an empty string, which leaves the expiry line blank.
        var expirationString = itemmaster.ExpirationDate.HasValue
            ? $"{Core.TelriLia.ZenStrings.Exp}: {itemmaster.ExpirationDate:MM/dd/yyyy}"
            : "";
        // The null test comes first, so StringContainsText is never called on a null lot; the
        // label is cleared to "" rather than left alone, which matters because the label keeps the
        // previous item's text otherwise.
        lotLabel.Text = itemmaster.LotNumber != null && itemmaster.LotNumber.StringContainsText()
            ? $"{Core.TelriLia.ZenStrings.LotNumber}: {itemmaster.LotNumber}"
            : "";
        expiryLabel.Text = expirationString;
        serialLabel.Text = itemmaster.Serial != null && itemmaster.Serial.StringContainsText()
            ? $"{Core.TelriLia.ZenStrings.SerialNoWithColonAndTrailingSpace} {itemmaster.Serial}"
            : "";
        // Both branches are needed: the anomaly branch assigns fixed colors directly, and only
        // resetColor restores the theme-based colors for an item without an anomaly that is bound
        // to the same cell later.
        if (itemmaster.Anomaly != 0)
        {
            SetAnomalyColors();
        }
        else
        {
            resetColor();
        }
        // The par level is read through ItemMasterWarehouseDataAccess on every binding change and
        // combined with the WAREHOUSE concept and the IMFPARLEVEL field caption.
        parLevelLabel.Text = $"{Core.Lang.Lexicon.GetConcept("WAREHOUSE")} {Lexicon.GetField("ITEMMASTER", "IMFPARLEVEL")}: {ItemMasterWarehouseDataAccess.GetItemMasterParLevel(itemmaster.IMasterId)}";
        // Maps the persistent labels and image to the card's slots; the SKU goes to Sku, the
        // expected/found label to Qty, and the description to Description.
        var cardDetail = new ItemCardDetail
        {
            ItemCardImage = ItemImage,
            Qty = expected,
            Sku = colOne,
            Description = colTwo,
            Lot = lotLabel,
            Expiration = expiryLabel,
            Serial = serialLabel,
            ParLevel = parLevelLabel,
        };
        // Any exception from AddChildren is caught and only its message is kept in a local, so a
        // failure while building the card does not propagate out of the binding change.
        try
        {
            grid.AddChildren(cardDetail);
        }
        catch (Exception ex)
        {
            var mes = ex.Message;
        }
    }

    /// <summary>
    /// Sets fixed anomaly colors on the card and on each label it shows, plus foundLabel. They are
    /// plain assignments rather than theme bindings, so they do not change when the light/dark
    /// theme switches.
    /// </summary>
    private void SetAnomalyColors()
    {
        grid.BackgroundColor = AppColors.CycleCountAnomaly;
        colOne.BackgroundColor = AppColors.CycleCountAnomaly;
        colOne.TextColor = AppColors.LabelTextDark;
        colTwo.BackgroundColor = AppColors.CycleCountAnomaly;
        colTwo.TextColor = AppColors.LabelTextDark;
        foundLabel.BackgroundColor = AppColors.CycleCountAnomaly;
        foundLabel.TextColor = AppColors.LabelTextDark;
        expected.BackgroundColor = AppColors.CycleCountAnomaly;
        expected.TextColor = AppColors.LabelTextDark;
        lotLabel.BackgroundColor = AppColors.CycleCountAnomaly;
        lotLabel.TextColor = AppColors.LabelTextDark;
        expiryLabel.BackgroundColor = AppColors.CycleCountAnomaly;
        expiryLabel.TextColor = AppColors.LabelTextDark;
        serialLabel.BackgroundColor = AppColors.CycleCountAnomaly;
        serialLabel.TextColor = AppColors.LabelTextDark;
        parLevelLabel.BackgroundColor = AppColors.CycleCountAnomaly;
        parLevelLabel.TextColor = AppColors.LabelTextDark;
    }

    /// <summary>
    /// Restores the light/dark theme colors on the card and the same labels SetAnomalyColors
    /// changes. The card uses GridCellBackgroundDark in dark mode while the labels use
    /// ListCellBackgroundEvenDark.
    /// </summary>
    private void resetColor()
    {
        grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
        colOne.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        colTwo.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        colTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        expected.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        expected.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        foundLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        foundLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        lotLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        lotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        expiryLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        expiryLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        serialLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        serialLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
        parLevelLabel.SetAppThemeColor(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.White);
        parLevelLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.ListCellBackgroundEvenDark);
    }

    /// <summary>
    /// Unsubscribes from the two CycleCountDetailPage messages whose names are the prefix plus the
    /// bound item's SKU. The strings must match the ones used when subscribing, and nothing is
    /// unsubscribed when the context is null.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        var itemmaster = (ItemMaster)BindingContext;
        if (itemmaster != null)
        {
            alreadySubscribed = false;
            MessagingCenter.Unsubscribe<CycleCountDetailPage>(this, "CycleDataShowCheckbox" + itemmaster.SKU);
            MessagingCenter.Unsubscribe<CycleCountDetailPage>(this, "CycleDataHideCheckbox" + itemmaster.SKU);
        }
    }
}
