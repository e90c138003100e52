// Stand-in for the ZebraRfidReader library: the app only imports its namespace.
namespace ZebraRfidReader;

internal static class NamespaceMarker { }
