/*
 * Tests for the translation layer. The first installs a ResourceManager over the program's
 * embedded strings as the provider of the shared TranslationManager and checks that a known key
 * gives its text and an unknown key gives itself back. The second writes neutral and German
 * .resources files to a temporary folder, switches the thread's UI culture and checks which text a
 * file-based provider returns and which languages it reports.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using Ralbevel.Localization;
using Xunit;

namespace AudioConverter3.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void ProgramStrings_KeyGivesItsTextMissingKeyGivesTheKey()
        {
            // This replaces the provider on the shared singleton, so the change outlives the test.
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider(new ResourceManager("AudioConverter3.Strings", typeof(ProfileManager).Assembly));

            Assert.Equal("Title", TranslationManager.Instance.Translate("IDS_DLG_T0_TITLE"));
            Assert.Equal("Chapter", TranslationManager.Instance.Translate("IDS_DLG_T0_CHAPTER"));
            Assert.Equal("IDS_UNKNOWN", TranslationManager.Instance.Translate("IDS_UNKNOWN"));
        }

        [Fact]
        public void Provider_FollowsTheThreadsUILanguage()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            // The neutral file is the fallback; the ".de" file is found by the culture name in its
            // file name.
            WriteResources(Path.Combine(sFolder, "Strings.resources"), "Title");
            WriteResources(Path.Combine(sFolder, "Strings.de.resources"), "Titel");
            // Saved so finally can restore it, since the thread's UI culture outlives the test.
            CultureInfo previous = Thread.CurrentThread.CurrentUICulture;

            try
            {
                // A null ResourceSet type means the default ResourceSet reads the files.
                ResxTranslationProvider provider = new ResxTranslationProvider(ResourceManager.CreateFileBasedResourceManager("Strings", sFolder, null));

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Titel", provider.Translate("IDS_DLG_T0_TITLE"));
                // No French file exists, so lookup falls back to the neutral "Title".
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("Title", provider.Translate("IDS_DLG_T0_TITLE"));

                Assert.Contains("de", provider.Languages.Select(culture => culture.Name));
                Assert.DoesNotContain("fr", provider.Languages.Select(culture => culture.Name));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
                Directory.Delete(sFolder, true);
            }
        }

        /// <summary>
        /// Disposing the ResourceWriter at the end of the using block is what writes the file.
        /// </summary>
        static void WriteResources(string file, string title)
        {
            using (ResourceWriter writer = new ResourceWriter(file))
            {
                writer.AddResource("IDS_DLG_T0_TITLE", title);
            }
        }
    }
}
