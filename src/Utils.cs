namespace MonalyzerUI
{
    /// <summary>
    /// Register address text and the Modbus RTU checksum, shared by KleaRWD and the meter stand-in.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// A cell's Adres for a wire address: 40001 + the address in five digits, so 900 gives
        /// "40901".
        /// </summary>
        public static string strAdres(int adres)
        {
            return (40001 + adres).ToString("00000");
        }

        /// <summary>
        /// Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) of the first miktar bytes. On
        /// the wire the low byte goes first.
        /// </summary>
        public static ushort CRC16(byte[] veri, int miktar)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < miktar; i++)
            {
                crc ^= veri[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
