/*
 * Code-behind whose constructor only loads the control's XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace DMrdet
{
    public partial class DMmdet : UserControl
    {
        public DMmdet()
        {
            InitializeComponent();
        }
    }
}
