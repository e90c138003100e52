/*
 * Presents a view as a popup page over a dimmed backdrop, with scale and fade animations on load,
 * close and unload. Either constructor wraps the given content in a ContentView stacked over a
 * tinted BoxView in a single-cell grid. Tapping the backdrop closes the popup unless
 * disableBackground is set. ClosePopupElement animates out and pops the page from the modal or
 * regular navigation stack according to isModal, and OnSizeAllocated sets the margins from the
 * current orientation. Each time the page disappears it broadcasts three button-status messages.
 */
using Core.Data;
using Core.Elements;
using Core.Helpers;
using CommunityToolkit.Mvvm.Messaging;

namespace Core.Views.Elements
{

    internal class PopupElement : ContentPage
    {
        private ContentView content;
        double DeviceHeight;
        double DeviceWidth;
        BoxView backgroundBox;

        Grid view;

        public bool SetBackgroundFade { get; set; } = false;
        private bool isModal;
        /// <summary>
        /// Set by the first ClosePopupElement call, so later calls, such as a second backdrop tap,
        /// return without animating or popping again.
        /// </summary>
        private bool isClosed = false;

        public PopupElement() { }

        public PopupElement(View popupView, bool isModal = true, bool disableBackground = false)
        {
            HideSoftInputOnTapped = true;

            this.isModal = isModal;
            SetBackgroundFade = true;

            // The tint comes from Color with 40% alpha, while the box starts fully transparent.
            // The load animation fades it to opacity 1 after the content has scaled in.
            backgroundBox = new BoxView
            {
                Color = Color.FromRgba(0, 0, 0, .4),
                Opacity = 0
            };
            this.BackgroundColor = Colors.Transparent;
            backgroundBox.BackgroundColor = Colors.Transparent;

            view = new Grid();
            view.RowDefinitions.Add(new RowDefinition());
            view.ColumnDefinitions.Add(new ColumnDefinition());
            view.Add(backgroundBox, 0, 0);

            // Starts at scale 0 so the popup is invisible until the Loaded handler grows it to
            // full size.
            content = new ContentView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Scale = 0
            };

            content.SetAppThemeColor(ContentView.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            content.Content = popupView;
            view.Add(content, 0, 0);

            this.Content = view;

            if (!disableBackground)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    SetBackgroundFade = true;
                    await ClosePopupElement();
                };
                backgroundBox.GestureRecognizers.Add(tapGestureRecognizer);
            }

            // The steps are awaited in turn: the content scales from 0 to 1 over 500 ms, then the
            // backdrop fades in over 250 ms.
            Content.Loaded += async (s, e) =>
            {
                await content.ScaleTo(1, 500);
                await backgroundBox.FadeTo(1, 250);
            };

            Content.Unloaded += async (s, e) =>
            {
                await content.FadeTo(0, 250);
                await backgroundBox.ScaleTo(0, 150);
            };
        }

        public PopupElement(ScrollView scrollView = null, StackLayout stackView = null, bool isModal = true, bool disableBackground = false)
        {
            this.isModal = isModal;
            SetBackgroundFade = true;

            backgroundBox = new BoxView
            {
                Color = Color.FromRgba(0, 0, 0, .4),
                Opacity = 0
            };
            this.BackgroundColor = Colors.Transparent;
            backgroundBox.BackgroundColor = Colors.Transparent;

            view = new Grid();
            view.RowDefinitions.Add(new RowDefinition());
            view.ColumnDefinitions.Add(new ColumnDefinition());
            view.Add(backgroundBox, 0, 0);

            content = new ContentView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Scale = 0
            };

            content.SetAppThemeColor(ContentView.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // A non-null stackView takes precedence, and the scrollView is shown only when no
            // stack is given.
            if (stackView == null)
                content.Content = scrollView;
            else
                content.Content = stackView;

            view.Add(content, 0, 0);

            this.Content = view;

            if (!disableBackground)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    SetBackgroundFade = true;
                    ClosePopupElement();
                };
                backgroundBox.GestureRecognizers.Add(tapGestureRecognizer);
            }

            Content.Loaded += async (s, e) =>
            {
                await content.ScaleTo(1, 500);
                await backgroundBox.FadeTo(1, 250);
            };

            Content.Unloaded += async (s, e) =>
            {
                await content.FadeTo(0, 250);
                await backgroundBox.ScaleTo(0, 150);
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Portrait uses 5% of the width left and right and 7% of the height top and bottom,
            // and landscape swaps the percentages. For 400 by 800 that gives 20 and 56. For 800 by
            // 400 it gives 56 and 20.
            if (height > width)
                content.Margin = new Thickness((width * .05), (height * .07));
            else
                content.Margin = new Thickness((width * .07), (height * .05));

            content.Padding = new Thickness(25, 25);
        }

        public async Task<bool> ClosePopupElement()
        {
            if (isClosed)
                return true;

            isClosed = true;
            await backgroundBox.FadeTo(0, 250);
            await content.ScaleTo(0, 250);

            // isModal must match how the page was pushed, because PopAsync and PopModalAsync pop
            // different stacks.
            if (!isModal)
                await Navigation.PopAsync();
            else
                await Navigation.PopModalAsync();

            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Sent on every disappearance, whether the popup was closed by a tap, by code or by
            // other navigation.
            MessagingCenter.Send(this, "PickCOSerialButtonStatus");
            MessagingCenter.Send(this, "PickTOSerialButtonStatus");
            WeakReferenceMessenger.Default.Send( new MessageHelper<SimpleMessage>(new SimpleMessage("ReceiveWOPOSerialButtonStatus")));
        }
    }
}
