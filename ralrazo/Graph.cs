/*
 * Holds one double array with an int and two doubles, all set together through the constructor and
 * exposed as public properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralrazo
{
    public class bwGData
    {

        public double[] d { get; set; }
        public int mi { get; set; }
        public double av { get; set; }
        public double md { get; set; }
        public bwGData(double[] _d, int _mi, double _av, double _md)
        {
            d = _d;

            mi = _mi;
            av = _av;
            md = _md;
        }
    }
}
