/*
 * Keeps the serial link, the chosen model and the Modbus TCP link settings per user through
 * ApplicationSettingsBase, with each group reached through one shared Default instance. Every
 * property reads and writes through the base indexer by name, so each key string must match its
 * property name exactly. Until a user value is stored, the DefaultSettingValue text is converted
 * to the property's type on first read. Changes stay in memory until Save is called on Default.
 */
using System.Configuration;

namespace MonalyzerUI.Properties
{
    /// <summary>
    /// The saved serial link settings and the chosen model, kept per user.
    /// </summary>
    internal sealed class portSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that its members can be used from more than one
        /// thread, and every caller shares this one object.
        /// </summary>
        static readonly portSettings defaultInstance = (portSettings)Synchronized(new portSettings());

        public static portSettings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string port
        {
            get { return (string)this["port"]; }
            set { this["port"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("9600")]
        public int baudRate
        {
            get { return (int)this["baudRate"]; }
            set { this["baudRate"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int parite
        {
            get { return (int)this["parite"]; }
            set { this["parite"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("1")]
        public byte slaveID
        {
            // A byte, so slave IDs run from 0 to 255; the default text "1" is converted to byte
            // before this cast sees it.
            get { return (byte)this["slaveID"]; }
            set { this["slaveID"] = value; }
        }

        /// <summary>
        /// Empty until a model is saved, which makes the program open the model picker.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string deviceModel
        {
            get { return (string)this["deviceModel"]; }
            set { this["deviceModel"] = value; }
        }
    }

    /// <summary>
    /// The saved Modbus TCP link settings and which link is in use, kept per user. The address
    /// starts at this machine.
    /// </summary>
    internal sealed class tcpSettings : ApplicationSettingsBase
    {
        static readonly tcpSettings defaultInstance = (tcpSettings)Synchronized(new tcpSettings());

        public static tcpSettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// False selects the serial link held in portSettings, and True selects the TCP link
        /// described by the settings below.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool cnnTCP
        {
            get { return (bool)this["cnnTCP"]; }
            set { this["cnnTCP"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("1")]
        public byte slaveID_tcp
        {
            get { return (byte)this["slaveID_tcp"]; }
            set { this["slaveID_tcp"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string ipAdresi
        {
            get { return (string)this["ipAdresi"]; }
            set { this["ipAdresi"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("502")]
        public ushort port_tcp
        {
            // Held as ushort, so any TCP port from 0 to 65535 fits; 502 is the standard Modbus TCP
            // port.
            get { return (ushort)this["port_tcp"]; }
            set { this["port_tcp"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("3000")]
        public ushort cnnTimeout
        {
            get { return (ushort)this["cnnTimeout"]; }
            set { this["cnnTimeout"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("1000")]
        public ushort resTimeout
        {
            get { return (ushort)this["resTimeout"]; }
            set { this["resTimeout"] = value; }
        }
    }
}
