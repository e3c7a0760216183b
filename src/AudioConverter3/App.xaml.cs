using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows;
using Ralbevel.Localization;

namespace AudioConverter3
{
    public partial class App : Application
    {
        /// <summary>
        /// The language and the profiles are set before MainWindow is made, since its constructor
        /// reads the language and its Closing reads the current profile.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider(new ResourceManager("AudioConverter3.Strings", typeof(App).Assembly));

            string language = AudioConverter3.Properties.Settings.Default.Language;
            TranslationManager.Instance.CurrentLanguage = String.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture : new CultureInfo(language);

            ProfileManager.Instance.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles"), AudioConverter3.Properties.Settings.Default.Profile);

            new MainWindow().Show();
        }
    }
}
