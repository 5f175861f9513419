// The one script thread of the stand-in (as the game runtime has one): a SynchronizationContext that runs
// posted work, timers of the virtual game clock (Delay) and paced frames. Game time follows the wall clock,
// except while fast-forwarding (the Host's "wait", and settling after each command), when frames run
// back to back and time jumps; real HTTP in flight pauses the jumps so it is awaited in real time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using StandIn.Contract;

namespace StandIn
{
    /// <summary>
    /// Runs all posted callbacks, virtual-clock timers and frames on one background thread, with
    /// Post queuing work for that thread, unlike the base SynchronizationContext, which hands it to
    /// the thread pool. CreateCopy returns this same instance rather than a new context, so
    /// captured contexts still post here. A Delay timer fires only on a later frame than the one
    /// that created it and once Now reaches its due time; NextFrame waiters are released after the
    /// timers.
    /// </summary>
    internal sealed class Loop : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback Fn, object State, string Owner)> _queue = new ConcurrentQueue<(SendOrPostCallback, object, string)>();
        readonly AutoResetEvent _signal = new AutoResetEvent(false);
        readonly List<(long Due, int Frame, TaskCompletionSource Tcs)> _timers = new List<(long, int, TaskCompletionSource)>();
        readonly Stopwatch _wall = Stopwatch.StartNew();
        List<TaskCompletionSource> _frameWaiters = new List<TaskCompletionSource>();
        readonly Thread _thread;
        volatile bool _stop;

        public long Now = 10000;
        public int FrameNo;
        public long FastForwardUntil;
        public int FrameMs = 15, StepMs = 50;
        public Func<bool> RealTimeNeeded = () => false;
        public Action FrameStart = () => { }, FrameEnd = () => { };
        public Action<string, Exception> Error = (o, e) => { };

        public Loop() { _thread = new Thread(Run) { IsBackground = true, Name = "script thread" }; }
        public void Start() => _thread.Start();
        public void Stop() { _stop = true; _signal.Set(); if (!OnThread) _thread.Join(5000); }
        public bool OnThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Enqueue((d, state, Ambient.Owner.Value));
            _signal.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception err = null;
            Post(_ => { try { d(state); } catch (Exception e) { err = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (err != null) throw err;
        }

        public override SynchronizationContext CreateCopy() => this;
        public void Post(Action a) => Post(_ => a(), null);

        public Task Delay(int ms)
        {
            var tcs = new TaskCompletionSource();
            lock (_timers) _timers.Add((Now + Math.Max(0, ms), FrameNo, tcs));
            return tcs.Task;
        }

        /// <summary>Completes after the next frame has run.</summary>
        public Task NextFrame()
        {
            var t = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _frameWaiters.Add(t);
            return t.Task;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            long last = _wall.ElapsedMilliseconds, next = last;
            while (!_stop)
            {
                Drain();
                var wall = _wall.ElapsedMilliseconds;
                var ff = Now < FastForwardUntil && !RealTimeNeeded();
                if (ff || wall >= next)
                {
                    Now += ff ? Math.Min(StepMs, FastForwardUntil - Now) : Math.Clamp(wall - last, 0, 100);
                    last = wall;
                    next = wall + FrameMs;
                    Frame();
                }
                else _signal.WaitOne((int)Math.Max(1, next - wall));
            }
        }

        void Drain()
        {
            while (!_stop && _queue.TryDequeue(out var w))
            {
                try { w.Fn(w.State); }
                catch (Exception e) { Error(w.Owner, e); }
            }
        }

        void Frame()
        {
            FrameNo++;
            Guard(FrameStart);
            var due = new List<TaskCompletionSource>();
            lock (_timers)
                _timers.RemoveAll(t =>
                {
                    if (t.Due > Now || t.Frame >= FrameNo) return false;
                    due.Add(t.Tcs);
                    return true;
                });
            foreach (var t in due) Guard(() => t.TrySetResult());
            Guard(FrameEnd);
            var waiters = _frameWaiters;
            _frameWaiters = new List<TaskCompletionSource>();
            foreach (var w in waiters) w.TrySetResult();
        }

        void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Error(Ambient.Owner.Value, e); }
        }
    }
}
