/*
 * Password prompt used when settings are protected. On Return the typed number is written to the
 * device and the protection value is read back; the dialog closes with Onaylandi true only when
 * that value has become 0. Escape closes with Onaylandi false, and the owner reads the flag after
 * ShowDialog.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Reflection;
using System.Resources;


namespace MonalyzerUI
{
    public partial class sifreWindow : Window
    {
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;
        public bool Onaylandi = false;
        /// <summary>
        /// Protection value read back after each password attempt; a nonzero value keeps the dialog
        /// open.
        /// </summary>
        UInt16 AyarKoruma = 0;

        public sifreWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            lblSifreTitle.Content = rm.GetString("lblSifreTitle", ci);
            lblSifreMessage.Content = rm.GetString("lblSifreMessage", ci);

            int yerlesim = 0;
            string[] arr = Owner.ToString().Split('.');
            if (arr[1] == "MainWindow" || arr[1] == "setWindow")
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
            // Needs two levels of ownership, this window owned by one whose own Owner is the
            // MainWindow, as roleWindow sets up; the cast runs on every key press.
            MainWindow mWin = (MainWindow)Owner.Owner;

            // Digit keys from either row are left unhandled so they reach the password box.
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                return;
            }            

            else if (e.Key == Key.Return)
            {
            
                UInt16 ayarSifre;
                // Only whole numbers from 0 to 65535 parse, e.g. "1234" works, while "70000" or an
                // empty box fails and the text is selected for retyping.
                Boolean sifreGoodType = UInt16.TryParse(txtSifre.Password, out ayarSifre);

                if (!sifreGoodType)
                {
                    e.Handled = true;
                    txtSifre.Focus();
                    txtSifre.SelectAll();
                    return;

                }

                try
                {
                    // A failed write only shows the alert; the read-back below still decides the
                    // outcome.
                    if (!mWin.rwd.AyarKorumaYaz(ayarSifre))
                    {
                        throw new System.Exception();
                    }
                }
                catch (Exception)
                {
                    Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                }
                try
                {
                    if (!mWin.rwd.AyarKorumaOku(ref AyarKoruma))
                    {
                        throw new System.Exception();
                    }
                }
                catch (Exception)
                {
                    Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                    // A failed read proves nothing, so the settings count as still protected.
                    AyarKoruma = 1;
                }

                if (AyarKoruma == 0)
                {
                    Onaylandi = true;
                    Close();                   
                }
                else
                {
                    txtSifre.Focus();
                    txtSifre.SelectAll(); 
                    return;
                }              
            }

            else if (e.Key == Key.Escape)
            {
                Onaylandi = false;
                Close();
            }
            else
            {
                // Every other key, letters included, is marked handled.
                e.Handled = true;
            }
            
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so the box goes back to 0000 with all text selected
            // whenever the window regains focus.
            txtSifre.Password = "0000";
            txtSifre.Focus();
            txtSifre.SelectAll();

         
        }
        
    }
}
