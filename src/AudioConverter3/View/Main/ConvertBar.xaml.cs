using System.Windows;
using System.Windows.Controls;
using AudioConverter3.ViewModel;

namespace AudioConverter3.View.Main
{
    public partial class ConvertBar : UserControl
    {
        public ConvertBar()
        {
            InitializeComponent();
        }

        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            ViewModelMain.VMMain.Convert();
        }

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            ViewModelMain.VMMain.Abort();
        }
    }
}
