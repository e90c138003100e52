// Stand-in for Microsoft.Maui.Controls.MessagingCenter and Device: in-process publish/subscribe (a message reaches
// the subscribers of its name and sender/argument types, on the sender's thread) and the main-thread helper.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

public static class MessagingCenter
{
    sealed record Subscription(object Subscriber, string Message, Type SenderType, Type ArgsType, object Source, Action<object, object> Callback);

    /// <summary>
    /// Subscribers and callbacks are held here by strong reference, so a subscriber that never
    /// unsubscribes stays alive and keeps getting messages. MAUI's MessagingCenter holds
    /// subscribers through weak references and drops those that have been collected.
    /// </summary>
    static readonly List<Subscription> subscriptions = new();

    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
        Add(subscriber, message, typeof(TSender), null, source, (s, _) => callback((TSender)s));

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
        Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

    public static void Send<TSender>(TSender sender, string message) where TSender : class =>
        Deliver(sender, message, typeof(TSender), null, null);

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
        Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

    public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class =>
        Remove(subscriber, message, typeof(TSender), null);

    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
        Remove(subscriber, message, typeof(TSender), typeof(TArgs));

    static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        ArgumentNullException.ThrowIfNull(callback);
        lock (subscriptions) subscriptions.Add(new(subscriber, message, senderType, argsType, source, callback));
    }

    /// <summary>A new app starts as a new process would: with no subscriptions of an app before it.</summary>
    internal static void Clear()
    {
        lock (subscriptions) subscriptions.Clear();
    }

    static void Remove(object subscriber, string message, Type senderType, Type argsType)
    {
        lock (subscriptions)
            subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == senderType && s.ArgsType == argsType);
    }

    static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
    {
        ArgumentNullException.ThrowIfNull(sender);
        List<Subscription> targets;
        lock (subscriptions)
            targets = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                && (s.Source == null || s.Source == sender)).ToList();
        foreach (var target in targets)
        {
            bool stillSubscribed;
            lock (subscriptions) stillSubscribed = subscriptions.Contains(target);
            if (stillSubscribed) target.Callback(sender, args);
        }
    }
}

public static class Device
{
    public static void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

    /// <summary>The font size MAUI gives a named size on Android.</summary>
    public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
    };
}
