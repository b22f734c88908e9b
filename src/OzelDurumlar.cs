namespace MonalyzerUI
{
    /// <summary>
    /// The register layout of the selected model. Getir fills Sabitler from
    /// Data.portSettings.deviceModel. Addresses are wire addresses (0-based) unless the comment
    /// says they are in Adres form (40001-based, as the cells hold them).
    /// </summary>
    public class OzelDurumlar
    {
        public static class Sabitler
        {
            // Blocks Sorgula reads, each at most 125 registers.
            public static ushort ANLIK_DEGERLER_ADRES, ANLIK_DEGERLER_MIKTAR;
            public static ushort HARMONIK1_ADRES, HARMONIK1_MIKTAR;
            public static ushort HARMONIK2_ADRES, HARMONIK2_MIKTAR;
            public static ushort MAKS_DEGERLER_ADRES, MAKS_DEGERLER_MIKTAR;
            public static ushort MIN_DEGERLER_ADRES, MIN_DEGERLER_MIKTAR;
            public static ushort DEMAND_ADRES, DEMAND_MIKTAR;
            public static ushort BAYRAK_ADRES, BAYRAK_MIKTAR;
            public static ushort SAYACLAR_ADRES, SAYACLAR_MIKTAR;
            public static ushort AYARLAR_ADRES, AYARLAR_MIKTAR;
            // Sorgula reads the CTVT flag as "40901" for every model.
            public const ushort CTVT_ADRES = 900, CTVT_MIKTAR = 2;

            // The firmware version (float) followed by the model code.
            public static ushort INFO_ADRESI;
            public static float DEVICE_FIRMWARE;
            public const float SAYAC_CTVT_VERSIYON_SINIRI = 2.0f;
            public const float SAYAC_KWH_VERSIYON_SINIRI = 1.5f;
            public static bool SAYAC_CTVT_VALUE_1;

            // A minimum not yet recorded reads MIN_DEGERI and shows as MIN_MASKE; the range is in
            // Adres form.
            public static int MIN_BASLANGIC_ADRESI, MIN_BITIS_ADRESI;
            public const float MIN_DEGERI = 999999f;
            public const string MIN_MASKE = "-----";

            // The meter never gives its password back: the password cell reads SIFRE_DEGERI.
            public static ushort SIFRE_ADRESI;
            public const uint SIFRE_DEGERI = 0;
            public const string SIFRE_MASKE = "****";

            // The status flags are the bits of the register at BAYRAK_ADRES; a bit cell's Adres is
            // the register's Adres followed by the bit index, so this is that Adres times 100.
            public static int FLAG_BASLANGIC_ADRESI;
            public const int FLAG_ROLE1_INDEKS = 8, FLAG_ROLE2_INDEKS = 9;
            public static bool ROLE_VARMI;
            public static ushort ROLE1_ADRESI, ROLE2_ADRESI;

            // Cells of the settings block.
            public static ushort BAUDRATE_ADRES, KOLE_ID_ADRES, PARITE_ADRES;
            public static ushort DO1_PARAM_ADRESI, DO1_ORAN_ADRESI, DO2_PARAM_ADRESI, DO2_ORAN_ADRESI;

            // Command registers KleaRWD writes; a read of AYAR_KORUMA_ADRESI gives 1 while the
            // settings are protected.
            public const ushort AYAR_KORUMA_ADRESI = 1016, SAYAC_AKTIVASYON_ADRESI = 1018, KAYDET_RESET_ADRESI = 1020;
        }

        /// <summary>
        /// Sets the layout of Data.portSettings.deviceModel. The single-phase models keep their
        /// model code at MODEL_ADRESLERI.model_POWYS1110 and have a smaller layout; all others
        /// share the general one.
        /// </summary>
        public static void Getir()
        {
            string model = Data.portSettings.deviceModel;
            if (model == Data.modelNo.POWYS1110 || model == Data.modelNo.POWYS1120)
            {
                Sabitler.ANLIK_DEGERLER_ADRES = 0; Sabitler.ANLIK_DEGERLER_MIKTAR = 60;
                Sabitler.HARMONIK1_ADRES = 60; Sabitler.HARMONIK1_MIKTAR = 60;
                Sabitler.HARMONIK2_ADRES = 120; Sabitler.HARMONIK2_MIKTAR = 60;
                Sabitler.MAKS_DEGERLER_ADRES = 180; Sabitler.MAKS_DEGERLER_MIKTAR = 20;
                Sabitler.MIN_DEGERLER_ADRES = 200; Sabitler.MIN_DEGERLER_MIKTAR = 20;
                Sabitler.DEMAND_ADRES = 220; Sabitler.DEMAND_MIKTAR = 10;
                Sabitler.BAYRAK_ADRES = 236; Sabitler.BAYRAK_MIKTAR = 2;
                Sabitler.SAYACLAR_ADRES = 240; Sabitler.SAYACLAR_MIKTAR = 40;
                Sabitler.AYARLAR_ADRES = 300; Sabitler.AYARLAR_MIKTAR = 60;
                Sabitler.INFO_ADRESI = (ushort)(Data.MODEL_ADRESLERI.model_POWYS1110 - 2);
            }
            else
            {
                Sabitler.ANLIK_DEGERLER_ADRES = 0; Sabitler.ANLIK_DEGERLER_MIKTAR = 100;
                Sabitler.HARMONIK1_ADRES = 700; Sabitler.HARMONIK1_MIKTAR = 100;
                Sabitler.HARMONIK2_ADRES = 800; Sabitler.HARMONIK2_MIKTAR = 100;
                Sabitler.MAKS_DEGERLER_ADRES = 100; Sabitler.MAKS_DEGERLER_MIKTAR = 100;
                Sabitler.MIN_DEGERLER_ADRES = 200; Sabitler.MIN_DEGERLER_MIKTAR = 100;
                Sabitler.DEMAND_ADRES = 300; Sabitler.DEMAND_MIKTAR = 50;
                Sabitler.BAYRAK_ADRES = 350; Sabitler.BAYRAK_MIKTAR = 2;
                Sabitler.SAYACLAR_ADRES = 400; Sabitler.SAYACLAR_MIKTAR = 100;
                Sabitler.AYARLAR_ADRES = 500; Sabitler.AYARLAR_MIKTAR = 124;
                Sabitler.INFO_ADRESI = (ushort)(Data.MODEL_ADRESLERI.model_GENEL - 2);
            }
            Sabitler.MIN_BASLANGIC_ADRESI = 40001 + Sabitler.MIN_DEGERLER_ADRES;
            Sabitler.MIN_BITIS_ADRESI = Sabitler.MIN_BASLANGIC_ADRESI + Sabitler.MIN_DEGERLER_MIKTAR - 1;
            Sabitler.FLAG_BASLANGIC_ADRESI = (40001 + Sabitler.BAYRAK_ADRES) * 100;

            // The settings cells lie at the same places from the start of the settings block.
            ushort ayar = Sabitler.AYARLAR_ADRES;
            Sabitler.SIFRE_ADRESI = (ushort)(ayar + 4);
            Sabitler.BAUDRATE_ADRES = (ushort)(ayar + 6);
            Sabitler.KOLE_ID_ADRES = (ushort)(ayar + 8);
            Sabitler.PARITE_ADRES = (ushort)(ayar + 10);
            Sabitler.DO1_PARAM_ADRESI = (ushort)(ayar + 20);
            Sabitler.DO1_ORAN_ADRESI = (ushort)(ayar + 22);
            Sabitler.DO2_PARAM_ADRESI = (ushort)(ayar + 24);
            Sabitler.DO2_ORAN_ADRESI = (ushort)(ayar + 26);
            Sabitler.ROLE1_ADRESI = (ushort)(ayar + 28);
            Sabitler.ROLE2_ADRESI = (ushort)(ayar + 30);

            switch (model)
            {
                case Data.modelNo.ECRAS220:
                case Data.modelNo.KLEA110P:
                case Data.modelNo.POWYS3101:
                case Data.modelNo.POWYS3111:
                case Data.modelNo.KLEA220P:
                case Data.modelNo.KLEA220P_161:
                case Data.modelNo.POWYS3121:
                case Data.modelNo.POWYS3121_306:
                    Sabitler.ROLE_VARMI = true;
                    break;
                default:
                    Sabitler.ROLE_VARMI = false;
                    break;
            }
        }
    }
}
