using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using HDX4MediaConverter;
using VideoFileListData;

namespace AudioConverter3.ViewModel
{
    /// <summary>
    /// The main window's view model, made by MainWindow.xaml on the UI thread; VMMain is the
    /// instance made last.
    /// </summary>
    class ViewModelMain : ViewModelBase
    {
        public static ViewModelMain VMMain;

        private Dispatcher m_Dispatcher;
        private MediaConverter m_MediaConverter = new MediaConverter();
        private string m_Status;
        private double m_Progress;
        private bool m_ContainerVisibility = true;

        public ViewModelMain()
        {
            VMMain = this;
            m_Dispatcher = Dispatcher.CurrentDispatcher;
            Download = new DownloadViewModel(this);
            Files = new VideoFileList();

            FileUt.Instance.OnStartLoadFiles += OnStartLoadFiles;
            FileUt.Instance.OnProgressLoadFile += OnProgressLoadFile;
            FileUt.Instance.OnStopLoadFiles += OnStopLoadFiles;
            FileUt.Instance.OnImageLoaded += OnImageLoaded;

            // The converter runs on a worker; its reports come back through the window's dispatcher.
            m_MediaConverter.OnMediaConverterProgress += (sender, e) => m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Progress = e.m_lJobsProgress));
            m_MediaConverter.OnMediaConverterError += (sender, e) => m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Status = e.m_Description));
            m_MediaConverter.OnMediaConverterStop += (sender, e) => m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(OnConvertStopped));
        }

        #region Properties

        public DownloadViewModel Download { get; private set; }

        /// <summary>
        /// One FileListItem per file, audio CD or DVD read.
        /// </summary>
        public VideoFileList Files { get; private set; }

        public ObservableCollection<Profile> Profiles
        {
            get
            {
                return ProfileManager.Instance.Profiles;
            }
        }

        public Profile CurrentProfile
        {
            get
            {
                return ProfileManager.Instance.CurrentProfile;
            }
            set
            {
                ProfileManager.Instance.CurrentProfile = value;
                OnPropertyChanged("CurrentProfile");
            }
        }

        /// <summary>
        /// The line of text the window shows under the navigation bar.
        /// </summary>
        public string Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// 0 to 100, for reading and for converting.
        /// </summary>
        public double Progress
        {
            get
            {
                return m_Progress;
            }
            set
            {
                m_Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public bool ContainerVisibility
        {
            get
            {
                return m_ContainerVisibility;
            }
            set
            {
                m_ContainerVisibility = value;
                OnPropertyChanged("ContainerVisibility");
            }
        }

        /// <summary>
        /// The OutputFolder setting, else the user's music folder.
        /// </summary>
        internal static string OutputFolder
        {
            get
            {
                string folder = Properties.Settings.Default.OutputFolder;
                return String.IsNullOrEmpty(folder) ? Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) : folder;
            }
        }

        #endregion

        #region Navigation

        public void ShowContainer()
        {
            Download.Visibility = false;
            ContainerVisibility = true;
        }

        public void ShowDownload()
        {
            ContainerVisibility = false;
            Download.Visibility = true;
        }

        #endregion

        #region Update

        public void AutoUpdate()
        {
            AutoUpdate(Properties.Settings.Default.UpdateUrl);
        }

        /// <summary>
        /// Reads the newest version number from url off the UI thread and tells of it when it is
        /// higher than this program's. No url, or any failure: nothing.
        /// </summary>
        internal Task AutoUpdate(string url)
        {
            if (String.IsNullOrEmpty(url))
                return Task.CompletedTask;

            return Task.Run(() =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        Version newest = new Version(client.DownloadString(url).Trim());

                        if (newest > Assembly.GetExecutingAssembly().GetName().Version)
                            Status = "Version " + newest + " is available.";
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        #endregion

        #region Files

        private void OnStartLoadFiles(object sender, LoadFileEventArgs args)
        {
            Status = "";
            Progress = 0;
        }

        private void OnProgressLoadFile(object sender, LoadFileEventArgs args)
        {
            Progress = args.Current * 100.0 / args.Count;

            FileData fd = args.File;
            if (args.Error)
            {
                Status = fd.File + ": " + args.Exeption.Message;
                return;
            }

            Files.Add(new FileListItem()
            {
                Data = fd,
                FileName = fd.Title,
                FileLink = fd.File,
                FileDuration = fd.Duration,
                FileFormat = fd.Format,
                FileBitrate = fd.Bitrate,
                AudioRate = fd.AudioBitrate,
                FileScreensize = fd.Resolution,
                FileFramerate = fd.Framerate,
                MetaTitle = fd.MetaTitle,
                MetaArtist = fd.MetaArtist,
                MetaAlbum = fd.MetaAlbum,
                MetaComment = fd.MetaComment
            });
        }

        private void OnStopLoadFiles(object sender, LoadFileEventArgs args)
        {
            Progress = 100;
        }

        /// <summary>
        /// Entries without an image (discs, files without a picture) keep none.
        /// </summary>
        private void OnImageLoaded(object sender, LoadFileEventArgs args)
        {
            if (args.Error)
                return;

            foreach (FileListItem item in Files)
            {
                if (item.Data.File == args.File.File)
                    item.Image = args.BitmapImage;
            }
        }

        #endregion

        #region Convert

        public void Convert()
        {
            Convert(OutputFolder);
        }

        /// <summary>
        /// Queues every entry with the current profile: a file as one audio file, an audio CD as
        /// its Track*.cda files, a DVD as its titles in their selected language; then runs the
        /// converter off the UI thread.
        /// </summary>
        internal Task Convert(string outputFolder)
        {
            Profile profile = ProfileManager.Instance.CurrentProfile;

            foreach (FileListItem item in Files)
            {
                FileData fd = item.Data;

                if (!fd.IsDVD)
                {
                    m_MediaConverter.AddAudioFile(fd.File, Path.GetFileNameWithoutExtension(fd.File), outputFolder, profile.Extension, profile.ProfileString,
                        fd.MetaTitle, fd.MetaArtist, fd.MetaAlbum, fd.MetaComment, 0, 0);
                }
                else if (fd.IsAudioCD)
                {
                    foreach (string track in Directory.GetFiles(fd.File, "Track*.cda"))
                    {
                        m_MediaConverter.AddAudioFile(track, fd.Title + " " + Path.GetFileNameWithoutExtension(track), outputFolder, profile.Extension, profile.ProfileString,
                            fd.MetaTitle, fd.MetaArtist, fd.MetaAlbum, fd.MetaComment, 0, 0);
                    }
                }
                else
                {
                    foreach (FileData title in fd.Titles)
                    {
                        m_MediaConverter.AddAudioDVD(fd.File, title.DVDTitleNumber, outputFolder, 0, -1, title.LanguageSelected, -1,
                            title.Title, profile.Extension, profile.ProfileString, 0, 0);
                    }
                }
            }

            Status = "Converting ...";
            Progress = 0;

            return Task.Run(() => m_MediaConverter.Run());
        }

        public void Abort()
        {
            m_MediaConverter.Abort();
        }

        /// <summary>
        /// An error's text stays in the status.
        /// </summary>
        private void OnConvertStopped()
        {
            if (m_MediaConverter.bAbortConvert)
                Status = "Conversion aborted.";
            else if (!m_MediaConverter.bErrorConvert)
                Status = "Conversion finished.";
        }

        #endregion
    }
}
