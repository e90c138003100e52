// Stand-in for Microsoft.Maui.Controls.PlatformConfiguration: platform-specific settings (Page.On<iOS>()...). The
// stand-in phone is no iOS device; the values are kept on the element as attached properties and change nothing.
namespace Microsoft.Maui.Controls
{
    public interface IConfigPlatform { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    /// <summary>What Page.On&lt;T&gt;() returns: the element seen through one platform's settings.</summary>
    public sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
    using FormsPage = Microsoft.Maui.Controls.Page;

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);

        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

        public static IPlatformElementConfiguration<iOS, FormsPage> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsPage> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }
    }
}
