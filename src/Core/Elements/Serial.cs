/*
 * Builds dialogs for scanning serial numbers while receiving stock. A base grid stacks a scan bar,
 * a heading, a result label, a list of scanned serials and a close button, and runs AddSerial
 * whenever the scan entry loses focus. Two subclasses work on an observable list of serial
 * containers that the caller passes in, and cap it at the delivered quantity converted to base
 * units. They reject serials already in the list and serials the data layer already holds for the
 * item. Every UI change goes through MainThread.BeginInvokeOnMainThread, so inserts, removals and
 * label text are applied on the main thread.
 */
using Core.Data;
using Core.Helpers;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using CommunityToolkit.Mvvm.Messaging;
using Core.TelriLia;
using System.Runtime.CompilerServices;

namespace Core.Elements
{
    /// <summary>
    /// Grid shared by the serial dialogs; subclasses decide how a scan is validated and stored by
    /// overriding AddSerial and RemoveSerial.
    /// </summary>
    public abstract class SerialLayout : Grid
    {
        protected ZenSearchBar SerialScan;
        protected Label ResultLabel;
        protected DialogButton _CloseButton;
        protected ListView SerialListView;
        protected abstract void AddSerial();
        protected abstract void RemoveSerial(string serialNo);

        /// <summary>
        /// Localized texts filled by InitLexicon; the constructor reads them while it builds
        /// controls, so they must be set first.
        /// </summary>
        protected string mClose;
        protected string mCancel;
        protected string mScanSerial;
        protected string mScannedSerial;
        protected string mLimitReached;
        protected string mAlreadyScanned;
        protected string mResults;
        protected string mSerialNumber;
        protected string mSerialNotFound;
        protected string mFailedToScan;

        /// <summary>
        /// Fixed at 520 by 440 and exposed only through static getters.
        /// </summary>
        private static double _DefaultWidth = 520;
        public static double DefaultWidth
        {
            get { return _DefaultWidth; }
        }
        private static double _DefaultHeight = 440;
        public static double DefaultHeight
        {
            get { return _DefaultHeight; }
        }

        /// <summary>
        /// Exposed so the hosting dialog can attach its own handling; the layout wires no click
        /// handler to it.
        /// </summary>
        public DialogButton CloseButton
        {
            get { return _CloseButton; }
        }

        public SerialLayout()
        {
            // Must run before any control is created, or placeholders, labels and the button text
            // would be built from null strings.
            InitLexicon();
            // Five rows of 50, 50, 50, 400 and 50: scan bar, heading, result text, serial list and
            // close button, in the order of the Add calls below.
            RowDefinitions = new RowDefinitionCollection() {
                            new RowDefinition { Height = 50 },
                            new RowDefinition { Height = 50 },
                            new RowDefinition { Height = 50 },
                            new RowDefinition { Height = 400 },
                            new RowDefinition { Height = 50 }
                       };
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.DialogFrameBackground, AppColors.ListCellBackgroundEvenDark);
            VerticalOptions = LayoutOptions.Fill;
            HorizontalOptions = LayoutOptions.Fill;
            Padding = new Thickness(5, 5, 5, 5); //(Left, Top, Right, Bottom);

            SerialScan = new ZenSearchBar(mScanSerial, true);
            SerialScan.Entry.Placeholder = mScanSerial;
            // Any loss of focus tries to add the current text, and AddSerial refocuses the entry
            // afterwards. Exceptions are caught and dropped, so a failed lookup leaves the dialog
            // open with no message.
            SerialScan.Entry.Unfocused += async (object? sender, FocusEventArgs e) =>
            {
                try
                {
                    AddSerial();
                }
                catch (Exception ex)
                { }
            };

            DialogInputLabel SerialScanInput = new DialogInputLabel(mScanSerial);
            SerialScanInput.SetAppThemeColor(BackgroundColorProperty, AppColors.DialogFrameBackground, AppColors.ListCellBackgroundEvenDark);
            List<View> AddSerialRow = new List<View> { SerialScanInput, SerialScan };
            Label ScannedLabel = new Label
            {
                Text = mScannedSerial,
            };
            ScannedLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            ResultLabel = new Label();
            ResultLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            SerialListView = new ListView();
            SerialListView.SetAppThemeColor(BackgroundColorProperty, AppColors.DialogFrameBackground, AppColors.ListCellBackgroundEvenDark);

            // Themed as a cancel button and labelled with the close text.
            _CloseButton = new DialogButton(mClose);
            _CloseButton.TextColor = AppColors.ButtonText;
            _CloseButton.BackgroundColor = AppColors.CancelButtonBackground;


            // All children sit in column 0, one per row, matching the row definitions above.
            Add(SerialScan, 0, 0);
            Add(ScannedLabel, 0, 1);
            Add(ResultLabel, 0, 2);
            Add(SerialListView, 0, 3);
            Add(_CloseButton, 0, 4);
        }

        /// <summary>
        /// Several messages embed the lexicon label of the ITEMMASTER IMFSERIALNO field. Only the
        /// placeholder text passes the extra true argument to GetField.
        /// </summary>
        private void InitLexicon()
        {
            mClose = ZenStrings.Close;
            mCancel = ZenStrings.Cancel;
            mScanSerial = string.Format(ZenStrings.ScanSerial, Lang.Lexicon.GetField("ITEMMASTER", "IMFSERIALNO", true));
            mScannedSerial = string.Format(ZenStrings.ScannedSerial, Lang.Lexicon.GetField("ITEMMASTER", "IMFSERIALNO"));
            mLimitReached = ZenStrings.LimitReached;
            mAlreadyScanned = string.Format(ZenStrings.SerialAlreadyScanned, Lang.Lexicon.GetField("ITEMMASTER", "IMFSERIALNO"));
            mSerialNotFound = string.Format(ZenStrings.SerialNotFound, Lang.Lexicon.GetField("ITEMMASTER", "IMFSERIALNO"));
            mResults = ZenStrings.SerialResult;
            mSerialNumber = Lang.Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            mFailedToScan = ZenStrings.FailedToScan;
        }
    }

    /// <summary>
    /// Receives serials against a purchase order line or a transfer order line. The constructor
    /// used decides which reference is set, and with it whether the item-master serial check
    /// applies.
    /// </summary>
    public class ReceivePOSerialLayout : SerialLayout
    {
        /// <summary>
        /// Only one of these is set, by whichever constructor runs; SerialItem being non-null marks
        /// the purchase order case.
        /// </summary>
        PurchaseOrderLine? SerialItem;
        TransferOrderItemReceive? SerialItemToi;
        /// <summary>
        /// Delivered quantity in base units; AddSerial stops accepting serials once the list count
        /// equals it.
        /// </summary>
        double DeliveredQuantity = 0;
        int itemmasterid = 0;
        string uom = null;


        /// <summary>
        /// The caller's list, shown directly by the ListView; additions and removals here are seen
        /// by the caller.
        /// </summary>
        public ObservableList<SerialViewModelContainer> Serials;

        public ReceivePOSerialLayout(PurchaseOrderLine item, Double delivered, ObservableList<SerialViewModelContainer> serials)
        {
            Serials = serials;
            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
            SerialItem = item;
            itemmasterid = SerialItem.polimasterid;
            uom = SerialItem.poluom;
            // Converts to base units, e.g. 2 delivered in a UOM whose multiplier is 12 allows 24
            // serials.
            DeliveredQuantity = delivered * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(itemmasterid, uom);
            UpdateCount();
        }
        public ReceivePOSerialLayout(TransferOrderItemReceive item, Double delivered, ObservableList<SerialViewModelContainer> serials)
        {
            Serials = serials;
            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
            SerialItemToi = item;
            itemmasterid = SerialItemToi.ItemId;
            uom = SerialItemToi.UOM;
            DeliveredQuantity = delivered * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(itemmasterid, uom);
            UpdateCount();
        }

        /// <summary>
        /// Reads and upper-cases the entry text, clears the entry, then accepts the serial only if
        /// it passes the list check and the data-layer checks.
        /// </summary>
        protected override void AddSerial()
        {
            if (!string.IsNullOrEmpty(SerialScan.Entry.Text))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    SerialScan.Entry.Text = SerialScan.Entry.Text.Trim();
                });
            }
            string serialNo = SerialScan.Entry.Text.ToUpper();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SerialScan.Entry.Text = "";
            });

            // Blank input or a full list returns at once, with no message and without refocusing
            // the entry.
            if (string.IsNullOrEmpty(serialNo) || (Serials.Count == DeliveredQuantity))
            {
                return;
            }

            bool alreadyScanned = false;

            // Exact, case-sensitive comparison; entries added by this method are always
            // upper-cased, so the upper-cased input matches them.
            foreach (var serialdetail in Serials)
            {
                if (serialdetail.SVM.SerialNumber == serialNo)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    });
                    alreadyScanned = true;
                    break;
                }
            }
            if (!alreadyScanned)
            {
                // A received serial for this item is always rejected. A serial that merely exists
                // for the item is rejected only for purchase order lines, so transfer order
                // receipts accept it.
                if (SerialDataAccess.GetReceivedSerialForItemMaster(serialNo, itemmasterid) != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ResultLabel.Text = mAlreadyScanned;
                        });
                }
                else if ((SerialDataAccess.GetSerialForItemMaster(serialNo, itemmasterid) != null) && (SerialItem != null))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ResultLabel.Text = mAlreadyScanned;
                        });
                }
                else
                {
                    // Each entry carries a command that removes it by serial number. It is
                    // inserted at index 0 so the latest scan shows first.
                    SerialViewModel serialModel = new SerialViewModel(serialNo, new Command<string>(s => RemoveSerial(s)));
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        this.Serials.Insert(0, new SerialViewModelContainer(serialNo, serialModel));
                    });
                    UpdateCount();
                }
            }

            // Returns focus so the next scan lands in the entry; leaving it again triggers the
            // next AddSerial.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SerialScan.Entry.Focus();
            });
        }

        /// <summary>
        /// Removes the first entry with a matching serial number; the count refreshes only if
        /// Remove reports success.
        /// </summary>
        protected override void RemoveSerial(string serialNo)
        {
            SerialViewModelContainer? svmctoremove = null;
            foreach (var serialdetail in Serials)
            {
                if (serialdetail.SVM.SerialNumber == serialNo)
                {
                    svmctoremove = serialdetail;
                    break;
                }
            }
            if (svmctoremove != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                      {
                          if (Serials.Remove(svmctoremove))
                          {
                              UpdateCount();
                          }
                      });
            }
        }

        /// <summary>
        /// Formats the result text with the field label, the current count and the cap, e.g. 3 of
        /// 24. Only when the count equals the cap is the limit-reached text appended.
        /// </summary>
        private void UpdateCount()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ResultLabel.Text = string.Format(mResults, mSerialNumber, Serials.Count, DeliveredQuantity);
                if (Serials.Count == DeliveredQuantity)
                {
                    ResultLabel.Text = ResultLabel.Text + " " + mLimitReached;
                }
            });
        }
    }

    /// <summary>
    /// Receives serials for an item given by its item master id and a UOM name, with no order line
    /// involved.
    /// </summary>
    public class ReceiveNoPOSerialLayout : SerialLayout
    {
        ItemMaster? ItemMaster;
        /// <summary>
        /// Only imasterid is set on this record here; the lookups in AddSerial read it.
        /// </summary>
        ReceivedSerial ReceivedSerial;
        double DeliveredQuantity = 0;


        public ObservableList<SerialViewModelContainer> Serials;

        public ReceiveNoPOSerialLayout(int imasterid, Double delivered, ObservableList<SerialViewModelContainer> serials, string uomName)
        {
            Serials = serials;
            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
            ItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);
            // The same base-unit conversion as the order layout, using the UOM name passed in.
            DeliveredQuantity = delivered * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(imasterid, uomName);
            ReceivedSerial = new ReceivedSerial();
            ReceivedSerial.imasterid = imasterid;
            UpdateCount();

            // Subscribes through the weak messenger. Any "updateSerials" message recomputes the
            // result text, letting other code refresh the count after it changes Serials.
            WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r1, m1) =>
            {
                var m = m1.Value;
                if (m.Message == "updateSerials")
                {
                    UpdateCount();
                }
            });
        }

        protected override void AddSerial()
        {
            if (!string.IsNullOrEmpty(SerialScan.Entry.Text))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    SerialScan.Entry.Text = SerialScan.Entry.Text.Trim();
                });
            }
            string serialNo = SerialScan.Entry.Text.ToUpper();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SerialScan.Entry.Text = "";
            });

            // Blank input or a full list ends the scan silently, as in the order layout.
            if (string.IsNullOrEmpty(serialNo) || (Serials.Count == DeliveredQuantity))
            {
                return;
            }

            bool alreadyScanned = false;

            foreach (var serialdetail in Serials)
            {
                if (serialdetail.SVM.SerialNumber == serialNo)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    });
                    alreadyScanned = true;
                    break;
                }
            }
            if (!alreadyScanned)
            {
                // Both data-layer checks always apply here; a serial known for the item in either
                // form is reported as already scanned.
                if (SerialDataAccess.GetReceivedSerialForItemMaster(serialNo, ReceivedSerial.imasterid) != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    });
                }
                else if (SerialDataAccess.GetSerialForItemMaster(serialNo, ReceivedSerial.imasterid) != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ResultLabel.Text = mAlreadyScanned;
                    });
                }
                else
                {
                    // New entries go to the top, each with its own remove command.
                    SerialViewModel serialModel = new SerialViewModel(serialNo, new Command<string>(s => RemoveSerial(s)));
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        this.Serials.Insert(0, new SerialViewModelContainer(serialNo, serialModel));
                    });
                    UpdateCount();
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                SerialScan.Entry.Focus();
            });
        }

        /// <summary>
        /// Same lookup as the order layout: first match by serial number, removed on the main
        /// thread, count refreshed only on success.
        /// </summary>
        protected override void RemoveSerial(string serialNo)
        {
            SerialViewModelContainer? svmctoremove = null;
            foreach (var serialdetail in Serials)
            {
                if (serialdetail.SVM.SerialNumber == serialNo)
                {
                    svmctoremove = serialdetail;
                    break;
                }
            }
            if (svmctoremove != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (Serials.Remove(svmctoremove))
                    {
                        UpdateCount();
                    }
                });
            }
        }

        /// <summary>
        /// Same result text as the order layout, with the limit text appended at equality.
        /// </summary>
        private void UpdateCount()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ResultLabel.Text = string.Format(mResults, mSerialNumber, Serials.Count, DeliveredQuantity);
                if (Serials.Count == DeliveredQuantity)
                {
                    ResultLabel.Text = ResultLabel.Text + " " + mLimitReached;
                }
            });
        }
    }

    /// <summary>
    /// CollectionView that takes the page theme background and the selection mode given at
    /// construction.
    /// </summary>
    public class SwipeCollectionView : CollectionView
    {
        public SwipeCollectionView(SelectionMode selectionMode)
        {
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            SelectionMode = selectionMode;
        }
    }
}
