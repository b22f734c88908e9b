/*
 * Runs the connection settings dialog, where the user picks a serial (RTU) or TCP link, edits its
 * values and saves them to application settings, or starts a background search for a serial
 * device's baud rate, parity and slave ID. Values sit in three layers: the persisted Properties
 * settings, the static working copy in Data that DosyaOku fills, and the controls, which ResetData
 * fills and FillData reads back before DosyaYaz persists the active group. Most edit handlers ask
 * ChangeCheck whether the controls differ from the working copy, and enable Save and Cancel only
 * then. Window_Loaded must run first, because it finds the main window and wires every handler;
 * FillData and the auto search both need that main window.
 */
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Collections;

namespace MonalyzerUI {
    /// <summary>
    /// cnnWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class cnnWindow : Window {
        /// <summary>
        /// The main window, found in Window_Loaded; FillData refreshes its port display, and the
        /// auto search uses its uiDispatcher and rwd members.
        /// </summary>
        private MainWindow mWin;
        /// <summary>
        /// The assembly that holds the localized string resources read through rm.
        /// </summary>
        Assembly asm = Assembly.Load("MonalyzerUI");
        System.Globalization.CultureInfo ci;
        System.Resources.ResourceManager rm;
        /// <summary>
        /// The progress window shown while the auto search runs; it is created anew on each search.
        /// </summary>
        waitWindow w;
        /// <summary>
        /// Null until the first auto search starts; while it is busy, dragging the window and
        /// starting another search are blocked.
        /// </summary>
        public BackgroundWorker workerWait;

        public cnnWindow() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The dialog is opened either by the main window itself or by a window that the main
            // window owns, so in the second case the main window is the owner's owner.
            if (this.Owner.ToString() == "MonalyzerUI.MainWindow") { mWin = (MainWindow)this.Owner; }
            else { mWin = (MainWindow)this.Owner.Owner; }

            ci = Thread.CurrentThread.CurrentUICulture;

            // The resource base name is built from the UI culture's two-letter code, so a Turkish
            // UI ("tr") reads "MonalyzerUI.lang.tr".
            rm = new System.Resources.ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);

            this.lblCnnSettings.Content = rm.GetString("lblCnnSettings", ci);
            this.btnRefresh.Content = rm.GetString("btnRefresh", ci);
            this.btnSave.Content = rm.GetString("btnSave", ci);
            this.btnCancel.Content = rm.GetString("btnCancel", ci);
            this.btnExit.Content = rm.GetString("btnExit", ci);
            this.lblBaudRate.Content = rm.GetString("lblBaudRate", ci);
            this.lblParite.Content = rm.GetString("lblParite", ci);
            this.lblKoleID.Content = rm.GetString("lblSlaveID", ci);
            this.btnOtomatik.Content = rm.GetString("btnOtomatik", ci);
            this.cnnRTU.Content = rm.GetString("cnnRTU", ci);
            this.lblKoleID_tcp.Content = rm.GetString("lblSlaveID", ci);
            this.lblAdresIP.Content = rm.GetString("lblAdresIP", ci);
            this.lblCnnTimeout.Content = rm.GetString("lblCnnTimeout", ci);
            this.lblCnnTimeoutUnit.Content = rm.GetString("lblCnnTimeoutUnit", ci);
            this.lblResTimeout.Content = rm.GetString("lblResTimeout", ci);
            this.lblResTimeoutUnit.Content = rm.GetString("lblResTimeoutUnit", ci);


            float sol = 0;
            // Splitting the owner's type string on dots gives the class name as the second part,
            // so "MonalyzerUI.MainWindow" yields "MainWindow".
            string[] temp = this.Owner.ToString().Split('.');
            if (temp[1] == "MainWindow") { sol = 2.75f; }
            else { sol = 1.9f; }
            // Centers the dialog on its owner, using the divisor chosen above. With an owner Top
            // of 100 and Height of 600, a dialog Height of 275 and sol of 2.75, Top = 100 + 300 −
            // 100 = 300.
            Top = Owner.Top + Owner.Height / 2 - this.Height / sol;
            Left = Owner.Left + Owner.Width / 2 - this.Width / sol;

            // The same handlers serve several controls; they tell the controls apart by sender,
            // and txtFokuslandi also uses the sender's Name. txtFokuslandi runs on both GotFocus
            // and LostFocus.
            cnnRTU.Checked += radioChecked;
            cnnTCP.Checked += radioChecked;
            numKoleID.ValueChanged += numKoleID_ValueChanged;
            numKoleID_tcp.ValueChanged += numKoleID_ValueChanged;
            txtIPAddress1.TextChanged += txtDegisti;
            txtIPAddress2.TextChanged += txtDegisti;
            txtIPAddress3.TextChanged += txtDegisti;
            txtIPAddress4.TextChanged += txtDegisti;
            txtPort.TextChanged += txtDegisti;
            txtCnnTimeout.TextChanged += txtDegisti;
            txtResTimeout.TextChanged += txtDegisti;
            txtIPAddress1.KeyUp += txtTusBasildi;
            txtIPAddress2.KeyUp += txtTusBasildi;
            txtIPAddress3.KeyUp += txtTusBasildi;
            txtIPAddress4.KeyUp += txtTusBasildi;
            txtPort.KeyUp += txtTusBasildi;
            txtCnnTimeout.KeyUp += txtTusBasildi;
            txtResTimeout.KeyUp += txtTusBasildi;
            txtIPAddress1.GotFocus += txtFokuslandi;
            txtIPAddress2.GotFocus += txtFokuslandi;
            txtIPAddress3.GotFocus += txtFokuslandi;
            txtIPAddress4.GotFocus += txtFokuslandi;
            txtPort.GotFocus += txtFokuslandi;
            txtCnnTimeout.GotFocus += txtFokuslandi;
            txtResTimeout.GotFocus += txtFokuslandi;
            txtIPAddress1.LostFocus += txtFokuslandi;
            txtIPAddress2.LostFocus += txtFokuslandi;
            txtIPAddress3.LostFocus += txtFokuslandi;
            txtIPAddress4.LostFocus += txtFokuslandi;
            txtPort.LostFocus += txtFokuslandi;
            txtCnnTimeout.LostFocus += txtFokuslandi;
            txtResTimeout.LostFocus += txtFokuslandi;
            lstPorts.SelectionChanged += Liste_Degisti;
            SlBaudRate.ValueChanged += Slider_Degisti;
            this.numKoleID.ValueChanged += new RoutedEventHandler(numKoleID_ValueChanged);
            SlParite.ValueChanged += Slider_Degisti;
            // DosyaOku has to run before PortStatus and ResetData, because both of them read the
            // Data working copy that it fills.
            DosyaOku();
            PortStatus();

            ResetData();

            // This call comes after PortStatus, which turns on the RTU sliders whatever the link
            // type is, so the saved link type decides the final enabled state.
            if (Properties.tcpSettings.Default.cnnTCP) {
                AktifPasifYap(true);
            } else {
                AktifPasifYap(false);
            }
        }

        private void lblPortSettings_MouseDown(object sender, MouseButtonEventArgs e) {
            if (workerWait != null && workerWait.IsBusy) { return; }
            if (e.LeftButton == MouseButtonState.Pressed) { this.DragMove(); }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // As btnExit_Click does, the saved link type is put back before closing.
            if (e.Key == Key.Escape) { ResetData(); this.Close(); }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e) {
            PortStatus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e) {
            // The controls are copied into Data first and then persisted. After that the controls
            // match the working copy, so Save and Cancel are turned off.
            FillData();
            DosyaYaz();
            this.btnSave.IsEnabled = false;
            this.btnCancel.IsEnabled = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Restores the controls from the saved values, then re-enables the control group for
            // the saved link type, because ResetData alone doesn't change which group is enabled.
            ResetData();
            if (Properties.tcpSettings.Default.cnnTCP) {
                AktifPasifYap(true);
            } else {
                AktifPasifYap(false);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e) {
            // Setting the radio back to the saved link type raises radioChecked, which writes that
            // type back into Data.tcpSettings.cnnTCP, so an unsaved link choice isn't left in the
            // working copy.
            ResetData();
            this.Close();
        }

        private void btnOtomatik_Click(object sender, RoutedEventArgs e) {
            this.btnOtomatik.IsEnabled = false;
            // Cleared first, so a search that finds nothing doesn't apply an earlier search's match.
            tempBaudRate = 0; tempSlaveID = 0;
            w = new waitWindow(false);
            w.Owner = this;
            // The bar's value is the number of probes tried so far, and there are at most 7 baud
            // rates × 3 parities × 247 slave IDs = 5187 probes.
            w.progWait.Maximum = 5208;
            w.progWait.Value = 0;
            w.progWait.Visibility = Visibility.Visible;
            w.lblESC.Visibility = Visibility.Visible;
            w.BorderBrush = Brushes.DarkRed;
            w.Show();
            this.workerWait = new BackgroundWorker();
            this.workerWait.WorkerSupportsCancellation = true;
            this.workerWait.WorkerReportsProgress = true;
            this.workerWait.DoWork += new DoWorkEventHandler(workerWait_DoWork);
            this.workerWait.ProgressChanged += new ProgressChangedEventHandler(workerWait_ProgressChanged);
            this.workerWait.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerWait_RunWorkerCompleted);
            if (!this.workerWait.IsBusy) {
                workerWait.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Fills the controls from the saved values. The link type, IP parts, port and timeouts
        /// come from Properties; the TCP slave ID and all serial values come from Data. Setting the
        /// controls raises their change handlers, which can turn Save and Cancel on, so the last
        /// step turns them off again.
        /// </summary>
        public void ResetData() {
            if (Properties.tcpSettings.Default.cnnTCP) {
                this.cnnTCP.IsChecked = true;
            } else {
                this.cnnRTU.IsChecked = true;
            }
            this.numKoleID_tcp.Value = Data.tcpSettings.slaveID_tcp;
            // The stored IP has to split into at least four dot-separated parts, or the indexing
            // throws.
            this.txtIPAddress1.Text = parcala(Properties.tcpSettings.Default.ipAdresi)[0];
            this.txtIPAddress2.Text = parcala(Properties.tcpSettings.Default.ipAdresi)[1];
            this.txtIPAddress3.Text = parcala(Properties.tcpSettings.Default.ipAdresi)[2];
            this.txtIPAddress4.Text = parcala(Properties.tcpSettings.Default.ipAdresi)[3];
            this.txtPort.Text = Properties.tcpSettings.Default.port_tcp.ToString();
            this.txtCnnTimeout.Text = Properties.tcpSettings.Default.cnnTimeout.ToString();
            this.txtResTimeout.Text = Properties.tcpSettings.Default.resTimeout.ToString();

            if (!String.IsNullOrEmpty(Data.portSettings.port)) { this.lstPorts.SelectedItem = Data.portSettings.port; } else { this.lstPorts.SelectedItem = null; }
            this.SlBaudRate.Value = Metodlar.baudRateToIndeks(Data.portSettings.baudRate);
            this.SlParite.Value = Data.portSettings.parite;
            this.numKoleID.Value = Data.portSettings.slaveID;
            this.btnSave.IsEnabled = false;
            this.btnCancel.IsEnabled = false;
        }

        /// <summary>
        /// Copies the controls into Data, but only for the link type the radio currently selects;
        /// the other group's values are left alone. In RTU mode with no port selected, nothing is
        /// copied.
        /// </summary>
        private void FillData() {
            if (Data.tcpSettings.cnnTCP) {
                Data.tcpSettings.slaveID_tcp = (byte)this.numKoleID_tcp.Value;
                Data.tcpSettings.ipAdresi = txtIPAddress1.Text + "." + txtIPAddress2.Text + "." + txtIPAddress3.Text + "." + txtIPAddress4.Text;
                // Convert.ToUInt16 throws on empty or out-of-range text, such as a box that
                // txtTusBasildi has just cleared and that hasn't lost focus yet.
                Data.tcpSettings.port_tcp = Convert.ToUInt16(this.txtPort.Text);
                Data.tcpSettings.cnnTimeout = Convert.ToUInt16(this.txtCnnTimeout.Text);
                Data.tcpSettings.resTimeout = Convert.ToUInt16(this.txtResTimeout.Text);
            } else {
                if (lstPorts.SelectedItem != null) {
                    Data.portSettings.port = lstPorts.SelectedItem.ToString();
                    Data.portSettings.baudRate = Metodlar.indeksToBaudRate((int)this.SlBaudRate.Value);
                    Data.portSettings.parite = (int)this.SlParite.Value;
                    Data.portSettings.slaveID = (byte)this.numKoleID.Value;
                }
            }
            if (mWin != null) {
                mWin.PortDurumuGoster();
            }
        }

        /// <summary>
        /// Loads both the TCP and the serial group from the persisted settings into the static
        /// working copy. Because it is static, it needs no window instance.
        /// </summary>
        public static void DosyaOku() {
            Data.tcpSettings.cnnTCP = Properties.tcpSettings.Default.cnnTCP;
            Data.tcpSettings.slaveID_tcp = Properties.tcpSettings.Default.slaveID_tcp;
            Data.tcpSettings.ipAdresi = Properties.tcpSettings.Default.ipAdresi;
            Data.tcpSettings.port_tcp = Properties.tcpSettings.Default.port_tcp;
            Data.tcpSettings.cnnTimeout = Properties.tcpSettings.Default.cnnTimeout;
            Data.tcpSettings.resTimeout = Properties.tcpSettings.Default.resTimeout;
            Data.portSettings.port = Properties.portSettings.Default.port;
            Data.portSettings.baudRate = Properties.portSettings.Default.baudRate;
            Data.portSettings.parite = Properties.portSettings.Default.parite;
            Data.portSettings.slaveID = Properties.portSettings.Default.slaveID;
        }

        /// <summary>
        /// Persists only the group for the selected link type, so the inactive group's saved values
        /// stay unchanged. The link type flag itself is written and saved every time.
        /// </summary>
        public static void DosyaYaz() {
            if (Data.tcpSettings.cnnTCP) {
                Properties.tcpSettings.Default.slaveID_tcp = Data.tcpSettings.slaveID_tcp;
                Properties.tcpSettings.Default.ipAdresi = Data.tcpSettings.ipAdresi;
                Properties.tcpSettings.Default.port_tcp = Data.tcpSettings.port_tcp;
                Properties.tcpSettings.Default.cnnTimeout = Data.tcpSettings.cnnTimeout;
                Properties.tcpSettings.Default.resTimeout = Data.tcpSettings.resTimeout;
                Properties.tcpSettings.Default.Save();
            } else {
                Properties.portSettings.Default.port = Data.portSettings.port;
                Properties.portSettings.Default.baudRate = Data.portSettings.baudRate;
                Properties.portSettings.Default.parite = Data.portSettings.parite;
                Properties.portSettings.Default.slaveID = Data.portSettings.slaveID;
                Properties.portSettings.Default.Save();
            }
            Properties.tcpSettings.Default.cnnTCP = Data.tcpSettings.cnnTCP;
            Properties.tcpSettings.Default.Save();

        }

        /// <summary>
        /// Lists the serial ports and reselects the working copy's port. If the system reports no
        /// ports, the list is emptied and the sliders are turned off. Returns whether any port was
        /// found.
        /// </summary>
        private bool PortStatus() {
            lstPorts.ItemsSource = System.IO.Ports.SerialPort.GetPortNames();
            lstPorts.Items.Refresh();
            if (lstPorts.Items.Count > 0) {
                if (Data.portSettings.port != null) { lstPorts.SelectedItem = Data.portSettings.port; }
                else { lstPorts.SelectedIndex = -1; }
                SlBaudRate.IsEnabled = true;
                SlParite.IsEnabled = true;
                return true;
            } else {
                lstPorts.ItemsSource = null;
                SlBaudRate.IsEnabled = false;
                SlParite.IsEnabled = false;
                return false;
            }
        }

        /// <summary>
        /// Before the last line runs, Data.tcpSettings.cnnTCP still holds the previous radio
        /// choice, so Save and Cancel turn on when the choice changed. In RTU mode they are touched
        /// only if a port is selected.
        /// </summary>
        private void radioChecked(Object sender, RoutedEventArgs e) {
            if (cnnTCP.IsChecked == true) {
                if (Data.tcpSettings.cnnTCP) {
                    AktifPasifYap(true);
                    DuzenleIptalYap(false);
                } else {
                    AktifPasifYap(true);
                    DuzenleIptalYap(true);
                }

            } else {
                if (Data.tcpSettings.cnnTCP) {
                    AktifPasifYap(false);
                    if (lstPorts.SelectedItem != null) { DuzenleIptalYap(true); }
                } else {
                    AktifPasifYap(false);
                    if (lstPorts.SelectedItem != null) { DuzenleIptalYap(false); }
                }

            }
            // The working copy follows the radio at once. ChangeCheck compares it with the
            // persisted flag, and FillData and DosyaYaz use it to choose which group to write.
            Data.tcpSettings.cnnTCP = (bool)cnnTCP.IsChecked;
        }

        /// <summary>
        /// Arayüzdeki değerlerin kaydedilmiş data'dan farklı olup olmadığını denetler.
        /// </summary>
        private bool ChangeCheck() {

            //radio
            if (Data.tcpSettings.cnnTCP != Properties.tcpSettings.Default.cnnTCP) { return true; }

            //TCP tab
            if (Data.tcpSettings.cnnTCP) {
                //Slave ID tcp
                if (this.numKoleID_tcp.Value != Data.tcpSettings.slaveID_tcp) { return true; }

                //ip 1
                if (this.txtIPAddress1.Text != parcala(Data.tcpSettings.ipAdresi)[0]) { return true; }


                //ip 2
                if (this.txtIPAddress2.Text != parcala(Data.tcpSettings.ipAdresi)[1]) { return true; }


                //ip 3
                if (this.txtIPAddress3.Text != parcala(Data.tcpSettings.ipAdresi)[2]) { return true; }


                //ip 4
                if (this.txtIPAddress4.Text != parcala(Data.tcpSettings.ipAdresi)[3]) { return true; }


                //port
                if (this.txtPort.Text != Data.tcpSettings.port_tcp.ToString()) { return true; }

                //cnn Timeout
                if (this.txtCnnTimeout.Text != Data.tcpSettings.cnnTimeout.ToString()) { return true; }

                //res Timeout
                if (this.txtResTimeout.Text != Data.tcpSettings.resTimeout.ToString()) { return true; }

                //RTU tab
            } else {
                if (lstPorts.SelectedItem != null) {
                    //comPort
                    if (this.lstPorts.SelectedItem.ToString() != Data.portSettings.port) { return true; }

                    //baudrate
                    if (this.SlBaudRate.Value != Metodlar.baudRateToIndeks(Data.portSettings.baudRate)) { return true; }

                    //parity
                    if (this.SlParite.Value != Data.portSettings.parite) { return true; }

                    //Slave ID cnnRtu
                    if (this.numKoleID.Value != Data.portSettings.slaveID) { return true; }
                }
            }
            // Reached when nothing differs, and also in RTU mode when no port is selected, so an
            // empty port list never enables Save.
            return false;
        }

        /// <summary>
        /// Each slider move re-runs the full comparison, so moving a slider back to its saved
        /// position turns Save and Cancel off again.
        /// </summary>
        public void Slider_Degisti(Object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (ChangeCheck()) {
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = true;
            } else {
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
            }

        }

        public void Liste_Degisti(Object sender, SelectionChangedEventArgs e) {
            if (ChangeCheck()) {
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = true;
            } else {
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
            }

            // The auto search needs a selected port to probe, and only one search runs at a time.
            if (this.lstPorts.SelectedItems.Count > 0 && !(workerWait != null && workerWait.IsBusy)) {
                this.btnOtomatik.IsEnabled = true;
            } else {
                this.btnOtomatik.IsEnabled = false;
            }

        }

        /// <summary>
        /// Handles both slave ID boxes. Only the RTU box is clamped to its own MinValue and
        /// MaxValue; writing the clamped value raises this handler again.
        /// </summary>
        public void numKoleID_ValueChanged(Object sender, RoutedEventArgs e) {
            if (ChangeCheck()) {
                DuzenleIptalYap(true);
            } else {
                DuzenleIptalYap(false);
            }

            if (ChangeCheck()) {
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = true;
            } else {
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
            }

            if (numKoleID.Value < numKoleID.MinValue) {
                numKoleID.Value = numKoleID.MinValue;
            }
            if (numKoleID.Value > numKoleID.MaxValue) {
                numKoleID.Value = numKoleID.MaxValue;
            }
        }

        /// <summary>
        /// Runs for every text change, including the rewrites done by txtTusBasildi and
        /// txtFokuslandi, and then puts the caret at the end of the text so typing continues after
        /// a rewrite.
        /// </summary>
        private void txtDegisti(Object sender, TextChangedEventArgs e) {
            TextBox txt = (TextBox)sender;


            if (this.ChangeCheck()) {
                DuzenleIptalYap(true);
            } else {
                DuzenleIptalYap(false);
            }
            txt.Select(txt.Text.Length, 1);
        }

        /// <summary>
        /// Keeps only the first run of digits, as a number: "12a3" becomes "12", "007" becomes "7",
        /// and text with no digits is cleared.
        /// </summary>
        private void txtTusBasildi(object sender, KeyEventArgs e) {
            TextBox textbox = sender as TextBox;
            Regex regex = new Regex("[0-9]+");
            Match match = regex.Match(textbox.Text);
            if (String.IsNullOrEmpty(match.Value)) {
                textbox.Text = "";
                return;
            }
            int i = Convert.ToInt32(match.Value);
            textbox.Text = i.ToString();

        }

        /// <summary>
        /// Selects the whole text, then clamps the value to the field's range: IP parts 0–255, port
        /// 1–65535, both timeouts 300–30000. Non-numeric text becomes the range minimum, so "abc"
        /// in the port box becomes "1" and "300000" in a timeout box becomes "30000".
        /// </summary>
        private void txtFokuslandi(Object sender, RoutedEventArgs e) {
            TextBox txt = (TextBox)sender;
            txt.SelectAll();
            int i;
            bool numberCheck = int.TryParse(txt.Text, out i);
            switch (txt.Name) {
                case "txtIPAddress1":
                case "txtIPAddress2":
                case "txtIPAddress3":
                case "txtIPAddress4":
                    if (numberCheck) {
                        if (Convert.ToInt32(txt.Text) < 0 || String.IsNullOrEmpty(txt.Text)) { txt.Text = "0"; return; }
                        if (Convert.ToInt32(txt.Text) > 255) { txt.Text = "255"; return; }
                    } else { txt.Text = "0"; }
                    break;
                case "txtPort":
                    if (numberCheck) {
                        if (Convert.ToInt32(txt.Text) < 1) { txt.Text = "1"; return; }
                        if (Convert.ToInt32(txt.Text) > 65535) { txt.Text = "65535"; return; }
                    } else { txt.Text = "1"; }
                    break;
                case "txtCnnTimeout":
                    if (numberCheck) {
                        if (Convert.ToInt32(txt.Text) < 300) { txt.Text = "300"; return; }
                        if (Convert.ToInt32(txt.Text) > 30000) { txt.Text = "30000"; return; }
                    } else { txt.Text = "300"; }
                    break;
                case "txtResTimeout":
                    if (numberCheck) {
                        if (Convert.ToInt32(txt.Text) < 300) { txt.Text = "300"; return; }
                        if (Convert.ToInt32(txt.Text) > 30000) { txt.Text = "30000"; return; }
                    } else { txt.Text = "300"; }
                    break;
            }

        }

        /// <summary>
        /// true turns on the TCP controls and turns off the serial ones; false does the reverse.
        /// </summary>
        private void AktifPasifYap(bool durum) {
            this.numKoleID_tcp.IsEnabled = durum;
            this.txtIPAddress1.IsEnabled = durum;
            this.txtIPAddress2.IsEnabled = durum;
            this.txtIPAddress3.IsEnabled = durum;
            this.txtIPAddress4.IsEnabled = durum;
            this.txtPort.IsEnabled = durum;
            this.txtCnnTimeout.IsEnabled = durum;
            this.txtResTimeout.IsEnabled = durum;
            this.lstPorts.IsEnabled = !durum;
            this.btnRefresh.IsEnabled = !durum;
            this.numKoleID.IsEnabled = !durum;
            this.SlBaudRate.IsEnabled = !durum;
            this.SlParite.IsEnabled = !durum;
        }

        /// <summary>
        /// Splits a dotted IP string into its parts; callers index the first four.
        /// </summary>
        private String[] parcala(string ip) {
            return ip.Split('.');
        }

        private void DuzenleIptalYap(bool durum) {
            this.btnSave.IsEnabled = durum;
            this.btnCancel.IsEnabled = durum;
        }

        /// <summary>
        /// Runs on the worker thread. It tries each baud rate, fastest first, with each of the
        /// three parity indices and each slave ID from 1 to 247, and stops at the first probe that
        /// succeeds.
        /// </summary>
        private void workerWait_DoWork(object sender, DoWorkEventArgs e) {
            int j;
            int delay = 10;
            string port = null;
            ArrayList bauds = new ArrayList() { 57600, 38400, 19200, 9600, 4800, 2400, 1200 };
            int i = 0;
            ushort[] regBuffer = new ushort[2];
            // The port list may only be read on the UI thread, so the selected port is fetched
            // through the main window's dispatcher.
            this.mWin.uiDispatcher.Invoke(new Action(delegate () {
                if (lstPorts.SelectedItems.Count > 0) { port = lstPorts.SelectedItem.ToString(); } else { port = null; }
            }));
            if (port != null) {
                foreach (int baud in bauds) {
                    // Sets the delay passed to Open for each rate; slower rates get larger values,
                    // from 20 at 57600 up to 400 at 1200.
                    switch (baud) {
                        case 1200: delay = 400; break;
                        case 2400: delay = 300; break;
                        case 4800: delay = 120; break;
                        case 9600: delay = 60; break;
                        case 19200: delay = 30; break;
                        case 38400: delay = 30; break;
                        case 57600: delay = 20; break;
                    }
                    for (j = 0; j <= 2; j++) {
                        // The port is opened once for each baud and parity pair and closed before
                        // the next pair is tried.
                        mWin.rwd.Open(port, baud, Metodlar.indeksToParite(j), delay);
                        for (byte slaveID = 1; slaveID <= 247; slaveID++) {
                            i++;
                            // On the first reply, the port is closed and the found settings are
                            // kept in the temp fields for RunWorkerCompleted to apply.
                            if (mWin.rwd.SendFc3_DefaultSettings(slaveID, 0, 2, ref regBuffer)) { mWin.rwd.sp.Close(); tempBaudRate = baud; tempParite = Metodlar.indeksToParite(j); tempSlaveID = slaveID; return; }
                            // Cancellation is checked after each failed probe, so a cancel takes
                            // effect within one probe.
                            if (workerWait.CancellationPending == true) { mWin.rwd.sp.Close(); e.Cancel = true; return; }
                            workerWait.ReportProgress(i);
                        }
                        mWin.rwd.sp.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Written by the worker thread and read on the UI thread in RunWorkerCompleted;
        /// tempBaudRate and tempSlaveID stay 0 when no device answers.
        /// </summary>
        int tempBaudRate;
        Parity tempParite;
        int tempSlaveID;

        private void workerWait_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // ProgressPercentage carries the raw probe count, not a percentage, which matches the
            // bar's probe-count scale.
            this.w.progWait.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Re-enables the search button. For a search that wasn't cancelled, it applies the found
        /// settings or shows the localized error message. The worker is then disposed, so the next
        /// click builds a new one.
        /// </summary>
        private void workerWait_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            this.btnOtomatik.IsEnabled = true;
            if (!e.Cancelled) {
                this.w.Close();
                if (tempBaudRate > 0 && tempSlaveID > 0) {
                    // Setting the controls raises their change handlers, which turn Save and
                    // Cancel on when the found values differ from the working copy.
                    this.SlBaudRate.Value = Metodlar.baudRateToIndeks(tempBaudRate);
                    this.SlParite.Value = Metodlar.pariteToIndeks(tempParite);
                    this.numKoleID.Value = tempSlaveID;
                } else {
                    alertWindow alert = new alertWindow();
                    alert.lblAlertMessage.Text = "\n" + rm.GetString("msgOtomatikError", ci);
                    alert.BorderBrush = Brushes.DarkRed;
                    alert.Owner = this;
                    alert.ShowDialog();
                }
            }
            workerWait.Dispose();
            workerWait.DoWork -= new DoWorkEventHandler(workerWait_DoWork);
        }
    }
}
