/*
 * Builds a themed alert page in code: a dimmed full-screen backdrop behind a card with an optional
 * title, a body text and one or two buttons. DisplayZenAlert pushes the page modally or onto the
 * navigation stack and animates it in. It returns a task that completes only when the page
 * unloads, carrying the result set by whichever of accept, cancel or backdrop tap closed it.
 * AddView, RemoveBody and GetElementById let callers reshape the card before showing it, and they
 * rely on the button row being the card's last child. A shared flag lets only the first closing
 * action run.
 */
using Core.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grid = Microsoft.Maui.Controls.Grid;

namespace Core.Views.Elements;

class ZenAlert : ContentPage
{
    private BoxView backgroundBox, customSeparator;
    private Grid view, alertGrid;
    private Button accept, cancel;
    private bool isModal;
    /// <summary>
    /// Stays false unless accept is pressed, so closing by cancel, backdrop tap or any other unload
    /// yields false.
    /// </summary>
    private bool result;
    private Grid buttonStack;
    private Label title, body;
    private bool noTitle;
    /// <summary>
    /// Set by the first accept, cancel or backdrop tap, so later taps during the closing animation
    /// are ignored.
    /// </summary>
    private bool buttonsAlreadyPressed;
    public bool Result => result;
    public bool SetBackgroundFade { get; set; }

    private bool onlyOk = true;
    public ZenAlert(string Title, string Body, string buttonOk, string buttonCancel = "", bool isModal = true, bool disableBackground = false)
    {
        this.isModal = isModal;
        SetBackgroundFade = true;

        // Color holds the 40% black dim, and Opacity 0 keeps it hidden until DisplayZenAlert fades
        // it to 1.
        backgroundBox = new BoxView
        {
            Color = Color.FromRgba(0, 0, 0, 0.4),
            Opacity = 0
        };
        BackgroundColor = Colors.Transparent; // Makes the alert able to have transparency
        backgroundBox.BackgroundColor = Colors.Transparent;

        view = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition()
            },
            ColumnDefinitions =
            {
                new ColumnDefinition()
            }
        };

        view.Add(backgroundBox, 0, 0);

        noTitle = !StringHelper.StringContainsText(Title);
        // Without a title the card has two rows: the body row at 120 star, which as the only star
        // row takes all remaining height, and a 60-unit button row. With a title, a 100-unit title
        // row comes first.
        if (noTitle)
        {
            alertGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(120, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(60, GridUnitType.Absolute) }
                }
            };
        }
        else
        {
            alertGrid = new Grid
            {
                RowDefinitions =
            {
                new RowDefinition{Height = new GridLength(100, GridUnitType.Absolute)},
                new RowDefinition{Height = new GridLength(90, GridUnitType.Star)},
                new RowDefinition{Height = new GridLength(60, GridUnitType.Absolute)}
            }
            };
        }
        alertGrid.HorizontalOptions = LayoutOptions.Fill;
        alertGrid.VerticalOptions = LayoutOptions.Center;
        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += (s, e) =>
        {
        };
        alertGrid.GestureRecognizers.Add(tapGestureRecognizer);
        alertGrid.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark); // Background color

        title = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Text = Title,
            FontSize = 25,
            FontAttributes = FontAttributes.Bold,
        };
        title.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        title.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark); // Background color

        // A custom seperator that can have custom margins
        customSeparator = new BoxView()
        {
            HeightRequest = 0.05,
            VerticalOptions = LayoutOptions.End
        };
        customSeparator.SetAppThemeColor(BackgroundColorProperty, AppColors.ListSeperatorDark, AppColors.ListSeperator);

        body = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Text = Body,
            Padding = 25
        };
        body.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        body.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark); // Background color

        accept = new Button
        {
            HorizontalOptions = LayoutOptions.Fill,
            Text = buttonOk,
            TextColor = Colors.White,
            BackgroundColor = AppColors.SaveButtonBackground,
            CornerRadius = 0
        };
        accept.Clicked += Accept_Clicked;

        cancel = new Button
        {
            HorizontalOptions = LayoutOptions.Fill,
            Text = buttonCancel,
            TextColor = Colors.White,
            BackgroundColor = AppColors.CancelButtonBackground,
            CornerRadius = 0
        };
        cancel.Clicked += Cancel_Clicked;

        buttonStack = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition{Height = new GridLength(50, GridUnitType.Absolute)}
            },
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Padding = new Thickness(5),
            ColumnSpacing = 5
        };

        if (!noTitle)
        {
            alertGrid.Add(title, 0, 0);
            // No row is given, so the separator falls in row 0 and sits at the bottom of the title
            // row through its End alignment.
            alertGrid.Add(customSeparator, 0);
        }

        alertGrid.Add(body, 0, !noTitle ? 1 : 0);
        // A non-empty cancel text gives two columns, cancel on the left and accept on the right;
        // otherwise accept alone fills the single column.
        if (!string.IsNullOrEmpty(buttonCancel))
        {
            buttonStack.Add(cancel, 0, 0);
            buttonStack.Add(accept, 1, 0);
            onlyOk = false;
        }
        else
        {
            buttonStack.Add(accept);
        }
        // The button row is added last, and RemoveLastView and AddView depend on it being the
        // final child.
        alertGrid.Add(buttonStack, 0,noTitle ? 1 : 2);

        // Starts collapsed; DisplayZenAlert scales it up to 1.
        alertGrid.Scale = 0;

        view.Add(alertGrid, 0, 0);
        Content = view;

        if (!disableBackground)
        {
            var backgroundGesture = new TapGestureRecognizer();
            // Tapping the dim backdrop closes the alert with false, unless disableBackground was
            // passed.
            backgroundGesture.Tapped += async (s, e) =>
            {
                if (buttonsAlreadyPressed)
                {
                    return;
                }
                buttonsAlreadyPressed = true;
                SetBackgroundFade = true;
                result = false;
                await ClosePopupElement();
            };
            backgroundBox.GestureRecognizers.Add(backgroundGesture);
        }

        // Runs on every unload, including navigation not started by ClosePopupElement, and fades
        // the backdrop only while SetBackgroundFade is true.
        Unloaded += async (s, e) => {
            if (SetBackgroundFade)
            {
                await backgroundBox.FadeTo(0, 250, Easing.Linear);
            }
            await alertGrid.ScaleTo(0, 150, Easing.Linear);
        };
    }

    /// <summary>
    /// Fully Remove the Body from the grid properly
    /// </summary>
    public void RemoveBody()
    {
        // Drops the body's row definition as well: index 1 with a title and index 0 without.
        alertGrid.RowDefinitions.RemoveAt(!noTitle ? 1 : 0);
        alertGrid.Children.Remove(body);
    }

    public Guid AddView(View viewItem, double height = 1, GridUnitType gridUnitType = GridUnitType.Star)
    {
        // Detaches the current last child, normally the button row, so it can be put back below
        // the new view.
        View lastview = RemoveLastView();
        // Rows are rebuilt as title 100, the new view at the given height and unit, and buttons 60
        // when there is a title; otherwise only the view row and the 60-unit button row. For
        // example, AddView(v, 200, GridUnitType.Absolute) with a title gives rows of 100, 200 and
        // 60.
        alertGrid.RowDefinitions = new()
        {
            new RowDefinition(),
            new RowDefinition()
        };
        if (!noTitle)
        {
            alertGrid.RowDefinitions[0].Height = new GridLength(100, GridUnitType.Absolute);
            alertGrid.RowDefinitions[1].Height = new GridLength(height, gridUnitType);
            alertGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
        }
        else
        {
            alertGrid.RowDefinitions[0].Height = new GridLength(height, gridUnitType);
            alertGrid.RowDefinitions[1].Height = new GridLength(60, GridUnitType.Absolute);
        }




        viewItem.Margin = 25;
        // The new view takes the second-to-last row and the detached view the last. A body that is
        // still present keeps its own row index, so it shares that row with the new view unless
        // RemoveBody ran first; views from earlier calls share it too.
        alertGrid.Add(viewItem, 0, alertGrid.RowDefinitions.Count - 2);
        alertGrid.Add(lastview, 0, alertGrid.RowDefinitions.Count - 1);
        view.Children.Remove(alertGrid);
        view.Add(alertGrid, 0, 0);
        Content = view;
        // The returned Id can be passed to GetElementById to find this view again.
        return viewItem.Id;
    }

    View RemoveLastView()
    {
        IView viewToRemove = null;
        // The card must have at least one child, since index Count - 1 is read directly.
        viewToRemove = alertGrid.Children[alertGrid.Children.Count - 1];

        alertGrid.Children.Remove(viewToRemove);
        return viewToRemove as View;
    }

    public View GetElementById(Guid id)
    {
        // Searches only the card's direct children and returns null when none has the given Id.
        return alertGrid.Children.ToList().ConvertAll(c => c as View).Find(v => v.Id == id);
    }

    public async Task<bool> DisplayZenAlert()
    {
        TaskCompletionSource<bool> taskCompletionSource = new();

        // Unloaded sets the handle, and a pool thread blocked on it then completes the task with
        // whatever result holds at that moment. Result must therefore be set before the page is
        // popped.
        EventWaitHandle waitEvent = new AutoResetEvent(false);
        Unloaded += (s, e) => waitEvent.Set();

        Task.Run(() => waitEvent.WaitOne())
            .ContinueWith(res => taskCompletionSource.SetResult(result));
        // ClosePopupElement later pops with the call that matches isModal.
        await (isModal ? App.Current.MainPage.Navigation.PushModalAsync(this) : App.Current.MainPage.Navigation.PushAsync(this));
        // The backdrop fade and the card scale run in parallel over 250 ms.
        await Task.WhenAll(backgroundBox.FadeTo(1, 250, Easing.Linear), alertGrid.ScaleTo(1, 250, Easing.Linear));
        // Completes only after the page unloads, not at the moment a button is tapped.
        return await taskCompletionSource.Task;
    }


    private async void Accept_Clicked(object sender, EventArgs e)
    {
        if (buttonsAlreadyPressed)
        {
            return;
        }
        buttonsAlreadyPressed = true;
        SetBackgroundFade = true;
        // Accept is the only path that records true.
        result = true;
        await ClosePopupElement();
    }

    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        if (buttonsAlreadyPressed)
        {
            return;
        }
        buttonsAlreadyPressed = true;
        SetBackgroundFade = true;
        result = false;
        await ClosePopupElement();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Insets the card by a share of the page size. For 400 by 800 in portrait, the margins are
        // 20 left and right and 200 top and bottom; landscape uses 7% of the width instead of 5%.
        if (height > width)
        {
            alertGrid.Margin = new Thickness(width * 0.05, height * 0.25);
        }
        else
        {
            alertGrid.Margin = new Thickness(width * 0.07, height * 0.25);
        }
    }

    public async Task ClosePopupElement()
    {
        // Fade and scale run one after the other here, 250 ms each, before the pop; the Unloaded
        // handler then animates again.
        await backgroundBox.FadeTo(0, 250, Easing.Linear);
        await alertGrid.ScaleTo(0, 250, Easing.Linear);
        if (!isModal)
        {
            await Navigation.PopAsync();
        }
        else
        {
            await Navigation.PopModalAsync();
        }
    }


    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
