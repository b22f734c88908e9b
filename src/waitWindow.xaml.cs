/*
 * Non-modal wait notice: the constructor flag shows or hides the progress bar, and Loaded fills
 * localized texts and positions the window over its owner. Escape closes it, first asking a
 * cnnWindow owner to cancel its background work.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace MonalyzerUI
{
    public partial class waitWindow : Window
    {
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;
        /// <summary>
        /// Second dot-separated part of the owner's text, kept so Escape can tell whether the owner
        /// is a cnnWindow.
        /// </summary>
        string sahip = string.Empty;

        public waitWindow(Boolean progWait = false)
        {
            InitializeComponent();
            if (progWait)
            {
                this.progWait.Visibility = Visibility.Visible;
            }
            else
            {
                this.progWait.Visibility = Visibility.Hidden;
            }
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            // Loaded runs on Show, so any message a caller put in lblwaitMessage beforehand is
            // replaced by msgWait here.
            lblwaitMessage.Text = rm.GetString("msgWait", ci);
            lblESC.Text = rm.GetString("msgESC", ci);

            this.BorderBrush = Brushes.DarkRed;

            int yerlesim = 0;
            string[] arr = Owner.ToString().Split('.');
            sahip = arr[1];
            if (sahip == "MainWindow" || sahip == "setWindow")
            {
                yerlesim = 4;
            }
            else
            {
                yerlesim = 2;
            }

            Top = Owner.Top + Owner.Height / 2 - this.Height / yerlesim;
            Left = Owner.Left + Owner.Width / 2 - this.Width / yerlesim;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (sahip == "cnnWindow")
                {
                    cnnWindow cWin = (cnnWindow)Owner;
                    // CancelAsync only requests cancellation; the worker's own code has to notice
                    // it.
                    cWin.workerWait.CancelAsync();
                }

                this.Close();

            }

        }
    }
}
