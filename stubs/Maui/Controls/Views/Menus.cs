// Stand-in for Microsoft.Maui.Controls: menu and toolbar items, tap gestures and swipe views; no rendering.
// Host members: MenuItem/ToolbarItem SendClicked(), TapGestureRecognizer SendTapped(View), SwipeItemView
// SendInvoked(); SwipeView yields its Content and then its swipe items as logical children.
using System.Collections;
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);
        public static readonly BindableProperty CommandProperty = TextElement.CommandProperty;
        public static readonly BindableProperty CommandParameterProperty = TextElement.CommandParameterProperty;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            TextElement.Execute(Command, CommandParameter);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get; set; }
    }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = TextElement.CommandProperty;
        public static readonly BindableProperty CommandParameterProperty = TextElement.CommandParameterProperty;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        /// <summary>
        /// SendTapped fires once per call whatever this holds; MAUI counts taps and acts only after
        /// the required number.
        /// </summary>
        public int NumberOfTapsRequired { get; set; } = 1;

        public event EventHandler<TappedEventArgs> Tapped;

        /// <summary>Host: a person taps the view this recognizer is on (runs Command, then raises Tapped).</summary>
        public void SendTapped(View sender)
        {
            TextElement.Execute(Command, CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    // The actions a swipe reveals on one side of a SwipeView.
    public class SwipeItems : Element, IEnumerable<SwipeItemView>
    {
        readonly List<SwipeItemView> items = new();

        public SwipeMode Mode { get; set; }
        public SwipeBehaviorOnInvoked SwipeBehaviorOnInvoked { get; set; }
        public int Count => items.Count;

        /// <summary>
        /// Takes only SwipeItemView; MAUI's SwipeItems is a list of ISwipeItem that also holds
        /// SwipeItem, a MenuItem, and supports indexing and removal.
        /// </summary>
        public void Add(SwipeItemView item)
        {
            items.Add(item);
            AttachChild(item);
        }

        public override IEnumerable<Element> LogicalChildren => items.Concat(base.LogicalChildren);
        public IEnumerator<SwipeItemView> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SwipeItemView : ContentView
    {
        public static readonly BindableProperty CommandProperty = TextElement.CommandProperty;
        public static readonly BindableProperty CommandParameterProperty = TextElement.CommandParameterProperty;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler<EventArgs> Invoked;

        /// <summary>Host: a person swipes and picks this action (raises Invoked, runs Command, closes the swipe view).</summary>
        public void SendInvoked()
        {
            Invoked?.Invoke(this, EventArgs.Empty);
            TextElement.Execute(Command, CommandParameter);
            if (Parent is SwipeItems { SwipeBehaviorOnInvoked: not SwipeBehaviorOnInvoked.RemainOpen } side && side.Parent is SwipeView view) view.Close();
        }
    }

    public class SwipeView : ContentView
    {
        /// <summary>
        /// Only the left side exists in this stub; MAUI's SwipeView also has RightItems, TopItems
        /// and BottomItems.
        /// </summary>
        public static readonly BindableProperty LeftItemsProperty = BindableProperty.Create(nameof(LeftItems), typeof(SwipeItems), typeof(SwipeView), null,
            propertyChanged: (b, o, n) => { ((SwipeView)b).DetachChild((Element)o); ((SwipeView)b).AttachChild((Element)n); });

        public SwipeItems LeftItems { get => (SwipeItems)GetValue(LeftItemsProperty); set => SetValue(LeftItemsProperty, value); }

        /// <summary>Host: the side whose items are shown, or null while closed.</summary>
        public OpenSwipeItem? OpenItem { get; private set; }

        /// <summary>
        /// The animated argument is ignored here and OpenItem changes at once, as it does in Close.
        /// </summary>
        public void Open(OpenSwipeItem openSwipeItem, bool animated = true) => OpenItem = openSwipeItem;
        public void Close(bool animated = true) => OpenItem = null;

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(new[] { LeftItems }.OfType<Element>());
    }
}
