/*
 * Base button for the dialog and popup buttons: rounds corners to 5, requests height 50 and pads
 * 10 on every side. Padding is redeclared as a bindable property whose change callback copies each
 * new value onto the underlying Button.Padding, so setting or binding it reaches the native
 * button.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Core.Elements {
    public class EnhancedButton : Button
    {
        public static BindableProperty PaddingProperty =
                BindableProperty.Create(
                    nameof(Padding),
                    typeof(Thickness),
                    typeof(EnhancedButton),
                    default(Thickness),
                    BindingMode.OneWay,
                    propertyChanged: (bindable, oldValue, newValue) => ((Button)bindable).Padding = (Thickness)newValue);

        /// <summary>
        /// `new` hides Button.Padding; code holding the object as a plain Button writes the base
        /// property directly and bypasses PaddingProperty.
        /// </summary>
        new public Thickness Padding
        {
            set { SetValue(PaddingProperty, value); }
            get { return (Thickness)GetValue(PaddingProperty); }
        }

        public EnhancedButton() : base()
        {
            CornerRadius = 5;
            Padding = new Thickness(10, 10, 10, 10);
            HeightRequest = 50.0;
        }
    }
}
