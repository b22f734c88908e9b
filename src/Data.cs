/*
 * Holds application-wide settings as constants, enums and static fields nested in one struct:
 * device model codes, allowed baud rates, serial and TCP connection values, and polling settings.
 * Static fields are shared by the whole process and start at their type defaults (null, 0, false)
 * until assigned.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace MonalyzerUI
{
    /// <summary>
    /// Data has no instance fields, so its nested types act as grouping only and need no instance.
    /// </summary>
    public struct Data
    {
        //uygulama ile ilgili bilgiler.
        public enum MODEL_ADRESLERI
        {
            model_GENEL = 650,
            model_POWYS1110 = 234
        };
        /// <summary>
        /// Each member's value equals the rate it names, so a cast gives the rate directly:
        /// (int)baud_9600 is 9600.
        /// </summary>
        public enum baudRateListe : int
        {
            baud_1200 = 1200,
            baud_2400 = 2400,
            baud_4800 = 4800,
            baud_9600 = 9600,
            baud_19200 = 19200,
            baud_38400 = 38400,
            baud_57600 = 57600
        }

        //slave common properties
        public struct modelNo
        {
            public const string ECRAS200 = "606212";
            public const string ECRAS220 = "606213";
            public const string KLEA110P = "606180";
            public const string KLEA220P = "606160";
            /// <summary>
            /// The _161, _306 and _308 suffixes give a second code under an existing model name.
            /// </summary>
            public const string KLEA220P_161 = "606161";
            public const string KLEA220PB = "606163";
            public const string POWYS3100 = "606300";
            public const string POWYS3101 = "606303";
            public const string POWYS3111 = "606304";
            public const string POWYS3121 = "606305";
            public const string POWYS3121_306 = "606306";
            public const string POWYS3122 = "606307";
            public const string POWYS3122_308 = "606308";

            public const string POWYS1110 = "606351";
            public const string POWYS1120 = "606352";

        }
        public struct portSettings
        {
            public static string port;
            public static int baudRate;
            public static int parite;
            public static byte slaveID ;
            public static string deviceModel;
        }
        public struct sorguSettings
        {
            public static double sorguStep;
            public static bool sorguDurdur ;
        }

        //tcp port ayarları
        public struct tcpSettings
        {
            public static bool cnnTCP;
            /// <summary>
            /// Kept apart from portSettings.slaveID, so serial and TCP unit IDs can differ; port
            /// and timeouts are ushort, limited to 0–65535.
            /// </summary>
            public static byte slaveID_tcp;
            public static string ipAdresi;
            public static ushort port_tcp;
            public static ushort cnnTimeout;
            public static ushort resTimeout;
        }

    }
}
