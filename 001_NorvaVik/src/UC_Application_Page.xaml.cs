/*
 * Shows the running desktop processes as rows with a priority and live upload and download bars,
 * and lets the user filter them by category and sort them. The constructor takes a snapshot of the
 * processes, builds a priority entry for each one and creates one child row per entry. It then
 * starts a one-second timer. Each tick runs off the UI thread: it rescans the processes, merges
 * priorities from the user settings first, then the default settings, then a fallback, and copies
 * in the current traffic figures. It then marshals to the UI thread to add rows for new processes,
 * reapply the filter and sort, and redraw the bars. Each priority entry's index field is the
 * position of its row in Sv_Application_Childs.Children, so entries are only ever appended and
 * never removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;

using System.Diagnostics;
using System.Threading;
using System.Timers;

using System.Management;

namespace NorvaVik
{
    /// <summary>
    /// UC_Application_Page.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Application_Page : UserControl
    {
        MainWindow ThisMainWindow;
        private System.Timers.Timer AppTimer;
        /// <summary>
        /// Link speeds of the last open adapter seen on a tick, divided by 1,000,000; they are the
        /// denominators for the bar widths.
        /// </summary>
        private double dMax_tx, dMax_rx;

        /// <summary>
        /// Maps a lowercased process name plus ".exe" to its main module path, or to an empty
        /// string when the path could not be read. It is rebuilt from scratch on each scan.
        /// </summary>
        private Dictionary<string, string> dicTotalProcess = new Dictionary<string, string>();
        /// <summary>
        /// Holds one priority object per process ever seen. Because the code assigns members
        /// through the dictionary indexer, priority is a reference type, so entries taken from the
        /// settings dictionaries are shared objects and writes to index, iRx and iTx reach them
        /// too.
        /// </summary>
        protected Dictionary<string, cfos_obj.cfos_setting.priority> dTotalPriority = new Dictionary<string, cfos_obj.cfos_setting.priority>();
        /// <summary>
        /// Holds the category filter and the sort last applied, so UpdateGraphicPathUI can tell
        /// when the user has changed a button.
        /// </summary>
        private string sTypeFlag = "Total";
        private string sSortFlg = "Name";
        /// <summary>
        /// Set on the timer thread and read on the UI thread. It means rows must be added, or the
        /// layout and sort redone.
        /// </summary>
        private bool bNewProcessFlag = false;
        /// <summary>
        /// Mirrors the last applied state of the Show All check box.
        /// </summary>
        private bool bShowAllFlag = false;
        /// <summary>
        /// Snapshot of the per-process traffic for the current tick, keyed like dTotalPriority.
        /// </summary>
        private Dictionary<string, cfos_obj.cfos_transmission_data.t_data> dTransData_Modify = new Dictionary<string, cfos_obj.cfos_transmission_data.t_data>();

        public UC_Application_Page(MainWindow _MainWindow)
        {
            // The order matters. The process map must exist before the priority map, because
            // CreateTotalPriorityAppData reads it and creates the rows from it.
            this.InitializeComponent();
            ThisMainWindow = _MainWindow;

            GetTotalApplicationProcess();
			
			CreateTotalPriorityAppData();
            
			bt_App_Total.IsChecked = true;

            // The resource must hold at least four strings, in the same order as the cases in
            // cb_SortBy_SelectionChanged.
            string[] sortByItemArray = (string[])FindResource("Str_cb_SortBy");

            cb_SortBy.Items.Add(sortByItemArray[0]);
            cb_SortBy.Items.Add(sortByItemArray[1]);
            cb_SortBy.Items.Add(sortByItemArray[2]);
            cb_SortBy.Items.Add(sortByItemArray[3]);

            // Selecting index 0 raises SelectionChanged, which checks the Name sort button.
            cb_SortBy.SelectedIndex = 0;

            bt_App_Sort_Name.IsChecked = true;

            // When the main window raises this event, the ON/OFF toggle is resynchronised from the
            // global settings.
            ThisMainWindow.Update_Application_Handler += new EventHandler(Update_Application_Handler);

            AppTimer = new System.Timers.Timer(1000);
            // Elapsed fires on a thread-pool thread, so OnTimedEvent must not touch controls
            // directly.
            AppTimer.Elapsed += App.OneTickAtATime(OnTimedEvent);
            AppTimer.Interval = 1000;
            AppTimer.Enabled = true;
        }

        private void OnTimedEvent(object sender, EventArgs e)
        {
            // Hidden pages skip the whole refresh, including the process scan.
            if (!this.IsVisible)
            {
                return;
            }

            GetTotalApplicationProcess();
            bNewProcessFlag = false;

            // First pass: adds an entry for each newly seen process. The user settings take
            // precedence over the default settings.
            for (int i = 0; i < dicTotalProcess.Count(); i++)
            {
                string key = dicTotalProcess.ElementAt(i).Key;

                if (ThisMainWindow.c_setting.dUserPriority.ContainsKey(key))
                {
                    if (!dTotalPriority.ContainsKey(key))
                    {
                        dTotalPriority.Add(key, ThisMainWindow.c_setting.dUserPriority[key]);
                        // The new index equals the position its row will take when
                        // UpdateGraphicPathUI appends it. For example, with 30 entries already,
                        // the 31st gets index 30.
                        dTotalPriority[key].index = dTotalPriority.Count() - 1;
                        bNewProcessFlag = true;
                    }
                }
                else if (ThisMainWindow.c_setting.dSettingPriority.ContainsKey(key))
                {
                    if (!dTotalPriority.ContainsKey(key))
                    {
                        dTotalPriority.Add(key, ThisMainWindow.c_setting.dSettingPriority[key]);
                        dTotalPriority[key].index = dTotalPriority.Count() - 1;
                        bNewProcessFlag = true;
                    }
                }
                else if (!dTotalPriority.ContainsKey(key))
                {
                    // A process not in either settings map gets a fresh entry built from its key
                    // with "Other" and level 2.
                    dTotalPriority.Add(key, new cfos_obj.cfos_setting.priority(key, "Other",
                        2, key));
                    dTotalPriority[key].index = dTotalPriority.Count() - 1;
                    bNewProcessFlag = true;
                }

            }

            // Second pass: picks up level changes made in the settings since the last tick. A
            // replaced object keeps its old row index, so it still points at the same child.
            for (int i = 0; i < dTotalPriority.Count(); i++)
            {
                string key = dTotalPriority.ElementAt(i).Key;

                if (ThisMainWindow.c_setting.dUserPriority.ContainsKey(key))
                {
                    int iTemp = dTotalPriority[key].index;

                    if (dTotalPriority[key].iLevel != ThisMainWindow.c_setting.dUserPriority[key].iLevel)
                    {
                        // The object from the settings replaces the stored one. Its index is then
                        // overwritten, because that shared object may carry a stale value.
                        dTotalPriority[key] = ThisMainWindow.c_setting.dUserPriority[key];
                        dTotalPriority[key].index = iTemp;
                        bNewProcessFlag = true;
                    }
                }
                else if (ThisMainWindow.c_setting.dSettingPriority.ContainsKey(key))
                {
                    int iTemp = dTotalPriority[key].index;

                    if (dTotalPriority[key].iLevel != ThisMainWindow.c_setting.dSettingPriority[key].iLevel)
                    {
                        dTotalPriority[key] = ThisMainWindow.c_setting.dSettingPriority[key];
                        dTotalPriority[key].index = iTemp;
                        bNewProcessFlag = true;
                    }
                }
                else
                {
                    // A process that is no longer in either settings map falls back to level 2.
                    if (dTotalPriority.ElementAt(i).Value.iLevel != 2)
                    {
                        dTotalPriority.ElementAt(i).Value.iLevel = 2;

                        bNewProcessFlag = true;
                    }
                }
            }
            
            // When several adapters are open, the last one in the list sets the maximum.
            for (int i = 0; i < ThisMainWindow.c_stat_infos.stat_infos.Count(); i++)
            {
                if (ThisMainWindow.c_stat_infos.stat_infos[i].open == 1)
                {
                    dMax_rx = ThisMainWindow.c_stat_infos.stat_infos[i].link_speed_rx / 1000000.0;
                    dMax_tx = ThisMainWindow.c_stat_infos.stat_infos[i].link_speed_tx / 1000000.0;
                }
            }
            

            // A copy, because the library clears and refills its own dictionary on every call.
            dTransData_Modify = new Dictionary<string, cfos_obj.cfos_transmission_data.t_data>(ThisMainWindow.c_trans_data.get_transmission_data());

            // Copies this tick's bytes into each entry. Any process with traffic sets the flag, so
            // a busy system re-sorts on every tick and the download and upload orderings stay
            // current. Processes without data are zeroed, and they only trigger an update when
            // they had traffic before.
            for (int i = 0; i < dTotalPriority.Count(); i++)
            {
                string key = dTotalPriority.ElementAt(i).Key;
                
                if (dTransData_Modify.ContainsKey(key))
                {
                    dTotalPriority[key].iRx = dTransData_Modify[key].rx;
                    dTotalPriority[key].iTx = dTransData_Modify[key].tx;
                    bNewProcessFlag = true;
                }
                else
                {
                    if (dTotalPriority[key].iRx != 0 || dTotalPriority[key].iTx != 0)
                        bNewProcessFlag = true;
                    dTotalPriority[key].iRx = 0;
                    dTotalPriority[key].iTx = 0;
                }
            }
            

            // Invoke is synchronous, so the timer thread waits until the UI update has finished
            // before the tick ends.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new TimerDispatcherDelegate(this.UpdateGraphicPathUI));
        }

        private delegate void TimerDispatcherDelegate();

        private void UpdateGraphicPathUI()
        {
            try
            {
                bool bUpdateFlag = false;

                if (bNewProcessFlag)
                {
                    bUpdateFlag = true;

                    // Appends collapsed rows for the entries added since the last UI update, from
                    // the current child count up to the entry count. This keeps each entry's index
                    // equal to its row position.
                    for (int i = Sv_Application_Childs.Children.Count; i < dTotalPriority.Count(); i++)
                    {
                        string key = dTotalPriority.ElementAt(i).Key;

                        UC_Application_Child uc_App_Child = new UC_Application_Child(0, ThisMainWindow, key, dicTotalProcess[key]);
                        Send_App_Reset_Item_Click_Handler += uc_App_Child.Send_App_Reset_Item_Click_Handler;
                        uc_App_Child.Visibility = Visibility.Collapsed;
                        Sv_Application_Childs.Children.Add(uc_App_Child);
                    }
                }




                // Any change to Show All, to the category or to the sort forces a full relayout.
                // In the category chain, only the first checked button is considered.
                if (ch_App_Show_All.IsChecked.Value != bShowAllFlag)
                {
                    bUpdateFlag = true;
                    bShowAllFlag = ch_App_Show_All.IsChecked.Value;
                }

                if (bt_App_Total.IsChecked.Value && sTypeFlag != "Total")
                {
                    sTypeFlag = "Total";
                    bUpdateFlag = true;
                }
                else if (bt_App_Gaming.IsChecked.Value && sTypeFlag != "Games")
                {
                    sTypeFlag = "Games";
                    bUpdateFlag = true;
                }
                else if (bt_App_Media_Streaming.IsChecked.Value && sTypeFlag != "Multimedia")
                {
                    sTypeFlag = "Multimedia";
                    bUpdateFlag = true;
                }
                else if (bt_App_File_Sharing.IsChecked.Value && sTypeFlag != "File Sharing")
                {
                    sTypeFlag = "File Sharing";
                    bUpdateFlag = true;
                }
                else if (bt_App_Customize.IsChecked.Value && sTypeFlag != "Other")
                {
                    sTypeFlag = "Other";
                    bUpdateFlag = true;
                }

                // If no sort branch runs, this unsorted query is kept. In that case bUpdateFlag is
                // false, so only the bandwidth figures are refreshed, and those do not depend on
                // the order.
                var query = from pair in dTotalPriority
                            select pair;
                // Re-sorts when the sort button changed, and also when something earlier in this
                // pass already requires a relayout.
                if (bt_App_Sort_Name.IsChecked.Value && (sSortFlg != "Name" || bUpdateFlag))
                {
                    sSortFlg = "Name";
                    bUpdateFlag = true;
                    query = dTotalPriority.OrderBy(e => e.Value.sDesc);
                }
                else if (bt_App_Sort_Priority.IsChecked.Value && (sSortFlg != "Priority" || bUpdateFlag))
                {
                    sSortFlg = "Priority";
                    bUpdateFlag = true;
                    query = dTotalPriority.OrderBy(e => e.Value.iLevel).ThenBy(n => n.Value.sDesc);
                }
                else if (bt_App_Sort_Download.IsChecked.Value && (sSortFlg != "Download" || bUpdateFlag))
                {
                    sSortFlg = "Download";
                    bUpdateFlag = true;
                    query = dTotalPriority.OrderByDescending(e => e.Value.iRx).ThenBy(n => n.Value.sDesc);
                }
                else if (bt_App_Sort_Upload.IsChecked.Value && (sSortFlg != "Upload" || bUpdateFlag))
                {
                    sSortFlg = "Upload";
                    bUpdateFlag = true;
                    query = dTotalPriority.OrderByDescending(e => e.Value.iTx).ThenBy(n => n.Value.sDesc);
                }

                // Counts the rows made visible. It sets each row's vertical offset and, at the
                // end, the panel height.
                int iCountFlag = 0;

                for (int i = 0; i < query.Count(); i++)
                {
                    // j is the row's position in the panel, taken from the entry's index rather
                    // than from its sorted position.
                    int j = query.ElementAt(i).Value.index;
                    string key = query.ElementAt(i).Key;
                    
                    
                    if (bUpdateFlag)
                    {
                        string type = query.ElementAt(i).Value.sType;
                        // With Show All checked, every process in the selected category is shown.
                        // Without it, only processes found in the user or default settings are
                        // shown; the rest are collapsed.
                        if (ch_App_Show_All.IsChecked.Value)
                        {
                            if ((sTypeFlag == "Total" || type == sTypeFlag))
                            {
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Visible;
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = iCountFlag;
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, (iCountFlag) * 70, 0, 0);
                                // Visible rows are stacked by margin at 70 units each, in sorted
                                // order. For example, the third visible row gets a top margin of
                                // 140.
                                iCountFlag++;
                            }
                            else
                            {
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Collapsed;
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = 0;
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, 0, 0, 0);
                            }
                        }
                        else
                        {
                            // The user and default branches apply the same rule. An entry in
                            // neither map is always collapsed while Show All is off.
                            if (ThisMainWindow.c_setting.dUserPriority.ContainsKey(query.ElementAt(i).Key))
                            {
                                if ((sTypeFlag == "Total" || type == sTypeFlag))
                                {
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Visible;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = iCountFlag;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, (iCountFlag) * 70, 0, 0);
                                    iCountFlag++;
                                }
                                else
                                {
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Collapsed;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = 0;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, 0, 0, 0);
                                }
                            }
                            else if (ThisMainWindow.c_setting.dSettingPriority.ContainsKey(query.ElementAt(i).Key))
                            {
                                if ((sTypeFlag == "Total" || type == sTypeFlag))
                                {
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Visible;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = iCountFlag;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, (iCountFlag) * 70, 0, 0);
                                    iCountFlag++;
                                }
                                else
                                {
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Collapsed;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = 0;
                                    ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, 0, 0, 0);
                                }
                            }
                            else
                            {
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).Visibility = Visibility.Collapsed;
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).index = 0;
                                ((UC_Application_Child)Sv_Application_Childs.Children[j]).Margin = new Thickness(0, 0, 0, 0);
                            }
                        }
                    }

                    // Bytes are multiplied by 8 and divided by 1,000,000 for display, and the bar
                    // is scaled to 160 wide at the link maximum. For example, 1,250,000 tx bytes
                    // give 10.00; with dMax_tx at 100 the bar is 16 wide. A zero maximum gives a
                    // zero-width bar instead of dividing by zero.
                    if (dTransData_Modify.ContainsKey(key))
                    {
                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).tk_App_tx.Text = (dTransData_Modify[key].tx * 8.0 / 1000000.0).ToString("N2") + " / " + dMax_tx.ToString("N2");
                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).Rt_App_tx.Width = dMax_tx > 0 ? (((dTransData_Modify[key].tx * 8.0 / 1000000.0) / dMax_tx)) * 160.0 : 0.0;

                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).tk_App_rx.Text = (dTransData_Modify[key].rx * 8.0 / 1000000.0).ToString("N2") + " / " + dMax_rx.ToString("N2");
                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).Rt_App_rx.Width = dMax_rx > 0 ? (((dTransData_Modify[key].rx * 8.0 / 1000000.0) / dMax_rx)) * 160.0 : 0.0;
                    }
                    else
                    {
                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).tk_App_tx.Text = (0.00).ToString("N2") + " / " + dMax_tx.ToString("N2");
                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).Rt_App_tx.Width = 0.0;

                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).tk_App_rx.Text = (0.00).ToString("N2") + " / " + dMax_rx.ToString("N2");
                        ((UC_Application_Child)Sv_Application_Childs.Children[j]).Rt_App_rx.Width = 0.0;
                    }
                }

                // Resizes the panel only when the layout was redone. For example, 5 visible rows
                // give 340 and 3 rows give 210.
                if (bUpdateFlag)
                {
                    if (iCountFlag >= 4)
                    {
                        Sv_Application_Childs.Height = (iCountFlag * 70) - 10;
                    }
                    else
                    {
                        Sv_Application_Childs.Height = (iCountFlag * 70);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void GetTotalApplicationProcess()
        {
            // Clearing first means the map reflects only the processes running at the time of this
            // call.
            dicTotalProcess.Clear();

            Process[] processlist = Process.GetProcesses();

            foreach (Process theprocess in processlist)
            {
                try
                {
                    // Only processes in an interactive session, where SessionId is greater than 0,
                    // are listed. Processes with the same name collapse to one key, and the first
                    // one found wins.
                    if (theprocess.SessionId > 0 && theprocess.MainModule.ModuleName != ""
                        && !dicTotalProcess.ContainsKey(theprocess.ProcessName.ToLowerInvariant() + ".exe"))
                    {

                        dicTotalProcess.Add(theprocess.ProcessName.ToLowerInvariant() + ".exe", theprocess.MainModule.FileName);
                    }
                }
                catch (Exception)
                {
                    if (!dicTotalProcess.ContainsKey(theprocess.ProcessName.ToLowerInvariant() + ".exe"))
                    {
                        dicTotalProcess.Add(theprocess.ProcessName.ToLowerInvariant() + ".exe", "");
                    }
                }
                // Each Process from GetProcesses is disposed after use.
                theprocess.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds the priority map from the current process snapshot, with the same precedence as
        /// the timer: user settings, then default settings, then a level-2 fallback. It then
        /// rebuilds all the rows.
        /// </summary>
        private void CreateTotalPriorityAppData()
        {
            dTotalPriority.Clear();

            for (int i = 0; i < dicTotalProcess.Count(); i++)
            {
                string key = dicTotalProcess.ElementAt(i).Key;

                if (ThisMainWindow.c_setting.dUserPriority.ContainsKey(key) && !dTotalPriority.ContainsKey(key))
                {
                    dTotalPriority.Add(key, ThisMainWindow.c_setting.dUserPriority[key]);
                }
                else if (ThisMainWindow.c_setting.dSettingPriority.ContainsKey(key) && !dTotalPriority.ContainsKey(key))
                {
                    dTotalPriority.Add(key, ThisMainWindow.c_setting.dSettingPriority[key]);
                }
                else if (!dTotalPriority.ContainsKey(key))
                {
                    cfos_obj.cfos_setting.priority mp = new cfos_obj.cfos_setting.priority(key,
                        "Other", 2, key);
                    dTotalPriority.Add(key, mp);
                }
            }

            CompareFilterTypeAndSortAppData();
        }

        private void CompareFilterTypeAndSortAppData()
        {

            // Sorting by key assigns the row indexes in alphabetical order. The children are
            // created in that same order, so index i is the row at position i.
            var query = from pair in dTotalPriority
                        orderby pair.Key
                        select pair;

            for (int i = 0; i < query.Count(); i++)
            {
                query.ElementAt(i).Value.index = i;
            }
            
            // Rows created for earlier entries are discarded. Their reset handlers stay attached
            // to the event.
            Sv_Application_Childs.Children.Clear();
            int iCount = 0;

            // Processes found in either settings map get visible rows, numbered in order. All
            // others are added collapsed, so that every entry still has a row at its index.
            for (int i = 0; i < query.Count(); i++)
            {
                string key = query.ElementAt(i).Key;

                if (ThisMainWindow.c_setting.dUserPriority.ContainsKey(key))
                {
                    UC_Application_Child uc_App_Child = new UC_Application_Child(iCount, ThisMainWindow, key, dicTotalProcess[key]);
                    Send_App_Reset_Item_Click_Handler += uc_App_Child.Send_App_Reset_Item_Click_Handler;
                    Sv_Application_Childs.Children.Add(uc_App_Child);
                    iCount++;
                }
                else if (ThisMainWindow.c_setting.dSettingPriority.ContainsKey(key))
                {
                    UC_Application_Child uc_App_Child = new UC_Application_Child(iCount, ThisMainWindow, key, dicTotalProcess[key]);
                    Send_App_Reset_Item_Click_Handler += uc_App_Child.Send_App_Reset_Item_Click_Handler;
                    Sv_Application_Childs.Children.Add(uc_App_Child);
                    iCount++;
                }
                else
                {
                    UC_Application_Child uc_App_Child = new UC_Application_Child(0, ThisMainWindow, key, dicTotalProcess[key]);
                    Send_App_Reset_Item_Click_Handler += uc_App_Child.Send_App_Reset_Item_Click_Handler;
                    uc_App_Child.Visibility = Visibility.Collapsed;
                    Sv_Application_Childs.Children.Add(uc_App_Child);
                }
            }

            // Uses the same height rule as UpdateGraphicPathUI: 70 per visible row, less 10 once
            // there are four or more.
            if (iCount >= 4)
            {
                Sv_Application_Childs.Height = (iCount * 70) - 10;
            }
            else
            {
                Sv_Application_Childs.Height = (iCount * 70);
            }

        }

        private void Update_Application_Handler(object sender, EventArgs e)
        {
            // Rereads the global settings before showing their state. Checking a toggle raises its
            // Checked handler below when the state changes, which writes the same value back.
            ThisMainWindow.c_gset.refresh();
            if (ThisMainWindow.c_gset.shape)
            {
                bt_App_ON.IsChecked = true;
            }
            else
            {
                bt_App_OFF.IsChecked = true;
            }
        }

        /// <summary>
        /// Asks WMI for the process with this id and calls GetOwner on it. GetOwner fills the array
        /// passed as its out parameters and returns 0 on success, with the user name in the first
        /// slot. If no process matches, or every call fails, the result is an empty string.
        /// </summary>
        public string GetProcessOwner(int processId)
        {
            string query = "Select * From Win32_Process Where ProcessID = " + processId;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection processList = searcher.Get())
            {
                foreach (ManagementObject obj in processList)
                {
                    using (obj)
                    {
                        string[] argList = new string[] { string.Empty, string.Empty };
                        int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
                        if (returnVal == 0)
                        {
                            return argList[0];
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Every child row subscribes its reset handler here, so a single raise reaches all of them
        /// in turn.
        /// </summary>
        private event EventHandler Send_App_Reset_Item_Click_Handler;

        /// <summary>
        /// The ON and OFF toggles write the same flag through both c_shape and c_user1.
        /// </summary>
        private void bt_App_ON_Checked(object sender, RoutedEventArgs e)
        {
            ThisMainWindow.c_gset.c_shape(true);
            ThisMainWindow.c_gset.c_user1(true);
        }

        private void bt_App_OFF_Checked(object sender, RoutedEventArgs e)
        {
            ThisMainWindow.c_gset.c_shape(false);
            ThisMainWindow.c_gset.c_user1(false);
        }

        /// <summary>
        /// The main window stays disabled while all the row handlers run synchronously, which
        /// blocks input during the reset.
        /// </summary>
        private void bt_App_Reset_Data_Click(object sender, RoutedEventArgs e)
        {
            ThisMainWindow.IsEnabled = false;
            Send_App_Reset_Item_Click_Handler(sender, e);
            ThisMainWindow.IsEnabled = true;
        }


        /// <summary>
        /// The combo box only checks the matching sort button. The next timer tick sees that
        /// sSortFlg differs and re-sorts.
        /// </summary>
        private void cb_SortBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iInx = ((ComboBox)sender).SelectedIndex;
            switch (iInx)
            {
                case 0:
                    bt_App_Sort_Name.IsChecked = true;
                    break;
                case 1:
                    bt_App_Sort_Priority.IsChecked = true;
                    break;
                case 2:
                    bt_App_Sort_Download.IsChecked = true;
                    break;
                case 3:
                    bt_App_Sort_Upload.IsChecked = true;
                    break;
            }
        }
    }
}
