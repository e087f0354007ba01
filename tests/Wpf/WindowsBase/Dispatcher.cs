namespace System.Windows.Threading
{
    // The part of WPF's Dispatcher the programs' services call: work handed to it runs in order
    // on one worker, as on a UI thread.
    public class Dispatcher
    {
        private readonly object lock_ = new();
        private Task last_ = Task.CompletedTask;

        public static Dispatcher CurrentDispatcher { get; } = new Dispatcher();

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            lock (lock_)
            {
                // Each call chains onto the previous task under the lock, so work runs one at a
                // time in call order. The call returns before the work runs.
                last_ = last_.ContinueWith(_ => method.DynamicInvoke(args));
            }
            return new DispatcherOperation();
        }

        public void Invoke(Action callback)
        {
            // Unlike BeginInvoke, this runs at once on the caller's thread, outside the queue.
            callback();
        }
    }

    public class DispatcherOperation
    {
    }

    // WPF objects live on the dispatcher's thread.
    public class DispatcherObject
    {
        public Dispatcher Dispatcher => Dispatcher.CurrentDispatcher;
    }

    // Ticks on the dispatcher after each interval until stopped.
    public class DispatcherTimer
    {
        private Timer timer_;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public void Start()
        {
            timer_?.Dispose();
            // First tick after one Interval, then every Interval. Ticks go through the dispatcher,
            // so they stay in order with other queued work.
            timer_ = new Timer(_ => Dispatcher.CurrentDispatcher.BeginInvoke(() => Tick?.Invoke(this, EventArgs.Empty)), null, Interval, Interval);
        }

        public void Stop()
        {
            timer_?.Dispose();
            timer_ = null;
        }
    }
}
