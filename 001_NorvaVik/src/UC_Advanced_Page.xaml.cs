/*
 * Mirrors the service's global option switches in eight check boxes. Each Update_Advanced_Handler
 * event from MainWindow re-reads c_gset and sets every box. A user click goes through one shared
 * handler that matches the sender to its c_gset setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorvaVik
{
    /// <summary>
    /// UC_Advanced_Page.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Advanced_Page : UserControl
    {
        MainWindow ThisMainWindow;

        public UC_Advanced_Page(MainWindow _MainWindow)
        {
            InitializeComponent();
            ThisMainWindow = _MainWindow;
            // Until MainWindow raises this event, the boxes keep their XAML defaults.
            ThisMainWindow.Update_Advanced_Handler += new EventHandler(Update_Advanced_Handler);
        }

        /// <summary>
        /// Setting IsChecked raises no Click, so showing the options sends nothing back.
        /// </summary>
        private void Update_Advanced_Handler(object sender, EventArgs e)
        {
            // Refreshing first makes the boxes show the service's current values rather than those
            // cached at the last read.
            ThisMainWindow.c_gset.refresh();
            ch_Adv_Avoid_Loss.IsChecked = ThisMainWindow.c_gset.avoid_loss;
            ch_Adv_Expand_Rwin.IsChecked = ThisMainWindow.c_gset.expand_rwin;
            ch_Adv_Fg_Detect.IsChecked = ThisMainWindow.c_gset.fg_detect;
            ch_Adv_Handle_Mss.IsChecked = ThisMainWindow.c_gset.handle_mss;
            ch_Adv_Latency.IsChecked = ThisMainWindow.c_gset.latency;
            ch_Adv_Router_Info.IsChecked = ThisMainWindow.c_gset.router_info;
            ch_Adv_Store_Dns_Names.IsChecked = ThisMainWindow.c_gset.store_dns_names;
            ch_Adv_Strict_Rtp_Check.IsChecked = ThisMainWindow.c_gset.strict_rtp_check;
        }

        private void ch_Adv_Click(object sender, RoutedEventArgs e)
        {
            // Click fires after the box has toggled, so IsChecked already holds the new state to
            // send.
            bool bEnable = ((CheckBox)sender).IsChecked.Value;
            // A sender that is none of the eight boxes changes nothing.
            if (sender == ch_Adv_Avoid_Loss) ThisMainWindow.c_gset.c_avoid_loss(bEnable);
            else if (sender == ch_Adv_Expand_Rwin) ThisMainWindow.c_gset.c_expand_rwin(bEnable);
            else if (sender == ch_Adv_Fg_Detect) ThisMainWindow.c_gset.c_fg_detect(bEnable);
            else if (sender == ch_Adv_Handle_Mss) ThisMainWindow.c_gset.c_handle_mss(bEnable);
            else if (sender == ch_Adv_Latency) ThisMainWindow.c_gset.c_latency(bEnable);
            else if (sender == ch_Adv_Router_Info) ThisMainWindow.c_gset.c_router_info(bEnable);
            else if (sender == ch_Adv_Store_Dns_Names) ThisMainWindow.c_gset.c_store_dns_names(bEnable);
            else if (sender == ch_Adv_Strict_Rtp_Check) ThisMainWindow.c_gset.c_strict_rtp_check(bEnable);
        }
    }
}
