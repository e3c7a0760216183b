using System.IO;
using System.Xml.Linq;

namespace AudioConverter3
{
    /// <summary>
    /// One profile file: &lt;Profile Name="..." Extension="..."&gt; with the encoder's settings
    /// inside. The whole text is what the encoder takes as its profile.
    /// </summary>
    class Profile
    {
        private string m_File;

        public Profile(string file)
        {
            m_File = file;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The target files' extension, without the dot.
        /// </summary>
        public string Extension { get; private set; }

        /// <summary>
        /// Filled by Load.
        /// </summary>
        public string ProfileString { get; private set; }

        public void LoadMetaInformations()
        {
            XElement xProfile = XElement.Load(m_File);

            Name = (string)xProfile.Attribute("Name");
            Extension = (string)xProfile.Attribute("Extension");
        }

        public void Load()
        {
            ProfileString = File.ReadAllText(m_File);
        }
    }
}
