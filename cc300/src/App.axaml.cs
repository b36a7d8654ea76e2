/*
 * Starts the Avalonia app, opening MainWindow under a desktop lifetime, then runs a one-second
 * timer that raises the static EvHeartBeat event.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using System.Threading;
using Avalonia.Input;

namespace cc300
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the timer stays referenced and is not garbage-collected.
        /// </summary>
        private static System.Threading.Timer HeartBeat;
        public delegate void heartBeat();
        /// <summary>
        /// Raised on a thread-pool thread, so handlers touching controls must dispatch to the UI
        /// thread.
        /// </summary>
        public static event heartBeat? EvHeartBeat;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainWindow();
            }
            
            base.OnFrameworkInitializationCompleted();
            // the heartbeat timer, once a second
            TimerState ts = new TimerState
            {
                Counter = 0
            };
            // Due time 0 fires the first tick at once, then every 1000 ms.
            HeartBeat = new System.Threading.Timer(TimerTask, ts, 0, 1000);


        }
        private class TimerState
        {
            public int Counter;
        }
        private static void TimerTask(object? timerState)
        {
            // timer event handler
            EvHeartBeat?.Invoke();
        }


    }
}
