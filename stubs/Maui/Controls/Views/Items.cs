// Stand-in for Microsoft.Maui.Controls: data templates, cells and the list controls (ListView, CollectionView,
// CarouselView). No rendering: a list makes one cell/view per item of ItemsSource from its ItemTemplate (or the
// template a DataTemplateSelector picks) with the item as BindingContext and the list as Parent, follows
// INotifyCollectionChanged, and yields the made cells as LogicalChildren (a carousel only the one at Position, and
// it makes its views once it is loaded, as the platform's carousel makes them when it lays itself out).
// Host members: Cells (the made cells, in item order) and Tap(item) (sets SelectedItem first, then raises
// ItemSelected/SelectionChanged, then ItemTapped).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// These enums hold fewer values than MAUI's. MAUI also has RecycleElementAndDataTemplate
    /// caching, Center and End scroll positions, Multiple selection and a Horizontal orientation,
    /// so code that uses those does not compile against this stub.
    /// </summary>
    public enum ListViewCachingStrategy { RetainElement, RecycleElement }
    public enum SeparatorVisibility { Default, None }
    public enum ScrollToPosition { MakeVisible, Start }
    public enum SelectionMode { None, Single }
    public enum ItemsLayoutOrientation { Vertical }

    public interface IItemsLayout { }

    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public double ItemSpacing { get; set; }
    }

    // Makes the content for one item: an instance of a type, or what a function returns.
    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate() { }
        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type, nonPublic: true)) { }
        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }

        /// <summary>
        /// This stub returns null from a DataTemplate built with no function, and from a
        /// DataTemplateSelector called directly. MAUI throws InvalidOperationException in both
        /// cases.
        /// </summary>
        public object CreateContent()
        {
            try { return loadTemplate?.Invoke(); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            // This stub follows a selector that returns another selector until a plain template
            // comes back. MAUI throws instead, since OnSelectTemplate must not return a
            // DataTemplateSelector.
            return template is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    // A row of a ListView. The list calls OnAppearing when it has made the cell, OnDisappearing when it drops it.
    public abstract class Cell : Element
    {
        // The app's cells name these unqualified for the views they build; they are the VisualElement properties.
        public static readonly BindableProperty BackgroundColorProperty = VisualElement.BackgroundColorProperty;
        public static readonly BindableProperty OpacityProperty = VisualElement.OpacityProperty;
        public static readonly BindableProperty IsVisibleProperty = VisualElement.IsVisibleProperty;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();
    }

    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                if (view == value) return;
                DetachChild(view);
                view = value;
                AttachChild(view);
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => (view == null ? Enumerable.Empty<Element>() : new Element[] { view }).Concat(base.LogicalChildren);
    }

    // What the list controls share: items, template, the made cells, header and empty view.
    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).RemakeCells());
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Reparent(o, n));
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Reparent(o, n));

        readonly List<(object Item, Element Cell)> made = new();
        bool syncing, again;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }

        /// <summary>Host: the cells (ListView) or views made for the items, in item order.</summary>
        public IReadOnlyList<Element> Cells => made.Select(m => m.Cell).ToList();

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                var shown = ShownCells().ToList();
                var extra = shown.Count == 0 ? EmptyView : null;
                return new[] { Header, extra }.OfType<Element>().Concat(shown).Concat(base.LogicalChildren);
            }
        }

        private protected virtual IEnumerable<Element> ShownCells() => made.Select(m => m.Cell);

        /// <summary>Host: a person taps the row of this item.</summary>
        public virtual void Tap(object item) { }

        private protected int IndexOf(object item) => made.FindIndex(m => Equals(m.Item, item));
        private protected int Count => made.Count;
        private protected Element CellAt(int index) => index >= 0 && index < made.Count ? made[index].Cell : null;
        private protected void RaiseScrolled(int index) =>
            Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = index, CenterItemIndex = index, LastVisibleItemIndex = index });

        void Reparent(object oldValue, object newValue)
        {
            if (oldValue is Element o) DetachChild(o);
            if (newValue is Element n) AttachChild(n);
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            SyncCells();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (PhoneHost.IsUiThread) SyncCells(); else PhoneHost.Post(SyncCells);
        }

        void RemakeCells()
        {
            foreach (var (_, cell) in made.ToList()) Drop(cell);
            made.Clear();
            SyncCells();
        }

        // Brings the cells in line with the items: keeps the cell of an item still there, makes cells for new items.
        // A handler that changes the items while cells appear gets another pass once this one is done.
        private protected void SyncCells()
        {
            if (this is CarouselView && !IsLoaded) return;
            if (syncing) { again = true; return; }
            syncing = true;
            try { do { again = false; SyncOnce(); } while (again); }
            finally { syncing = false; }
        }

        void SyncOnce()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var old = made.ToList();
            made.Clear();
            var fresh = new List<int>();
            foreach (var item in items)
            {
                int at = old.FindIndex(m => ReferenceEquals(m.Item, item) || (item is ValueType or string && Equals(m.Item, item)));
                if (at >= 0) { made.Add(old[at]); old.RemoveAt(at); continue; }
                var cell = MakeCell(item);
                if (cell == null) continue;
                fresh.Add(made.Count);
                made.Add((item, cell));
            }
            foreach (var (_, cell) in old) Drop(cell);
            OnCellsChanged();
            foreach (var (item, cell) in fresh.Select(i => made[i]).ToList())
            {
                AttachChild(cell);
                if (IsLoaded) VisualElement.SendLoaded(cell, true);
                (cell as Cell)?.SendAppearing();
                OnItemAppearing(item, IndexOf(item));
            }
        }

        Element MakeCell(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template != null ? template.CreateContent() as Element : DefaultCell(item);
            if (content != null) content.BindingContext = item;
            return content;
        }

        void Drop(Element cell)
        {
            (cell as Cell)?.SendDisappearing();
            if (IsLoaded) VisualElement.SendLoaded(cell, false);
            DetachChild(cell);
        }

        // Without a template an item shows as its text.
        private protected virtual Element DefaultCell(object item) => new Label { Text = item?.ToString() };
        private protected virtual void OnItemAppearing(object item, int index) { }
        private protected virtual void OnCellsChanged() { }
    }

    /// <summary>
    /// In this stub ListView shares ItemsView with CollectionView and CarouselView. In MAUI,
    /// ListView derives from ItemsView&lt;Cell&gt;, a separate class, so code that treats all three
    /// as one ItemsView works only against this stub.
    /// </summary>
    public class ListView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), null);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

        public ListView() : this(ListViewCachingStrategy.RetainElement) { }
        public ListView(ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        public ListViewCachingStrategy CachingStrategy { get; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

        public void BeginRefresh() => IsRefreshing = true;
        public void EndRefresh() => IsRefreshing = false;

        // Every row is on the (unrendered) screen: there is nothing to scroll.
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        public override void Tap(object item)
        {
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, IndexOf(item)));
        }

        private protected override Element DefaultCell(object item) => new ViewCell { View = base.DefaultCell(item) as View };
        private protected override void OnItemAppearing(object item, int index) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, index));
    }

    public class CollectionView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(CollectionView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CollectionView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CollectionView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(AsSelection(o), AsSelection(n))));
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(CollectionView), null,
            defaultValueCreator: _ => new LinearItemsLayout(ItemsLayoutOrientation.Vertical));

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        static IReadOnlyList<object> AsSelection(object item) => item == null ? Array.Empty<object>() : new[] { item };

        // Tapping selects the item, unless the list takes no selection.
        public override void Tap(object item)
        {
            if (SelectionMode != SelectionMode.None) SelectedItem = item;
        }
    }

    // Shows one item at a time, the one at Position; moving raises Scrolled.
    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged());
        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsBounceEnabledProperty = BindableProperty.Create(nameof(IsBounceEnabled), typeof(bool), typeof(CarouselView), true);

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public bool IsBounceEnabled { get => (bool)GetValue(IsBounceEnabledProperty); set => SetValue(IsBounceEnabledProperty, value); }
        public ObservableCollection<View> VisibleViews { get; } = new();

        public CarouselView() { Loaded += (_, _) => SyncCells(); }

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            if (index >= 0 && index < Count) Position = index;
        }

        private protected override IEnumerable<Element> ShownCells() => CellAt(Position) is { } cell ? new[] { cell } : Enumerable.Empty<Element>();

        /// <summary>
        /// This stub raises only Scrolled when Position changes. MAUI's CarouselView also raises
        /// PositionChanged and updates CurrentItem with CurrentItemChanged, and this class has none
        /// of these.
        /// </summary>
        void OnPositionChanged()
        {
            OnCellsChanged();
            if (IsLoaded && CellAt(Position) is { } cell) VisualElement.SendLoaded(cell, true);
            RaiseScrolled(Position);
        }

        private protected override void OnCellsChanged()
        {
            VisibleViews.Clear();
            if (CellAt(Position) is View view) VisibleViews.Add(view);
        }
    }
}
