// Stand-in for Microsoft.Maui.Controls elements: the element tree (Parent, logical children), the visual
// properties the app sets (no rendering), focus, size allocation, and the Navigation of an element's page.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

[Flags]
public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

public class Element : BindableObject
{
    public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element));
    public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element));

    readonly List<Element> logicalChildren = new();
    Element parent;

    /// <summary>
    /// AutomationId can be set any number of times here, whereas MAUI allows it to be set only once
    /// and throws on a second set.
    /// </summary>
    public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
    public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
    public Guid Id { get; } = Guid.NewGuid();

    public Element Parent
    {
        get => parent;
        set
        {
            if (parent == value) return;
            OnPropertyChanging();
            parent = value;
            SetInheritedBindingContext(parent?.BindingContext);
            OnParentSet();
            OnPropertyChanged();
        }
    }

    /// <summary>Joining a sized, shown tree gives the element its size and (once the UI queue gets to it) Loaded.</summary>
    protected virtual void OnParentSet()
    {
        if (parent == null) { VisualElement.SendLoaded(this, false); return; }
        var host = NearestVisual(parent);
        if (host is { Width: >= 0 }) VisualElement.AllocateTree(this, host.Width, host.Height);
        if (host is { IsLoaded: true })
            PhoneHost.Post(() => { if (NearestVisual(parent) is { IsLoaded: true }) VisualElement.SendLoaded(this, true); });
    }

    static VisualElement NearestVisual(Element element)
    {
        for (var e = element; e != null; e = e.Parent) if (e is VisualElement visual) return visual;
        return null;
    }

    /// <summary>The children in tree order: containers yield their content, then those added by AddLogicalChild.</summary>
    public virtual IEnumerable<Element> LogicalChildren => logicalChildren;

    public void AddLogicalChild(Element element)
    {
        if (element == null || logicalChildren.Contains(element)) return;
        logicalChildren.Add(element);
        AttachChild(element);
    }

    public void RemoveLogicalChild(Element element)
    {
        if (element != null && logicalChildren.Remove(element)) DetachChild(element);
    }

    public void ClearLogicalChildren()
    {
        foreach (var child in logicalChildren.ToList()) RemoveLogicalChild(child);
    }

    /// <summary>Makes this element the parent of the child (its BindingContext then flows down).</summary>
    protected internal void AttachChild(Element child)
    {
        if (child != null) child.Parent = this;
    }

    protected internal void DetachChild(Element child)
    {
        if (child != null && child.Parent == this) child.Parent = null;
    }

    protected override void OnBindingContextChanged()
    {
        foreach (var child in LogicalChildren.ToList()) child?.SetInheritedBindingContext(BindingContext);
        base.OnBindingContextChanged();
    }

    /// <summary>The page this element is on (itself when it is a page): the nearest page up the tree.</summary>
    internal Page FindPage()
    {
        for (var e = this; e != null; e = e.Parent) if (e is Page page) return page;
        return null;
    }
}

public class NavigableElement : Element
{
    INavigation navigation;

    /// <summary>The navigation of the element's page (that of its NavigationPage, or the modal stack).</summary>
    public INavigation Navigation => navigation ??= new ElementNavigation(this);
}

public interface IAnimatable { }

public class VisualElement : NavigableElement, IAnimatable
{
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
    public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
    public static readonly BindableProperty ScaleXProperty = BindableProperty.Create(nameof(ScaleX), typeof(double), typeof(VisualElement), 1d);
    public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
    public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
    public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);

    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
    public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
    public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
    public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
    public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
    public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
    public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
    public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
    public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
    public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
    public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }

    ResourceDictionary resources;
    public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }
    /// <summary>
    /// This is a plain list, so adding or removing a behavior does not attach it to the element.
    /// MAUI calls the behavior's OnAttachedTo and OnDetachingFrom.
    /// </summary>
    public IList<Behavior> Behaviors { get; } = new List<Behavior>();

    /// <summary>The size the host gave the element (-1 until it is on a shown page).</summary>
    public double Width { get; private set; } = -1;
    public double Height { get; private set; } = -1;

    /// <summary>Gives the element (and its subtree) a size; called when a page is shown and when an element joins a sized parent.</summary>
    internal void SizeAllocated(double width, double height)
    {
        if (width != Width || height != Height)
        {
            Width = width; Height = height;
            OnSizeAllocated(width, height);
        }
        foreach (var child in LogicalChildren.ToList()) AllocateTree(child, width, height);
    }

    /// <summary>
    /// Every descendant gets the same width and height as the host, with no measuring.
    /// WidthRequest, HeightRequest, Margin and layout options are not applied, unlike MAUI's layout
    /// pass.
    /// </summary>
    internal static void AllocateTree(Element element, double width, double height)
    {
        if (element is VisualElement visual) { visual.SizeAllocated(width, height); return; }
        foreach (var child in element.LogicalChildren.ToList()) AllocateTree(child, width, height);
    }

    protected virtual void OnSizeAllocated(double width, double height) { }

    // ---- focus ----
    public bool IsFocused { get; private set; }
    public event EventHandler<FocusEventArgs> Focused;
    public event EventHandler<FocusEventArgs> Unfocused;

    /// <summary>
    /// Any enabled, visible element takes focus here, even one such as a label or a layout. In MAUI
    /// the platform view decides, and it may refuse.
    /// </summary>
    public bool Focus()
    {
        if (IsFocused) return true;
        if (!IsEnabled || !IsVisible) return false;
        if (FindPage() is { } page) page.MoveFocus(this);
        IsFocused = true;
        OnPropertyChanged(nameof(IsFocused));
        Focused?.Invoke(this, new FocusEventArgs(this, true));
        return true;
    }

    public void Unfocus()
    {
        if (!IsFocused) return;
        IsFocused = false;
        OnPropertyChanged(nameof(IsFocused));
        Unfocused?.Invoke(this, new FocusEventArgs(this, false));
    }

    // ---- loaded ----
    public bool IsLoaded { get; private set; }
    public event EventHandler Loaded;
    public event EventHandler Unloaded;

    /// <summary>Raises Loaded/Unloaded on the element and its subtree when its page is shown or leaves the screen.</summary>
    internal static void SendLoaded(Element element, bool loaded)
    {
        if (element is VisualElement visual && visual.IsLoaded != loaded)
        {
            visual.IsLoaded = loaded;
            (loaded ? visual.Loaded : visual.Unloaded)?.Invoke(visual, EventArgs.Empty);
        }
        // A view since put into another layout (the app rebuilds a page's grid around the same views) stays loaded there.
        foreach (var child in element.LogicalChildren.ToList())
            if (loaded || child.Parent == null || child.Parent == element) SendLoaded(child, loaded);
    }
}

public class View : VisualElement, IView
{
    public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), Thickness.Zero);
    public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
    public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

    public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
    public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
    public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
    public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
}

public interface IGestureRecognizer { }
