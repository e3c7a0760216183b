/*
 * Contract that maps a string key to a translated object and lists the supported cultures.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Ralbevel.Localization
{
    public interface ITranslationProvider
    {
        object Translate(string key);
        IList<CultureInfo> Languages
        {
            get;
        }
    }
}
