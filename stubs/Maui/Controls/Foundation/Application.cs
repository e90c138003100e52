// Stand-in for Microsoft.Maui.Controls.Application: the app object with its main page and the window's modal
// stack; PhoneHost.StartApp starts it (OnStart, then the main page appears).
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

public class Application : Element
{
    readonly List<Page> modalStack = new();
    Page mainPage;
    bool started;

    public Application() { Current = this; }

    public static Application Current { get; set; }

    public AppTheme UserAppTheme { get; set; }
    /// <summary>
    /// With no user theme set, this stub always reports Light, whereas MAUI reports the device's
    /// current theme.
    /// </summary>
    public AppTheme RequestedTheme => UserAppTheme == AppTheme.Unspecified ? AppTheme.Light : UserAppTheme;


    /// <summary>Setting it replaces the window's page (and closes the modal pages).</summary>
    public Page MainPage
    {
        get => mainPage;
        set
        {
            if (mainPage == value) return;
            OnPropertyChanging();
            foreach (var modal in modalStack.AsEnumerable().Reverse().ToList()) { modal.SendDisappearing(); DetachChild(modal); }
            modalStack.Clear();
            var old = mainPage;
            old?.SendDisappearing();
            DetachChild(old);
            mainPage = value;
            AttachChild(value);
            if (started) value?.SendAppearing();
            OnPropertyChanged();
        }
    }

    public override IEnumerable<Element> LogicalChildren =>
        (mainPage == null ? modalStack : modalStack.Prepend(mainPage)).Concat(base.LogicalChildren);

    protected virtual void OnStart() { }
    protected virtual void OnSleep() { }
    protected virtual void OnResume() { }

    internal void SendStart()
    {
        started = true;
        OnStart();
        (modalStack.LastOrDefault() ?? mainPage)?.SendAppearing();
    }

    internal void SendSleep() => OnSleep();

    internal IReadOnlyList<Page> ModalStack => modalStack.ToList();

    Page TopPage => modalStack.LastOrDefault() ?? mainPage;

    /// <summary>The page a person sees: the top page, looking into navigation and flyout pages.</summary>
    internal Page VisiblePage
    {
        get
        {
            var page = TopPage;
            while (true)
            {
                if (page is NavigationPage { CurrentPage: { } current }) page = current;
                else if (page is FlyoutPage flyoutPage && (flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail) is { } shown) page = shown;
                else return page;
            }
        }
    }

    internal Task PushModal(Page page)
    {
        if (modalStack.Contains(page)) throw new InvalidOperationException("The page is already on the modal stack.");
        var previous = TopPage;
        modalStack.Add(page);
        AttachChild(page);
        if (started) { previous?.SendDisappearing(unload: false); page.SendAppearing(); }
        return Task.CompletedTask;
    }

    internal Task<Page> PopModal()
    {
        if (modalStack.Count == 0) return Task.FromException<Page>(new InvalidOperationException("PopModalAsync failed: the modal stack is empty."));
        var page = modalStack[^1];
        modalStack.RemoveAt(modalStack.Count - 1);
        if (started) { page.SendDisappearing(); TopPage?.SendAppearing(); }
        DetachChild(page);
        return Task.FromResult(page);
    }
}
