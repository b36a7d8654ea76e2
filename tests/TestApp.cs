using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(cc300.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cc300.Tests
{
    public static class TestApp
    {
        public static readonly List<Window> Opened = new List<Window>();
        public static ForecastStub.Forecast Forecast;

        /// <summary>
        /// Settings go to a folder of the test run's own, and HTTP requests through the forecast
        /// stand-in, before anything reads either.
        /// </summary>
        [ModuleInitializer]
        public static void Init()
        {
            string dir = Directory.CreateTempSubdirectory("cc300-tests").FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Forecast = new ForecastStub.Forecast(0, null, null);
            Forecast.Start();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Forecast.Port);
        }

        public static AppBuilder BuildAvaloniaApp()
        {
            Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, e) => Opened.Add((Window)s));
            // the desktop lifetime the program runs in, which its message boxes show through; the
            // headless session sets up without one, so it is handed to the builder's own field
            AppBuilder builder = AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
            typeof(AppBuilder).GetField("_lifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(builder, new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown });
            return builder;
        }

        /// <summary>
        /// Starts from no saved settings, as on a new machine.
        /// </summary>
        public static void Fresh()
        {
            File.Delete(Model.Path.Get() + "cc300.Dat");
            CC300.Init();
            Opened.Clear();
        }

        /// <summary>
        /// One controller of the given number of zones, saved, so that windows load it.
        /// </summary>
        public static CC200 FreshWithController(int maxZones, string port = "")
        {
            Fresh();
            CC200 cc200 = new CC200("Plant Room", port, 1, true);
            cc200.env.dat.MaxZones = maxZones;
            CC300.dat.cc200.Add(cc200);
            CC300.Save();
            return cc200;
        }

        public static IEnumerable<T> All<T>(ILogical root)
        {
            return root.GetLogicalDescendants().OfType<T>();
        }

        public static Button Button(ILogical root, string content)
        {
            return All<Button>(root).First(b => (b.Content as string) == content);
        }

        public static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        public static T Last<T>() where T : Window
        {
            return Opened.OfType<T>().Last();
        }

        /// <summary>
        /// Pumps the UI thread until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int ms = 4000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
                Dispatcher.UIThread.RunJobs();
            }
            return true;
        }
    }
}
