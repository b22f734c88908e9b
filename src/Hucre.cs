using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MonalyzerUI
{
    /// <summary>
    /// One row of a register list, built from a map record by ListeHazirla. The GridViews and the
    /// settings window's edit cells bind Register, Deger, Birim, Bayrak, Grup, list, ComboDeger,
    /// rwHucreDurum and rwEditDurum, so those tell of their changes.
    /// </summary>
    public class Hucre : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string register, deger, birim, grup;
        bool bayrak, hucreDurum, editDurum;
        double comboDeger;

        /// <summary>
        /// 40001 + the wire address in five digits; a bit cell adds its two-digit bit index.
        /// </summary>
        public string Adres { get; set; }
        public string Sira { get; set; }
        public string Tip { get; set; }
        /// <summary>
        /// "RO" or "RW" from the map.
        /// </summary>
        public string rwHucre { get; set; }
        public string AltLimit { get; set; }
        public string UstLimit { get; set; }
        public string UstLimitOzel { get; set; }
        /// <summary>
        /// The map's unit before translation and scaling.
        /// </summary>
        public string BirimDefault { get; set; }
        public string Model { get; set; }
        public double doubleDeger { get; set; }
        public int BitIndeks { get; set; }
        public bool[] Bits = new bool[32];
        /// <summary>
        /// The combo's entries, in the order its register's values count.
        /// </summary>
        public ObservableCollection<string> list { get; } = new ObservableCollection<string>();

        public string Register { get { return register; } set { register = value; Degisti("Register"); } }
        public string Deger { get { return deger; } set { deger = value; Degisti("Deger"); } }
        public string Birim { get { return birim; } set { birim = value; Degisti("Birim"); } }
        public string Grup { get { return grup; } set { grup = value; Degisti("Grup"); } }
        public bool Bayrak { get { return bayrak; } set { bayrak = value; Degisti("Bayrak"); } }
        /// <summary>
        /// True while the settings window is in edit mode and this cell is RW.
        /// </summary>
        public bool rwHucreDurum { get { return hucreDurum; } set { hucreDurum = value; Degisti("rwHucreDurum"); } }
        /// <summary>
        /// True while this cell is the one being edited.
        /// </summary>
        public bool rwEditDurum { get { return editDurum; } set { editDurum = value; Degisti("rwEditDurum"); } }

        /// <summary>
        /// The chosen combo entry. The bound combo box reports -1 while its entries are rebuilt;
        /// that is no value and is not taken.
        /// </summary>
        public double ComboDeger
        {
            get { return comboDeger; }
            set
            {
                if (value < 0)
                    return;
                comboDeger = value;
                Degisti("ComboDeger");
            }
        }

        void Degisti(string ad)
        {
            PropertyChangedEventHandler olay = PropertyChanged;
            if (olay != null)
                olay(this, new PropertyChangedEventArgs(ad));
        }
    }
}
