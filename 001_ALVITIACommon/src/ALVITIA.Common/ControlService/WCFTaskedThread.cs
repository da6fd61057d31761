/*
 * Runs one background thread that passes queued ControlMessage items to the delegate given to the
 * constructor, one at a time and in arrival order. AddTask enqueues under a lock and signals an
 * auto-reset event; the worker wakes, dequeues one message and calls the delegate. Any exception
 * ends the loop, sets IsAborted and keeps the exception in ExceptionThrowed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ALVITIA.Common.ControlService
{
    /// <summary>
    ///     Поток отправки сообщений клиентам
    /// </summary>
    internal class WCFTaskedThread : IDisposable
    {
        private readonly EventWaitHandle _ev = new EventWaitHandle(false, EventResetMode.AutoReset);
        private readonly Queue<ControlMessage> _taskQueue = new Queue<ControlMessage>(3);
        private readonly Thread _worker;
        private readonly PostDelegate _work;
        private bool _started;

        public WCFTaskedThread(PostDelegate inWork)
        {
            if (inWork == null) throw new ArgumentNullException("inWork");
            _work = inWork;
            _worker = new Thread(Cycle);
            _worker.Name = "ControlServiceThread";
        }

        public bool IsAborted { get; private set; }

        public Exception ExceptionThrowed { get; private set; }

        public void Start()
        {
            _started = true;
            if (!_worker.IsAlive)
            {
                // A background thread does not keep the process alive when it exits.
                _worker.IsBackground = true;
                _worker.Start();
            }
        }

        public void Stop()
        {
            // This only clears the flag, which the loop checks after each wait and message, so a
            // worker blocked in WaitOne exits only after the next AddTask.
            _started = false;
        }

        private void Cycle(object InParam)
        {
            try
            {
                while (_started)
                {
                    _ev.WaitOne();
                    try
                    {
                        ControlMessage message;
                        lock (_taskQueue) message = _taskQueue.Dequeue();
                        _work(message);
                    }
                    catch (InvalidOperationException e)
                    {
                        Stop();
                        IsAborted = true;
                        ExceptionThrowed = e;
                    }
                    catch (Exception e)
                    {
                        Stop();
                        IsAborted = true;
                        ExceptionThrowed = e;
                    }
                    finally
                    {
                        // An auto-reset event turns several Set calls into one wake-up, so the
                        // event is set again while messages remain; for example, three AddTask
                        // calls before the worker wakes give one signal, then re-signals with 2
                        // and 1 left.
                        lock (_taskQueue) if (_taskQueue.Count > 0) _ev.Set();
                    }
                }
            }
            catch (ThreadAbortException e)
            {
                Stop();
                IsAborted = true;
                ExceptionThrowed = e;
            }
            catch (Exception e)
            {
                Stop();
                IsAborted = true;
                ExceptionThrowed = e;
            }
        }

        public void AddTask(ControlMessage InMessage)
        {
            lock (_taskQueue) _taskQueue.Enqueue(InMessage);
            _ev.Set();
        }

        public void Dispose()
        {
            // Abort also ends a worker that is waiting, and Cycle records the
            // ThreadAbortException.
            if (_worker.IsAlive) _worker.Abort();
            _ev.Close();
        }
    }
}
