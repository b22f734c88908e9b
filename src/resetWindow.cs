/*
 * Clears chosen groups of meter data by writing to device registers through the owning MainWindow.
 * Each checkbox maps to one register address, from 1000 to 1014 in steps of two, and a counter of
 * checked boxes keeps Reset and Cancel enabled. After a confirmation dialog, ResetValues writes 1
 * to each checked register, asking for a password first if the device reports settings protection.
 * rwd.SaveSettingsAndReset then commits, and if that commit fails, RollBack writes 0 to the same
 * registers. A settings or factory reset also returns the stored connection parameters to defaults
 * and reopens the link.
 */
namespace MonalyzerUI
{
    using System;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Resources;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class resetWindow : System.Windows.Window
    {
        /// <summary>
        /// Owner cast in Window_Loaded; all register access goes through its rwd member.
        /// </summary>
        private MainWindow mWin;
        System.Reflection.Assembly asm = System.Reflection.Assembly.Load("MonalyzerUI");
        System.Globalization.CultureInfo ci;
        System.Resources.ResourceManager rm;
        onayWindow onayWin;

        /// <summary>
        /// Number of currently checked boxes, kept by chk_Checked and chk_Unchecked.
        /// </summary>
        int saveEnable = 0;
        /// <summary>
        /// Set by ResetValues when the settings or factory reset box was written, read after a
        /// successful commit to restore default connection parameters, and cleared once they are
        /// saved.
        /// </summary>
        bool defaultPortSettings = false;

        public resetWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            mWin = (MainWindow)this.Owner;
            ci = Thread.CurrentThread.CurrentUICulture;

            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);

            lblResetValues.Content = rm.GetString("lblResetValues", ci);
            btnReset.Content = rm.GetString("btnReset", ci);
            btnCancel.Content = rm.GetString("btnCancel", ci);
            btnExit.Content = rm.GetString("btnExit",  ci);

            chk41001.Content = rm.GetString("ResetEnergyMeters",  ci);
            chk41003.Content = rm.GetString("ResetCounters", ci);
            chk41005.Content = rm.GetString("ResetMaxValues",  ci);
            chk41007.Content = rm.GetString("ResetMinValues", ci);
            chk41009.Content = rm.GetString("ResetDemandValues", ci);
            chk41011.Content = rm.GetString("ResetSettings", ci);
            chk41013.Content = rm.GetString("ResetAlarmLimits", ci);
            chk41015.Content = rm.GetString("ReturntoFactorySettings",  ci);

            // Models in the first group and KLEA220PB disable chk41013, the other listed models
            // enable it, and an unlisted model leaves it as the window set it.
            switch (Data.portSettings.deviceModel)
            { 
                case Data.modelNo.ECRAS200:
                case Data.modelNo.POWYS3100:
                case Data.modelNo.POWYS3122:
                case Data.modelNo.POWYS3122_308:
                    chk41013.IsEnabled = false;
                    break;
                case Data.modelNo.ECRAS220:
                    chk41013.IsEnabled = true;
                    break;
                case Data.modelNo.KLEA110P:
                case Data.modelNo.POWYS3101:
                    chk41013.IsEnabled = true;
                    break;
                case Data.modelNo.KLEA220P:
                case Data.modelNo.KLEA220P_161:
                    chk41013.IsEnabled = true;
                    break;
                case Data.modelNo.KLEA220PB:
                    chk41013.IsEnabled = false;
                    break;
                case Data.modelNo.POWYS1110:
                case Data.modelNo.POWYS1120:
                    chk41013.IsEnabled = true;
                    break;
            }         
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            onayWin = new onayWindow();

            onayWin.lblOnayMessage.Text = rm.GetString("msgResetOnay", ci);
            onayWin.Owner = this;
            onayWin.ShowDialog();

            if (onayWin.Onaylandi)
            {   
                // Shown modelessly and closed at the end whatever the outcome of the writes.
                waitWindow wW = new waitWindow(false);
                wW.lblwaitMessage.Text = rm.GetString("msgWait", ci);
                wW.BorderBrush = Brushes.DarkRed;
                wW.Owner = this;
                wW.Show();

                // A false result, from a refused password or a failed write, skips the commit;
                // registers written before the failure are left as they are.
                if (ResetValues())
                {
                    // Commits the written registers; only when this fails are they rolled back.
                    if (mWin.rwd.SaveSettingsAndReset())
                    {
                        // Blocks the UI thread for two seconds before any reconnect or status bar
                        // update.
                        System.Threading.Thread.Sleep(2000);

                        // Both branches use slave ID 1, and the serial branch also sets baud rate
                        // 38400 and parity 0. Each saves through cnnWindow.DosyaYaz before closing
                        // and reopening the link with the new values.
                        if (defaultPortSettings)
                        {

                            if(Data.tcpSettings.cnnTCP)
                            {
                                Data.tcpSettings.slaveID_tcp = 1;
                                cnnWindow.DosyaYaz();
                                defaultPortSettings = false;
                               
                                mWin.CloseCnnTCP();            
                                mWin.OpenCnnTCP(false, null);
                                mWin.PortDurumuGoster(); 
                            }
                            else
                            {
                            
                                Data.portSettings.slaveID = 1;
                                Data.portSettings.baudRate = 38400;
                                Data.portSettings.parite = 0;

                                cnnWindow.DosyaYaz();
                                defaultPortSettings = false;

                                mWin.CloseCnn();
                                mWin.OpenCnn(false,null);
                                mWin.PortDurumuGoster(); 
                            }
                               
                        }
                        Metodlar.StatusBarAlert(rm.GetString("msgResetSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen ,mWin);

                        // After a reset the roleWin flags and boxes are cleared and all checkboxes
                        // unchecked, leaving Reset and Cancel disabled.
                        mWin.roleWin.boolRole1 = false;
                        mWin.roleWin.boolRole2 = false;
                        mWin.roleWin.chkRole1.IsChecked = false;
                        mWin.roleWin.chkRole2.IsChecked = false;
                        CancelReset(); btnReset.IsEnabled = false; btnCancel.IsEnabled = false;
                    }
                    else 
                    { 
                       // RollBack writes 0 to every checked register, then the error is shown in
                       // the status bar.
                       RollBack(); 
                       Metodlar.StatusBarAlert(rm.GetString("msgResetError", ci), Brushes.DarkRed, Brushes.LightCoral, mWin);  
                    }
                }
                wW.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelReset();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            CancelReset();
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CancelReset();
                this.Close();
            }
        }

        /// <summary>
        /// Example: checking two boxes gives 2 and enables both buttons; clearing one leaves 1, and
        /// they stay on until the count returns to 0.
        /// </summary>
        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            saveEnable++;

            if (saveEnable > 0)
                btnReset.IsEnabled = true;

            if (saveEnable > 0)
                btnCancel.IsEnabled = true;
        }

        private void chk_Unchecked(object sender, RoutedEventArgs e)
        {
            saveEnable--;

            if (saveEnable == 0)
                btnReset.IsEnabled = false;

            if (saveEnable == 0)
                btnCancel.IsEnabled = false;
        }

        /// <summary>
        /// Returns true when settings protection is off or the password dialog is confirmed. A read
        /// that throws or reports failure leaves the value at 0, which counts as unprotected; only
        /// a value of exactly 1 opens sifreWindow.
        /// </summary>
        public bool AyarKorumaKapat(MainWindow mWin)
        {
            ushort ayarKorumaDeger = 0;

            try
            {
                if (!mWin.rwd.AyarKorumaOku(ref ayarKorumaDeger)) 
                    throw new Exception();
            }
            catch (Exception) { }


            if (ayarKorumaDeger == 1)
            {
                sifreWindow sifreWin = new sifreWindow();
                sifreWin.Owner = this;
                sifreWin.ShowDialog();

                if (sifreWin.Onaylandi)
                    return true;
                else
                    return false;
            }
            else
                return true;

        }

        /// <summary>
        /// Writes 1 to each checked box's register in the fixed order 1000, 1002 up to 1014 and
        /// stops at the first failed write, so later boxes are not written.
        /// </summary>
        private bool ResetValues()
        {
            if (!AyarKorumaKapat(mWin))
                return false;

            
            if (chk41001.IsChecked == true && !mWin.rwd.ResetValues(1000,1)) 
                return false;
             
            if (chk41003.IsChecked == true && !mWin.rwd.ResetValues(1002,1)) 
                return false;

            if (chk41005.IsChecked == true && !mWin.rwd.ResetValues(1004,1)) 
                return false;
     
            if (chk41007.IsChecked == true && !mWin.rwd.ResetValues(1006,1)) 
                return false;
 
            if (chk41009.IsChecked == true && !mWin.rwd.ResetValues(1008,1)) 
                return false;

            // A settings reset also marks the connection parameters for restoring and queues,
            // through the UI dispatcher, a re-enable of the two roleWin checkboxes.
            if (chk41011.IsChecked == true)
            {
                if (!mWin.rwd.ResetValues(1010,1)) 
                    return false;

                defaultPortSettings = true;

                mWin.uiDispatcher.BeginInvoke(new Action(() =>
                {
                    mWin.roleWin.chkRole1.IsEnabled = true;
                    mWin.roleWin.chkRole2.IsEnabled = true;
                }));

            }
            if (chk41013.IsChecked == true && !mWin.rwd.ResetValues(1012, 1)) 
                return false;

            // A factory reset does the same follow-up as the settings reset.
            if (chk41015.IsChecked == true)
            {
                if (!mWin.rwd.ResetValues(1014, 1)) 
                    return false;
                defaultPortSettings = true;

                mWin.uiDispatcher.BeginInvoke(new Action(() =>
                {
                    mWin.roleWin.chkRole1.IsEnabled = true;
                    mWin.roleWin.chkRole2.IsEnabled = true;
                }));

            }           
           
            return true;
        }

        /// <summary>
        /// Mirrors ResetValues but writes 0 instead of 1, with the same protection check, order and
        /// early stop on failure.
        /// </summary>
        private bool RollBack()
        {
            if (!AyarKorumaKapat(mWin))
                return false;

            if (chk41001.IsChecked == true && !mWin.rwd.ResetValues(1000,0)) 
                return false;

            if (chk41003.IsChecked == true && !mWin.rwd.ResetValues(1002,0)) 
                return false;

            if (chk41005.IsChecked == true && !mWin.rwd.ResetValues(1004,0)) 
                return false;

            if (chk41007.IsChecked == true && !mWin.rwd.ResetValues(1006,0)) 
                return false;
                    
            if (chk41009.IsChecked == true && !mWin.rwd.ResetValues(1008,0)) 
                return false;
                 
            if (chk41011.IsChecked == true && !mWin.rwd.ResetValues(1010,0)) 
                return false;
                   
            if (chk41013.IsChecked == true && !mWin.rwd.ResetValues(1012,0)) 
                return false;
                  
            if (chk41015.IsChecked == true && !mWin.rwd.ResetValues(1014,0))
                return false;
            
            return true;
        }

        /// <summary>
        /// Clears every box; it does not touch saveEnable or the buttons directly.
        /// </summary>
        private void CancelReset()
        {
            chk41001.IsChecked = false;
            chk41003.IsChecked = false;
            chk41005.IsChecked = false;
            chk41007.IsChecked = false;
            chk41009.IsChecked = false;
            chk41011.IsChecked = false;
            chk41013.IsChecked = false;
            chk41015.IsChecked = false;       
        }
    }
}
