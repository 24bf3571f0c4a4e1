// Stand-in for Apple's Foundation run loop and threading classes (NSRunLoop, NSDate, NSRecursiveLock), plus
// the main thread's loop that UIApplication.Main runs, for building and running the Mac Catalyst code on Linux.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation
{
    /// <summary>
    /// The main thread's run loop: a queue of actions, some due later. UIApplication.Main runs it on the
    /// thread that called it; code on that thread may pump it again (NSRunLoop.RunUntil) while it waits.
    /// </summary>
    internal sealed class MainLoop
    {
        readonly object gate = new object();
        readonly PriorityQueue<Action, (long due, long seq)> queue = new();
        long seq;
        bool quitRequested;

        MainLoop(Thread thread) { Thread = thread; }

        /// <summary>The running main loop, or null when no UIApplication.Main runs.</summary>
        public static MainLoop Current { get; private set; }

        public Thread Thread { get; }
        public bool IsLoopThread => Thread.CurrentThread == Thread;

        /// <summary>Makes the calling thread the main thread, with a SynchronizationContext that posts to it.</summary>
        public static MainLoop Start()
        {
            var loop = new MainLoop(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext(loop));
            Current = loop;
            return loop;
        }

        public void End()
        {
            if (Current == this) Current = null;
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Post(Action action, TimeSpan delay = default)
        {
            lock (gate)
            {
                long due = Environment.TickCount64 + (long)Math.Max(0, delay.TotalMilliseconds);
                queue.Enqueue(action, (due, seq++));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Asks the outermost Run to return once control gets back to it.</summary>
        public void RequestQuit()
        {
            lock (gate)
            {
                quitRequested = true;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Runs queued actions on this (the loop's) thread: until quit is requested when
        /// <paramref name="untilTick"/> is null, otherwise until that time (Environment.TickCount64).
        /// An exception thrown by an action comes out of here, as it would end a Mac app.
        /// </summary>
        public void Run(long? untilTick)
        {
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (true)
                    {
                        if (untilTick == null && quitRequested) return;
                        long now = Environment.TickCount64;
                        if (queue.TryPeek(out _, out var p) && p.due <= now)
                        {
                            next = queue.Dequeue();
                            break;
                        }
                        if (untilTick != null && now >= untilTick) return;
                        long wait = -1; // no end: until something is posted
                        if (queue.TryPeek(out _, out p)) wait = p.due - now;
                        if (untilTick != null) wait = wait < 0 ? untilTick.Value - now : Math.Min(wait, untilTick.Value - now);
                        Monitor.Wait(gate, wait < 0 ? Timeout.Infinite : (int)Math.Min(wait, int.MaxValue));
                    }
                }
                next();
            }
        }

        /// <summary>Queues the action on the main thread; with no main loop it runs on a pool thread.</summary>
        public static void Dispatch(Action action, TimeSpan delay = default)
        {
            var loop = Current;
            if (loop != null) loop.Post(action, delay);
            else ThreadPool.QueueUserWorkItem(_ => { if (delay > TimeSpan.Zero) Thread.Sleep(delay); action(); });
        }

        /// <summary>Runs the action on the main thread and waits; inline when already there or with no loop.</summary>
        public static void Invoke(Action action)
        {
            var loop = Current;
            if (loop == null || loop.IsLoopThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            loop.Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
        }
    }

    /// <summary>Sends continuations of awaits made on the main thread back to the main loop.</summary>
    internal sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        readonly MainLoop loop;
        public MainLoopSynchronizationContext(MainLoop loop) { this.loop = loop; }

        public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => MainLoop.Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    public enum NSRunLoopMode
    {
        Default,
    }

    public class NSRunLoop : NSObject
    {
        [ThreadStatic] static NSRunLoop current;

        NSRunLoop() { }

        public static NSRunLoop Current => current ??= new NSRunLoop();

        /// <summary>
        /// Runs the loop until the date: on the main thread this runs the main thread's queued work (posted
        /// actions, await continuations, web view callbacks); another thread has nothing to run and waits.
        /// </summary>
        public void RunUntil(NSRunLoopMode mode, NSDate date)
        {
            long until = Environment.TickCount64 + (long)Math.Max(0, (date.Utc - DateTime.UtcNow).TotalMilliseconds);
            var loop = MainLoop.Current;
            if (loop != null && loop.IsLoopThread)
                loop.Run(until);
            else
                Thread.Sleep((int)Math.Max(0, until - Environment.TickCount64));
        }
    }

    public class NSDate : NSObject
    {
        NSDate(DateTime utc) { Utc = utc; }

        internal DateTime Utc { get; }

        public static NSDate FromTimeIntervalSince1970(double secs) => new NSDate(DateTime.UnixEpoch.AddSeconds(secs));
        public static NSDate FromTimeIntervalSinceNow(double secs) => new NSDate(DateTime.UtcNow.AddSeconds(secs));

        public override string ToString() => Utc.ToString("yyyy-MM-dd HH:mm:ss +0000");
    }

    /// <summary>A lock the owning thread may take again.</summary>
    public class NSRecursiveLock : NSObject
    {
        readonly object monitor = new object();
        public void Lock() => Monitor.Enter(monitor);
        public void Unlock() => Monitor.Exit(monitor);
    }
}
