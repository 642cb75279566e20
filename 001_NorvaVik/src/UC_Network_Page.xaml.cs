/*
 * Shows and edits the line-wide download and upload limits and the IP list. On MainWindow's
 * Update_Network_Handler event it re-reads c_set and shows the line maxima. It also rebuilds each
 * limit area with a fresh UC_Application_Speed_Limit_Item wired to a handler that writes the entry
 * back. The list box is refilled from c_iplist after every load, add or clear.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NorvaVik
{
    /// <summary>
    /// UC_Network_Page.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Network_Page : UserControl
    {
        MainWindow ThisMainWindow;

        public UC_Network_Page(MainWindow _MainWindow)
        {
            InitializeComponent();
            ThisMainWindow = _MainWindow;
            ThisMainWindow.Update_Network_Handler += new EventHandler(Update_Network_Handler);
        }

        /// <summary>
        /// The limit entries show the service's values / 1000, as the Application rows do; -1
        /// (no limit) leaves an entry empty.
        /// </summary>
        private void Update_Network_Handler(object sender, EventArgs e)
        {
            ThisMainWindow.c_set.refresh();
            // Clearing first keeps repeated updates from stacking a second item on the canvas.
            Cv_Net_Speed_Limit_rx.Children.Clear();
            Cv_Net_Speed_Limit_rx.Children.Add(new UC_Application_Speed_Limit_Item(Speed_Limit_Rx_Handler, ThisMainWindow.c_set.rx_limit));
            Cv_Net_Speed_Limit_tx.Children.Clear();
            Cv_Net_Speed_Limit_tx.Children.Add(new UC_Application_Speed_Limit_Item(Speed_Limit_Tx_Handler, ThisMainWindow.c_set.tx_limit));
            // A max_rx of 100000 shows as 100.
            tk_Net_Max_rx.Text = "Line maximum: " + (ThisMainWindow.c_set.max_rx / 1000).ToString();
            tk_Net_Max_tx.Text = "Line maximum: " + (ThisMainWindow.c_set.max_tx / 1000).ToString();
            UpdateIplistUI();
        }

        private void UpdateIplistUI()
        {
            lb_Net_Iplist.Items.Clear();
            foreach (string sIp in ThisMainWindow.c_iplist.sIplists)
            {
                lb_Net_Iplist.Items.Add(sIp);
            }
        }

        /// <summary>
        /// The sender carries the entered value; zero or an emptied entry (-1) removes the limit.
        /// </summary>
        private void Speed_Limit_Rx_Handler(object sender, EventArgs e)
        {
            // Entering 5 stores 5000; 0 or -1 stores -1.
            if (Convert.ToInt64(sender) > 0)
            {
                ThisMainWindow.c_set.c_rx_limit(Convert.ToInt64(sender) * 1000);
            }
            else
            {
                ThisMainWindow.c_set.c_rx_limit(-1);
            }
        }

        private void Speed_Limit_Tx_Handler(object sender, EventArgs e)
        {
            if (Convert.ToInt64(sender) > 0)
            {
                ThisMainWindow.c_set.c_tx_limit(Convert.ToInt64(sender) * 1000);
            }
            else
            {
                ThisMainWindow.c_set.c_tx_limit(-1);
            }
        }

        private void bt_Net_Ip_Add_Click(object sender, RoutedEventArgs e)
        {
            // Only empty text is refused here; the entry goes to c_iplist as a one-item list.
            if (tb_Net_Ip.Text != "")
            {
                ThisMainWindow.c_iplist.set_iplist_ex(new List<string>() { tb_Net_Ip.Text });
                tb_Net_Ip.Text = "";
                // The box is refilled from c_iplist instead of adding the text, so it shows
                // c_iplist's order, newest first.
                UpdateIplistUI();
            }
        }

        private void bt_Net_Ip_Clear_Click(object sender, RoutedEventArgs e)
        {
            ThisMainWindow.c_iplist.clear();
            UpdateIplistUI();
        }
    }
}
