using System;
using System.Threading;

namespace Obtanix.Utility
{
    /// <summary>
    /// A timer whose ticks run on the SynchronizationContext it was given, or on a pool thread when
    /// there is none. With AutoReset false it ticks once for each Start, and it is no longer
    /// Enabled by the time the tick runs.
    /// </summary>
    public class Timer : IDisposable
    {
        private readonly Action _elapsed;
        private readonly object _state;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly object _gate = new object();
        private System.Threading.Timer _timer;

        public Timer(Action elapsed, object state, SynchronizationContext synchronizationContext)
        {
            _elapsed = elapsed;
            _state = state;
            _synchronizationContext = synchronizationContext;
        }

        /// <summary>Milliseconds from Start to the tick, and between ticks; a change applies from the next Start.</summary>
        public double Interval { get; set; } = 100;

        /// <summary>True: tick every Interval until stopped. False: tick once for each Start.</summary>
        public bool AutoReset { get; set; } = true;

        public bool Enabled { get; private set; }

        public void Start()
        {
            lock (_gate)
            {
                _timer?.Dispose();
                Enabled = true;
                var period = AutoReset ? (long)Interval : Timeout.Infinite;
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(_ => Tick(timer), null, Timeout.Infinite, Timeout.Infinite);
                _timer = timer;
                timer.Change((long)Interval, period);
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                Enabled = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Tick(System.Threading.Timer timer)
        {
            lock (_gate)
            {
                // A tick of a timer that was stopped or restarted since is dropped.
                if (timer != _timer)
                {
                    return;
                }
                if (!AutoReset)
                {
                    Enabled = false;
                }
            }
            if (_synchronizationContext != null)
            {
                _synchronizationContext.Post(_ => _elapsed(), _state);
            }
            else
            {
                _elapsed();
            }
        }
    }
}
