/*
 * Builds the confirm step for receiving goods without a purchase order: a header with the receipt
 * number, a list of received item rows and an accept button, all bound through a
 * ReceiveWOPOCarouselObject's Model. Pressing the button closes the page if the list is empty, and
 * shows an alert if any row reports missing detail. Otherwise it stamps and saves the receipt,
 * then saves each item and, for serialized items, their serials. It then runs inventory processing
 * and a forced sync, and pops the page whether or not the sync succeeds.
 */
using Core.Data;
using Core.Elements;
using Core.Views;
using Core.Views.Elements;
using System.Globalization;

namespace Core.Templates.ReceiveWOPO
{
    public class ConfirmTemplate : ZenGrid
    {
        ZenGrid receiptGrid;
        ListView itemList;
        EnhancedButton confirmDelivery;
        ZenGridLabel receiptLabel;
        ZenGridLabel receiptValue;

        public ConfirmTemplate() : base(true)
        {
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;
            Padding = 10;
            RowSpacing = 10;

            // Three rows: a fixed 50-unit header, a list that takes the remaining height, and a
            // fixed 50-unit button row.
            AddRow(50, GridUnitType.Absolute);
            AddRow(1, GridUnitType.Star);
            AddRow(50, GridUnitType.Absolute);

            // Setup must run before the Add calls below, because it creates the child views they
            // place; until then those fields are null.
            Setup();

            this.Add(receiptGrid, 0, 0);
            this.Add(itemList, 0, 1);
            this.Add(confirmDelivery, 0, 2);
        }

        void Setup()
        {
            // SetupLabels must come before SetupGrids, because the receipt grid adds both labels
            // as it is built.
            SetupLabels();
            SetupGrids();
            SetupListView();
            SetupConfirmButton();
        }

        void SetupLabels()
        {
            receiptLabel = new ZenGridLabel
            {
                Text = TelriLia.ZenStrings.ReceiptNo,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 20
            };
            receiptValue = new ZenGridLabel()
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 20
            };

            // The path is resolved against the inherited binding context, so the value shows text
            // only when that context exposes Model.Receipt.ponumber.
            receiptValue.SetBinding(Label.TextProperty, "Model.Receipt.ponumber");
        }

        void SetupGrids()
        {
            receiptGrid = new ZenGrid(true);

            // With 0.5 and 1 star, the label column gets one third of the width and the value
            // column two thirds.
            receiptGrid.AddColumn(.5, GridUnitType.Star);
            receiptGrid.AddColumn(1, GridUnitType.Star);

            receiptGrid.Add(receiptLabel, 0, 0);
            receiptGrid.Add(receiptValue, 1, 0);
        }

        void SetupListView()
        {
            itemList = new ListView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(typeof(ReceiveNoPODataListCell))
            };
            itemList.SetBinding(ListView.ItemsSourceProperty, "Model.ItemListView");
            itemList.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            itemList.RowHeight = 150;
        }

        async void SetupConfirmButton()
        {
            confirmDelivery = new EnhancedButton()
            {
                Text = TelriLia.ZenStrings.AcceptDelivery,
                BackgroundColor = AppColors.SaveButtonBackground,
                TextColor = AppColors.ButtonText
            };
            confirmDelivery.Clicked += ConfirmDelivery_Clicked;
        }

        private async void ConfirmDelivery_Clicked(object sender, EventArgs e)
        {
            // The cast assumes the binding context is a ReceiveWOPOCarouselObject; any other
            // context throws here.
            ReceiveWOPOModel _Model = ((ReceiveWOPOCarouselObject)BindingContext).Model;

            // With no rows there is nothing to save, so the page simply closes.
            if(_Model.ItemListView.Count <= 0)
            {
                MainThread.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
                return;
            }

            bool missingDetail = false;

            // One row flagged DetailMissing is enough to block the whole save, so the loop stops
            // at the first one.
            foreach(ReceiveNoPOViewModel receiveNoPOViewModel in _Model.ItemListView)
            {
                if(receiveNoPOViewModel.DetailMissing)
                {
                    missingDetail = true;
                    break;
                }
            }

            if(missingDetail)
            {
                ZenAlert zenAlert = new ZenAlert(TelriLia.ZenStrings.MissingRequiredDataHeader, TelriLia.ZenStrings.MissingRequiredDataBody, TelriLia.ZenStrings.Ok, "", true, false);
                await zenAlert.DisplayZenAlert();
            }
            else
            {
                //Save the received data
                _Model.Receipt.datedelivered = DateTime.UtcNow;
                // Location, Supplier and the logged-in user are all dereferenced here, so each
                // must be set before confirming.
                _Model.Receipt.invlocationid = _Model.Location.ilid;
                _Model.Receipt.supplierid = _Model.Supplier.supplierid;
                _Model.Receipt.warehouseid = App.LoggedInUser.whid;

                PurchaseOrderDataAccess.SaveReceivedReceiptNoPo(_Model.Receipt);

                // This is read after the receipt save, so each item gets whatever id the receipt
                // holds at that point.
                int receiptid = _Model.Receipt.receiptid;

                foreach (ReceivedNoPoItem item in _Model.ReceiveNoPoItems)
                {
                    item.ponumber = _Model.Receipt.ponumber;
                    item.receiptid = receiptid;

                    ItemMaster im = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
                    // Non-perishable items get the minimum date text. Perishable items have their
                    // month/day/year entry rewritten as year-month-day with a midnight time, and
                    // ParseExact throws if the entry is not in that form.
                    if(im.perishable != 1)
                    {
                        item.expirydate = "0001-01-01 00:00:00";
                    }
                    else
                    {
                        DateTime expdate = DateTime.ParseExact(item.expirydate, "MM/dd/yyyy", CultureInfo.CurrentCulture);
                        item.expirydate = expdate.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    // Lot numbers are cleared unless the item master tracks lots.
                    if(im.tracklot != 1)
                    {
                        item.lotnumber = "";
                    }

                    // The item is saved before its serials, so the receiveditemid copied onto each
                    // serial below is read after this save.
                    PurchaseOrderDataAccess.SaveReceivedNoPoItem(item);

                    if (im.serialized == 1)
                    {
                        // Serials are matched by view model id rather than item master id, so two
                        // rows of the same item keep separate serials.
                        List<ReceivedNoPoSerial> _Serials = _Model.ReceiveNoPoSerials.FindAll(s => s.tiedToViewModelId == item.ViewModelId);
                        foreach (ReceivedNoPoSerial s in _Serials)
                        {
                            s.ponumber = _Model.Receipt.ponumber;
                            s.invlocationid = item.invlocationid;
                            s.receiptid = item.receiptid;
                            s.receiveditemid = item.receiveditemid;
                            SerialDataAccess.SaveReceivedNoPoSerial(s);
                        }
                    }
                }

                try
                {
                    // Exceptions from both sync calls are caught, so the page still closes.
                    // ConfigureAwait(false) may resume off the UI thread, which is why navigation
                    // is dispatched to the main thread.
                    await SyncManager.ProcessInventoryData(false).ConfigureAwait(false);
                    await SyncManager.ForceSync(false, true);
                }
                catch (OfflineException)
                {

                }
                catch (Exception)
                {

                }

                MainThread.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
            }
        }
    }
}
