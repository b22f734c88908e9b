using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MonalyzerUI
{
    /// <summary>
    /// Helpers the windows share: alerts, status bar texts and colours, which controls are open for
    /// the link's state and the model, and the slider indexes of the serial settings.
    /// </summary>
    public static class Metodlar
    {
        static readonly Parity[] pariteler = { Parity.None, Parity.Even, Parity.Odd };
        static readonly string[] pariteAnahtari = { "pariteNone", "pariteEven", "pariteOdd" };

        public static void AlertGoster(string mesaj, Brush renk, Window sahip)
        {
            alertWindow alert = new alertWindow();
            alert.lblAlertMessage.Text = mesaj;
            alert.BorderBrush = renk;
            alert.Owner = sahip;
            alert.ShowDialog();
        }

        /// <summary>
        /// Writes to the status bar of whichever window is not null. The settings window clears its
        /// own after TimerStatusAyarlar's 5 s; MainWindow starts TimerStatus itself where it wants it.
        /// </summary>
        public static void StatusBarAlert(string mesaj, Brush yazi, Brush zemin, MainWindow mWin, setWindow sWin = null)
        {
            if (mWin != null)
            {
                mWin.lblStatus.Text = mesaj;
                mWin.lblStatus.Foreground = yazi;
                mWin.statusMain.Background = zemin;
            }
            if (sWin != null)
            {
                sWin.lblStatusAyarlar.Text = mesaj;
                sWin.lblStatusAyarlar.Foreground = yazi;
                sWin.statusAyarlar.Background = zemin;
                sWin.TimerStatusAyarlar.Stop();
                sWin.TimerStatusAyarlar.Start();
            }
        }

        public static void StatusBarReset(MainWindow mWin, setWindow sWin)
        {
            if (mWin != null)
            {
                mWin.lblStatus.Text = string.Empty;
                mWin.lblStatus.ClearValue(TextBlock.ForegroundProperty);
                mWin.statusMain.ClearValue(Control.BackgroundProperty);
            }
            if (sWin != null)
            {
                sWin.lblStatusAyarlar.Text = string.Empty;
                sWin.lblStatusAyarlar.ClearValue(TextBlock.ForegroundProperty);
                sWin.statusAyarlar.ClearValue(Control.BackgroundProperty);
            }
        }

        public static void PortGorunum(Brush yazi, Brush zemin, MainWindow mWin)
        {
            mWin.lblPortStatus.Foreground = yazi;
            mWin.statusPort.Background = zemin;
        }

        /// <summary>
        /// (true, false) after the link opens, (false, true) after it closes. The model and link
        /// settings change only while it is closed; device settings wait for a good poll.
        /// </summary>
        public static void BaglantiGorunum(bool acik, bool kapali, MainWindow mWin)
        {
            mWin.CloseConnection.IsEnabled = acik;
            mWin.cntCloseConnection.IsEnabled = acik;
            mWin.OpenConnection.IsEnabled = kapali;
            mWin.cntOpenConnection.IsEnabled = kapali;
            mWin.DeviceModel.IsEnabled = kapali;
            mWin.CnnSettings.IsEnabled = kapali;
            mWin.DeviceSettings.IsEnabled = false;
        }

        /// <summary>
        /// (true, false) while polling runs, (false, true) when it is stopped with a link, (false,
        /// false) with no link.
        /// </summary>
        public static void SorguGorunum(bool calisiyor, bool baslatilabilir, MainWindow mWin)
        {
            mWin.cntSorguStop.IsEnabled = calisiyor;
            mWin.sorguWin.btnStop.IsEnabled = calisiyor;
            mWin.cntSorguStart.IsEnabled = baslatilabilir;
            mWin.sorguWin.btnStart.IsEnabled = baslatilabilir;
        }

        /// <summary>
        /// Shows or hides the settings tabs a model has; the basic and counter tabs always show.
        /// </summary>
        public static void TabGizle(bool dio, bool alarm, bool ekran, setWindow sWin)
        {
            sWin.tabDIOSettings.Visibility = dio ? Visibility.Visible : Visibility.Collapsed;
            sWin.tabAlarmSettings.Visibility = alarm ? Visibility.Visible : Visibility.Collapsed;
            sWin.tabScreenSettings.Visibility = ekran ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// tekFazDisi goes to the lists the single-phase models leave empty, digerleri to the lists
        /// every model fills.
        /// </summary>
        public static void ListeGizle(Visibility tekFazDisi, Visibility digerleri, MainWindow mWin, setWindow sWin)
        {
            foreach (ListView lv in new[] { mWin.lvAnlikDegerler2, mWin.lvAnlikDegerler3, mWin.lvHarmonik3, mWin.lvMaksDegerler2,
                mWin.lvMaksDegerler3, mWin.lvMinDegerler2, mWin.lvMinDegerler3, mWin.lvDemandlar2, mWin.lvDemandlar3,
                mWin.lvCounterSettings2, mWin.lvCounterSettings3, sWin.lvCounterSettings2, sWin.lvCounterSettings3, sWin.lvAlarmSettings3 })
            {
                lv.Visibility = tekFazDisi;
            }
            foreach (ListView lv in new[] { mWin.lvAnlikDegerler1, mWin.lvHarmonik1, mWin.lvHarmonik2, mWin.lvMaksDegerler1,
                mWin.lvMinDegerler1, mWin.lvDemandlar1, mWin.lvStatusFlags1, mWin.lvStatusFlags2, mWin.lvCounterSettings1,
                sWin.lvBasicSettings, sWin.lvDIOSettings, sWin.lvCounterSettings1, sWin.lvAlarmSettings1, sWin.lvAlarmSettings2, sWin.lvScreenSettings })
            {
                lv.Visibility = digerleri;
            }
        }

        public static string PariteDil(int indeks, CultureInfo ci, ResourceManager rm)
        {
            return rm.GetString(pariteAnahtari[indeks], ci);
        }

        /// <summary>
        /// The parity slider's index: 0 none, 1 even, 2 odd.
        /// </summary>
        public static Parity indeksToParite(int indeks)
        {
            return pariteler[indeks];
        }

        public static int pariteToIndeks(Parity parite)
        {
            return Array.IndexOf(pariteler, parite);
        }

        /// <summary>
        /// The baud rate slider's index 0..6 is the order of Data.baudRateListe; an unknown rate
        /// gives -1.
        /// </summary>
        public static int baudRateToIndeks(int baudRate)
        {
            return Array.IndexOf(Enum.GetValues(typeof(Data.baudRateListe)).Cast<int>().ToArray(), baudRate);
        }

        public static int indeksToBaudRate(int indeks)
        {
            return Enum.GetValues(typeof(Data.baudRateListe)).Cast<int>().ElementAt(indeks);
        }

        /// <summary>
        /// The place of a model code in deviceWindow's lstModel, which lists Data.modelNo in its
        /// order; -1 for an unknown code.
        /// </summary>
        public static int modelSiraGetir(string model)
        {
            return Array.IndexOf(typeof(Data.modelNo).GetFields().Select(f => (string)f.GetValue(null)).ToArray(), model);
        }
    }
}
