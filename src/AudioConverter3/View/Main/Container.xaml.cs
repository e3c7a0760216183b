using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace AudioConverter3.View.Main
{
    /// <summary>
    /// The list, and the buttons that hand what the user picks to FileUt.
    /// </summary>
    public partial class Container : UserControl
    {
        public Container()
        {
            InitializeComponent();
        }

        private void AddAudioFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Multiselect = true };
            if (ShowBlurred(() => dialog.ShowDialog() == true))
                FileUt.Instance.ParseAudioFiles(dialog.FileNames);
        }

        private void AddVideoFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Multiselect = true };
            if (ShowBlurred(() => dialog.ShowDialog() == true))
                FileUt.Instance.ParseFiles(dialog.FileNames);
        }

        private void AddDVD_Click(object sender, RoutedEventArgs e)
        {
            FileUt.Instance.ParseDVD(PickFolder());
        }

        private void AddAudioCD_Click(object sender, RoutedEventArgs e)
        {
            FileUt.Instance.ParseAudioCD(PickFolder());
        }

        /// <summary>
        /// Null when the user cancels; FileUt then does nothing.
        /// </summary>
        private string PickFolder()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                return ShowBlurred(() => dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Shows a picker with the main window blurred until it closes.
        /// </summary>
        private bool ShowBlurred(Func<bool> show)
        {
            MainWindow window = (MainWindow)Window.GetWindow(this);
            window.SetBlurEffect(true);
            bool chosen = show();
            window.SetBlurEffect(false);
            return chosen;
        }
    }
}
