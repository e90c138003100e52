// Stand-in for Microsoft.Maui.Controls bindable objects: values kept per BindableProperty, change callbacks,
// PropertyChanged, and the BindingContext that flows from parent to child elements.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
public delegate object CoerceValueDelegate(BindableObject bindable, object value);
public delegate object CreateDefaultValueDelegate(BindableObject bindable);

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public sealed class BindableProperty
{
    public string PropertyName { get; private init; }
    public Type ReturnType { get; private init; }
    public Type DeclaringType { get; private init; }
    public object DefaultValue { get; private init; }
    public BindingMode DefaultBindingMode { get; private init; }
    internal ValidateValueDelegate ValidateValue { get; private init; }
    internal BindingPropertyChangedDelegate PropertyChanged { get; private init; }
    internal BindingPropertyChangingDelegate PropertyChanging { get; private init; }
    internal CoerceValueDelegate CoerceValue { get; private init; }
    internal CreateDefaultValueDelegate DefaultValueCreator { get; private init; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) => new()
    {
        PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
        DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
        DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
        ValidateValue = validateValue, PropertyChanged = propertyChanged, PropertyChanging = propertyChanging,
        CoerceValue = coerceValue, DefaultValueCreator = defaultValueCreator,
    };

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
        Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
            propertyChanging, coerceValue, defaultValueCreator);

    /// <summary>Brings a value to the property's type the way MAUI's type conversion does for the app's values.</summary>
    internal object ConvertValue(object value)
    {
        if (value == null || ReturnType.IsInstanceOfType(value)) return value;
        var target = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
        if (target.IsInstanceOfType(value)) return value;
        if (target == typeof(string)) return value.ToString();
        var implicitOp = target.GetMethods().Concat(value.GetType().GetMethods()).FirstOrDefault(m => m.IsStatic
            && m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
        if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
        if (target.IsEnum) return Enum.ToObject(target, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        throw new ArgumentException($"Value of type {value.GetType()} does not fit property {PropertyName} ({ReturnType}).");
    }

    public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";
}

public abstract class BindableObject : INotifyPropertyChanged
{
    sealed class Slot
    {
        public object Value;
        public bool IsSet;
        public BindingExpression Binding;
    }

    public static readonly BindableProperty BindingContextProperty =
        BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

    readonly Dictionary<BindableProperty, Slot> slots = new();
    object bindingContext;
    bool ownBindingContext;

    public event PropertyChangedEventHandler PropertyChanged;
    public event PropertyChangingEventHandler PropertyChanging;
    public event EventHandler BindingContextChanged;

    public IDispatcher Dispatcher => Dispatching.Dispatcher.Current;

    public object BindingContext
    {
        get => bindingContext;
        set
        {
            ownBindingContext = true;
            ChangeBindingContext(value);
        }
    }

    /// <summary>Gives this object its parent's context unless it has one of its own.</summary>
    internal void SetInheritedBindingContext(object value)
    {
        if (!ownBindingContext) ChangeBindingContext(value);
    }

    void ChangeBindingContext(object value)
    {
        if (ReferenceEquals(bindingContext, value)) return;
        OnPropertyChanging(nameof(BindingContext));
        bindingContext = value;
        foreach (var slot in slots.Values.Where(s => s.Binding != null).ToList()) slot.Binding.Apply();
        OnBindingContextChanged();
        OnPropertyChanged(nameof(BindingContext));
    }

    protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

    public object GetValue(BindableProperty property)
    {
        if (property == BindingContextProperty) return BindingContext;
        if (slots.TryGetValue(property, out var slot) && (slot.IsSet || slot.Value != null)) return slot.Value;
        if (property.DefaultValueCreator == null) return property.DefaultValue;
        slot ??= slots[property] = new Slot();
        return slot.Value = property.DefaultValueCreator(this);
    }

    public bool IsSet(BindableProperty property) => slots.TryGetValue(property, out var slot) && slot.IsSet;

    /// <summary>Setting a value by hand drops a one-way binding of the property; a two-way binding passes it to its source.</summary>
    public void SetValue(BindableProperty property, object value)
    {
        if (property == BindingContextProperty) { BindingContext = value; return; }
        if (slots.TryGetValue(property, out var slot) && slot.Binding != null)
        {
            if (slot.Binding.Mode is BindingMode.TwoWay or BindingMode.OneWayToSource)
            {
                if (SetValueCore(property, value)) slot.Binding.UpdateSource();
                return;
            }
            RemoveBinding(property);
        }
        SetValueCore(property, value);
    }

    /// <summary>Stores the value and raises the change notifications; false when the value did not change.</summary>
    internal bool SetValueCore(BindableProperty property, object value)
    {
        value = property.ConvertValue(value);
        if (property.ValidateValue != null && !property.ValidateValue(this, value))
            throw new ArgumentException($"Value is not valid for {property}.", nameof(value));
        if (property.CoerceValue != null) value = property.CoerceValue(this, value);
        var old = GetValue(property);
        if (!slots.TryGetValue(property, out var slot)) slots[property] = slot = new Slot();
        slot.IsSet = true;
        if (Equals(old, value)) { slot.Value = value; return false; }
        property.PropertyChanging?.Invoke(this, old, value);
        OnPropertyChanging(property.PropertyName);
        slot.Value = value;
        property.PropertyChanged?.Invoke(this, old, value);
        OnPropertyChanged(property.PropertyName);
        return true;
    }

    public void ClearValue(BindableProperty property)
    {
        // Unlike MAUI's ClearValue, no PropertyChanging notification is raised here, neither the
        // property's PropertyChanging callback nor the PropertyChanging event; only the changed
        // notifications fire.
        if (!slots.TryGetValue(property, out var slot) || !slot.IsSet) return;
        var old = slot.Value;
        slot.IsSet = false;
        slot.Value = null;
        var now = GetValue(property);
        if (Equals(old, now)) return;
        property.PropertyChanged?.Invoke(this, old, now);
        OnPropertyChanged(property.PropertyName);
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
    {
        RemoveBinding(targetProperty);
        if (!slots.TryGetValue(targetProperty, out var slot)) slots[targetProperty] = slot = new Slot();
        slot.Binding = new BindingExpression(this, targetProperty, binding);
        slot.Binding.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        if (!slots.TryGetValue(property, out var slot) || slot.Binding == null) return;
        slot.Binding.Remove();
        slot.Binding = null;
    }

    /// <summary>Sets the light or the dark colour, after the app's requested theme (MAUI has it as an extension;
    /// the app also calls it unqualified inside its controls, and with a type argument, so it is a member here).</summary>
    public void SetAppThemeColor(BindableProperty targetProperty, Color light, Color dark) => SetAppThemeColor<Color>(targetProperty, light, dark);

    /// <summary>
    /// The value is picked once, from the theme at the time of the call. MAUI's SetAppThemeColor
    /// follows later theme changes, while here changing UserAppTheme leaves the colour as it was.
    /// </summary>
    public void SetAppThemeColor<T>(BindableProperty targetProperty, T light, T dark) =>
        SetValue(targetProperty, Application.Current?.RequestedTheme == ApplicationModel.AppTheme.Dark ? dark : light);
}
