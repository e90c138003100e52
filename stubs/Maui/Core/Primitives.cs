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

    public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
}

public enum TextAlignment { Start, Center, End, Justify }

public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

public enum ClearButtonVisibility { Never, WhileEditing }

public enum ReturnType { Default, Done, Go, Next, Search, Send }

public enum Aspect { AspectFit, AspectFill, Fill, Center }

public enum SwipeMode { Reveal, Execute }

public enum SwipeBehaviorOnInvoked { Auto, Close, RemainOpen }

public enum OpenSwipeItem { LeftItems, TopItems, RightItems, BottomItems }

public class Keyboard
{
    public string Name { get; }
    Keyboard(string name) { Name = name; }

    public static Keyboard Default { get; } = new("Default");
    public static Keyboard Plain { get; } = new("Plain");
    public static Keyboard Text { get; } = new("Text");
    public static Keyboard Numeric { get; } = new("Numeric");
    public static Keyboard Email { get; } = new("Email");
    public override string ToString() => Name;
}

/// <summary>An easing curve: maps animation progress 0..1 to eased progress.</summary>
public class Easing
{
    readonly Func<double, double> easingFunc;
    public Easing(Func<double, double> easingFunc) { this.easingFunc = easingFunc; }
    public double Ease(double v) => easingFunc(v);

    public static readonly Easing Linear = new(x => x);
    public static readonly Easing SinIn = new(x => 1 - Math.Cos(x * Math.PI / 2));
    public static readonly Easing SinInOut = new(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
    public static readonly Easing BounceOut = new(p =>
    {
        if (p < 1 / 2.75) return 7.5625 * p * p;
        if (p < 2 / 2.75) { p -= 1.5 / 2.75; return 7.5625 * p * p + .75; }
        if (p < 2.5 / 2.75) { p -= 2.25 / 2.75; return 7.5625 * p * p + .9375; }
        p -= 2.625 / 2.75; return 7.5625 * p * p + .984375;
    });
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
