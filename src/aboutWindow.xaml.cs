/*
 * Fills the about window's labels with text from a resource set chosen by the current UI culture's
 * two-letter language code, and adds the executing assembly's version to the version label. On
 * load it takes its owner as the main window, rebuilds the resource manager and sets the remaining
 * captions. Each time a width animation completes, the next of ten numbered frame images is shown
 * and the animation is started again, so the flag picture cycles. Escape or the exit button closes
 * the window.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Diagnostics;

namespace MonalyzerUI
{
    /// <summary>
    /// Interaction logic for aboutWindow.xaml
    /// </summary>
	public partial class aboutWindow : Window
	{
		MainWindow mWin;
        Assembly asm = Assembly.Load("MonalyzerUI");
        CultureInfo ci;
        ResourceManager rm;

		public aboutWindow()
		{
			this.InitializeComponent();
            ci = Thread.CurrentThread.CurrentUICulture;
            // The base name ends in the two-letter code, so a UI culture of en-US reads strings
            // from MonalyzerUI.lang.en in this assembly.
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            this.lblAboutMonalyzer.Content = rm.GetString("About", ci);
            this.lblAboutDevelop1.Content = "jane doe";
            this.lblAboutDevelop2.Content = "john roe";
            this.lblVersion.Content = this.lblVersion.Content + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.lblVersion.Content += "(" + Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString() + ")";
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An owner that is not a MainWindow makes this cast throw, while a null owner leaves
            // mWin null.
            this.mWin = (MainWindow)Owner;
            ci = Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            
            lblAbout.Content = rm.GetString("lblAbout", ci);
            btnExit.Content = rm.GetString("btnExit", ci);
            lblWeb.Content = rm.GetString("lblWeb",ci);
            lblGMPosta.Content = rm.GetString("lblGMPosta",ci);
            lblGMAdres.Content = rm.GetString("lblGMAdres", ci);

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute address with the system's default handler, and marking the
            // event handled stops the window from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #region Zastava
        int ctr = 0;

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            ShowImage();
            // Restarting the same animation raises Completed again, which keeps the frame loop
            // running.
            da.BeginAnimation(WidthProperty, da);
        }

        private void ShowImage()
        {
            string imgPath = "/images/animation/tmp-" + ctr + ".png";
            BitmapImage sourceImage = new BitmapImage();
            sourceImage.BeginInit();
            sourceImage.UriSource = new Uri(imgPath, UriKind.Relative);
            sourceImage.EndInit();
            flagImage.Source = sourceImage;
            ctr++;
            // ctr stays in 0 to 9, so frames tmp-0 to tmp-9 show in order and then wrap.
            if (ctr > 9)
            {
                ctr = 0;
            }
        }

        #endregion

        // EXIT button
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        // kad se press ESC
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
	}
}
