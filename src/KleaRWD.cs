using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using System.Windows.Media;

namespace MonalyzerUI
{
    /// <summary>
    /// The program's Modbus master: function 3 reads and function 16 writes, over serial Modbus
    /// RTU through sp or over Modbus TCP through connect, whichever Data.tcpSettings.cnnTCP names,
    /// to the slave ID that Data holds for that link. Every value is two registers, high word
    /// first.
    /// </summary>
    public class KleaRWD
    {
        public delegate void ExceptionData(ushort id, byte unit, byte function, byte exception);
        /// <summary>
        /// A failed TCP exchange: the device's exception code, or 253 not connected, 254
        /// connection lost, 255 timeout, 20 too few bytes. Serial failures are told through
        /// modbusStatus only.
        /// </summary>
        public event ExceptionData OnException;

        public SerialPort sp = new SerialPort();
        /// <summary>
        /// The text and colour of the last open, close or failed exchange, for the status bar.
        /// </summary>
        public string modbusStatus = string.Empty;
        public Brush statusColor = Brushes.DarkGreen;
        /// <summary>
        /// Built afresh by every ReadDefaultSettings: one entry per register pair, keyed by the
        /// pair's Adres, as a float and as an unsigned integer.
        /// </summary>
        public Dictionary<string, float> floatRegs = new Dictionary<string, float>();
        public Dictionary<string, uint> intRegs = new Dictionary<string, uint>();
        /// <summary>
        /// TCP response timeout in ms.
        /// </summary>
        public ushort timeout = 1000;
        /// <summary>
        /// The data of the last TCP reply, null after a failed one.
        /// </summary>
        public byte[] values;

        TcpClient tcp;
        NetworkStream akis;
        ushort islemNo;

        static readonly ResourceManager rmEn = new ResourceManager("MonalyzerUI.lang.en", typeof(KleaRWD).Assembly);
        static readonly ResourceManager rmTr = new ResourceManager("MonalyzerUI.lang.tr", typeof(KleaRWD).Assembly);
        static readonly Dictionary<byte, string> hataAnahtari = new Dictionary<byte, string>
        {
            { 1, "excIllegalFunction" }, { 2, "excIllegalDataAdr" }, { 3, "excIllegalDataVal" },
            { 4, "excSlaveDeviceFailure" }, { 5, "excAck" }, { 6, "excSlaveIsBusy" },
            { 10, "excGatePathUnavailable" }, { 20, "excInsufficientBytesReceived" },
            { 253, "excExceptionNotConnected" }, { 254, "excExceptionConnectionLost" },
            { 255, "excExceptionTimeout" }
        };

        public bool connected
        {
            get { return tcp != null && tcp.Connected; }
        }

        /// <summary>
        /// Opens the serial port, 8 data bits and one stop bit; delay is how long a reply is
        /// waited for, in ms.
        /// </summary>
        public bool Open(string port, int baud, Parity parity, int delay)
        {
            try
            {
                if (sp.IsOpen)
                    sp.Close();
                sp.PortName = port;
                sp.BaudRate = baud;
                sp.Parity = parity;
                sp.DataBits = 8;
                sp.StopBits = StopBits.One;
                sp.ReadTimeout = delay;
                sp.WriteTimeout = delay;
                sp.Open();
                Durum(string.Format(Metin("msgPortAcik"), port), Brushes.DarkGreen);
                return true;
            }
            catch (Exception)
            {
                Durum(string.Format(Metin("msgPortHata"), port), Brushes.DarkRed);
                return false;
            }
        }

        public bool Close()
        {
            try
            {
                sp.Close();
                Durum(string.Format(Metin("msgPortKapali"), sp.PortName), Brushes.DarkGreen);
                return true;
            }
            catch (Exception)
            {
                Durum(string.Format(Metin("msgPortHata"), sp.PortName), Brushes.DarkRed);
                return false;
            }
        }

        /// <summary>
        /// Throws when no connection is made within cnnTimeout ms.
        /// </summary>
        public void connect(string ip, ushort port, bool noDelay, ushort cnnTimeout)
        {
            disconnect();
            TcpClient istemci = new TcpClient();
            try
            {
                if (!istemci.ConnectAsync(ip, port).Wait(cnnTimeout))
                    throw new TimeoutException(ip + ":" + port);
            }
            catch (Exception)
            {
                istemci.Close();
                throw;
            }
            istemci.NoDelay = noDelay;
            tcp = istemci;
            akis = istemci.GetStream();
        }

        public void disconnect()
        {
            if (tcp != null)
                tcp.Close();
            tcp = null;
            akis = null;
        }

        public bool ReadDefaultSettings(ushort start, ushort count)
        {
            floatRegs = new Dictionary<string, float>();
            intRegs = new Dictionary<string, uint>();
            ushort[] regs = Oku(start, count);
            if (regs == null)
                return false;
            for (int i = 0; i + 1 < count; i += 2)
            {
                uint deger = ((uint)regs[i] << 16) | regs[i + 1];
                string adres = Utils.strAdres(start + i);
                intRegs[adres] = deger;
                floatRegs[adres] = BitConverter.ToSingle(BitConverter.GetBytes(deger), 0);
            }
            return true;
        }

        /// <summary>
        /// The Auto search's probe: a serial read from the given slave ID, whatever Data holds.
        /// </summary>
        public bool SendFc3_DefaultSettings(byte slaveID, ushort start, ushort count, ref ushort[] values)
        {
            ushort[] regs = Registerler(RtuIstek(slaveID, OkumaIstegi(start, count), 2 + 2 * count), count);
            if (regs == null)
                return false;
            values = regs;
            return true;
        }

        public bool WriteRegisters(ushort adres, uint value)
        {
            byte[] pdu = { 16, (byte)(adres >> 8), (byte)adres, 0, 2, 4,
                (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            return Istek(pdu, 5) != null;
        }

        public bool ResetValues(ushort adres, uint value)
        {
            return WriteRegisters(adres, value);
        }

        public bool RoleAcKapat(ushort adres, uint value)
        {
            return WriteRegisters(adres, value);
        }

        /// <summary>
        /// deger is 1 while the settings are protected.
        /// </summary>
        public bool AyarKorumaOku(ref ushort deger)
        {
            ushort[] regs = Oku(OzelDurumlar.Sabitler.AYAR_KORUMA_ADRESI, 2);
            if (regs == null)
                return false;
            deger = regs[1];
            return true;
        }

        public bool AyarKorumaYaz(ushort sifre)
        {
            return WriteRegisters(OzelDurumlar.Sabitler.AYAR_KORUMA_ADRESI, sifre);
        }

        public bool SayacAktivasyon()
        {
            return WriteRegisters(OzelDurumlar.Sabitler.SAYAC_AKTIVASYON_ADRESI, 1);
        }

        public bool SaveSettingsAndReset()
        {
            return WriteRegisters(OzelDurumlar.Sabitler.KAYDET_RESET_ADRESI, 1);
        }

        ushort[] Oku(ushort start, ushort count)
        {
            return Registerler(Istek(OkumaIstegi(start, count), 2 + 2 * count), count);
        }

        static byte[] OkumaIstegi(ushort start, ushort count)
        {
            return new byte[] { 3, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count };
        }

        /// <summary>
        /// The registers of a function 3 reply, or null when there is none.
        /// </summary>
        static ushort[] Registerler(byte[] cevap, ushort count)
        {
            if (cevap == null)
                return null;
            ushort[] regs = new ushort[count];
            for (int i = 0; i < count; i++)
                regs[i] = (ushort)((cevap[2 + 2 * i] << 8) | cevap[3 + 2 * i]);
            return regs;
        }

        /// <summary>
        /// Sends a request over the link Data names and gives the reply's PDU, cevapBoyu bytes
        /// long, or null after a failure.
        /// </summary>
        byte[] Istek(byte[] pdu, int cevapBoyu)
        {
            if (Data.tcpSettings.cnnTCP)
                return TcpIstek(pdu, cevapBoyu);
            return RtuIstek(Data.portSettings.slaveID, pdu, cevapBoyu);
        }

        byte[] RtuIstek(byte kole, byte[] pdu, int cevapBoyu)
        {
            byte[] cerceve = new byte[pdu.Length + 3];
            cerceve[0] = kole;
            Array.Copy(pdu, 0, cerceve, 1, pdu.Length);
            ushort crc = Utils.CRC16(cerceve, pdu.Length + 1);
            cerceve[pdu.Length + 1] = (byte)crc;
            cerceve[pdu.Length + 2] = (byte)(crc >> 8);
            byte[] cevap = new byte[cevapBoyu + 3];
            int boy = cevap.Length;
            try
            {
                sp.DiscardInBuffer();
                sp.Write(cerceve, 0, cerceve.Length);
                int okunan = 0;
                while (okunan < boy)
                {
                    okunan += sp.Read(cevap, okunan, boy - okunan);
                    // An exception reply is five bytes: ID, function | 0x80, code, CRC.
                    if (okunan >= 2 && (cevap[1] & 0x80) != 0)
                        boy = 5;
                }
            }
            catch (Exception)
            {
                Durum(Metin(sp.IsOpen ? "excExceptionTimeout" : "excExceptionNotConnected"), Brushes.DarkRed);
                return null;
            }
            crc = Utils.CRC16(cevap, boy - 2);
            if (cevap[boy - 2] != (byte)crc || cevap[boy - 1] != (byte)(crc >> 8))
            {
                Durum(Metin("msgCRCHata"), Brushes.DarkRed);
                return null;
            }
            byte[] cevapPdu = new byte[boy - 3];
            Array.Copy(cevap, 1, cevapPdu, 0, cevapPdu.Length);
            if (cevap[0] != kole)
            {
                Durum(Metin("msgCevapHatali"), Brushes.DarkRed);
                return null;
            }
            return Denetle(cevapPdu, pdu, cevapBoyu);
        }

        byte[] TcpIstek(byte[] pdu, int cevapBoyu)
        {
            values = null;
            ushort no = ++islemNo;
            byte birim = Data.tcpSettings.slaveID_tcp;
            if (!connected)
            {
                Hata(no, birim, pdu[0], 253);
                return null;
            }
            byte[] istek = new byte[7 + pdu.Length];
            istek[0] = (byte)(no >> 8);
            istek[1] = (byte)no;
            istek[4] = (byte)((pdu.Length + 1) >> 8);
            istek[5] = (byte)(pdu.Length + 1);
            istek[6] = birim;
            Array.Copy(pdu, 0, istek, 7, pdu.Length);
            byte[] cevap;
            try
            {
                akis.ReadTimeout = timeout;
                akis.Write(istek, 0, istek.Length);
                byte[] baslik;
                // A late reply to an earlier request carries another transaction id and is
                // passed over.
                do
                {
                    baslik = TamOku(7);
                    cevap = TamOku((baslik[4] << 8 | baslik[5]) - 1);
                } while ((baslik[0] << 8 | baslik[1]) != no);
            }
            catch (IOException ex)
            {
                SocketException se = ex.InnerException as SocketException;
                Hata(no, birim, pdu[0], (byte)(se != null && se.SocketErrorCode == SocketError.TimedOut ? 255 : 254));
                return null;
            }
            catch (Exception)
            {
                Hata(no, birim, pdu[0], 254);
                return null;
            }
            if (cevap.Length >= 2 && (cevap[0] & 0x80) != 0)
            {
                Hata(no, birim, pdu[0], cevap[1]);
                return null;
            }
            if (Denetle(cevap, pdu, cevapBoyu) == null)
            {
                Hata(no, birim, pdu[0], 20);
                return null;
            }
            values = new byte[cevap.Length - 1];
            Array.Copy(cevap, 1, values, 0, values.Length);
            return cevap;
        }

        byte[] TamOku(int miktar)
        {
            byte[] tampon = new byte[Math.Max(miktar, 0)];
            int okunan = 0;
            while (okunan < tampon.Length)
            {
                int n = akis.Read(tampon, okunan, tampon.Length - okunan);
                if (n == 0)
                    throw new EndOfStreamException();
                okunan += n;
            }
            return tampon;
        }

        /// <summary>
        /// Checks a reply's PDU against its request: an exception reply, another function or
        /// another length fails.
        /// </summary>
        byte[] Denetle(byte[] cevap, byte[] istek, int cevapBoyu)
        {
            if (cevap.Length >= 2 && (cevap[0] & 0x80) != 0)
            {
                Durum(Metin(HataAnahtari(cevap[1])), Brushes.DarkRed);
                return null;
            }
            if (cevap.Length != cevapBoyu || cevap[0] != istek[0] || (cevap[0] == 3 && cevap[1] != cevapBoyu - 2))
            {
                Durum(Metin("msgCevapHatali"), Brushes.DarkRed);
                return null;
            }
            return cevap;
        }

        void Hata(ushort no, byte birim, byte fonksiyon, byte kod)
        {
            Durum(Metin(HataAnahtari(kod)), Brushes.DarkRed);
            if (OnException != null)
                OnException(no, birim, fonksiyon, kod);
        }

        static string HataAnahtari(byte kod)
        {
            string anahtar;
            return hataAnahtari.TryGetValue(kod, out anahtar) ? anahtar : "msgCevapHatali";
        }

        void Durum(string metin, Brush renk)
        {
            modbusStatus = metin;
            statusColor = renk;
        }

        /// <summary>
        /// A text of the lang resources in the current UI language; any language but Turkish
        /// reads the English one, as MainWindow does.
        /// </summary>
        static string Metin(string anahtar)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            return (ci.TwoLetterISOLanguageName == "tr" ? rmTr : rmEn).GetString(anahtar, ci);
        }
    }
}
