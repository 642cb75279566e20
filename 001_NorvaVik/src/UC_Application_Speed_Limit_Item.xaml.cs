/*
 * Edits the speed limit for one application in a list. The constructor shows the given value
 * divided by 1000 and adds the caller's handler. The text box takes only single digits. When the
 * control loses focus, the text is parsed and the handler is raised with the number as sender, or
 * -1 when the text is not a number.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorvaVik
{
    /// <summary>
    /// UC_Application_Speed_Limit_Item.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Application_Speed_Limit_Item : UserControl
    {
        /// <summary>
        /// The constructor is the only place this event gets a subscriber. The value travels as the
        /// sender argument, boxed as a long, not as this control.
        /// </summary>
        event EventHandler Send_App_Speed_Limit_Item_Click_Handler;
        protected bool bMouseEnter, bGetFocused = false;

        public UC_Application_Speed_Limit_Item(EventHandler _Speed_Limit_Handler, long _iValue)
        {
            InitializeComponent();
            // A negative _iValue leaves the text box at its XAML default. Integer division
            // truncates, so 2500 shows as "2".
            if (_iValue >= 0)
            {
                tb_App_Speed_Limit.Text = (_iValue / 1000).ToString();
            }
            Send_App_Speed_Limit_Item_Click_Handler += _Speed_Limit_Handler;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            bMouseEnter = true;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            bMouseEnter = false;
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            bGetFocused = true;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            bGetFocused = false;
            // Text that is no number, such as an empty box, one too long or one with spaces,
            // counts as no limit.
            long iValue;
            if (long.TryParse(tb_App_Speed_Limit.Text, out iValue))
            {
                // The typed number goes out unchanged, in the units the box shows.
                Send_App_Speed_Limit_Item_Click_Handler(iValue, e);
            }
            else
            {
                Send_App_Speed_Limit_Item_Click_Handler(-1, e);
            }
        }

        private void tb_App_Speed_Limit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text != "")
            {
                // Rejects any composition longer than one character and any character outside '0'
                // to '9'. The Length test comes first, so char.Parse only ever sees a single
                // character.
                if (e.Text.Length > 1 || 
                    char.Parse(e.Text) < '0' || 
                    char.Parse(e.Text) > '9')
                {
                    e.Handled = true;
                    // Enter arrives as "\r" and moves focus to the previous element, which raises
                    // LostFocus and so commits the value.
                    if (e.Text == "\r")
                    {
                        (sender as TextBox).MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                    else
                    {
                        // Any other rejected character is also removed from the text already in
                        // the box.
                        tb_App_Speed_Limit.Text = tb_App_Speed_Limit.Text.Replace(e.Text, "");
                    }
                }
            }
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // disable text pasting
            if (e.Command == ApplicationCommands.Paste)
            {
                // Marking Paste as handled stops the command, so pasted text cannot get past the
                // digit filter.
                e.Handled = true;
            }
        }
    }
}
