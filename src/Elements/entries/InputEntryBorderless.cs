/*
 * BorderlessEntry subclass that adds no behavior of its own.
 */
namespace Core.Elements;

public class BorderlessInputEntry : BorderlessEntry
{
    #region Variables

    #endregion

    #region Constructors
    public BorderlessInputEntry() : base()
    {
        
    }
    #endregion
}
