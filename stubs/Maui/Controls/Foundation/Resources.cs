// Stand-in for Microsoft.Maui.Controls styles, resources, behaviors, brushes and commands: kept as plain data
// (nothing is drawn, so styles and visual states change nothing); commands run their delegates.
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Brush
{
    public static implicit operator Brush(Color color) => new SolidColorBrush(color);
}

public class SolidColorBrush : Brush
{
    public SolidColorBrush(Color color) { Color = color; }
    public Color Color { get; set; }
}

public abstract class Behavior : BindableObject { }

public abstract class Behavior<T> : Behavior where T : BindableObject { }

public sealed class Setter
{
    public BindableProperty Property { get; set; }
    public object Value { get; set; }
}

public sealed class Style
{
    public Style(Type targetType) { TargetType = targetType; }
    public Type TargetType { get; }
    public IList<Setter> Setters { get; } = new List<Setter>();
}

public sealed class VisualState
{
    public string Name { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();
}

public sealed class VisualStateGroup
{
    public string Name { get; set; }
    public IList<VisualState> States { get; } = new List<VisualState>();
}

public sealed class VisualStateGroupList : List<VisualStateGroup> { }

public static class VisualStateManager
{
    public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached(
        "VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualElement), defaultValueCreator: _ => new VisualStateGroupList());
}

/// <summary>Resources by key; a Style added without a key is an implicit style for its target type.</summary>
public class ResourceDictionary : Dictionary<string, object>
{
    public void Add(Style implicitStyle) => this[implicitStyle.TargetType.FullName] = implicitStyle;
}

public class Command : ICommand
{
    readonly Action<object> execute;
    readonly Func<object, bool> canExecute;

    public Command(Action execute) : this(_ => execute()) { }
    public Command(Action<object> execute, Func<object, bool> canExecute = null)
    {
        this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        this.canExecute = canExecute;
    }

    /// <summary>
    /// Handlers added to CanExecuteChanged are discarded here, and the event never fires. MAUI's
    /// Command raises it from ChangeCanExecute, which lets bound controls query CanExecute again.
    /// </summary>
    public event EventHandler CanExecuteChanged { add { } remove { } }
    public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
    public void Execute(object parameter) => execute(parameter);
}

public sealed class Command<T> : Command
{
    public Command(Action<T> execute) : base(o => execute(Cast(o))) { }

    static T Cast(object o) => o is T t ? t : o == null ? default : (T)System.Convert.ChangeType(o, typeof(T));
}
