using System.Windows;
using System.Windows.Controls;
using AudioConverter3.ViewModel;

namespace AudioConverter3.View.Navigation
{
    public partial class NavigationBar : UserControl
    {
        public NavigationBar()
        {
            InitializeComponent();
        }

        private void Files_Click(object sender, RoutedEventArgs e)
        {
            ViewModelMain.VMMain.ShowContainer();
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            ViewModelMain.VMMain.ShowDownload();
        }
    }
}
