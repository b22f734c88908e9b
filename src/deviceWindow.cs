/*
 * Lets the user pick, detect and store the connected meter's model. On load the window localises
 * its labels, positions itself over its owner and selects the stored model in lstModel. The query
 * button opens a TCP or serial link through the owning MainWindow. It then reads registers at each
 * address of Data.MODEL_ADRESLERI until one yields a listed model, and closes the link. Each
 * selection change redraws the model picture and, through ChangeCheck and boolSaveChangedModel,
 * enables Save and Cancel only when the pick differs from Data.portSettings.deviceModel. Save
 * writes the first six characters of the selection to Data.portSettings and to the application
 * settings.
 */
namespace MonalyzerUI
{
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.IO.Ports;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Resources;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public partial class deviceWindow : System.Windows.Window
    {
        /// <summary>
        /// Owning MainWindow, set in Window_Loaded; every connection and register call goes through
        /// its rwd member, so Owner must be a MainWindow before the window loads.
        /// </summary>
        private MainWindow mWin;
        System.Reflection.Assembly asm = System.Reflection.Assembly.Load("MonalyzerUI");
        System.Globalization.CultureInfo ci;
        /// <summary>
        /// Resource set named MonalyzerUI.lang plus the two-letter UI language code, e.g.
        /// MonalyzerUI.lang.en for English; it is created in Window_Loaded, so the button handlers
        /// rely on the window having loaded.
        /// </summary>
        System.Resources.ResourceManager rm;
        /// <summary>
        /// One-shot flag: ChangeCheck or SaveDataModel sets it, and Liste_Degisti clears it right
        /// after using it to enable Save and Cancel.
        /// </summary>
        private bool boolSaveChangedModel;

        public deviceWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            mWin = (MainWindow)this.Owner;
            ci = Thread.CurrentThread.CurrentUICulture;

            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);

            lblDeviceModel.Content = rm.GetString("lblDeviceModel", ci);
            btnSorgula.Content = rm.GetString("btnSorgula", ci);
            btnSave.Content = rm.GetString("btnSave", ci);
            btnCancel.Content = rm.GetString("btnCancel", ci);
            btnExit.Content = rm.GetString("btnExit", ci);
            btnCnnType.Content = rm.GetString("btnCnnType", ci);

            // Offsets by a quarter of this window's size, not half, e.g. owner Top 100, owner
            // Height 600 and own Height 400 give 100 + 300 - 100 = 300.
            this.Top = (this.Owner.Top + (this.Owner.Height / 2) - (this.Height) / 4);
            this.Left = (this.Owner.Left + (this.Owner.Width / 2) - (this.Width) / 4);
            
            // Subscribed before FillDataModel so the initial selection already runs Liste_Degisti;
            // that selection equals the stored model, so Save and Cancel stay off.
            lstModel.SelectionChanged += new SelectionChangedEventHandler(Liste_Degisti);

            if (!string.IsNullOrEmpty(Data.portSettings.deviceModel))
            {
                FillDataModel();
                this.ImageDevice.Source = new BitmapImage(new Uri("/MonalyzerUI;component/images/model/"+Data.portSettings.deviceModel+".jpg", UriKind.Relative));
            }
        }

        /// <summary>
        /// Detects the model by probing the device; the wait window is handed to the open call and
        /// is closed here once probing ends.
        /// </summary>
        private void btnSorgula_Click(object sender, RoutedEventArgs e)
        {
            btnSorgula.IsEnabled = false;

            waitWindow wW = new waitWindow(false);
            wW.Owner = this;
            wW.progWait.Visibility = Visibility.Visible;
            wW.lblwaitMessage.Text = rm.GetString("msgWait", ci);
            wW.BorderBrush = Brushes.DarkRed;
            wW.Show();

            // The stored connection type picks the TCP branch; the serial branch follows the same
            // steps with the serial port's open, close and state checks.
            if (MonalyzerUI.Properties.tcpSettings.Default.cnnTCP)
            {
                if (!mWin.rwd.connected)
                {
                    btnSorgula.IsEnabled = true;    
                    mWin.OpenCnnTCP(false, wW); 
                }

                // Checked again because the open call above can leave the link down, in which case
                // nothing more happens here.
                if(mWin.rwd.connected)
                {
                    Array adreslerArray = Enum.GetValues(typeof(Data.MODEL_ADRESLERI));
               
                    // Addresses are tried in enum order; the first one whose register holds a
                    // listed model stops the loop and closes the link.
                    foreach (int adres in adreslerArray)
                    {
                        if (ModelGetir(Convert.ToUInt16(adres)))
                        {
                            wW.Close();
                            mWin.CloseCnnTCP();
                            btnSorgula.IsEnabled = true;
                            return;
                        }
                    } 
                    
                    // No address matched: the link is closed, an alert is shown and the connection
                    // dialog is opened modally.
                    wW.Close(); mWin.CloseCnnTCP();
                    Metodlar.AlertGoster(rm.GetString("msgModel", ci), Brushes.DarkRed, this);
                    btnSorgula.IsEnabled = true;

                    cnnWindow cnnWin = new cnnWindow();
                    cnnWin.Owner = this;
                    cnnWin.ShowDialog();                        
                }
            }
            else
            {
                if (!mWin.rwd.sp.IsOpen)
                {
                    btnSorgula.IsEnabled = true;
                    mWin.OpenCnn(false, wW);
                }
                if (mWin.rwd.sp.IsOpen)
                {
                    Array adreslerArray = Enum.GetValues(typeof(Data.MODEL_ADRESLERI));
                
                    foreach (int adres in adreslerArray)
                    {
                        if (ModelGetir(Convert.ToUInt16(adres)))
                        {
                            wW.Close(); mWin.CloseCnn(); btnSorgula.IsEnabled = true; return;
                        }
                    } 

                    wW.Close(); mWin.CloseCnn();
                    Metodlar.AlertGoster(rm.GetString("msgModel", ci), Brushes.DarkRed, this);
                    btnSorgula.IsEnabled = true;

                    cnnWindow cnnWin = new cnnWindow();
                    cnnWin.Owner = this;
                    cnnWin.ShowDialog(); 
                }
            }
        }

        /// <summary>
        /// SaveDataModel needs a selected item because it reads the selection's text; the flag it
        /// sets always sends this on to MainWindow.ModelAyarla.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {  
            SaveDataModel();
            DosyaYaz();

            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;

            if (boolSaveChangedModel)
            {
                mWin.ModelAyarla();
                mWin.DeviceSettings.IsEnabled = false;
            }
        }

        /// <summary>
        /// Restores the selection from the stored model; the resulting selection change finds no
        /// difference, so Liste_Degisti also leaves Save and Cancel off.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            FillDataModel();
            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        { 
            // An empty stored model shuts the whole application down rather than only closing this
            // window.
            if(string.IsNullOrEmpty(Data.portSettings.deviceModel))
            {
                Application.Current.Shutdown();
            }

            this.Close();
        }

        private void btnCnnType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            cnnWindow cnnW = new cnnWindow();
            cnnW.Owner = this;
            cnnW.ShowDialog();
        }

        /// <summary>
        /// Loads the persisted model from application settings into Data.portSettings.
        /// </summary>
        public static void DosyaOku()
        {
            Data.portSettings.deviceModel = MonalyzerUI.Properties.portSettings.Default.deviceModel;
        }

        /// <summary>
        /// Persists Data.portSettings.deviceModel, so SaveDataModel must run first.
        /// </summary>
        private void DosyaYaz()
        {
            MonalyzerUI.Properties.portSettings.Default.deviceModel = Data.portSettings.deviceModel;
            MonalyzerUI.Properties.portSettings.Default.Save();
        }

        /// <summary>
        /// Selects the list row for the stored model via Metodlar.modelSiraGetir, or clears the
        /// selection when none is stored; either change runs Liste_Degisti.
        /// </summary>
        public void FillDataModel()
        {
            if (!string.IsNullOrEmpty(Data.portSettings.deviceModel))
            {
                lstModel.SelectedIndex = Metodlar.modelSiraGetir(Data.portSettings.deviceModel);
            }
            else
                lstModel.SelectedIndex = -1;
        }

        private void SaveDataModel()
        {
            // The model code is the first six characters of the list item's text, e.g. an item
            // starting with 123456 stores 123456.
            Data.portSettings.deviceModel = lstModel.SelectedItem.ToString().Substring(0, 6);
            boolSaveChangedModel = true;
        }

        /// <summary>
        /// Reads two registers from startAdres and treats the first returned value as the model
        /// number; its decimal text is looked up in the list, and a match is selected, which also
        /// runs Liste_Degisti.
        /// </summary>
        private bool ModelGetir(ushort startAdres)
        {        
            mWin.rwd.ReadDefaultSettings(startAdres, 2);
            // An empty result means the read returned nothing for this address, so the caller
            // moves on to the next one.
            if (mWin.rwd.intRegs.Count == 0)
                return false;

            uint modelNo = mWin.rwd.intRegs.ElementAt(0).Value;

            int listelementIndex = Metodlar.modelSiraGetir(modelNo.ToString());


            // A negative index means the number is not in the list.
            if (listelementIndex > -1)
            {              
                lstModel.SelectedIndex = listelementIndex;
              
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only raises the flag; clearing it is left to Liste_Degisti.
        /// </summary>
        private void ChangeCheck()
        {         
            // Compares the first six characters of the selection with the stored model, e.g.
            // stored 123456 and selected 654321 sets the flag.
            if (lstModel.SelectedItem != null && lstModel.SelectedItem.ToString().Substring(0, 6) != Data.portSettings.deviceModel)
            {
                boolSaveChangedModel = true;
            }         
        }

        private void Liste_Degisti(object sender, SelectionChangedEventArgs e)
        {
            string cihazModel = string.Empty;

            ListBox lb = (ListBox)sender;

            if (lb.SelectedItem != null)
                cihazModel = lb.SelectedItem.ToString().Substring(0, 6);


           // With no selection no picture is shown.
           this.ImageDevice.Source = cihazModel.Length == 0 ? null : new BitmapImage(new Uri("/MonalyzerUI;component/images/model/" + cihazModel + ".jpg",UriKind.Relative));
            
           ChangeCheck();

           // Save and Cancel follow whether this selection differs from the stored model, and the
           // flag is cleared for the next change.
           if (boolSaveChangedModel)
           {
               btnSave.IsEnabled = true;
               btnCancel.IsEnabled = true;
               boolSaveChangedModel = false;
           }
           else
           {
               btnSave.IsEnabled = false;
               btnCancel.IsEnabled = false;
           }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
 
}
