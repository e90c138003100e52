/*
 * Immutable wrapper carrying a single text message, set once through the constructor.
 */
namespace Core.Helpers
{
    public class SimpleMessage
    {
        string message;

        public string Message { get { return message; } }

        public SimpleMessage(string message)
        {
            this.message = message;
        }
    }
}
