/*
 * Lets the user switch Role1 and Role2 on the device through two checkboxes. Each change asks for
 * confirmation in an onayWindow and clears settings protection through AyarKorumaKapat, which may
 * ask for a password in a sifreWindow. It then writes 1111 at 4000, followed by the new state,
 * through the main window's rwd. boolRole1 and boolRole2 hold the last state the device accepted;
 * on refusal or failure the checkbox is put back. The window is hidden rather than closed, so one
 * instance and its flags live on between showings.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.ComponentModel;


namespace MonalyzerUI
{
    public partial class roleWindow : Window
    {
        MainWindow mWin;
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;
        waitWindow w;
        onayWindow onayWin;
        /// <summary>
        /// Last state confirmed by a successful write; handlers compare against it to ignore the
        /// events their own IsChecked rollbacks raise.
        /// </summary>
        public bool boolRole1 = false;
        public bool boolRole2 = false;
        

        public roleWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every activation, so mWin and rm are ready before any checkbox handler uses
        /// them; Owner must be a MainWindow.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            mWin = (MainWindow)Owner;

            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Detaching the handlers before hiding means IsChecked changes made while hidden write
            // nothing to the device; the handlers do nothing until they are attached again.
            chkRole1.Checked -= chkRole1_Checked;
            chkRole1.Unchecked -= chkRole1_Unchecked;
            chkRole2.Checked -= chkRole2_Checked;
            chkRole2.Unchecked -= chkRole2_Unchecked;
            this.Hide();
        }

        /// <summary>
        /// Escape hides the window exactly like the exit button, detaching the same handlers.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                chkRole1.Checked -= chkRole1_Checked;
                chkRole1.Unchecked -= chkRole1_Unchecked;
                chkRole2.Checked -= chkRole2_Checked;
                chkRole2.Unchecked -= chkRole2_Unchecked;
                this.Hide();
            }
        }

        /// <summary>
        /// Returns true when settings may be changed: directly if the protection value read is not
        /// 1, otherwise only if the user confirms in a password window. A failed read throws, and
        /// the caller's catch reports it.
        /// </summary>
        public Boolean AyarKorumaKapat(MainWindow mWin)
        {
            UInt16 AyarKorumaGeri = 0;

            try
            {
                if (!mWin.rwd.AyarKorumaOku(ref AyarKorumaGeri))
                {
                    throw new System.Exception();
                }
            }
            catch (Exception)
            {
                throw;
            }
            
            // Only the value 1 asks for a password; 0 or any other value lets the change go ahead.
            if(AyarKorumaGeri == 1)
            {
                // sifreWindow finds MainWindow through Owner.Owner, so this window must itself be
                // owned by the MainWindow.
                sifreWindow sifwin = new sifreWindow();
                sifwin.Owner = this;
                sifwin.ShowDialog();
                if (sifwin.Onaylandi)
                {
                    return true;
                }

                return false;
            }
            else
            {
                return true;
            }

        }

        public void chkRole1_Checked(object sender, RoutedEventArgs e)
        {

            // Returns when Role1 is already recorded as on, e.g. when chkRole1_Unchecked restores
            // the tick after a refused turn-off.
            if (boolRole1)
            {
                return;
            }

            // A new dialog each time, since onayWindow reports its answer through Onaylandi after
            // it closes.
            onayWin = new onayWindow();
            onayWin.lblOnayMessage.Text = rm.GetString("msgRole1AcOnay", ci);
            try
            {
                onayWin.Owner = this;
                // If showing the dialog throws, the message is shown and Onaylandi stays false, so
                // the change is rolled back below.
                onayWin.ShowDialog();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (onayWin.Onaylandi)
            {
                // Shown without blocking, so the device writes below run while it is visible; this
                // happens only when mWin.worker is busy.
                if (mWin.worker.IsBusy)
                {
                    w = new waitWindow();
                    w.lblwaitMessage.Text = rm.GetString("msgWait", ci);
                    w.BorderBrush = System.Windows.Media.Brushes.DarkRed;
                    w.Owner = this;
                    w.Show();
                }

                try
                {
               
                    // Two writes in order, 1111 at 4000 first and then 1 at 4002; a false result
                    // from either becomes an exception, so the catch below reports
                    // rwd.modbusStatus and rolls the checkbox back.
                    if (AyarKorumaKapat(mWin))
                    {
                        if (!mWin.rwd.RoleAcKapat(4000, 1111u))
                        {
                            throw new System.Exception();
                        }
                        if (!mWin.rwd.RoleAcKapat(4002, 1u))
                        {
                            throw new System.Exception();
                        }
                    }
                    else
                    {
                        // Password refused: undo the check. boolRole1 is still false, so the
                        // Unchecked event this raises returns at once. The finally block still
                        // runs before returning.
                        this.chkRole1.IsChecked = false;
                        return;
                    }
                }
                catch (Exception)
                {
                    // AlertGoster shows the reader's last status text and colour, owned by this
                    // window.
                    Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                    this.chkRole1.IsChecked = false;
                    return;
                }
                finally
                {
                    // Runs on success, refusal and failure alike, closing any wait window and
                    // giving focus back to this window.
                    if (w != null)
                        w.Close();
                    this.Focus();
                }

                // The flag is set before IsChecked so the state is recorded as on; the box is
                // already checked, so this raises no new event.
                boolRole1 = true;
                this.chkRole1.IsChecked = true;
                Metodlar.StatusBarAlert(rm.GetString("msgRole1AcSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen, mWin, null);
                

            }
            else
            {
                // Confirmation declined or the dialog failed: boolRole1 is false, so the Unchecked
                // event raised here returns at once.
                this.chkRole1.IsChecked = false;
                
            }
        }

        public void chkRole1_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirror of chkRole1_Checked, with the same confirmation, wait window and protection
            // check, but it writes 0 at 4002 and, on refusal or failure, puts the tick back.
            if (!boolRole1)
            {
                return;
            }

            onayWin = new onayWindow();
            onayWin.lblOnayMessage.Text = rm.GetString("msgRole1KapatOnay", ci);
            try
            {
                onayWin.Owner = this;
                onayWin.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (onayWin.Onaylandi)
            {
                if (mWin.worker.IsBusy)
                {
                    w = new waitWindow();
                    w.lblwaitMessage.Text = rm.GetString("msgWait", ci);
                    w.BorderBrush = System.Windows.Media.Brushes.DarkRed;
                    w.Owner = this;
                    w.Show();
                }

                try
                {

                    if (AyarKorumaKapat(mWin))
                    {
                        if (!mWin.rwd.RoleAcKapat(4000, 1111u))
                        {
                            throw new System.Exception();
                        }
                        if (!mWin.rwd.RoleAcKapat(4002, 0u))
                        {
                            throw new System.Exception();
                        }
                    }
                    else
                    {
                        // Restoring the tick raises Checked, which returns at once because
                        // boolRole1 is still true.
                        this.chkRole1.IsChecked = true;
                        return;

                    }
                }
                catch (Exception)
                {
                    Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                    this.chkRole1.IsChecked = true;
                    return;
                }
                finally
                {
                    if (w != null)
                        w.Close();
                    this.Focus();
                }


                // Recorded as off only after both writes succeeded.
                boolRole1 = false;
                this.chkRole1.IsChecked = false;

                Metodlar.StatusBarAlert(rm.GetString("msgRole1KapatSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen, mWin, null);

            }
            else
            {
                this.chkRole1.IsChecked = true;

            }
        }


        /// <summary>
        /// Same flow as chkRole1_Checked for Role2, with its state written at 4004 instead of 4002.
        /// </summary>
        public void chkRole2_Checked(object sender, RoutedEventArgs e)
        {

            if (boolRole2)
            {
                return;
            }
            
            onayWin = new onayWindow();
            onayWin.lblOnayMessage.Text = rm.GetString("msgRole2AcOnay", ci);
            try
            {
                onayWin.Owner = this;
                onayWin.ShowDialog();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (onayWin.Onaylandi)
            {
                if (mWin.worker.IsBusy)
                {
                    w = new waitWindow();
                    w.lblwaitMessage.Text = rm.GetString("msgWait", ci);
                    w.BorderBrush = System.Windows.Media.Brushes.DarkRed;
                    w.Owner = this;
                    w.Show();
                }

                try
                {
               
                    if (AyarKorumaKapat(mWin))
                    {
                        if (!mWin.rwd.RoleAcKapat(4000, 1111u))
                        {
                            throw new System.Exception();
                        }
                        if (!mWin.rwd.RoleAcKapat(4004, 1u))
                        {
                            throw new System.Exception();
                        }
                    }
                    else
                    {
                        this.chkRole2.IsChecked = false;
                        return;

                    }
                }
                catch (Exception)
                {
                    Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                    this.chkRole2.IsChecked = false;
                    return;
                }
                finally 
                {
                    if (w != null)
                        w.Close();
                    this.Focus();
                }

                boolRole2 = true;
                this.chkRole2.IsChecked = true;

           
                Metodlar.StatusBarAlert(rm.GetString("msgRole2AcSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen, mWin, null);

            }
            else
            {
                this.chkRole2.IsChecked = false;
                                
            }
        }

        /// <summary>
        /// Turns Role2 off with 1111 at 4000 and then 0 at 4004, restoring the tick when
        /// confirmation, password or either write fails.
        /// </summary>
        public void chkRole2_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!boolRole2)
            {
                return;
            }

            onayWin = new onayWindow();
            onayWin.lblOnayMessage.Text = rm.GetString("msgRole2KapatOnay", ci);
            try
            {
                onayWin.Owner = this;
                onayWin.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (onayWin.Onaylandi)
            {
                if (mWin.worker.IsBusy)
                {
                    w = new waitWindow();
                    w.lblwaitMessage.Text = rm.GetString("msgWait", ci);
                    w.BorderBrush = System.Windows.Media.Brushes.DarkRed;
                    w.Owner = this;
                    w.Show();
                }

                try
                {

                    if (AyarKorumaKapat(mWin))
                    {
                        if (!mWin.rwd.RoleAcKapat(4000, 1111u))
                        {
                            throw new System.Exception();
                        }
                        if (!mWin.rwd.RoleAcKapat(4004, 0u))
                        {
                            throw new System.Exception();
                        }
                    }
                    else
                    {
                        this.chkRole2.IsChecked = true;
                        return;

                    }
                }
                catch (Exception)
                {
                    Metodlar.AlertGoster(mWin.rwd.modbusStatus, mWin.rwd.statusColor, this);
                    this.chkRole2.IsChecked = true;
                    return;
                }
                finally
                {
                    if (w != null)
                        w.Close();
                    this.Focus();
                }


                boolRole2 = false;
                this.chkRole2.IsChecked = false;

                Metodlar.StatusBarAlert(rm.GetString("msgRole2KapatSuccess", ci), Brushes.DarkGreen, Brushes.LightGreen, mWin, null);

            }
            else
            {
                this.chkRole2.IsChecked = true;
                
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive to be shown again with its boolRole
            // flags intact; it is hidden and detached exactly as btnExit does.
            e.Cancel = true;
            chkRole1.Checked -= chkRole1_Checked;
            chkRole1.Unchecked -= chkRole1_Unchecked;
            chkRole2.Checked -= chkRole2_Checked;
            chkRole2.Unchecked -= chkRole2_Unchecked;
            this.Hide();
        }
    }
}
