// Stand-in for CommunityToolkit.Maui (CommunityToolkit.Maui.Core.Platform): the phone has no on-screen keyboard,
// so hiding it always succeeds (the same as MAUI's HideSoftInputAsync).
using Microsoft.Maui;

namespace CommunityToolkit.Maui.Core.Platform;

public static class KeyboardExtensions
{
    public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token) => targetView.HideSoftInputAsync(token);
}
