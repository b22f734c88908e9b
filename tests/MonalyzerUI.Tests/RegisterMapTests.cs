/*
 * Checks the register map XML files against what the program reads from them. haritalar ties each
 * model code to a map, Kayitlar loads a map's record nodes, and ComboSayisi counts a record's
 * filled choices. The first test checks each distinct map's structure, types, address formats and
 * Adres uniqueness. The other two tests set Data.portSettings.deviceModel and call
 * OzelDurumlar.Getir before reading OzelDurumlar.Sabitler, so the constants they compare against
 * come from that model. The Data collection keeps these tests from running in parallel with the
 * collection's other tests while they change that shared static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MonalyzerUI;
using Xunit;

namespace MonalyzerUI.Tests
{
    /// <summary>
    /// The eight register maps against what ListeHazirla, DilDegistirHucre, Sorgula and the
    /// settings window read from them.
    /// </summary>
    [Collection("Data")]
    public class RegisterMapTests
    {
        /// <summary>
        /// The map MainWindow.ModelAyarla loads for each model code.
        /// </summary>
        static readonly Dictionary<string, string> haritalar = new Dictionary<string, string>
        {
            { "606212", "ECRAS200" }, { "606300", "ECRAS200" }, { "606213", "ECRAS220" },
            { "606180", "KLEA110P" }, { "606303", "POWYS3101" }, { "606304", "POWYS3101" },
            { "606160", "KLEA220P" }, { "606161", "KLEA220P" }, { "606305", "KLEA220P" },
            { "606306", "KLEA220P" }, { "606163", "KLEA220PB" }, { "606307", "POWYS3122" },
            { "606308", "POWYS3122" }, { "606351", "POWYS1110" }, { "606352", "POWYS1110" },
        };

        /// <summary>
        /// These are the child elements every record must have. The first test asserts each one is
        /// present, which lets the later tests index them with no null checks.
        /// </summary>
        static readonly string[] ogeler = { "Bolum", "Adres", "Register", "Grup", "Birim", "Tip", "ReadWrite", "AltLimit", "UstLimit", "UstLimitOzel", "Sira" };

        /// <summary>
        /// Reads the maps from the maps folder under the test output directory rather than from
        /// src. It returns the records in document order, or an empty list when there are none.
        /// </summary>
        static List<XmlNode> Kayitlar(string harita)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "maps", "kaynak_" + harita + ".xml")));
            return xml.SelectNodes("/monalyzer/record").Cast<XmlNode>().ToList();
        }

        static int ComboSayisi(XmlNode xn)
        {
            // Indexes Combo0 through Combo20, so it should only be called on records that hold all
            // 21 elements, as combo records are required to. For example, a record with Combo0 to
            // Combo2 filled and the rest empty gives 3.
            return Enumerable.Range(0, 21).Count(i => xn["Combo" + i].InnerText != "");
        }

        [Fact]
        public void EveryRecordHoldsWhatTheListsRead()
        {
            HashSet<string> tipler = new HashSet<string>();
            // Several model codes share a map, so the 15 codes reduce to 8 distinct maps, and each
            // map is checked once.
            foreach (string harita in haritalar.Values.Distinct())
            {
                List<XmlNode> kayitlar = Kayitlar(harita);
                Assert.NotEmpty(kayitlar);
                foreach (XmlNode xn in kayitlar)
                {
                    foreach (string oge in ogeler)
                        Assert.True(xn[oge] != null, harita + ": " + xn.InnerXml + " lacks " + oge);
                    // Adres is five characters for every type except bit, which adds a two-digit
                    // bit index; for example, 40103 as a register and 4010305 as bit 5 of it.
                    string tip = xn["Tip"].InnerText, adres = xn["Adres"].InnerText;
                    tipler.Add(tip);
                    Assert.Contains(tip, new[] { "float", "integer", "counter", "alarm", "bit", "combo" });
                    Assert.Contains(xn["ReadWrite"].InnerText, new[] { "RO", "RW" });
                    // A bit cell is its register's Adres and a two-digit bit index below 32.
                    Assert.True(tip == "bit" ? adres.Length == 7 && int.Parse(adres.Substring(5)) < 32 : adres.Length == 5, harita + ": " + adres);
                    if (tip == "combo")
                    {
                        for (int i = 0; i <= 20; i++)
                            Assert.True(xn["Combo" + i] != null, harita + ": " + adres + " lacks Combo" + i);
                        // A combo record must offer at least one filled choice.
                        Assert.True(ComboSayisi(xn) > 0);
                        // setWindow edits the combo boxes of these lists only.
                        Assert.Contains(xn["Bolum"].InnerText, new[] { "lvBasicSettings", "lvDIOSettings", "lvScreenSettings" });
                    }
                }
                // ListeHazirla matches cells by Adres across the whole map, so an Adres stands once.
                Assert.Equal(kayitlar.Count, kayitlar.Select(xn => xn["Adres"].InnerText).Distinct().Count());
            }
            // Counted across all maps together, so each of the six allowed types must appear in at
            // least one map.
            Assert.Equal(6, tipler.Count);
        }

        /// <summary>
        /// The blocks Sorgula reads for a list (its x:Name without the column number).
        /// </summary>
        static int[][] Bloklar(string bolum)
        {
            // TrimEnd removes every trailing 1, 2 or 3, for example lvAnlikDegerler2 becomes
            // lvAnlikDegerler. Each block is a {start, length} pair. Lists not named here get no
            // blocks, so their records fail the containment check.
            switch (bolum.TrimEnd('1', '2', '3'))
            {
                case "lvAnlikDegerler": return new[] { new int[] { OzelDurumlar.Sabitler.ANLIK_DEGERLER_ADRES, OzelDurumlar.Sabitler.ANLIK_DEGERLER_MIKTAR } };
                case "lvHarmonik":
                    return new[] { new int[] { OzelDurumlar.Sabitler.HARMONIK1_ADRES, OzelDurumlar.Sabitler.HARMONIK1_MIKTAR },
                                   new int[] { OzelDurumlar.Sabitler.HARMONIK2_ADRES, OzelDurumlar.Sabitler.HARMONIK2_MIKTAR } };
                case "lvMaksDegerler": return new[] { new int[] { OzelDurumlar.Sabitler.MAKS_DEGERLER_ADRES, OzelDurumlar.Sabitler.MAKS_DEGERLER_MIKTAR } };
                case "lvMinDegerler": return new[] { new int[] { OzelDurumlar.Sabitler.MIN_DEGERLER_ADRES, OzelDurumlar.Sabitler.MIN_DEGERLER_MIKTAR } };
                case "lvDemandlar": return new[] { new int[] { OzelDurumlar.Sabitler.DEMAND_ADRES, OzelDurumlar.Sabitler.DEMAND_MIKTAR } };
                case "lvStatusFlags": return new[] { new int[] { OzelDurumlar.Sabitler.BAYRAK_ADRES, OzelDurumlar.Sabitler.BAYRAK_MIKTAR } };
                case "lvCounterSettings": return new[] { new int[] { OzelDurumlar.Sabitler.SAYACLAR_ADRES, OzelDurumlar.Sabitler.SAYACLAR_MIKTAR } };
                // Basic settings records may lie in either of these two blocks.
                case "lvBasicSettings":
                    return new[] { new int[] { OzelDurumlar.Sabitler.AYARLAR_ADRES, OzelDurumlar.Sabitler.AYARLAR_MIKTAR },
                                   new int[] { OzelDurumlar.Sabitler.CTVT_ADRES, OzelDurumlar.Sabitler.CTVT_MIKTAR } };
                case "lvDIOSettings":
                case "lvAlarmSettings":
                case "lvScreenSettings":
                    return new[] { new int[] { OzelDurumlar.Sabitler.AYARLAR_ADRES, OzelDurumlar.Sabitler.AYARLAR_MIKTAR } };
                default: return new int[0][];
            }
        }

        [Fact]
        public void EveryRecordLiesInTheBlockSorgulaReadsForItsList()
        {
            foreach (KeyValuePair<string, string> model in haritalar)
            {
                // For each model code, the shared model is set and Getir is called, in that order,
                // before any Sabitler value is read.
                Data.portSettings.deviceModel = model.Key;
                OzelDurumlar.Getir();
                foreach (XmlNode xn in Kayitlar(model.Value))
                {
                    // Turns Adres into a zero-based offset, for example 40103 gives 102. A bit
                    // cell such as 4010305 keeps only its first five digits, so it gets its
                    // register's offset too.
                    int adres = int.Parse(xn["Adres"].InnerText.Substring(0, 5)) - 40001;
                    string bolum = xn["Bolum"].InnerText;
                    // Each record is taken to span two registers, so both adres and adres+1 must
                    // fall inside the block. With block {100, 10}, offset 108 passes (108+2 = 110)
                    // and 109 fails.
                    Assert.True(Bloklar(bolum).Any(b => adres >= b[0] && adres + 2 <= b[0] + b[1]),
                        model.Key + ": " + bolum + " " + xn["Adres"].InnerText + " is outside the block Sorgula reads for it");
                }
            }
        }

        [Fact]
        public void TheCellsSabitlerNamesStandInTheMaps()
        {
            foreach (KeyValuePair<string, string> model in haritalar)
            {
                Data.portSettings.deviceModel = model.Key;
                OzelDurumlar.Getir();
                List<XmlNode> kayitlar = Kayitlar(model.Value);
                Func<string, XmlNode> hucre = adres =>
                {
                    // Matches the exact Adres text and takes the first such record; the first test
                    // requires that Adres to be unique anyway.
                    XmlNode xn = kayitlar.FirstOrDefault(k => k["Adres"].InnerText == adres);
                    Assert.True(xn != null, model.Key + " has no cell " + adres);
                    return xn;
                };
                // Each Sabitler address goes through Utils.strAdres, and the result must match a
                // record's Adres text exactly.
                Assert.Equal("integer", hucre(Utils.strAdres(OzelDurumlar.Sabitler.SIFRE_ADRESI))["Tip"].InnerText);
                Assert.Equal("integer", hucre(Utils.strAdres(OzelDurumlar.Sabitler.KOLE_ID_ADRES))["Tip"].InnerText);
                // The serial save turns the baud rate and parity combo values into link settings by
                // the slider's index.
                Assert.Equal(Enum.GetValues(typeof(Data.baudRateListe)).Length, ComboSayisi(hucre(Utils.strAdres(OzelDurumlar.Sabitler.BAUDRATE_ADRES))));
                // The parity cell must offer exactly three choices.
                Assert.Equal(3, ComboSayisi(hucre(Utils.strAdres(OzelDurumlar.Sabitler.PARITE_ADRES))));
                // In every map, the cell at Adres 40901 must hold the Register CTVTUsig.
                Assert.Equal("CTVTUsig", hucre("40901")["Register"].InnerText);
                // Compares each Adres as an integer against both bounds, bounds included; at least
                // one record must fall in the range.
                Assert.Contains(kayitlar, xn => int.Parse(xn["Adres"].InnerText) >= OzelDurumlar.Sabitler.MIN_BASLANGIC_ADRESI
                    && int.Parse(xn["Adres"].InnerText) <= OzelDurumlar.Sabitler.MIN_BITIS_ADRESI);
                // The digital output checks run only for maps that have a DIO settings list.
                if (kayitlar.Any(xn => xn["Bolum"].InnerText == "lvDIOSettings"))
                {
                    // ComboDegerGetir gives a rate unit for parameter values 0 to 10, and the rate
                    // cell must be in the parameter's list.
                    foreach (ushort[] cikis in new[] { new[] { OzelDurumlar.Sabitler.DO1_PARAM_ADRESI, OzelDurumlar.Sabitler.DO1_ORAN_ADRESI },
                                                       new[] { OzelDurumlar.Sabitler.DO2_PARAM_ADRESI, OzelDurumlar.Sabitler.DO2_ORAN_ADRESI } })
                    {
                        XmlNode param = hucre(Utils.strAdres(cikis[0]));
                        // The parameter cell of each of the two outputs must have exactly 11
                        // filled choices.
                        Assert.Equal(11, ComboSayisi(param));
                        Assert.Equal(param["Bolum"].InnerText, hucre(Utils.strAdres(cikis[1]))["Bolum"].InnerText);
                    }
                }
                // The relay checks run only when the current model's Sabitler say it has relays.
                if (OzelDurumlar.Sabitler.ROLE_VARMI)
                {
                    Assert.Equal("combo", hucre(Utils.strAdres(OzelDurumlar.Sabitler.ROLE1_ADRESI))["Tip"].InnerText);
                    Assert.Equal("combo", hucre(Utils.strAdres(OzelDurumlar.Sabitler.ROLE2_ADRESI))["Tip"].InnerText);
                    // The result is discarded; the call is made only for hucre's existence
                    // assertion. The Adres is the integer sum's text, not a Utils.strAdres result.
                    hucre((OzelDurumlar.Sabitler.FLAG_BASLANGIC_ADRESI + OzelDurumlar.Sabitler.FLAG_ROLE1_INDEKS).ToString());
                    hucre((OzelDurumlar.Sabitler.FLAG_BASLANGIC_ADRESI + OzelDurumlar.Sabitler.FLAG_ROLE2_INDEKS).ToString());
                }
            }
        }
    }
}
