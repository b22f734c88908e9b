/*
 * Runs the main window of a WPF tool that polls a device over Modbus, on a serial or TCP link, and
 * shows the values in grouped ListViews. ModelAyarla loads the XML register table for the chosen
 * model. EkranHazirla then builds one Hucre row per matching record in each list, and DilDegistir
 * and DilDegistirHucre label and format those rows in Turkish or English. A BackgroundWorker loops
 * over Sorgula, which reads the register block for aktifTab through rwd and passes the values to
 * FillDynamicData to scale and format. _pauseEvent holds that loop while modal dialogs talk to the
 * device, and one-shot DispatcherTimers clear the status bar after a message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using MonalyzerUI.Properties;

namespace MonalyzerUI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loaded by name so that both ResourceManager constructions can find the embedded
        /// "MonalyzerUI.lang.*" string tables. DilDegistir and DilDegistirHucre each pass it in.
        /// </summary>
        Assembly asm = Assembly.Load("MonalyzerUI");
        /// <summary>
        /// Culture used for every resource lookup and number format in this window. Only
        /// DilDegistir assigns ci and rm, and the constructor calls it before anything else reads
        /// them.
        /// </summary>
        CultureInfo ci;
        ResourceManager rm;

        /// <summary>
        /// Shared device link that both the worker thread and the UI thread use. Its floatRegs and
        /// intRegs dictionaries are keyed by register address text, and FillDynamicData reads them
        /// after each ReadDefaultSettings call.
        /// </summary>
        public KleaRWD rwd = new KleaRWD();
        /// <summary>
        /// Register table of the current model, loaded from an embedded resource by ModelAyarla.
        /// Each /monalyzer/record names the list it belongs to (Bolum), an address (Adres) and its
        /// display attributes.
        /// </summary>
        XmlDocument xml = new XmlDocument();
        /// <summary>
        /// These dialogs are built once and reused for the window's lifetime, so their ListViews
        /// keep their rows between openings. setWin's lists are filled, relabeled and polled from
        /// this class just like the main window's lists.
        /// </summary>
        public sorguWindow sorguWin = new sorguWindow();
        setWindow setWin = new setWindow();
        public roleWindow roleWin = new roleWindow();

        /// <summary>
        /// Runs the polling loop in worker_DoWork. Cancellation is cooperative: CancelAsync takes
        /// effect only when the loop next checks CancellationPending.
        /// </summary>
        public BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Each timer fires once. Its Tick handler stops it after acting, so a caller starts it
        /// again for each message.
        /// </summary>
        public DispatcherTimer TimerStatus = new DispatcherTimer();
        DispatcherTimer TimerSorgu = new DispatcherTimer();
        DispatcherTimer TimerHata = new DispatcherTimer();

        /// <summary>
        /// Record nodes from the last ListeHazirla call. DilDegistirHucre and ModelDegistirHucre
        /// find each row's record by Adres in this list, so they depend on ListeHazirla having run
        /// on the current xml.
        /// </summary>
        XmlNodeList xnList;
        /// <summary>
        /// Captured in the constructor on the UI thread. The worker thread and rwd's exception
        /// callback use it to reach controls.
        /// </summary>
        public Dispatcher uiDispatcher;
        /// <summary>
        /// Selects the block that Sorgula reads. Values 0 to 6 follow tcKlea's tab index and match
        /// Sorgula's cases, and 99 reads the settings block for Settings_Click. Any other value
        /// makes Sorgula read nothing and return true.
        /// </summary>
        public int aktifTab = 0;
        /// <summary>
        /// Set by modbusTCP_OnException. On TCP, the next FillDynamicData call clears it and
        /// throws, so the read after a device exception is discarded and Sorgula returns false.
        /// </summary>
        public bool sorunluOkuma = false;
        /// <summary>
        /// The worker checks it, without waiting, at the top of each pass. Once set, the loop ends
        /// after its current pause wait.
        /// </summary>
        public ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so the worker runs. Reset makes the worker block at the top of its
        /// next pass and Set lets it continue; a pass already under way finishes first.
        /// </summary>
        public ManualResetEvent _pauseEvent = new ManualResetEvent(true);
        /// <summary>
        /// Settings_Click sets it to true and waits. Sorgula's case 99 sets it to false once the
        /// settings block has been read and shown.
        /// </summary>
        public bool sorguBekle = true;
        /// <summary>
        /// Wires up the worker and the timers and picks the starting language. Loading the model
        /// and reading the stored settings happen later, in Klea_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.uiDispatcher = Dispatcher.CurrentDispatcher;
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            TimerSorgu.Tick += new EventHandler(TimerSorgu_Tick);
            // TimerSorgu starts polling 100 ms after it is started, TimerStatus clears the status
            // bar 5 s after a message, and TimerHata clears it 1 s after an error.
            TimerSorgu.Interval = TimeSpan.FromMilliseconds(100);
            TimerStatus.Tick += new EventHandler(TimerStatus_Tick);
            TimerStatus.Interval = TimeSpan.FromMilliseconds(5000);
            TimerHata.Tick += new EventHandler(TimerHata_Tick);
            TimerHata.Interval = TimeSpan.FromMilliseconds(1000);

            // Only an exact tr-TR thread culture gives Turkish, and every other culture gets
            // English. The button of the active language is disabled, so it can't be chosen again.
            if (Thread.CurrentThread.CurrentCulture.Name == "tr-TR")
            {
                DilDegistir("tr-TR");
                this.btnTurkish.IsEnabled = false;
            }
            else
            {
                DilDegistir("en-US");
                this.btnEnglish.IsEnabled = false;
            }
        }
        private void Klea_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window one caption height below the top of the work area and caps
            // MaxHeight at the work-area height. For example, a work area 1040 px high and a
            // MaxHeight of 1200 give a MaxHeight of 1040.
            Rect workingArea = SystemParameters.WorkArea;
            double screenHeight = workingArea.Height;
            double titleHeight = SystemParameters.WindowCaptionHeight;
            this.Top = workingArea.Top + titleHeight;
            if (screenHeight < this.MaxHeight)
            {
                this.MaxHeight = screenHeight;
            }
            // Both file reads run before ModelAyarla and PortDurumuGoster, which read
            // Data.portSettings and Data.tcpSettings.
            deviceWindow.DosyaOku();
            cnnWindow.DosyaOku();
            ModelAyarla();
            PortDurumuGoster();
            // Subscribed only after setup, so selection changes made while tabs and lists are
            // built don't reach aktifTab.
            tcKlea.SelectionChanged += new SelectionChangedEventHandler(this.tcKlea_SelectionChanged);
        }
        private void tcKlea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The worker reads aktifTab on its next pass, so switching tabs changes which block is
            // polled without restarting polling. SelectionChanged bubbles, so selection changes in
            // ListViews or ComboBoxes inside the tabs also run this and reassign the same index.
            // Handled stops those events going further up.
            aktifTab = tcKlea.SelectedIndex;
            e.Handled = true;
        }
        public void PortDurumuGoster()
        {
            // Builds the status label from the active link's settings. On TCP the colours follow
            // rwd.connected, and on serial they follow rwd.sp.IsOpen: the green pair when open,
            // the red pair when closed.
            if (Data.tcpSettings.cnnTCP)
            {
                lblPortStatus.Text = "IP:" + Data.tcpSettings.ipAdresi + " Port:" + Data.tcpSettings.port_tcp + " " + rm.GetString("lblSlaveID", ci) + ":" + Data.tcpSettings.slaveID_tcp;
                if (rwd.connected)
                {
                    Metodlar.PortGorunum(Brushes.DarkGreen, Brushes.LightGreen, this);
                }
                else
                {
                    Metodlar.PortGorunum(Brushes.DarkRed, Brushes.LightCoral, this);
                }
            }
            else
            {
                // Parity is stored as an index and turned into localized text by
                // Metodlar.PariteDil, so this label changes with the language.
                lblPortStatus.Text = rm.GetString("lblSlaveID", ci) + ":" + Data.portSettings.slaveID + " Port:" + Data.portSettings.port + " " + rm.GetString("lblBaudRate", ci) + ":" + Data.portSettings.baudRate + " " + rm.GetString("lblParite", ci) + ":" + Metodlar.PariteDil(Data.portSettings.parite, ci, rm);
                if (rwd.sp.IsOpen)
                {
                    Metodlar.PortGorunum(Brushes.DarkGreen, Brushes.LightGreen, this);
                }
                else
                {
                    Metodlar.PortGorunum(Brushes.DarkRed, Brushes.LightCoral, this);
                }
            }
        }
        /// <summary>
        /// Builds the rows of one ListView from xml. A record belongs to the list whose Name equals
        /// its Bolum text, so XAML list names and XML Bolum values must match exactly. The first
        /// pass sets only Adres; the second pass copies the remaining fields and then sorting and
        /// grouping are applied.
        /// </summary>
        private void ListeHazirla(ListView lv)
        {
            string Adres = string.Empty;
            string Bolum = string.Empty;
            // Reassigned on every call. All lists come from the same xml, so after any call the
            // result still holds every record.
            xnList = xml.SelectNodes("/monalyzer/record");
            List<Hucre> girilenDegerler = new List<Hucre>();
            foreach (XmlNode xn in xnList)
            {
                Bolum = xn["Bolum"].InnerText;
                if (lv.Name == Bolum)
                {
                    // On firmware below the CTVT version limit, the record whose Register text is
                    // CTVTUsig gets no row.
                    if ((OzelDurumlar.Sabitler.DEVICE_FIRMWARE < OzelDurumlar.Sabitler.SAYAC_CTVT_VERSIYON_SINIRI) && xn["Register"].InnerText == "CTVTUsig")
                        continue;
                    Adres = xn["Adres"].InnerText;
                    girilenDegerler.Add(new Hucre { Adres = Adres });
                }
            }
            // ItemsSource is cleared first because Items can't be cleared while a source is bound.
            // Old group descriptions are removed so a rebuild doesn't add a second grouping.
            lv.ItemsSource = null;
            lv.Items.Clear();
            lv.Items.GroupDescriptions.Clear();
            lv.ItemsSource = girilenDegerler;
            // Each row is compared with every record, so if two records share an address the later
            // record's values win. If a record lacks one of the seven child elements, the indexer
            // returns null. The resulting exception is shown in a MessageBox, and the fields after
            // the failing one keep their old values.
            foreach (Hucre h in lv.Items)
            {
                foreach (XmlNode xn in xnList)
                {
                    if (h.Adres == xn["Adres"].InnerText)
                    {
                        try
                        {
                            h.Sira = xn["Sira"].InnerText;
                            h.Grup = xn["Grup"].InnerText;
                            h.Tip = xn["Tip"].InnerText;
                            h.rwHucre = xn["ReadWrite"].InnerText;
                            h.AltLimit = xn["AltLimit"].InnerText;
                            h.UstLimit = xn["UstLimit"].InnerText;
                            h.UstLimitOzel = xn["UstLimitOzel"].InnerText;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            // Rows are sorted by Sira and grouped by Grup. The grupBaslik template shows the first
            // row's translated Grup as a bold header.
            lv.Items.SortDescriptions.Add(new SortDescription("Sira", ListSortDirection.Ascending));
            lv.Items.GroupDescriptions.Add(new PropertyGroupDescription("Grup"));
        }
        /// <summary>
        /// Switches the interface language. It creates the culture and a ResourceManager for
        /// "lang.tr" or "lang.en", then sets every header and label in this window and in the three
        /// dialogs. It then redraws the port label and relabels the rows of each list that the
        /// current model uses. An unlisted or empty deviceModel leaves the rows untouched.
        /// </summary>
        private void DilDegistir(string dil)
        {
            ci = new CultureInfo(dil);
            // Only the UI culture changes. Number formatting in this class passes ci explicitly
            // instead of using the thread culture.
            Thread.CurrentThread.CurrentUICulture = ci;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            ProgramSettings.Header = rm.GetString("ProgramSettings", ci);
            DeviceModel.Header = rm.GetString("DeviceModel", ci);
            CnnSettings.Header = rm.GetString("CnnSettings", ci);
            Connection.Header = rm.GetString("Connection", ci);
            OpenConnection.Header = rm.GetString("Open", ci);
            CloseConnection.Header = rm.GetString("Close", ci);
            Sorgu.Header = rm.GetString("Sorgu", ci);
            DeviceSettings.Header = rm.GetString("DeviceSettings", ci);
            ResetValues.Header = rm.GetString("ResetValues", ci);
            RelayControls.Header = rm.GetString("RelayControls", ci);
            Settings.Header = rm.GetString("Settings", ci);
            DeviceInfo.Header = rm.GetString("DeviceInfo", ci);
            Help.Header = rm.GetString("Help", ci);
            Support.Header = rm.GetString("Support", ci);
            About.Header = rm.GetString("About", ci);
            MonalyzerHelp.Header = rm.GetString("MonalyzerHelp", ci);
            cntOpenConnection.Header = rm.GetString("OpenCnn", ci);
            cntCloseConnection.Header = rm.GetString("CloseCnn", ci);
            cntSorguStart.Header = rm.GetString("cntSorguStart", ci);
            cntSorguStop.Header = rm.GetString("cntSorguStop", ci);
            tabAnlikDegerler.Header = rm.GetString("tabAnlikDegerler", ci);
            tabHarmonik.Header = rm.GetString("tabHarmonik", ci);
            tabMaksDegerler.Header = rm.GetString("tabMaksDegerler", ci);
            tabMinDegerler.Header = rm.GetString("tabMinDegerler", ci);
            tabDemandlar.Header = rm.GetString("tabDemand", ci);
            tabStatus.Header = rm.GetString("tabDurum", ci);
            tabCounters.Header = rm.GetString("tabSayaclar", ci);
            sorguWin.lblSorgu.Content = rm.GetString("lblSorgu", ci);
            sorguWin.btnStart.Content = rm.GetString("btnStart", ci);
            sorguWin.btnStop.Content = rm.GetString("btnStop", ci);
            sorguWin.btnExitSorgu.Content = rm.GetString("btnExitSorgu", ci);
            sorguWin.lblScanRate.Content = rm.GetString("lblScanRate", ci);
            setWin.Title = rm.GetString("Title", ci);
            setWin.EditSettings.Header = rm.GetString("EditSettings", ci);
            setWin.CancelChanges.Header = rm.GetString("CancelChanges", ci);
            setWin.SaveChanges.Header = rm.GetString("SaveChanges", ci);
            setWin.FileSettings.Header = rm.GetString("FileSettings", ci);
            setWin.FileExport.Header = rm.GetString("FileExport", ci);
            setWin.FileImport.Header = rm.GetString("FileImport", ci);
            setWin.tabBasicSettings.Header = rm.GetString("tabTemelAyarlar", ci);
            setWin.tabDIOSettings.Header = rm.GetString("tabDIOAyarlar", ci);
            setWin.tabCounterSettings.Header = rm.GetString("tabEnergyAyarlar", ci);
            setWin.tabAlarmSettings.Header = rm.GetString("tabAlarmAyarlar1", ci);
            setWin.tabScreenSettings.Header = rm.GetString("tabEkranAyarlar", ci);
            roleWin.lblRelayControls.Content = rm.GetString("lblRelayControls", ci);
            roleWin.btnExit.Content = rm.GetString("btnExit", ci);
            roleWin.chkRole1.Content = rm.GetString("Relay1", ci);
            roleWin.chkRole2.Content = rm.GetString("Relay2", ci);
            // Redrawn here because the port label contains translated words.
            this.PortDurumuGoster();
            // The lists relabeled here match the lists each model's rows are built for. The first
            // group covers all 29 lists. The second group leaves out the second and third main
            // lists of most sections, plus setWin's lvCounterSettings2, lvCounterSettings3 and
            // lvAlarmSettings3, so those keep their previous labels.
            switch (Data.portSettings.deviceModel)
            {
                case Data.modelNo.ECRAS200:
                case Data.modelNo.ECRAS220:
                case Data.modelNo.KLEA110P:
                case Data.modelNo.KLEA220P:
                case Data.modelNo.KLEA220P_161:
                case Data.modelNo.KLEA220PB:
                case Data.modelNo.POWYS3100:
                case Data.modelNo.POWYS3101:
                case Data.modelNo.POWYS3111:
                case Data.modelNo.POWYS3121:
                case Data.modelNo.POWYS3121_306:
                case Data.modelNo.POWYS3122:
                case Data.modelNo.POWYS3122_308:
                    //Main Window
                    this.DilDegistirHucre(lvAnlikDegerler1, ci);
                    this.DilDegistirHucre(lvAnlikDegerler2, ci);
                    this.DilDegistirHucre(lvAnlikDegerler3, ci);
                    this.DilDegistirHucre(lvHarmonik1, ci);
                    this.DilDegistirHucre(lvHarmonik2, ci);
                    this.DilDegistirHucre(lvHarmonik3, ci);
                    this.DilDegistirHucre(lvMaksDegerler1, ci);
                    this.DilDegistirHucre(lvMaksDegerler2, ci);
                    this.DilDegistirHucre(lvMaksDegerler3, ci);
                    this.DilDegistirHucre(lvMinDegerler1, ci);
                    this.DilDegistirHucre(lvMinDegerler2, ci);
                    this.DilDegistirHucre(lvMinDegerler3, ci);
                    this.DilDegistirHucre(lvDemandlar1, ci);
                    this.DilDegistirHucre(lvDemandlar2, ci);
                    this.DilDegistirHucre(lvDemandlar3, ci);
                    this.DilDegistirHucre(lvStatusFlags1, ci);
                    this.DilDegistirHucre(lvStatusFlags2, ci);
                    this.DilDegistirHucre(lvCounterSettings1, ci);
                    this.DilDegistirHucre(lvCounterSettings2, ci);
                    this.DilDegistirHucre(lvCounterSettings3, ci);
                    //Settings
                    this.DilDegistirHucre(setWin.lvBasicSettings, ci);
                    this.DilDegistirHucre(setWin.lvDIOSettings, ci);
                    this.DilDegistirHucre(setWin.lvCounterSettings1, ci);
                    this.DilDegistirHucre(setWin.lvCounterSettings2, ci);
                    this.DilDegistirHucre(setWin.lvCounterSettings3, ci);
                    this.DilDegistirHucre(setWin.lvAlarmSettings1, ci);
                    this.DilDegistirHucre(setWin.lvAlarmSettings2, ci);
                    this.DilDegistirHucre(setWin.lvAlarmSettings3, ci);
                    this.DilDegistirHucre(setWin.lvScreenSettings, ci);
                    break;
                case Data.modelNo.POWYS1110:
                case Data.modelNo.POWYS1120:
                    //Main Window
                    this.DilDegistirHucre(lvAnlikDegerler1, ci);
                    this.DilDegistirHucre(lvHarmonik1, ci);
                    this.DilDegistirHucre(lvHarmonik2, ci);
                    this.DilDegistirHucre(lvMaksDegerler1, ci);
                    this.DilDegistirHucre(lvMinDegerler1, ci);
                    this.DilDegistirHucre(lvDemandlar1, ci);
                    this.DilDegistirHucre(lvStatusFlags1, ci);
                    this.DilDegistirHucre(lvStatusFlags2, ci);
                    this.DilDegistirHucre(lvCounterSettings1, ci);
                    //Settings
                    this.DilDegistirHucre(setWin.lvBasicSettings, ci);
                    this.DilDegistirHucre(setWin.lvDIOSettings, ci);
                    this.DilDegistirHucre(setWin.lvCounterSettings1, ci);
                    this.DilDegistirHucre(setWin.lvAlarmSettings1, ci);
                    this.DilDegistirHucre(setWin.lvAlarmSettings2, ci);
                    this.DilDegistirHucre(setWin.lvScreenSettings, ci);
                    break;
            }
        }
        /// <summary>
        /// Relabels and reformats one list in culture ci. For each row it finds the records with
        /// the same Adres in xnList and copies the translated Register, Grup, Birim and combo
        /// options, falling back to the raw XML text when there is no resource entry. Rows without
        /// edit flags then have Deger rebuilt from doubleDeger, so separators follow the new
        /// culture. Finally the column headers are translated.
        /// </summary>
        private void DilDegistirHucre(ListView lv, CultureInfo ci)
        {
            // A local ResourceManager built for ci, separate from the field rm, so strings follow
            // the ci passed in.
            ResourceManager rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            string Register = "Register";
            string Grup = "Grup";
            string Birim = "Birim";
            string combo = string.Empty;
            foreach (Hucre h in lv.Items)
            {
                foreach (XmlNode xn in xnList)
                {
                    if (h.Adres == xn["Adres"].InnerText)
                    {
                        try
                        {
                            #region Combo
                            // Options are rebuilt from Combo0 to Combo20, which is 21 slots. Below
                            // the CTVT firmware limit only Combo0 to Combo12, 13 slots, are read.
                            // Empty slots add nothing, so the options are the non-empty slots in
                            // order. A record missing a Combo element that is reached throws, and
                            // the exception is shown in a MessageBox.
                            if (h.Tip == "combo")
                            {
                                h.list.Clear();
                                for (int i = 0; i <= 20; i++)
                                {
                                    if ((OzelDurumlar.Sabitler.DEVICE_FIRMWARE < OzelDurumlar.Sabitler.SAYAC_CTVT_VERSIYON_SINIRI) && i > 12)
                                        continue;
                                    combo = "Combo" + i.ToString();
                                    string result = "";
                                    // GetString returns null for a missing key, so the fallback to
                                    // the XML text covers both untranslated keys and plain text.
                                    if (!String.IsNullOrEmpty(xn[combo].InnerText))
                                    {
                                        result = rm.GetString(xn[combo].InnerText, ci);
                                    }
                                    if (String.IsNullOrEmpty(result))
                                    {
                                        result = xn[combo].InnerText;
                                    }
                                    if (!String.IsNullOrEmpty(result))
                                    {
                                        h.list.Add(result);
                                    }
                                }
                            }
                            #endregion
                            // Same pattern for Register, Grup and Birim: translate, then fall back
                            // to the raw text. The fallback tests the row's property, so an empty
                            // XML value leaves the property as it was unless it was already empty.
                            if (!String.IsNullOrEmpty(xn[Register].InnerText))
                            {
                                h.Register = rm.GetString(xn[Register].InnerText, ci);
                            }
                            if (String.IsNullOrEmpty(h.Register))
                            {
                                h.Register = xn[Register].InnerText;
                            }
                            if (!String.IsNullOrEmpty(xn[Grup].InnerText))
                            {
                                h.Grup = rm.GetString(xn[Grup].InnerText, ci);
                            }
                            if (String.IsNullOrEmpty(h.Grup))
                            {
                                h.Grup = xn[Grup].InnerText;
                            }
                            if (!String.IsNullOrEmpty(xn[Birim].InnerText))
                            {
                                h.Birim = rm.GetString(xn[Birim].InnerText, ci);
                            }
                            if (String.IsNullOrEmpty(h.Birim))
                            {
                                h.Birim = xn[Birim].InnerText;
                            }
                            // BirimDefault keeps the untranslated unit. The scaling below builds
                            // the "k" and "M" units from it, not from the translated Birim.
                            h.BirimDefault = xn[Birim].InnerText;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                // Rows with rwHucreDurum or rwEditDurum set keep their Deger text unchanged.
                if (!(h.rwHucreDurum || h.rwEditDurum))
                {
                    // Same formatting as FillDynamicData's float branch, applied to the stored
                    // doubleDeger. The culture decides the separators: 1234.5 with unit "%" on an
                    // RW row gives 1,234.5 in en-US and 1.234,5 in tr-TR.
                    if (h.Tip == "float")
                    {
                        double deger = h.doubleDeger;
                        int iAdres = Convert.ToInt32(h.Adres);
                        // A row inside the MIN address range holding exactly MIN_DEGERI shows
                        // MIN_MASKE instead of a number.
                        if (iAdres >= OzelDurumlar.Sabitler.MIN_BASLANGIC_ADRESI && iAdres <= OzelDurumlar.Sabitler.MIN_BITIS_ADRESI && h.doubleDeger == OzelDurumlar.Sabitler.MIN_DEGERI)
                        {
                            h.Deger = OzelDurumlar.Sabitler.MIN_MASKE;
                        }
                        else
                        {
                            var birimM = "M" + h.BirimDefault;
                            var birimk = "k" + h.BirimDefault;
                            var birim = h.BirimDefault;
                            // Scales by magnitude. Values beyond ±999999 are divided by 1000000
                            // and get the M unit, values beyond ±999 are divided by 1000 and get
                            // the k unit, and smaller values keep the base unit. Units "", "%" and
                            // "-" are never scaled, so Birim stays translated. Example: 1234567
                            // with unit W becomes 1.234567 MW, shown as 1.235 on a read-only row.
                            if (birim != "" && birim != "%" && birim != "-")
                            {
                                if (h.doubleDeger > 999999 || h.doubleDeger < -999999)
                                {
                                    deger = h.doubleDeger / 1000000;
                                    h.Birim = birimM;
                                }
                                else if (h.doubleDeger > 999 || h.doubleDeger < -999)
                                {
                                    deger = h.doubleDeger / 1000;
                                    h.Birim = birimk;
                                }
                                else
                                {
                                    deger = h.doubleDeger;
                                    h.Birim = birim;
                                }
                            }
                            // RW rows show one decimal place and all other rows show three.
                            if (h.rwHucre == "RW")
                            {
                                h.Deger = String.Format(ci, "{0:#,0.0}", deger);
                            }
                            else
                            {
                                h.Deger = String.Format(ci, "{0:#,0.000}", deger);
                            }
                        }
                    }
                    // The row at SIFRE_ADRESI holding SIFRE_DEGERI shows SIFRE_MASKE instead of
                    // its number.
                    if (h.Tip == "integer")
                    {
                        if (h.Adres == Utils.strAdres(OzelDurumlar.Sabitler.SIFRE_ADRESI) && h.doubleDeger == OzelDurumlar.Sabitler.SIFRE_DEGERI)
                        {
                            h.Deger = OzelDurumlar.Sabitler.SIFRE_MASKE;
                        }
                        else
                        {
                            h.Deger = String.Format(ci, "{0:#,0}", h.doubleDeger);
                        }
                    }
                    // At or above the kWh firmware limit, counters are whole numbers. Older
                    // firmware shows three decimal places. FillDynamicData has already divided
                    // the value by 1000 where the CTVT flag asks for it.
                    if (h.Tip == "counter")
                    {
                        if (OzelDurumlar.Sabitler.DEVICE_FIRMWARE >= OzelDurumlar.Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            h.Deger = String.Format(ci, "{0:#,0}", h.doubleDeger);
                        }
                        else
                        {
                            h.Deger = String.Format(ci, "{0:#,0.000}", h.doubleDeger);
                        }
                    }
                    // Alarm rows switch on the translated Birim: an empty unit gives two decimals
                    // and any other unit gives one.
                    if (h.Tip == "alarm")
                    {
                        double deger = h.doubleDeger;
                        switch (h.Birim)
                        {
                            case "":
                                h.Deger = String.Format(ci, "{0:#,0.00}", deger);
                                break;
                            default:
                                h.Deger = String.Format(ci, "{0:#,0.0}", deger);
                                break;
                        }
                    }
                    // Here the bit index is the address minus FLAG_BASLANGIC_ADRESI.
                    // FillDynamicData sets it again, from the last two characters of Adres, on
                    // each read.
                    if (h.Tip == "bit")
                    {
                        h.BitIndeks = Convert.ToInt32(h.Adres) - OzelDurumlar.Sabitler.FLAG_BASLANGIC_ADRESI;
                    }
                    // ComboDeger is set before setWin.ComboDegerGetir is called with the row and
                    // its list.
                    if (h.Tip == "combo")
                    {
                        h.ComboDeger = h.doubleDeger;
                        setWin.ComboDegerGetir(h, lv);
                    }
                }
            }
            // Treats lv.View as a GridView with at least two columns, or three outside the two
            // status flag lists. Those two lists get no third header.
            GridView gv = lv.View as GridView;
            gv.Columns[0].Header = rm.GetString("colDegisken", ci);
            gv.Columns[1].Header = rm.GetString("colDeger", ci);
            if (lv.Name != "lvStatusFlags1" && lv.Name != "lvStatusFlags2")
            {
                gv.Columns[2].Header = rm.GetString("colBirim", ci);
            }
        }
        /// <summary>
        /// Rebuilds all 29 lists from the current xml, then reapplies the language, which
        /// translates and formats the rows and sets their headers.
        /// </summary>
        private void EkranHazirla()
        {
            ListeHazirla(lvAnlikDegerler1);
            ListeHazirla(lvAnlikDegerler2);
            ListeHazirla(lvAnlikDegerler3);
            ListeHazirla(lvHarmonik1);
            ListeHazirla(lvHarmonik2);
            ListeHazirla(lvHarmonik3);
            ListeHazirla(lvMaksDegerler1);
            ListeHazirla(lvMaksDegerler2);
            ListeHazirla(lvMaksDegerler3);
            ListeHazirla(lvMinDegerler1);
            ListeHazirla(lvMinDegerler2);
            ListeHazirla(lvMinDegerler3);
            ListeHazirla(lvDemandlar1);
            ListeHazirla(lvDemandlar2);
            ListeHazirla(lvDemandlar3);
            ListeHazirla(lvStatusFlags1);
            ListeHazirla(lvStatusFlags2);
            ListeHazirla(lvCounterSettings1);
            ListeHazirla(lvCounterSettings2);
            ListeHazirla(lvCounterSettings3);
            ListeHazirla(setWin.lvBasicSettings);
            ListeHazirla(setWin.lvDIOSettings);
            ListeHazirla(setWin.lvCounterSettings1);
            ListeHazirla(setWin.lvCounterSettings2);
            ListeHazirla(setWin.lvCounterSettings3);
            ListeHazirla(setWin.lvAlarmSettings1);
            ListeHazirla(setWin.lvAlarmSettings2);
            ListeHazirla(setWin.lvAlarmSettings3);
            ListeHazirla(setWin.lvScreenSettings);
            // Reading CurrentUICulture here, not CurrentCulture as the constructor does, keeps the
            // language chosen with the buttons through a rebuild.
            if (Thread.CurrentThread.CurrentUICulture.Name == "tr-TR")
            {
                DilDegistir("tr-TR");
            }
            else
            {
                DilDegistir("en-US");
            }
        }
        /// <summary>
        /// Applies Data.portSettings.deviceModel. It re-enables the tabs a previous model may have
        /// disabled, loads the model's XML, rebuilds the lists and shows or hides tabs and lists.
        /// It then runs OzelDurumlar.Getir and finally stamps every row with the model.
        /// </summary>
        public void ModelAyarla()
        {
            this.tabHarmonik.IsEnabled = true;
            this.tabStatus.IsEnabled = true;
            this.RelayControls.IsEnabled = true;
            this.setWin.tabAlarmSettings.IsEnabled = true;
            // With no model chosen, the window moves left and the device dialog opens modally.
            // Nothing is loaded, and the method returns after the dialog closes. Example: a
            // 1920-wide work area and an 800-wide window give 960 − 600 = 360, so Left moves 360
            // px to the left.
            if (String.IsNullOrEmpty(Data.portSettings.deviceModel))
            {
                Rect workingArea = SystemParameters.WorkArea;
                Left = Left - ((workingArea.Width / 2) - (Width / 4) * 3);
                deviceWindow dw = new deviceWindow();
                dw.Owner = this;
                dw.ShowDialog();
                return;
            }
            // Each case follows the same order: load XML, EkranHazirla, TabGizle, ListeGizle, set
            // the relay menu, adjust the settings tab selection, then OzelDurumlar.Getir.
            // EkranHazirla runs before Getir, so the firmware checks in ListeHazirla and
            // DilDegistirHucre use whatever DEVICE_FIRMWARE holds at that point. An unlisted model
            // changes nothing here but still reaches ModelDegistir.
            switch (Data.portSettings.deviceModel)
            {
                case Data.modelNo.ECRAS200:
                case Data.modelNo.POWYS3100:
                    xml.LoadXml(Properties.Resources.kaynak_ECRAS200);
                    EkranHazirla();
                    Metodlar.TabGizle(false, false, false, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = false;
                    // If the settings window's selected tab is one of the tabs checked here,
                    // selection moves to tabBasicSettings. The later cases repeat this with their
                    // own tabs.
                    if (setWin.tabDIOSettings.IsSelected || setWin.tabAlarmSettings.IsSelected)
                    {
                        setWin.tabBasicSettings.IsSelected = true;
                    }
                    OzelDurumlar.Getir();
                    break;
                case Data.modelNo.ECRAS220:
                    xml.LoadXml(Properties.Resources.kaynak_ECRAS220);
                    EkranHazirla();
                    Metodlar.TabGizle(false, true, false, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = true;
                    if (setWin.tabDIOSettings.IsSelected || setWin.tabScreenSettings.IsSelected)
                    {
                        setWin.tabBasicSettings.IsSelected = true;
                    }
                    OzelDurumlar.Getir();
                    break;
                case Data.modelNo.KLEA110P:
                    xml.LoadXml(Properties.Resources.kaynak_KLEA110P);
                    EkranHazirla();
                    Metodlar.TabGizle(true, true, false, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = true;
                    if (setWin.tabScreenSettings.IsSelected)
                    {
                        setWin.tabBasicSettings.IsSelected = true;
                    }
                    OzelDurumlar.Getir();
                    break;
                case Data.modelNo.POWYS3101:
                case Data.modelNo.POWYS3111:
                    xml.LoadXml(Properties.Resources.kaynak_POWYS3101);
                    EkranHazirla();
                    Metodlar.TabGizle(true, true, false, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = true;
                    if (setWin.tabScreenSettings.IsSelected)
                    {
                        setWin.tabBasicSettings.IsSelected = true;
                    }
                    OzelDurumlar.Getir();
                    break;
                case Data.modelNo.KLEA220P:
                case Data.modelNo.KLEA220P_161:
                    xml.LoadXml(Properties.Resources.kaynak_KLEA220P);
                    EkranHazirla();
                    Metodlar.TabGizle(true, true, true, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = true;
                    OzelDurumlar.Getir();
                    break;
                case Data.modelNo.KLEA220PB:
                    xml.LoadXml(Properties.Resources.kaynak_KLEA220PB);
                    EkranHazirla();
                    Metodlar.TabGizle(false, false, true, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = false;
                    if (setWin.tabDIOSettings.IsSelected)
                    {
                        setWin.tabBasicSettings.IsSelected = true;
                    }
                    OzelDurumlar.Getir();
                    break;
                // Loads the same XML resource and uses the same tab flags as the case that starts
                // two cases earlier.
                case Data.modelNo.POWYS3121:
                case Data.modelNo.POWYS3121_306:
                    xml.LoadXml(Properties.Resources.kaynak_KLEA220P);
                    EkranHazirla();
                    Metodlar.TabGizle(true, true, true, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = true;
                    OzelDurumlar.Getir();
                    break;
                case Data.modelNo.POWYS3122:
                case Data.modelNo.POWYS3122_308:
                    xml.LoadXml(Properties.Resources.kaynak_POWYS3122);
                    EkranHazirla();
                    Metodlar.TabGizle(true, true, true, setWin);
                    Metodlar.ListeGizle(Visibility.Visible, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = true;
                    OzelDurumlar.Getir();
                    // After the common steps, this case turns off tabHarmonik, tabStatus,
                    // RelayControls and setWin.tabAlarmSettings. The top of ModelAyarla turns them
                    // back on for the next model.
                    this.tabHarmonik.IsEnabled = false;
                    this.tabStatus.IsEnabled = false;
                    this.RelayControls.IsEnabled = false;
                    this.setWin.tabAlarmSettings.IsEnabled = false;
                    break;
                case Data.modelNo.POWYS1110:
                case Data.modelNo.POWYS1120:
                    xml.LoadXml(Properties.Resources.kaynak_POWYS1110);
                    EkranHazirla();
                    Metodlar.TabGizle(false, true, true, setWin);
                    // The only case that passes Visibility.Hidden as ListeGizle's first argument.
                    Metodlar.ListeGizle(Visibility.Hidden, Visibility.Visible, this, setWin);
                    this.RelayControls.IsEnabled = false;
                    if (setWin.tabDIOSettings.IsSelected)
                    {
                        setWin.tabBasicSettings.IsSelected = true;
                    }
                    OzelDurumlar.Getir();
                    break;
            }
            // Runs for every model, including unlisted ones.
            ModelDegistir(Data.portSettings.deviceModel);
        }
        private void ModelDegistir(string model)
        {
            ModelDegistirHucre(lvAnlikDegerler1, model);
            ModelDegistirHucre(lvAnlikDegerler2, model);
            ModelDegistirHucre(lvAnlikDegerler3, model);
            ModelDegistirHucre(lvHarmonik1, model);
            ModelDegistirHucre(lvHarmonik2, model);
            ModelDegistirHucre(lvHarmonik3, model);
            ModelDegistirHucre(lvMaksDegerler1, model);
            ModelDegistirHucre(lvMaksDegerler2, model);
            ModelDegistirHucre(lvMaksDegerler3, model);
            ModelDegistirHucre(lvMinDegerler1, model);
            ModelDegistirHucre(lvMinDegerler2, model);
            ModelDegistirHucre(lvMinDegerler3, model);
            ModelDegistirHucre(lvDemandlar1, model);
            ModelDegistirHucre(lvDemandlar2, model);
            ModelDegistirHucre(lvDemandlar3, model);
            ModelDegistirHucre(lvStatusFlags1, model);
            ModelDegistirHucre(lvStatusFlags2, model);
            ModelDegistirHucre(lvCounterSettings1, model);
            ModelDegistirHucre(lvCounterSettings2, model);
            ModelDegistirHucre(lvCounterSettings3, model);
            ModelDegistirHucre(setWin.lvBasicSettings, model);
            ModelDegistirHucre(setWin.lvDIOSettings, model);
            ModelDegistirHucre(setWin.lvCounterSettings1, model);
            ModelDegistirHucre(setWin.lvCounterSettings2, model);
            ModelDegistirHucre(setWin.lvCounterSettings3, model);
            ModelDegistirHucre(setWin.lvAlarmSettings1, model);
            ModelDegistirHucre(setWin.lvAlarmSettings2, model);
            ModelDegistirHucre(setWin.lvAlarmSettings3, model);
            ModelDegistirHucre(setWin.lvScreenSettings, model);
        }
        /// <summary>
        /// Sets Model on each row that has a record with the same Adres in xnList, once per
        /// matching record. Rows with no matching record keep their previous Model. Any exception
        /// from the setter is shown in a MessageBox.
        /// </summary>
        private void ModelDegistirHucre(ListView lv, string model)
        {
            foreach (Hucre h in lv.Items)
            {
                foreach (XmlNode xn in xnList)
                {
                    if (h.Adres == xn["Adres"].InnerText)
                    {
                        try
                        {
                            h.Model = model;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies values from rwd into the rows of one list and formats them. It touches only rows
        /// whose first five Adres characters are among rwd's float or int register keys, in Adres
        /// text order, and other rows keep their text. All types except bit look up the full Adres,
        /// and a missing key throws KeyNotFoundException, which Sorgula turns into a quiet false.
        /// </summary>
        public void FillDynamicData(ListView lv)
        {
            // On TCP, missing values or a pending device exception abort the fill with an
            // exception. Sorgula catches it and, on TCP, returns false without a message. In the
            // sorunluOkuma case, modbusTCP_OnException has already shown the text.
            if (Data.tcpSettings.cnnTCP)
            {
                if (rwd.values == null)
                    throw new Exception();
                if (sorunluOkuma)
                {
                    sorunluOkuma = false;
                    throw new Exception();
                }
            }
            int iAdres;
            double deger;
            string birim = string.Empty;
            List<string> floatRegLists = rwd.floatRegs.Keys.ToList();
            List<string> intRegLists = rwd.intRegs.Keys.ToList();
            // The union keeps one copy of an address found in both dictionaries. Adres must be at
            // least five characters long, otherwise Substring throws and Sorgula reports a failed
            // read.
            List<string> RegLists = floatRegLists.Union(intRegLists).ToList();
            // The query is deferred, so each of the two loops below runs the filter and the
            // ordering again.
            var girilenDegerler = lv.Items.Cast<Hucre>().Where(h => RegLists.Contains(h.Adres.Substring(0, 5))).OrderBy(h => h.Adres);
            foreach (Hucre h in girilenDegerler)
            {
                Console.WriteLine(h.Adres);
            }
            foreach (Hucre h in girilenDegerler)
            {
                birim = h.BirimDefault;
                // Rows with rwHucreDurum set are skipped entirely and keep both doubleDeger and
                // Deger.
                if (!h.rwHucreDurum)
                {
                    if (h.Tip == "float")
                    {
                        h.doubleDeger = rwd.floatRegs[h.Adres];
                        deger = h.doubleDeger;
                        iAdres = Convert.ToInt32(h.Adres);
                        // Same MIN masking and magnitude scaling as in DilDegistirHucre. Here
                        // Birim for a scaled unit is always built from BirimDefault: a raw 2500
                        // with unit V gives 2.500 kV on a read-only row.
                        if (iAdres >= OzelDurumlar.Sabitler.MIN_BASLANGIC_ADRESI && iAdres <= OzelDurumlar.Sabitler.MIN_BITIS_ADRESI && h.doubleDeger == OzelDurumlar.Sabitler.MIN_DEGERI)
                        {
                            h.Deger = OzelDurumlar.Sabitler.MIN_MASKE;
                        }
                        else
                        {
                            var birimM = "M" + birim;
                            var birimk = "k" + birim;
                            if (birim != "" && birim != "%" && birim != "-")
                            {
                                if (h.doubleDeger > 999999 || h.doubleDeger < -999999)
                                {
                                    deger = h.doubleDeger / 1000000;
                                    h.Birim = birimM;
                                }
                                else if (h.doubleDeger > 999 || h.doubleDeger < -999)
                                {
                                    deger = h.doubleDeger / 1000;
                                    h.Birim = birimk;
                                }
                                else
                                {
                                    deger = h.doubleDeger;
                                    h.Birim = birim;
                                }
                            }
                            if (h.rwHucre == "RW")
                            {
                                h.Deger = String.Format(ci, "{0:#,0.0}", deger);
                            }
                            else
                            {
                                h.Deger = String.Format(ci, "{0:#,0.000}", deger);
                            }
                        }
                    }
                    if (h.Tip == "integer")
                    {
                        h.doubleDeger = rwd.intRegs[h.Adres];
                        if (h.Adres == Utils.strAdres(OzelDurumlar.Sabitler.SIFRE_ADRESI) && h.doubleDeger == OzelDurumlar.Sabitler.SIFRE_DEGERI)
                        {
                            h.Deger = OzelDurumlar.Sabitler.SIFRE_MASKE;
                        }
                        else
                        {
                            h.Deger = String.Format(ci, "{0:#,0}", h.doubleDeger);
                        }
                    }
                    // Counters come from the integer table. From the kWh firmware limit on, the
                    // value is shown as a whole number, divided by 1000 first when
                    // SAYAC_CTVT_VALUE_1 is set. Below the limit it is divided by 1000 and shown
                    // with three decimals. Example: raw 123456 gives 123 with the flag, 123,456
                    // without it in en-US, and 123.456 on older firmware.
                    if (h.Tip == "counter")
                    {
                        deger = rwd.intRegs[h.Adres];
                        if (OzelDurumlar.Sabitler.DEVICE_FIRMWARE >= OzelDurumlar.Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            if (OzelDurumlar.Sabitler.SAYAC_CTVT_VALUE_1)
                            {
                                deger = deger / 1000;
                            }
                            h.doubleDeger = deger;
                            h.Deger = String.Format(ci, "{0:#,0}", h.doubleDeger);
                        }
                        else
                        {
                            h.doubleDeger = deger / 1000;
                            h.Deger = String.Format(ci, "{0:#,0.000}", h.doubleDeger);
                        }
                    }
                    // Alarm values come from the float table and are formatted by Birim as it
                    // stands, which DilDegistirHucre set from the translation.
                    if (h.Tip == "alarm")
                    {
                        h.doubleDeger = rwd.floatRegs[h.Adres];
                        deger = h.doubleDeger;
                        switch (h.Birim)
                        {
                            case "":
                                h.Deger = String.Format(ci, "{0:#,0.00}", deger);
                                break;
                            default:
                                h.Deger = String.Format(ci, "{0:#,0.0}", deger);
                                break;
                        }
                    }
                    // A bit row's Adres is a five-character register key followed by a two-digit
                    // bit index, so an Adres ending in 07 reads bit 7 of that register. A BitArray
                    // built from one int holds 32 flags, with bit 0 the least significant. h.Bits
                    // needs room for 32 values, and the index must be below 32.
                    if (h.Tip == "bit")
                    {
                        h.BitIndeks = Convert.ToInt32(h.Adres.Substring(h.Adres.Length - 2));
                        int value = (int)(rwd.intRegs[h.Adres.Substring(0, 5)]);
                        BitArray bits = new BitArray(new[] { value });
                        bits.CopyTo(h.Bits, 0);
                        h.Bayrak = h.Bits[h.BitIndeks];
                        // When the model has relays, the two relay flag bits are mirrored into the
                        // relay window's checkboxes. The update is queued because this may run on
                        // the worker thread. While the relay window is the active window, the
                        // update is dropped and the checkboxes keep their current state.
                        if (OzelDurumlar.Sabitler.ROLE_VARMI)
                        {
                            if (h.BitIndeks == OzelDurumlar.Sabitler.FLAG_ROLE1_INDEKS)
                            {
                                if (h.Bayrak)
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => {
                                        if (roleWin.IsActive)
                                            return;
                                        roleWin.chkRole1.IsChecked = true;
                                        roleWin.boolRole1 = true;
                                    }));
                                }
                                else
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => {
                                        if (roleWin.IsActive)
                                            return;
                                        roleWin.chkRole1.IsChecked = false;
                                        roleWin.boolRole1 = false;
                                    }));
                                }
                            }
                            if (h.BitIndeks == OzelDurumlar.Sabitler.FLAG_ROLE2_INDEKS)
                            {
                                if (h.Bayrak)
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => {
                                        if (roleWin.IsActive)
                                            return;
                                        roleWin.chkRole2.IsChecked = true;
                                        roleWin.boolRole2 = true;
                                    }));
                                }
                                else
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => {
                                        if (roleWin.IsActive)
                                            return;
                                        roleWin.chkRole2.IsChecked = false;
                                        roleWin.boolRole2 = false;
                                    }));
                                }
                            }
                        }
                    }
                    // Combo rows read the integer table, then setWin.ComboDegerGetir is called
                    // with the row and its list.
                    if (h.Tip == "combo")
                    {
                        h.doubleDeger = rwd.intRegs[h.Adres];
                        h.ComboDeger = h.doubleDeger;
                        setWin.ComboDegerGetir(h, lv);
                        // A non-zero value in a relay's combo register disables that relay's
                        // checkbox, and zero enables it. These updates are queued whether or not
                        // the relay window is active.
                        if (OzelDurumlar.Sabitler.ROLE_VARMI)
                        {
                            if (h.Adres == Utils.strAdres(OzelDurumlar.Sabitler.ROLE1_ADRESI))
                            {
                                if (h.doubleDeger != 0)
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => { roleWin.chkRole1.IsEnabled = false; }));
                                }
                                else
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => { roleWin.chkRole1.IsEnabled = true; }));
                                }
                            }
                            if (h.Adres == Utils.strAdres(OzelDurumlar.Sabitler.ROLE2_ADRESI))
                            {
                                if (h.doubleDeger != 0)
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => { roleWin.chkRole2.IsEnabled = false; }));
                                }
                                else
                                {
                                    uiDispatcher.BeginInvoke(new Action(() => { roleWin.chkRole2.IsEnabled = true; }));
                                }
                            }
                        }
                    }
                }
            }
        }
        private void DeviceModel_Click(object sender, RoutedEventArgs e)
        {
            // Each menu handler returns at once when its guarding item is disabled.
            if (!this.DeviceModel.IsEnabled)
            {
                return;
            }
            deviceWindow dw = new deviceWindow();
            dw.Owner = this;
            dw.ShowDialog();
        }
        private void CnnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CnnSettings.IsEnabled)
            {
                return;
            }
            cnnWindow dw = new cnnWindow();
            dw.Owner = this;
            dw.ShowDialog();
        }
        /// <summary>
        /// Opens the link chosen in the settings. On TCP, errors produce no alert, though
        /// OpenCnnTCP still opens the connection dialog on failure. On serial, after a successful
        /// open, the status flags (case 5) and the settings block (case 99) are read once, without
        /// error messages.
        /// </summary>
        private void OpenConnection_Click(object sender, RoutedEventArgs e)
        {
            if (!this.OpenConnection.IsEnabled)
            {
                return;
            }
            if (Data.tcpSettings.cnnTCP)
            {
                this.OpenCnnTCP(true, null);
            }
            else
            {
                this.OpenCnn(false, null);
                if (rwd.sp.IsOpen)
                {
                    Sorgula(5, false);
                    Sorgula(99, false);
                }
            }
            // Reads four registers at INFO_ADRESI and takes the first value that floatRegs
            // enumerates as the firmware version; this runs whatever the link state. If the read
            // fails, DEVICE_FIRMWARE keeps its old value. EkranHazirla then rebuilds every list,
            // so rows and combo options that depend on firmware follow the new value.
            if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.INFO_ADRESI, 4))
            {
                OzelDurumlar.Sabitler.DEVICE_FIRMWARE = rwd.floatRegs.ElementAt(0).Value;
            }
            EkranHazirla();
        }
        private void CloseConnection_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CloseConnection.IsEnabled)
            {
                return;
            }
            // Polling is cancelled before the link is closed. IsBusy clears only when the worker's
            // completion runs on this thread, so the dispatcher is let run while waiting.
            while (worker.IsBusy)
            {
                SorguDurdur();
                uiDispatcher.Invoke(new Action(() => { }), DispatcherPriority.Background);
            }
            // The branch follows Data.tcpSettings.cnnTCP as it is now.
            if (Data.tcpSettings.cnnTCP)
            {
                this.CloseCnnTCP();
            }
            else
            {
                this.CloseCnn();
            }
        }
        private void Sorgu_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Sorgu.IsEnabled)
            {
                return;
            }
            // The same sorguWin instance is shown each time, owned by this window.
            sorguWin.Owner = this;
            sorguWin.ShowDialog();
        }
        private void btnTurkish_Click(object sender, RoutedEventArgs e)
        {
            // Switches to Turkish, resets the status bar and swaps which language button is
            // enabled. The three settings lists are then refreshed so their item templates redraw
            // with the new texts.
            DilDegistir("tr-TR");
            Metodlar.StatusBarReset(this, null);
            this.btnTurkish.IsEnabled = false;
            this.btnEnglish.IsEnabled = true;
            uiDispatcher.Invoke(new Action(() => { setWin.lvBasicSettings.Items.Refresh(); setWin.lvDIOSettings.Items.Refresh(); setWin.lvScreenSettings.Items.Refresh(); }));
        }
        private void btnEnglish_Click(object sender, RoutedEventArgs e)
        {
            // English counterpart of btnTurkish_Click, with the same steps and button swap.
            DilDegistir("en-US");
            Metodlar.StatusBarReset(this, null);
            this.btnTurkish.IsEnabled = true;
            this.btnEnglish.IsEnabled = false;
            uiDispatcher.Invoke(new Action(() => { setWin.lvBasicSettings.Items.Refresh(); setWin.lvDIOSettings.Items.Refresh(); setWin.lvScreenSettings.Items.Refresh(); }));
        }
        private void cntSorguStart_Click(object sender, RoutedEventArgs e)
        {
            if (!this.cntSorguStart.IsEnabled)
            {
                return;
            }
            // Starts polling; SorguBaslat does nothing if the worker is already running.
            this.SorguBaslat();
        }
        private void cntSorguStop_Click(object sender, RoutedEventArgs e)
        {
            if (!this.cntSorguStop.IsEnabled)
            {
                return;
            }
            // Requests a stop; the loop ends at its next cancellation check.
            this.SorguDurdur();
        }
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // Guarded by DeviceSettings, which the polling loop enables after a successful read
            // and error paths disable.
            if (!this.DeviceSettings.IsEnabled)
            {
                return;
            }
            // The wait limit is 12000 passes on serial and 6000 on TCP. Each pass sleeps at least
            // 1 ms on the UI thread, so the wait lasts at least 12 s or 6 s. Each pass lets the
            // dispatcher run first, so the worker's own Invoke calls are not held up.
            int sayac = 0;
            int sayacMaks = 12000;
            if (Data.tcpSettings.cnnTCP)
            {
                sayacMaks /= 2;
            }
            // sorguBekle is cleared only in Sorgula's case 99, which the worker reaches through
            // aktifTab = 99 on its next pass. The wait therefore ends early only while polling
            // runs, and otherwise runs to the pass limit. Setting sorguDurdur makes the worker
            // leave its between-reads sleep at its next one-second check.
            sorguBekle = true;
            aktifTab = 99; //Ayarlara tıklandığında süresine bakılmaksızın hemen bilgilerin güncellenmesi için.
            Metodlar.StatusBarReset(this, null);
            Data.sorguSettings.sorguDurdur = true;
            waitWindow ww = new waitWindow(false);
            ww.Owner = this;
            ww.progWait.Visibility = Visibility.Hidden;
            ww.lblwaitMessage.Text = rm.GetString("msgWait", ci);
            ww.BorderBrush = Brushes.DarkRed;
            ww.Show();
            while (sorguBekle && sayac < sayacMaks)
            {
                uiDispatcher.Invoke(new Action(() => { Thread.Sleep(1); sayac++; }), DispatcherPriority.Background);
            }
            ww.Close();
            // Reaching the limit means the settings block never arrived. Otherwise the worker is
            // paused, the counter settings lists (which case 99 doesn't fill) are relabeled and
            // the settings dialog opens. After it closes, sorguDurdur is cleared and the worker
            // resumes.
            if (sayac < sayacMaks)
            {
                if (worker.IsBusy)
                {
                    _pauseEvent.Reset();
                }
                DilDegistirHucre(setWin.lvCounterSettings1, ci);
                DilDegistirHucre(setWin.lvCounterSettings2, ci);
                DilDegistirHucre(setWin.lvCounterSettings3, ci);
                setWin.Owner = this;
                setWin.ShowDialog();
                Data.sorguSettings.sorguDurdur = false;
                if (worker.IsBusy)
                {
                    _pauseEvent.Set();
                }
            }
            else
            {
                Metodlar.AlertGoster(rm.GetString("msgSettingsError", ci), Brushes.DarkRed, this);
                // Cleared as after the dialog, so the worker keeps waiting sorguStep between reads.
                Data.sorguSettings.sorguDurdur = false;
                aktifTab = tcKlea.SelectedIndex; //Açılma zamanı bakılmaksızın süresine bakılan sorgu listesi güncellenebilir.
            }
        }
        private void ResetValues_Click(object sender, RoutedEventArgs e)
        {
            if (!this.DeviceSettings.IsEnabled)
            {
                return;
            }
            // Same pattern around the dialog: the worker is paused only if it is running, and
            // resumed after the dialog closes.
            if (worker.IsBusy)
            {
                _pauseEvent.Reset();
            }
            resetWindow rw = new resetWindow();
            rw.Owner = this;
            rw.ShowDialog();
            if (worker.IsBusy)
            {
                _pauseEvent.Set();
            }
        }
        private void RelayControls_Click(object sender, RoutedEventArgs e)
        {
            if (!this.DeviceSettings.IsEnabled)
            {
                return;
            }
            if (worker.IsBusy)
            {
                _pauseEvent.Reset();
            }
            // The four checkbox handlers are attached on each opening, before ShowDialog.
            roleWin.chkRole1.Checked += roleWin.chkRole1_Checked;
            roleWin.chkRole1.Unchecked += roleWin.chkRole1_Unchecked;
            roleWin.chkRole2.Checked += roleWin.chkRole2_Checked;
            roleWin.chkRole2.Unchecked += roleWin.chkRole2_Unchecked;
            roleWin.Owner = this;
            roleWin.ShowDialog();
            if (worker.IsBusy)
            {
                _pauseEvent.Set();
            }
        }
        private void Info_Click(object sender, RoutedEventArgs e)
        {
            if (!this.DeviceSettings.IsEnabled)
            {
                return;
            }
            waitWindow ww = new waitWindow(false);
            ww.Owner = this;
            ww.lblwaitMessage.Text = rm.GetString("msgWait", ci);
            ww.BorderBrush = Brushes.DarkRed;
            ww.Show();
            if (worker.IsBusy)
            {
                _pauseEvent.Reset();
            }
            // Waits on the UI thread before opening the info window, for 3000 ms divided by the
            // baud index plus one, using integer division. Index 0 waits 3000 ms, 1 waits 1500 ms
            // and 3 waits 750 ms. It uses the serial baud setting even on TCP.
            System.Threading.Thread.Sleep(3000 / (Metodlar.baudRateToIndeks(Data.portSettings.baudRate) + 1));
            infoWindow iw = new infoWindow();
            iw.Owner = this;
            ww.Close();
            iw.ShowDialog();
            if (worker.IsBusy)
            {
                _pauseEvent.Set();
            }
            // Returns keyboard focus to the main window after the dialog.
            this.Focus();
        }
        private void Support_Click(object sender, RoutedEventArgs e)
        {
            supportWindow sw = new supportWindow();
            sw.Owner = this;
            sw.ShowDialog();
        }
        private void About_Click(object sender, RoutedEventArgs e)
        {
            aboutWindow aw = new aboutWindow();
            aw.Owner = this;
            aw.ShowDialog();
        }
        private void MonalyzerHelp_Click(object sender, RoutedEventArgs e)
        {
            // Writes the embedded Turkish or English help PDF to the temp folder, replacing any
            // earlier copy, and opens it with Process.Start. The language follows ci. Any
            // exception is shown in a MessageBox.
            try
            {
                string path;
                if (ci.Name == "tr-TR")
                {
                    path = Path.Combine(Path.GetTempPath(), "MonalyzerHelp_tr.pdf");
                    File.WriteAllBytes(path, Properties.Resources.MonalyzerHelp_tr);
                }
                else
                {
                    path = Path.Combine(Path.GetTempPath(), "MonalyzerHelp_eng.pdf");
                    File.WriteAllBytes(path, Properties.Resources.MonalyzerHelp_eng);
                }
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void TimerSorgu_Tick(object sender, EventArgs e)
        {
            // One-shot: starts polling, then stops the timer.
            SorguBaslat();
            TimerSorgu.Stop();
        }
        public void TimerStatus_Tick(object sender, EventArgs e)
        {
            // Clears the status bar once, after a normal message.
            Metodlar.StatusBarReset(this, null);
            TimerStatus.Stop();
        }
        public void TimerHata_Tick(object sender, EventArgs e)
        {
            // Clears the status bar once, after an error message.
            Metodlar.StatusBarReset(this, null);
            TimerHata.Stop();
        }
        private void Klea_Closing(object sender, CancelEventArgs e)
        {
            // Shutting down the application here also ends the dialogs held as fields, which exist
            // for the window's whole lifetime.
            Application.Current.Shutdown();
        }

        private void Klea_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Left Ctrl + left Alt + R shows the executing assembly's revision number.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.R))
            {
                int revNumber = Assembly.GetExecutingAssembly().GetName().Version.Revision;
                MessageBox.Show("Monalyzer Revizyon Numarası : " + revNumber, "Draverix Test Bölümü", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Disconnects, then updates menus, buttons and status through the dispatcher. Invoke runs
        /// at once on the UI thread and blocks any other calling thread until done. Query buttons
        /// change only when no poll is running, and any exception shows the TCP error alert.
        /// </summary>
        public void CloseCnnTCP()
        {
            try
            {
                rwd.disconnect();
                uiDispatcher.Invoke(new Action(() =>
                {
                    Metodlar.BaglantiGorunum(false, true, this);
                    if (!worker.IsBusy)
                    {
                        Metodlar.SorguGorunum(false, false, this);
                    }
                    Metodlar.StatusBarAlert(rm.GetString("msgTCPBaglantiKapali", ci), Brushes.DarkGreen, Brushes.LightGreen, this, null);
                    Metodlar.PortGorunum(Brushes.DarkRed, Brushes.LightCoral, this);
                    this.TimerStatus.Start();
                }));
            }
            catch (Exception)
            {
                Metodlar.AlertGoster(rm.GetString("msgTCPBaglantiHata", ci), Brushes.DarkRed, this);
            }
        }
        /// <summary>
        /// Connects with the stored timeouts. On success it sets the open state and shows a green
        /// status for 5 s. On any exception it closes the optional wait window, shows an alert
        /// unless sessizMi is set, and opens the connection dialog modally.
        /// </summary>
        public void OpenCnnTCP(bool sessizMi = false, waitWindow w = null)
        {
            try
            {
                rwd.timeout = Data.tcpSettings.resTimeout;
                rwd.connect(Data.tcpSettings.ipAdresi, Data.tcpSettings.port_tcp, true, Data.tcpSettings.cnnTimeout);
                // Removed first, so reopening the link leaves a single subscription.
                rwd.OnException -= modbusTCP_OnException;
                rwd.OnException += modbusTCP_OnException;

                Metodlar.BaglantiGorunum(true, false, this);
                if (!worker.IsBusy)
                {
                    Metodlar.SorguGorunum(false, true, this);
                }
                Metodlar.StatusBarAlert(rm.GetString("msgTCPBaglantiAcik", ci), Brushes.DarkGreen, Brushes.LightGreen, this, null);
                Metodlar.PortGorunum(Brushes.DarkGreen, Brushes.LightGreen, this);
                this.TimerStatus.Start();
            }
            catch (Exception)
            {
                if (w != null)
                    w.Close();
                if (!sessizMi)
                {
                    Metodlar.AlertGoster(rm.GetString("msgTCPBaglantiHata", ci), Brushes.DarkRed, this);
                }
                cnnWindow cw = new cnnWindow();
                cw.Owner = this;
                cw.ShowDialog();
            }
        }
        /// <summary>
        /// Handles rwd's OnException with the exception code of a failed request. Codes 1 to 6 and
        /// 10 are the standard Modbus exception codes, 20 and 253 to 255 map to further texts, and
        /// any other code leaves the message empty. On the UI thread it then flags the next read as
        /// failed, disables device settings and shows the text in red for 1 s.
        /// </summary>
        private void modbusTCP_OnException(ushort id, byte unit, byte function, byte exception)
        {
            string exc = String.Empty;
            switch (exception)
            {
                case 1: exc += rm.GetString("excIllegalFunction", ci); break;
                case 2: exc += rm.GetString("excIllegalDataAdr", ci); break;
                case 3: exc += rm.GetString("excIllegalDataVal", ci); break;
                case 4: exc += rm.GetString("excSlaveDeviceFailure", ci); break;
                case 5: exc += rm.GetString("excAck", ci); break;
                case 6: exc += rm.GetString("excSlaveIsBusy", ci); break;
                case 10: exc += rm.GetString("excGatePathUnavailable", ci); break;
                case 253: exc += rm.GetString("excExceptionNotConnected", ci); break;
                case 254: exc += rm.GetString("excExceptionConnectionLost", ci); break;
                case 255: exc += rm.GetString("excExceptionTimeout", ci); break;
                case 20: exc += rm.GetString("excInsufficientBytesReceived", ci); break;
            }
            uiDispatcher.Invoke(new Action(() =>
            {
                this.sorunluOkuma = true;
                this.DeviceSettings.IsEnabled = false;
                // When the open item is enabled, the start item is disabled as well.
                if (this.OpenConnection.IsEnabled) { this.cntSorguStart.IsEnabled = false; }
                lblStatus.Text = exc;
                lblStatus.Foreground = Brushes.DarkRed;
                statusMain.Background = Brushes.LightCoral;
                this.TimerHata.Start();
            }));
        }

        /// <summary>
        /// Closes the serial port. On success it makes the same UI changes as CloseCnnTCP, using
        /// rwd's status text and colour; on failure rwd's status is shown as an alert.
        /// </summary>
        public void CloseCnn()
        {
            if (rwd.Close())
            {
                uiDispatcher.Invoke(new Action(() =>
                {
                    Metodlar.BaglantiGorunum(false, true, this);
                    if (!worker.IsBusy)
                    {
                        Metodlar.SorguGorunum(false, false, this);
                    }
                    Metodlar.StatusBarAlert(rwd.modbusStatus, rwd.statusColor, Brushes.LightGreen, this, null);
                    Metodlar.PortGorunum(Brushes.DarkRed, Brushes.LightCoral, this);
                    this.TimerStatus.Start();
                }));
            }
            else
            {
                Metodlar.AlertGoster(rwd.modbusStatus, rwd.statusColor, this);
            }
        }
        /// <summary>
        /// Does nothing if the port is already open. With no port configured it always alerts,
        /// whatever sessizMi says, and opens the connection dialog. Otherwise it opens with the
        /// stored port, baud rate and parity, passing 1500 as the last argument, and a failure
        /// alerts unless sessizMi is set. Sorgula's serial error path calls it through the
        /// dispatcher to reopen a closed port.
        /// </summary>
        public void OpenCnn(bool sessizMi = false, waitWindow w = null)
        {
            if (rwd.sp.IsOpen)
                return;
            if (String.IsNullOrEmpty(Data.portSettings.port))
            {
                if (w != null)
                    w.Close();
                Metodlar.AlertGoster(rm.GetString("msgPortSettingsAlert", ci), Brushes.DarkRed, this);
                cnnWindow cw = new cnnWindow();
                cw.Owner = this;
                cw.ShowDialog();
                return;
            }
            if (rwd.Open(Data.portSettings.port, Data.portSettings.baudRate, Metodlar.indeksToParite(Data.portSettings.parite), 1500))
            {
                Metodlar.BaglantiGorunum(true, false, this);
                if (!worker.IsBusy)
                {
                    Metodlar.SorguGorunum(false, true, this);
                }
                Metodlar.StatusBarAlert(rwd.modbusStatus, rwd.statusColor, Brushes.LightGreen, this, null);
                Metodlar.PortGorunum(Brushes.DarkGreen, Brushes.LightGreen, this);
                this.TimerStatus.Start();
            }
            else
            {
                if (!sessizMi)
                {
                    Metodlar.AlertGoster(rwd.modbusStatus, rwd.statusColor, this);
                }
            }
        }

        public void SorguBaslat()
        {
            // Only an idle worker is started, so a second call while polling runs does nothing.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
                uiDispatcher.Invoke(new Action(() =>
                {
                    Metodlar.StatusBarAlert(rm.GetString("msgSorguBaslatildi", ci), Brushes.DarkGreen, Brushes.LightGreen, this, null);
                    Metodlar.SorguGorunum(true, false, this);
                }));
            }
        }
        public void SorguDurdur()
        {
            // Requests cancellation. The loop notices it at the top of a pass or at one of its
            // one-second sleeps, so stopping can take the current Sorgula call plus up to a
            // second. The final stopped message comes from worker_RunWorkerCompleted.
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                uiDispatcher.Invoke(new Action(() =>
                {
                    Metodlar.StatusBarAlert(rm.GetString("msgSorguDurduruluyor", ci), Brushes.DarkRed, Brushes.LightCoral, this, null);
                    Metodlar.SorguGorunum(false, true, this);
                }));
            }
        }
        /// <summary>
        /// Runs one read per pass: it waits while paused, stops if shutdown is signalled, reads the
        /// block for aktifTab, then sleeps sorguStep / 1000 whole seconds in one-second steps. For
        /// example, sorguStep 5000 sleeps five times, 2500 sleeps twice, and below 1000 the reads
        /// run back to back. sorguDurdur cuts the sleep short without stopping the loop.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!worker.CancellationPending)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                if (_shutdownEvent.WaitOne(0))
                    break;

                // A successful read re-enables device settings, which error paths disable.
                if (Sorgula(aktifTab, true))
                {
                    uiDispatcher.Invoke(new Action(() =>
                    {
                        this.DeviceSettings.IsEnabled = true;
                    }));
                }
                
                for (int i = 1; i <= Data.sorguSettings.sorguStep / 1000; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (Data.sorguSettings.sorguDurdur)
                    {
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
            // Both exit paths set Cancel, so a normal end reports as cancelled.
            e.Cancel = true;
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the worker was started from the UI thread, as SorguBaslat's callers here start
            // it, this runs on the UI thread. An exception thrown in DoWork is shown in a
            // MessageBox. After cancellation, SorguGorunum gets true as its second argument on
            // TCP, and on serial only while the port is open.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                if (Data.tcpSettings.cnnTCP)
                {
                    Metodlar.SorguGorunum(false, true, this);
                }
                else
                {
                    if (rwd.sp.IsOpen)
                    {
                        Metodlar.SorguGorunum(false, true, this);
                    }
                    else
                    {
                        Metodlar.SorguGorunum(false, false, this);
                    }
                }
                Metodlar.StatusBarAlert(rm.GetString("msgSorguDurduruldu", ci), Brushes.DarkRed, Brushes.LightCoral, this, null);
            }
            else
            {
                lblStatus.Text = e.Result.ToString();
            }
        }
        /// <summary>
        /// Reads one register block through rwd and fills the lists that show it. It returns true
        /// on success or for an unknown tab, and false on any failure. KeyNotFoundException returns
        /// false quietly. Other exceptions, including failed reads, show rwd's status and reopen a
        /// closed port on serial when mesajGoster is set; on TCP nothing is shown here. The
        /// parameter aktifTab hides the field of the same name.
        /// </summary>
        public bool Sorgula(int aktifTab, bool mesajGoster = true)
        {
            try
            {
                //Firmware at or above the CTVT limit, getting CTVT data.
                if (OzelDurumlar.Sabitler.DEVICE_FIRMWARE >= OzelDurumlar.Sabitler.SAYAC_CTVT_VERSIYON_SINIRI)
                {
                    // On newer firmware the CTVT block is read before every block, and a failed
                    // read aborts the whole call. Key "40901" must be in intRegs after this read,
                    // otherwise KeyNotFoundException ends the call with false. The flag set here
                    // drives FillDynamicData's counter branch.
                    if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.CTVT_ADRES, OzelDurumlar.Sabitler.CTVT_MIKTAR))
                    {
                        if (rwd.intRegs["40901"] == 1)
                        {
                            OzelDurumlar.Sabitler.SAYAC_CTVT_VALUE_1 = true;
                        }
                        else
                        {
                            OzelDurumlar.Sabitler.SAYAC_CTVT_VALUE_1 = false;
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                switch (aktifTab)
                {
                    case 0:
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.ANLIK_DEGERLER_ADRES, OzelDurumlar.Sabitler.ANLIK_DEGERLER_MIKTAR))
                        {
                            this.FillDynamicData(lvAnlikDegerler1);
                            this.FillDynamicData(lvAnlikDegerler2);
                            this.FillDynamicData(lvAnlikDegerler3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 1:
                        // This case takes two reads, and after each the same three lists are
                        // filled. FillDynamicData touches only rows whose register keys are in
                        // rwd's tables at that moment. If either read fails, the call aborts.
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.HARMONIK1_ADRES, OzelDurumlar.Sabitler.HARMONIK1_MIKTAR))
                        {
                            this.FillDynamicData(lvHarmonik1);
                            this.FillDynamicData(lvHarmonik2);
                            this.FillDynamicData(lvHarmonik3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.HARMONIK2_ADRES, OzelDurumlar.Sabitler.HARMONIK2_MIKTAR))
                        {
                            this.FillDynamicData(lvHarmonik1);
                            this.FillDynamicData(lvHarmonik2);
                            this.FillDynamicData(lvHarmonik3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 2:
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.MAKS_DEGERLER_ADRES, OzelDurumlar.Sabitler.MAKS_DEGERLER_MIKTAR))
                        {
                            this.FillDynamicData(lvMaksDegerler1);
                            this.FillDynamicData(lvMaksDegerler2);
                            this.FillDynamicData(lvMaksDegerler3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 3:
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.MIN_DEGERLER_ADRES, OzelDurumlar.Sabitler.MIN_DEGERLER_MIKTAR))
                        {
                            this.FillDynamicData(lvMinDegerler1);
                            this.FillDynamicData(lvMinDegerler2);
                            this.FillDynamicData(lvMinDegerler3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 4:
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.DEMAND_ADRES, OzelDurumlar.Sabitler.DEMAND_MIKTAR))
                        {
                            this.FillDynamicData(lvDemandlar1);
                            this.FillDynamicData(lvDemandlar2);
                            this.FillDynamicData(lvDemandlar3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 5:
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.BAYRAK_ADRES, OzelDurumlar.Sabitler.BAYRAK_MIKTAR))
                        {
                            this.FillDynamicData(lvStatusFlags1);
                            this.FillDynamicData(lvStatusFlags2);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 6:
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.SAYACLAR_ADRES, OzelDurumlar.Sabitler.SAYACLAR_MIKTAR))
                        {
                            this.FillDynamicData(lvCounterSettings1);
                            this.FillDynamicData(lvCounterSettings2);
                            this.FillDynamicData(lvCounterSettings3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        return true;
                    case 99:
                        // Fills six setWin lists, then on newer firmware reads the CTVT block
                        // again and refills lvBasicSettings. sorguBekle is cleared only when every
                        // read here succeeds, which ends Settings_Click's wait.
                        if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.AYARLAR_ADRES, OzelDurumlar.Sabitler.AYARLAR_MIKTAR))
                        {
                            this.FillDynamicData(setWin.lvBasicSettings);
                            this.FillDynamicData(setWin.lvDIOSettings);
                            this.FillDynamicData(setWin.lvScreenSettings);
                            this.FillDynamicData(setWin.lvAlarmSettings1);
                            this.FillDynamicData(setWin.lvAlarmSettings2);
                            this.FillDynamicData(setWin.lvAlarmSettings3);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        if (OzelDurumlar.Sabitler.DEVICE_FIRMWARE >= OzelDurumlar.Sabitler.SAYAC_CTVT_VERSIYON_SINIRI)
                        {
                            if (rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.CTVT_ADRES, OzelDurumlar.Sabitler.CTVT_MIKTAR))
                            {
                                this.FillDynamicData(setWin.lvBasicSettings);
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        sorguBekle = false;//Süresine bakmadan ayarlar ekranını hemen açabilmek için. Çünkü ayarlara girmek için aktifTab istiyordu.
                        return true;
                    // An unknown tab index reads nothing and counts as success.
                    default:
                        return true;
                }
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                // Serial failures with messages on are shown through the dispatcher. A DarkRed
                // status colour gets a light coral background and any other colour gets light
                // green, and TimerHata clears the status bar after 1 s.
                if (!Data.tcpSettings.cnnTCP)
                {
                    if (mesajGoster)
                    {
                        uiDispatcher.Invoke(new Action(() =>
                        {
                            if (!rwd.sp.IsOpen)
                            {
                                this.OpenCnn(true, null);
                            }
                            this.DeviceSettings.IsEnabled = false;
                            lblStatus.Text = rwd.modbusStatus;
                            lblStatus.Foreground = rwd.statusColor;
                            if (rwd.statusColor == Brushes.DarkRed)
                            {
                                statusMain.Background = Brushes.LightCoral;
                            }
                            else
                            {
                                statusMain.Background = Brushes.LightGreen;
                            }
                            this.TimerHata.Start();
                        }));
                    }
                }
                return false;
            }
        }
    }
}
