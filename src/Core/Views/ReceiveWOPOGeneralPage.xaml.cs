/*
 * Builds a three-step wizard for receiving without a purchase order, with general, item and
 * confirm steps in a CarouselView moved by Previous and Next buttons. Each carousel item holds the
 * page's single ReceiveWOPOModel, so all steps read and write the same supplier, location and
 * receipt. Messenger handlers sit in a reusable registerHandlers delegate: they are registered in
 * the constructor, removed when the page disappears and registered again when it reappears, so the
 * page reacts to messages only while shown. Next does not advance until a supplier is set; until
 * then it asks for the supplier picker to be shown.
 */
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.Messaging;
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Templates.ReceiveWOPO;
using Core.TelriLia;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Layouts;
using Page = Microsoft.Maui.Controls.Page;

namespace Core.Views;

/// <summary>
/// Carousel item that pairs a template type with the shared receive model.
/// </summary>
public class ReceiveWOPOCarouselObject
{
    public Type Type { get; set; }

    private ReceiveWOPOModel model;
    public ReceiveWOPOModel Model => model;

    /// <summary>
    /// The ref argument is only read; the field keeps the value passed, so reassigning pageModel on
    /// the page later is not seen by items already made.
    /// </summary>
    public ReceiveWOPOCarouselObject(ref ReceiveWOPOModel model) => this.model = model;
}

public class ReceiveWOPOGeneralPage : ContentPage
{
    // ReSharper disable once CollectionNeverUpdated.Global
    public List<ReceiveWOPOCarouselObject> CarouselPages { get; set; }
    private ReceiveWOPOModel pageModel;
    private int currentIndex;
    private bool pageLoaded;
    /// <summary>
    /// Kept as a field so OnAppearing can register the same handlers again after OnDisappearing
    /// removed them.
    /// </summary>
    private Action registerHandlers;
    
    public ReceiveWOPOGeneralPage()
    {
        {
            On<iOS>().SetUseSafeArea(true);
        
            HideSoftInputOnTapped = true;

            //add toolbar buttons
            SettingsToolBarMenu loSettingsMenu = new SettingsToolBarMenu();
            loSettingsMenu.AddSettingsToolBar(this);
            // Initial title; the updateTitle message later replaces it with the supplier name.
            Title = ZenStrings.Receive + " " + $"{string.Format(ZenStrings.WithoutPO, Lexicon.GetConcept("PURCHASEORDER", true, true))}";
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        
            pageModel = new ReceiveWOPOModel();
            // The receipt starts with an empty PO number, as this flow has no purchase order.
            pageModel.Receipt = new Receipt() { 
                ponumber = ""
            };
        
            var supplierObject = new ReceiveWOPOCarouselObject(ref pageModel)
            {
                Type = typeof(GeneralTemplate),
            };
        
            var itemObject = new ReceiveWOPOCarouselObject(ref pageModel)
            {
                Type = typeof(ItemTemplate),
            };
        
            var confirmObject = new ReceiveWOPOCarouselObject(ref pageModel)
            {
                Type = typeof(ConfirmTemplate),
            };
        
            // List order fixes the step indices (0 general, 1 item, 2 confirm) used by ScrollTo
            // and the Count - 1 check.
            CarouselPages = [supplierObject, itemObject, confirmObject]; 
        
            var carouselView = new CarouselView
            {
                ItemTemplate = new CarouselManager(CarouselContentType.ReceiveWOPO),
                Loop = false,
                IsSwipeEnabled = false,
                IsBounceEnabled = false
            };

            carouselView.BindingContext = this;
            carouselView.SetBinding(ItemsView.ItemsSourceProperty, "CarouselPages");

            // Each call registers both handlers; WeakReferenceMessenger throws if the same
            // recipient registers twice for one message type, so callers must check first.
            registerHandlers = () =>
            {
            WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r, m) =>
            {
                if (m.Value.Message == "ReceiveWOPOMissingSupplier")
                {
                    carouselView.ScrollTo(0);
                    currentIndex = 0;
                }

                // Reads pageModel.Supplier.suppliername, so this message must only arrive once a
                // supplier is set.
                if (m.Value.Message == "updateTitle")
                {
                    Title = string.Format(ZenStrings.ReceivingFrom, pageModel.Supplier.suppliername);
                }

                // Jumps to the item step and syncs currentIndex so later button presses count from
                // there.
                if (m.Value.Message == "stayOnPage")
                {
                    carouselView.ScrollTo(1);
                    currentIndex = 1;
                }
            });
            
            WeakReferenceMessenger.Default.Register<MessageHelper<ComplexMessage<InvLocation>>>(this, (r, m) =>
            {
                if (m.Value.Message == "ReceiveWOPOUpdateGeneralLocation")
                {
                    // Stores the location on the shared model, where every step can see it.
                    pageModel.Location = m.Value.Data;
                }
            });
            };
            // First registration; OnAppearing then finds the handlers present and does not
            // register them again.
            registerHandlers();
        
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
        
            // Same button rules as the move page: Previous hidden at step 0, Next hidden at the
            // last step, both shown between.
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
                // Sent wrapped in MessageHelper, so the page's own handler also receives it and
                // ignores it, as no branch matches.
                WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("ForceUnfocus")));
            };
        
            prevBtn.Clicked += (sender, e) =>
            {
                currentIndex--;
                carouselView.ScrollTo(currentIndex);
                // Position is set as well as ScrollTo so the view's bound position matches the new
                // step.
                carouselView.Position = currentIndex;
            };
        
            nextBtn.Clicked += (sender, e) =>
            {
                // With no supplier the index stays put and the general step is asked to show the
                // supplier picker instead.
                if (pageModel.Supplier == null)
                {
                    WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("ShowSupplierPicker")));
                }
                else
                {
                    currentIndex++;
                    carouselView.ScrollTo(currentIndex);
                    carouselView.Position = currentIndex;
                }
            };

            navigationPanel.Add(prevBtn, 0, 0);
            navigationPanel.Add(nextBtn, 1, 0);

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
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Only one message type is checked, since both handlers are always registered and removed
        // together.
        if (!WeakReferenceMessenger.Default.IsRegistered<MessageHelper<SimpleMessage>>(this))
        {
            registerHandlers();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        WeakReferenceMessenger.Default.Unregister<MessageHelper<SimpleMessage>>(this);
        WeakReferenceMessenger.Default.Unregister<MessageHelper<ComplexMessage<InvLocation>>>(this);
        // Cleanup drops dead weak references left in the messenger after the unregistering above.
        WeakReferenceMessenger.Default.Cleanup();
    }
}
