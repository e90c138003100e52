// Stand-in for Microsoft.Maui.Dispatching: the dispatcher of the phone's one UI thread.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
    bool Dispatch(Action action);
}

public sealed class Dispatcher : IDispatcher
{
    public static IDispatcher Current { get; } = new Dispatcher();

    /// <summary>Queues the action on the UI thread (also when called from it).</summary>
    public bool Dispatch(Action action)
    {
        PhoneHost.Post(action);
        return true;
    }
}

public static class DispatcherExtensions
{
    public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        dispatcher.Dispatch(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    public static Task DispatchAsync(this IDispatcher dispatcher, Action action) =>
        dispatcher.DispatchAsync(() => { action(); return true; });

    public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> funcTask) =>
        dispatcher.DispatchAsync<Task>(funcTask).Unwrap();
}
