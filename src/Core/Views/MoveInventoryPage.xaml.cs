/*
 * Builds a three-step move-inventory wizard in code, with origin, stock and confirm steps shown
 * one at a time in a CarouselView and driven by Previous and Next buttons beneath it. All three
 * carousel items are built from the same pageModel, and the Next button reads its origin fields to
 * decide whether to advance. The step index lives in currentIndex, which the buttons, the Scrolled
 * handler and the messenger handlers all write. Step templates steer the page through
 * WeakReferenceMessenger messages that send it back to a given step or clear the chosen origin.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Templates.MoveInventory;
using Core.TelriLia;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Networking;
using Grid = Microsoft.Maui.Controls.Grid;
using Page = Microsoft.Maui.Controls.Page;

namespace Core.Views;

public class MoveInventoryPage : ContentPage
{
    public List<MoveInventoryCarouselObject> CarouselPages { get; set; }
    private MoveInventoryModel pageModel;
    private int currentIndex;
    private bool pageLoaded;
    
    // ReSharper disable once MemberCanBePrivate.Global
    public MoveInventoryPage()
    {
        // Offline users are sent to the home page with a message, but there is no return, so the
        // rest of the page is still built.
        if(Connectivity.NetworkAccess != NetworkAccess.Internet)
            GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, ZenStrings.OfflineCurrentPageToRootHeader, 
                ZenStrings.OfflineCurrentPageToRootBody, ZenStrings.Ok);

        // Reset drops every registration on the default messenger, for all recipients, so it must
        // run before this page registers its own handlers below.
        WeakReferenceMessenger.Default.Reset();
        On<iOS>().SetUseSafeArea(true);
        
        HideSoftInputOnTapped = true;

        //add toolbar buttons
        SettingsToolBarMenu loSettingsMenu = new SettingsToolBarMenu();
        loSettingsMenu.AddSettingsToolBar(this);
        Title = "Move Inventory";
        
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        
        pageModel = new MoveInventoryModel();
        
        var originObject = new MoveInventoryCarouselObject(ref pageModel)
        {
            Type = typeof(OriginTemplate),
        };
        
        var stockObject = new MoveInventoryCarouselObject(ref pageModel)
        {
            Type = typeof(StockTemplate),
        };
        
        var confirmObject = new MoveInventoryCarouselObject(ref pageModel)
        {
            Type = typeof(ConfirmTemplate),
        };
        
        // List order fixes the step indices (0 origin, 1 stock, 2 confirm), which the ScrollTo
        // calls and the Count - 1 check rely on.
        CarouselPages = [originObject, stockObject, confirmObject];
        
        // With swiping off and no looping, only the buttons and messages move between steps, and
        // the index stays within 0 to 2.
        var carouselView = new CarouselView
        {
            ItemTemplate = new CarouselManager(CarouselContentType.EasyLocationMove),
            Loop = false,
            IsSwipeEnabled = false
        };

        carouselView.BindingContext = this;
        carouselView.SetBinding(ItemsView.ItemsSourceProperty, "CarouselPages");

        // Both handlers also set currentIndex directly, so the next button press counts from the
        // forced step.
        WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r, m) =>
        {
            if (m.Value.Message == "MissingLocation")
            {
                carouselView.ScrollTo(0);
                currentIndex = 0;
            }

            if (m.Value.Message == "stayOnPage")
            {
                carouselView.ScrollTo(1);
                currentIndex = 1;
            }
        });
        
        // Clearing the origin id to 0 makes Next's origin check fail until a new origin is picked
        // for the new warehouse.
        WeakReferenceMessenger.Default.Register<SimpleMessage>(this, (r, m) =>
        {
            if (m.Message == "WarehouseChanged")
            {
                carouselView.ScrollTo(0);

                currentIndex = 0;
                pageModel.originLocationId = 0;
                pageModel.originLocationName = "";
            }
        });
        
        var navigationPanel = new Grid()
        {
            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
            },
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            },
            ColumnSpacing = 10,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };

        EnhancedButton prevBtn = new EnhancedButton()
        {
            Text = ZenStrings.Previous,
            BackgroundColor = AppColors.CancelButtonBackground,
            TextColor = AppColors.ButtonText,
            IsEnabled = false,
            IsVisible = false
        };
        
        EnhancedButton nextBtn = new EnhancedButton()
        {
            Text = ZenStrings.Next,
            BackgroundColor = AppColors.SaveButtonBackground,
            TextColor = AppColors.ButtonText
        };
        
        // Keeps the buttons in step with the visible item: at the last step (2 == Count - 1) Next
        // is hidden, in the middle both show, and at step 0 Previous is hidden.
        carouselView.Scrolled += (sender, e) =>
        {
            if (e.CenterItemIndex > 0 && e.CenterItemIndex == this.CarouselPages.Count - 1)
            {
                prevBtn.IsEnabled = true;
                nextBtn.IsEnabled = false;
                nextBtn.IsVisible = false;
            }
            else if(e.CenterItemIndex > 0)
            {
                prevBtn.IsEnabled = true;
                nextBtn.IsEnabled = true;
                nextBtn.IsVisible = true;
                prevBtn.IsVisible = true;
            }
            else
            {
                prevBtn.IsEnabled = false;
                prevBtn.IsVisible = false;
                nextBtn.IsEnabled = true;
            }
            
            currentIndex = e.CenterItemIndex;
            // Sent after every scroll, whichever way it was triggered.
            WeakReferenceMessenger.Default.Send(new SimpleMessage("removeFocus"));
        };
        
        // The Scrolled handler later overwrites currentIndex with the real center item.
        prevBtn.Clicked += (sender, e) =>
        {
            currentIndex--;
            carouselView.ScrollTo(currentIndex);
        };
        
        nextBtn.Clicked += (sender, e) =>
        {
            // An origin id of 0 or less means none is chosen, so Next keeps the user on the origin
            // step.
            if (pageModel.originLocationId <= 0)
            {
                carouselView.ScrollTo(0);
                currentIndex = 0;

                if (pageLoaded == false)
                {
                    pageLoaded = true;
                }
            }
            else
            {
                // The chosen origin is broadcast before moving on; from step 0 with an origin set,
                // currentIndex goes 0 to 1.
                WeakReferenceMessenger.Default.Send(new ComplexMessage<int>("RemoveSelectedLocation", pageModel.originLocationId));
                currentIndex++;
                carouselView.ScrollTo(currentIndex);
            }
        };

        navigationPanel.Add(prevBtn, 0, 0);
        navigationPanel.Add(nextBtn, 1, 0);

        // The carousel takes all space left above the fixed 50-unit navigation row.
        Grid articlePage = new Grid()
        {
            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
            },
            Padding = 10,
            RowSpacing = 10,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };

        articlePage.Add(carouselView, 0, 0);
        articlePage.Add(navigationPanel, 0, 1);
        
        Content = articlePage;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, including returns from other pages.
        WeakReferenceMessenger.Default.Send(new SimpleMessage("removeSelection"));
    }
}
