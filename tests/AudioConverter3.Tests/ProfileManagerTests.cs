/*
 * Checks how the ProfileManager singleton loads profile files from a temporary folder: which
 * profile becomes current, that its file text is kept as ProfileString, and when OnProfileChanged
 * fires. Instance is shared, so each test clears Profiles first. Parallel test runs are turned off
 * for the assembly, so no two tests use the singleton at once.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AudioConverter3.Tests
{
    /// <summary>
    /// ProfileManager.Instance as the program uses it, on folders of profile files.
    /// </summary>
    public class ProfileManagerTests : IDisposable
    {
        readonly string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// This is the same object in every test, and only Profiles is cleared, so CurrentProfile
        /// can still hold an earlier test's choice.
        /// </summary>
        readonly ProfileManager manager = ProfileManager.Instance;

        public ProfileManagerTests()
        {
            Directory.CreateDirectory(sFolder);
            manager.Profiles.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        internal static string WriteProfile(string folder, string file, string name, string extension)
        {
            // Builds a minimal profile that reuses the extension as the codec; the text is
            // returned so ProfileString can be compared verbatim.
            string text = "<Profile Name=\"" + name + "\" Extension=\"" + extension + "\"><Audio Codec=\"" + extension + "\" /></Profile>";
            File.WriteAllText(Path.Combine(folder, file), text);
            return text;
        }

        [Fact]
        public void Load_KnownNameBecomesCurrentLoadedAndAnnounced()
        {
            WriteProfile(sFolder, "a.xml", "MP3", "mp3");
            string text = WriteProfile(sFolder, "b.xml", "WAV", "wav");
            int changes = 0;
            ProfileManager.ProfileManagerEventHandler handler = (s, e) => changes++;
            manager.OnProfileChanged += handler;

            try
            {
                manager.Load(sFolder, "WAV");
            }
            finally
            {
                // The handler is removed in finally because the singleton outlives the test; a
                // leftover handler would count changes in later tests.
                manager.OnProfileChanged -= handler;
            }

            Assert.Equal(2, manager.Profiles.Count);
            Assert.Equal("WAV", manager.CurrentProfile.Name);
            Assert.Equal("wav", manager.CurrentProfile.Extension);
            Assert.Equal(text, manager.CurrentProfile.ProfileString);
            // One Load raises one change event, even though it reads two profiles.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void Load_UnknownNameOrNullTakesTheFirstProfile()
        {
            WriteProfile(sFolder, "a.xml", "MP3", "mp3");
            WriteProfile(sFolder, "b.xml", "WAV", "wav");

            manager.Load(sFolder, "OGG");
            Assert.Same(manager.Profiles[0], manager.CurrentProfile);

            // Cleared again, as in the constructor, before the second Load.
            manager.Profiles.Clear();
            manager.Load(sFolder, null);
            Assert.Same(manager.Profiles[0], manager.CurrentProfile);
            Assert.NotNull(manager.CurrentProfile.ProfileString);
        }

        [Fact]
        public void Load_EmptyFolderLeavesTheCurrentProfile()
        {
            WriteProfile(sFolder, "a.xml", "MP3", "mp3");
            manager.Load(sFolder, "MP3");
            Profile current = manager.CurrentProfile;

            string empty = Path.Combine(sFolder, "empty");
            Directory.CreateDirectory(empty);
            // A folder with no profiles leaves CurrentProfile as it was, even when the name asked
            // for is not found.
            manager.Load(empty, "WAV");

            Assert.Same(current, manager.CurrentProfile);
        }

        [Fact]
        public void GetProfileWithName_IsCaseSensitive()
        {
            WriteProfile(sFolder, "a.xml", "MP3", "mp3");
            manager.Load(sFolder, null);

            Assert.NotNull(manager.GetProfileWithName("MP3"));
            // Only the exact case matches.
            Assert.Null(manager.GetProfileWithName("mp3"));
        }

        [Fact]
        public void ShippedProfiles_LoadFromTheProgramsOutput()
        {
            manager.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles"), "WAV 16 bit");

            // Sorted, since the order in which files load is not asserted.
            Assert.Equal(new[] { "MP3 128 kbit/s|mp3", "WAV 16 bit|wav" }, manager.Profiles.Select(p => p.Name + "|" + p.Extension).OrderBy(s => s));
            Assert.Equal("WAV 16 bit", manager.CurrentProfile.Name);
            Assert.Contains("<Profile", manager.CurrentProfile.ProfileString);
        }
    }
}
