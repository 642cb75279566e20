/*
 * Hosts five page controls, one per canvas, and shows one at a time through UpdateSubPage, which
 * hides every canvas, shows the chosen one and raises that page's refresh event. The pages are
 * handed this window, so they reach the shared cfos objects created in the constructor through its
 * public fields. A tray icon offers Exit and a double-click restore, and minimizing hides both
 * this window and the About window. A 5-second timer checks on a pool thread whether any
 * connection entry is open, then marshals UpdateButtonStatus onto the UI thread to enable or
 * disable the page buttons. When startup failed, Window_Loaded shows the matching error and closes
 * the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Timers;
using System.Management;
using System.Windows.Media;

using System.Drawing; //Add Dll

using cfos_obj; //代入程式效能值，傳送值，調整頻寬use

using System.IO;

using System.Windows.Threading;
using NorvaVik.VersionApp;


namespace NorvaVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signature used to marshal UpdateButtonStatus from the timer thread onto the window's
        /// Dispatcher.
        /// </summary>
        private delegate void TimerDispatcherDelegate();

        /// <summary>
        /// Page refresh events raised by UpdateSubPage. Rectangle_Animation goes with the
        /// Performance page (index 2), and Rectangle_Initialize is raised whenever any other page
        /// is chosen.
        /// </summary>
        public event EventHandler Update_Application_Handler;
        public event EventHandler Rectangle_Animation_Handler;
        public event EventHandler Rectangle_Initialize_Handler;
        public event EventHandler Update_Network_Handler;
        public event EventHandler Update_Advanced_Handler;
        public event EventHandler Update_Connection_List_Handler;
        /// <summary>
        /// Created once in the constructor, and only when App.iStartupError is 0; otherwise they
        /// stay null.
        /// </summary>
        public cfos_transmission_data c_trans_data;
        public cfos_set c_set;
        public cfos_gset c_gset;
        public cfos_stat_infos c_stat_infos;
        public cfos_iplist c_iplist;
        public cfos_setting c_setting;

        /// <summary>
        /// One control per canvas, each built with this window as its argument.
        /// </summary>
        public UC_Application_Page _UC_Application_Page;
        public UC_Performance_Page _UC_Performance_Page;
        public UC_Network_Page _UC_Network_Page;
        public UC_Advanced_Page _UC_Advanced_Page;
        public UC_Information_Page _UC_Information_Page;

        /// <summary>
        /// About window. Its bMsg flag records whether the user has it open, so that minimizing and
        /// restoring can hide it and show it again.
        /// </summary>
        public MsgWindow info = new MsgWindow();

        public System.Windows.Forms.NotifyIcon notifyIcon;

        /// <summary>
        /// Disabled at the start of each tick and re-armed only after UpdateButtonStatus runs, or
        /// at once while minimized, so a slow check does not overlap the next tick.
        /// </summary>
        private System.Timers.Timer AppTimer;
        /// <summary>
        /// Result of the latest connection scan, true when any entry has open == 1. It is written
        /// on the timer thread and read on the UI thread.
        /// </summary>
        private bool bConnectionsAvailable;
        /// <summary>
        /// Static flag so that the "not available" layout is applied once per loss of connections,
        /// not on every tick. It is cleared when connections return.
        /// </summary>
        private static bool bConnectionsAvailableMsg = false;

        /// <summary>
        /// Copy of WindowState kept up to date by Window_StateChanged. The timer thread reads this
        /// copy because WPF throws when a dependency property is read off the UI thread.
        /// </summary>
        private WindowState MainWindowStatus;

        public MainWindow()
        {
            InitializeComponent();

            Title = App.sAppTitleName;

            // The window icon comes from the ImageSource of the "Icon_Resource" brush.
            Icon = ((ImageBrush)FindResource("Icon_Resource")).ImageSource;

            MainWindowStatus = WindowState;
            // When startup reported an error, nothing below is built and Window_Loaded shows the
            // error instead.
            if (App.iStartupError == 0)
            {
                c_trans_data = new cfos_transmission_data();
                c_set = new cfos_set();
                c_gset = new cfos_gset();
                c_stat_infos = new cfos_stat_infos();
                c_iplist = new cfos_iplist();
                c_setting = new cfos_setting();

                _UC_Application_Page = new UC_Application_Page(this);
                _UC_Performance_Page = new UC_Performance_Page(this);
                _UC_Network_Page = new UC_Network_Page(this);
                _UC_Advanced_Page = new UC_Advanced_Page(this);
                _UC_Information_Page = new UC_Information_Page(this);

                Cv_ApplicationPage.Children.Add(_UC_Application_Page);
                Cv_PerformancePage.Children.Add(_UC_Performance_Page);
                Cv_NetworkPage.Children.Add(_UC_Network_Page);
                Cv_AdvancedPage.Children.Add(_UC_Advanced_Page);
                Cv_InformationPage.Children.Add(_UC_Information_Page);

                // Setting IsChecked does not raise Click, so the Application page's refresh event
                // is raised here by hand.
                bt_Application.IsChecked = true;
                Update_Application_Handler(new Object(), new EventArgs());

                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.BalloonTipText = App.sAppTitleName;
                notifyIcon.Text = App.sAppTitleName;
                // The tray icon image is read from the resource URI held in the "Str_Icon_Path"
                // string.
                System.IO.Stream icoStream = Application.GetResourceStream(new Uri((String)FindResource("Str_Icon_Path"))).Stream;
                notifyIcon.Icon = new System.Drawing.Icon(icoStream);
                var notifyIconMenu = new System.Windows.Forms.ContextMenu();
                var notifyIconMenuItem = new System.Windows.Forms.MenuItem();
                // notifyIconMenuItem_Click exits only for the item at index 0.
                notifyIconMenuItem.Index = 0;
                notifyIconMenuItem.Text = (String)FindResource("Str_ti_Exit");
                notifyIconMenuItem.Click += new EventHandler(notifyIconMenuItem_Click);
                notifyIconMenu.MenuItems.Add(notifyIconMenuItem);
                notifyIcon.ContextMenu = notifyIconMenu;
                notifyIcon.Visible = true;
                notifyIcon.ShowBalloonTip(1000);
                notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseDouble_Click);

                // Subclass the Window
                SourceInitialized += new System.EventHandler(MainWindow_SourceInitialized);

                //當搜尋不到連線時通知
                for (int iIndex = 0; iIndex < c_stat_infos.stat_infos.Count(); iIndex++)
                {
                    // Seeds bConnectionsAvailable from the current data, without a refresh, so
                    // that the first UpdateButtonStatus call from Window_Loaded has a value.
                    if (c_stat_infos.stat_infos[iIndex].open == 1)
                    {
                        bConnectionsAvailable = true;
                    }
                }

                // The first check runs 5 s after construction. Elapsed fires on a thread-pool
                // thread, not the UI thread.
                AppTimer = new System.Timers.Timer(5000);
                AppTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent_CheckConnections);
                AppTimer.Interval = 5000;
                AppTimer.Enabled = true;
            }
        }

        /// <summary>
        /// The hook can only be added once the window has an HWND, which exists from
        /// SourceInitialized onward.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
            System.Windows.Interop.HwndSource hwndSource = System.Windows.Interop.HwndSource.FromHwnd(windowInteropHelper.Handle);
            hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(this.WndProc));
        }

        /// <summary>
        /// Restores the window when App.WM_SHOWAPP arrives while it is minimized. handled is left
        /// false, so every message still goes on to normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == App.WM_SHOWAPP)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.Show();
                    this.WindowState = WindowState.Normal;
                    // Brings back the About window only if the user had it open.
                    if (info.bMsg == true)
                        info.Show();
                    info.Topmost = true;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs on the timer's pool thread. It retries up to five times, sleeping 500 ms after each
        /// failed scan, so a scan that finds nothing waits 2.5 s in sleeps.
        /// </summary>
        public void OnTimedEvent_CheckConnections(Object sender, EventArgs e)
        {
            AppTimer.Enabled = false;
            if (MainWindowStatus != WindowState.Minimized)
            {
                // Reset before scanning, so a stale true from an earlier tick cannot survive a
                // scan that finds no open entry.
                bConnectionsAvailable = false;
                for (int iTryIndex = 0; iTryIndex < 5; iTryIndex++)
                {
                    c_stat_infos.refresh();
                    for (int iIndex = 0; iIndex < c_stat_infos.stat_infos.Count(); iIndex++)
                    {
                        if (c_stat_infos.stat_infos[iIndex].open == 1)
                        {
                            bConnectionsAvailable = true;
                        }
                    }
                    if (bConnectionsAvailable == true)
                        break;

                    Thread.Sleep(500);
                }
                // Invoke blocks this thread until UpdateButtonStatus finishes. That method re-arms
                // the timer.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(UpdateButtonStatus));
            }
            else
            {
                AppTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Called from both Window_Loaded and the timer tick.
        /// </summary>
        private void UpdateButtonStatus()
        {
            if (bConnectionsAvailable == false)
            {
                if (bConnectionsAvailableMsg == false)
                {
                    bConnectionsAvailableMsg = true;
                    Cv_ApplicationPage.Visibility = Visibility.Hidden;
                    Cv_PerformancePage.Visibility = Visibility.Hidden;
                    Cv_NetworkPage.Visibility = Visibility.Hidden;
                    Cv_AdvancedPage.Visibility = Visibility.Hidden;
                    // When iPageIndex is 5, the Information canvas is not hidden above and stays
                    // in view. For 5 or 6 the "not available" canvas is not shown.
                    if (App.iPageIndex != 5 && App.iPageIndex != 6)
                    {
                        Cv_NetworkNotAvailablePage.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                    // UpdateSubPage with the current index redraws only while the "not available"
                    // canvas is visible. For example, with index 3 and that canvas hidden, nothing
                    // changes on a steady connected tick.
                    bConnectionsAvailableMsg = false;
                    UpdateSubPage(App.iPageIndex);
            }
            // Only these four buttons follow the scan result; the Information button is left as it
            // is.
            bt_Application.IsEnabled = bConnectionsAvailable;
            bt_Performance.IsEnabled = bConnectionsAvailable;
            bt_Network.IsEnabled = bConnectionsAvailable;
            bt_Advanced.IsEnabled = bConnectionsAvailable;
            AppTimer.Enabled = true;
        }

        private void notifyIconMenuItem_Click(object sender, EventArgs e)
        {
            // Exit disposes the tray icon first so that it leaves the notification area, then
            // closes the About window and this window.
            if (((System.Windows.Forms.MenuItem)sender).Index == 0)
            {
                if (notifyIcon != null)
                    notifyIcon.Dispose();
                info.Close();
                Close();
            }
        }

        /// <summary>
        /// Only a left double-click restores the window.
        /// </summary>
        private void notifyIcon_MouseDouble_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Show();
                WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Rebuilds only when the page changes or the "not available" canvas is showing. It hides
        /// all six canvases, shows the one for the new index and raises its event; an index outside
        /// 1–5 leaves them all hidden.
        /// </summary>
        protected void UpdateSubPage(int _iPageIndex)
        {
            if (App.iPageIndex != _iPageIndex || Cv_NetworkNotAvailablePage.Visibility == Visibility.Visible)
            {
                App.iPageIndex = _iPageIndex;
                Cv_ApplicationPage.Visibility = Visibility.Hidden;
                Cv_PerformancePage.Visibility = Visibility.Hidden;
                Cv_NetworkPage.Visibility = Visibility.Hidden;
                Cv_AdvancedPage.Visibility = Visibility.Hidden;
                Cv_InformationPage.Visibility = Visibility.Hidden;
                Cv_NetworkNotAvailablePage.Visibility = Visibility.Hidden;
                switch (App.iPageIndex)
                {
                    case 1:
                        {
                            Cv_ApplicationPage.Visibility = Visibility.Visible;
                            Update_Application_Handler(new Object(), new EventArgs());
                            break;
                        }
                    case 2:
                        {
                            Cv_PerformancePage.Visibility = Visibility.Visible;
                            Rectangle_Animation_Handler(new Object(), new EventArgs());
                            break;
                        }
                    case 3:
                        {
                            Cv_NetworkPage.Visibility = Visibility.Visible;
                            Update_Network_Handler(new Object(), new EventArgs());
                            break;
                        }
                    case 4:
                        {
                            Cv_AdvancedPage.Visibility = Visibility.Visible;
                            Update_Advanced_Handler(new Object(), new EventArgs());
                            break;
                        }
                    case 5:
                        {
                            Cv_InformationPage.Visibility = Visibility.Visible;
                            Update_Connection_List_Handler(new Object(), new EventArgs());
                            break;
                        }
                }
                // Choosing any page other than Performance raises Rectangle_Initialize.
                if (App.iPageIndex != 2)
                {
                    Rectangle_Initialize_Handler(new Object(), new EventArgs());
                }
            }
        }

        private void bt_Application_Click(object sender, RoutedEventArgs e)
        {
            UpdateSubPage(1);
        }

        private void bt_Performance_Click(object sender, RoutedEventArgs e)
        {
            UpdateSubPage(2);
        }

        private void bt_Network_Click(object sender, RoutedEventArgs e)
        {
            UpdateSubPage(3);
        }

        private void bt_Advanced_Click(object sender, RoutedEventArgs e)
        {
            UpdateSubPage(4);
        }

        private void bt_Information_Click(object sender, RoutedEventArgs e)
        {
            UpdateSubPage(5);
        }

        /// <summary>
        /// Wired to a button but does nothing.
        /// </summary>
        private void bt_WiFiAnalysis_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A left press anywhere on the window that reaches this handler starts a drag of the
        /// window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                DragMove();
        }

        /// <summary>
        /// Same teardown as the tray Exit item.
        /// </summary>
        private void bt_Close_Click(object sender, RoutedEventArgs e)
        {
            if (notifyIcon != null)
                notifyIcon.Dispose();
            info.Close();
            Close();
        }

        private void bt_Minimun_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles the About window and keeps bMsg in step, so that minimize and restore know
        /// whether to bring it back.
        /// </summary>
        private void bt_About_Click(object sender, RoutedEventArgs e)
        {
            if (info.bMsg == false)
            {
                info.Show();
                info.bMsg = true;
                info.Topmost = true;
            }
            else
            {
                info.Hide();
                info.bMsg = false;
            }
        }

        /// <summary>
        /// Updates MainWindowStatus for the timer thread. Minimizing hides the window, leaving only
        /// the tray icon, and restoring shows it again along with the About window if it was open.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            MainWindowStatus = WindowState;
            if (WindowState == WindowState.Minimized)
            {
                this.Hide();
                if (info.bMsg == true)
                    info.Hide();
            }
            else
            {
                Show();

                if (info.bMsg == true)
                {
                    info.Show();
                    info.Topmost = true;
                }
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.iStartupError == 0)
            {
                // Mini mode minimizes once and returns without calling UpdateButtonStatus. Because
                // ticks skip the check while minimized, the first check comes at a tick after the
                // window is restored.
                if (App.bMiniMode == true)
                {
                    WindowState = WindowState.Minimized;
                    MainWindowStatus = WindowState.Minimized;
                    App.bMiniMode = false;
                    return;
                }
                UpdateButtonStatus();
            }
            else
            {
                // Each code from 1 to 9 selects one message. Code 1 uses a fixed English string,
                // since its message says the language resource was not found. Any other nonzero
                // code closes the window without a message.
                if (App.iStartupError == 1)
                    MessageBox.Show("The language resource not find.", App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 2)
                    MessageBox.Show((String)FindResource("Str_msg_Resource_not_find"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 3)
                    MessageBox.Show((String)FindResource("Str_msg_Screen_resolution_not_support"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 4)
                    MessageBox.Show((String)FindResource("Str_msg_OS_not_support"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 5)
                    MessageBox.Show((String)FindResource("Str_msg_API_not_support"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 6)
                    MessageBox.Show((String)FindResource("Str_msg_API_not_find"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 7)
                    MessageBox.Show((String)FindResource("Str_msg_Platform_not_support"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 8)
                    MessageBox.Show((String)FindResource("Str_msg_Unknown_OS"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);
                if (App.iStartupError == 9)
                    MessageBox.Show((String)FindResource("Str_msg_No_connections_available"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Error);

                if (notifyIcon != null)
                    notifyIcon.Dispose();
                info.Close();
                Close();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // AppTimer is null when startup failed, because the constructor skipped creating it.
            if (AppTimer != null)
            {
                AppTimer.Stop();
                AppTimer.Elapsed -= OnTimedEvent_CheckConnections;
            }
            if (notifyIcon != null)
                notifyIcon.Dispose();
            info.Close();
            Close();
        }
    }
}
