using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace MonalyzerUI
{
    public partial class roleWindow : System.Windows.Window
    {
        Assembly asm = Assembly.Load("MonalyzerUI");
        CultureInfo ci;
        ResourceManager rm;
        /// <summary>
        /// Address bytes kept by this window.
        /// </summary>
        public byte[] adres = { 180, 00 };
        /// <summary>
        /// boolRole1 and boolRole2 follow the relay state reported by polling. The handlers send
        /// nothing when the check box already matches, and a successful write does not change them.
        /// </summary>
        public bool boolRole1;
        public bool boolRole2;
        public roleWindow()
        {
            InitializeComponent();
            // The culture is captured once here, so this window's messages use the language that
            // was active when it was built.
            ci = Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void chkRole1_Checked(object sender, RoutedEventArgs e)
        {
            if (this.boolRole1) return;
            if (Metodlar.SingleWrite(OzelDurumlar.Sabitler.ROLE1_ADRESI, (ushort)OzelDurumlar.Sabitler.ROLE_ON_DEGER))
            {
                Metodlar.StatusBarAlert(rm.GetString("msgChange", ci), Brushes.DarkGreen, Brushes.LightGreen, this.Owner, null);
            }
            else
            {
                // When the write fails, the check box goes back to its previous state and the
                // alert is shown on the owner.
                Metodlar.AlertGoster(rm.GetString("msgroleStatus", ci), Brushes.DarkRed, this.Owner);
                this.chkRole1.Checked += chkRole1_Checked;
                this.chkRole1.IsChecked = false;
                this.chkRole1.Unchecked += chkRole1_Unchecked;
            }
        }

        public void chkRole1_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.boolRole1) return;
            if (Metodlar.SingleWrite(OzelDurumlar.Sabitler.ROLE1_ADRESI, (ushort)OzelDurumlar.Sabitler.ROLE_OFF_DEGER))
            {
                Metodlar.StatusBarAlert(rm.GetString("msgChange", ci), Brushes.DarkGreen, Brushes.LightGreen, this.Owner, null);
            }
            else
            {
                Metodlar.AlertGoster(rm.GetString("msgroleStatus", ci), Brushes.DarkRed, this.Owner);
                this.chkRole1.Unchecked += chkRole1_Unchecked;
                this.chkRole1.IsChecked = true;
                this.chkRole1.Checked += chkRole1_Checked;
            }
        }
        public void chkRole2_Checked(object sender, RoutedEventArgs e)
        {
            if (this.boolRole2) return;
            if (Metodlar.SingleWrite(OzelDurumlar.Sabitler.ROLE2_ADRESI, (ushort)OzelDurumlar.Sabitler.ROLE_ON_DEGER))
            {
                Metodlar.StatusBarAlert(rm.GetString("msgChange", ci), Brushes.DarkGreen, Brushes.LightGreen, this.Owner, null);
            }
            else
            {
                Metodlar.AlertGoster(rm.GetString("msgroleStatus", ci), Brushes.DarkRed, this.Owner);
                this.chkRole2.Checked += chkRole2_Checked;
                this.chkRole2.IsChecked = false;
                this.chkRole2.Unchecked += chkRole2_Unchecked;
            }
        }

        public void chkRole2_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.boolRole2) return;
            if (Metodlar.SingleWrite(OzelDurumlar.Sabitler.ROLE2_ADRESI, (ushort)OzelDurumlar.Sabitler.ROLE_OFF_DEGER))
            {
                Metodlar.StatusBarAlert(rm.GetString("msgChange", ci), Brushes.DarkGreen, Brushes.LightGreen, this.Owner, null);
            }
            else
            {
                Metodlar.AlertGoster(rm.GetString("msgroleStatus", ci), Brushes.DarkRed, this.Owner);
                this.chkRole2.Unchecked += chkRole2_Unchecked;
                this.chkRole2.IsChecked = true;
                this.chkRole2.Checked += chkRole2_Checked;
            }
        }
    }
}
