// Stand-in for Microsoft.Maui (core): the value types and enums the controls use (thickness, grid lengths,
// layout options, corner radius, alignments, keyboards, easing). Plain data, no rendering.
namespace Microsoft.Maui;

public struct Thickness
{
    public double Left { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }

    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
    public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

    public static Thickness Zero => new(0);
    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
}

public enum GridUnitType { Absolute, Star, Auto }

public readonly struct GridLength
{
    public double Value { get; }
    public GridUnitType GridUnitType { get; }

    public GridLength(double value) : this(value, GridUnitType.Absolute) { }
    /// <summary>
    /// Accepts any value here, including a negative value or NaN; MAUI's GridLength throws
    /// ArgumentException for either.
    /// </summary>
    public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

    public static readonly GridLength Auto = new(1, GridUnitType.Auto);
    public static readonly GridLength Star = new(1, GridUnitType.Star);
    public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
    public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? $"{Value}*" : $"{Value}";
}

public enum LayoutAlignment { Start, Center, End, Fill }

public struct CornerRadius
{
    public double TopLeft { get; }
    public double TopRight { get; }
    public double BottomLeft { get; }
    public double BottomRight { get; }

    public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
    public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
    {
        TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight;
    }
}

public enum TextAlignment { Start, Center, End }

/// <summary>
/// Lacks CharacterWrap, which MAUI places after WordWrap, so HeadTruncation and the later names
/// have values one lower than in MAUI.
/// </summary>
public enum LineBreakMode { NoWrap, WordWrap, HeadTruncation, TailTruncation, MiddleTruncation }

public enum ClearButtonVisibility { Never, WhileEditing }

public enum ReturnType { Default, Done }

public enum Aspect { AspectFit, AspectFill }

public enum SwipeMode { Reveal }

public enum SwipeBehaviorOnInvoked { Auto, Close, RemainOpen }

public enum OpenSwipeItem { LeftItems }

public class Keyboard
{
    public string Name { get; }
    Keyboard(string name) { Name = name; }

    public static Keyboard Default { get; } = new("Default");
    public static Keyboard Plain { get; } = new("Plain");
    public static Keyboard Numeric { get; } = new("Numeric");
    public static Keyboard Email { get; } = new("Email");
    public override string ToString() => Name;
}

/// <summary>An easing curve, by name: animations complete at once, so no curve is evaluated.</summary>
public class Easing
{
    public static readonly Easing Linear = new(), SinIn = new(), SinInOut = new(), BounceOut = new();
}

/// <summary>A view as the layouts see it.</summary>
public interface IView { }

/// <summary>A control that takes typed text (Entry, Editor, SearchBar).</summary>
public interface ITextInput
{
    string Text { get; set; }
}

public static class SoftInputExtensions
{
    /// <summary>The phone has no on-screen keyboard: there is nothing to hide.</summary>
    public static Task<bool> HideSoftInputAsync(this ITextInput targetView, CancellationToken token) => Task.FromResult(true);
}
