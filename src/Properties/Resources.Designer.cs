using System.Globalization;
using System.Resources;

namespace MonalyzerUI.Properties
{
    /// <summary>
    /// Reads Resources.resx: the register maps as XML text and the help PDFs as bytes.
    /// </summary>
    internal static class Resources
    {
        static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("MonalyzerUI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string kaynak_ECRAS200 { get { return ResourceManager.GetString("kaynak_ECRAS200", Culture); } }
        internal static string kaynak_ECRAS220 { get { return ResourceManager.GetString("kaynak_ECRAS220", Culture); } }
        internal static string kaynak_KLEA110P { get { return ResourceManager.GetString("kaynak_KLEA110P", Culture); } }
        internal static string kaynak_KLEA220P { get { return ResourceManager.GetString("kaynak_KLEA220P", Culture); } }
        internal static string kaynak_KLEA220PB { get { return ResourceManager.GetString("kaynak_KLEA220PB", Culture); } }
        internal static string kaynak_POWYS3101 { get { return ResourceManager.GetString("kaynak_POWYS3101", Culture); } }
        internal static string kaynak_POWYS3122 { get { return ResourceManager.GetString("kaynak_POWYS3122", Culture); } }
        internal static string kaynak_POWYS1110 { get { return ResourceManager.GetString("kaynak_POWYS1110", Culture); } }

        internal static byte[] MonalyzerHelp_tr { get { return (byte[])ResourceManager.GetObject("MonalyzerHelp_tr", Culture); } }
        internal static byte[] MonalyzerHelp_eng { get { return (byte[])ResourceManager.GetObject("MonalyzerHelp_eng", Culture); } }
    }
}
