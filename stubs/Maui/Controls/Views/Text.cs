// Stand-in for Microsoft.Maui.Controls: the text views (Label, Button, Entry, Editor, SearchBar) as bindable
// objects with MAUI's default binding modes; no rendering. The host acts on them through SendClicked/SendPressed/
// SendReleased (Button), setting Text, SendCompleted (Entry) and OnSearchButtonPressed (SearchBar).
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    // The font and text properties several views share, as MAUI shares them (one BindableProperty per name).
    internal static class TextElement
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(View), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(View), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(View), FontAttributes.None);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(View), null);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(View), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(View), TextAlignment.Start);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Element), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(Element), null);

        public static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }

    /// <summary>
    /// Lacks Body, which MAUI's NamedSize places after Large, so Header and every later name has a
    /// value one lower than in MAUI.
    /// </summary>
    public enum NamedSize { Default, Micro, Small, Medium, Large, Header, Title, Subtitle, Caption }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
        public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElement.FontFamilyProperty;
        public static readonly BindableProperty HorizontalTextAlignmentProperty = TextElement.HorizontalTextAlignmentProperty;
        public static readonly BindableProperty VerticalTextAlignmentProperty = TextElement.VerticalTextAlignmentProperty;
        public static readonly BindableProperty PaddingProperty = TextElement.PaddingProperty;
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
        public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElement.FontFamilyProperty;
        public static readonly BindableProperty PaddingProperty = TextElement.PaddingProperty;
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
        public static readonly BindableProperty CommandProperty = TextElement.CommandProperty;
        public static readonly BindableProperty CommandParameterProperty = TextElement.CommandParameterProperty;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        // A tap on a real screen gives Pressed, Released, then Clicked (and runs Command).
        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Raises Clicked before it runs Command and never checks whether the button is enabled;
        /// MAUI's Button does nothing on a click while it is disabled.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            TextElement.Execute(Command, CommandParameter);
        }
    }

    // Entry, Editor and SearchBar: text typed by a person (Text is two-way, TextChanged follows every change).
    public class InputView : View, ITextInput
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)),
            coerceValue: (b, v) => v is string text && text.Length > ((InputView)b).MaxLength ? text[..((InputView)b).MaxLength] : v);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView), null);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView), null);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);
        public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
        public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
        public static readonly BindableProperty HorizontalTextAlignmentProperty = TextElement.HorizontalTextAlignmentProperty;
        public static readonly BindableProperty VerticalTextAlignmentProperty = TextElement.VerticalTextAlignmentProperty;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false);
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(Entry), ReturnType.Default);
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry), null);
        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Create(nameof(ReturnCommandParameter), typeof(object), typeof(Entry), null);
        public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Create(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(Entry), ClearButtonVisibility.Never);

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }

        public event EventHandler Completed;

        // The return key: raises Completed and runs ReturnCommand.
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
            TextElement.Execute(ReturnCommand, ReturnCommandParameter);
        }
    }

    /// <summary>
    /// Has no Completed event here, unlike MAUI's Editor, which raises Completed when editing ends.
    /// </summary>
    public class Editor : InputView
    {
    }

    /// <summary>
    /// Has no SearchCommand, so pressing search only raises SearchButtonPressed; MAUI's SearchBar
    /// also runs SearchCommand with SearchCommandParameter when it can execute.
    /// </summary>
    public class SearchBar : InputView
    {
        public event EventHandler SearchButtonPressed;

        // The search key.
        public void OnSearchButtonPressed() => SearchButtonPressed?.Invoke(this, EventArgs.Empty);
    }
}
