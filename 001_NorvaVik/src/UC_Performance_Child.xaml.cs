/*
 * One row in a stacked list, placed by a top margin of index times row height (row 3 at height 40
 * sits at 120). A click on its radio button or a left-button release on its canvas both call the
 * handler given at construction, with the row index as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorvaVik
{
    /// <summary>
    /// UC_Performance_Child.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Performance_Child : UserControl
    {
        int index = -1;
        event EventHandler Send_bt_Per_App_Item_Click_Handler;

        public UC_Performance_Child(int _index, double _dHeight, EventHandler _Per_App_Handler, string _GroupName = "")
        {
            InitializeComponent();
            index = _index;
            Send_bt_Per_App_Item_Click_Handler += _Per_App_Handler;
            this.Margin = new Thickness(0, index * _dHeight, 0, 0);
            bt_Per_App_Item.GroupName = _GroupName;
        }

        private void Cv_Per_Child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bt_Per_App_Item.IsChecked = true;
            Send_bt_Per_App_Item_Click_Handler(index, e);
        }

        private void bt_Per_App_Item_Click(object sender, RoutedEventArgs e)
        {
            Send_bt_Per_App_Item_Click_Handler(index, e);
        }
    }
}
