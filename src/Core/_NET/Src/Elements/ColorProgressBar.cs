/*
 * ProgressBar subclass adding a BarColor property backed by a bindable property, so it can be set
 * through bindings or styles; it defaults to null and binds two-way.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Core.Elements;

public class ColorProgressBar : ProgressBar
{
    public static BindableProperty BarColorProperty = BindableProperty.Create(
        propertyName: nameof(BarColor), returnType: typeof(Color), declaringType: typeof(ColorProgressBar), defaultValue: default(Color), defaultBindingMode: BindingMode.TwoWay);

    public Color BarColor
    {
        get { return (Color)GetValue(BarColorProperty); }
        set { SetValue(BarColorProperty, value); }
    }
}
