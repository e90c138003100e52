// Stand-in for the platform that hosts a MAUI app: one UI thread with its own SynchronizationContext,
// dialogs and notices handed to the phone (stubs/Phone) or a test, the app's data folder, and the app start.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

/// <summary>A dialog the app shows (DisplayAlert / DisplayActionSheet), waiting for an answer.</summary>
public sealed class PhoneDialog
{
    readonly TaskCompletionSource<string> answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string Kind { get; init; } // "alert" | "sheet"
    public string Title { get; init; }
    public string Message { get; init; }
    public string Accept { get; init; }
    public string Cancel { get; init; }
    public string Destruction { get; init; }
    public string[] Buttons { get; init; } = Array.Empty<string>();
    public Task<string> Answered => answer.Task;

    public void Answer(string text)
    {
        PhoneHost.RemoveDialog(this);
        answer.TrySetResult(text);
    }
}

public static class PhoneHost
{
    static readonly object gate = new();
    static readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static readonly TimeSpan quietTime = TimeSpan.FromMilliseconds(150);
    static readonly List<PhoneDialog> dialogs = new();
    static Thread uiThread;
    static int outstanding;
    static long lastActivityTicks;

    public static string AppDataDirectory { get; set; } = Path.Combine(Environment.CurrentDirectory, "phone-data");

    // ---- UI thread ----
    public static event Action<Exception> UnhandledException;

    public static bool IsUiThread => uiThread != null && Thread.CurrentThread == uiThread;

    public static void StartUiThread()
    {
        lock (gate)
        {
            if (uiThread != null) return;
            uiThread = new Thread(RunLoop) { IsBackground = true, Name = "UI thread" };
            uiThread.Start();
        }
    }

    static void RunLoop()
    {
        SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
        foreach (var (callback, state) in queue.GetConsumingEnumerable())
        {
            try { callback(state); }
            catch (Exception ex) { Report(ex); }
            finally
            {
                Interlocked.Exchange(ref lastActivityTicks, clock.ElapsedTicks);
                Interlocked.Decrement(ref outstanding);
            }
        }
    }

    internal static void Enqueue(SendOrPostCallback callback, object state)
    {
        StartUiThread();
        Interlocked.Increment(ref outstanding);
        Interlocked.Exchange(ref lastActivityTicks, clock.ElapsedTicks);
        queue.Add((callback, state));
    }

    internal static void Report(Exception ex)
    {
        Console.Error.WriteLine($"Unhandled exception on the UI thread: {ex}");
        try { UnhandledException?.Invoke(ex); }
        catch (Exception inner) { Console.Error.WriteLine($"UnhandledException handler failed: {inner}"); }
    }

    public static void Post(Action action) => Enqueue(_ => action(), null);

    public static Task InvokeAsync(Func<Task> action)
    {
        if (IsUiThread) return action();
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(async () =>
        {
            try { await action(); done.SetResult(); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    public static Task<T> InvokeAsync<T>(Func<T> func)
    {
        if (IsUiThread) return Task.FromResult(func());
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    /// <summary>Waits until the UI queue is empty and has stayed so for a short quiet time, or a dialog waits for an answer.</summary>
    public static bool WaitIdle(TimeSpan max)
    {
        var waited = Stopwatch.StartNew();
        while (true)
        {
            if (PendingDialogs.Count > 0) return true;
            if (Volatile.Read(ref outstanding) == 0
                && clock.ElapsedTicks - Interlocked.Read(ref lastActivityTicks) >= quietTime.TotalSeconds * Stopwatch.Frequency)
                return true;
            if (waited.Elapsed >= max) return false;
            Thread.Sleep(10);
        }
    }

    sealed class UiSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state);
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) d(state);
            else InvokeAsync(() => { d(state); return true; }).GetAwaiter().GetResult();
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    // ---- the app ----
    /// <summary>Creates the app's Application (on the UI thread), runs its start (OnStart) and shows its MainPage.
    /// Like a new process, it starts with no message subscriptions left by an app the phone ran before.</summary>
    public static Application StartApp(MauiApp app) => InvokeAsync(() =>
    {
        MessagingCenter.Clear();
        var application = app.CreateApplication();
        application.SendStart();
        return application;
    }).GetAwaiter().GetResult();

    /// <summary>Closes the app as the phone does: its OnSleep runs (on the UI thread).</summary>
    public static Task StopApp(Application app) => InvokeAsync(() => { app.SendSleep(); return true; });

    /// <summary>The page on top: the top modal page, else the main page, looking into navigation and flyout pages.</summary>
    public static Page CurrentPage => Application.Current?.VisiblePage;

    // ---- dialogs ----
    public static event Action<PhoneDialog> DialogShown;

    public static IReadOnlyList<PhoneDialog> PendingDialogs { get { lock (gate) return dialogs.ToList(); } }

    internal static Task<string> ShowDialog(PhoneDialog dialog)
    {
        lock (gate) dialogs.Add(dialog);
        DialogShown?.Invoke(dialog);
        return dialog.Answered;
    }

    internal static void RemoveDialog(PhoneDialog dialog)
    {
        lock (gate) dialogs.Remove(dialog);
    }

    // ---- notices ----
    public static event Action<string, string> Noticed;

    public static void Notify(string kind, string text) => Noticed?.Invoke(kind, text);
}
