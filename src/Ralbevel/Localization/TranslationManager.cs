using System.Globalization;

namespace Ralbevel.Localization
{
    /// <summary>
    /// The program's language and its texts. The provider is set once at start.
    /// </summary>
    public class TranslationManager
    {
        #region Singleton

        static TranslationManager _instance;

        public static TranslationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslationManager();
                }
                return _instance;
            }
        }

        #endregion

        private CultureInfo m_CurrentLanguage = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Starts as the system's UI language. Threads take it as their culture themselves.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get
            {
                return m_CurrentLanguage;
            }
            set
            {
                m_CurrentLanguage = value;
            }
        }

        public ITranslationProvider TranslationProvider { get; set; }

        /// <summary>
        /// The provider's text for key, or key itself when there is none.
        /// </summary>
        public object Translate(string key)
        {
            object translation = null;

            if (TranslationProvider != null)
            {
                translation = TranslationProvider.Translate(key);
            }

            return translation ?? key;
        }
    }
}
