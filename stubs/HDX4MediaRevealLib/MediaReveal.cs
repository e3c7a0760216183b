// Stand-in for the media analyser HDX4MediaRevealLib, the maker's component, which is not to be
// had. Files are read for real through TagLibSharp. DVD and audio CD folders are only listed by
// their file names, as no drive is read: durations there are 0.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using VideoDVDListData;

namespace HDX4MediaRevealLib
{
    public enum EMR_FILE_FORMAT
    {
        EMR_FILE_FORMAT_UNKNOWN,
        EMR_FILE_FORMAT_AUDIO,
        EMR_FILE_FORMAT_VIDEO,
        EMR_FILE_FORMAT_DVD
    }

    public enum EMR_DRM_STATUS
    {
        EMR_DRM_STATUS_NONE
    }

    /// <summary>
    /// Each Analyze... call clears the fields first; an unreadable file throws.
    /// </summary>
    public class MediaReveal
    {
        public string sMetaTitle;
        public string sMetaArtist;
        public string sMetaAlbum;
        public string sMetaComment;
        public string sScreenSize;
        public string sFramerate;
        /// <summary>
        /// "hh:mm:ss"; lFileDuration holds the same in whole seconds.
        /// </summary>
        public string sFileDuration;
        public long lFileDuration;
        /// <summary>
        /// The whole file's bitrate in kbit/s.
        /// </summary>
        public string sVideoBitrate;
        public string sAudioBitrate;
        public bool bHasVideoStream;
        public EMR_FILE_FORMAT format;
        public EMR_DRM_STATUS drm;

        public void AnalyzeFile(string file)
        {
            Clear();

            TagLib.File tagFile = TagLib.File.Create(file);

            sMetaTitle = tagFile.Tag.Title;
            sMetaArtist = tagFile.Tag.FirstPerformer;
            sMetaAlbum = tagFile.Tag.Album;
            sMetaComment = tagFile.Tag.Comment;

            lFileDuration = (long)tagFile.Properties.Duration.TotalSeconds;
            sFileDuration = String.Format("{0:00}:{1:00}:{2:00}", lFileDuration / 3600, (lFileDuration / 60) % 60, lFileDuration % 60);
            if (lFileDuration > 0)
                sVideoBitrate = (new FileInfo(file).Length * 8 / 1000 / lFileDuration).ToString();
            sAudioBitrate = tagFile.Properties.AudioBitrate.ToString();

            bHasVideoStream = (tagFile.Properties.MediaTypes & TagLib.MediaTypes.Video) != 0;
            format = bHasVideoStream ? EMR_FILE_FORMAT.EMR_FILE_FORMAT_VIDEO : EMR_FILE_FORMAT.EMR_FILE_FORMAT_AUDIO;
            if (bHasVideoStream)
                sScreenSize = tagFile.Properties.VideoWidth + "x" + tagFile.Properties.VideoHeight;
        }

        /// <summary>
        /// Analyses the file at index in Directory.GetFiles(folder).
        /// </summary>
        public void AnalyzeAudioFile(string folder, int index)
        {
            AnalyzeFile(Directory.GetFiles(folder)[index]);
        }

        /// <summary>
        /// A title item (iChapter -1) per VTS_nn_0.IFO of the folder or of its VIDEO_TS, each
        /// followed by a chapter item per VTS_nn_k.VOB (k from 1).
        /// </summary>
        public ObservableCollection<VideoDVDListItem> AnalyzeVideoDVD(string path)
        {
            Clear();

            string videoTS = Path.Combine(path, "VIDEO_TS");
            if (!Directory.Exists(videoTS))
                videoTS = path;

            ObservableCollection<VideoDVDListItem> items = new ObservableCollection<VideoDVDListItem>();

            foreach (string ifo in Directory.GetFiles(videoTS, "VTS_??_0.IFO").OrderBy(f => f))
            {
                string titleSet = Path.GetFileName(ifo).Substring(0, 7);
                int title = Convert.ToInt32(titleSet.Substring(4, 2), 10) - 1;
                items.Add(NewItem(ifo, title, -1));

                int chapter = 0;
                foreach (string vob in Directory.GetFiles(videoTS, titleSet + "*.VOB").Where(f => !f.EndsWith("_0.VOB")).OrderBy(f => f))
                {
                    items.Add(NewItem(vob, title, chapter++));
                }
            }

            NameFirstItem(items, path);
            return items;
        }

        /// <summary>
        /// A title item per Track*.cda of the folder, at most count of them.
        /// </summary>
        public ObservableCollection<VideoDVDListItem> AnalyzeAudioCD(string path, int count)
        {
            Clear();

            ObservableCollection<VideoDVDListItem> items = new ObservableCollection<VideoDVDListItem>();

            string[] tracks = Directory.GetFiles(path, "Track*.cda").OrderBy(f => f).Take(count).ToArray();
            for (int i = 0; i < tracks.Length; i++)
            {
                items.Add(NewItem(tracks[i], i, 0));
            }

            NameFirstItem(items, path);
            return items;
        }

        private static VideoDVDListItem NewItem(string file, int title, int chapter)
        {
            return new VideoDVDListItem() { FileName = file, FileLink = file, iTitle = title, iChapter = chapter, FileDuration = "00:00:00" };
        }

        private static void NameFirstItem(ObservableCollection<VideoDVDListItem> items, string path)
        {
            if (items.Count > 0)
                items[0].MetaTitle = new DirectoryInfo(path).Name;
        }

        private void Clear()
        {
            sMetaTitle = sMetaArtist = sMetaAlbum = sMetaComment = null;
            sScreenSize = sFramerate = sFileDuration = sVideoBitrate = sAudioBitrate = null;
            lFileDuration = 0;
            bHasVideoStream = false;
            format = EMR_FILE_FORMAT.EMR_FILE_FORMAT_UNKNOWN;
            drm = EMR_DRM_STATUS.EMR_DRM_STATUS_NONE;
        }
    }
}
