// Stand-in for CommunityToolkit.Maui: the app imports these namespaces but uses nothing from them.
namespace CommunityToolkit.Maui.Views
{
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    internal static class NamespaceMarker { }
}
