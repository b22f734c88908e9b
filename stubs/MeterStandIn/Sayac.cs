// A plain stand-in for the meter (a device), not the meter. It holds one table of holding
// registers and answers Modbus functions 3 and 16 over Modbus TCP on a loopback port and over
// Modbus RTU on a serial device. It knows only where the program reads the model code and the
// firmware version, and an optional settings password; it measures nothing.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MonalyzerUI;

namespace MeterStandIn
{
    public class Sayac
    {
        public const int TABLO_BOYU = 5000;
        /// <summary>
        /// The firmware version it reports, above the program's CTVT limit.
        /// </summary>
        public const float FIRMWARE = 2.5f;
        /// <summary>
        /// Reads 1 while a password is set and not yet written here (OzelDurumlar.Sabitler.AYAR_KORUMA_ADRESI).
        /// </summary>
        public const ushort KORUMA_ADRESI = 1016;

        readonly ushort[] tablo = new ushort[TABLO_BOYU];
        readonly object kilit = new object();
        readonly byte kole;
        readonly uint? sifre;
        bool korumali;
        TcpListener dinleyici;
        SerialPort seri;

        public Sayac(string model, byte kole, uint? sifre)
        {
            this.kole = kole;
            this.sifre = sifre;
            korumali = sifre != null;
            // The single-phase models keep their model code at 234, the others at 650; the
            // firmware version stands just before it.
            int modelAdresi = model == "606351" || model == "606352" ? 234 : 650;
            Yaz32(modelAdresi - 2, BitConverter.SingleToUInt32Bits(FIRMWARE));
            Yaz32(modelAdresi, uint.Parse(model));
            Yaz32(KORUMA_ADRESI, korumali ? 1u : 0u);
        }

        void Yaz32(int adres, uint deger)
        {
            tablo[adres] = (ushort)(deger >> 16);
            tablo[adres + 1] = (ushort)deger;
        }

        /// <summary>
        /// The reply PDU to a request PDU for unit birim, or null (silence) for another slave ID.
        /// </summary>
        public byte[] Isle(byte birim, byte[] pdu)
        {
            // Slave ID 0 gets neither the write nor an answer here, while the Modbus serial line
            // standard has every slave carry out a broadcast to address 0 without replying.
            if (birim != kole || pdu.Length == 0)
                return null;
            lock (kilit)
            {
                byte fonksiyon = pdu[0];
                if (fonksiyon != 3 && fonksiyon != 16)
                    return Istisna(fonksiyon, 1);
                if (pdu.Length < 5)
                    return Istisna(fonksiyon, 3);
                int adres = pdu[1] << 8 | pdu[2];
                int miktar = pdu[3] << 8 | pdu[4];
                if (fonksiyon == 3)
                {
                    if (miktar < 1 || miktar > 125)
                        return Istisna(fonksiyon, 3);
                    if (adres + miktar > TABLO_BOYU)
                        return Istisna(fonksiyon, 2);
                    byte[] cevap = new byte[2 + 2 * miktar];
                    cevap[0] = 3;
                    cevap[1] = (byte)(2 * miktar);
                    for (int i = 0; i < miktar; i++)
                    {
                        cevap[2 + 2 * i] = (byte)(tablo[adres + i] >> 8);
                        cevap[3 + 2 * i] = (byte)tablo[adres + i];
                    }
                    return cevap;
                }
                if (miktar < 1 || miktar > 123 || pdu.Length != 6 + 2 * miktar || pdu[5] != 2 * miktar)
                    return Istisna(fonksiyon, 3);
                if (adres + miktar > TABLO_BOYU)
                    return Istisna(fonksiyon, 2);
                for (int i = 0; i < miktar; i++)
                    tablo[adres + i] = (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                if (adres <= KORUMA_ADRESI + 1 && adres + miktar > KORUMA_ADRESI)
                {
                    uint yazilan = (uint)tablo[KORUMA_ADRESI] << 16 | tablo[KORUMA_ADRESI + 1];
                    if (yazilan == sifre)
                        korumali = false;
                    Yaz32(KORUMA_ADRESI, korumali ? 1u : 0u);
                }
                return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
            }
        }

        static byte[] Istisna(byte fonksiyon, byte kod)
        {
            return new byte[] { (byte)(fonksiyon | 0x80), kod };
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and gives the port.
        /// </summary>
        public int TcpBaslat(int port)
        {
            dinleyici = new TcpListener(IPAddress.Loopback, port);
            dinleyici.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient istemci = dinleyici.AcceptTcpClient();
                        new Thread(() => TcpIstemci(istemci)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // Durdur stopped the listener.
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)dinleyici.LocalEndpoint).Port;
        }

        void TcpIstemci(TcpClient istemci)
        {
            using (istemci)
            {
                NetworkStream akis = istemci.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] baslik = Oku(akis, 7);
                        byte[] cevap = Isle(baslik[6], Oku(akis, (baslik[4] << 8 | baslik[5]) - 1));
                        if (cevap == null)
                            continue;
                        byte[] cerceve = new byte[7 + cevap.Length];
                        Array.Copy(baslik, cerceve, 4);
                        cerceve[4] = (byte)((cevap.Length + 1) >> 8);
                        cerceve[5] = (byte)(cevap.Length + 1);
                        cerceve[6] = baslik[6];
                        Array.Copy(cevap, 0, cerceve, 7, cevap.Length);
                        akis.Write(cerceve, 0, cerceve.Length);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// Answers on a serial device; the frame's length follows from its function code.
        /// </summary>
        public void RtuBaslat(string cihaz)
        {
            seri = new SerialPort(cihaz, 9600, Parity.None, 8, StopBits.One);
            seri.Open();
            Stream akis = seri.BaseStream;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        byte[] bas = Oku(akis, 2);
                        byte[] govde = Oku(akis, bas[1] == 16 ? 5 : 6);
                        if (bas[1] == 16)
                        {
                            byte[] veri = Oku(akis, govde[4] + 2);
                            byte[] tum = new byte[govde.Length + veri.Length];
                            govde.CopyTo(tum, 0);
                            veri.CopyTo(tum, govde.Length);
                            govde = tum;
                        }
                        byte[] cerceve = new byte[2 + govde.Length];
                        bas.CopyTo(cerceve, 0);
                        govde.CopyTo(cerceve, 2);
                        int boy = cerceve.Length - 2;
                        ushort crc = Utils.CRC16(cerceve, boy);
                        if (cerceve[boy] != (byte)crc || cerceve[boy + 1] != (byte)(crc >> 8))
                        {
                            seri.DiscardInBuffer();
                            continue;
                        }
                        byte[] pdu = new byte[boy - 1];
                        Array.Copy(cerceve, 1, pdu, 0, pdu.Length);
                        byte[] cevap = Isle(cerceve[0], pdu);
                        if (cevap == null)
                            continue;
                        byte[] gonder = new byte[cevap.Length + 3];
                        gonder[0] = kole;
                        cevap.CopyTo(gonder, 1);
                        crc = Utils.CRC16(gonder, cevap.Length + 1);
                        gonder[cevap.Length + 1] = (byte)crc;
                        gonder[cevap.Length + 2] = (byte)(crc >> 8);
                        akis.Write(gonder, 0, gonder.Length);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Durdur()
        {
            if (dinleyici != null)
                dinleyici.Stop();
            if (seri != null)
                seri.Close();
        }

        static byte[] Oku(Stream akis, int miktar)
        {
            byte[] tampon = new byte[Math.Max(miktar, 0)];
            int okunan = 0;
            while (okunan < tampon.Length)
            {
                int n = akis.Read(tampon, okunan, tampon.Length - okunan);
                if (n == 0)
                    throw new IOException("closed");
                okunan += n;
            }
            return tampon;
        }
    }
}
