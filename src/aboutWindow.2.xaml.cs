using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace MonalyzerUI
{
    public partial class aboutWindow : System.Windows.Window
    {
        Assembly asm = Assembly.Load("MonalyzerUI");
        CultureInfo ci;
        ResourceManager rm;
        public aboutWindow()
        {
            InitializeComponent();
            ci = Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            this.lblAboutMonalyzer.Content = rm.GetString("About", ci);
            this.lblAboutDevelop1.Content = "jane doe";
            this.lblAboutDevelop2.Content = "john roe";
            this.lblVersion.Content = this.lblVersion.Content + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.lblVersion.Content += "(" + Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString() + ")";
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
