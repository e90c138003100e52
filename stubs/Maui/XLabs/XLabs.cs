// Stand-in for XLabs.Forms: the popup layout is a content holder; the app never shows a popup through it (its
// popups are modal pages), so there is nothing for DismissPopup to close. AutoCompleteView is only a field type.
using Microsoft.Maui.Controls;

namespace XLabs.Forms.Controls
{
    public class PopupLayout : ContentView
    {
        public PopupLayout(bool flag) { }

        public void DismissPopup() { }
    }

    public class AutoCompleteView : View { }
}

namespace XLabs.Forms.Extensions
{
    internal static class NamespaceMarker { }
}
