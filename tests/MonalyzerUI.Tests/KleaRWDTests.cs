extern alias standin;

using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using MonalyzerUI;
using Xunit;
using Sayac = standin::MeterStandIn.Sayac;

namespace MonalyzerUI.Tests
{
    /// <summary>
    /// KleaRWD against the meter stand-in, over Modbus TCP on loopback and over Modbus RTU on a
    /// socat pty pair. The tests share Data's static settings, so they run one after another.
    /// </summary>
    [Collection("Data")]
    public class KleaRWDTests
    {
        /// <summary>
        /// One link from a fresh KleaRWD to a fresh stand-in; programKole is the slave ID that Data
        /// holds for the link.
        /// </summary>
        sealed class Hat : IDisposable
        {
            /// <summary>
            /// A timeout of 500 keeps a silent slave from holding up a test for long;
            /// AnotherSlaveIDGetsNoAnswer waits out exactly this timeout.
            /// </summary>
            public readonly KleaRWD rwd = new KleaRWD { timeout = 500 };
            public readonly Sayac sayac;
            readonly Process socat;
            readonly string klasor;

            public Hat(bool tcp, string model = "606212", byte sayacKole = 1, byte programKole = 1, uint? sifre = null)
            {
                Data.portSettings.deviceModel = model;
                OzelDurumlar.Getir();
                Data.tcpSettings.cnnTCP = tcp;
                sayac = new Sayac(model, sayacKole, sifre);
                if (tcp)
                {
                    Data.tcpSettings.slaveID_tcp = programKole;
                    rwd.connect("127.0.0.1", (ushort)sayac.TcpBaslat(0), true, 1000);
                    return;
                }
                Data.portSettings.slaveID = programKole;
                klasor = Directory.CreateTempSubdirectory("pty").FullName;
                string sayacUcu = Path.Combine(klasor, "sayac"), programUcu = Path.Combine(klasor, "program");
                // socat makes two linked pseudo-terminals and places symlinks to them in the
                // temporary folder; raw and echo=0 pass the bytes through unchanged and unechoed,
                // so Modbus frames cross intact.
                socat = Process.Start("socat", "pty,raw,echo=0,link=" + sayacUcu + " pty,raw,echo=0,link=" + programUcu);
                // socat creates the links some time after it starts, so this waits up to 100 × 50
                // = 5000 ms for both; if they never appear, the loop just ends and the next step
                // meets the missing device.
                for (int i = 0; i < 100 && !(File.Exists(sayacUcu) && File.Exists(programUcu)); i++)
                    Thread.Sleep(50);
                sayac.RtuBaslat(sayacUcu);
                // modbusStatus is given as the failure message, so a failed Open shows why.
                Assert.True(rwd.Open(programUcu, 9600, Parity.None, 500), rwd.modbusStatus);
            }

            public void Dispose()
            {
                rwd.disconnect();
                rwd.Close();
                sayac.Durdur();
                if (socat != null)
                {
                    socat.Kill();
                    socat.WaitForExit();
                    Directory.Delete(klasor, true);
                }
            }
        }

        static string Metin(string anahtar)
        {
            // Reads the English strings straight from the program's assembly, so the expected
            // status text does not depend on the culture of the test machine.
            return new ResourceManager("MonalyzerUI.lang.en", typeof(KleaRWD).Assembly).GetString(anahtar);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadsTheInfoBlockAndAWrittenValueBack(bool tcp)
        {
            using (Hat hat = new Hat(tcp, sayacKole: 7, programKole: 7))
            {
                Assert.True(hat.rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.INFO_ADRESI, 4));
                Assert.Equal(Sayac.FIRMWARE, hat.rwd.floatRegs.ElementAt(0).Value);
                Assert.Equal(606212u, hat.rwd.intRegs.ElementAt(1).Value);

                // 0x3FC00000 is the IEEE 754 single for 1.5. It is written as two registers at the
                // start of the settings block and is expected back in floatRegs under that
                // address's Adres text.
                Assert.True(hat.rwd.WriteRegisters(OzelDurumlar.Sabitler.AYARLAR_ADRES, 0x3FC00000));
                Assert.True(hat.rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.AYARLAR_ADRES, OzelDurumlar.Sabitler.AYARLAR_MIKTAR));
                Assert.Equal(1.5f, hat.rwd.floatRegs[Utils.strAdres(OzelDurumlar.Sabitler.AYARLAR_ADRES)]);
                Assert.Equal(OzelDurumlar.Sabitler.AYARLAR_MIKTAR / 2, hat.rwd.intRegs.Count);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnExceptionReplyFailsTheReadWithItsCode(bool tcp)
        {
            using (Hat hat = new Hat(tcp))
            {
                byte kod = 0;
                hat.rwd.OnException += (id, unit, function, exception) => kod = exception;
                Assert.True(hat.rwd.ReadDefaultSettings(0, 2));

                Assert.False(hat.rwd.ReadDefaultSettings(Sayac.TABLO_BOYU - 1, 2));
                Assert.Empty(hat.rwd.intRegs);
                Assert.Equal(Metin("excIllegalDataAdr"), hat.rwd.modbusStatus);
                // Only the TCP path reports the code through OnException; over RTU kod stays 0
                // although the status text is the same.
                Assert.Equal(tcp ? 2 : 0, kod);
                if (tcp)
                    Assert.Null(hat.rwd.values);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnotherSlaveIDGetsNoAnswer(bool tcp)
        {
            using (Hat hat = new Hat(tcp, sayacKole: 1, programKole: 2))
            {
                byte kod = 0;
                hat.rwd.OnException += (id, unit, function, exception) => kod = exception;
                Assert.False(hat.rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.INFO_ADRESI, 4));
                Assert.Equal(Metin("excExceptionTimeout"), hat.rwd.modbusStatus);
                Assert.Equal(tcp ? 255 : 0, kod);
            }
        }

        [Fact]
        public void TheAutoSearchProbeFindsOnlyTheMetersSlaveID()
        {
            using (Hat hat = new Hat(false, sayacKole: 5, programKole: 1))
            {
                ushort[] regBuffer = new ushort[2];
                Assert.False(hat.rwd.SendFc3_DefaultSettings(4, 0, 2, ref regBuffer));
                Assert.True(hat.rwd.SendFc3_DefaultSettings(5, (ushort)Data.MODEL_ADRESLERI.model_GENEL, 2, ref regBuffer));
                Assert.Equal(606212u, (uint)regBuffer[0] << 16 | regBuffer[1]);
            }
        }

        [Fact]
        public void SettingsStayProtectedUntilTheRightPasswordIsWritten()
        {
            using (Hat hat = new Hat(true, sifre: 4321))
            {
                ushort koruma = 0;
                // AyarKorumaYaz returns true even for the wrong password, because the write itself
                // is accepted; only the flag read back afterwards shows whether the password
                // matched.
                Assert.True(hat.rwd.AyarKorumaOku(ref koruma));
                Assert.Equal(1, koruma);
                Assert.True(hat.rwd.AyarKorumaYaz(1234));
                Assert.True(hat.rwd.AyarKorumaOku(ref koruma));
                Assert.Equal(1, koruma);
                Assert.True(hat.rwd.AyarKorumaYaz(4321));
                Assert.True(hat.rwd.AyarKorumaOku(ref koruma));
                Assert.Equal(0, koruma);
            }
        }

        [Fact]
        public void ConnectingToAClosedPortThrows()
        {
            // Binding to port 0 and stopping at once leaves a port number that is almost surely
            // closed, so connect meets a refused connection.
            TcpListener dinleyici = new TcpListener(IPAddress.Loopback, 0);
            dinleyici.Start();
            ushort port = (ushort)((IPEndPoint)dinleyici.LocalEndpoint).Port;
            dinleyici.Stop();
            KleaRWD rwd = new KleaRWD();
            Assert.ThrowsAny<Exception>(() => rwd.connect("127.0.0.1", port, true, 1000));
            Assert.False(rwd.connected);
        }

        /// <summary>
        /// For every model the meter answers each block Sorgula reads, and its model code stands
        /// where the info block puts it.
        /// </summary>
        [Fact]
        public void EveryModelsBlocksAreReadable()
        {
            // Each public static field of Data.modelNo is taken as a model code string, so a model
            // added there is covered without editing this test.
            foreach (string model in typeof(Data.modelNo).GetFields().Select(f => (string)f.GetValue(null)))
            {
                using (Hat hat = new Hat(true, model))
                {
                    Assert.True(hat.rwd.ReadDefaultSettings(OzelDurumlar.Sabitler.INFO_ADRESI, 4), model);
                    Assert.Equal(uint.Parse(model), hat.rwd.intRegs.ElementAt(1).Value);
                    ushort[,] bloklar =
                    {
                        { OzelDurumlar.Sabitler.ANLIK_DEGERLER_ADRES, OzelDurumlar.Sabitler.ANLIK_DEGERLER_MIKTAR },
                        { OzelDurumlar.Sabitler.HARMONIK1_ADRES, OzelDurumlar.Sabitler.HARMONIK1_MIKTAR },
                        { OzelDurumlar.Sabitler.HARMONIK2_ADRES, OzelDurumlar.Sabitler.HARMONIK2_MIKTAR },
                        { OzelDurumlar.Sabitler.MAKS_DEGERLER_ADRES, OzelDurumlar.Sabitler.MAKS_DEGERLER_MIKTAR },
                        { OzelDurumlar.Sabitler.MIN_DEGERLER_ADRES, OzelDurumlar.Sabitler.MIN_DEGERLER_MIKTAR },
                        { OzelDurumlar.Sabitler.DEMAND_ADRES, OzelDurumlar.Sabitler.DEMAND_MIKTAR },
                        { OzelDurumlar.Sabitler.BAYRAK_ADRES, OzelDurumlar.Sabitler.BAYRAK_MIKTAR },
                        { OzelDurumlar.Sabitler.SAYACLAR_ADRES, OzelDurumlar.Sabitler.SAYACLAR_MIKTAR },
                        { OzelDurumlar.Sabitler.AYARLAR_ADRES, OzelDurumlar.Sabitler.AYARLAR_MIKTAR },
                        { OzelDurumlar.Sabitler.CTVT_ADRES, OzelDurumlar.Sabitler.CTVT_MIKTAR },
                    };
                    for (int i = 0; i < bloklar.GetLength(0); i++)
                        Assert.True(hat.rwd.ReadDefaultSettings(bloklar[i, 0], bloklar[i, 1]), model + " block " + bloklar[i, 0]);
                }
            }
        }
    }
}
