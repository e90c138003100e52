/*
 * Collects scanned serial numbers for a pick, up to the pick quantity. AddSerial upper-cases the
 * scan and rejects it when the list is full or already holds it. It is also rejected when the
 * available-serial list lacks it, or when customer-order or transfer-order pick data already
 * records it; otherwise it goes to the top of the list. Each added row carries a command that
 * calls RemoveSerial. UI and list changes are posted to the main thread, and UpdateCount rewrites
 * the result text after each change.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Data;
using Core.Rest;
using Microsoft.Maui.Controls;
namespace Core.Elements;

public class PickSerialLayout : SerialLayout
{
    private double PickQuantity;
    private List<Serial> AvailableSerials;

    public ObservableList<SerialViewModelContainer> Serials;


    public PickSerialLayout(List<Serial> availableSerials, double pickQty, ObservableList<SerialViewModelContainer> serials) : base()
    {
        Serials = serials;
        AvailableSerials = availableSerials;
        SerialListView.ItemsSource = Serials;
        SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
        PickQuantity = pickQty;

        // Shows the starting count, which includes any serials already in the list passed in.
        UpdateCount();
    }

    protected override void AddSerial()
    {
        if (!string.IsNullOrEmpty(SerialScan.Text))
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SerialScan.Text = SerialScan.Text.Trim();
            });
        }

        string serialNo = SerialScan.Text.ToUpper();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            SerialScan.Text = "";
        });

        // Empty input or a full list (e.g. 3 of pick quantity 3) ends here with no message and
        // without refocusing the scan field.
        if (string.IsNullOrEmpty(serialNo) || Serials.Count == PickQuantity)
        {
            return;
        }

        bool serialFound = false;
        foreach (SerialViewModelContainer container in Serials)
        {
            if (container.SVM.SerialNumber == serialNo)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ResultLabel.Text = mAlreadyScanned;
                });
                serialFound = true;
                break;
            }
        }

        if (!serialFound)
        {
            // make sure it's in the master list first
            Serial? avail = AvailableSerials.FirstOrDefault(Serial => Serial.SerialNumber == serialNo);
            // The match is exact on the upper-cased scan, so available serials must be stored in
            // upper case to be found.
            if (avail == null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ResultLabel.Text = mSerialNotFound;
                });
            }
            else if (CustomerOrderPickDataAccess.IsSerialScanned(serialNo))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ResultLabel.Text = mAlreadyScanned;
                });
            }
            else if (TransferOrderPickDataAccess.IsSerialScanned(serialNo))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ResultLabel.Text = mAlreadyScanned;
                });
            }
            else
            {
                // The row's remove command passes its serial number back to RemoveSerial.
                SerialViewModel serialModel = new SerialViewModel(serialNo, new Command<string>((s) => { RemoveSerial(s); }));
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Serials.Insert(0, new SerialViewModelContainer(serialNo, serialModel));
                });
                // Queued after the insert, so the count text includes the new serial.
                UpdateCount();
            }
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            SerialScan.Entry.Focus();
        });
    }

    protected override void RemoveSerial(string serialNo)
    {
        SerialViewModelContainer? svmctoremove = null;
        // Only the first container with a matching serial is removed; an unknown serial does
        // nothing.
        foreach (SerialViewModelContainer SVMC in Serials)
        {
            if (SVMC.SVM.SerialNumber == serialNo)
            {
                svmctoremove = SVMC;
                break;
            }
        }

        if (svmctoremove != null)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (Serials.Remove(svmctoremove))
                {
                    // The count is refreshed only when the removal actually happened.
                    UpdateCount();
                }
            });
        }
    }

    private void UpdateCount()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ResultLabel.Text = string.Format(mResults, mSerialNumber, Serials.Count, this.PickQuantity);
            // When the count equals the pick quantity (e.g. 3 of 3), the limit message is
            // appended.
            if (Serials.Count == PickQuantity)
            {
                ResultLabel.Text += " " + mLimitReached;
            }
        });
    }
}
