/*
 * Read-only pair of a text message and a typed payload, both fixed at construction.
 */
namespace Core.Helpers
{
    public class ComplexMessage<T>
    {
        string message;
        T data;

        public string Message { get { return message; } }
        public T Data { get { return data; } }

        public ComplexMessage(string message, T data)
        {
            this.message = message;
            this.data = data;
        }
    }
}
