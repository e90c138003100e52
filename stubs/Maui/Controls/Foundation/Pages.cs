// Stand-in for Microsoft.Maui.Controls pages: Page (dialogs through PhoneHost, appearing/disappearing, back button),
// ContentPage, NavigationPage (a stack), FlyoutPage, and the Navigation every element reaches through its page.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }
    IReadOnlyList<Page> ModalStack { get; }
    Task PushAsync(Page page);
    Task<Page> PopAsync();
    Task PopToRootAsync();
    Task PushModalAsync(Page page);
    Task PushModalAsync(Page page, bool animated);
    Task<Page> PopModalAsync();
    void RemovePage(Page page);
}

/// <summary>The Navigation of an element: its nearest NavigationPage, else (a modal or lone page) the modal stack.</summary>
internal sealed class ElementNavigation : INavigation
{
    readonly Element owner;
    public ElementNavigation(Element owner) { this.owner = owner; }

    NavigationPage Host
    {
        get
        {
            for (var e = owner; e != null; e = e.Parent) if (e is NavigationPage navigationPage) return navigationPage;
            return null;
        }
    }

    Page RootPage
    {
        get
        {
            Page root = null;
            for (var e = owner; e != null; e = e.Parent) if (e is Page page) root = page;
            return root;
        }
    }

    static Application App => Application.Current ?? throw new InvalidOperationException("There is no Application.");

    public IReadOnlyList<Page> NavigationStack => Host?.Stack ?? (RootPage is { } root ? new[] { root } : Array.Empty<Page>());
    public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? Array.Empty<Page>();
    public Task PushAsync(Page page) => Host is { } host ? host.Push(page) : PushModalAsync(page);
    public Task<Page> PopAsync() => Host is { } host ? host.Pop() : PopModalAsync();
    public Task PopToRootAsync() => Host?.PopToRoot() ?? Task.CompletedTask;
    public Task PushModalAsync(Page page) => App.PushModal(page);
    /// <summary>
    /// The animated flag is ignored here. In MAUI it only chooses whether the modal transition is
    /// animated, and the page is pushed either way.
    /// </summary>
    public Task PushModalAsync(Page page, bool animated) => PushModalAsync(page);
    public Task<Page> PopModalAsync() => App.PopModal();
    public void RemovePage(Page page) => (Host ?? throw new InvalidOperationException("RemovePage needs a NavigationPage.")).Remove(page);
}

public class Page : VisualElement
{
    /// <summary>The size the phone's screen gives a shown page.</summary>
    internal const double ScreenWidth = 400, ScreenHeight = 800;

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), Thickness.Zero);

    public Page()
    {
        ToolbarItems = new ElementCollection<ToolbarItem>(AttachChild, DetachChild);
    }

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    public IList<ToolbarItem> ToolbarItems { get; }
    public override IEnumerable<Element> LogicalChildren => ToolbarItems.Concat(base.LogicalChildren);

    public event EventHandler Appearing;
    public event EventHandler Disappearing;

    /// <summary>True while the page is on screen (between its appearing and disappearing).</summary>
    internal bool IsShown { get; private set; }

    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }
    protected virtual bool OnBackButtonPressed() => false;

    /// <summary>The phone's back button: true when the page (or its navigation) handled it.</summary>
    public virtual bool SendBackButtonPressed() => OnBackButtonPressed();

    internal virtual void SendAppearing()
    {
        if (IsShown) return;
        IsShown = true;
        if (Width < 0) SizeAllocated(ScreenWidth, ScreenHeight);
        OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);
        PhoneHost.Post(() => { if (IsShown) SendLoaded(this, true); });
    }

    /// <summary>unload: false when a modal page only covers this one (it stays loaded, as on a phone).</summary>
    internal virtual void SendDisappearing(bool unload = true)
    {
        if (!IsShown) return;
        IsShown = false;
        OnDisappearing();
        Disappearing?.Invoke(this, EventArgs.Empty);
        if (unload) SendLoaded(this, false);
    }

    /// <summary>Only one element of a page has focus.</summary>
    internal void MoveFocus(VisualElement element)
    {
        if (focused != null && focused != element) focused.Unfocus();
        focused = element;
    }
    VisualElement focused;

    // ---- dialogs: handed to the phone (or a test) through PhoneHost ----
    public Task DisplayAlert(string title, string message, string cancel) =>
        PhoneHost.ShowDialog(new PhoneDialog { Kind = "alert", Title = title, Message = message, Cancel = cancel });

    public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
        await PhoneHost.ShowDialog(new PhoneDialog { Kind = "alert", Title = title, Message = message, Accept = accept, Cancel = cancel }) == accept;

    public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
        PhoneHost.ShowDialog(new PhoneDialog { Kind = "sheet", Title = title, Cancel = cancel, Destruction = destruction, Buttons = buttons ?? Array.Empty<string>() });

    public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);
}

public class TemplatedPage : Page { }

public class ContentPage : TemplatedPage
{
    public static readonly BindableProperty HideSoftInputOnTappedProperty = BindableProperty.Create(nameof(HideSoftInputOnTapped), typeof(bool), typeof(ContentPage), false);
    View content;

    /// <summary>
    /// Content is a plain field here, while MAUI's ContentPage backs it with a bindable
    /// ContentProperty. So this stub has no way to set it through SetValue or a binding.
    /// </summary>
    public View Content
    {
        get => content;
        set
        {
            if (content == value) return;
            OnPropertyChanging();
            DetachChild(content);
            content = value;
            AttachChild(content);
            OnPropertyChanged();
        }
    }

    public bool HideSoftInputOnTapped { get => (bool)GetValue(HideSoftInputOnTappedProperty); set => SetValue(HideSoftInputOnTappedProperty, value); }
    public override IEnumerable<Element> LogicalChildren => content == null ? base.LogicalChildren : base.LogicalChildren.Prepend(content);
}

public class NavigationPage : Page
{
    public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage));
    public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage));

    readonly List<Page> stack = new();

    public NavigationPage(Page root) { stack.Add(root); AttachChild(root); }

    public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
    public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
    public Page CurrentPage => stack.LastOrDefault();
    internal IReadOnlyList<Page> Stack => stack.ToList();
    public override IEnumerable<Element> LogicalChildren => CurrentPage == null ? base.LogicalChildren : base.LogicalChildren.Prepend(CurrentPage);

    /// <summary>
    /// Push, Pop and PopToRoot do their work and send the page events before they return an already
    /// completed task. MAUI's navigation tasks complete only after the platform has finished the
    /// navigation.
    /// </summary>
    internal Task Push(Page page)
    {
        if (stack.Contains(page)) throw new InvalidOperationException("The page is already on the navigation stack.");
        var previous = CurrentPage;
        stack.Add(page);
        AttachChild(page);
        OnPropertyChanged(nameof(CurrentPage));
        if (IsShown) { previous?.SendDisappearing(); page.SendAppearing(); }
        return Task.CompletedTask;
    }

    internal Task<Page> Pop()
    {
        if (stack.Count <= 1) return Task.FromResult<Page>(null);
        var page = CurrentPage;
        stack.RemoveAt(stack.Count - 1);
        OnPropertyChanged(nameof(CurrentPage));
        if (IsShown) { page.SendDisappearing(); CurrentPage.SendAppearing(); }
        DetachChild(page);
        return Task.FromResult(page);
    }

    internal Task PopToRoot()
    {
        if (stack.Count <= 1) return Task.CompletedTask;
        var top = CurrentPage;
        var removed = stack.Skip(1).ToList();
        stack.RemoveRange(1, removed.Count);
        OnPropertyChanged(nameof(CurrentPage));
        if (IsShown) { top.SendDisappearing(); CurrentPage.SendAppearing(); }
        removed.ForEach(DetachChild);
        return Task.CompletedTask;
    }

    internal void Remove(Page page)
    {
        if (!stack.Contains(page)) throw new ArgumentException("The page is not on the navigation stack.", nameof(page));
        if (page == CurrentPage) { Pop(); return; }
        stack.Remove(page);
        DetachChild(page);
    }

    internal override void SendAppearing()
    {
        base.SendAppearing();
        CurrentPage?.SendAppearing();
    }

    internal override void SendDisappearing(bool unload = true)
    {
        CurrentPage?.SendDisappearing(unload);
        base.SendDisappearing(unload);
    }

    public override bool SendBackButtonPressed()
    {
        if (CurrentPage?.SendBackButtonPressed() == true || base.SendBackButtonPressed()) return true;
        if (stack.Count <= 1) return false;
        Pop();
        return true;
    }
}

public class FlyoutPage : Page
{
    public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.TwoWay,
        propertyChanged: (b, _, _) => ((FlyoutPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));

    Page flyout, detail;

    public Page Flyout { get => flyout; set => Replace(ref flyout, value); }
    public Page Detail { get => detail; set => Replace(ref detail, value); }
    public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
    public event EventHandler IsPresentedChanged;

    public override IEnumerable<Element> LogicalChildren =>
        new[] { flyout, detail }.Where(p => p != null).Concat(base.LogicalChildren);

    void Replace(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
        if (field == value) return;
        var old = field;
        OnPropertyChanging(name);
        field = value;
        if (IsShown) old?.SendDisappearing();
        DetachChild(old);
        AttachChild(value);
        if (IsShown) value?.SendAppearing();
        OnPropertyChanged(name);
    }

    internal override void SendAppearing()
    {
        base.SendAppearing();
        flyout?.SendAppearing();
        detail?.SendAppearing();
    }

    internal override void SendDisappearing(bool unload = true)
    {
        flyout?.SendDisappearing(unload);
        detail?.SendDisappearing(unload);
        base.SendDisappearing(unload);
    }

    public override bool SendBackButtonPressed()
    {
        if (IsPresented) { IsPresented = false; return true; }
        return detail?.SendBackButtonPressed() == true || base.SendBackButtonPressed();
    }
}
