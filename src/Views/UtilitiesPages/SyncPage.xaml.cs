/*
 * Runs an upload-then-download sync from one button and reports progress in five labels. A click
 * checks connectivity, resets the labels to waiting, hides the four download labels and starts the
 * inventory upload. SyncMessager messages drive the rest: names ending in 1 report success and
 * names ending in 0 report failure with an ignored error string. Only the upload-success message
 * reveals the download labels and calls Download, so downloading never starts after a failed
 * upload. Subscriptions are made once in the constructor and removed in OnDisappearing. After the
 * page disappears, this instance no longer receives progress updates.
 */
using Core.Elements;
using Core.Rest;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using System;
using System.Threading.Tasks;

namespace Core;

public class SyncPage : ContentPage
{
	EnhancedButton SyncButton;
	Label Process;
	Label Ref;
	Label Core;
	Label Inv;
	Label All;

	public SyncPage()
	{
		SyncButton = new EnhancedButton();
		SyncButton.Text = "Click to Sync!";
		SyncButton.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("3D3D3D");
		SyncButton.TextColor = Microsoft.Maui.Graphics.Color.FromArgb("F3F3F3");
		SyncButton.Clicked += StartSync;
		Process = new Label();
		Ref = new Label();
		Core = new Label();
		Inv = new Label();
		All = new Label();

		Content = new StackLayout()
		{
			Children = 
			{
				SyncButton,
				Process,
				Ref,
				Core,
				Inv,
				All
			}
		};

		// Messages may arrive off the UI thread, so every handler marshals its label changes onto
		// the main thread.
		MessagingCenter.Subscribe<SyncMessager>(this, "processinventory1", (SyncMessager sender) =>
		{
			MainThread.BeginInvokeOnMainThread(() => 
			{
				Process.Text = "Upload Done";
				Ref.IsVisible = true;
				Core.IsVisible = true;
				Inv.IsVisible = true;
				All.IsVisible = true;
				Download();
			});
		});

		MessagingCenter.Subscribe<SyncMessager>(this, "downloadreference1", (SyncMessager sender) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Ref.Text = "Reference Done";
			});
		});

		MessagingCenter.Subscribe<SyncMessager>(this, "downloadcore1", (SyncMessager sender) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Core.Text = "Core Done";
			});
		});

		MessagingCenter.Subscribe<SyncMessager>(this, "downloadinventory1", (SyncMessager sender) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Inv.Text = "InventoryDone";
			});
		});

		MessagingCenter.Subscribe<SyncMessager>(this, "downloaddatabases1", (SyncMessager sender) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				All.Text = "All Done";
			});
		});

		MessagingCenter.Subscribe<SyncMessager, string>(this, "processinventory0", (SyncMessager sender, string error) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Process.Text = "Upload Failed";
			});
		});

		MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadreference0", (SyncMessager sender, string error) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Ref.Text = "Reference Failed";
			});
		});

		MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadcore0", (SyncMessager sender, string error) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Core.Text = "Core Failed";
			});
		});

		MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadinventory0", (SyncMessager sender, string error) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Inv.Text = "Inventory Failed";
			});
		});

		MessagingCenter.Subscribe<SyncMessager, string>(this, "downloaddatabases0", (SyncMessager sender, string error) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				All.Text = "All Failed";
			});
		});
	}

	private async void StartSync(object sender, EventArgs e)
	{ 
		// Only full internet access lets the sync start. Any other NetworkAccess value shows the
		// alert and returns.
		if(Connectivity.NetworkAccess != NetworkAccess.Internet)
		{
			await DisplayAlert("No Connection", "Please sync when you have a network connection", "Ok");
			return;
		}

		Process.Text = "Upload Waiting";
		Ref.Text = "Reference Waiting";
		// The download labels stay hidden until the upload-success message makes them visible
		// again.
		Ref.IsVisible = false;
		Core.Text = "Core Waiting";
		Core.IsVisible = false;
		Inv.Text = "Inventory Waiting";
		Inv.IsVisible = false;
		All.Text = "All Waiting";
		All.IsVisible = false;

        await ProcessInv();
    }

    private async Task ProcessInv()
    {
		// This call only starts the upload. Further progress comes back through the
		// MessagingCenter handlers, not through this method's result.
		await SyncManager.ProcessInventoryData(false).ConfigureAwait(false);
    }

    private async void Download()
    {
        ZenDatabases zdbs = await SyncManager.GetZenDatabasesAsync(false);
	    // The database download runs on a thread-pool thread. Offline tables are saved only after
	    // it completes.
	    await Task.Run(async () => { await SyncManager.DownloadDatabases(zdbs,false); });
        // SAVE Offline tables
        await OfflineManager.SaveOfflineTableData(false);
    }

    protected override void OnDisappearing()
	{
        // Each Unsubscribe must use the same message name and type arguments as its Subscribe. The
        // failure messages carry a string argument, so they need the two-argument form.
        MessagingCenter.Unsubscribe<SyncMessager>(this, "processinventory1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadreference1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadcore1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadinventory1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloaddatabases1");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "processinventory0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadreference0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadcore0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadinventory0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloaddatabases0");
	}
}
