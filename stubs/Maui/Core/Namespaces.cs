// Stand-in for Microsoft.Maui.Layouts and Microsoft.Maui.Platform: the few types the app names from them.
namespace Microsoft.Maui.Layouts
{
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2,
        PositionProportional = XProportional | YProportional,
    }
}

namespace Microsoft.Maui.Platform
{
    /// <summary>Platform view helpers; the phone has no platform views, so it is empty.</summary>
    public static class ElementExtensions { }
}
