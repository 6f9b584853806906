/*
 * The shown constructor only calls InitializeComponent to load this control's markup.
 */
using System.Windows.Controls;

namespace DMrdet
{
    public partial class DMmhControl : UserControl
    {
        public DMmhControl()
        {
            InitializeComponent();
        }
    }
}
