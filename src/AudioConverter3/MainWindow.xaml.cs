/*
 * Restores the main window's saved size, position and maximized state when it is built, and sets
 * the thread cultures from TranslationManager. Window_Closing writes those values back to the
 * application settings, along with the language and the current profile name. Key presses open a
 * culture-specific .chm help file on F1. Escape and Return go to the download view of the shared
 * ViewModelMain.VMMain, but only while that view is visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using System.Globalization;
using AudioConverter3.ViewModel;
using VideoFileListData;
using Ralbevel.Localization;

namespace AudioConverter3
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

		public MainWindow()
		{
			// InitializeComponent runs before the saved bounds are applied and before the cultures
			// below are set, so the XAML is loaded under the thread's earlier culture.
			this.InitializeComponent();

            if (Properties.Settings.Default.RememberWindowSizePosition)
            {
                //Location stored in last session
                if (Properties.Settings.Default.Location != Rect.Empty)
                {
                    // The four values are applied exactly as Window_Closing saved them, and a
                    // Rect.Empty location means none was stored.
                    this.Left = Properties.Settings.Default.Location.Left;
                    this.Top = Properties.Settings.Default.Location.Top;
                    this.Width = Properties.Settings.Default.Location.Width;
                    this.Height = Properties.Settings.Default.Location.Height;
                }

                //State stored in last session
                if (Properties.Settings.Default.WindowState == WindowState.Maximized)
                {
                    //to avoid null in maximized
                    this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    // Only a saved Maximized state is restored, and a saved Normal or Minimized
                    // state leaves the window in its default state. The style is a single border
                    // while the state changes and None once the window is maximized.
                    WindowState = Properties.Settings.Default.WindowState;
                    this.WindowStyle = System.Windows.WindowStyle.None;
                }
            }
            // Both cultures come from the translation manager, so number and date formatting on
            // this thread follows the chosen UI language.
            Thread.CurrentThread.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            Thread.CurrentThread.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;
        }

        /// <summary>
        /// Blurring puts a new default BlurEffect in the window's Effect, and unblurring sets
        /// Effect to null, so any other effect assigned to the window is lost either way.
        /// </summary>
        public void SetBlurEffect(bool blur)
        {
            if (blur)
            {
                this.Effect = new System.Windows.Media.Effects.BlurEffect();
            }
            else
            {
                this.Effect = null;
            }
        }

     
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // "help" is a relative path, so it is resolved against the process's current
                // directory.
                if (Directory.Exists("help"))
                {
                    string[] files = Directory.GetFiles("help");
                    if (files != null)
                    {
                        string file = null;

                        CultureInfo ci = TranslationManager.Instance.CurrentLanguage;

                        // First throws when no file matches, and the empty catch leaves file null.
                        // With ci.Name "de-DE" the match is a file ending in "de-DE.chm". If there
                        // is none the search falls back to "en-EN.chm", and with neither nothing
                        // opens.
                        try { file = files.ToList().Where(p => p.EndsWith(ci.Name + ".chm")).ToList().First(); }
                        catch { }
                        if (file == null)
                        {
                            try { file = files.ToList().Where(p => p.EndsWith("en-EN.chm")).ToList().First(); }
                            catch { }
                        }

                        if (file != null)
                        {
                            System.Windows.Forms.Help.ShowHelp(null, file);
                        }
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Return runs the download view's URL check command with a null parameter.
                if (ViewModelMain.VMMain.Download.Visibility)
                    ViewModelMain.VMMain.ShowContainer();
            }
            else if (e.Key == Key.Return)
            {
                if (ViewModelMain.VMMain.Download.Visibility)
                    ViewModelMain.VMMain.Download.CheckUrlCommand.Execute(null);

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // AutoUpdate starts once the window has loaded, not in the constructor.
            ViewModelMain.VMMain.AutoUpdate();
        }






        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Nothing is written when remembering is off, so the language and profile are not
            // saved in that case either.
            if (Properties.Settings.Default.RememberWindowSizePosition)
            {
                //Remember the last position and size changed by corner resize
                Properties.Settings.Default.Location = RestoreBounds;
                // In the normal state, if Top or ActualHeight differ from RestoreBounds, they
                // replace its top and height while X and Width are kept. For example, bounds
                // (10, 100, 800, 600) with a current top of 80 and height of 640 are saved as
                // (10, 80, 800, 640). A maximized window keeps its RestoreBounds.
                double top = this.Top;
                double height = this.ActualHeight;

                //top resize
                if ((top != Properties.Settings.Default.Location.Top
                            || height != Properties.Settings.Default.Location.Height)
                                && !Properties.Settings.Default.Location.IsEmpty
                                && WindowState == WindowState.Normal)
                {

                    //top or height has been changed
                    Properties.Settings.Default.Location = new System.Windows.Rect(Properties.Settings.Default.Location.X,
                                                top,
                                                Properties.Settings.Default.Location.Width,
                                                height);
                }

                // The state is saved whatever it is, but the constructor acts only on a saved
                // Maximized state.
                Properties.Settings.Default.WindowState = WindowState;
                Properties.Settings.Default.Language = TranslationManager.Instance.CurrentLanguage.Name;
                // Without a current profile (an empty profile folder) the saved one is kept.
                if (ProfileManager.Instance.CurrentProfile != null)
                    Properties.Settings.Default.Profile = ProfileManager.Instance.CurrentProfile.Name;
                Properties.Settings.Default.Save();
            }


        }
    }
}
