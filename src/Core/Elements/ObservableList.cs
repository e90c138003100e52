using System.Collections.ObjectModel;

namespace Core.Elements
{
    // List source for the serial and data lists; notifies the list views of changes.
    public class ObservableList<T> : ObservableCollection<T>
    {
    }
}
