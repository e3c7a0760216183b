/*
 * Builds one shared list of profiles from the files in a directory and tracks which profile is
 * current. Load creates a Profile for each file and reads its meta information. It then picks the
 * profile whose Name matches the given default, falling back to the first profile. Assigning
 * CurrentProfile fully loads that profile before OnProfileChanged subscribers are notified, so
 * listeners receive a loaded profile.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace AudioConverter3
{
    class ProfileManager
    {
        public Profile _currentProfile;

        #region Singleton

        static ProfileManager _instance;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static ProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProfileManager();
                }
                return _instance;
            }
        }

        #endregion

        public Profile CurrentProfile
        {
            get
            {
                return _currentProfile;
            }
            set
            {
                _currentProfile = value;
                // Runs on every assignment, even if the same profile is set again; a null value
                // throws here.
                _currentProfile.Load();

                // Raised only when there are subscribers; a listener's exception reaches the
                // caller.
                if (Instance.OnProfileChanged != null)
                {
                    Instance.OnProfileChanged(this, EventArgs.Empty);
                }
            }
        }

        public ObservableCollection<Profile> Profiles = new ObservableCollection<Profile>();

        public void Load(string path, string defaultValue)
        {
            // Every file is taken, with no extension filter, and Profiles is never cleared, so
            // calling Load twice adds duplicates.
            string[] files = Directory.GetFiles(path);

            if (files != null)
            {
                foreach (string file in files)
                {
                    Profile profile = new Profile(file);
                    Profiles.Add(profile);

                    profile.LoadMetaInformations();
                }
            }

            // If the default name has no match, the first profile is used; an empty directory
            // leaves CurrentProfile unchanged.
            if (defaultValue != null)
            {
                Profile profile = GetProfileWithName(defaultValue);
                if (profile != null) {
                    CurrentProfile = profile;
                } else if (Profiles.Count > 0) {
                    CurrentProfile = Profiles[0];
                }
            }
            else if (Profiles.Count > 0)
            {
                CurrentProfile = Profiles[0];
            }
        }

        /// <summary>
        /// Returns the first profile with an equal name, or null if none matches.
        /// </summary>
        public Profile GetProfileWithName(string name)
        {
            foreach (Profile profile in Profiles)
            {
                if (profile.Name == name)
                {
                    return profile;
                }
            }

            return null;
        }

        public delegate void ProfileManagerEventHandler(object sender, EventArgs args);

        public event ProfileManagerEventHandler OnProfileChanged;
    }
}
