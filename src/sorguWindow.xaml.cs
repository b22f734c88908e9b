using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace MonalyzerUI
{
    /// <summary>
    /// Polling: the scan rate and Start / Stop. MainWindow creates it once, relabels it in
    /// DilDegistir and shows it again, so closing only hides it.
    /// </summary>
    public partial class sorguWindow : Window
    {
        public sorguWindow()
        {
            InitializeComponent();
            Data.sorguSettings.sorguStep = slScanRate.Value * 1000;
        }

        private void slScanRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Data.sorguSettings.sorguStep = e.NewValue * 1000;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Owner).SorguBaslat();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Owner).SorguDurdur();
        }

        private void btnExitSorgu_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
