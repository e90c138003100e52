/*
 * Collects scanned serial numbers for an inventory move, up to a given quantity, into a collection
 * the caller supplies and keeps. Each scan is trimmed and uppercased. It is then checked against
 * the limit, against serials already collected and against the available serials, and finally
 * inserted at the top of the list. Each collected entry carries a command that calls RemoveSerial,
 * and both adding and removing refresh the count label.
 */
using Core.Data;
using Core.Elements;
using Serial = AlroRel.Models.Serial;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Views.Elements;

public class MoveInventorySerialLayout : SerialLayout
{
    private double quantity;
    List<Serial> AvailableSerials;
    public ZenSearchBar SearchBar
    {
        get { return SerialScan; }
    }

    /// <summary>
    /// Shared with the caller and bound as the list's item source, so adds and removes made here
    /// show in both places.
    /// </summary>
    ZenObservableCollection<SerialViewModelContainer> Serials;
    public MoveInventorySerialLayout(List<Serial> availableSerials, double qty, ZenObservableCollection<SerialViewModelContainer> serials)
    {
        Serials = serials;
        AvailableSerials = availableSerials;
        SerialListView.ItemsSource = Serials;
        SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));
        quantity = qty;
        // Shows the starting count at once, so a prefilled collection is reflected before any
        // scan.
        UpdateCount();
    }

    protected override void AddSerial()
    {
        if (!string.IsNullOrEmpty(SerialScan.Text))
        {
            SerialScan.Text = SerialScan.Text.Trim();
        }
        string serialNo = SerialScan.Text?.ToUpper();
        SerialScan.Text = "";

        // Empty input or a full collection returns here without touching the label or refocusing.
        // Because quantity is a double, a quantity of 2.5 never equals Count, and no limit
        // applies.
        if (string.IsNullOrEmpty(serialNo) || Serials.Count == quantity)
        {
            return;
        }
        bool isFound = false;
        foreach (SerialViewModelContainer svmc in Serials)
        {
            if (svmc.SVM.SerialNumber == serialNo)
            {
                ResultLabel.Text = mAlreadyScanned;
                isFound = true;
                break;
            }
        }
        if (!isFound)
        {
            // The lookup is exact and case-sensitive, so only available serials stored in
            // uppercase can match the uppercased input.
            if (AvailableSerials.FirstOrDefault(Serial => Serial.serialno == serialNo) == null)
            {
                ResultLabel.Text = mSerialNotFound;
            }
            else
            {
                SerialViewModel serialViewModel = new SerialViewModel(serialNo, new Command<string>(s => RemoveSerial(s)));
                // Inserting at index 0 puts the newest scan at the top of the list.
                Serials.Insert(0, new SerialViewModelContainer(serialNo, serialViewModel));
                UpdateCount();
            }
        }
        SerialScan.Entry.Focus();
    }

    protected override void RemoveSerial(string serialNo)
    {
        SerialViewModelContainer removeSerial = null;
        foreach (SerialViewModelContainer svmc in Serials)
        {
            if (svmc.SVM.SerialNumber == serialNo)
            {
                removeSerial = svmc;
                break;
            }
        }
        if(removeSerial != null)
        {
            // The label is refreshed only when an entry was actually removed; an unknown serial
            // changes nothing.
            if (Serials.Remove(removeSerial))
            {
                UpdateCount();
            }
        }
    }

    void UpdateCount()
    {
        // Example: with 3 of a quantity of 3 collected, the formatted count is followed by the
        // limit-reached text.
        ResultLabel.Text = string.Format(mResults, mSerialNumber, Serials.Count, quantity);
        if (Serials.Count == quantity)
        {
            ResultLabel.Text += " " + mLimitReached;
        }
    }

    public async Task RemoveSearchFocus()
    {
        // Runs the unfocus on the UI thread, so callers on background threads can use it.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            SerialScan.Unfocus();
        });
    }
}
