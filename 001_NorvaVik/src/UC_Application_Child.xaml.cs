/*
 * Shows one program's network settings as a row in a list: its icon, name, a priority drop-down,
 * send and receive speed caps, and a block check box. The constructor reads the current priority,
 * limits and block state from the main window's settings object, and fills the controls while
 * editing is still off. That keeps the change handlers, which fire as controls are set, from
 * writing anything back. After that, each handler pushes the user's change into the settings. Caps
 * are also remembered in currentLimit, so unblocking can reapply them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace NorvaVik
{
    public partial class UC_Application_Child : UserControl
    {
        MainWindow ThisMainWindow;

        /// <summary>
        /// Falls back to a level-2 entry when none is stored, and its fields are what the priority
        /// handler later sends back.
        /// </summary>
        cfos_obj.cfos_setting.priority currentPriority;
        /// <summary>
        /// Holds the scaled caps, or -1 for no cap, even while the program is blocked and the
        /// engine holds no caps for it.
        /// </summary>
        cfos_obj.cfos_setting.limit currentLimit;
        public string sModuleName;

        public int index = -1;
        public static Double dHeight_UC_Application_Child { get; protected set; }

        /// <summary>
        /// Stays false (its default) until the constructor ends, and Reset turns it off again, so
        /// changes made in code are not written back.
        /// </summary>
        private bool bEnableEdit;

        public UC_Application_Child(int _index, MainWindow _MainWindow, string _sModuleName, string _sFileName)
        {
            InitializeComponent();

            ThisMainWindow = _MainWindow;
            sModuleName = _sModuleName;
            currentPriority = ThisMainWindow.c_setting.c_get_priority_info(sModuleName);

            if (currentPriority == null)
            {
                currentPriority = new cfos_obj.cfos_setting.priority(sModuleName, "Other", 2, _sModuleName);
            }

            dHeight_UC_Application_Child = 60;
            index = _index;
            // Rows are stacked by index. For example, index 2 gives a top margin of 2 * (60 + 10)
            // = 140.
            this.Margin = new Thickness(0, index * (dHeight_UC_Application_Child + 10), 0, 0);

            tk_App_Name.Text = currentPriority.sDesc;
            // Exactly five entries are read from the string-array resource, so a stored level must
            // be 0 to 4 to select an item.
            string[] lstPriority = (string[])this.FindResource("Str_cb_App_Priority");
            cb_App_Priority.Items.Add(lstPriority[0]);
            cb_App_Priority.Items.Add(lstPriority[1]);
            cb_App_Priority.Items.Add(lstPriority[2]);
            cb_App_Priority.Items.Add(lstPriority[3]);
            cb_App_Priority.Items.Add(lstPriority[4]);
            cb_App_Priority.SelectedIndex = currentPriority.iLevel;

            // An existing file gives its associated icon, and any other path gives the generic
            // application icon.
            Cv_App_Icon.Background = new ImageBrush(GetIcon(_sFileName));

            currentLimit = ThisMainWindow.c_setting.c_get_class_filter_info(sModuleName);
            if (currentLimit == null)
            {
                // -1 for both directions means no cap, which is what the later >= 0 checks test
                // for.
                currentLimit = new cfos_obj.cfos_setting.limit(-1, -1);
            }
            // Each item gets the handler for its direction and the current value. The handlers
            // read the new value from sender.
            Cv_App_Speed_Limit_tx.Children.Add(new UC_Application_Speed_Limit_Item(Speed_Limit_Tx_Handler, currentLimit.iTx));
            Cv_App_Speed_Limit_rx.Children.Add(new UC_Application_Speed_Limit_Item(Speed_Limit_Rx_Handler, currentLimit.iRx));

            // Setting this raises the Checked handler, but bEnableEdit is still false, so nothing
            // is added.
            ch_App_Block.IsChecked = ThisMainWindow.c_setting.c_get_block_filter_limit(cfos_obj.cfos.cType_PROG, sModuleName);

            bEnableEdit = true;
        }

        private System.Windows.Media.ImageSource GetIcon(string fileName)
        {
            if (File.Exists(fileName))
            {
                using (System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(fileName))
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(ico.Handle, new Int32Rect(0, 0, ico.Width, ico.Height), System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
            }
            else
            {
                System.Drawing.Icon ico = System.Drawing.SystemIcons.Application;
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(ico.Handle, new Int32Rect(0, 0, ico.Width, ico.Height), System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        private void Speed_Limit_Tx_Handler(object sender, EventArgs e)
        {
            if (bEnableEdit)
            {
                // A positive entry is multiplied by 1000 before it is sent and stored. For
                // example, 50 becomes 50000. Zero or less clears the cap and empties the text box.
                if (Convert.ToInt64(sender) > 0)
                {
                    // While blocked, only the remembered value changes. The engine gets it when
                    // the program is unblocked.
                    if (!ch_App_Block.IsChecked.Value)
                    {
                        ThisMainWindow.c_setting.c_add_class_filter_limit(cfos_obj.cfos.cTX, cfos_obj.cfos.cType_PROG, sModuleName, Convert.ToInt64(sender) * 1000);
                    }
                    currentLimit.iTx = Convert.ToInt64(sender) * 1000;
                }
                else
                {
                    if (!ch_App_Block.IsChecked.Value)
                    {
                        ThisMainWindow.c_setting.c_remove_class_filter_limit(cfos_obj.cfos.cTX, cfos_obj.cfos.cType_PROG, sModuleName);
                    }
                    currentLimit.iTx = -1;
                    ((UC_Application_Speed_Limit_Item)Cv_App_Speed_Limit_tx.Children[0]).tb_App_Speed_Limit.Text = "";
                }
            }
        }
        /// <summary>
        /// Does the same for the receive direction, using iRx and the rx item.
        /// </summary>
        private void Speed_Limit_Rx_Handler(object sender, EventArgs e)
        {
            if (bEnableEdit)
            {
                if (Convert.ToInt64(sender) > 0)
                {
                    if (!ch_App_Block.IsChecked.Value)
                    {
                        ThisMainWindow.c_setting.c_add_class_filter_limit(cfos_obj.cfos.cRX, cfos_obj.cfos.cType_PROG, sModuleName, Convert.ToInt64(sender) * 1000);
                    }
                    currentLimit.iRx = Convert.ToInt64(sender) * 1000;
                }
                else
                {
                    if (!ch_App_Block.IsChecked.Value)
                    {
                        ThisMainWindow.c_setting.c_remove_class_filter_limit(cfos_obj.cfos.cRX, cfos_obj.cfos.cType_PROG, sModuleName);
                    }
                    currentLimit.iRx = -1;
                    ((UC_Application_Speed_Limit_Item)Cv_App_Speed_Limit_rx.Children[0]).tb_App_Speed_Limit.Text = "";
                }
            }
        }

        public void Send_App_Reset_Item_Click_Handler(object sender, EventArgs e)
        {
            // Editing is turned off so that setting the combo box and unchecking the box do not
            // fire handlers. Otherwise the unchecked handler would reapply the old caps.
            bEnableEdit = false;

            ThisMainWindow.c_setting.c_remove_priority(sModuleName);
            // After the override is removed, any level still reported is used. Otherwise the level
            // falls back to 2, as in the constructor.
            cfos_obj.cfos_setting.priority p = ThisMainWindow.c_setting.c_get_priority_info(sModuleName);
            if (p != null)
            {
                currentPriority.iLevel = p.iLevel;
            }
            else
            {
                currentPriority.iLevel = 2;
            }
            cb_App_Priority.SelectedIndex = currentPriority.iLevel;

            ThisMainWindow.c_setting.c_remove_block_filter_limit(cfos_obj.cfos.cType_PROG, sModuleName);
            ch_App_Block.IsChecked = false;

            ((UC_Application_Speed_Limit_Item)Cv_App_Speed_Limit_tx.Children[0]).tb_App_Speed_Limit.Text = "";
            ((UC_Application_Speed_Limit_Item)Cv_App_Speed_Limit_rx.Children[0]).tb_App_Speed_Limit.Text = "";
            // The engine's caps and the remembered ones are cleared, so a later unblock applies
            // none.
            ThisMainWindow.c_setting.c_remove_class_filter_limit(cfos_obj.cfos.cTX, cfos_obj.cfos.cType_PROG, sModuleName);
            ThisMainWindow.c_setting.c_remove_class_filter_limit(cfos_obj.cfos.cRX, cfos_obj.cfos.cType_PROG, sModuleName);
            currentLimit.iTx = -1;
            currentLimit.iRx = -1;

            bEnableEdit = true;
        }

        private void ch_App_Block_Checked(object sender, RoutedEventArgs e)
        {
            if (bEnableEdit)
            {
                ThisMainWindow.c_setting.c_add_block_filter_limit(cfos_obj.cfos.cType_PROG, sModuleName);
            }
        }

        private void ch_App_Block_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bEnableEdit)
            {
                // Unblocking restores the remembered caps. Any direction at -1 has its cap removed
                // instead. The stored values are -1 or a positive entry times 1000, so the >= 0
                // checks only skip the no-cap case.
                ThisMainWindow.c_setting.c_remove_block_filter_limit(cfos_obj.cfos.cType_PROG, sModuleName);

                if (currentLimit.iTx >= 0)
                {
                    ThisMainWindow.c_setting.c_add_class_filter_limit(cfos_obj.cfos.cTX, cfos_obj.cfos.cType_PROG, sModuleName, currentLimit.iTx);
                }
                else
                {
                    ThisMainWindow.c_setting.c_remove_class_filter_limit(cfos_obj.cfos.cTX, cfos_obj.cfos.cType_PROG, sModuleName);
                }
                if (currentLimit.iRx >= 0)
                {
                    ThisMainWindow.c_setting.c_add_class_filter_limit(cfos_obj.cfos.cRX, cfos_obj.cfos.cType_PROG, sModuleName, currentLimit.iRx);
                }
                else
                {
                    ThisMainWindow.c_setting.c_remove_class_filter_limit(cfos_obj.cfos.cRX, cfos_obj.cfos.cType_PROG, sModuleName);
                }
            }
        }

        private void cb_App_Priority_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bEnableEdit)
            {
                // The selected index is saved as the priority level, together with the type, name
                // and description kept from the priority info read at construction.
                ThisMainWindow.c_setting.c_add_priority(currentPriority.sType, cb_App_Priority.SelectedIndex, currentPriority.sName, currentPriority.sDesc);
            }
        }
    }
}
