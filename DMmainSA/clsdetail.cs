/*
 * A plain data holder of seven string properties with no logic, validation or defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DMmainSA
{
    /// <summary>
    /// Each property starts null, and any caller may read or overwrite it.
    /// </summary>
    public class clsdetail
    {
        public string fn { get; set; }
        public string ln { get; set; }
        public string tu { get; set; }
        public string tln { get; set; }
        public string tfn { get; set; }
        public string cl { get; set; }
        public string pwd { get; set; }
    }
}
