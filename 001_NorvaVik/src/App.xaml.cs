/*
 * Starts the WPF application as a single instance and holds app-wide static state. A second
 * process signals the first and shuts down before loading anything. The first process merges the
 * language dictionary, then the style dictionary named by sStyleKind, and notes in iStartupError
 * which step failed (1 for language, after which the style step is skipped; 2 for style). Only
 * then does it create the main window, which opens either way. OneTickAtATime is a separate helper
 * for System.Timers handlers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;

namespace NorvaVik
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        public static string sAppTitleName = "NorvaVik";
        public static string sAppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
        public static string sSystemTempPath = Path.GetTempPath();
        public static string sStyleKind = "Gaming";
        public static int iPageIndex = 1;
        public static bool bMiniMode = false;
        public static int iStartupError = 0;
        /// <summary>
        /// RegisterWindowMessage returns the same number for the same string in every process, so
        /// both instances agree on WM_SHOWAPP.
        /// </summary>
        public static readonly int WM_SHOWAPP = RegisterWindowMessage("WM_SHOWAPP_NorvaVik");

        private static Mutex AppMutex;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Wraps a timer's Elapsed handler so that a tick that takes longer than the interval is
        /// not joined by the next one, which is skipped instead.
        /// </summary>
        public static ElapsedEventHandler OneTickAtATime(ElapsedEventHandler handler)
        {
            // There is one lock per wrapped handler. TryEnter with no timeout returns false at
            // once while a tick runs, and the finally releases the lock even when the handler
            // throws.
            object oTick = new object();
            return delegate (object sender, ElapsedEventArgs e)
            {
                if (Monitor.TryEnter(oTick))
                {
                    try
                    {
                        handler(sender, e);
                    }
                    finally
                    {
                        Monitor.Exit(oTick);
                    }
                }
            };
        }

        /// <summary>
        /// A second start only asks the running window to come back (MainWindow.WndProc) and exits.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool bCreatedNew;
            AppMutex = new Mutex(true, "NorvaVik_SingleInstance", out bCreatedNew);
            if (!bCreatedNew)
            {
                // 0xffff is the Win32 broadcast handle, so every top-level window receives the
                // message.
                PostMessage((IntPtr)0xffff, WM_SHOWAPP, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }

            bMiniMode = Array.IndexOf(e.Args, "-mini") >= 0;

            try
            {
                Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/NorvaVik;component/src/Language/en-US.xaml") });
            }
            catch (Exception)
            {
                iStartupError = 1;
            }
            if (iStartupError == 0)
            {
                try
                {
                    // With sStyleKind "Gaming" this loads src/Style/Gaming.xaml.
                    Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(String.Format("pack://application:,,,/NorvaVik;component/src/Style/{0}.xaml", sStyleKind)) });
                }
                catch (Exception)
                {
                    iStartupError = 2;
                }
            }

            new MainWindow().Show();
        }
    }
}
