using System;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace MonalyzerUI
{
    public partial class deviceWindow : System.Windows.Window
    {
        Assembly asm = Assembly.Load("MonalyzerUI");
        CultureInfo ci;
        ResourceManager rm;
        public deviceWindow()
        {
            InitializeComponent();
            ci = Thread.CurrentThread.CurrentUICulture;
            rm = new ResourceManager("MonalyzerUI.lang." + ci.TwoLetterISOLanguageName, asm);
            // The first model in the list is preselected.
            this.cmbModel.SelectedIndex = 0;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // When no model is stored yet, the window closes without saving the selection.
            if (String.IsNullOrEmpty(Data.portSettings.deviceModel))
            {
                this.Close();
            }
            else
            {
                Data.portSettings.deviceModel = (this.cmbModel.SelectedItem as ComboBoxItem).Content.ToString();
                // The model is saved together with the port settings, because Save writes all five
                // values at once.
                RWDosya.Save(Data.portSettings.port, Data.portSettings.baudRate, Data.portSettings.parite, Data.portSettings.slaveID, Data.portSettings.deviceModel);
                ((MainWindow)this.Owner).ModelAyarla();
            }
            this.Close();
        }
        /// <summary>
        /// If the file cannot be read, the model becomes empty, which makes ModelAyarla open the
        /// model picker.
        /// </summary>
        public static void DosyaOku()
        {
            try
            {
                Data.portSettings.deviceModel = RWDosya.Load();
            }
            catch (Exception ex)
            {
                Data.portSettings.deviceModel = "";
                MessageBox.Show(ex.Message);
            }
        }
    }
}
