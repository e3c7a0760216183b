using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Texts from a ResourceManager, in the calling thread's UI culture.
    /// </summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private ResourceManager m_ResourceManager;

        public ResxTranslationProvider(ResourceManager resourceManager)
        {
            m_ResourceManager = resourceManager;
        }

        /// <summary>
        /// Null when the resources have no text for key.
        /// </summary>
        public object Translate(string key)
        {
            return m_ResourceManager.GetString(key);
        }

        /// <summary>
        /// Every culture that has resources of its own; the neutral resources count as the
        /// invariant culture. A culture that was looked up before holds its parent's set, so a
        /// set is a culture's own only where it differs from the parent's.
        /// </summary>
        public IList<CultureInfo> Languages
        {
            get
            {
                return CultureInfo.GetCultures(CultureTypes.AllCultures)
                    .Where(culture =>
                    {
                        ResourceSet own = m_ResourceManager.GetResourceSet(culture, true, false);
                        return own != null && (culture.Equals(CultureInfo.InvariantCulture) || own != m_ResourceManager.GetResourceSet(culture.Parent, true, true));
                    })
                    .ToList();
            }
        }
    }
}
