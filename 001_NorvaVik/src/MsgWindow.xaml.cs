/*
 * Shows the application's title and version in a WPF window, whose close button clears a flag and
 * hides the window so it can be shown again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Management;
using System.Net.Sockets;


namespace NorvaVik
{
    /// <summary>
    /// MsgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MsgWindow : Window
    {
      /// <summary>
      /// Cleared when the close button hides the window.
      /// </summary>
      public bool bMsg = false;     

      public MsgWindow()
        {
            InitializeComponent();
            tk_Information.Text = App.sAppTitleName + " " + App.sAppVersion;
        } //MsgWindow;

   
        private void bt_InfoClose_Click(object sender, RoutedEventArgs e)
        {
            bMsg = false;
            // Hiding keeps this instance reusable, whereas Close would make a later Show throw.
            this.Hide();
        }  //bt_InfoClose_Click;

     
    } //class;
} //namespace;
