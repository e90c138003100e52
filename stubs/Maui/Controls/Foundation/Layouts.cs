// Stand-in for Microsoft.Maui.Controls layouts and content containers (Grid, stacks, AbsoluteLayout,
// ContentView, ScrollView, Frame, Border, RefreshView): they hold their children in the element tree; no measuring.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

/// <summary>A list whose adds and removes are reported to its owner (children, toolbar items, behaviors).</summary>
public class ElementCollection<T> : Collection<T>
{
    readonly Action<T> added, removed;

    public ElementCollection(Action<T> added, Action<T> removed) { this.added = added; this.removed = removed; }

    protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added(item); }
    protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); removed(old); added(item); }
    protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); removed(old); }
    protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); old.ForEach(removed); }
}

public abstract class Layout : View, IList<IView>
{
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), Thickness.Zero);

    protected Layout() { Children = CreateChildren(v => AttachChild(v as Element), v => DetachChild(v as Element)); }

    private protected virtual ElementCollection<IView> CreateChildren(Action<IView> added, Action<IView> removed) => new(added, removed);

    public IList<IView> Children { get; }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    // What AddLogicalChild gives a layout is not drawn (only its Children are): the tree shows what the screen shows.
    public override IEnumerable<Element> LogicalChildren => Children.OfType<Element>();

    public IView this[int index] { get => Children[index]; set => Children[index] = value; }
    public int Count => Children.Count;
    public bool IsReadOnly => false;
    public void Add(IView child) => Children.Add(child);
    public void Insert(int index, IView child) => Children.Insert(index, child);
    public bool Remove(IView child) => Children.Remove(child);
    public void RemoveAt(int index) => Children.RemoveAt(index);
    public void Clear() => Children.Clear();
    public bool Contains(IView child) => Children.Contains(child);
    public int IndexOf(IView child) => Children.IndexOf(child);
    public void CopyTo(IView[] array, int arrayIndex) => Children.CopyTo(array, arrayIndex);
    public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class RowDefinition
{
    public RowDefinition() { }
    public GridLength Height { get; set; } = GridLength.Star;
}

public sealed class ColumnDefinition
{
    public ColumnDefinition() { }
    public GridLength Width { get; set; } = GridLength.Star;
}

public sealed class RowDefinitionCollection : List<RowDefinition>
{
    public RowDefinitionCollection() { }
}

public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
{
    public ColumnDefinitionCollection() { }
}

public class Grid : Layout
{
    /// <summary>
    /// These attached properties are created with no value check, so a negative Row or Column, or a
    /// span below one, is simply stored. MAUI's Grid validates them and throws ArgumentException
    /// for such values.
    /// </summary>
    public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 0d);
    public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 0d);

    /// <summary>The children; Add(view, column, row) also serves the app's collection initializers.</summary>
    public sealed class GridChildren : ElementCollection<IView>
    {
        internal GridChildren(Action<IView> added, Action<IView> removed) : base(added, removed) { }
        public void Add(IView view, int left, int top) => Add(view, left, left + 1, top, top + 1);
        /// <summary>
        /// The spans are clamped to at least one instead of rejected, so left 2 with right 2 gives
        /// ColumnSpan 1, and a negative left or top is stored as given. MAUI's Grid.Add with these
        /// four bounds throws ArgumentOutOfRangeException when left or top is negative, or when
        /// right is not above left, or bottom is not above top.
        /// </summary>
        public void Add(IView view, int left, int right, int top, int bottom)
        {
            if (view is BindableObject bindable)
            {
                SetRow(bindable, top); SetColumn(bindable, left);
                SetRowSpan(bindable, Math.Max(1, bottom - top)); SetColumnSpan(bindable, Math.Max(1, right - left));
            }
            Add(view);
        }
    }

    private protected override ElementCollection<IView> CreateChildren(Action<IView> added, Action<IView> removed) => new GridChildren(added, removed);

    public new GridChildren Children => (GridChildren)base.Children;
    public RowDefinitionCollection RowDefinitions { get; set; } = new();
    public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
    public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
    public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

    public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
    public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
    public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
    public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

    public void AddRowDefinition(RowDefinition definition) => RowDefinitions.Add(definition);
    public void AddColumnDefinition(ColumnDefinition definition) => ColumnDefinitions.Add(definition);

    public void Add(IView view, int column = 0, int row = 0) => Children.Add(view, column, row);
    public void Add(IView view, int left, int right, int top, int bottom) => Children.Add(view, left, right, top, bottom);
    public void AddWithSpan(IView view, int row = 0, int column = 0, int rowSpan = 1, int columnSpan = 1) =>
        Children.Add(view, column, column + columnSpan, row, row + rowSpan);
}

public enum StackOrientation { Vertical, Horizontal }

public abstract class StackBase : Layout
{
    public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackBase), 0d);
    public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
}

public class StackLayout : StackBase
{
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
    public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
}

public class VerticalStackLayout : StackBase { }

public class HorizontalStackLayout : StackBase { }

public class AbsoluteLayout : Layout
{
    public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, -1, -1));
    public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

    public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
    public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
}

/// <summary>A view with one Content child (ContentView, ScrollView, Frame, Border, RefreshView...).</summary>
public class TemplatedView : View
{
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(TemplatedView), Thickness.Zero);
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

    private protected View ContentCore
    {
        get => content;
        set
        {
            if (content == value) return;
            OnPropertyChanging("Content");
            DetachChild(content);
            content = value;
            AttachChild(content);
            OnPropertyChanged("Content");
        }
    }
    /// <summary>
    /// ContentView and Border keep Content only in this plain field here. MAUI backs their Content
    /// with a bindable ContentProperty, so in MAUI it can also be set through SetValue or a
    /// binding, and that route does not exist in this stub.
    /// </summary>
    View content;

    public override IEnumerable<Element> LogicalChildren =>
        content == null ? base.LogicalChildren : base.LogicalChildren.Prepend(content);
}

public class ContentView : TemplatedView
{
    public View Content { get => ContentCore; set => ContentCore = value; }
}

public class ScrollView : TemplatedView
{
    public View Content { get => ContentCore; set => ContentCore = value; }
}

public class Frame : ContentView
{
    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame));
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
    public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
}

public class Border : TemplatedView
{
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border));
    public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Border), 1d);
    public static readonly BindableProperty StrokeShapeProperty = BindableProperty.Create(nameof(StrokeShape), typeof(Shapes.Shape), typeof(Border));

    public View Content { get => ContentCore; set => ContentCore = value; }
    public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
    public Shapes.Shape StrokeShape { get => (Shapes.Shape)GetValue(StrokeShapeProperty); set => SetValue(StrokeShapeProperty, value); }
}

public class RefreshView : ContentView
{
    public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay);
    public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView));
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView));

    public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
    public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }
    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
}

public readonly struct LayoutOptions
{
    public LayoutAlignment Alignment { get; }
    public bool Expands { get; }

    public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

    public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
    public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
    public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
    public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
    public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
    public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
    public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
    public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);
}
