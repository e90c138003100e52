/*
 * Minimal EnhancedButton whose caption doubles as its ClassId, with no suffix added.
 */
namespace Core.Elements {
    public class DialogButton : EnhancedButton
    {
        public DialogButton(string text) : base()
        {
            this.Text = text;
            this.ClassId = text;
        }
    }
}
