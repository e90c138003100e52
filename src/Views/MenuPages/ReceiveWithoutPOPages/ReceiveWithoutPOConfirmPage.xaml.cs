/*
 * Builds the last step of the receive-without-PO carousel. It shows the receipt number and
 * supplier taken from ReceiveWithoutPOGeneralPage, a location row, the item list, and Previous and
 * Accept Delivery buttons. Previous moves the parent carousel back one position. Accept Delivery
 * saves a receipt header first, then checks every received line and serialized item and stamps
 * lines and serials with the new receipt id. Only after every check passes are the lines and
 * serials saved and the page popped. Orientation changes are written to the static ScreenMode and
 * broadcast through MessagingCenter.
 */
using Core.Lang;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Collections.Generic;
using Core.Elements;
using Core.Data;
using Microsoft.Maui.Graphics;
using System;

namespace Core;

public class ReceiveWithoutPOConfirmPage : ContentView
{

	#region Custom UI Controls

    string mAcceptDelivery;
    string mPrevious;
    string mSupplier;
    string mReceiptNo;
    string mLocation;
    string mOk;
    string mSaveItem;
    string mSaveItemMessage;
    public static DialogInputLabel SupplierLabel;
	public static DialogInputLabel ReceiptLabel;
	public static DialogInputLabel LocationLabel;
    public static DialogInputLabel Supplier;
	public static DialogInputLabel Receipt;
	public static DialogInputLabel Location;
	public static string ScreenMode = "ReceivePortrait";

    private ZenObservableCollection<ReceiveNoPOViewModel> ItemsModelList;
	public static DataList<ReceiveNoPOViewModel> ItemsList;

    #endregion

    #region Initialization Methods

    private StackLayout allContent;

	public ReceiveWithoutPOConfirmPage()
	{
		var h = new Views.SettingsToolBarMenu();
        InitLexicon();
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        // The Type parameter is ignored. The command assumes Parent is a ReceiveWithoutPOPage and
        // steps its carousel one slide back, for example from position 2 to 1.
        Command<Type> GoBackCommand = new Command<Type>((Type pageType) =>
        {
            var parent = (ReceiveWithoutPOPage)Parent;
            parent.carousel.Position -= 1;
        });

        var mBackButton = new EnhancedButton()
        {
            Text = mPrevious,
            BackgroundColor = AppColors.PickerLabelBackground,
            TextColor = AppColors.ButtonText,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 125,
            Command = GoBackCommand
        };

        ReceiptLabel =
        new DialogInputLabel(mReceiptNo + ":");
        ReceiptLabel.MinimumWidthRequest = 200;
        // These values are read from the general page's static controls when this page is
        // constructed. The general page must already hold a receipt control and a selected
        // supplier; otherwise the SupplierListData cast or SupplierName access fails here.
        Receipt =
        new DialogInputLabel(ReceiveWithoutPOGeneralPage.Receipt.Text);
        ReceiptLabel.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, AppColors.PageBackgroundDark);

        SupplierLabel =
        new DialogInputLabel(mSupplier + ":");
        Supplier =
        new DialogInputLabel(((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).SupplierName);

        SupplierLabel.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, AppColors.PageBackgroundDark);
        Supplier.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, AppColors.PageBackgroundDark);

        LocationLabel =
			new DialogInputLabel(mLocation);
        LocationLabel.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, AppColors.PageBackgroundDark);
        LocationLabel.MinimumWidthRequest = 200;

        Location.SetAppThemeColor(BackgroundColorProperty, this.BackgroundColor, AppColors.PageBackgroundDark);

        var mAcceptDeliveryButton = new EnhancedButton()
        {
            Text = mAcceptDelivery,
            BackgroundColor = AppColors.PickerLabelBackground,
            TextColor = AppColors.ButtonText,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.End,
            WidthRequest = 175
        };

        mAcceptDeliveryButton.Clicked += SaveReceivedItems;

        ItemsModelList = new ZenObservableCollection<ReceiveNoPOViewModel>();

        // The list is bound to the empty observable collection created above and uses the
        // ReceiveNoPODataList cell layout.
        ItemsList = new DataList<ReceiveNoPOViewModel>(ItemsModelList,DataListType.ReceiveNoPODataList);

        StackLayout he = new StackLayout()
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(5, 5, 5, 5),
            Children =
            {
                ReceiptLabel,
                Receipt
            }
        };

        he.SetAppThemeColor(StackLayout.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        StackLayout hd = new StackLayout()
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(5, 5, 5, 5),
            Children =
            {
                SupplierLabel,
                Supplier
            }
        };

        hd.SetAppThemeColor(StackLayout.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        StackLayout hl = new StackLayout()
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(5, 5, 5, 5),
            Children =
            {
                LocationLabel,
                Location
            }
        };

        hl.SetAppThemeColor(StackLayout.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        allContent = new StackLayout()
		{
			VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = DeviceInfo.Current.Platform == DevicePlatform.iOS ? new Thickness(10, 40, 10, 10) : new Thickness(10,10,10,10),
			Children =
			{
                he,
                hd,
                hl,
                ItemsList,
                new StackLayout()
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        mBackButton,
                        mAcceptDeliveryButton
                    }
                }
			}
		};

        allContent.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.PageBackgroundDark);

        Content = allContent;
    }

    private async void SaveReceivedItems(object sender, EventArgs e)
    { 
        // While the items page reports its popup as open, saving is refused with an alert and
        // nothing is written.
        if (ReceiveWithoutPOItemsPage.popupDisplayed)
        {
            await new ZenAlert(mSaveItem, mSaveItemMessage, mOk, "", true).DisplayZenAlert();
            return;
        }

        var supplier = (SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem;
        var receipt = new Receipt();
        // The delivery time is stored in UTC, not local time.
        receipt.datedelivered = DateTime.UtcNow;
        receipt.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
        receipt.supplierid = supplier.SupplierID;
        receipt.warehouseid = ReceiveWithoutPOGeneralPage.WarehouseId;
        receipt.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;

        // A null receipt text from the general page is stored as an empty string instead.
        if(receipt.ponumber == null)
        {
            receipt.ponumber = "";
        }

        List <ReceivedNoPoItem> rniList = new List<ReceivedNoPoItem>();
        List <ReceivedNoPoSerial> rnsList = new List<ReceivedNoPoSerial>();

        // The header is saved before any line is validated, so an abort below still leaves this
        // receipt saved with none of its lines or serials. The id is read back from the receipt
        // object after this call.
        PurchaseOrderDataAccess.SaveReceivedReceiptNoPo(receipt);
        int receiptId = receipt.receiptid;

        foreach (ReceivedNoPoItem rni in ReceiveWithoutPOGeneralPage.receivedItems)
        {
            // Thanks to the short-circuit, the item master is looked up only when the lot number
            // is empty. A line with an empty lot on a lot-tracked item (tracklot 1) stops the
            // whole save. A line with lot "A12" passes whatever the item's setting.
            if (string.IsNullOrEmpty(rni.lotnumber) && ItemMasterDataAccess.GetItemMasterById(rni.imasterid).tracklot == 1)
            {
                await new ZenAlert("Item Incomplete", "Item SKU " + ItemMasterDataAccess.GetItemMasterById(rni.imasterid).imastersku + " is missing required detail(s).", mOk, "", true).DisplayZenAlert();
                ((ReceiveWithoutPOPage)this.Parent).carousel.Position = 0;
                return;
            }
            else
            {
                // On items that are not lot-tracked, a null lot number becomes an empty string. A
                // missing expiry date becomes the fixed minimum-date text.
                if (ItemMasterDataAccess.GetItemMasterById(rni.imasterid).tracklot == 0 && rni.lotnumber == null)
                {
                    rni.lotnumber = "";
                }
                if (rni.expirydate==null)
                {
                    rni.expirydate = "0001-01-01 00:00:00";
                }
                rni.receiptid = receiptId;
                rniList.Add(rni);
            }
        }

        foreach(ReceiveNoPOViewModel item in ItemsList.Table.ItemsSource)
        {
            // Only the first item master matching the SKU is consulted.
            if (ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].serialized == 1)
            {
                // A serialized line needs at least as many serials as its quantity. With polqty 3
                // and two serials, the save stops here. Serial rows themselves are attached only
                // after every line passes.
                if(item.poserials.Count<item.polqty)
                {
                    await new ZenAlert("Item Incomplete", "Item SKU " + item.polvitemno + " is missing required detail(s).", mOk, "", true).DisplayZenAlert();
                    ((ReceiveWithoutPOPage)this.Parent.Parent).carousel.Position = 0;
                    return;
                }
            }
        }

        foreach (ReceivedNoPoSerial rns in ReceiveWithoutPOGeneralPage.receivedSerials)
        {
            rns.receiptid = receiptId;
            rnsList.Add(rns);
        }

        // Lines are saved only after both validation loops finish, and serials only after all
        // lines.
        foreach (var r in rniList)
        {
            if(r != null)
            {
                PurchaseOrderDataAccess.SaveReceivedNoPoItem(r);
            }

        }

        foreach (var r in rnsList)
        {
            if (r != null)
            {
                SerialDataAccess.SaveReceivedNoPoSerial(r);
            }

        }

        // Saving ends by popping this page off the navigation stack.
        NavBack(sender, e);
    }
    #endregion

	#region Navigation

	async void NavBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
    #endregion
    #region lexicon
    private void InitLexicon()
    {

        mAcceptDelivery = Core.TelriLia.ZenStrings.AcceptDelivery;
        mPrevious = TelriLia.ZenStrings.Previous;
        mSupplier = Lexicon.GetConcept("SUPPLIER");
        mReceiptNo = Lexicon.GetField("DELIVERY", "DFRECEIPTNO");
        mLocation = Core.TelriLia.ZenStrings.Location;
        mOk = Core.TelriLia.ZenStrings.Ok;
        mSaveItem= Core.TelriLia.ZenStrings.SaveItem;
        mSaveItemMessage= Core.TelriLia.ZenStrings.SaveItemMessage;

    }
    #endregion

    /// <summary>
    /// Width greater than height counts as landscape. A square size counts as portrait. The mode
    /// name is sent as the message name with this page as sender.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (width > height)
        {
            ScreenMode = "ReceiveLandscape";
        }
        else
            ScreenMode = "ReceivePortrait";
        MessagingCenter.Send(this, ScreenMode);
    }
}
