// Stand-in for Microsoft.Maui.Controls bindings: a (dotted) path read from the BindingContext or a source,
// followed through INotifyPropertyChanged, with converter and string format; two-way bindings write back.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string StringFormat { get; set; }
}

public sealed class Binding : BindingBase
{
    public const string SelfPath = ".";

    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
        object converterParameter = null, string stringFormat = null, object source = null)
    {
        Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
        StringFormat = stringFormat; Source = source;
    }

    public string Path { get; set; }
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
    public object Source { get; set; }

    /// <summary>Reads the path from a source object once (no listening), e.g. for Picker.ItemDisplayBinding.</summary>
    internal object Evaluate(object source)
    {
        object value = source;
        foreach (var part in BindingExpression.Split(Path))
            value = BindingExpression.Read(value, part, out _);
        if (Converter != null) value = Converter.Convert(value, typeof(object), ConverterParameter, CultureInfo.CurrentUICulture);
        return StringFormat != null ? string.Format(StringFormat, value) : value;
    }
}

/// <summary>One binding applied to one target property.</summary>
internal sealed class BindingExpression
{
    readonly BindableObject target;
    readonly BindableProperty property;
    readonly List<(INotifyPropertyChanged Owner, PropertyChangedEventHandler Handler)> listeners = new();
    object leafOwner;
    PropertyInfo leafProperty;
    bool updatingSource, removed;

    public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
    {
        this.target = target; this.property = property; Binding = binding;
        Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
    }

    public BindingBase Binding { get; }
    public BindingMode Mode { get; }
    Binding Path => Binding as Binding;

    /// <summary>
    /// A null or blank path reads the source itself here, whereas MAUI's Binding constructor throws
    /// for such a path.
    /// </summary>
    internal static string[] Split(string path) =>
        string.IsNullOrWhiteSpace(path) || path.Trim() == Controls.Binding.SelfPath
            ? Array.Empty<string>()
            : path.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    internal static object Read(object owner, string part, out PropertyInfo info)
    {
        info = null;
        if (owner == null) return null;
        // Only plain public properties are followed. An indexer part such as Items[0] is looked up
        // here as a property of that name and gives null, and indexers are never read, unlike MAUI
        // paths.
        info = owner.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
        return info?.GetIndexParameters().Length == 0 ? info.GetValue(owner) : null;
    }

    /// <summary>Reads the path from the current source, listens along it, and sets the target property.</summary>
    public void Apply()
    {
        Detach();
        var source = Path?.Source ?? target.BindingContext;
        if (removed || source == null) return;
        object value = source;
        leafOwner = null; leafProperty = null;
        var parts = Split(Path?.Path);
        for (var i = 0; i < parts.Length && value != null; i++)
        {
            if (value is INotifyPropertyChanged notifying && Mode != BindingMode.OneTime) Listen(notifying, parts[i]);
            var owner = value;
            value = Read(owner, parts[i], out var info);
            if (i == parts.Length - 1) { leafOwner = owner; leafProperty = info; }
        }
        if (Mode == BindingMode.OneWayToSource) { UpdateSource(); return; }
        if (Path?.Converter != null)
            value = Path.Converter.Convert(value, property.ReturnType, Path.ConverterParameter, CultureInfo.CurrentUICulture);
        if (Binding.StringFormat != null) value = string.Format(Binding.StringFormat, value);
        if (!updatingSource) target.SetValueCore(property, value ?? property.DefaultValue);
    }

    void Listen(INotifyPropertyChanged owner, string part)
    {
        PropertyChangedEventHandler handler = (_, e) =>
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != part) return;
            if (PhoneHost.IsUiThread) Apply();
            else PhoneHost.Post(Apply);
        };
        owner.PropertyChanged += handler;
        listeners.Add((owner, handler));
    }

    /// <summary>Writes the target's value back to the source property (two-way and one-way-to-source).</summary>
    public void UpdateSource()
    {
        if (leafOwner == null || leafProperty == null || !leafProperty.CanWrite) return;
        var value = target.GetValue(property);
        var type = leafProperty.PropertyType;
        if (Path?.Converter != null)
            value = Path.Converter.ConvertBack(value, type, Path.ConverterParameter, CultureInfo.CurrentUICulture);
        var nonNullable = Nullable.GetUnderlyingType(type) ?? type;
        if (value != null && !type.IsInstanceOfType(value))
        {
            if (value is string text && text.Length == 0 && nonNullable != type) value = null;
            else
            {
                try { value = System.Convert.ChangeType(value, nonNullable, CultureInfo.CurrentCulture); }
                catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException) { return; }
            }
        }
        updatingSource = true;
        try { leafProperty.SetValue(leafOwner, value); }
        finally { updatingSource = false; }
    }

    /// <summary>The binding is taken off its target: it stops listening, also to changes already queued.</summary>
    public void Remove()
    {
        removed = true;
        Detach();
    }

    void Detach()
    {
        foreach (var (owner, handler) in listeners) owner.PropertyChanged -= handler;
        listeners.Clear();
    }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
        BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null) =>
        self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
}
