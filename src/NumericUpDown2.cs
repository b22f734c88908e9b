/*
 * A text box and two repeat buttons edit one integer; every change, typed or stepped, goes through
 * Value, which rewrites the text and raises ValueChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MonalyzerUI
{
    /// <summary>
    /// A whole-number box with up and down buttons (cnnWindow's slave IDs). The buttons step
    /// within MinValue..MaxValue; typed digits are taken as they are and the owner keeps them in
    /// range in its ValueChanged handler.
    /// </summary>
    public class NumericUpDown2 : UserControl
    {
        readonly TextBox txt = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Text = "0" };
        int deger;

        public int MinValue { get; set; } = 1;
        public int MaxValue { get; set; } = 247;
        public event RoutedEventHandler ValueChanged;

        public int Value
        {
            get { return deger; }
            set
            {
                // Breaks the loop between Value and the text: typing 05 parses to 5, and if 5 is
                // already held, the text stays as typed and nothing is raised.
                if (deger == value)
                    return;
                deger = value;
                txt.Text = value.ToString();
                if (ValueChanged != null)
                    ValueChanged(this, new RoutedEventArgs());
            }
        }

        public NumericUpDown2()
        {
            RepeatButton yukari = new RepeatButton { Content = "\u25B2", FontSize = 7 };
            RepeatButton asagi = new RepeatButton { Content = "\u25BC", FontSize = 7 };
            // Holding a button repeats Click up to the limit; from the starting 0, below MinValue,
            // up gives 1 and down does nothing.
            yukari.Click += (s, e) => { if (Value < MaxValue) Value++; };
            asagi.Click += (s, e) => { if (Value > MinValue) Value--; };
            txt.TextChanged += (s, e) =>
            {
                int i;
                // Empty or non-numeric text keeps the last Value, while a typed -3 is taken.
                if (int.TryParse(txt.Text, out i))
                    Value = i;
            };
            UniformGrid oklar = new UniformGrid { Rows = 2, Width = 18 };
            oklar.Children.Add(yukari);
            oklar.Children.Add(asagi);
            DockPanel panel = new DockPanel { Height = 24 };
            DockPanel.SetDock(oklar, Dock.Right);
            // The arrows go in before the text box because a DockPanel stretches its last child
            // over the space left.
            panel.Children.Add(oklar);
            panel.Children.Add(txt);
            Content = panel;
        }
    }
}
