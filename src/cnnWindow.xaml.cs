using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace MonalyzerUI
{
    public partial class cnnWindow : System.Windows.Window
    {
        Assembly asm = Assembly.Load("MonalyzerUI");
        CultureInfo ci;
        ResourceManager rm;
        public cnnWindow()
        {
            InitializeComponent();
            ci = Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            // The bindings in this dialog resolve against Data.lst.
            DataContext = Data.lst;
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Writes the current port settings together with the stored model, then refreshes the
            // port text in the owner.
            RWDosya.Save(Data.portSettings.port, Data.portSettings.baudRate, Data.portSettings.parite, Data.portSettings.slaveID, Data.portSettings.deviceModel);
            Metodlar.StatusBarAlert(rm.GetString("msgChange", ci), Brushes.DarkGreen, Brushes.LightGreen, this.Owner, null);
            ((MainWindow)this.Owner).PortDurumuGoster();
            this.Close();
        }
        /// <summary>
        /// A failure on any single field resets all four fields and forces serial mode, including
        /// the values already read. For example, an unreadable BaudRate gives port "", 9600 baud,
        /// parity index 0 and slave 1.
        /// </summary>
        public static void DosyaOku()
        {
            try
            {
                Data.portSettings.port = RWDosya.Load_cnn("Port");
                Data.portSettings.baudRate = Convert.ToInt32(RWDosya.Load_cnn("BaudRate"));
                Data.portSettings.parite = Convert.ToInt32(RWDosya.Load_cnn("Parite"));
                Data.portSettings.slaveID = Convert.ToInt32(RWDosya.Load_cnn("SlaveID"));
            }
            catch (Exception ex)
            {
                Data.portSettings.port = "";
                Data.portSettings.baudRate = 9600;
                Data.portSettings.parite = 0;
                Data.portSettings.slaveID = 1;
                Data.tcpSettings.cnnTCP = false;
                MessageBox.Show(ex.Message);
            }
        }
    }
}
