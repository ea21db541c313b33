// Part of the phone stand-in: the one UI thread of the process, with its dispatcher and
// synchronization context. It counts queued work and unfinished async void handlers, so the
// phone knows when the app has settled after an input.
using System.Collections.Concurrent;

namespace Phone;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;
    private int pending;
    private int asyncHandlers;

    public UiThread(Action<Exception> onError)
    {
        thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { onError(e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsIdle => Volatile.Read(ref pending) == 0;
    public int AsyncHandlers => Volatile.Read(ref asyncHandlers);
    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref pending);
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
    public override void Post(SendOrPostCallback callback, object? state) => Dispatch(() => callback(state));
    /// <summary>
    /// Runs on the UI thread and waits; the base class runs it on the caller's thread.
    /// </summary>
    public override void Send(SendOrPostCallback callback, object? state) => Invoke(() => { callback(state); return 0; });
    public override void OperationStarted() => Interlocked.Increment(ref asyncHandlers);
    public override void OperationCompleted() => Interlocked.Decrement(ref asyncHandlers);
    /// <summary>
    /// Returns this context; the base class returns a new plain one.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the function on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> function)
    {
        if (!IsDispatchRequired)
            return function();
        var result = new TaskCompletionSource<T>();
        Dispatch(() =>
        {
            try { result.SetResult(function()); }
            catch (Exception e) { result.SetException(e); }
        });
        return result.Task.GetAwaiter().GetResult();
    }

    private sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        private Timer? timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;

        public void Start() => timer ??= new Timer(_ => ui.Dispatch(() =>
        {
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
