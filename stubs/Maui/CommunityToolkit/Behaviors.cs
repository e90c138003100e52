// Stand-in for CommunityToolkit.Maui (CommunityToolkit.Maui.Behaviors and .Core): the status bar behaviour keeps
// the colour and style it is given; the phone has no status bar to paint.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent }
}

namespace CommunityToolkit.Maui.Behaviors
{
    public class StatusBarBehavior : Behavior<Page>
    {
        /// <summary>
        /// These are plain properties here, not bindable ones as in the toolkit.
        /// </summary>
        public Color StatusBarColor { get; set; }
        public StatusBarStyle StatusBarStyle { get; set; }
    }
}
