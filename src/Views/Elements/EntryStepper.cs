/*
 * A numeric input control built from a minus button, a centered numeric Entry and a plus button in
 * a three-column grid inside a themed Border. Any change to Value, Minimum or Maximum clamps Value
 * (and rounds it when IsInteger is set), then repaints the entry text and the enabled state of the
 * buttons. Clicking a button moves Value by Step, and holding it starts a background loop that
 * keeps nudging on the main thread until release. Typed text reaches Value only on Completed or
 * Unfocused, where it is parsed with the current culture and clamped. The shared _updating flag
 * keeps painting and committing from re-entering each other.
 */
using System.Globalization;

namespace Core.Views.Elements;

public class EntryStepper : ContentView
{
    private readonly Button _minusBtn;
    private readonly Button _plusBtn;
    private readonly Entry _entry;
    /// <summary>
    /// Set while the control itself writes Value or the entry Text. Those writes fire
    /// OnValueChanged or TextChanged, whose nested PaintFromValue or commit then returns early.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Source for the running press-and-hold loop; null when none is running.
    /// </summary>
    private CancellationTokenSource _repeatCts;
    /// <summary>
    /// The grid holding all three children; OnEnabledChanged toggles and dims it as a whole.
    /// </summary>
    private Grid container;

    /// <summary>
    /// Two-way, so clamping or rounding inside the control is pushed back to a bound source.
    /// </summary>
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(double), typeof(EntryStepper), 0.0,
            BindingMode.TwoWay, propertyChanged: OnValueChanged);

    /// <summary>
    /// Minimum and Maximum share one callback. Nudge and Entry_Commit pass them to Math.Clamp,
    /// which requires Minimum &lt;= Maximum.
    /// </summary>
    public static readonly BindableProperty MinimumProperty =
        BindableProperty.Create(nameof(Minimum), typeof(double), typeof(EntryStepper), 0.0,
            BindingMode.OneWay, propertyChanged: OnMinMaxChanged);

    public static readonly BindableProperty MaximumProperty =
        BindableProperty.Create(nameof(Maximum), typeof(double), typeof(EntryStepper), 100.0,
            BindingMode.OneWay, propertyChanged: OnMinMaxChanged);

    /// <summary>
    /// In Nudge only a zero Step is replaced by 1; a negative Step is used as is, which reverses
    /// the direction of both buttons.
    /// </summary>
    public static readonly BindableProperty StepProperty =
        BindableProperty.Create(nameof(Step), typeof(double), typeof(EntryStepper), 1.0, BindingMode.OneWay);

    /// <summary>
    /// Has no change callback, so the text is re-rounded and repainted only at the next Value or
    /// range change.
    /// </summary>
    public static readonly BindableProperty IsIntegerProperty =
        BindableProperty.Create(nameof(IsInteger), typeof(bool), typeof(EntryStepper), true, BindingMode.OneWay);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryStepper), "0", BindingMode.OneWay,
            propertyChanged: OnPlaceholderChanged);

    /// <summary>
    /// Used only when IsInteger is false, e.g. "F2" shows 2.5 as "2.50" under an en-US culture.
    /// </summary>
    public static readonly BindableProperty FormatProperty =
        BindableProperty.Create(nameof(Format), typeof(string), typeof(EntryStepper), "G", BindingMode.OneWay);

    // visuals
    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(EntryStepper), 12f, BindingMode.OneWay,
            propertyChanged: OnCornerRadiusChanged);

    public static readonly BindableProperty ButtonWidthProperty =
        BindableProperty.Create(nameof(ButtonWidth), typeof(double), typeof(EntryStepper), 75.0,
            BindingMode.OneWay, propertyChanged: OnButtonWidthChanged);
    
    public static readonly BindableProperty EntryWidthProperty =
        BindableProperty.Create(nameof(EntryWidth), typeof(double), typeof(EntryStepper), 100.0,
            BindingMode.OneWay, propertyChanged: OnEntryWidthChanged);

    /// <summary>
    /// Also sets the entry height and may derive FontSize through UpdateFontSizes.
    /// </summary>
    public static readonly BindableProperty ButtonHeightProperty =
        BindableProperty.Create(nameof(ButtonHeight), typeof(double), typeof(EntryStepper), 75.0,
            BindingMode.OneWay, propertyChanged: OnButtonHeightChanged);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(EntryStepper), 24.0, BindingMode.OneWay,
            propertyChanged: OnFontSizeChanged);

    /// <summary>
    /// Disables the grid rather than each child and dims it to 60% opacity.
    /// </summary>
    public static readonly BindableProperty EnabledProperty =
        BindableProperty.Create(nameof(Enabled), typeof(bool), typeof(EntryStepper), true, BindingMode.OneWay,
            propertyChanged: OnEnabledChanged);

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public double Step { get => (double)GetValue(StepProperty); set => SetValue(StepProperty, value); }
    public bool IsInteger { get => (bool)GetValue(IsIntegerProperty); set => SetValue(IsIntegerProperty, value); }
    public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public double ButtonWidth { get => (double)GetValue(ButtonWidthProperty); set => SetValue(ButtonWidthProperty, value); }
    public double EntryWidth { get => (double)GetValue(EntryWidthProperty); set => SetValue(EntryWidthProperty, value); }
    public double ButtonHeight { get => (double)GetValue(ButtonHeightProperty); set => SetValue(ButtonHeightProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public bool Enabled { get => (bool)GetValue(EnabledProperty); set => SetValue(EnabledProperty, value); }
    public bool EntryFocused => _entry.IsFocused;

    private static void OnButtonWidthChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b;
        var d = (double)n;
        s._minusBtn.WidthRequest = d;
        s._plusBtn.WidthRequest = d;
    }
    private static void OnButtonHeightChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b;
        var d = (double)n;
        s._minusBtn.HeightRequest = d;
        s._plusBtn.HeightRequest = d;
        s._entry.HeightRequest = d;
        s.UpdateFontSizes();
    }
    private static void OnEntryWidthChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b;
        var d = (double)n;
        s._entry.WidthRequest = d;
    }

    private static void OnCornerRadiusChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b;
        var r = (float)n;
        s._minusBtn.CornerRadius = (int)r;
        s._plusBtn.CornerRadius = (int)r;
        // Content is the Border created in the constructor; the pattern simply skips any other
        // content.
        if (s.Content is Border b1)
            b1.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(r) };
    }

    private static void OnPlaceholderChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b; s._entry.Placeholder = (string)n;
    }

    private static void OnFontSizeChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b;
        var d = (double)n;
        s._minusBtn.FontSize = d;
        s._plusBtn.FontSize = d;
        s._entry.FontSize = d;
    }

    private static void OnEnabledChanged(BindableObject b, object o, object n)
    {
        var s = (EntryStepper)b;
        s.container.IsEnabled = (bool)n;
        s.container.Opacity = (bool)n ? 1.0 : 0.6;
    }

    /// <summary>
    /// Children read the bindable defaults here, because property callbacks fire only on later
    /// changes.
    /// </summary>
    public EntryStepper()
    {
        _minusBtn = new Button
        {
            Text = "−",
            WidthRequest = ButtonWidth,
            CornerRadius = (int)CornerRadius,
            Padding = new Thickness(0),
            AutomationId = "minusBtn",
            HeightRequest = ButtonHeight,
            FontAttributes = FontAttributes.Bold,
            FontSize = FontSize
        };
        _plusBtn = new Button
        {
            Text = "+",
            WidthRequest = ButtonWidth,
            CornerRadius = (int)CornerRadius,
            Padding = new Thickness(0),
            AutomationId = "plusBtn",
            HeightRequest = ButtonHeight,
            FontAttributes = FontAttributes.Bold,
            FontSize = FontSize
        };
        _entry = new Entry
        {
            WidthRequest = EntryWidth,
            HorizontalTextAlignment = TextAlignment.Center,
            Keyboard = Keyboard.Numeric,
            Placeholder = Placeholder,
            AutomationId = "valueEntry",
            HeightRequest = ButtonHeight,
            FontAttributes = FontAttributes.Bold,
            FontSize = FontSize,
        };
        // The first color applies to the light theme and the second to the dark theme.
        _entry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
        _minusBtn.SetAppThemeColor(BackgroundColorProperty, AppColors.PopupCancelBackgroundDark, AppColors.PopupCancelBackgroundDark);
        _minusBtn.SetAppThemeColor(Entry.TextColorProperty, Colors.White, Colors.White);
        _plusBtn.SetAppThemeColor(BackgroundColorProperty, AppColors.SaveButtonBackground, AppColors.SaveButtonBackground);
        _plusBtn.SetAppThemeColor(Entry.TextColorProperty, Colors.White, Colors.White);

        // Three Auto columns size to their children, so the total width is two ButtonWidths plus
        // EntryWidth plus padding.
        container = new Grid
        {
            Padding = new Thickness(4),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        // Wrap in a Border (maui)
        var border = new Border
        {
            Padding = new Thickness(0),
            Content = container
        };
        border.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        Content = border;

        container.Add(_minusBtn, 0, 0);
        container.Add(_entry, 1, 0);
        container.Add(_plusBtn, 2, 0);

        // Pressing Return and then losing focus commits twice; the second pass just re-parses the
        // already painted text.
        _entry.Completed += Entry_Commit;
        _entry.Unfocused += Entry_Commit;
        _entry.TextChanged += Entry_TextChanged_SoftValidate;

        // A quick tap is released within 350 ms, which cancels the loop before its first repeat,
        // and Clicked adds the single step.
        _minusBtn.Pressed += (_, __) => StartRepeat(-1);
        _minusBtn.Released += (_, __) => StopRepeat();
        _minusBtn.Clicked += (_, __) => Nudge(-1);

        _plusBtn.Pressed += (_, __) => StartRepeat(+1);
        _plusBtn.Released += (_, __) => StopRepeat();
        _plusBtn.Clicked += (_, __) => Nudge(+1);

        // With the defaults this shows "0", disables minus (0 is not above 0) and enables plus.
        PaintFromValue();
        UpdateFontSizes();
    }

    /// <summary>
    /// Coercion may set Value again, which re-enters this callback; the inner paint is skipped and
    /// this outer call paints.
    /// </summary>
    private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var s = (EntryStepper)bindable;
        s.CoerceValueWithinRange();
        s.PaintFromValue();
    }

    private static void OnMinMaxChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var s = (EntryStepper)bindable;
        // keep the value inside the new range:
        s.CoerceValueWithinRange();
        s.PaintFromValue();
    }

    /// <summary>
    /// With ButtonHeight 75 this gives FontSize max(10, 41.25) = 41.25. Once FontSize holds a set
    /// value, later calls leave it alone.
    /// </summary>
    private void UpdateFontSizes()
    {
        // If FontSize wasn't explicitly set, derive from ButtonHeight
        if (!IsSet(FontSizeProperty))
        {
            FontSize = Math.Max(10, ButtonHeight * 0.55);
        }
    }

    // ======= Value Coercion & Display =======
    private void CoerceValueWithinRange()
    {
        // Example with range 0 to 10 and IsInteger set: 12.6 becomes 10, -3.5 becomes 0, and 4.5
        // rounds to 5.
        double v = Value;
        if (v < Minimum) v = Minimum;
        if (v > Maximum) v = Maximum;

        if (IsInteger)
            v = Math.Round(v, 0, MidpointRounding.AwayFromZero);

        // Value is written back only when it actually changed, so an in-range value causes no
        // extra change notification.
        if (Math.Abs(v - Value) > double.Epsilon)
        {
            _updating = true;
            Value = v;
            _updating = false;
        }
    }

    private void PaintFromValue()
    {
        if (_updating) return;
        _updating = true;

        // Each button is disabled at its bound, so neither can push Value past the range.
        _minusBtn.IsEnabled = Value > Minimum;
        _plusBtn.IsEnabled = Value < Maximum;

        // Integer mode ignores Format. Value is already rounded at this point, so the cast only
        // drops the ".0".
        string text = IsInteger
            ? ((int)Math.Round(Value)).ToString(CultureInfo.CurrentCulture)
            : Value.ToString(Format, CultureInfo.CurrentCulture);

        _entry.Text = text;

        _updating = false;
    }

    // ======= Increment Helpers =======
    private void Nudge(int direction)
    {
        // Example: Value 5, Step 2.5, minus with IsInteger set gives 2.5, which rounds away from
        // zero to 3 and is then clamped.
        double step = Math.Abs(Step) <= 0 ? 1 : Step;
        double target = Value + (direction * step);

        if (IsInteger)
            target = Math.Round(target, 0, MidpointRounding.AwayFromZero);

        target = Math.Clamp(target, Minimum, Maximum);
        // The setter runs OnValueChanged, which coerces again (a no-op after the clamp) and
        // repaints.
        Value = target;
    }

    private void StartRepeat(int direction)
    {
        // Cancels any earlier loop first, so only one repeat loop runs at a time.
        StopRepeat();
        _repeatCts = new CancellationTokenSource();
        // The task is discarded; cancellation ends it when Task.Delay throws inside it, and
        // nothing observes that exception.
        _ = RepeatLoop(direction, _repeatCts.Token);
    }

    private void StopRepeat()
    {
        // Does nothing when no source exists; otherwise cancels it, disposes it and clears the
        // field.
        if (_repeatCts is { IsCancellationRequested: false })
        {
            _repeatCts.Cancel();
            _repeatCts.Dispose();
            _repeatCts = null;
        }
    }

    private async Task RepeatLoop(int direction, CancellationToken token)
    {
        // ConfigureAwait(false) lets the loop resume off the UI thread, which is why each Nudge is
        // posted to the main thread. Holding for one second gives the first repeat at 350 ms, then
        // one about every 60 ms, roughly 11 nudges in all.
        await Task.Delay(350, token).ConfigureAwait(false);
        while (!token.IsCancellationRequested)
        {
            MainThread.BeginInvokeOnMainThread(() => Nudge(direction));
            await Task.Delay(60, token).ConfigureAwait(false);
        }
    }

    // ======= Entry Handling =======
    private void Entry_TextChanged_SoftValidate(object sender, TextChangedEventArgs e)
    {
        // Also returns for user typing, so intermediate text such as "-" or "2," never touches
        // Value.
        if (_updating) return;

        // allow intermediate states, we'll finalize on commit
        // ✱ no-op here; we don't write back to Value until commit
    }

    private void Entry_Commit(object sender, EventArgs e)
    {
        if (_updating) return;
        _updating = true;

        try
        {
            var raw = _entry.Text?.Trim() ?? string.Empty;
            // Empty input resets Value to Minimum; the finally block still repaints.
            if (string.IsNullOrWhiteSpace(raw))
            {
                Value = Minimum;
                return;
            }

            // Try to parse the number (handles "2,5" in some locales)
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.CurrentCulture, out var parsed))
            {
                if (IsInteger)
                    parsed = Math.Round(parsed, 0, MidpointRounding.AwayFromZero);

                // clamp and write back
                parsed = Math.Clamp(parsed, Minimum, Maximum);
                // _updating is still true here, so the paint triggered by OnValueChanged is
                // skipped and the finally block paints once.
                Value = parsed;
            }
        }
        finally
        {
            // The flag must be cleared before PaintFromValue, or the repaint would return without
            // doing anything.
            _updating = false;
            // If parse fails, revert to current Value on paint
            PaintFromValue();
        }
    }

    /// <summary>
    /// Runs Unfocus on the main thread and awaits it. Losing focus raises Unfocused, which commits
    /// any pending text.
    /// </summary>
    public async Task UnfocusEntry()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _entry.Unfocus();
        });
    }
}
