/*
 * Drives a settings window that shows device parameters as Hucre rows in nine ListViews, lets the
 * user edit them, export or import them as XML, and write the changed ones through mWin.rwd.
 * EditSettings_Click starts an edit session by making "RW" rows editable and attaching
 * lv_SelectionChanged; CancelSettings, or a successful SaveRegisters, ends it and detaches the
 * handler. Each row keeps a baseline in doubleDeger and the edited text in Deger, or an index in
 * ComboDeger; WriteRegisters sends only rows where the two differ, and FillCancelChanges rebuilds
 * the text from doubleDeger. Key handlers filter typing by row type, and the editMode field blocks
 * closing and the Save, Cancel and File buttons while a box is being typed in. Number text is
 * shown in the UI culture ci and switched to the separators of the current culture sysci before
 * any parsing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.IO.Ports;
using System.Windows.Controls;
using System.Xml;
using System.Globalization;
using System.Resources;
using static MonalyzerUI.Data;
using System.Windows.Media;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Threading;
using Microsoft.Win32;
using static MonalyzerUI.OzelDurumlar;

namespace MonalyzerUI
{
    /// <summary>
    /// Interaction logic for SetWindow.xaml
    /// </summary>
    public partial class setWindow : Window
    {
        /// <summary>
        /// The owning MainWindow, taken from Owner in Window_Loaded and null before that; every
        /// device call in this class goes through its rwd member.
        /// </summary>
        MainWindow mWin;

        /// <summary>
        /// ci formats and reads the text shown in the lists; sysci is the current culture, whose
        /// decimal separator Convert and Double.TryParse expect, so text is moved from ci's
        /// separators to sysci's before it is parsed.
        /// </summary>
        CultureInfo ci;
        CultureInfo sysci;
        /// <summary>
        /// Looks up localized messages; it is rebuilt on every activation so that a changed UI
        /// language takes effect.
        /// </summary>
        ResourceManager rm;

        /// <summary>
        /// The named assembly that holds the resources rm reads.
        /// </summary>
        Assembly asm = Assembly.Load("MonalyzerUI");

        /// <summary>
        /// Reused for each confirmation; a new onayWindow is created before every ShowDialog,
        /// because a WPF window that has been closed cannot be shown again.
        /// </summary>
        onayWindow onayWin;

        /// <summary>
        /// The list whose selected row was last opened for editing, so that LastLWKapat can close
        /// that row when another list is used or the session ends. ChangeModeAll,
        /// lv_SelectionChanged and txtAyarlar_LostFocus all overwrite it.
        /// </summary>
        ListView lastLW;
        /// <summary>
        /// Used as a one-shot timer: its Tick handler resets the status bar and then stops the
        /// timer. The handler and the interval are set in Window_Loaded.
        /// </summary>
        public DispatcherTimer TimerStatusAyarlar = new DispatcherTimer();

        /// <summary>
        /// Filled by PortAyarlariDegisti. Baud rate and parity hold the new combo index, or -1 when
        /// unchanged; the KOLE_ID value is the new one, or 0 when unchanged. SaveChanges_Click
        /// reads them to decide whether to reconnect.
        /// </summary>
        int degisenBaudRate;
        int degisenParite;
        byte degisenSlaveID;
        /// <summary>
        /// True while a settings TextBox is being typed in. Each key in txtAyarlar_KeyDown sets it;
        /// Return, Escape or loss of focus clears it. Window_Closing refuses to close while it is
        /// set.
        /// </summary>
        bool editMode;

        public setWindow()
        {
            InitializeComponent();

            this.ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            this.sysci = System.Threading.Thread.CurrentThread.CurrentCulture;

            // Example: a UI culture whose TwoLetterISOLanguageName is "tr" gives the resource base
            // name "MonalyzerUI.lang.tr".
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Owner is read at load time, so the window must be given a MainWindow owner before it
            // is shown; any other owner type makes this cast throw.
            mWin = (MainWindow)this.Owner;
            // The timer is not started here. The 5000 ms interval is how long a status message
            // stays before TimerStatusAyarlar_Tick clears it.
            TimerStatusAyarlar.Tick += TimerStatusAyarlar_Tick;
            TimerStatusAyarlar.Interval = TimeSpan.FromMilliseconds(5000);
        }

        /// <summary>
        /// Rereads both cultures and rebuilds rm on each activation, so messages follow a language
        /// change made while this window was hidden or in the background.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            this.ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            this.sysci = System.Threading.Thread.CurrentThread.CurrentCulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
        }

        /// <summary>
        /// Closing never destroys the window: e.Cancel is always set and the window is hidden, so
        /// the same instance and its state can be shown again. While a box is mid-edit the close is
        /// refused outright. Otherwise the session is cancelled and the owner's aktifTab gets the
        /// selected index of tcKlea.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (editMode)
            {
                e.Cancel = true;
                return;
            }

            // Discards unsaved edits and locks the rows before hiding, so reopening shows the
            // values rebuilt from doubleDeger with editing off.
            CancelSettings();

            e.Cancel = true;
            if (mWin != null)
            {
                mWin.aktifTab = mWin.tcKlea.SelectedIndex;
            }
            this.Hide();
        }

        /// <summary>
        /// Writes one element named Header, containing a Cell element (Adres, Deger) for each
        /// exportable row of lv. A row is skipped when rwHucreDurum is false, which holds for every
        /// row outside an edit session. It is also skipped when it is the baud rate or KOLE_ID row,
        /// or when it is the SIFRE_ADRESI row still showing SIFRE_MASKE.
        /// </summary>
        private void ListeXMLYaz(XmlTextWriter yaz, string Header, ListView lv)
        {
            string val = string.Empty;

            yaz.WriteStartElement(Header);
            foreach (Hucre h in lv.Items)
            {
                if (h.Adres == Utils.strAdres(Sabitler.SIFRE_ADRESI) && h.Deger == Sabitler.SIFRE_MASKE)
                {
                    continue;
                }

                // A file made here therefore carries no baud rate or KOLE_ID value, so importing
                // it leaves those rows as they are.
                if (h.rwHucreDurum == false || h.Adres == Utils.strAdres(Sabitler.BAUDRATE_ADRES) || h.Adres == Utils.strAdres(Sabitler.KOLE_ID_ADRES))
                {
                    continue;
                }

                yaz.WriteStartElement("Cell");
                yaz.WriteElementString("Adres", h.Adres);

                // Combo rows store their selection index rather than the shown text, so an import
                // restores the choice whatever the display language.
                if (h.Tip == "combo")
                {
                    yaz.WriteElementString("Deger", h.ComboDeger.ToString());
                }
                else
                {
                    // Example with a German UI culture and an English current culture: "1.234,5"
                    // loses its group separator to give "1234,5", and the decimal comma then
                    // becomes a dot, giving "1234.5". The file thus holds plain current-culture
                    // numbers with no grouping.
                    val = h.Deger;
                    val = val.Replace(ci.NumberFormat.NumberGroupSeparator, "");
                    val = val.Replace(ci.NumberFormat.NumberDecimalSeparator, sysci.NumberFormat.NumberDecimalSeparator);
                    yaz.WriteElementString("Deger", val);
                }

                yaz.WriteEndElement();
            }
            yaz.WriteEndElement();
        }

        /// <summary>
        /// Copies values from the Cell nodes selected by xpath into the rows of lv. A node is
        /// applied to each editable row whose Adres equals its Adres text, and nodes that match no
        /// editable row are ignored. A node without Adres or Deger, or a number that can't be
        /// parsed, throws; the caller shows the message, and rows updated before the failure keep
        /// their new values.
        /// </summary>
        private void ListeXMLOku(XmlDocument xml, string xpath, ListView lv)
        {
            decimal val;
            string val2;

            XmlNodeList nodeList = xml.SelectNodes(xpath);
            foreach (XmlNode node in nodeList)
            {
                foreach (Hucre h in lv.Items)
                {
                    if (h.rwHucreDurum == false || node["Adres"].InnerText != h.Adres)
                    {
                        continue;
                    }

                    string str = node["Deger"].InnerText;
                    val2 = str;
                    // Both '.' and ',' become the current culture's decimal separator, so a file
                    // written under either convention parses with Convert, which reads in the
                    // current culture. Example: "12,5" and "12.5" both give 12.5 on an English
                    // system.
                    val2 = val2.Replace(".", sysci.NumberFormat.NumberDecimalSeparator);
                    val2 = val2.Replace(",", sysci.NumberFormat.NumberDecimalSeparator);

                    if (h.Tip == "float")
                    {
                        val = Convert.ToDecimal(val2);
                        // Values are formatted again in the UI culture. "#,0.0" groups thousands
                        // and keeps one decimal, so 1234.56 shows as "1,234.6" in English.
                        h.Deger = string.Format(ci, "{0:#,0.0}", val);
                    }
                    else if (h.Tip == "integer")
                    {
                        val = Convert.ToDecimal(str);
                        h.Deger = string.Format(ci, "{0:#,0}", val);
                    }
                    else if (h.Tip == "counter")
                    {
                        val = Convert.ToDecimal(val2);

                        // The file holds the value as ListeXMLYaz took it from the cell, already
                        // in thousands where the CTVT flag asks for it.
                        if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            h.Deger = string.Format(ci, "{0:#,0}", val);
                        }
                        else
                        {
                            h.Deger = string.Format(ci, "{0:#,0.000}", val);
                        }
                    }
                    else if (h.Tip == "alarm")
                    {
                        val = Convert.ToDecimal(val2);

                        // Alarm rows with no unit show two decimals and those with a unit show
                        // one, the same as FillCancelChanges and the Escape branch of
                        // InputCharCheck.
                        if (h.Birim == "")
                        {
                            h.Deger = string.Format(ci, "{0:#,0.00}", val);
                        }
                        else
                        {
                            h.Deger = string.Format(ci, "{0:#,0.0}", val);
                        }
                    }
                    else if (h.Tip == "combo")
                    {
                        // The index goes into ComboDeger, and ComboDegerGetir then sets the shown
                        // text from the row's list. For the DO1 and DO2 parameter rows it also
                        // sets the unit of the matching ORAN row.
                        h.ComboDeger = Convert.ToSingle(str);
                        ComboDegerGetir(h, lv);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a target file and writes the nine lists as sections under a Settings root.
        /// Cancelling the dialog leaves fileName null and ends the method without writing anything.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            string fileName = null;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.RestoreDirectory = true;
            dlg.Filter = "Xml documents (.xml)|*.xml";
            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.FileName;
            }

            if (fileName == null)
            {
                return;
            }

            // UTF-8 output with indentation; the file is created, or overwritten, when the writer
            // is constructed.
            XmlTextWriter yaz = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
            yaz.Formatting = Formatting.Indented;
            try
            {
                yaz.WriteStartDocument();

                yaz.WriteStartElement("Settings");
                // These section names must match the XPaths used in Import_Click, or an exported
                // file will not read back.
                ListeXMLYaz(yaz, "BasicSettings", lvBasicSettings);
                ListeXMLYaz(yaz, "DIOSettings", lvDIOSettings);
                ListeXMLYaz(yaz, "CounterSettings1", lvCounterSettings1);
                ListeXMLYaz(yaz, "CounterSettings2", lvCounterSettings2);
                ListeXMLYaz(yaz, "CounterSettings3", lvCounterSettings3);
                ListeXMLYaz(yaz, "AlarmSettings1", lvAlarmSettings1);
                ListeXMLYaz(yaz, "AlarmSettings2", lvAlarmSettings2);
                ListeXMLYaz(yaz, "AlarmSettings3", lvAlarmSettings3);
                ListeXMLYaz(yaz, "ScreenSettings", lvScreenSettings);
                yaz.WriteEndElement();

                // Closing the writer flushes the document. The success message below is reached
                // only when nothing above threw.
                yaz.Close();
                Console.WriteLine("XML dosyası oluşturuldu ve veriler eklendi.");
            }
            catch (Exception ex)
            {
                Metodlar.AlertGoster(ex.Message, Brushes.Red, this);
                return;
            }

            Metodlar.StatusBarAlert(rm.GetString("msgFileSaveSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);
        }

        /// <summary>
        /// Loads a chosen XML file and copies its values into the lists; nothing is sent to the
        /// device here. ListeXMLOku only touches rows with rwHucreDurum set, so an import only has
        /// an effect during an edit session, and the values reach the device only once Save is
        /// pressed.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            string fileName = null;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.RestoreDirectory = true;
            dlg.Filter = "Xml documents (.xml)|*.xml";
            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.FileName;
            }

            if (fileName == null)
            {
                return;
            }

            XmlDocument xml = new XmlDocument();
            // With no resolver, the loader does not fetch any external DTD or entity that the file
            // refers to.
            xml.XmlResolver = null;
            try
            {
                xml.Load(fileName);
                // Each list reads its own section. A missing section selects no nodes and leaves
                // that list unchanged.
                ListeXMLOku(xml, "/Settings/BasicSettings/Cell", lvBasicSettings);
                ListeXMLOku(xml, "/Settings/DIOSettings/Cell", lvDIOSettings);
                ListeXMLOku(xml, "/Settings/CounterSettings1/Cell", lvCounterSettings1);
                ListeXMLOku(xml, "/Settings/CounterSettings2/Cell", lvCounterSettings2);
                ListeXMLOku(xml, "/Settings/CounterSettings3/Cell", lvCounterSettings3);
                ListeXMLOku(xml, "/Settings/AlarmSettings1/Cell", lvAlarmSettings1);
                ListeXMLOku(xml, "/Settings/AlarmSettings2/Cell", lvAlarmSettings2);
                ListeXMLOku(xml, "/Settings/AlarmSettings3/Cell", lvAlarmSettings3);
                ListeXMLOku(xml, "/Settings/ScreenSettings/Cell", lvScreenSettings);
            }
            catch (Exception ex)
            {
                Metodlar.AlertGoster(ex.Message, Brushes.Red, this);
                return;
            }

            Metodlar.StatusBarAlert(rm.GetString("msgFileReadSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);

            // Imported values now differ from doubleDeger in the rows only, so Save is enabled to
            // let them be written.
            SaveChanges.IsEnabled = true;
        }

        /// <summary>
        /// Starts an edit session. Edit is disabled and Cancel, Save and File are enabled, then
        /// each list's "RW" rows become editable and lv_SelectionChanged is attached. Disabling
        /// Edit keeps the handlers from being attached twice. The combo key and selection handlers
        /// also check it to tell whether a session is running.
        /// </summary>
        private void EditSettings_Click(object sender, RoutedEventArgs e)
        {
            this.EditSettings.IsEnabled = false;
            this.CancelChanges.IsEnabled = true;
            this.SaveChanges.IsEnabled = true;
            this.FileSettings.IsEnabled = true;

            ChangeModeAll(true, lvBasicSettings, "RW");
            lvBasicSettings.SelectionChanged += lv_SelectionChanged;

            ChangeModeAll(true, lvDIOSettings, "RW");
            lvDIOSettings.SelectionChanged += lv_SelectionChanged;

            ChangeModeAll(true, lvCounterSettings1, "RW");
            ChangeModeAll(true, lvCounterSettings2, "RW");
            ChangeModeAll(true, lvCounterSettings3, "RW");
            lvCounterSettings1.SelectionChanged += lv_SelectionChanged;
            lvCounterSettings2.SelectionChanged += lv_SelectionChanged;
            lvCounterSettings3.SelectionChanged += lv_SelectionChanged;

            ChangeModeAll(true, lvAlarmSettings1, "RW");
            ChangeModeAll(true, lvAlarmSettings2, "RW");
            ChangeModeAll(true, lvAlarmSettings3, "RW");
            lvAlarmSettings1.SelectionChanged += lv_SelectionChanged;
            lvAlarmSettings2.SelectionChanged += lv_SelectionChanged;
            lvAlarmSettings3.SelectionChanged += lv_SelectionChanged;

            ChangeModeAll(true, lvScreenSettings, "RW");
            lvScreenSettings.SelectionChanged += lv_SelectionChanged;
        }

        /// <summary>
        /// Ends an edit session without writing anything. The open row is closed first, while
        /// lastLW still names it, because the ChangeModeAll calls that follow overwrite lastLW.
        /// Each list's RW rows are then locked, their text is rebuilt from doubleDeger, and
        /// lv_SelectionChanged is detached.
        /// </summary>
        void CancelSettings()
        {
            this.EditSettings.IsEnabled = true;
            this.CancelChanges.IsEnabled = false;
            this.SaveChanges.IsEnabled = false;
            this.FileSettings.IsEnabled = false;

            LastLWKapat(lastLW);

            ChangeModeAll(false, lvBasicSettings, "RW");
            FillCancelChanges(lvBasicSettings);
            lvBasicSettings.SelectionChanged -= lv_SelectionChanged;

            ChangeModeAll(false, lvDIOSettings, "RW");
            FillCancelChanges(lvDIOSettings);
            lvDIOSettings.SelectionChanged -= lv_SelectionChanged;

            ChangeModeAll(false, lvCounterSettings1, "RW");
            FillCancelChanges(lvCounterSettings1);
            ChangeModeAll(false, lvCounterSettings2, "RW");
            FillCancelChanges(lvCounterSettings2);
            ChangeModeAll(false, lvCounterSettings3, "RW");
            FillCancelChanges(lvCounterSettings3);
            lvCounterSettings1.SelectionChanged -= lv_SelectionChanged;
            lvCounterSettings2.SelectionChanged -= lv_SelectionChanged;
            lvCounterSettings3.SelectionChanged -= lv_SelectionChanged;

            ChangeModeAll(false, lvAlarmSettings1, "RW");
            FillCancelChanges(lvAlarmSettings1);
            ChangeModeAll(false, lvAlarmSettings2, "RW");
            FillCancelChanges(lvAlarmSettings2);
            ChangeModeAll(false, lvAlarmSettings3, "RW");
            FillCancelChanges(lvAlarmSettings3);
            lvAlarmSettings1.SelectionChanged -= lv_SelectionChanged;
            lvAlarmSettings2.SelectionChanged -= lv_SelectionChanged;
            lvAlarmSettings3.SelectionChanged -= lv_SelectionChanged;

            ChangeModeAll(false, lvScreenSettings, "RW");
            FillCancelChanges(lvScreenSettings);
            lvScreenSettings.SelectionChanged -= lv_SelectionChanged;
        }

        private void CancelChanges_Click(object sender, RoutedEventArgs e)
        {
            CancelSettings();
        }

        /// <summary>
        /// Asks rwd to save and reset. A false result and an exception take the same path: rwd's
        /// status text is shown in its color and false is returned. On success the owner's roleWin
        /// has boolRole1 and boolRole2 cleared and chkRole1 and chkRole2 unchecked.
        /// </summary>
        bool SaveAndReset()
        {
            try
            {
                if (!mWin.rwd.SaveSettingsAndReset()) { throw new Exception(); }
            }
            catch (Exception)
            {
                Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                return false;
            }

            mWin.roleWin.boolRole1 = false;
            mWin.roleWin.boolRole2 = false;
            mWin.roleWin.chkRole1.IsChecked = false;
            mWin.roleWin.chkRole2.IsChecked = false;

            return true;
        }

        /// <summary>
        /// Returns whether writing may go ahead. A read that fails or throws is ignored and leaves
        /// deger at 0, which lets the save continue. A read of 1 shows a modal sifreWindow, and its
        /// Onaylandi decides; any other value also lets the save continue.
        /// </summary>
        public bool AyarKorumaKapat()
        {
            ushort deger = 0;

            try
            {
                if (!mWin.rwd.AyarKorumaOku(ref deger)) { throw new Exception(); }
            }
            catch (Exception)
            { }

            if (deger == 1)
            {
                sifreWindow sw = new sifreWindow();
                sw.Owner = this;
                sw.ShowDialog();

                if (sw.Onaylandi) { return true; }
                else { return false; }
            }

            return true;
        }

        /// <summary>
        /// Calls SayacAktivasyon. False, or an exception, shows rwd's status message and returns
        /// false, which stops SaveRegisters before any register is written.
        /// </summary>
        bool SayacAktifYap()
        {
            try
            {
                if (!mWin.rwd.SayacAktivasyon()) { throw new Exception(); }
            }
            catch (Exception)
            {
                Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends each changed non-"RO" row of lv as a single register write, and returns false at
        /// the first empty value or the first failed write. A row counts as changed when its parsed
        /// text, or ComboDeger for combos, differs from doubleDeger; unchanged rows send nothing.
        /// Writes made before a failure stay on the device.
        /// </summary>
        bool WriteRegisters(ListView lv)
        {
            int iTempAdres;
            ushort usTempAdres;
            uint value = 0;

            string str;
            bool degisiklikVar = false;

            float temp;
            byte[] Bytes;

            foreach (Hucre h in lv.Items)
            {
                if (h.rwHucre != "RO")
                {
                    // Cell addresses use 4xxxx numbering, and subtracting 40001 gives the
                    // zero-based register offset: "40010" becomes 9.
                    iTempAdres = Convert.ToInt32(h.Adres) - 40001;
                    usTempAdres = Convert.ToUInt16(iTempAdres);

                    // An empty value stops this list, and with it the whole save, without showing
                    // an alert.
                    if (h.Deger == "")
                    {
                        return false;
                    }

                    str = h.Deger;
                    // Turns the UI-formatted text into current-culture form for Convert, in the
                    // same way as ListeXMLYaz.
                    str = str.Replace(ci.NumberFormat.NumberGroupSeparator, "");
                    str = str.Replace(ci.NumberFormat.NumberDecimalSeparator, sysci.NumberFormat.NumberDecimalSeparator);

                    // The SIFRE_ADRESI row is skipped while it shows SIFRE_MASKE, so the mask text
                    // itself is never sent.
                    if (h.Adres == Utils.strAdres(Sabitler.SIFRE_ADRESI) && h.Deger == Sabitler.SIFRE_MASKE)
                    {
                        continue;
                    }

                    if (h.Tip == "float" || h.Tip == "alarm")
                    {
                        // Float and alarm rows go out as the IEEE 754 bit pattern of the
                        // single-precision value, so 1.0 is sent as 0x3F800000.
                        temp = Convert.ToSingle(str);
                        if (temp != h.doubleDeger)
                        {
                            Bytes = new byte[4];

                            Buffer.BlockCopy(new float[] { temp }, 0, Bytes, 0, 4);
                            value = BitConverter.ToUInt32(Bytes, 0);
                            degisiklikVar = true;
                        }
                    }
                    else if (h.Tip == "integer")
                    {
                        double dTemp = Convert.ToDouble(str);
                        if (dTemp != h.doubleDeger)
                        {
                            value = Convert.ToUInt32(str);
                            degisiklikVar = true;
                        }
                    }
                    else if (h.Tip == "counter")
                    {
                        // Counter rows go out as whole numbers. On firmware at or above
                        // SAYAC_KWH_VERSIYON_SINIRI with SAYAC_CTVT_VALUE_1 set, 12.5 becomes
                        // 12500. On older firmware, 12.345 becomes 12345. On newer firmware with
                        // the flag clear, the typed value is sent as is.
                        double dblTemp = Convert.ToDouble(str);

                        if (dblTemp != h.doubleDeger)
                        {
                            if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                            {
                                if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                                {
                                    dblTemp *= 1000;
                                }
                                value = Convert.ToUInt32(dblTemp);
                            }
                            else
                            {
                                value = Convert.ToUInt32(dblTemp * 1000);
                            }
                            degisiklikVar = true;
                        }
                    }
                    else if (h.Tip == "combo")
                    {
                        // Combos send the index of the selected entry.
                        if (h.ComboDeger != h.doubleDeger)
                        {
                            value = Convert.ToUInt32(h.ComboDeger);
                            degisiklikVar = true;
                        }
                    }

                    try
                    {
                        if (degisiklikVar == true)
                        {
                            if (!mWin.rwd.WriteRegisters(usTempAdres, value))
                            {
                                throw new Exception();
                            }
                            // Cleared so that the next row is written only if it changed too;
                            // value is assigned again before each write.
                            degisiklikVar = false;
                        }
                    }
                    catch (Exception)
                    {
                        Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the full save in a fixed order: the protection check, counter activation, the nine
        /// lists, then SaveAndReset. The first false stops the chain with edit mode still on, so
        /// the user can retry. Only after SaveAndReset succeeds are all RW rows locked and
        /// lv_SelectionChanged detached.
        /// </summary>
        bool SaveRegisters()
        {
            if (AyarKorumaKapat() == false)
            {
                return false;
            }

            if (SayacAktifYap() == false)
            {
                return false;
            }

            if (WriteRegisters(lvBasicSettings) == false)
            {
                return false;
            }
            if (WriteRegisters(lvDIOSettings) == false)
            {
                return false;
            }
            if (WriteRegisters(lvCounterSettings1) == false)
            {
                return false;
            }
            if (WriteRegisters(lvCounterSettings2) == false)
            {
                return false;
            }
            if (WriteRegisters(lvCounterSettings3) == false)
            {
                return false;
            }
            if (WriteRegisters(lvAlarmSettings1) == false)
            {
                return false;
            }
            if (WriteRegisters(lvAlarmSettings2) == false)
            {
                return false;
            }
            if (WriteRegisters(lvAlarmSettings3) == false)
            {
                return false;
            }
            if (WriteRegisters(lvScreenSettings) == false)
            {
                return false;
            }

            if (SaveAndReset() == false)
            {
                return false;
            }

            ChangeModeAll(false, lvBasicSettings, "RW");
            ChangeModeAll(false, lvDIOSettings, "RW");
            ChangeModeAll(false, lvCounterSettings1, "RW");
            ChangeModeAll(false, lvCounterSettings2, "RW");
            ChangeModeAll(false, lvCounterSettings3, "RW");
            ChangeModeAll(false, lvAlarmSettings1, "RW");
            ChangeModeAll(false, lvAlarmSettings2, "RW");
            ChangeModeAll(false, lvAlarmSettings3, "RW");
            ChangeModeAll(false, lvScreenSettings, "RW");

            lvBasicSettings.SelectionChanged -= lv_SelectionChanged;
            lvDIOSettings.SelectionChanged -= lv_SelectionChanged;
            lvCounterSettings1.SelectionChanged -= lv_SelectionChanged;
            lvCounterSettings2.SelectionChanged -= lv_SelectionChanged;
            lvCounterSettings3.SelectionChanged -= lv_SelectionChanged;
            lvAlarmSettings1.SelectionChanged -= lv_SelectionChanged;
            lvAlarmSettings2.SelectionChanged -= lv_SelectionChanged;
            lvAlarmSettings3.SelectionChanged -= lv_SelectionChanged;
            lvScreenSettings.SelectionChanged -= lv_SelectionChanged;

            return true;
        }

        /// <summary>
        /// Compares the baud rate, KOLE_ID and parity rows of lvBasicSettings with their
        /// doubleDeger, and records either the new values or the unchanged markers in the degisen
        /// fields. Returns true if at least one differs. Baud rate and parity stay combo indexes,
        /// and SaveChanges_Click turns the baud index into a rate with Metodlar.indeksToBaudRate.
        /// </summary>
        bool PortAyarlariDegisti()
        {
            bool degisti = false;
            foreach (Hucre h in this.lvBasicSettings.Items)
            {
                if (h.Adres == Utils.strAdres(Sabitler.BAUDRATE_ADRES))
                {
                    if (h.ComboDeger != h.doubleDeger)
                    {
                        this.degisenBaudRate = (int)h.ComboDeger;
                        degisti = true;
                    }
                    else
                    {
                        this.degisenBaudRate = -1;
                    }
                }
                
                if(h.Adres == Utils.strAdres(Sabitler.KOLE_ID_ADRES))
                {
                    // KOLE_ID is compared as text: doubleDeger 5 formats as "5", so a row still
                    // showing "5" counts as unchanged.
                    if (h.Deger != h.doubleDeger.ToString())
                    {
                        this.degisenSlaveID = Convert.ToByte(h.Deger);
                        degisti = true;
                    }
                    else
                    {
                        this.degisenSlaveID = 0;
                    }
                }
                
                if(h.Adres == Utils.strAdres(Sabitler.PARITE_ADRES))
                {
                    if (h.ComboDeger != h.doubleDeger)
                    {
                        this.degisenParite = (int)h.ComboDeger;
                        degisti = true;
                    }
                    else
                    {
                        this.degisenParite = -1;
                    }
                }
                
            }
            if (!degisti)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks for confirmation, then saves through SaveRegisters while a wait window is shown,
        /// taking one of three paths. Over TCP with port changes, a baud or parity change needs a
        /// second confirmation before anything is written, and a KOLE_ID change can reopen the TCP
        /// link with the new ID. Over TCP without port changes it saves and polls. Over serial it
        /// saves first and then offers to reopen the port with the new settings.
        /// </summary>
        private void SaveChanges_Click(object sender, RoutedEventArgs e)
        {
            #region Teknik12042018
            // Returns at once while Save is disabled, for example while a box is being typed in.
            if (this.SaveChanges.IsEnabled == false)
            {
                return;
            }
            // otoReconfig marks a confirmed baud or parity change over TCP; it skips the polling
            // after the save and closes the window at the end. sorguLimit caps each polling loop
            // at 10 calls.
            bool otoReconfig = false;
            int sorguLimit = 0;
            // Clears the selection and rwEditDurum of the row being edited before the dialog
            // opens.
            LastLWKapat(this.lastLW);

            this.onayWin = new onayWindow();
            this.onayWin.lblOnayMessage.Text = this.rm.GetString("msgSaveOnay", this.ci);
            this.onayWin.Owner = this;
            this.onayWin.ShowDialog();

            if (this.onayWin.Onaylandi == true)
            {
                // The wait window is non-modal (Show, not ShowDialog), so the code below runs
                // while it is on screen; every branch below closes it before returning.
                waitWindow w = new waitWindow(false);
                w.Owner = this;

                w.progWait.Visibility = System.Windows.Visibility.Visible;
                w.lblwaitMessage.Text = this.rm.GetString("msgWait", this.ci);
                w.BorderBrush = System.Windows.Media.Brushes.DarkRed;
                w.Show();

                // tcpSettings.cnnTCP chooses the TCP paths; otherwise the serial settings in
                // portSettings are used.
                if (tcpSettings.cnnTCP)
                {
                    if (this.PortAyarlariDegisti())
                    {
                        // Only a baud rate or parity change asks about the gateway; a KOLE_ID
                        // change alone goes straight to the save. Declining returns before any
                        // register is written and leaves edit mode on.
                        if (this.degisenBaudRate != -1 || this.degisenParite != -1)
                        {
                            this.onayWin = new onayWindow();
                            this.onayWin.lblOnayMessage.Text = this.rm.GetString("msgGatewayDegistiOnay", this.ci);
                            this.onayWin.Owner = this;
                            this.onayWin.ShowDialog();
                            if (this.onayWin.Onaylandi)
                            {
                                otoReconfig = true;
                            }
                            else
                            {
                                w.Close();
                                this.Focus();
                                return;
                            }
                        }
                        if (SaveRegisters())
                        {
                            this.EditSettings.IsEnabled = true;
                            this.CancelChanges.IsEnabled = false;
                            this.SaveChanges.IsEnabled = false;
                            this.FileSettings.IsEnabled = false;

                            // After a successful save over TCP, a KOLE_ID change can be applied to
                            // the link: the new ID is stored in tcpSettings, cnnWindow.DosyaYaz is
                            // called, and the TCP connection is closed and reopened. Declining
                            // still reports success, because the registers are already written.
                            if (this.degisenSlaveID != 0)
                            {
                                this.onayWin = new onayWindow();
                                this.onayWin.lblOnayMessage.Text = this.rm.GetString("msgPortDegistiOnay", this.ci);
                                this.onayWin.Owner = this;
                                this.onayWin.ShowDialog();
                                if (this.onayWin.Onaylandi)
                                {
                                    tcpSettings.slaveID_tcp = this.degisenSlaveID;
                                    cnnWindow.DosyaYaz();
                                    mWin.CloseCnnTCP();
                                    mWin.OpenCnnTCP(false, null);
                                    mWin.PortDurumuGoster();
                                }
                                else
                                {
                                    w.Close();
                                    Metodlar.StatusBarAlert(this.rm.GetString("msgSaveSuccess", this.ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);
                                    this.Focus();
                                    return;
                                }
                            }
                            // Polls with Sorgula(99, true) while mWin.sorguBekle stays true, at
                            // most 10 times; the loop ends early only when sorguBekle becomes
                            // false.
                            if (!otoReconfig)
                            {
                                mWin.sorguBekle = true;
                                while (mWin.sorguBekle == true && sorguLimit < 10)
                                {
                                    mWin.Sorgula(99, true);
                                    sorguLimit++;
                                }
                            }
                            w.Close();
                            Metodlar.StatusBarAlert(this.rm.GetString("msgSaveSuccess", this.ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);
                            this.Focus();
                            // After a confirmed gateway change the user is told, and Close then
                            // goes through Window_Closing, which, with no edit in progress, runs
                            // CancelSettings and hides the window.
                            if (otoReconfig)
                            {
                                Metodlar.AlertGoster("\n" + this.rm.GetString("msgGatewayDegistiAlert", this.ci), Brushes.DarkRed, this);

                                this.Close();
                            }
                        }
                        else
                        {
                            // On a failed save the session buttons are restored, so the user can
                            // correct the values and save again.
                            this.EditSettings.IsEnabled = false;
                            this.CancelChanges.IsEnabled = true;
                            this.SaveChanges.IsEnabled = true;
                            this.FileSettings.IsEnabled = true;
                            w.Close();
                            Metodlar.StatusBarAlert(this.rm.GetString("msgSaveError", this.ci), Brushes.DarkRed, Brushes.LightCoral, null, this);
                            this.Focus();
                            return;
                        }
                    }
                    else
                    {
                        if (SaveRegisters())
                        {
                            this.EditSettings.IsEnabled = true;
                            this.CancelChanges.IsEnabled = false;
                            this.SaveChanges.IsEnabled = false;
                            this.FileSettings.IsEnabled = false;
                            mWin.sorguBekle = true;
                            while (mWin.sorguBekle == true && sorguLimit < 10)
                            {
                                mWin.Sorgula(99, true);
                                sorguLimit++;
                            }
                            w.Close();
                            Metodlar.StatusBarAlert(this.rm.GetString("msgSaveSuccess", this.ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);
                            this.Focus();
                            return;
                        }
                        else
                        {
                            this.EditSettings.IsEnabled = false;
                            this.CancelChanges.IsEnabled = true;
                            this.SaveChanges.IsEnabled = true;
                            this.FileSettings.IsEnabled = true;
                            w.Close();
                            Metodlar.StatusBarAlert(this.rm.GetString("msgSaveError", this.ci), Brushes.DarkRed, Brushes.LightCoral, null, this);
                            this.Focus();
                            return;
                        }
                    }
                }
                else
                {
                    if (SaveRegisters())
                    {
                        this.EditSettings.IsEnabled = true;
                        this.CancelChanges.IsEnabled = false;
                        this.SaveChanges.IsEnabled = false;
                        this.FileSettings.IsEnabled = false;

                        // Serial path: the settings are saved first and the port change is offered
                        // afterwards. Fields still holding their unchanged markers are not copied
                        // into portSettings. After DosyaYaz the connection is closed and reopened
                        // with the new values.
                        if (this.PortAyarlariDegisti())
                        {
                            this.onayWin = new onayWindow();
                            this.onayWin.lblOnayMessage.Text = this.rm.GetString("msgPortDegistiOnay", this.ci);
                            this.onayWin.Owner = this;
                            this.onayWin.ShowDialog();
                            if (this.onayWin.Onaylandi)
                            {
                                if (this.degisenBaudRate != -1)
                                {
                                    // degisenBaudRate holds a combo index, which is turned into a
                                    // rate here.
                                    portSettings.baudRate = Metodlar.indeksToBaudRate(this.degisenBaudRate);
                                }
                                if (this.degisenSlaveID != 0)
                                {
                                    portSettings.slaveID = this.degisenSlaveID;
                                }
                                if (this.degisenParite != -1)
                                {
                                    portSettings.parite = this.degisenParite;
                                }
                                cnnWindow.DosyaYaz();
                                mWin.CloseCnn();
                                mWin.OpenCnn(false, null);
                                mWin.PortDurumuGoster();
                            }
                            else
                            {
                                w.Close();

                                Metodlar.StatusBarAlert(this.rm.GetString("msgSaveSuccess", this.ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);
                                this.Focus();
                                return;
                            }
                        }

                        // Retries Sorgula until it returns true, at most 10 times with a 1 ms
                        // sleep between tries; success is reported whatever the last result was.
                        while (!mWin.Sorgula(99, true) && sorguLimit < 10)
                        {
                            System.Threading.Thread.Sleep(1);
                            sorguLimit++;
                        }

                        w.Close();
                        Metodlar.StatusBarAlert(this.rm.GetString("msgSaveSuccess", this.ci), Brushes.DarkGreen, Brushes.LightGreen, null, this);
                        this.Focus();
                        return;
                    }
                    else
                    {
                        this.EditSettings.IsEnabled = false;
                        this.CancelChanges.IsEnabled = true;
                        this.SaveChanges.IsEnabled = true;
                        this.FileSettings.IsEnabled = true;
                        w.Close();
                        Metodlar.StatusBarAlert(this.rm.GetString("msgSaveError", this.ci), Brushes.DarkRed, Brushes.LightCoral, null, this);
                        this.Focus();
                        return;
                    }
                }
            }
            else
            {
                // Save was not confirmed, so edit mode stays on with its buttons enabled.
                this.EditSettings.IsEnabled = false;
                this.CancelChanges.IsEnabled = true;
                this.SaveChanges.IsEnabled = true;
                this.FileSettings.IsEnabled = true;
                this.Focus();
            }
            #endregion
        }

        /// <summary>
        /// Clears the status bar and stops the timer, so each start produces a single reset after
        /// the interval.
        /// </summary>
        void TimerStatusAyarlar_Tick(object sender, EventArgs e)
        {
            Metodlar.StatusBarReset(null, this);
            this.TimerStatusAyarlar.Stop();
        }

        /// <summary>
        /// Rebuilds each row's shown text from doubleDeger in the UI culture, throwing away typed
        /// or imported values. Combo rows get ComboDeger set back to doubleDeger, and
        /// ComboDegerGetir refreshes their text and any DO units.
        /// </summary>
        public void FillCancelChanges(ListView lv)
        {
            foreach (Hucre h in lv.Items)
            {
                if (h.Tip == "float")
                {
                    h.Deger = string.Format(ci, "{0:#,0.0}", h.doubleDeger);
                }
                else if (h.Tip == "integer")
                {
                    // The SIFRE_ADRESI row shows SIFRE_MASKE instead of its number when the value
                    // equals SIFRE_DEGERI; ListeXMLYaz and WriteRegisters skip the row while it
                    // shows that mask.
                    if (h.Adres == Utils.strAdres(Sabitler.SIFRE_ADRESI) && h.doubleDeger == Sabitler.SIFRE_DEGERI)
                    {
                        h.Deger = Sabitler.SIFRE_MASKE;
                    }
                    else
                    {
                        h.Deger = string.Format(ci, "{0:#,0}", h.doubleDeger);
                    }
                }
                else if (h.Tip == "counter")
                {
                    // doubleDeger already holds display units (FillDynamicData divides where the
                    // CTVT flag asks for it), and the counter comparison in WriteRegisters relies
                    // on that.
                    if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                    {
                        h.Deger = string.Format(ci, "{0:#,0}", h.doubleDeger);
                    }
                    else
                    {
                        h.Deger = string.Format(ci, "{0:#,0.000}", h.doubleDeger);
                    }
                }
                else if (h.Tip == "combo")
                {
                    h.ComboDeger = h.doubleDeger;
                    ComboDegerGetir(h, lv);
                }
                else if (h.Tip == "alarm")
                {
                    if (h.Birim == "")
                    {
                        h.Deger = string.Format(ci, "{0:#,0.00}", h.doubleDeger);
                    }
                    else
                    {
                        h.Deger = string.Format(ci, "{0:#,0.0}", h.doubleDeger);
                    }
                }
            }
        }

        /// <summary>
        /// Sets rwHucreDurum on every row of lv whose rwHucre equals rwGrup, and turning editing
        /// off also clears rwEditDurum. The parameter editMode hides the field of the same name, so
        /// the field is not touched here. It also makes lv the lastLW, so after a pass over all
        /// lists lastLW names the last list passed.
        /// </summary>
        void ChangeModeAll(bool editMode, ListView lv, string rwGrup)
        {
            lastLW = lv;

            if (editMode == true)
            {
                foreach (Hucre h in lv.Items)
                {
                    if (h.rwHucre == rwGrup)
                    {
                        h.rwHucreDurum = true;
                    }
                }
            }
            else
            {
                foreach (Hucre h in lv.Items)
                {
                    if (h.rwHucre == rwGrup)
                    {
                        h.rwHucreDurum = false;
                        h.rwEditDurum = false;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the open row of lv, if there is one, by clearing its rwEditDurum and removing the
        /// selection. A null list or an empty selection does nothing.
        /// </summary>
        private void LastLWKapat(ListView lv)
        {
            if (lv != null)
            {
                if (lv.SelectedItem != null)
                {
                    Hucre h = (Hucre)lv.SelectedItem;
                    h.rwEditDurum = false;
                    lv.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Filters keys for the selected row of lv by its Tip; setting e.Handled drops the key.
        /// Digits are limited by length and by at most three places after the decimal separator,
        /// and decimal keys are accepted once for fractional types and never for integers. Return
        /// validates, formats and moves to the next editable row; Escape restores the text from
        /// doubleDeger; Ctrl moves focus to Save; any other key is dropped.
        /// </summary>
        private void InputCharCheck(object sender, System.Windows.Input.KeyEventArgs e, ListView lv)    //Sadece "0. ve 9" tuşları ile enter, escape, ctrl ve esc*ape
        {
            string deger;
            double cevrimDeger;

            TextBox txt = sender as TextBox;
            if (lv == null)
                return;
            if (lv.SelectedItem == null)
                return;

            Hucre h = (Hucre)lv.SelectedItem;

            string decimalPayi = this.ci.NumberFormat.NumberDecimalSeparator;
            int decimalIndex = txt.Text.IndexOf(decimalPayi);
            int toplamKarakter = txt.Text.Length;
            // ondalikKarakter counts the separator plus the digits after it; IndexOf gives -1 when
            // there is no separator, and each use below checks for that. Example: "12,34" has 5
            // characters with the separator at 2, giving 3, so one more digit is accepted;
            // "12,345" then gives 4 and further digits are blocked.
            int ondalikKarakter = toplamKarakter - decimalIndex;
            int seciliKarakter = txt.SelectionLength;

            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                if (h.Tip == "float" || h.Tip == "alarm")
                {
                    // When the whole text is selected, the typed digit replaces it, so no length
                    // check applies.
                    if (seciliKarakter == toplamKarakter)
                    {
                        return;
                    }
                    // Without a separator, float and alarm values stop at 7 characters: "1234567"
                    // accepts no further digit.
                    if (toplamKarakter == 7 && decimalIndex == -1)
                    {
                        e.Handled = true;
                        return;
                    }
                    if (ondalikKarakter > 3 && decimalIndex != -1)
                    {
                        e.Handled = true;
                    }
                    return;
                }
                else if (h.Tip == "integer")
                {
                    if (seciliKarakter == toplamKarakter)
                    {
                        return;
                    }
                    // Integer text stops at 9 characters.
                    if (toplamKarakter == 9)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else if (h.Tip == "counter")
                {
                    if (seciliKarakter == toplamKarakter)
                    {
                        return;
                    }
                    // Counter limits depend on firmware and flag. With SAYAC_CTVT_VALUE_1 set on
                    // newer firmware, and on any older firmware, the limit is 6 integer characters
                    // and up to three decimals. With the flag clear on newer firmware, it is 8
                    // characters and no decimals.
                    if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                    {
                        if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                        {
                            if (toplamKarakter == 6 && decimalIndex == -1)
                            {
                                e.Handled = true;
                                return;
                            }
                            if (ondalikKarakter > 3 && decimalIndex != -1)
                            {
                                e.Handled = true;
                            }
                            return;
                        }
                        else if (toplamKarakter == 8)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        if (toplamKarakter == 6 && decimalIndex == -1)
                        {
                            e.Handled = true;
                            return;
                        }
                        if (ondalikKarakter > 3 && decimalIndex != -1)
                        {
                            e.Handled = true;
                        }
                        return;
                    }
                }
            }
            else if (e.Key == Key.Decimal || e.Key == Key.OemComma || e.Key == Key.OemPeriod)
            {
                // A fractional type takes only one decimal separator; counters on newer firmware
                // with the flag clear, and every integer row, take none.
                if (h.Tip == "float" || h.Tip == "alarm")
                {
                    if (decimalIndex != -1)
                    {
                        e.Handled = true;
                    }
                    return;
                }
                else if (h.Tip == "counter")
                {
                    if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                    {
                        if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                        {
                            if (decimalIndex != -1)
                            {
                                e.Handled = true;
                            }
                            return;
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        if (decimalIndex != -1)
                        {
                            e.Handled = true;
                        }
                        return;
                    }
                }
                else if (h.Tip == "integer")
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Key == Key.Return)
            {
                if (txt != null)
                {
                    // The SIFRE_ADRESI row left at SIFRE_MASKE is not checked, and the selection
                    // moves straight to the next row.
                    if (h.Adres == Utils.strAdres(Sabitler.SIFRE_ADRESI) && txt.Text == Sabitler.SIFRE_MASKE)
                    {
                        lv.SelectedIndex += 1;
                        return;
                    }

                    // Text that still holds a group separator after its first character is not
                    // confirmed; txtSettings_IsVisibleChanged removes these separators when the
                    // box appears.
                    if (txt.Text.IndexOf(ci.NumberFormat.NumberGroupSeparator) > 0)
                    {
                        return;
                    }

                    deger = txt.Text;
                    deger = deger.Replace(ci.NumberFormat.NumberGroupSeparator, "");
                    deger = deger.Replace(ci.NumberFormat.NumberDecimalSeparator, sysci.NumberFormat.NumberDecimalSeparator);

                    // TryParse reads in the current culture, matching the separator swap above;
                    // text it can't parse keeps the box open.
                    bool cevrim = Double.TryParse(deger, out cevrimDeger);
                    if (cevrim == false)
                    {
                        e.Handled = true;
                        return;
                    }

                    //Üst ve alt limit kontrolü
                    if (TextBoxMask(txt, lv, deger) == false)
                    {
                        // TextBoxMask has already replaced an out-of-range value with the limit it
                        // crossed; selecting it lets the user accept it with another Return or
                        // type over it.
                        txt.SelectAll();
                        e.Handled = true;
                        return;
                    }

                    //Değeri Formatlı Konuma Sok ve Gerekli Değişiklikleri Sakla
                    if (h.Tip == "float")
                    {
                        // Counter text is not reformatted here; float, integer and alarm rows use
                        // the same patterns as FillCancelChanges.
                        double double_cevir;
                        double_cevir = Convert.ToDouble(deger);
                        txt.Text = string.Format(ci, "{0:#,0.0}", double_cevir);
                    }
                    else if (h.Tip == "integer")
                    {
                        double double_cevir;
                        double_cevir = Convert.ToDouble(deger);
                        txt.Text = string.Format(ci, "{0:#,0}", double_cevir);
                    }
                    else if (h.Tip == "alarm")
                    {
                        double double_cevir;
                        double_cevir = Convert.ToDouble(deger);

                        if (h.Birim == "")
                        {
                            txt.Text = string.Format(ci, "{0:#,0.00}", double_cevir);
                        }
                        else
                        {
                            txt.Text = string.Format(ci, "{0:#,0.0}", double_cevir);
                        }
                    }
                }

                // Moves to the next row whose rwHucreDurum is set, starting after the current row
                // and wrapping to 0 once at the end. If the scan then runs past the last row, row
                // 0 is selected whether or not it is editable. Example: with 5 rows, the current
                // index at 2, and rows 3 and 4 locked, the selection goes to 0.
                int selectedIndex = lv.SelectedIndex;
                selectedIndex++;
                if (selectedIndex > lv.Items.Count - 1)
                {
                    selectedIndex = 0;
                }

                Hucre hucreTemp = (Hucre)lv.Items[selectedIndex];
                while (!hucreTemp.rwHucreDurum)
                {
                    selectedIndex++;
                    if (selectedIndex > lv.Items.Count - 1)
                    {
                        lv.SelectedIndex = 0;
                        return;
                    }
                    hucreTemp = (Hucre)lv.Items[selectedIndex];
                }

                lv.SelectedIndex = selectedIndex;
                // The value is confirmed, so the typing lock set by txtAyarlar_KeyDown is
                // released.
                editMode = false;
                this.SaveChanges.IsEnabled = true;
                this.CancelChanges.IsEnabled = true;
                this.FileSettings.IsEnabled = true;
                return;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape puts back the text for doubleDeger in the same formats as
                // FillCancelChanges, except that counters are shown without group separators, and
                // keeps focus in the box with all its text selected.
                if (h.Tip == "float")
                {
                    txt.Text = string.Format(ci, "{0:#,0.0}", h.doubleDeger);
                }
                else if (h.Tip == "integer")
                {
                    if (h.Adres == Utils.strAdres(Sabitler.SIFRE_ADRESI) && h.doubleDeger == Sabitler.SIFRE_DEGERI)
                    {
                        txt.Text = Sabitler.SIFRE_MASKE;
                    }
                    else
                    {
                        txt.Text = string.Format(ci, "{0:#,0}", h.doubleDeger);
                    }
                }
                else if (h.Tip == "counter")
                {
                    // As in FillCancelChanges, doubleDeger already holds display units.
                    if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                    {
                        txt.Text = string.Format(ci, "{0:#0}", h.doubleDeger);
                    }
                    else
                    {
                        txt.Text = string.Format(ci, "{0:#0.000}", h.doubleDeger);
                    }
                }
                else if (h.Tip == "alarm")
                {
                    if (h.Birim == "")
                    {
                        txt.Text = string.Format(ci, "{0:#,0.00}", h.doubleDeger);
                    }
                    else
                    {
                        txt.Text = string.Format(ci, "{0:#,0.0}", h.doubleDeger);
                    }
                }

                txt.Focus();
                txt.SelectAll();
                editMode = false;
                this.SaveChanges.IsEnabled = true;
                this.CancelChanges.IsEnabled = true;
                this.FileSettings.IsEnabled = true;
                return;
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Ctrl moves focus away from the box to the Save button.
                this.SaveChanges.Focus();
                return;
            }
            else
            {
                // Any key not handled above is dropped.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks cevrimDeger, already in current-culture form, against the row's limits, which are
        /// stored with '.' as the decimal separator. The limits are converted to the current
        /// culture for the comparison and to the UI culture when written into the box. Input out of
        /// range is replaced by the limit it crossed, and false is returned. KLEA220P rows that
        /// have a UstLimitOzel use it as their upper limit; other rows use UstLimit, and rows
        /// matching no branch pass unchecked. Example: AltLimit "0.5", UstLimit "100" and input 150
        /// set the box to "100".
        /// </summary>
        private bool TextBoxMask(object sender, ListView lv, string cevrimDeger)
        {
            TextBox txt = (TextBox)sender;
            Hucre h = (Hucre)lv.SelectedItem;

            //Üst ve alt limit kontrolü
            if (h.AltLimit != "" && h.UstLimit != "" && h.UstLimitOzel == "")
            {
                if (Convert.ToDouble(cevrimDeger) < Convert.ToDouble(h.AltLimit.Replace(".", sysci.NumberFormat.NumberDecimalSeparator)))
                {
                    txt.Text = h.AltLimit.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                    return false;
                }
                else if (Convert.ToDouble(cevrimDeger) > Convert.ToDouble(h.UstLimit.Replace(".", sysci.NumberFormat.NumberDecimalSeparator)))
                {
                    txt.Text = h.UstLimit.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                    return false;
                }
            }
            else if (h.UstLimitOzel != "" && h.Model != modelNo.KLEA220P)
            {
                if (Convert.ToDouble(cevrimDeger) < Convert.ToDouble(h.AltLimit.Replace(".", sysci.NumberFormat.NumberDecimalSeparator)))
                {
                    txt.Text = h.AltLimit.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                    return false;
                }
                else if (Convert.ToDouble(cevrimDeger) > Convert.ToDouble(h.UstLimit.Replace(".", sysci.NumberFormat.NumberDecimalSeparator)))
                {
                    txt.Text = h.UstLimit.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                    return false;
                }
            }
            else if (h.UstLimitOzel != "" && h.Model == modelNo.KLEA220P)
            {
                if (Convert.ToDouble(cevrimDeger) < Convert.ToDouble(h.AltLimit.Replace(".", sysci.NumberFormat.NumberDecimalSeparator)))
                {
                    txt.Text = h.AltLimit.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                    return false;
                }
                else if (Convert.ToDouble(cevrimDeger) > Convert.ToDouble(h.UstLimitOzel.Replace(".", sysci.NumberFormat.NumberDecimalSeparator)))
                {
                    txt.Text = h.UstLimitOzel.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles keys on the combo of the selected row. Return moves to the next editable row
        /// with the same wrapping as InputCharCheck, Escape restores the selection from
        /// doubleDeger, Ctrl focuses Save, and any other key is dropped.
        /// </summary>
        private void ComboCheck(object sender, System.Windows.Input.KeyEventArgs e, ListView lv)
        {
            ComboBox cb = sender as ComboBox;
            if (lv == null)
                return;
            if (lv.SelectedItem == null)
                return;

            Hucre h = (Hucre)lv.SelectedItem;

            if (e.Key == Key.Return)
            {
                int selectedIndex = lv.SelectedIndex;
                selectedIndex++;
                if (selectedIndex > lv.Items.Count - 1)
                {
                    selectedIndex = 0;
                }

                Hucre hucreTemp = (Hucre)lv.Items[selectedIndex];
                while (!hucreTemp.rwHucreDurum)
                {
                    selectedIndex++;
                    if (selectedIndex > lv.Items.Count - 1)
                    {
                        lv.SelectedIndex = 0;
                        return;
                    }
                    hucreTemp = (Hucre)lv.Items[selectedIndex];
                }

                lv.SelectedIndex = selectedIndex;
                return;
            }
            else if (e.Key == Key.Escape)
            {
                // doubleDeger holds the combo's index, so it maps straight back to SelectedIndex.
                cb.SelectedIndex = (int)h.doubleDeger;
                return;
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.SaveChanges.Focus();
                return;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refreshes the selected row's text and DO units from its ComboDeger, which must already
        /// hold the new choice when this runs.
        /// </summary>
        private void ComboChange(object sender, SelectionChangedEventArgs e, ListView lv)
        {
            Hucre h = (Hucre)lv.SelectedItem;
            if (h != null)
            {
                ComboDegerGetir(h, lv);
            }
        }

        /// <summary>
        /// Sets Deger to the entry of the row's list at index ComboDeger, which must be within that
        /// list. For the DO1 and DO2 parameter rows the index also picks the unit group of the
        /// matching ORAN row: 0 is OFF; 1, 2, 5 and 6 are A; 3, 4, 7 and 8 are R; 9 and 10 are D.
        /// Any other index leaves the unit unchanged.
        /// </summary>
        public void ComboDegerGetir(Hucre h, ListView lv)
        {
            h.Deger = h.list[(int)h.ComboDeger];

            if (h.Adres == Utils.strAdres(Sabitler.DO1_PARAM_ADRESI) || h.Adres == Utils.strAdres(Sabitler.DO2_PARAM_ADRESI))
            {
                switch ((int)h.ComboDeger)
                {
                    case 0: PalsBirimDegistir(lv, h.Adres, "OFF");
                        break;
                    case 1: PalsBirimDegistir(lv, h.Adres, "A");
                        break;
                    case 2: PalsBirimDegistir(lv, h.Adres, "A");
                        break;
                    case 3: PalsBirimDegistir(lv, h.Adres, "R");
                        break;
                    case 4: PalsBirimDegistir(lv, h.Adres, "R");
                        break;
                    case 5: PalsBirimDegistir(lv, h.Adres, "A");
                        break;
                    case 6: PalsBirimDegistir(lv, h.Adres, "A");
                        break;
                    case 7: PalsBirimDegistir(lv, h.Adres, "R");
                        break;
                    case 8: PalsBirimDegistir(lv, h.Adres, "R");
                        break;
                    case 9: PalsBirimDegistir(lv, h.Adres, "D");
                        break;
                    case 10: PalsBirimDegistir(lv, h.Adres, "D");
                        break;
                }
            }
        }

        /// <summary>
        /// Sets Birim on the ORAN row that matches the given parameter address. OFF clears it, A
        /// gives Wh or kWh, R gives Varh or kVarh, and D gives the localized "Adet" string. The k
        /// units appear only on firmware at or above SAYAC_KWH_VERSIYON_SINIRI with
        /// SAYAC_CTVT_VALUE_1 clear. Addresses other than DO1_PARAM_ADRESI and DO2_PARAM_ADRESI
        /// change nothing.
        /// </summary>
        public void PalsBirimDegistir(ListView lv, string adres, string param)
        {
            foreach (Hucre h in lv.Items)
            {
                if (adres == Utils.strAdres(Sabitler.DO1_PARAM_ADRESI))
                {
                    if (h.Adres == Utils.strAdres(Sabitler.DO1_ORAN_ADRESI) && param == "OFF")
                    {
                        h.Birim = "";
                    }
                    if (h.Adres == Utils.strAdres(Sabitler.DO1_ORAN_ADRESI) && param == "A")
                    {
                        if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                            {
                                h.Birim = "Wh";
                            }
                            else
                            {
                                h.Birim = "kWh";
                            }
                        }
                        else
                        {
                            h.Birim = "Wh";
                        }
                    }
                    if (h.Adres == Utils.strAdres(Sabitler.DO1_ORAN_ADRESI) && param == "R")
                    {
                        if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                            {
                                h.Birim = "Varh";
                            }
                            else
                            {
                                h.Birim = "kVarh";
                            }
                        }
                        else
                        {
                            h.Birim = "Varh";
                        }
                    }
                    if (h.Adres == Utils.strAdres(Sabitler.DO1_ORAN_ADRESI) && param == "D")
                    {
                        h.Birim = rm.GetString("Adet", ci);
                    }
                }
                else if (adres == Utils.strAdres(Sabitler.DO2_PARAM_ADRESI))
                {
                    if (h.Adres == Utils.strAdres(Sabitler.DO2_ORAN_ADRESI) && param == "OFF")
                    {
                        h.Birim = "";
                    }
                    if (h.Adres == Utils.strAdres(Sabitler.DO2_ORAN_ADRESI) && param == "A")
                    {
                        if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                            {
                                h.Birim = "Wh";
                            }
                            else
                            {
                                h.Birim = "kWh";
                            }
                        }
                        else
                        {
                            h.Birim = "Wh";
                        }
                    }
                    if (h.Adres == Utils.strAdres(Sabitler.DO2_ORAN_ADRESI) && param == "R")
                    {
                        if (Sabitler.DEVICE_FIRMWARE >= Sabitler.SAYAC_KWH_VERSIYON_SINIRI)
                        {
                            if (Sabitler.SAYAC_CTVT_VALUE_1 == true)
                            {
                                h.Birim = "Varh";
                            }
                            else
                            {
                                h.Birim = "kVarh";
                            }
                        }
                        else
                        {
                            h.Birim = "Varh";
                        }
                    }
                    if (h.Adres == Utils.strAdres(Sabitler.DO2_ORAN_ADRESI) && param == "D")
                    {
                        h.Birim = rm.GetString("Adet", ci);
                    }
                }
            }
        }

        //View Changes

        private void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching to another list first closes the row that was open there. Then only the
            // newly selected row keeps rwEditDurum set, so at most one row per list is being
            // edited. A cleared selection changes nothing.
            ListView lv = (ListView)sender;
            if (lv != null)
            {
                if (lv.SelectedItem != null)
                {
                    if (lv != lastLW)
                    {
                        LastLWKapat(lastLW);
                    }

                    lastLW = lv;
                    foreach (Hucre h in lv.Items)
                    {
                        h.rwEditDurum = false;
                    }

                    Hucre hucre = (Hucre)lv.SelectedItem;
                    hucre.rwEditDurum = true;
                }
            }
        }

        /// <summary>
        /// When a settings box becomes visible, it takes focus, loses its group separators and has
        /// all its text selected. The first digit typed then replaces the value, and the Return
        /// check that rejects group separators passes. Example in English: "1,234.5" becomes
        /// "1234.5".
        /// </summary>
        private void txtSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                return;
            }

            TextBox txt = (TextBox)sender;
            if (txt != null)
            {
                txt.Focus();

                string deger = txt.Text;
                deger = deger.Replace(ci.NumberFormat.NumberGroupSeparator, "");
                txt.Text = deger;

                txt.SelectAll();
            }
        }

        private void cmbAyarlar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                return;
            }

            ComboBox cmb = (ComboBox)sender;
            if (cmb != null)
            {
                // A combo that appears takes focus, so it receives keys at once.
                cmb.Focus();
            }
        }

        //Value Changes

        private void txtAyarlar_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box releases the typing lock and enables Save, Cancel and File again.
            // The box's name then sets lastLW to the list it belongs to; a name not listed leaves
            // lastLW as it was.
            this.editMode = false;
            this.SaveChanges.IsEnabled = true;
            this.CancelChanges.IsEnabled = true;
            this.FileSettings.IsEnabled = true;

            TextBox txt = (TextBox)sender;
            if (txt != null)
            {
                switch (txt.Name)
                {
                    case "txtBasicSettings": lastLW = lvBasicSettings;
                        break;
                    case "txtDIOSettings": lastLW = lvDIOSettings;
                        break;
                    case "txtCounterSettings1": lastLW = lvCounterSettings1;
                        break;
                    case "txtCounterSettings2": lastLW = lvCounterSettings2;
                        break;
                    case "txtCounterSettings3": lastLW = lvCounterSettings3;
                        break;
                    case "txtAlarmSettings1": lastLW = lvAlarmSettings1;
                        break;
                    case "txtAlarmSettings2": lastLW = lvAlarmSettings2;
                        break;
                    case "txtAlarmSettings3": lastLW = lvAlarmSettings3;
                        break;
                    case "txtScreenSettings": lastLW = lvScreenSettings;
                        break;
                }
            }
        }

        private void txtAyarlar_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key, including one that is later dropped, sets the typing lock and disables
            // Save, Cancel and File until Return, Escape or loss of focus. The box's name chooses
            // which list is passed to InputCharCheck.
            editMode = true;
            this.SaveChanges.IsEnabled = false;
            this.CancelChanges.IsEnabled = false;
            this.FileSettings.IsEnabled = false;

            TextBox txt = (TextBox)sender;
            if (txt != null)
            {
                switch (txt.Name)
                {
                    case "txtBasicSettings": InputCharCheck(sender, e, lvBasicSettings);
                        break;
                    case "txtDIOSettings": InputCharCheck(sender, e, lvDIOSettings);
                        break;
                    case "txtCounterSettings1": InputCharCheck(sender, e, lvCounterSettings1);
                        break;
                    case "txtCounterSettings2": InputCharCheck(sender, e, lvCounterSettings2);
                        break;
                    case "txtCounterSettings3": InputCharCheck(sender, e, lvCounterSettings3);
                        break;
                    case "txtAlarmSettings1": InputCharCheck(sender, e, lvAlarmSettings1);
                        break;
                    case "txtAlarmSettings2": InputCharCheck(sender, e, lvAlarmSettings2);
                        break;
                    case "txtAlarmSettings3": InputCharCheck(sender, e, lvAlarmSettings3);
                        break;
                    case "txtScreenSettings": InputCharCheck(sender, e, lvScreenSettings);
                        break;
                }
            }
        }

        private void cmbAyarlar_KeyDown(object sender, KeyEventArgs e)
        {
            // The event is marked handled so it goes no further up the tree. Keys are acted on
            // only while Edit is disabled, that is during an edit session, and only for the three
            // named combos.
            e.Handled = true;

            ComboBox cmb = (ComboBox)sender;

            if (cmb != null)
            {
                if (this.EditSettings.IsEnabled == false)
                {
                    switch (cmb.Name)
                    {
                        case "cmbBasicSettings": ComboCheck(sender, e, lvBasicSettings);
                            break;
                        case "cmbDIOSettings": ComboCheck(sender, e, lvDIOSettings);
                            break;
                        case "cmbScreenSettings": ComboCheck(sender, e, lvScreenSettings);
                            break;
                    }
                }
            }
        }

        private void cmbAyarlar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking it handled keeps this bubbling SelectionChanged from reaching handlers
            // higher in the tree, such as lv_SelectionChanged on a containing ListView. It acts
            // only during an edit session and only for the three named combos.
            e.Handled = true;

            ComboBox cmb = (ComboBox)sender;

            if (cmb != null)
            {
                if (this.EditSettings.IsEnabled == false)
                {
                    switch (cmb.Name)
                    {
                        case "cmbBasicSettings": ComboChange(sender, e, lvBasicSettings);
                            break;
                        case "cmbDIOSettings": ComboChange(sender, e, lvDIOSettings);
                            break;
                        case "cmbScreenSettings": ComboChange(sender, e, lvScreenSettings);
                            break;
                    }
                }
            }
        }
    }
}
