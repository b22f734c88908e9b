/*
 * Modal yes/no confirmation: the caller sets lblOnayMessage, shows the window with ShowDialog and
 * then reads Onaylandi, which OK sets true and Cancel or Escape set false.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace MonalyzerUI
{
    public partial class onayWindow : Window
    {
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;
        /// <summary>
        /// Stays false if the window is closed any other way, since a bool field starts false.
        /// </summary>
        public bool Onaylandi;
        
        public onayWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            lblOnayTitle.Content = rm.GetString("lblAlertTitle", ci);
            btnOK.Content = rm.GetString("btnOK", ci);
            btnCancel.Content = rm.GetString("btnCancel", ci);


            int yerlesim = 0;
            // Needs Owner set before showing; the second dot-separated part of the owner's text
            // picks the divisor, e.g. "MonalyzerUI.MainWindow" gives "MainWindow".
            string[] arr = Owner.ToString().Split('.');
            if(arr[1] == "MainWindow" || arr[1] == "setWindow")
            {
                yerlesim = 4;
            }
            else
            {
                yerlesim = 2;
            }
            // Divisor 2 centers the window over its owner; divisor 4 subtracts only a quarter of
            // its size, e.g. owner Left 0, Width 800, own Width 200 gives 300 with 2 and 350 with
            // 4.
            Top = Owner.Top + Owner.Height / 2 - this.Height / yerlesim;
            Left = Owner.Left + Owner.Width / 2 - this.Width / yerlesim;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Onaylandi = true;
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Onaylandi = false;
                this.Close();
            }
                
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Onaylandi = false;
            this.Close();
        }
    }
}
