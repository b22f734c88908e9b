/*
 * Fills the Support window's title, heading, message and Exit caption from the language resources
 * of the current UI culture when it loads, and closes on Exit or Escape.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;

namespace MonalyzerUI
{
    /// <summary>
    /// Help > Support: where to ask for help.
    /// </summary>
    public partial class supportWindow : Window
    {
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;

        public supportWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // The culture is read at load time, so a language change made before the window opens
            // applies; an en-US UI culture picks MonalyzerUI.lang.en.
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            Title = rm.GetString("Support", ci);
            lblSupport.Content = rm.GetString("Support", ci);
            txtSupport.Text = rm.GetString("msgSupport", ci);
            btnExit.Content = rm.GetString("btnExit", ci);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
