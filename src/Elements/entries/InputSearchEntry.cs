/*
 * SearchBar subclass that adds no behavior of its own.
 */
namespace Core.Elements;

public class ComboBoxEntry : SearchBar
{
    public ComboBoxEntry()
    {
        
    }
}
