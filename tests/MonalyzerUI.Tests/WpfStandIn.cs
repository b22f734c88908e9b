// A few-line stand-in for the WPF types that the linked program files name; WPF does not run here.
namespace System.Windows.Controls { }

namespace System.Windows.Media
{
    public class Brush { }

    public static class Brushes
    {
        public static readonly Brush DarkRed = new Brush(), DarkGreen = new Brush();
    }
}
