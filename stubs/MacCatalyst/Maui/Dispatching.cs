// Stand-in for MAUI's Mac Catalyst dispatching (the main-thread IDispatcher and its timer) and application
// handler, for building and running the Mac Catalyst code on Linux. Work dispatched to the main thread runs
// on the loop UIApplication.Main runs; Application.Quit ends that loop.
using System;
using Foundation;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using UIKit;

namespace Microsoft.Maui
{
    sealed class MainThreadDispatcher : IDispatcher
    {
        public static MainThreadDispatcher Instance { get; } = new MainThreadDispatcher();

        public bool IsDispatchRequired => MainLoop.Current?.IsLoopThread != true;

        public bool Dispatch(Action action)
        {
            MainLoop.Dispatch(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            MainLoop.Dispatch(action, delay);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new MainThreadTimer();
    }

    /// <summary>The main thread's dispatcher for the main thread; other threads have none.</summary>
    sealed class MainThreadDispatcherProvider : IDispatcherProvider
    {
        public IDispatcher GetForCurrentThread() =>
            MainLoop.Current?.IsLoopThread == true ? MainThreadDispatcher.Instance : null;
    }

    sealed class MainThreadTimer : IDispatcherTimer
    {
        int generation;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            Schedule(++generation);
        }

        public void Stop()
        {
            IsRunning = false;
            generation++;
        }

        void Schedule(int gen) => MainLoop.Dispatch(() =>
        {
            if (!IsRunning || gen != generation) return;
            Tick?.Invoke(this, EventArgs.Empty);
            if (!IsRunning || gen != generation) return;
            if (IsRepeating) Schedule(gen);
            else IsRunning = false;
        }, Interval);
    }

    /// <summary>The application's handler: its platform element is the UIApplication; Quit (Terminate) ends the main loop.</summary>
    sealed class MacApplicationHandler : ApplicationHandler
    {
        static readonly CommandMapper<IApplication, ApplicationHandler> Commands = new(ApplicationHandler.CommandMapper)
        {
            ["Terminate"] = // the command Application.Quit sends
                (handler, application, args) => UIApplication.SharedApplication?.Terminate(),
        };

        public MacApplicationHandler() : base(ApplicationHandler.Mapper, Commands) { }

        protected override object CreatePlatformElement() =>
            UIApplication.SharedApplication ?? throw new InvalidOperationException("UIApplication.Main is not running.");
    }
}
