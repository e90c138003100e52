/*
 * Declares an Entry subtype that adds no behavior of its own.
 */
namespace Core.Elements;

public class BorderlessEntry : Entry
{
    public BorderlessEntry()
    {
    }
}
