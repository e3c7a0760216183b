using System.Windows.Controls;

namespace AudioConverter3.View.Main
{
    public partial class Download : UserControl
    {
        public Download()
        {
            InitializeComponent();
        }
    }
}
