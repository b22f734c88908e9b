/*
 * Shows a short alert whose title and OK caption come from the language resources of the current
 * UI culture, read when the window loads; OK or Escape closes it.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;

namespace MonalyzerUI
{
    /// <summary>
    /// A message the user closes with OK or Escape; Metodlar.AlertGoster fills and shows it.
    /// </summary>
    public partial class alertWindow : Window
    {
        CultureInfo ci;
        Assembly asm = Assembly.Load("MonalyzerUI");
        ResourceManager rm;

        public alertWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // The base name ends in the culture's two-letter code, so an en-US UI culture reads
            // MonalyzerUI.lang.en.
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            lblAlertTitle.Content = rm.GetString("lblAlertTitle", ci);
            btnOK.Content = rm.GetString("btnOK", ci);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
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
