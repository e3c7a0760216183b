/*
 * Reads media details for plain files, audio files, video DVDs and audio CD folders on a new
 * thread, and reports each step to the calling thread through events. Each public Parse method
 * captures the caller's Dispatcher, starts a thread with the translation manager's current
 * language as its culture, and runs one of four Load workers. A worker creates a MediaReveal,
 * raises OnStartLoadFiles, raises OnProgressLoadFile once for each entry it handles, raises
 * OnStopLoadFiles, and then passes the gathered FileData list to LoadThumbnails, which raises
 * OnImageLoaded for each item. All four events are invoked directly, so handlers are expected to
 * be attached before a Parse method is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using VideoExplorer;
using Ralbevel.Util;
using Ralbevel.Localization;
using System.IO;
using HDX4MediaRevealLib;
using System.Windows.Threading;
using System.Threading;
using Ralbevel.Exceptions;
using System.Linq;

namespace AudioConverter3
{
    /// <summary>
    /// The only state is the events; each Parse call runs on its own thread with its own
    /// MediaReveal. Two calls made close together can therefore deliver their events interleaved on
    /// the UI thread.
    /// </summary>
    class FileUt
    {
        /// <summary>
        /// Backing field for Instance; it is created on first access.
        /// </summary>
        private static FileUt _instance;

        #region Events

        /// <summary>
        /// Handler shape shared by all four events; the args carry Count, Current, File, Error,
        /// Exeption or BitmapImage, depending on which event is raised.
        /// </summary>
        public delegate void LoadFilesEventHandler(object sender, LoadFileEventArgs args);
        /// <summary>
        /// Raised once per worker before any entry is analyzed, with Count set to the number of
        /// entries passed in, including empty ones.
        /// </summary>
        public event LoadFilesEventHandler OnStartLoadFiles;
        /// <summary>
        /// Raised for each handled entry: once with a filled FileData, or once with Error set and
        /// the caught exception.
        /// </summary>
        public event LoadFilesEventHandler OnProgressLoadFile;
        /// <summary>
        /// Raised after the entry loop ends, even if the loop stopped early at a failure;
        /// thumbnails are loaded only after this event.
        /// </summary>
        public event LoadFilesEventHandler OnStopLoadFiles;
        /// <summary>
        /// Raised once for each FileData that reached the thumbnail phase, either with BitmapImage
        /// set or with Error set.
        /// </summary>
        public event LoadFilesEventHandler OnImageLoaded;

        #endregion

        #region Public Methods

        /// <summary>
        /// Public, so other instances can be created beside Instance; each one has its own event
        /// subscribers.
        /// </summary>
        public FileUt() {
           
        }

        /// <summary>
        /// Returns the same object on every access once it has been created, so handlers attached
        /// through Instance stay attached for later Parse calls made through it.
        /// </summary>
        public static FileUt Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FileUt();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns with no events for null. Call it from a thread that runs a Dispatcher loop (the
        /// UI thread), because the worker blocks in Dispatcher.Invoke until that thread runs each
        /// handler.
        /// </summary>
        public void ParseFile(String file)
        {
            if (file == null)
                return;

            // Captured here on the calling thread; inside the new thread
            // Dispatcher.CurrentDispatcher would return a different dispatcher that belongs to
            // that thread.
            Dispatcher disp = Dispatcher.CurrentDispatcher;

            // The single path is wrapped in a one-element list so the same worker serves both the
            // single and the list overloads. The thread is a foreground thread by default, so it
            // keeps the process alive until the worker ends.
            var t = new Thread(() => LoadInformations(disp, new List<string>() { file }));
            // Gives the worker the application's selected language, which Translate and
            // culture-sensitive calls such as ToUpper use on that thread.
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// A null or empty list returns with no events. The list object itself is handed to the
        /// worker and enumerated there, so changing it during loading can make the enumeration
        /// throw.
        /// </summary>
        public void ParseFiles(IList<String> files)
        {
            if (files == null || files.Count == 0)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;

            var t = new Thread(() => LoadInformations(disp, files));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// Loads audio files by their position in their folder's listing rather than by path alone;
        /// see LoadAudioFileInformations.
        /// </summary>
        public void ParseAudioFiles(IList<String> files)
        {
            if (files == null || files.Count == 0)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;

            // Built on the calling thread, so a null or empty first path throws here, before any
            // thread is started. fi.Directory is read later, inside the lambda, on the worker
            // thread.
            var fi = new FileInfo(files[0]);
            // The folder comes from the first file; an entry from another folder is looked up in
            // its own folder's listing.
            var t = new Thread(() => LoadAudioFileInformations(disp, files, fi.Directory.FullName));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// Single-file form of ParseAudioFiles; null returns with no events.
        /// </summary>
        public void ParseAudioFile(String file)
        {
            if (file == null)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;

            var fi = new FileInfo(file);
            var t = new Thread(() => LoadAudioFileInformations(disp, new List<string>() { file }, fi.Directory.FullName));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// The string is passed unchanged to MediaReveal.AnalyzeVideoDVD; null returns with no
        /// events.
        /// </summary>
        public void ParseDVD(String dvd)
        {
            if (dvd == null)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;

            var t = new Thread(() => LoadDVDInformations(disp, new List<string>() { dvd }));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// Each entry is treated as a separate DVD; a null or empty list returns with no events.
        /// </summary>
        public void ParseDVDs(IList<String> dvds)
        {
            if (dvds == null || dvds.Count == 0)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;

            var t = new Thread(() => LoadDVDInformations(disp, dvds));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// The string is expected to be a folder whose files are counted and passed to
        /// MediaReveal.AnalyzeAudioCD; null returns with no events.
        /// </summary>
        public void ParseAudioCD(String cd)
        {
            if (cd == null)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;


            var t = new Thread(() => LoadAudioCDInformations(disp, new List<string>() { cd }));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        /// <summary>
        /// Each entry is treated as a separate CD folder; a null or empty list returns with no
        /// events.
        /// </summary>
        public void ParseAudioCDs(IList<String> cds)
        {
            if (cds == null || cds.Count == 0)
                return;

            Dispatcher disp = Dispatcher.CurrentDispatcher;

            var t = new Thread(() => LoadAudioCDInformations(disp, cds));
            t.CurrentCulture = TranslationManager.Instance.CurrentLanguage;
            t.CurrentUICulture = TranslationManager.Instance.CurrentLanguage;

            t.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// For each path, finds its index in its folder's file listing, has MediaReveal analyze
        /// that index, and fills FileData from the results, with TagLib filling any empty tag
        /// fields. Unlike the other workers, an entry that fails is reported and skipped with
        /// continue, so later entries are still read. Null or empty entries are skipped without any
        /// event.
        /// </summary>
        private void LoadAudioFileInformations(Dispatcher dispatcher, IList<string> files, string folder)
        {
            MediaReveal mediaReveal = null;

            try
            {
                // Nothing in this class catches the exception below, and the Parse caller has
                // already returned, so it is unhandled on the worker thread and no event is raised
                // before it.
                mediaReveal = new MediaReveal();
            }
            catch (Exception)
            {
                throw new MissingComponentException("HDX4MediaRevealLib", Ralbevel.Exceptions.ActionType.OfferRepairAndOrUpdateFromBugreport);
            }


            if (files != null && files.Count > 0)
            {
                IList<FileData> list = new List<FileData>();

                // Count includes skipped empty entries, so Current can jump. For example, [a, "",
                // b] gives progress events with Current 1 and then 3, both with Count 3.
                dispatcher.Invoke(new Action(() => OnStartLoadFiles(this, new LoadFileEventArgs() { Count = files.Count })));

                // Lists the first entry's folder with no existence check, so a missing folder
                // makes GetFiles throw here, outside any try, before any progress event.
                String[] orgFiles = System.IO.Directory.GetFiles(folder);

                // Counts every entry, including skipped ones, and is used as Current in the
                // progress events.
                int anzahl = 0;

                foreach (String file in files)
                {
                    anzahl++;
                    if (!String.IsNullOrEmpty(file))
                    {
                        LoadFileEventArgs args = new LoadFileEventArgs();

                        // IsAudioCD is set even for single files; LoadThumbnails only checks IsDVD
                        // and HasVideoStream, so this flag does not stop a tag cover from being
                        // read.
                        FileData fd = new FileData() { File = file, IsAudioCD = true };

                        // When an entry lies in a different folder, that folder is listed instead.
                        // For example, with start folder A, the entries A\x.mp3 and B\y.mp3 cause
                        // B to be listed for the second entry. A missing folder gives an empty
                        // listing, and the Exists check below then reports the entry as an error.
                        if (System.IO.Path.GetDirectoryName(file) != folder)
                        {
                            folder = System.IO.Path.GetDirectoryName(file);
                            orgFiles = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder) : new String[0];
                        }

                        // realNumber is the position of the exact path string in the GetFiles
                        // array, compared ordinally and case-sensitively. For example, with a
                        // listing of [a.mp3, b.mp3, c.mp3], entry c.mp3 gives 2. If no entry
                        // matches, it stays 0 and index 0 is passed.
                        int realNumber = 0;
                        //Check the real mp3 number
                        for (int i = 0; i < orgFiles.Length; i++)
                        {
                            if (orgFiles[i] == file)
                            {
                                realNumber = i;
                            }
                        }

                        // An analysis error is reported for this entry, which is then skipped;
                        // the next entries are still read.
                        try
                        {
                            // MediaReveal is given the folder and the index, not the path. A
                            // missing folder is turned into a plain exception so it reaches the
                            // same error report.
                            if (System.IO.Directory.Exists(folder))
                            {
                                mediaReveal.AnalyzeAudioFile(folder, realNumber);
                            }
                            else
                                throw new Exception();
                        }
                        catch (Exception ee)
                        {
                            // The reported FileData has only File and IsAudioCD set. Because of
                            // continue, it is not added to the list, and no thumbnail event
                            // follows for it.
                            args.File = fd;
                            args.Count = files.Count;
                            args.Current = anzahl;
                            args.Error = true;
                            args.Exeption = ee;

                            dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));
                            continue;
                        }

                        // The same MediaReveal object is reused for every entry, so these fields
                        // hold the results of the AnalyzeAudioFile call just made. An empty meta
                        // title falls back to the file name with its extension; the TagLib block
                        // below may then replace it with the tag title or the name without its
                        // extension.
                        fd.Title = mediaReveal.sMetaTitle;
                        if (fd.Title == null || fd.Title.Length == 0)
                            fd.Title = System.IO.Path.GetFileName(file);

                        fd.Resolution = mediaReveal.sScreenSize;
                        fd.Framerate = mediaReveal.sFramerate;
                        fd.Duration = mediaReveal.sFileDuration;

                        // Removes every space from the duration text; a null duration is left
                        // null.
                        if (fd.Duration != null)
                            fd.Duration = fd.Duration.Replace(" ", "");

                        fd.Bitrate = mediaReveal.sVideoBitrate;
                        fd.AudioBitrate = mediaReveal.sAudioBitrate;

                        fd.EMRFormat = mediaReveal.format;
                        fd.IsDVD = false;

                        fd.HasVideoStream = mediaReveal.bHasVideoStream;

                        fd.MetaTitle = mediaReveal.sMetaTitle;
                        fd.MetaArtist = mediaReveal.sMetaArtist;
                        fd.MetaAlbum = mediaReveal.sMetaAlbum;
                        fd.MetaComment = mediaReveal.sMetaComment;
                        fd.dDuration = mediaReveal.lFileDuration;
                        // For example, "song.mp3" gives ".MP3" and then "MP3"; a path with no
                        // extension gives "". ToUpper follows the culture set on this thread, so
                        // under a Turkish culture "i" becomes "İ".
                        fd.Format = System.IO.Path.GetExtension(fd.File);
                        fd.Format = fd.Format.ToUpper();
                        if (fd.Format.StartsWith(".")) { fd.Format = fd.Format.Remove(0, 1); }


                        // Tag values only fill fields MediaReveal left empty; the artist falls
                        // back to the first album artist. If TagLib cannot open the file, the
                        // MediaReveal values are kept and only an empty title is replaced by the
                        // file name without its extension.
                        try
                        {
                            var tagFile = TagLib.File.Create(fd.File);

                            if (String.IsNullOrEmpty(fd.MetaTitle))
                            {
                                fd.MetaTitle = tagFile.Tag.Title;
                                if (String.IsNullOrEmpty(fd.MetaTitle)) { fd.MetaTitle = System.IO.Path.GetFileNameWithoutExtension(fd.File); }
                                fd.Title = fd.MetaTitle;
                            }

                            if (String.IsNullOrEmpty(fd.MetaArtist)) { 
                                fd.MetaArtist = tagFile.Tag.FirstPerformer;
                                if (String.IsNullOrEmpty(fd.MetaArtist)) { fd.MetaArtist = tagFile.Tag.FirstAlbumArtist; }
                            }

                            if (String.IsNullOrEmpty(fd.MetaAlbum)) { fd.MetaAlbum = tagFile.Tag.Album; }

                            if (String.IsNullOrEmpty(fd.MetaComment)) { fd.MetaComment = tagFile.Tag.Comment; }
                            
                        }
                        catch
                        {
                            if (String.IsNullOrEmpty(fd.MetaTitle))
                            {
                                fd.MetaTitle = System.IO.Path.GetFileNameWithoutExtension(fd.File);
                                fd.Title = fd.MetaTitle;
                            }
                        }


                        // Dispatcher.Invoke blocks until the UI handler returns, so each entry's
                        // progress is fully handled before the next one is analyzed.
                        args = new LoadFileEventArgs();
                        args.Count = files.Count;
                        args.Current = anzahl;
                        args.File = fd;

                        dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));

                        // Only entries that were analyzed successfully reach the list, so only
                        // these get an OnImageLoaded event.
                        list.Add(fd);
                    }
                }

                // Raised before thumbnails are loaded, so every OnImageLoaded event for this call
                // comes after OnStopLoadFiles.
                dispatcher.Invoke(new Action(() => OnStopLoadFiles(this, new LoadFileEventArgs() { Count = files.Count })));

                LoadThumbnails(dispatcher, list);
            }
        }

        /// <summary>
        /// Treats each entry as a folder and analyzes it as a whole through AnalyzeAudioCD. The
        /// first returned item supplies the disc-level fields. Each item becomes a title holding
        /// exactly one chapter, and the items' lDuration values are added up to form the disc
        /// duration.
        /// </summary>
        private void LoadAudioCDInformations(Dispatcher dispatcher, IList<string> cdInformations)
        {
            MediaReveal mediaReveal = null;

            try
            {
                mediaReveal = new MediaReveal();
            }
            catch (Exception)
            {
                throw new MissingComponentException("HDX4MediaRevealLib", Ralbevel.Exceptions.ActionType.OfferRepairAndOrUpdateFromBugreport);
            }


            if (cdInformations != null && cdInformations.Count > 0)
            {
                IList<FileData> list = new List<FileData>();

                dispatcher.Invoke(new Action(() => OnStartLoadFiles(this, new LoadFileEventArgs() { Count = cdInformations.Count })));

                int i = 0;
                foreach (string file in cdInformations)
                {
                    i++;

                    if (!String.IsNullOrEmpty(file))
                    {
                        LoadFileEventArgs args = new LoadFileEventArgs();
                        // IsDVD is set as well, so LoadThumbnails reports this item as an error
                        // instead of reading a cover.
                        FileData fd = new FileData() { File = file, IsAudioCD = true, IsDVD = true };

                        ObservableCollection<VideoDVDListData.VideoDVDListItem> videoItems = null;

                        // A missing folder, an empty folder, or a null or empty result all end up
                        // in the catch below. There, break stops the loop: later entries get no
                        // event, while OnStopLoadFiles and thumbnails still run for the entries
                        // already added.
                        try
                        {
                            if (Directory.Exists(file))
                            {
                                // The count passed on is every file in the folder, whatever its
                                // type.
                                String[] orgFiles = System.IO.Directory.GetFiles(file);
                                if (orgFiles != null && orgFiles.Length > 0)
                                    videoItems = mediaReveal.AnalyzeAudioCD(file, orgFiles.Length);
                            }

                            if (videoItems == null || videoItems.Count == 0)
                                throw new Exception();

                        }
                        catch (Exception ee)
                        {
                            args = new LoadFileEventArgs();
                            args.File = fd;
                            args.Count = cdInformations.Count;
                            args.Current = i;
                            args.Error = true;
                            args.Exeption = ee;

                            dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));
                            break;
                        }

                        // Safe to take, because an empty result was turned into an exception
                        // above.
                        var mainItem = videoItems.First();

                        fd.Title = mainItem.MetaTitle;
                        fd.Resolution = mainItem.FileScreensize;
                        fd.Framerate = mainItem.FileFramerate;
                        fd.Duration = mainItem.FileDuration;

                        if (fd.Duration != null)
                            fd.Duration = fd.Duration.Replace(" ", "");

                        fd.Bitrate = mainItem.VideoRate;
                        fd.AudioBitrate = mainItem.AudioRate;

                        // A CD entry has no file format from MediaReveal and no video stream, so
                        // LoadThumbnails never asks VideoThumbnail for a frame.
                        fd.EMRFormat = EMR_FILE_FORMAT.EMR_FILE_FORMAT_UNKNOWN;
                        fd.HasVideoStream = false;

                        fd.MetaTitle = mainItem.MetaTitle;
                        fd.MetaArtist = mainItem.MetaArtist;
                        fd.MetaAlbum = mainItem.MetaAlbum;
                        fd.MetaComment = mainItem.MetaComment;
                        fd.Format = "CD";
                        // drm is read from the MediaReveal object after this disc's analysis.
                        fd.DVDStatus = mediaReveal.drm;
                        fd.dDuration = mainItem.Duration;

                        fd.Titles = new List<FileData>();

                        // The running total of lDuration over all items; the formatting below
                        // reads it as seconds.
                        long summe = 0;

                        foreach (VideoDVDListData.VideoDVDListItem dvditem in videoItems)
                        {
                            FileData fdTitle = new FileData();
                            // The visible number is iTitle plus one, so iTitle 0 shows as 1, while
                            // DVDTitleNumber keeps iTitle unchanged.
                            int visTitle = dvditem.iTitle;
                            visTitle++;
                            fdTitle.DVDTitleNumber = dvditem.iTitle;
                            fdTitle.Duration = dvditem.FileDuration;
                            fdTitle.dDuration = dvditem.Duration;
                            // Built as disc title, " - ", translated label, space, number. For
                            // example, disc title "X" with iTitle 2 gives "X - " + label + " 3".
                            fdTitle.Title = fd.Title + " - " + TranslationManager.Instance.Translate("IDS_DLG_T0_TITLE") + " " + visTitle;
                            fdTitle.MetaTitle = fdTitle.Title;
                            fdTitle.Chapters = new List<FileData>();
                            summe = summe + dvditem.lDuration;

                            //folgende Sprachen auf die FileData übertragen übergeben
                            fdTitle.LanguageIDS = new List<int>();
                            fdTitle.SubpictureIDS = new List<int>();
                            fdTitle.Languages = new List<string>();
                            fdTitle.Subpictures = new List<string>();
                            if (dvditem.ColLanguageIDs != null)
                            {
                                for (int Langs = 0; Langs < dvditem.ColLanguageIDs.Count; Langs++)
                                {
                                    fdTitle.LanguageIDS.Add((int)dvditem.ColLanguageIDs[Langs]);
                                }
                            }

                            if (dvditem.ColLanguages != null)
                            {
                                for (int Langs = 0; Langs < dvditem.ColLanguages.Count; Langs++)
                                {
                                    fdTitle.Languages.Add(dvditem.ColLanguages[Langs].ToString());
                                }
                            }

                            if (dvditem.ColSubpictureIDs != null)
                            {
                                for (int x = 0; x < dvditem.ColSubpictureIDs.Count; x++)
                                {
                                    fdTitle.SubpictureIDS.Add((int)dvditem.ColSubpictureIDs[x]);
                                }
                            }

                            if (dvditem.ColSubpictures != null)
                            {
                                for (int x = 0; x < dvditem.ColSubpictures.Count; x++)
                                {
                                    fdTitle.Subpictures.Add(dvditem.ColSubpictures[x].ToString());
                                }
                            }

                            // Selected indices are copied as MediaReveal reports them.
                            fdTitle.LanguageSelected = dvditem.iSelectedLanguage;
                            fdTitle.SubpictureSelected = dvditem.iSelectedSubpicture;

                            fd.Titles.Add(fdTitle);

                            // Each CD item gets one chapter that mirrors it. Its start time is
                            // ticks divided by TicksPerSecond in whole seconds, so 450,000,000
                            // ticks become 45.
                            FileData fdChapter = new FileData();
                            int visChapter = dvditem.iChapter;
                            visChapter++;
                            fdChapter.DVDChapterNumber = dvditem.iChapter;
                            fdChapter.Duration = dvditem.FileDuration;
                            fdChapter.DVDChapterStartTime = dvditem.lStartTime / TimeSpan.TicksPerSecond;
                            fdChapter.dDuration = dvditem.Duration;
                            fdChapter.Title = fdTitle.Title + " - " + TranslationManager.Instance.Translate("IDS_DLG_T0_CHAPTER") + " " + visChapter;
                            fdChapter.MetaTitle = fdChapter.Title;

                            fdTitle.Chapters.Add(fdChapter);
                        }

                        // For example, summe 3725 gives 3725/3600 = 1, (3725/60)%60 = 62%60 = 2
                        // and 3725%60 = 5, which yields "01:02:05". Hours do not wrap. A total of
                        // zero gives "00:00:00", and then the first item's FileDuration is kept.
                        var sduration = String.Format("{0:00}:{1:00}:{2:00}", (summe / 3600), (summe / 60) % 60, (summe % 60));
                        if (sduration != null && sduration.Length > 0 && !sduration.Contains("00:00:00"))
                        {
                            fd.Duration = sduration;
                        }

                        // Progress is reported only after the full title tree has been built, so
                        // handlers see the complete Titles list.
                        args = new LoadFileEventArgs();
                        args.Count = cdInformations.Count;
                        args.Current = i;
                        args.File = fd;

                        dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));

                        list.Add(fd);
                    }
                }
                dispatcher.Invoke(new Action(() => OnStopLoadFiles(this, new LoadFileEventArgs() { Count = cdInformations.Count })));

                LoadThumbnails(dispatcher, list);
            }
        }

        /// <summary>
        /// Analyzes each entry with AnalyzeVideoDVD and turns the flat result into a tree. Rows
        /// with iChapter -1 become titles, and rows with iChapter of 0 or more become chapters
        /// under the title with the same iTitle. A failing or empty analysis is reported, and break
        /// then stops the loop as in the CD worker.
        /// </summary>
        private void LoadDVDInformations(Dispatcher dispatcher, IList<string> dvdInformations)
        {
            MediaReveal mediaReveal = null;

            try
            {
                mediaReveal = new MediaReveal();
            }
            catch (Exception)
            {
                throw new MissingComponentException("HDX4MediaRevealLib", Ralbevel.Exceptions.ActionType.OfferRepairAndOrUpdateFromBugreport);
            }

            if (dvdInformations != null && dvdInformations.Count > 0)
            {
                IList<FileData> list = new List<FileData>();

                dispatcher.Invoke(new Action(() => OnStartLoadFiles(this, new LoadFileEventArgs() { Count = dvdInformations.Count })));

                int i = 0;
                foreach (string file in dvdInformations)
                {
                    i++;

                    if (!String.IsNullOrEmpty(file))
                    {
                        LoadFileEventArgs args = new LoadFileEventArgs();
                        // IsDVD makes LoadThumbnails report this item as an error instead of
                        // grabbing a frame.
                        FileData fd = new FileData() { File = file, IsDVD = true };

                        ObservableCollection<VideoDVDListData.VideoDVDListItem> videoItems = null;

                        try
                        {
                            videoItems = mediaReveal.AnalyzeVideoDVD(file);
                            if (videoItems == null || videoItems.Count == 0)
                                throw new Exception();

                        }
                        catch (Exception ee)
                        {
                            args = new LoadFileEventArgs();
                            args.File = fd;
                            args.Count = dvdInformations.Count;
                            args.Current = i;
                            args.Error = true;
                            args.Exeption = ee;

                            dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));
                            break;
                        }

                        // The first row, whatever its kind, supplies the disc-level title, rates
                        // and duration.
                        var mainItem = videoItems.First(); 

                        fd.Title = mainItem.MetaTitle;
                        fd.Resolution = mainItem.FileScreensize;
                        fd.Framerate = mainItem.FileFramerate;
                        fd.Duration = mainItem.FileDuration;

                        if(fd.Duration != null)
                            fd.Duration = fd.Duration.Replace(" ", "");

                        fd.Bitrate = mainItem.VideoRate;
                        fd.AudioBitrate = mainItem.AudioRate;

                        fd.EMRFormat = EMR_FILE_FORMAT.EMR_FILE_FORMAT_DVD;
                        fd.HasVideoStream = true;

                        fd.MetaTitle = mainItem.MetaTitle;
                        fd.MetaArtist = mainItem.MetaArtist;
                        fd.MetaAlbum = mainItem.MetaAlbum;
                        fd.MetaComment = mainItem.MetaComment;
                        fd.Format = "DVD";
                        // drm is read from the MediaReveal object after this DVD's analysis.
                        fd.DVDStatus = mediaReveal.drm;
                        fd.dDuration = mainItem.Duration;

                        fd.Titles = new List<FileData>();

                        foreach (var dvditem in videoItems)
                        {
                            // Each title row has to come before its chapter rows, because the
                            // chapter branch looks up an already added title. Rows with iChapter
                            // below -1 are ignored.
                            if (dvditem.iChapter == -1) //neuer title gefunden
                            {
                                FileData fdTitle = new FileData();
                                int vis = dvditem.iTitle;
                                vis++;
                                fdTitle.DVDTitleNumber = dvditem.iTitle;
                                fdTitle.Duration = dvditem.FileDuration;
                                fdTitle.dDuration = dvditem.Duration;
                                fdTitle.Title = fd.Title + " - " + TranslationManager.Instance.Translate("IDS_DLG_T0_TITLE") + " " + vis;
                                fdTitle.MetaTitle = fdTitle.Title;
                                fdTitle.Chapters = new List<FileData>();

                                //folgende Sprachen auf die FileData übertragen übergeben
                                fdTitle.LanguageIDS = new List<int>();
                                fdTitle.SubpictureIDS = new List<int>();
                                fdTitle.Languages = new List<string>();
                                fdTitle.Subpictures = new List<string>();
                                if (dvditem.ColLanguageIDs != null)
                                {
                                    for (int Langs = 0; Langs < dvditem.ColLanguageIDs.Count; Langs++)
                                    {
                                        fdTitle.LanguageIDS.Add((int)dvditem.ColLanguageIDs[Langs]);
                                    }
                                }

                                if (dvditem.ColLanguages != null)
                                {
                                    for (int Langs = 0; Langs < dvditem.ColLanguages.Count; Langs++)
                                    {
                                        fdTitle.Languages.Add(dvditem.ColLanguages[Langs].ToString());
                                    }
                                }

                                if (dvditem.ColSubpictureIDs != null)
                                {
                                    for (int x = 0; x < dvditem.ColSubpictureIDs.Count; x++)
                                    {
                                        fdTitle.SubpictureIDS.Add((int)dvditem.ColSubpictureIDs[x]);
                                    }
                                }

                                if (dvditem.ColSubpictures != null)
                                {
                                    for (int x = 0; x < dvditem.ColSubpictures.Count; x++)
                                    {
                                        fdTitle.Subpictures.Add(dvditem.ColSubpictures[x].ToString());
                                    }
                                }

                                fdTitle.LanguageSelected = dvditem.iSelectedLanguage;
                                fdTitle.SubpictureSelected = dvditem.iSelectedSubpicture;


                                fd.Titles.Add(fdTitle);
                            }
                            else if (dvditem.iChapter >= 0) //neuer Chapter wurde gefunden
                            {
                                // If no title with this number has been added yet, First throws
                                // outside any try and ends the worker thread. If several titles
                                // share the number, the first one gets the chapter.
                                FileData fdTitle = fd.Titles.Where(p => p.DVDTitleNumber == dvditem.iTitle).ToList().First();

                                FileData fdChapter = new FileData();
                                int vis = dvditem.iChapter;
                                vis++;
                                fdChapter.DVDChapterNumber = dvditem.iChapter;
                                fdChapter.Duration = dvditem.FileDuration;
                                // Ticks become whole seconds, for example 450,000,000 ticks become
                                // 45.
                                fdChapter.DVDChapterStartTime = dvditem.lStartTime / TimeSpan.TicksPerSecond;
                                fdChapter.dDuration = dvditem.Duration;
                                fdChapter.Title = fdTitle.Title + " - " + TranslationManager.Instance.Translate("IDS_DLG_T0_CHAPTER") + " " + vis;
                                fdChapter.MetaTitle = fdChapter.Title;

                                fdTitle.Chapters.Add(fdChapter);
                            }
                        }

                        // Unlike the CD worker, the disc Duration stays the first row's
                        // FileDuration; chapter durations are not added up.
                        args = new LoadFileEventArgs();
                        args.Count = dvdInformations.Count;
                        args.Current = i;
                        args.File = fd;
                        
                        dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));

                        list.Add(fd);
                    }
                }

                dispatcher.Invoke(new Action(() => OnStopLoadFiles(this, new LoadFileEventArgs() { Count = dvdInformations.Count })));

                LoadThumbnails(dispatcher, list);
            }
        }

        /// <summary>
        /// Analyzes each path directly with AnalyzeFile. Empty entries are not skipped here. A
        /// failing entry is reported, and break then stops the loop, so later paths get no event,
        /// though OnStopLoadFiles and thumbnails still run.
        /// </summary>
        private void LoadInformations(Dispatcher dispatcher, IList<string> files)
        {
            MediaReveal mediaReveal = null;

            try
            {
                mediaReveal = new MediaReveal();
            }
            catch (Exception)
            {
                throw new MissingComponentException("HDX4MediaRevealLib", Ralbevel.Exceptions.ActionType.OfferRepairAndOrUpdateFromBugreport);
            }

            if (files != null && files.Count > 0) {
                IList<FileData> list = new List<FileData>();

                int i = 0;

                // Count is the full list size, even when a failure later stops the loop early.
                dispatcher.Invoke(new Action(() => OnStartLoadFiles(this, new LoadFileEventArgs() { Count = files.Count })));

                foreach (string file in files)
                {
                    i++;

                    LoadFileEventArgs args = new LoadFileEventArgs();
                    FileData fd = new FileData() { File = file };

                    try
                    {
                        mediaReveal.AnalyzeFile(file);
                    }
                    catch (Exception ee)
                    {

                        // The reported FileData has only File set, and it is not added to the
                        // list.
                        args = new LoadFileEventArgs();
                        args.File = fd;
                        args.Count = files.Count;
                        args.Current = i;
                        args.Error = true;
                        args.Exeption = ee;

                        dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));
                        break;
                    }

                    // The same MediaReveal is reused, so these fields hold the results for this
                    // path. No file-name fallback is applied here; the TagLib block below supplies
                    // one when the meta title is empty, so Title ends up matching MetaTitle.
                    fd.Title = mediaReveal.sMetaTitle;
                    fd.Resolution = mediaReveal.sScreenSize;
                    fd.Framerate = mediaReveal.sFramerate;
                    fd.Duration = mediaReveal.sFileDuration;


                    // Removes every space from the duration text; a null duration is left null.
                    if (fd.Duration != null)
                        fd.Duration = fd.Duration.Replace(" ", "");

                    fd.Bitrate = mediaReveal.sVideoBitrate;
                    fd.AudioBitrate = mediaReveal.sAudioBitrate;

                    fd.EMRFormat = mediaReveal.format;
                    fd.IsDVD = false;

                    fd.HasVideoStream = mediaReveal.bHasVideoStream;

                    fd.MetaTitle = mediaReveal.sMetaTitle;
                    fd.MetaArtist = mediaReveal.sMetaArtist;
                    fd.MetaAlbum = mediaReveal.sMetaAlbum;
                    fd.MetaComment = mediaReveal.sMetaComment;

                    fd.dDuration = mediaReveal.lFileDuration;

                    // For example, "clip.avi" gives "AVI", using the culture set on this thread.
                    fd.Format = Path.GetExtension(fd.File);
                    fd.Format = fd.Format.ToUpper();
                    if (fd.Format.StartsWith(".")) { fd.Format = fd.Format.Remove(0, 1); }


                    // Tag values only fill fields MediaReveal left empty. If TagLib cannot open
                    // the file, only an empty title is replaced by the file name without its
                    // extension.
                    try
                    {
                        var tagFile = TagLib.File.Create(fd.File); 

                        if (String.IsNullOrEmpty(fd.MetaTitle))
                        {
                            fd.MetaTitle = tagFile.Tag.Title;
                            if (String.IsNullOrEmpty(fd.MetaTitle)) { fd.MetaTitle = Path.GetFileNameWithoutExtension(fd.File); }
                            fd.Title = fd.MetaTitle;
                        }
                                                

                        if (String.IsNullOrEmpty(fd.MetaArtist))
                        {
                            fd.MetaArtist = tagFile.Tag.FirstPerformer;
                            if (String.IsNullOrEmpty(fd.MetaArtist)) { fd.MetaArtist = tagFile.Tag.FirstAlbumArtist; }
                        }
                        if (String.IsNullOrEmpty(fd.MetaAlbum)) { fd.MetaAlbum = tagFile.Tag.Album; }
                        if (String.IsNullOrEmpty(fd.MetaComment)) { fd.MetaComment = tagFile.Tag.Comment; }
                       
                    }
                    catch
                    {
                        if (String.IsNullOrEmpty(fd.MetaTitle))
                        {
                            fd.MetaTitle = Path.GetFileNameWithoutExtension(fd.File);
                            fd.Title = fd.MetaTitle;
                        }
                    }

                    // Invoke blocks until the handler returns, so the UI has the entry before the
                    // next path is analyzed.
                    args = new LoadFileEventArgs();
                    args.Count = files.Count;
                    args.Current = i;
                    args.File = fd;

                    dispatcher.Invoke(new Action(() => OnProgressLoadFile(this, args)));
                    list.Add(fd);
                }

                // Raised before thumbnails, so OnImageLoaded events for this call follow it.
                dispatcher.Invoke(new Action(() => OnStopLoadFiles(this, new LoadFileEventArgs() { Count = files.Count })));

                LoadThumbnails(dispatcher, list);
            }
        }

        /// <summary>
        /// Runs on the worker thread and raises exactly one OnImageLoaded for each item. Items with
        /// a video stream get a frame from VideoThumbnail, other items get the first embedded tag
        /// picture, and DVD items or items without a picture are reported with Error set. Images
        /// are frozen so the UI thread can use objects created on this thread.
        /// </summary>
        private void LoadThumbnails(Dispatcher dispatcher, IList<FileData> files)
        {
            VideoThumbnail thumbnail = null;

            try
            {
                // If this fails, the exception below is unhandled on the worker thread after
                // OnStopLoadFiles has already been raised, and no image events follow.
                thumbnail = new VideoThumbnail();
            }
            catch (Exception)
            {
                throw new MissingComponentException("HDX4VideoExplorer", Ralbevel.Exceptions.ActionType.OfferRepairAndOrUpdateFromBugreport);
            }

            foreach (FileData item in files)
            {
                try
                {
                    BitmapSource bitmapSource = null;

                    // DVD and audio CD entries (both set IsDVD) go straight to the error branch;
                    // that error event is the only image event they get.
                    if (item.IsDVD) {
                        throw new Exception();
                    }

                    if (item.HasVideoStream)
                    {
                        // The arguments -1 and 3 are passed as they stand. If bitmapSource comes
                        // back null, Freeze throws and the item is reported as an error.
                        thumbnail.GetThumbnailBitmap(item.File, -1, 3, out bitmapSource);

                        LoadFileEventArgs args = new LoadFileEventArgs();
                        args.File = item;
                        args.BitmapImage = bitmapSource;
                        // Freezing is needed because the bitmap was created on this worker thread
                        // and the handler runs on the dispatcher's thread.
                        bitmapSource.Freeze();
                        dispatcher.Invoke(new Action(() => OnImageLoaded(this, args)));
                    }
                    else
                    {
                        // Only the first embedded picture is used; other pictures are ignored.
                        var file = TagLib.File.Create(item.File);

                        if (file != null && file.Tag != null && file.Tag.Pictures != null && file.Tag.Pictures.Length > 0)
                        {
                            var picture = file.Tag.Pictures[0];
                            // The stream is not disposed here; the image keeps it as its
                            // StreamSource. Position 0 makes decoding start at the first byte.
                            var ms = new MemoryStream(picture.Data.Data);
                            ms.Position = 0;

                            var image = new BitmapImage();
                            image.BeginInit();
                            image.StreamSource = ms;
                            image.EndInit();

                            // Frozen for the same cross-thread reason as the video frame above.
                            image.Freeze();

                            LoadFileEventArgs args = new LoadFileEventArgs();
                            args.File = item;
                            args.BitmapImage = image;
                            dispatcher.Invoke(new Action(() => OnImageLoaded(this, args)));
                        }
                        else
                        {
                            // No embedded picture is routed to the error branch, so the item still
                            // gets its one OnImageLoaded event.
                            throw new Exception();
                        }
                    }
                }
                catch (Exception ecc)
                {
                    // Error args carry only File, Error and Exeption; Count and Current are left
                    // unset in the image phase.
                    LoadFileEventArgs args = new LoadFileEventArgs();
                    args.File = item;
                    args.Error = true;
                    args.Exeption = ecc;

                    dispatcher.Invoke(new Action(() => OnImageLoaded(this, args)));
                }
            }
        }



    }
    #endregion
}
