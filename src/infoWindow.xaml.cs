/*
 * Fills an info window owned by MainWindow: localized captions, a position over the owner, then,
 * if rwd.ReadDefaultSettings succeeds, the first float and second int register values. The main
 * status bar is reset afterwards whether or not the read succeeded.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Reflection;
using System.Resources;


namespace MonalyzerUI
{
    public partial class infoWindow : Window
    {
        MainWindow mWin;
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;
        public infoWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mWin = (MainWindow)Owner;

            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            lblDeviceInfo.Content = rm.GetString("lblDeviceInfo", ci);
            btnExit.Content = rm.GetString("btnExit", ci);
            lblDeviceFirmwareVersion.Content = rm.GetString("lblDeviceFirmwareVersion", ci);
            lblDeviceModel.Content = rm.GetString("lblDeviceModel", ci);

            // Subtracts a quarter of this window's size, not half, e.g. owner Top 100, Height 600,
            // own Height 200 gives 100 + 300 - 50 = 350.
            Top = Owner.Top + Owner.Height / 2 - this.Height / 4;
            Left = Owner.Left + Owner.Width / 2 - this.Width / 4;

            if (mWin.rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.INFO_ADRESI, 4))
            {
                // Changed on the thread's shared culture object so the formats below print a dot;
                // only tr-TR gets the comma back.
                ci.NumberFormat.NumberDecimalSeparator = ".";
                float DFV = mWin.rwd.floatRegs.ElementAt(0).Value;
                lblDFV.Content = String.Format(ci, "{0:0.0##}", DFV);

                float DM = mWin.rwd.intRegs.ElementAt(1).Value;
                // The "#" format prints a zero value as an empty string.
                lblDM.Content = String.Format(ci, "{0:#}", DM);

                if (ci.Name == "tr-TR")
                {
                    ci.NumberFormat.NumberDecimalSeparator = ",";
                }
            }

            Metodlar.StatusBarReset(mWin, null);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
