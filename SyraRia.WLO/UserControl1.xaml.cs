/*
 * Hosts a user control that marks Alt+Space as handled, keeping that key combination from reaching
 * the window's system menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyraRia.WLO
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
            // Unlike the dialog window, this control attaches the handler once in the constructor
            // and never detaches it.
            this.KeyDown += new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        private void window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey.ToString().Equals("Space"))
            {
                e.Handled = true;
            }
        }
    }
}
