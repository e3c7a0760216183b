/*
 * Holds the data for one DVD title entry shown in a bound list. It covers the file name and link,
 * durations, rates, title and chapter numbers, selected language and subpicture indexes, cut
 * positions, tag metadata and per-item language and subpicture lists. Most setters raise
 * PropertyChanged with their own property name. FileBitrate, VideoRate, AudioRate, lDuration,
 * FileScreensize, FileFramerate, both cut positions, IsConverted and the four list properties
 * store silently. VideoDVDList is an observable collection of these items that reports items being
 * added, removed or moved.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace VideoDVDListData
{
    public class VideoDVDListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Strings start null, numbers at 0 and flags false until set; only the four ArrayLists get
        /// an initial value.
        /// </summary>
        private String filename;
        private String filelink;
        private String fileduration;
        /// <summary>
        /// lfileduration, exposed as lDuration, is a long kept apart from the string FileDuration
        /// and the double Duration, and setting one never updates the others.
        /// </summary>
        private long lfileduration;
        private String bitrate;
        private String screensize;
        private String framerate;
        private String videorate;
        private String audiorate;
        private String node;
        private bool isselected;
        private bool isconverted;
        private String title;
        private String artist;
        private String album;
        private String comment;
        private String coverlink;

        /// <summary>
        /// Both cut positions start at 0 and are stored as given, independent of each other and of
        /// Duration.
        /// </summary>
        private double cutStartPosition;
        private double cutStopPosition;

        /// <summary>
        /// Each item gets its own four empty ArrayLists, so Add works on a new item without a null
        /// check. The setters replace the reference, so a list passed in is shared with the caller
        /// rather than copied.
        /// </summary>
        private ArrayList colLanguages = new ArrayList();
        private ArrayList colLanguageIDs = new ArrayList();
        private ArrayList colSubpictures = new ArrayList();
        private ArrayList colSubpictureIDs = new ArrayList();

        
        private double m_dDuration;
        /// <summary>
        /// The selected language and subpicture indexes start at 0 and are stored without any
        /// comparison to the counts of ColLanguages or ColSubpictures.
        /// </summary>
        private int sellangindex;
        private int selsubpindex;
        private int ititle;
        private int inumberofchapters;
        private int ichapter;
        private long lstarttime;

        /// <summary>
        /// visiblestate starts as Visibility.Visible, the enum's zero value, until Visibility is
        /// set.
        /// </summary>
        private Visibility visiblestate;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoDVDListItem()
        {
        }

        /// <summary>
        /// Requires FileName to be set, because it calls ToString on the field. The result is the
        /// name itself, which a WPF list shows for an item when no template is given.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
        }

        public Visibility Visibility
        {
            get
            {
                return visiblestate;
            }

            set
            {
                visiblestate = value;
                // Each notifying setter raises the event even when the new value equals the old
                // one. The string must match the property name for bindings to refresh, so
                // renaming a property means changing its string too.
                this.OnPropertyChanged("Visibility");
            }
        }

        public String FileName
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
                this.OnPropertyChanged("FileName");
            }
        }

        public String FileLink
        {
            get
            {
                return filelink;
            }

            set
            {
                filelink = value;
                this.OnPropertyChanged("FileLink");
            }
        }

        public String FileDuration
        {
            get
            {
                return fileduration;
            }

            set
            {
                fileduration = value;
                this.OnPropertyChanged("FileDuration");
            }
        }

        public double Duration
        {
            get
            {
                return m_dDuration;
            }

            set
            {
                m_dDuration = value;
                this.OnPropertyChanged("Duration");
            }
        }

        public String FileBitrate
        {
            get
            {
                return bitrate;
            }

            set
            {
                // A bound view sees a new value here, as for the other silent setters, only when
                // it reads the property again.
                bitrate = value;
            }
        }

        public String VideoRate
        {
            get
            {
                return videorate;
            }

            set
            {
                videorate = value;
            }
        }

        public String AudioRate
        {
            get
            {
                return audiorate;
            }

            set
            {
                audiorate = value;
            }
        }

        public long lDuration
        {
            get
            {
                return lfileduration;
            }

            set
            {
                lfileduration = value;
            }
        }

        public String FileScreensize
        {
            get
            {
                return screensize;
            }

            set
            {
                screensize = value;
            }
        }

        public String FileFramerate
        {
            get
            {
                return framerate;
            }

            set
            {
                framerate = value;
            }
        }

        public double dCutStartPosition
        {
            get
            {
                return cutStartPosition;
            }

            set
            {
                cutStartPosition = value;
            }
        }

        public double dCutStopPosition
        {
            get
            {
                return cutStopPosition;
            }

            set
            {
                cutStopPosition = value;
            }
        }

        public String TitleNode
        {
            get
            {
                return node;
            }

            set
            {
                node = value;
                this.OnPropertyChanged("TitleNode");
            }
        }

        /// <summary>
        /// iTitle, iNumberOfChapters and iChapter are independent ints, and setting one leaves the
        /// others as they were.
        /// </summary>
        public int iTitle
        {
            get
            {
                return ititle;
            }

            set
            {
                ititle = value;
                this.OnPropertyChanged("iTitle");
            }
        }

        public int iNumberOfChapters
        {
            get
            {
                return inumberofchapters;
            }

            set
            {
                inumberofchapters = value;
                this.OnPropertyChanged("iNumberOfChapters");
            }
        }

        public int iChapter
        {
            get
            {
                return ichapter;
            }

            set
            {
                ichapter = value;
                this.OnPropertyChanged("iChapter");
            }
        }


        public int iSelectedLanguage
        {
            get
            {
                return sellangindex;
            }

            set
            {
                sellangindex = value;
                this.OnPropertyChanged("iSelectedLanguage");
            }
        }

        public int iSelectedSubpicture
        {
            get
            {
                return selsubpindex;
            }

            set
            {
                selsubpindex = value;
                this.OnPropertyChanged("iSelectedSubpicture");
            }
        }

        public long lStartTime
        {
            get
            {
                return lstarttime;
            }

            set
            {
                lstarttime = value;
                // The event name keeps the property's lowercase l, so listeners comparing names
                // must use "lStartTime" exactly.
                this.OnPropertyChanged("lStartTime");
            }
        }


        public bool IsSelected
        {
            get
            {
                return isselected;
            }

            set
            {
                isselected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public bool IsConverted
        {
            get
            {
                return isconverted;
            }

            set
            {
                // IsConverted stores silently, unlike IsSelected above, so a view bound to it
                // refreshes only on a later read.
                isconverted = value;
            }
        }

        public String MetaTitle
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                this.OnPropertyChanged("MetaTitle");
            }
        }

        public String MetaArtist
        {
            get
            {
                return artist;
            }

            set
            {
                artist = value;
                this.OnPropertyChanged("MetaArtist");
            }
        }

        public String MetaAlbum
        {
            get
            {
                return album;
            }

            set
            {
                album = value;
                this.OnPropertyChanged("MetaAlbum");
            }
        }

        public String MetaComment
        {
            get
            {
                return comment;
            }

            set
            {
                comment = value;
                this.OnPropertyChanged("MetaComment");
            }
        }

        public String CoverLink
        {
            get
            {
                return coverlink;
            }

            set
            {
                coverlink = value;
                this.OnPropertyChanged("CoverLink");
            }
        }

        /// <summary>
        /// The list properties raise no notification and ArrayList reports no changes, so edits to
        /// a list's contents reach bindings only when they read again.
        /// </summary>
        public ArrayList ColLanguages
        {
            get
            {
                return colLanguages;
            }

            set
            {
                colLanguages = value;
            }
        }

        public ArrayList ColSubpictures
        {
            get
            {
                return colSubpictures;
            }

            set
            {
                colSubpictures = value;
            }
        }

        public ArrayList ColLanguageIDs
        {
            get
            {
                return colLanguageIDs;
            }

            set
            {
                colLanguageIDs = value;
            }
        }

        public ArrayList ColSubpictureIDs
        {
            get
            {
                return colSubpictureIDs;
            }

            set
            {
                colSubpictureIDs = value;
            }
        }

        protected void OnPropertyChanged(string info)
        {
            // The handler is copied to a local first, so a subscriber removing itself between the
            // null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// Adds nothing to ObservableCollection: it reports adds and removes of items, while a property
    /// change inside an item reaches only bindings on that item.
    /// </summary>
    public class VideoDVDList : ObservableCollection<VideoDVDListItem>
    {
        public VideoDVDList()
        {
        }
    }
}
