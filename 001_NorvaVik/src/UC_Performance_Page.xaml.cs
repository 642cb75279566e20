/*
 * Drives a WPF performance page with three views: a ranking of up to five programs by combined rx
 * and tx traffic, a per-application history graph and a total-traffic history graph.
 * UpdateTop5ApplicationUI builds the ranking. The two rectangle handlers subscribed on MainWindow
 * animate it in and out, and they also switch bPageActive. A one-second System.Timers.Timer runs
 * OnTimedEvent, which adds one sample per tick to rolling 120-sample histories, picks a vertical
 * scale with CheckBandwidthUnit, turns the visible series into path markup with
 * CreateGraphicPathData, then hands off to UpdateGraphicPathUI through the Dispatcher. The click
 * handlers only set visibility and direction flags, which the next tick reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using cfos_obj;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using System.Management;
using System.Globalization;
using System.Windows.Shell;

namespace NorvaVik
{
    public partial class UC_Performance_Page : UserControl
    {
        /// <summary>
        /// Lets the timer callback pass UpdateGraphicPathUI to Dispatcher.Invoke.
        /// </summary>
        private delegate void TimerDispatcherDelegate();
        private MainWindow ThisMainWindow;
        /// <summary>
        /// True only between Rectangle_Animation_Handler and Rectangle_Initialize_Handler. While it
        /// is false the timer still ticks but fetches no data, so app histories receive -1
        /// placeholders and totals receive 0.
        /// </summary>
        private bool bPageActive = false;
        /// <summary>
        /// Five slots, one per ranking row. A slot stays null when fewer programs were ranked, and
        /// both rectangle handlers skip null slots.
        /// </summary>
        private DoubleAnimation[] daRt_Top_Start = new DoubleAnimation[5];
        private ThicknessAnimation[] dalb_Per_Top_Value_Start = new ThicknessAnimation[5];
        private DoubleAnimation[] daRt_Top_End = new DoubleAnimation[5];
        private ThicknessAnimation[] dalb_Per_Top_Value_End = new ThicknessAnimation[5];
        private System.Timers.Timer AppTimer;
        /// <summary>
        /// Per-program history keyed by program name, with the newest sample at index 0 and at most
        /// 120 samples. A -1 marks a tick with no data for that program.
        /// </summary>
        private Dictionary<string, List<long>> dApp_tx = new Dictionary<string, List<long>>();
        private Dictionary<string, List<long>> dApp_rx = new Dictionary<string, List<long>>();
        /// <summary>
        /// The selection is kept both as a position and as a name, because pruning can shift
        /// positions; each tick recovers the position from the name.
        /// </summary>
        private int iCurrent_Tx_Index = 0;
        private int iCurrent_Rx_Index = 0;
        private string sCurrent_Tx_App = "";
        private string sCurrent_Rx_App = "";
        /// <summary>
        /// Direction flags read by the timer. The app pair and the total pair are set independently
        /// by bt_Upload_Download_Click, and both start on download.
        /// </summary>
        private bool bApp_Upload = false;
        private bool bApp_Download = true;
        private bool bTotal_Upload = false;
        private bool bTotal_Download = true;
        /// <summary>
        /// Path markup built during the tick and parsed later in UpdateGraphicPathUI; it is left
        /// empty when no series is drawn.
        /// </summary>
        private string sPath = "";
        /// <summary>
        /// Top of the graph in millions of the stored units, since samples are compared against
        /// level * 1,000,000. It is reset to 2.0 at the start of every tick.
        /// </summary>
        private double dCurrent_Level = 2.0;
        /// <summary>
        /// One total per tick, newest first, capped at 120; a tick with no data stores 0.
        /// </summary>
        private List<long> lTotal_tx = new List<long>();
        private List<long> lTotal_rx = new List<long>();

        public UC_Performance_Page(MainWindow _MainWindow)
        {
            InitializeComponent();
            ThisMainWindow = _MainWindow;
            // The ranking is filled here, but its animations only play once
            // Rectangle_Animation_Handler runs.
            UpdateTop5ApplicationUI();

            //加入關於動畫播放的相關事件
            _MainWindow.Rectangle_Animation_Handler += new EventHandler(this.Rectangle_Animation_Handler);
            _MainWindow.Rectangle_Initialize_Handler += new EventHandler(this.Rectangle_Initialize_Handler);

            // Ticks once per second; the handler is wrapped by App.OneTickAtATime before being
            // attached.
            AppTimer = new System.Timers.Timer(1000);
            AppTimer.Elapsed += App.OneTickAtATime(OnTimedEvent);
            AppTimer.Interval = 1000;
            AppTimer.Enabled = true;
        }

        /// <summary>
        /// Refreshes the transmission data and ranks programs by rx + tx, descending. For at most
        /// five of them it writes the name and share, then prepares grow and shrink animations for
        /// the bar and its value label. When the total data is empty nothing is written, so the
        /// rows keep what they held.
        /// </summary>
        private void UpdateTop5ApplicationUI()
        {

            ThisMainWindow.c_trans_data.refresh_transmission_all_data();
            long lTempAll_Value = 0;
            if (ThisMainWindow.c_trans_data.dTransTotalData.Count() > 0)
            {
                // The share of each program is measured against the first entry of the total data,
                // taken as rx plus tx; while that is still 0, every share is 0.
                lTempAll_Value = ThisMainWindow.c_trans_data.dTransTotalData.ElementAt(0).Value.rx + ThisMainWindow.c_trans_data.dTransTotalData.ElementAt(0).Value.tx;
                var queryTopPrograms = from pair in ThisMainWindow.c_trans_data.dTransProgramData
                              orderby (pair.Value.rx+pair.Value.tx) descending
                              select pair;

                for (int i = 0; i < queryTopPrograms.Count(); i++)
                {
                    // Stops after the fifth program, so indices 0 to 4 match the five named rows
                    // and the five array slots.
                    if (i == 5)
                        break;
                    // Example: a first total entry summing to 1000 and a program with rx + tx of
                    // 250 give 0.25, which "P" shows as a percentage.
                    double dTempTrafficPercentage = lTempAll_Value > 0 ? (1.0 * (queryTopPrograms.ElementAt(i).Value.rx + queryTopPrograms.ElementAt(i).Value.tx) / lTempAll_Value) : 0.0;
                    if (i == 0)
                    {
                        tk_Per_Top_0.Text = "1. " + queryTopPrograms.ElementAt(i).Key;
                        lb_Per_Top_0_Value.Content = dTempTrafficPercentage.ToString("P");
                    }
                    else if (i == 1)
                    {
                        tk_Per_Top_1.Text = "2. " + queryTopPrograms.ElementAt(i).Key;
                        lb_Per_Top_1_Value.Content = dTempTrafficPercentage.ToString("P");
                    }
                    else if (i == 2)
                    {
                        tk_Per_Top_2.Text = "3. " + queryTopPrograms.ElementAt(i).Key;
                        lb_Per_Top_2_Value.Content = dTempTrafficPercentage.ToString("P");
                    }
                    else if (i == 3)
                    {
                        tk_Per_Top_3.Text = "4. " + queryTopPrograms.ElementAt(i).Key;
                        lb_Per_Top_3_Value.Content = dTempTrafficPercentage.ToString("P");
                    }
                    else if (i == 4)
                    {
                        tk_Per_Top_4.Text = "5. " + queryTopPrograms.ElementAt(i).Key;
                        lb_Per_Top_4_Value.Content = dTempTrafficPercentage.ToString("P");
                    }
                    // Bars are 550 px wide at a share of 1.0, so a share of 0.25 gives 137.5 px.
                    double dLength = 550.0 * dTempTrafficPercentage;

                    daRt_Top_Start[i] = new DoubleAnimation();
                    daRt_Top_Start[i].From = 0;
                    daRt_Top_Start[i].To = dLength;
                    daRt_Top_Start[i].Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    daRt_Top_Start[i].AutoReverse = false;

                    dalb_Per_Top_Value_Start[i] = new ThicknessAnimation();
                    // Row i sits at top 108 + 46 * i (108, 154, 200, 246, 292). The value label
                    // starts at left 227 and moves right by the bar length, so it follows the
                    // bar's end.
                    dalb_Per_Top_Value_Start[i].From = new Thickness(227, 108 + (i * 46), 0, 0);
                    dalb_Per_Top_Value_Start[i].To = new Thickness(227 + dLength, 108 + (i * 46), 0, 0);
                    dalb_Per_Top_Value_Start[i].Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    dalb_Per_Top_Value_Start[i].AutoReverse = false;

                    // The end animations mirror the start ones with the same 0.5 s duration;
                    // Rectangle_Initialize_Handler uses them to collapse the rows.
                    daRt_Top_End[i] = new DoubleAnimation();
                    daRt_Top_End[i].From = dLength;
                    daRt_Top_End[i].To = 0;
                    daRt_Top_End[i].Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    daRt_Top_End[i].AutoReverse = false;

                    dalb_Per_Top_Value_End[i] = new ThicknessAnimation();
                    dalb_Per_Top_Value_End[i].From = new Thickness(227 + dLength, 108 + (i * 46), 0, 0);
                    dalb_Per_Top_Value_End[i].To = new Thickness(227, 108 + (i * 46), 0, 0);
                    dalb_Per_Top_Value_End[i].Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    dalb_Per_Top_Value_End[i].AutoReverse = false;
                }
            }
        }

        /// <summary>
        /// Builds one tick of history: pads every known program with a placeholder, merges this
        /// tick's data, records totals, prunes silent programs, restores the selection, and then
        /// builds the path for whichever graph is visible. It finishes by running the UI update on
        /// the Dispatcher.
        /// </summary>
        private void OnTimedEvent(object sender, EventArgs e)
        {
            dCurrent_Level = 2.0;
            // Each known program first gets a -1 slot at index 0. Data arriving below is added
            // onto that slot, and a program with no data this tick keeps the -1. Inserting and
            // then removing index 120 keeps each list at 120 samples by dropping the oldest.
            for (int i = 0; i < dApp_tx.Count(); i++)
            {
                dApp_tx.ElementAt(i).Value.Insert(0, -1);
                if (dApp_tx.ElementAt(i).Value.Count() > 120)
                {
                    dApp_tx.ElementAt(i).Value.RemoveAt(120);
                }
            }

            for (int i = 0; i < dApp_rx.Count(); i++)
            {
                dApp_rx.ElementAt(i).Value.Insert(0, -1);
                if (dApp_rx.ElementAt(i).Value.Count() > 120)
                {
                    dApp_rx.ElementAt(i).Value.RemoveAt(120);
                }
            }
            // 進行 Per_APP/Total Page 的數值取回
            Dictionary<string, cfos_transmission_data.t_data> tempApp_Data = new Dictionary<string, cfos_transmission_data.t_data>();
            // Outside the active page the dictionary stays empty, so the merge loop below adds
            // nothing.
            if (bPageActive)
            {
                tempApp_Data = ThisMainWindow.c_trans_data.get_transmission_data();
            }
            long lTempTotal_tx = 0;
            long lTempTotal_rx = 0;
            for (int i = 0; i < tempApp_Data.Count(); i++)
            {
                // A program seen for the first time gets a one-sample list. It was not in the
                // placeholder pass above, so its list holds only this tick's value.
                if (!dApp_tx.ContainsKey((tempApp_Data.ElementAt(i).Key)))
                {
                    List<long> lTemp = new List<long>();
                    // Each tx and rx count is multiplied by 8 before it is stored, and the totals
                    // use the same scaled values.
                    lTemp.Insert(0, tempApp_Data.ElementAt(i).Value.tx * 8);
                    dApp_tx.Add(tempApp_Data.ElementAt(i).Key, lTemp);
                }
                else
                {
                    List<long> lTemp = dApp_tx[tempApp_Data.ElementAt(i).Key];
                    lTemp[0] = lTemp[0] + tempApp_Data.ElementAt(i).Value.tx * 8;
                }
                lTempTotal_tx += tempApp_Data.ElementAt(i).Value.tx * 8;

                if (!dApp_rx.ContainsKey((tempApp_Data.ElementAt(i).Key)))
                {
                    List<long> lTemp = new List<long>();
                    lTemp.Insert(0, tempApp_Data.ElementAt(i).Value.rx * 8);
                    dApp_rx.Add(tempApp_Data.ElementAt(i).Key, lTemp);
                }
                else
                {
                    List<long> lTemp = dApp_rx[tempApp_Data.ElementAt(i).Key];
                    lTemp[0] = lTemp[0] + tempApp_Data.ElementAt(i).Value.rx * 8;
                }
                lTempTotal_rx += tempApp_Data.ElementAt(i).Value.rx * 8;
            }
            // Totals get exactly one sample per tick, even when no data arrived.
            lTotal_tx.Insert(0, lTempTotal_tx);
            if (lTotal_tx.Count() > 120)
            {
                lTotal_tx.RemoveAt(120);
            }
            lTotal_rx.Insert(0, lTempTotal_rx);
            if (lTotal_rx.Count() > 120)
            {
                lTotal_rx.RemoveAt(120);
            }
            // Walks backwards because Remove shifts the positions that ElementAt sees. A program
            // is dropped once the sum of its window is 0 or less. For example, a new program
            // reporting 0 gives [0] and is removed at once, and a program whose last real sample
            // has aged out holds only -1s.
            for (int i = dApp_tx.Count() - 1; i >= 0; i--)
            {
                long lTempCheck = 0;
                for (int j = 0; j < dApp_tx.ElementAt(i).Value.Count(); j++)
                {
                    lTempCheck += dApp_tx.ElementAt(i).Value.ElementAt(j);
                }
                if (lTempCheck <= 0)
                {
                    dApp_tx.Remove(dApp_tx.ElementAt(i).Key);
                }
            }

            for (int i = dApp_rx.Count() - 1; i >= 0; i--)
            {
                long lTempCheck = 0;
                for (int j = 0; j < dApp_rx.ElementAt(i).Value.Count(); j++)
                {
                    lTempCheck += dApp_rx.ElementAt(i).Value.ElementAt(j);
                }
                if (lTempCheck <= 0)
                {
                    dApp_rx.Remove(dApp_rx.ElementAt(i).Key);
                }
            }
            // Rebuilds the positions from the remembered names. If the selected program was
            // pruned, the position falls back to 0, the first program in the dictionary's order.
            iCurrent_Tx_Index = 0;
            iCurrent_Rx_Index = 0;
            for (int i = 0; i < dApp_tx.Count(); i++)
            {
                if (sCurrent_Tx_App == dApp_tx.ElementAt(i).Key)
                {
                    iCurrent_Tx_Index = i;
                }
            }
            for (int i = 0; i < dApp_rx.Count(); i++)
            {
                if (sCurrent_Rx_App == dApp_rx.ElementAt(i).Key)
                {
                    iCurrent_Rx_Index = i;
                }
            }
            // Cleared so that, when no series is chosen, UpdateGraphicPathUI receives an empty
            // markup.
            sPath = "";
            // The visible canvas decides which series is scaled and drawn; the top-five view draws
            // nothing here.
            if (Cv_Application_Usage.IsVisible)
            {
                if (bApp_Upload )
                {
                    if (dApp_tx.Count() > 0)
                    {
                        // Writes the name back, so a fallback to position 0 becomes the new
                        // selection.
                        sCurrent_Tx_App = dApp_tx.ElementAt(iCurrent_Tx_Index).Key;
                        CheckBandwidthUnit(dApp_tx.ElementAt(iCurrent_Tx_Index).Value);
                        CreateGraphicPathData(dApp_tx.ElementAt(iCurrent_Tx_Index).Value);
                    }
                }
                else if (bApp_Download)
                {
                    if (dApp_rx.Count() > 0)
                    {
                        sCurrent_Rx_App = dApp_rx.ElementAt(iCurrent_Rx_Index).Key;
                        CheckBandwidthUnit(dApp_rx.ElementAt(iCurrent_Rx_Index).Value);
                        CreateGraphicPathData(dApp_rx.ElementAt(iCurrent_Rx_Index).Value);
                    }
                }
            }
            else if (Cv_Total_Usage.IsVisible)
            {
                if (bTotal_Upload)
                {
                    CheckBandwidthUnit(lTotal_tx);
                    CreateGraphicPathData(lTotal_tx);
                }
                else if (bTotal_Download)
                {
                    CheckBandwidthUnit(lTotal_rx);
                    CreateGraphicPathData(lTotal_rx);
                }
            }
            // Invoke blocks this timer thread until UpdateGraphicPathUI has run on the UI thread,
            // which owns the controls it changes.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(this.UpdateGraphicPathUI));
        }

        /// <summary>
        /// Raises dCurrent_Level to the smallest step among 2, 10, 50, 100, 150, 500, 1000 and 1500
        /// (in millions) that exceeds every sample, or to 2000 beyond that. Each branch requires
        /// the level to be at most its own step, so the level never falls within a call. This
        /// relies on the caller having reset it to 2.0. Example: [1.5M, 12M, 3M] gives 2, then 50,
        /// and 3M stays at 50.
        /// </summary>
        private void CheckBandwidthUnit(List<long> lTempValue)
        {
            for (int i = 0; i < lTempValue.Count(); i++)
            {
                if (dCurrent_Level <= 2 && (lTempValue[i] < 2 * 1000 * 1000))
                {
                    dCurrent_Level = 2.0;
                }
                else if (dCurrent_Level <= 10 && (lTempValue[i] < 10 * 1000 * 1000))
                {
                    dCurrent_Level = 10.0;
                }
                else if (dCurrent_Level <= 50 && (lTempValue[i] < 50 * 1000 * 1000))
                {
                    dCurrent_Level = 50.0;
                }
                else if (dCurrent_Level <= 100 && (lTempValue[i] < 100 * 1000 * 1000))
                {
                    dCurrent_Level = 100.0;
                }
                else if (dCurrent_Level <= 150 && (lTempValue[i] < 150 * 1000 * 1000))
                {
                    dCurrent_Level = 150.0;
                }
                else if (dCurrent_Level <= 500 && (lTempValue[i] < 500 * 1000 * 1000))
                {
                    dCurrent_Level = 500.0;
                }
                else if (dCurrent_Level <= 1000 && (lTempValue[i] < 1000 * 1000 * 1000))
                {
                    dCurrent_Level = 1000.0;
                }
                else if (dCurrent_Level <= 1500 && (lTempValue[i] < 1500 * 1000 * 1000))
                {
                    dCurrent_Level = 1500.0;
                }
                else
                {
                    dCurrent_Level = 2000;
                }
            }
        }

        /// <summary>
        /// Writes path markup. "M 0 241" starts at the bottom-left of a 241 px high area, and
        /// sample i becomes a point at x = 5.5 * i. So 120 samples span 660 px, with the newest on
        /// the left. The last segment drops to y 241 so the filled shape closes along the baseline.
        /// </summary>
        private void CreateGraphicPathData(List<long> lTempValue)
        {
            // en-US makes decimals use a point, because the path grammar treats commas as
            // separators.
            IFormatProvider culture = CultureInfo.CreateSpecificCulture("en-US");
            sPath = "M 0 241";
            for (int i = 0; i < lTempValue.Count(); i++)
            {
                if (i == 0)
                {
                    // y = 241 - 241 * value / (level * 1,000,000). With level 10 and a sample of
                    // 5,000,000, y = 241 - 120.5 = 120.5, half way up the area.
                    double dCurrent_Y = 241 - ((241.0 / (dCurrent_Level * 1000.0 * 1000.0)) * lTempValue[i]);
                    sPath = sPath + " L " + ((i) * 5.5).ToString(culture) + " " + dCurrent_Y.ToString(culture);
                }
                else if (lTempValue[i] >= 0)
                {
                    double dCurrent_Y = 241 - ((241.0 / (dCurrent_Level * 1000.0 * 1000.0)) * lTempValue[i]);
                    sPath = sPath + " L " + ((i) * 5.5).ToString(culture) + " " + dCurrent_Y.ToString(culture);
                }
                else
                {
                    // Negative placeholders after index 0 are drawn on the baseline, so ticks with
                    // no data look like zero traffic.
                    sPath = sPath + " L " + ((i) * 5.5).ToString(culture) + " 241";
                }
            }
            sPath = sPath + " L " + (lTempValue.Count() * 5.5).ToString(culture) + " 241";
        }

        /// <summary>
        /// Runs on the UI thread and applies what OnTimedEvent computed: axis labels, the program
        /// list and the graph path for the visible view.
        /// </summary>
        private void UpdateGraphicPathUI()
        {
            if (Cv_Application_Usage.IsVisible)
            {
                // Eleven axis labels run from the level down to 0 in tenths, with one decimal. For
                // example, level 50 gives 50.0, 45.0 and so on down to 0.0.
                tk_Per_App_Level_0.Text = dCurrent_Level.ToString("N1");
                tk_Per_App_Level_1.Text = ((dCurrent_Level / 10 * 9)).ToString("N1");
                tk_Per_App_Level_2.Text = ((dCurrent_Level / 10 * 8)).ToString("N1");
                tk_Per_App_Level_3.Text = ((dCurrent_Level / 10 * 7)).ToString("N1");
                tk_Per_App_Level_4.Text = ((dCurrent_Level / 10 * 6)).ToString("N1");
                tk_Per_App_Level_5.Text = ((dCurrent_Level / 10 * 5)).ToString("N1");
                tk_Per_App_Level_6.Text = ((dCurrent_Level / 10 * 4)).ToString("N1");
                tk_Per_App_Level_7.Text = ((dCurrent_Level / 10 * 3)).ToString("N1");
                tk_Per_App_Level_8.Text = ((dCurrent_Level / 10 * 2)).ToString("N1");
                tk_Per_App_Level_9.Text = ((dCurrent_Level / 10 * 1)).ToString("N1");
                tk_Per_App_Level_10.Text = ((dCurrent_Level / 10 * 0)).ToString("N1");
                // The program list is rebuilt every tick. Each row gets its position as index, a
                // 24 px height and Per_App_Handler, and the row at the current position is shown
                // checked.
                Cv_Per_App_List.Children.Clear();
                if (bApp_Upload)
                {
                    for (int i = 0; i < dApp_tx.Count(); i++)
                    {
                        UC_Performance_Child q_UC_Per_App = new UC_Performance_Child(i, 24, this.Per_App_Handler, "Per_App");
                        q_UC_Per_App.tk_App_Name.Text = dApp_tx.ElementAt(i).Key;
                        if (i == iCurrent_Tx_Index)
                        {
                            q_UC_Per_App.bt_Per_App_Item.IsChecked = true;
                        }
                        Cv_Per_App_List.Children.Add(q_UC_Per_App);
                    }
                    // The canvas grows 24 px per row, so seven programs give 168.
                    Cv_Per_App_List.Height = dApp_tx.Count() * 24;

                }
                else if (bApp_Download)
                {
                    for (int i = 0; i < dApp_rx.Count(); i++)
                    {
                        UC_Performance_Child q_UC_Per_App = new UC_Performance_Child(i, 24, this.Per_App_Handler, "Per_App");
                        q_UC_Per_App.tk_App_Name.Text = dApp_rx.ElementAt(i).Key;
                        if (i == iCurrent_Rx_Index)
                        {
                            q_UC_Per_App.bt_Per_App_Item.IsChecked = true;
                        }
                        Cv_Per_App_List.Children.Add(q_UC_Per_App);
                    }
                    Cv_Per_App_List.Height = dApp_rx.Count() * 24;
                }
            }
            else if (Cv_Total_Usage.IsVisible)
            {
                tk_Per_Total_Level_0.Text = dCurrent_Level.ToString("N1");
                tk_Per_Total_Level_1.Text = ((dCurrent_Level / 10 * 9)).ToString("N1");
                tk_Per_Total_Level_2.Text = ((dCurrent_Level / 10 * 8)).ToString("N1");
                tk_Per_Total_Level_3.Text = ((dCurrent_Level / 10 * 7)).ToString("N1");
                tk_Per_Total_Level_4.Text = ((dCurrent_Level / 10 * 6)).ToString("N1");
                tk_Per_Total_Level_5.Text = ((dCurrent_Level / 10 * 5)).ToString("N1");
                tk_Per_Total_Level_6.Text = ((dCurrent_Level / 10 * 4)).ToString("N1");
                tk_Per_Total_Level_7.Text = ((dCurrent_Level / 10 * 3)).ToString("N1");
                tk_Per_Total_Level_8.Text = ((dCurrent_Level / 10 * 2)).ToString("N1");
                tk_Per_Total_Level_9.Text = ((dCurrent_Level / 10 * 1)).ToString("N1");
                tk_Per_Total_Level_10.Text = ((dCurrent_Level / 10 * 0)).ToString("N1");
            }
            // Both canvases are cleared, so at most one path exists, on whichever view is visible.
            Cv_App_Graphic.Children.Clear();
            Cv_Total_Graphic.Children.Clear();

            System.Windows.Shapes.Path q_path = new System.Windows.Shapes.Path();
            if (Cv_Application_Usage.IsVisible)
            {
                q_path.Stroke = (System.Windows.Media.SolidColorBrush)this.FindResource("pt_App_Color");
            }
            else if (Cv_Total_Usage.IsVisible)
            {
                q_path.Stroke = (System.Windows.Media.SolidColorBrush)this.FindResource("pt_Total_Color");
            }
            // Markup that fails to parse is ignored; the path is still added without geometry, so
            // the graph is blank for that tick.
            try
            {
                q_path.Data = Geometry.Parse(sPath);
            }
            catch (System.Exception ex)
            {

            }
            q_path.Margin = new Thickness(-5, 0, 0, 0);
            // The area fill uses the app gradient resources on both views; only the stroke colour
            // differs.
            q_path.Fill = new System.Windows.Media.LinearGradientBrush((System.Windows.Media.Color)this.FindResource("pt_App_Color_Area_Start"), (System.Windows.Media.Color)this.FindResource("pt_App_Color_Area_End"), 90.0);
            if (Cv_Application_Usage.IsVisible)
            {
                Cv_App_Graphic.Children.Add(q_path);
            }
            else if (Cv_Total_Usage.IsVisible)
            {
                Cv_Total_Graphic.Children.Add(q_path);
            }
        }

        /// <summary>
        /// Runs when a program row is chosen, with sender unboxed as that row's index. The timer is
        /// paused while the selection changes and the graph is cleared; the new program is drawn on
        /// the next tick. An index outside the current list is ignored.
        /// </summary>
        private void Per_App_Handler(object sender, EventArgs e)
        {
            AppTimer.Enabled = false;
            Cv_App_Graphic.Children.Clear();
            if (bApp_Upload && dApp_tx.Count() > (int)sender)
            {
                iCurrent_Tx_Index = (int)sender;
                sCurrent_Tx_App = dApp_tx.ElementAt(iCurrent_Tx_Index).Key;
            }
            else if (bApp_Download && dApp_rx.Count() > (int)sender)
            {
                iCurrent_Rx_Index = (int)sender;
                sCurrent_Rx_App = dApp_rx.ElementAt(iCurrent_Rx_Index).Key;
            }
            AppTimer.Enabled = true;
        }

        /// <summary>
        /// Refreshes the ranking, marks the page active so ticks fetch data, and plays the grow
        /// animation of each slot the refresh filled.
        /// </summary>
        private void Rectangle_Animation_Handler(object sender, EventArgs e)
        {
            UpdateTop5ApplicationUI();
            bPageActive = true;
            for (int i = 0; i < daRt_Top_Start.Count(); i++)
            {
                if (daRt_Top_Start[i] != null)
                {
                    if (i == 0)
                    {
                        Rt_Top_0.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_Start[i]);
                        lb_Per_Top_0_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_Start[i]);
                    }
                    else if (i == 1)
                    {
                        Rt_Top_1.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_Start[i]);
                        lb_Per_Top_1_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_Start[i]);
                    }
                    else if (i == 2)
                    {
                        Rt_Top_2.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_Start[i]);
                        lb_Per_Top_2_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_Start[i]);
                    }
                    else if (i == 3)
                    {
                        Rt_Top_3.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_Start[i]);
                        lb_Per_Top_3_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_Start[i]);
                    }
                    else if (i == 4)
                    {
                        Rt_Top_4.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_Start[i]);
                        lb_Per_Top_4_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_Start[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the page inactive, then blanks each filled row and plays its shrink animation. It
        /// finishes by emptying all four arrays, so the next Rectangle_Animation_Handler only
        /// animates slots its own refresh fills.
        /// </summary>
        private void Rectangle_Initialize_Handler(object sender, EventArgs e)
        {
            bPageActive = false;
            for (int i = 0; i < daRt_Top_End.Count(); i++)
            {
                if (daRt_Top_End[i] != null)
                {

                    if (i == 0)
                    {
                        tk_Per_Top_0.Text = "1.";
                        lb_Per_Top_0_Value.Content = "";
                        Rt_Top_0.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_End[i]);
                        lb_Per_Top_0_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_End[i]);
                    }
                    else if (i == 1)
                    {
                        tk_Per_Top_1.Text = "2.";
                        lb_Per_Top_1_Value.Content = "";
                        Rt_Top_1.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_End[i]);
                        lb_Per_Top_1_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_End[i]);
                    }
                    else if (i == 2)
                    {
                        tk_Per_Top_2.Text = "3.";
                        lb_Per_Top_2_Value.Content = "";
                        Rt_Top_2.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_End[i]);
                        lb_Per_Top_2_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_End[i]);
                    }
                    else if (i == 3)
                    {
                        tk_Per_Top_3.Text = "4.";
                        lb_Per_Top_3_Value.Content = "";
                        Rt_Top_3.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_End[i]);
                        lb_Per_Top_3_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_End[i]);
                    }
                    else if (i == 4)
                    {
                        tk_Per_Top_4.Text = "5.";
                        lb_Per_Top_4_Value.Content = "";
                        Rt_Top_4.BeginAnimation(System.Windows.Shapes.Rectangle.WidthProperty, daRt_Top_End[i]);
                        lb_Per_Top_4_Value.BeginAnimation(System.Windows.Controls.Label.MarginProperty, dalb_Per_Top_Value_End[i]);
                    }
                }
            }
            // Running animations keep their own animation objects; only the array slots are
            // emptied.
            daRt_Top_Start = new DoubleAnimation[5];
            dalb_Per_Top_Value_Start = new ThicknessAnimation[5];
            daRt_Top_End = new DoubleAnimation[5];
            dalb_Per_Top_Value_End = new ThicknessAnimation[5];
        }
        #region 切換頁面
        /// <summary>
        /// Hides all three views and clears both graphs so no stale path stays on screen. It then
        /// shows the view whose button is checked, with that view's background. OnTimedEvent and
        /// UpdateGraphicPathUI choose their series from the visibility set here.
        /// </summary>
        private void bt_Per_Click(object sender, RoutedEventArgs e)
        {
            Cv_App_Graphic.Children.Clear();
            Cv_Total_Graphic.Children.Clear();
            Cv_Top_5_Applications.Visibility = System.Windows.Visibility.Hidden;
            Cv_Application_Usage.Visibility = System.Windows.Visibility.Hidden;
            Cv_Total_Usage.Visibility = System.Windows.Visibility.Hidden;
            if (bt_Per_Top_5.IsChecked.Value == true)
            {
                Cv_Top_5_Applications.Visibility = System.Windows.Visibility.Visible;
                Cv_PerformanceMain.Background = (ImageBrush)this.FindResource("Cv_PerformanceTop5Page_bg");
            }
            else if (bt_Per_Usage.IsChecked.Value == true)
            {
                Cv_Application_Usage.Visibility = System.Windows.Visibility.Visible;
                Cv_PerformanceMain.Background = (ImageBrush)this.FindResource("Cv_PerformanceAppPage_bg");
            }
            else if (bt_Per_Total_Usage.IsChecked.Value == true)
            {
                Cv_Total_Usage.Visibility = System.Windows.Visibility.Visible;
                Cv_PerformanceMain.Background = (ImageBrush)this.FindResource("Cv_PerformanceTotalPage_bg");
            }
        }
        /// <summary>
        /// On any click, recomputes all four flags from both button pairs. If neither button of a
        /// pair is checked, both flags of that pair stay false and that view draws no series.
        /// </summary>
        private void bt_Upload_Download_Click(object sender, RoutedEventArgs e)
        {
            bApp_Upload = false;
            bApp_Download = false;
            bTotal_Upload = false;
            bTotal_Download = false;
            if (bt_App_Upload.IsChecked.Value == true)
            {
                bApp_Upload = true;
            }
            else if (bt_App_Download.IsChecked.Value == true)
            {
                bApp_Download = true;
            }

            if (bt_Total_Upload.IsChecked.Value == true)
            {
                bTotal_Upload = true;
            }
            else if (bt_Total_Download.IsChecked.Value == true)
            {
                bTotal_Download = true;
            }
        }
        #endregion 
    }
}
