/*
 * Value-changed message for the MVVM toolkit messenger, carrying one typed value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Core.Helpers
{
    public class MessageHelper<T> : ValueChangedMessage<T>
    {
        public MessageHelper(T value) : base(value){}
    }
}
