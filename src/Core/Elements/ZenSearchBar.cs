/*
 * Builds a search bar as a grid with a 50-unit icon button column and a star-sized entry. When the
 * caller asks for it and settings allow, a third column holds a tappable barcode image. Tapping
 * that image runs Scan, which checks camera permission, shows a scanner in a modal popup and
 * writes the first detected barcode into the entry. Text passes through to the entry, and pressing
 * return unfocuses the entry through the dispatcher.
 */
using Core.TelriLia;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Core.Elements;

public class ZenSearchBar : Grid
{
    ZenSearchEntry entry;
    Image barcode;

    public ZenSearchEntry Entry { get => entry; set => entry = value; }
    public Image Barcode { get => barcode; set => barcode = value; }

    public string Text { get { return entry.Text; } set { entry.Text = value; } }
    public ZenSearchBar(string placeHolder, bool includeBarcode)
    {
        HorizontalOptions = LayoutOptions.Fill;
        ColumnDefinitions = new ColumnDefinitionCollection{
            new ColumnDefinition {Width = new GridLength(50)},
            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
        };
        RowDefinitions = new RowDefinitionCollection {
            new RowDefinition{Height = new GridLength(50)}
        };
        Margin = new Thickness(0);

        entry = new ZenSearchEntry(ClearButtonVisibility.WhileEditing, ReturnType.Done)
        {
            Placeholder = placeHolder,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            HeightRequest = 50
        };

        // The text and the placeholder both use black in the light theme and white in the dark
        // theme, so they share one color.
        entry.SetAppThemeColor(Microsoft.Maui.Controls.Entry.TextColorProperty, Colors.Black, Colors.White);
        entry.SetAppThemeColor(Microsoft.Maui.Controls.Entry.PlaceholderColorProperty, Colors.Black, Colors.White);
        entry.Completed += async (sender, e) =>
        {
            var dispatcher = Dispatcher;
            await dispatcher.DispatchAsync(() => { entry.Unfocus(); });
        };

        barcode = new Image()
        {
            Source = "barcodescan.png",
            WidthRequest = 60,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center,
        };
        // An Image has no click event, so a tap gesture attaches the Scan command; the image only
        // joins the grid when the condition below holds.
        barcode.GestureRecognizers.Add(new TapGestureRecognizer() { Command = Scan });

        var scanButton = new MaterialIconButton("\ue8b6", Colors.White);
        scanButton.SetAppThemeColor(Button.TextColorProperty, Colors.Black, Colors.White);
        scanButton.HorizontalOptions = LayoutOptions.Fill;
        scanButton.VerticalOptions = LayoutOptions.Fill;
        scanButton.CornerRadius = 0;
        scanButton.FontSize = 32;
        scanButton.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
        // This button only moves focus to the entry and does not start a camera scan.
        scanButton.Clicked += (sender, e) =>
        {
            entry.Focus();
        };

        var clearButton = new MaterialIconButton("\ue5cd", Colors.Red);
        clearButton.SetAppThemeColor(Button.TextColorProperty, Colors.Black, Colors.White);
        clearButton.HorizontalOptions = LayoutOptions.Fill;
        clearButton.VerticalOptions = LayoutOptions.Fill;
        clearButton.CornerRadius = 0;
        clearButton.FontSize = 32;
        clearButton.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
        clearButton.Clicked += (sender, e) =>
        {
            entry.Focus();
            entry.Text = string.Empty;
        };

        // A third 75-unit column is added only when includeBarcode is true and the
        // enablebarcodeapplication setting equals 1; otherwise the grid keeps two columns.
        if (includeBarcode && App.Settings.enablebarcodeapplication == 1)
        {
            AddColumnDefinition(new ColumnDefinition { Width = new GridLength(75) });
            Add(barcode, 2, 0);
        }

        Add(scanButton, 0, 0);
        Add(entry, 1, 0);
    }

    private async void handleEntryCompletedEvent(object sender, EventArgs e)
    {
        await Dispatcher.DispatchAsync(() => { entry.Unfocus(); });
    }

    private void handleScanButtonClickEvent(object sender, EventArgs e)
    {
        entry.Focus();
    }

    private void handleClearButtonClickEvent(object sender, EventArgs e)
    {
        entry.Focus();
        entry.Text = string.Empty;
    }

    /// <summary>
    /// Each read builds a new Command; its body asks for camera permission if needed and shows a
    /// permission-denied alert when access is refused.
    /// </summary>
    private Command Scan
    {
        get
        {
            return new Command(async () =>
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                // A request is made only when the first check is not Granted, so a user who
                // already allowed the camera sees no prompt.
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.Camera>();

                if (status == PermissionStatus.Granted)
                {
                    var scanner = new CameraBarcodeReaderView();
                    await Dispatcher.DispatchAsync(() => { scanner.AutoFocus(); });

                    scanner.Options = new BarcodeReaderOptions
                    {
                        Formats = BarcodeFormats.All,
                        AutoRotate = true,
                        Multiple = false
                    };

                    //create a popup around the scanner
                    var scanPopup = new Core.Views.Elements.PopupElement(scanner, true, false);
                    // BarcodesDetected can fire repeatedly while the camera is open; doOnce lets
                    // only the first non-empty result close the popup and fill the entry, so
                    // PopModalAsync runs once.
                    bool doOnce = false;

                    scanner.BarcodesDetected += async (sender, e) =>
                   {
                       // Results may be null or empty, and both cases give null here, so the
                       // handler returns without acting.
                       var result = e.Results?.FirstOrDefault();
                       if (result == null || doOnce)
                           return;

                       doOnce = true;

                       await Dispatcher.DispatchAsync(async () =>
                       {
                           // The popup closes first, then the value is written while the entry has
                           // focus, and after 500 ms the focus is released.
                           await Navigation.PopModalAsync();
                           entry.Focus();
                           entry.Text = result.Value;
                           await Task.Delay(500);
                           entry.Unfocus();
                       });
                   };
                    await Navigation.PushModalAsync(scanPopup);
                }
                else
                {
                    await Dispatcher.DispatchAsync(async () =>
                    {
                        var alert = new Core.Views.Elements.ZenAlert(ZenStrings.PermissionDeniedHeader, ZenStrings.PermissionDenied, ZenStrings.Ok, "", true, false);
                        await alert.DisplayZenAlert();
                    }
                    );
                }
            });
        }
    }
}
