// Part of the stand-in phone (see Phone.cs): its one main thread. Everything the platform does for
// the app (dispatching, awaits that resume on the UI thread, animation frames) runs here in order.
using System.Collections.Concurrent;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Handlers;

namespace Phone;

sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    public static readonly MainLoop Instance = new();

    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;

    /// <summary>What an action on the main thread threw; a real phone would crash there.</summary>
    public event Action<Exception>? Crashed;

    MainLoop()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { Crashed?.Invoke(e); }
        }
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    public IDispatcher? GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));

    /// <summary>Runs the action on the main thread and waits for it.</summary>
    public void Invoke(Action action)
    {
        if (!IsDispatchRequired)
        {
            action();
            return;
        }
        var done = new TaskCompletionSource();
        Dispatch(() =>
        {
            try { action(); done.SetResult(); }
            catch (Exception e) { done.SetException(e); }
        });
        done.Task.GetAwaiter().GetResult();
    }
}

sealed class LoopTimer(MainLoop loop) : IDispatcherTimer
{
    Timer? timer;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler? Tick;

    public void Start()
    {
        timer ??= new Timer(_ => loop.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }

    void OnTick()
    {
        if (!IsRepeating)
        {
            Stop();
        }
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>Animation frames, posted to the main thread as a phone's display link does.</summary>
sealed class LoopTicker : ITicker
{
    Timer? timer;

    public bool IsRunning => timer != null;
    public bool SystemEnabled => true;
    public int MaxFps { get; set; } = 60;
    public Action? Fire { get; set; }

    public void Start()
    {
        var frame = TimeSpan.FromSeconds(1.0 / MaxFps);
        timer ??= new Timer(_ => MainLoop.Instance.Dispatch(() => Fire?.Invoke()), null, frame, frame);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }
}

/// <summary>The platform handler of the application, the window and every view: there is no native view behind them.</summary>
sealed class PhoneElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, IElementHandler>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class PhoneViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, IViewHandler>())
{
    protected override object CreatePlatformView() => new();
}
