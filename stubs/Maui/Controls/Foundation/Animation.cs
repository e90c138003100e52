// Stand-in for Microsoft.Maui.Controls animations: there is no screen, so every animation sets its end value
// and completes at once (finished callbacks run, nothing stays running).
namespace Microsoft.Maui.Controls;

public class Animation
{
    readonly Action<double> step;
    readonly double end;
    readonly Action finished;
    readonly List<Animation> children = new();

    public Animation() { }

    public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
    {
        step = callback; this.end = end; this.finished = finished;
    }

    /// <summary>
    /// beginAt and finishAt are ignored. In MAUI they set the child's share of the parent's run;
    /// here the child just jumps to its end value along with the parent.
    /// </summary>
    public void Add(double beginAt, double finishAt, Animation animation) => children.Add(animation);

    /// <summary>
    /// repeat is never called here. MAUI calls it after each run and starts the animation again
    /// while it returns true.
    /// </summary>
    public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
        Action<double, bool> finished = null, Func<bool> repeat = null)
    {
        RunToEnd();
        finished?.Invoke(end, false);
    }

    void RunToEnd()
    {
        step?.Invoke(end);
        children.ForEach(child => child.RunToEnd());
        finished?.Invoke();
    }
}

public static class AnimationExtensions
{
    public static bool AbortAnimation(this IAnimatable self, string handle) => false;

    public static bool AnimationIsRunning(this IAnimatable self, string handle) => false;

    public static void Animate<T>(this IAnimatable self, string name, Func<double, T> transform, Action<T> callback,
        uint rate = 16, uint length = 250, Easing easing = null, Action<T, bool> finished = null, Func<bool> repeat = null)
    {
        var value = transform(1);
        callback(value);
        finished?.Invoke(value, false);
    }
}

/// <summary>The view animations; each returns false (not cancelled) after setting the end value.</summary>
public static class ViewExtensions
{
    static Task<bool> Done => Task.FromResult(false);

    public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done; }
    public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return Done; }
    public static Task<bool> ScaleXTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.ScaleX = scale; return Done; }
    public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.Rotation = rotation; return Done; }

    public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
    {
        view.TranslationX = x; view.TranslationY = y;
        return Done;
    }

    public static void CancelAnimations(this VisualElement view) { }
}
