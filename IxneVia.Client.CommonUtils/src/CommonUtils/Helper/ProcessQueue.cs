using System;
using System.Collections.Generic;
using System.Threading;

namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// Items handed to one handler on worker threads of its own, in the order they were queued;
    /// with one worker they are handled one after another. Items queued before Start wait for it.
    /// </summary>
    public class ProcessQueue<T> : IDisposable
    {
        private readonly Action<T> _handler;
        private readonly int _workersCount;
        private readonly string _name;
        private readonly Queue<T> _items = new Queue<T>();
        private readonly List<Thread> _workers = new List<Thread>();
        private bool _running;
        private bool _disposed;

        public ProcessQueue(Action<T> handler, string name) : this(handler, 1, name)
        {
        }

        public ProcessQueue(Action<T> handler, int workersCount = 1, string name = null)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _workersCount = Math.Max(1, workersCount);
            _name = name ?? typeof(T).Name;
        }

        public bool IsRunning
        {
            get { lock (_items) return _running; }
        }

        public int Count
        {
            get { lock (_items) return _items.Count; }
        }

        public void Start()
        {
            lock (_items)
            {
                if (_running || _disposed)
                    return;

                _running = true;
                _workers.Clear();
                for (int i = 0; i < _workersCount; i++)
                {
                    var worker = new Thread(Work) { IsBackground = true, Name = _name };
                    _workers.Add(worker);
                    worker.Start();
                }
            }
        }

        /// <summary>Stops the workers once they finish the item at hand; queued items stay.</summary>
        public void Stop()
        {
            lock (_items)
            {
                _running = false;
                Monitor.PulseAll(_items);
            }
        }

        public void Enqueue(T item)
        {
            lock (_items)
            {
                if (_disposed)
                    return;

                _items.Enqueue(item);
                Monitor.Pulse(_items);
            }
        }

        private void Work()
        {
            while (true)
            {
                T item;
                lock (_items)
                {
                    while (_running && _items.Count == 0)
                        Monitor.Wait(_items);

                    if (!_running)
                        return;

                    item = _items.Dequeue();
                }

                try
                {
                    _handler(item);
                }
                catch
                {
                    // One failing item does not stop the queue.
                }
            }
        }

        public void Dispose()
        {
            lock (_items)
            {
                _disposed = true;
                _items.Clear();
            }
            Stop();
        }
    }
}
