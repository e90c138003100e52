/*
 * Plain label whose only setup is the given text.
 */
namespace Core.Elements
{
    public class TempLabel : Label
    {
        public TempLabel(string text) { this.Text = text; }
    }
}
