using System;
using System.Windows;

namespace AudioConverter3
{
    /// <summary>
    /// Value type, so assigning or passing a FileData copies its fields, but the lists are shared
    /// by reference; changing Titles or Chapters in a copy changes the original's lists too.
    /// </summary>
    internal struct FileData
    {
        //Infos allgemein
        public string File; //Der Dateiname
        public string Title; //Der Name
        public string Resolution; //Die Auflšsung
        public string Framerate; //Die Framerate [fps]
        public string Duration; //Die Dauer als "String" [hh:mm:ss]
        /// <summary>
        /// Holds the same length as Duration in seconds, e.g. 01:02:03 is 3723.0; keep both in step
        /// when either changes.
        /// </summary>
        public double dDuration; //Die Dauer als "Double" [sek]
        public string Bitrate; //Die Bitrate [kb/s]
        public string AudioBitrate; //Die Audio Bitrate [kb/s]
        public HDX4MediaRevealLib.EMR_FILE_FORMAT EMRFormat; //Das Format als "Enum"
        public string Format; //Das Format als "String"
        public string MetaTitle; //Der im File eingetragene Titel
        public string MetaArtist; //Der im File eingetragene Interpret
        public string MetaAlbum; //Das im File eingetragene Album
        public string MetaComment; //Der im File eingetragene Kommentar

        //Anzeigen
        public bool HasVideoStream; //Gibt es einen Video-Stream?

        //DVD spezial
        public HDX4MediaRevealLib.EMR_DRM_STATUS DVDStatus; //Status "Enum"
        public bool IsDVD; //Ist die Titelquelle eine DVD?
        public bool IsAudioCD; //Ist die Titelquelle eine Audio CD?
        public int DVDTitleNumber; //Die DVD Titelnummer
        public int DVDChapterNumber; //Die DVD Kapitelnummer
        public double DVDChapterStartTime; //Die DVD Kapitelstartzeit
        /// <summary>
        /// A title or chapter is itself a FileData, so the structure nests: disc, titles, chapters.
        /// </summary>
        public System.Collections.Generic.IList<FileData> Titles; //Die DVD Titleliste
        public System.Collections.Generic.IList<FileData> Chapters; //Die DVD Kapitelliste
        /// <summary>
        /// Index into LanguageIDS and Languages.
        /// </summary>
        public int LanguageSelected;
        public int SubpictureSelected;
        /// <summary>
        /// Paired by index with Languages; both lists must keep the same order and length.
        /// </summary>
        public System.Collections.Generic.IList<int> LanguageIDS; //Eine Liste der IDs der verfŁgbaren Sprachen auf der DVD
        /// <summary>
        /// Paired by index with Subpictures, in the same way.
        /// </summary>
        public System.Collections.Generic.IList<int> SubpictureIDS; //Eine Liste der IDs der Untertitel auf der DVD
        public System.Collections.Generic.IList<string> Languages; //Eine Liste der verfŁgbaren Sprachen der DVD
        public System.Collections.Generic.IList<string> Subpictures; //Eine Liste der Untertitel der DVD
    }

    interface IProfileValueConverter
    {
        object Convert(object value);
        object ConvertBack(object value);
    }

}
