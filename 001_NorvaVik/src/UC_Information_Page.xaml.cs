/*
 * Shows details for the machine's wired and wireless adapters and runs the update check.
 * UpdateConnectListUI rebuilds one row per adapter, and UpdateConnectContentUI fills the detail
 * fields for the chosen one. Both share nics and iSelectNicGuid, which network-change events
 * refresh from background threads through the dispatcher. The scan button disables the main
 * window, starts an animation and a one-shot timer. On a pool thread, the timer fetches the
 * version list and compares it with the running assembly version. It then either asks to download
 * and start the installer, or stores a result code that UpdateInfoScanUI shows before restoring
 * the UI.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Media.Animation;
using NorvaVik.VersionApp;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Timers;


namespace NorvaVik
{
    /// <summary>
    /// UC_Information_Page.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Information_Page : UserControl
    {
        MainWindow ThisMainWindow;
        /// <summary>
        /// A static lock shared by every instance that serializes the two network-change handlers.
        /// Dispatcher.Invoke is synchronous, so the lock is held until the UI work has finished.
        /// </summary>
        private static object locker = new object();

        System.Timers.Timer AppTimer;
        string address = "";
        /// <summary>
        /// Read once from the entry assembly and compared part by part with the remote version.
        /// </summary>
        int iVerMajor, iVerMinor, iVerBuild, iVerRevision;
        /// <summary>
        /// Set on the timer thread, then read and reset to PELRAVEL_NOTHING by UpdateInfoScanUI on
        /// the UI thread.
        /// </summary>
        int iPELRAVELMsg;
        const int PELRAVEL_NOTHING = 0;
        const int PELRAVEL_DOWNLOAD_FAIL = 1;
        const int PELRAVEL_NO_NEW_VERSION = 2;
        const int PELRAVEL_CHECK_VERSION_FAIL = 3;
        const int PELRAVEL_CHECK_NETWORK = 4;

        /// <summary>
        /// The adapter snapshot that UpdateConnectContentUI searches. It is replaced by a list
        /// rebuild and by the address-change handler.
        /// </summary>
        NetworkInterface[] nics;
        /// <summary>
        /// The Guid of the adapter whose details are shown. It is reused after an address change to
        /// refresh the same adapter.
        /// </summary>
        Guid iSelectNicGuid;

        public UC_Information_Page(MainWindow _MainWindow)
        {
            InitializeComponent();
            ThisMainWindow = _MainWindow;

            iVerMajor = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major;
            iVerMinor = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Minor;
            iVerBuild = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;
            iVerRevision = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Revision;

            tb_Info_Version.Text = App.sAppVersion;
            // The list is first built when the main window raises this event; the constructor
            // builds no rows itself.
            ThisMainWindow.Update_Connection_List_Handler += new EventHandler(Update_Conn_List_Handler);

            // NetworkChange raises both events on a background thread, so their handlers do all UI
            // work through Dispatcher.Invoke.
            NetworkChange.NetworkAddressChanged += new
            System.Net.NetworkInformation.NetworkAddressChangedEventHandler(this.NetworkChange_NetworkAddressChanged);

            NetworkChange.NetworkAvailabilityChanged += new
            System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

        }

        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            lock (locker)
            {
                // An address change keeps the existing rows. It only takes a fresh snapshot and
                // redraws the selected adapter, for example after it gets a new IP.
                nics = NetworkInterface.GetAllNetworkInterfaces();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new UpdateConnectContentUIDispatcherDelegate(UpdateConnectContentUI), iSelectNicGuid);
            }
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (locker)
            {
                // A change in availability rebuilds the whole list, which can also move the
                // selection.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new UpdateConnectListUIDispatcherDelegate(UpdateConnectListUI));
            }
        }

        private void UpdateConnectListUI()
        {
            try
            {
                // If enumeration throws, the previous snapshot stays in nics and the list is
                // rebuilt from it.
                nics = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch
            {
            }

            Cv_Info_Conn_List.Children.Clear();
            if (nics != null)
            {
                int index = 0;
                for (int i = 0; i < nics.Count(); i++)
                {
                    // Keeps only Ethernet and Wi-Fi adapters whose description lacks "Virtual
                    // Adapter".
                    if ((nics[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        nics[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                        nics[i].Description.IndexOf("Virtual Adapter") < 0)
                    {
                        // The row number counts kept adapters, not i, so rows stack with no gaps.
                        // 30 is the same row height used for the canvas below.
                        UC_Information_Child _UC_Information_Child = new UC_Information_Child(index, new Guid(nics[i].Id), 30, Conn_List_Handler, "Conn_Item");
                        _UC_Information_Child.tk_Conn.Text = (string)this.FindResource("Str_tk_Conn") + (index+1).ToString();

                        // Both the first kept adapter and every adapter that is Up get checked and
                        // drawn. Each call overwrites the detail fields, so the details end on the
                        // last adapter that passes this test.
                        if(index == 0 || nics[i].OperationalStatus == OperationalStatus.Up)
                        {
                            _UC_Information_Child.bt_Conn_Item.IsChecked = true;
                            iSelectNicGuid = new Guid(nics[i].Id);
                            UpdateConnectContentUI(new Guid(nics[i].Id));
                        }
                        index++;
                        Cv_Info_Conn_List.Children.Add(_UC_Information_Child);
                    }
                }
                // The height leaves room for one spare row: 3 adapters give 120.
                Cv_Info_Conn_List.Height = 30 * (index + 1);
            }
        }

        private void UpdateConnectContentUI(Guid guid)
        {
            if (nics != null)
            {
                // Guid.Empty means nothing has been selected yet, and the fields are left as they
                // are.
                if (guid != Guid.Empty)
                {
                    foreach (NetworkInterface adapter in nics)
                    {
                        if (guid.CompareTo(new Guid(adapter.Id)) == 0)
                        {
                            iSelectNicGuid = guid;
                            tb_Info_Title.Text = adapter.Description;

                            long lSpeed = adapter.Speed;
                            // A negative Speed is shown as a fixed "100Mbps" text.
                            if (lSpeed < 0)
                            {
                                tb_Info_Link_Speed.Text = (string)this.FindResource("Str_tb_Info_Link_Speed") + "100Mbps";
                            }
                            else if (lSpeed / 1000.0 < 1)
                            {
                                tb_Info_Link_Speed.Text = (string)this.FindResource("Str_tb_Info_Link_Speed") + lSpeed.ToString() + "bps";
                            }
                            else if (lSpeed / 1000000.0 < 1)
                            {
                                tb_Info_Link_Speed.Text = (string)this.FindResource("Str_tb_Info_Link_Speed") + (lSpeed / 1000).ToString() + "Kbps";
                            }
                            else if (lSpeed / 1000000000.0 < 1)
                            {
                                // The unit is picked by comparing against each power of 1000, and
                                // the value is truncated: 300,000,000 gives "300Mbps" and
                                // 2,500,000,000 gives "2Gbps".
                                tb_Info_Link_Speed.Text = (string)this.FindResource("Str_tb_Info_Link_Speed") + (lSpeed / 1000000).ToString() + "Mbps";
                            }
                            else
                            {
                                tb_Info_Link_Speed.Text = (string)this.FindResource("Str_tb_Info_Link_Speed") + (lSpeed / 1000000000).ToString() + "Gbps";
                            }

                            // Get MAC
                            PhysicalAddress address = adapter.GetPhysicalAddress();
                            // Each byte becomes two uppercase hex digits joined by colons. An
                            // adapter with no address shows only the label.
                            tb_Info_MAC_Addr.Text = (string)this.FindResource("Str_tb_Info_MAC_Addr") + string.Join(":", address.GetAddressBytes().Select(z => z.ToString("X2")).ToArray());

                            // Get IPProperties
                            IPInterfaceProperties properties = adapter.GetIPProperties();
                            // Get IP Addr and v4Mask
                            tb_Info_IP_Addr.Text = (string)this.FindResource("Str_tb_Info_IP_Addr");
                            // Both labels are reset first, so an adapter without IPv4 shows empty
                            // values rather than those of the adapter shown before.
                            tb_Info_Net_Mask.Text = (string)this.FindResource("Str_tb_Info_Net_Mask");
                            // Only IPv4 entries are used, and with several of them the last one
                            // wins. The gateway loop below works the same way.
                            foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    tb_Info_IP_Addr.Text = (string)this.FindResource("Str_tb_Info_IP_Addr") + ip.Address.ToString();
                                    tb_Info_Net_Mask.Text = (string)this.FindResource("Str_tb_Info_Net_Mask") + ip.IPv4Mask.ToString();
                                }
                            }

                            // Get Default Gateway
                            tb_Info_Default_Gateway.Text = (string)this.FindResource("Str_tb_Info_Default_Gateway");
                            foreach (GatewayIPAddressInformation IpAddr in properties.GatewayAddresses)
                            {
                                if (IpAddr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    tb_Info_Default_Gateway.Text = (string)this.FindResource("Str_tb_Info_Default_Gateway") + IpAddr.Address.ToString();
                                }
                            }
                        }
                    }
                }
            }
        }

        void Update_Conn_List_Handler(object sender, EventArgs e)
        {
            UpdateConnectListUI();
        }

        void Conn_List_Handler(object sender, EventArgs e)
        {
            // The child row sends its adapter's Guid as the sender.
            UpdateConnectContentUI((Guid)sender);
        }

        private void bt_Info_Scan_Click(object sender, RoutedEventArgs e)
        {
            // The window stays disabled for the whole check. It is enabled again by
            // UpdateInfoScanUI or by the No branch of AskForDownload, or the application closes
            // after starting the installer.
            ThisMainWindow.IsEnabled = false;

            bt_Info_Scan.Visibility = Visibility.Hidden;
            ThicknessAnimation _thicknessAnimation = new ThicknessAnimation();
            _thicknessAnimation.From = new Thickness(-160, 2, 0, 0);
            _thicknessAnimation.To = new Thickness(475, 2, 0, 0);
            _thicknessAnimation.Duration = new Duration(TimeSpan.FromSeconds(1.3));
            _thicknessAnimation.AutoReverse = false;
            // The large repeat count keeps the bar sweeping until BeginAnimation with null stops
            // it.
            _thicknessAnimation.RepeatBehavior = new RepeatBehavior(999999);
            Rt_Info_Scan.BeginAnimation(FrameworkElement.MarginProperty, _thicknessAnimation);
            Cv_Loading_Scan.Visibility = Visibility.Visible;

            // The timer moves the check onto a thread-pool thread so the animation keeps running.
            // Each timer handler turns its timer off at once, so it runs only once.
            AppTimer = new System.Timers.Timer(100);
            AppTimer.Elapsed += OnTimedEvent_CheckNewVersion;
            AppTimer.Interval = 100;
            AppTimer.Enabled = true;
        }

        private void OnTimedEvent_CheckNewVersion(Object sender, EventArgs e)
        {
            AppTimer.Enabled = false;

            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == true)
            {
                try
                {
                    WebDownload client = new WebDownload();

                    // The version list is saved to a file under App.sSystemTempPath and then read
                    // back from that file.
                    if(client.DownloadFile("http://updates.vendor.example/autobios/DataBase/Config/LU_LMU.xml", String.Format("{0}SydeVia_Update\\LU5_LMU.xml", App.sSystemTempPath)) == true)
                    {
                        XElement xelement;
                        System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                        // With DTD processing prohibited and no resolver, the reader neither
                        // expands DTD entities nor fetches outside resources.
                        settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                        settings.XmlResolver = null;
                        using (FileStream stream = File.OpenRead(String.Format("{0}SydeVia_Update\\LU5_LMU.xml", App.sSystemTempPath)))
                        using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings))
                        {
                            xelement = XDocument.Load(reader).Root;
                        }
                        // Cleared so that an address from an earlier scan cannot trigger a
                        // download.
                        address = "";
                        // Only direct children of the root named Item are looked at.
                        foreach (var item in xelement.Elements().Where(xElement => xElement.Name.ToString() == "Item"))
                        {
                            if (item.Element("WebPath") != null)
                            {
                                string sWebPath = item.Element("WebPath").Value;
                                // App.sStyleKind chooses which WebPath entry applies. Any other
                                // style kind matches nothing and ends at PELRAVEL_NO_NEW_VERSION.
                                if ((App.sStyleKind == "Gaming" && sWebPath.Equals("SYDEVIA_II", StringComparison.InvariantCultureIgnoreCase)) ||
                                    (App.sStyleKind == "Classic" && sWebPath.Equals("NETWORK_MANAGER_II", StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    // Empty parts are dropped when splitting, and only versions
                                    // with exactly four parts are compared; other entries are
                                    // skipped.
                                    String[] sVersion = item.Element("Version").Value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (sVersion.Count() == 4)
                                    {
                                        if (iVerMajor < Convert.ToInt32(sVersion[0]))
                                        {
                                            // The installer path is built from the matching
                                            // WebPath, and break keeps the first newer entry.
                                            address = String.Format("http://updates.vendor.example/autobios/DVD/UTILITY/PELRAVEL/{0}/SUtility.exe", sWebPath);
                                            break;
                                        }
                                        else if (iVerMajor == Convert.ToInt32(sVersion[0]))
                                        {
                                            if (iVerMinor < Convert.ToInt32(sVersion[1]))
                                            {
                                                address = String.Format("http://updates.vendor.example/autobios/DVD/UTILITY/PELRAVEL/{0}/SUtility.exe", sWebPath);
                                                break;
                                            }
                                            else if (iVerMinor == Convert.ToInt32(sVersion[1]))
                                            {
                                                if (iVerBuild < Convert.ToInt32(sVersion[2]))
                                                {
                                                    address = String.Format("http://updates.vendor.example/autobios/DVD/UTILITY/PELRAVEL/{0}/SUtility.exe", sWebPath);
                                                    break;
                                                }
                                                else if (iVerBuild == Convert.ToInt32(sVersion[2]))
                                                {
                                                    if (iVerRevision < Convert.ToInt32(sVersion[3]))
                                                    {
                                                        address = String.Format("http://updates.vendor.example/autobios/DVD/UTILITY/PELRAVEL/{0}/SUtility.exe", sWebPath);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (address != "")
                        {
                            // Returning skips UpdateInfoScanUI, so the window stays disabled while
                            // the user answers.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(AskForDownload));
                            return;
                        }
                        else
                        {
                            iPELRAVELMsg = PELRAVEL_NO_NEW_VERSION;
                        }
                    }
                    else
                    {
                        // If WebDownload reports anything but "OK" in sWebException, the result is
                        // shown as a network problem; otherwise as a failed version check.
                        if (client.sWebException != "OK")
                        {
                            iPELRAVELMsg = PELRAVEL_CHECK_NETWORK;
                        }
                        else
                        {
                            iPELRAVELMsg = PELRAVEL_CHECK_VERSION_FAIL;
                        }
                    }
                }
                catch (Exception _Exception)
                {
                    // Any exception, such as malformed XML or a missing Version element, is
                    // reported as a failed version check.
                    iPELRAVELMsg = PELRAVEL_CHECK_VERSION_FAIL;
                }
            }
            else
            {
                // Without any network, no download is tried.
                iPELRAVELMsg = PELRAVEL_CHECK_NETWORK;
            }

            // Shows the stored result and restores the scan UI on the UI thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(UpdateInfoScanUI));
        }

        private void OnTimedEvent_AskForDownload(Object sender, EventArgs e)
        {
            AppTimer.Enabled = false;

            WebDownload client = new WebDownload();

            // A connection that drops mid-download throws; it is then reported as a network
            // failure, and the window is enabled again.
            bool bDownloaded = false;
            try
            {
                bDownloaded = client.DownloadFile(address,  String.Format("{0}SydeVia_Update\\SUtility.exe", App.sSystemTempPath));
            }
            catch (Exception)
            {
            }
            if (bDownloaded == true)
            {
                // The file must exist where it was saved before it is started.
                if (System.IO.File.Exists(String.Format("{0}SydeVia_Update\\SUtility.exe", App.sSystemTempPath)) == true)
                {

                    var psi = new ProcessStartInfo(String.Format("{0}SydeVia_Update\\SUtility.exe", App.sSystemTempPath));
                    try
                    {
                        // After the installer process starts, the application is closed through
                        // the dispatcher.
                        Process.Start(psi);

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(CloseApplication));
                    }
                    catch (Exception _Exception)
                    {
                        // If the installer fails to start, it is reported as a failed download.
                        iPELRAVELMsg = PELRAVEL_DOWNLOAD_FAIL;
                    }
                }
                else
                {
                    iPELRAVELMsg = PELRAVEL_DOWNLOAD_FAIL;
                }
            }
            else
            {
                if (client.sWebException != "OK")
                {
                    iPELRAVELMsg = PELRAVEL_CHECK_NETWORK;
                }
                else
                {
                    iPELRAVELMsg = PELRAVEL_DOWNLOAD_FAIL;
                }
            }

            // This runs on every path. After a successful start, iPELRAVELMsg is still
            // PELRAVEL_NOTHING, so no message appears.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(UpdateInfoScanUI));

        }

        private void AskForDownload()
        {
            if (System.Windows.MessageBox.Show((string)this.FindResource("Str_msg_new_version_available"), App.sAppTitleName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Yes starts a second one-shot timer so the download also runs off the UI thread.
                // The animation keeps running and the window stays disabled meanwhile.
                AppTimer = new System.Timers.Timer(100);
                AppTimer.Elapsed += OnTimedEvent_AskForDownload;
                AppTimer.Interval = 100;
                AppTimer.Enabled = true;
            }
            else
            {
                // No undoes what the scan click set up: it stops the animation, shows the button,
                // hides the loading canvas and enables the window.
                Rt_Info_Scan.BeginAnimation(FrameworkElement.MarginProperty, null);
                bt_Info_Scan.Visibility = Visibility.Visible;
                Cv_Loading_Scan.Visibility = Visibility.Hidden;
                ThisMainWindow.IsEnabled = true;
            }
        }

        private void UpdateInfoScanUI()
        {
            // Shows the message that matches the code, then resets it so the next scan starts from
            // PELRAVEL_NOTHING.
            if (iPELRAVELMsg != PELRAVEL_NOTHING)
            {
                if (iPELRAVELMsg == PELRAVEL_DOWNLOAD_FAIL)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("Str_msg_download_failed"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (iPELRAVELMsg == PELRAVEL_NO_NEW_VERSION)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("Str_msg_no_new_version"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (iPELRAVELMsg == PELRAVEL_CHECK_VERSION_FAIL)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("Str_msg_check_version_failed"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (iPELRAVELMsg == PELRAVEL_CHECK_NETWORK)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("Str_msg_check_the_network_connection"), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                iPELRAVELMsg = PELRAVEL_NOTHING;
            }
            // Passing null removes the animation, so the margin returns to its base value.
            Rt_Info_Scan.BeginAnimation(FrameworkElement.MarginProperty, null);
            bt_Info_Scan.Visibility = Visibility.Visible;
            Cv_Loading_Scan.Visibility = Visibility.Hidden;
            ThisMainWindow.IsEnabled = true;
        }

        private void CloseApplication()
        {
            // The tray icon is disposed, when present, before the windows close.
            if (ThisMainWindow.notifyIcon != null)
            {
                ThisMainWindow.notifyIcon.Dispose();
            }

            // info is closed before the main window.
            ThisMainWindow.info.Close();
            ThisMainWindow.Close();
        }

        /// <summary>
        /// These delegate types let Dispatcher.Invoke call the matching methods on the UI thread.
        /// </summary>
        private delegate void TimerDispatcherDelegate();
        private delegate void UpdateConnectListUIDispatcherDelegate();
        private delegate void UpdateConnectContentUIDispatcherDelegate(Guid guid);
    }
}
