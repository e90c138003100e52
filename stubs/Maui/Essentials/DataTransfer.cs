// Stand-in for Microsoft.Maui.Essentials (Microsoft.Maui.ApplicationModel.DataTransfer): the app only imports the
// namespace, so it holds nothing but this marker.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

internal static class NamespaceMarker { }
