using System;
using System.IO;
using System.Reflection;

namespace Ralbevel.ApplicationUtils
{
    public class AppHelper
    {
        #region Singleton

        static AppHelper _instance;

        public static AppHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppHelper();
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// The user's roaming application-data folder, then "Ralbevel Media", then the assembly
        /// title, as MediaConverter.AddVideoFile builds it for its logs.
        /// </summary>
        public string ApplicationDataPath
        {
            get
            {
                AssemblyTitleAttribute TheTitleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ralbevel Media", TheTitleAttribute.Title);
            }
        }
    }
}
