/*
 * Holds the data for one media file entry shown in a bound list. It covers name, path, size,
 * duration, format, rates, channels, sample rate, cut positions and cut text, tag metadata,
 * conversion progress, per-item enhancement and angle settings, and file time stamps. Most setters
 * raise PropertyChanged with their own property name. FileBitrate, VideoRate, AudioRate,
 * FileScreensize, FileFramerate, IsConverted, both cut positions, IsSingleSelect, AutoColorSingle
 * and HDRSingle store silently. VideoFileList is an observable collection of these items that
 * reports adds and removes, while changes inside an item reach only bindings on that item.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;

namespace VideoFileListData
{
    public class VideoFileListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// String fields start null, numbers at 0 and flags false until set.
        /// </summary>
        private String filename;
        private String filelink;
        private String sfilesize;
        private String fileduration;
        private String fileformat;
        private String bitrate;
        private String screensize;
        private String framerate;
        private String videorate;
        private String filechannels;
        private String filesamplerate;
        private String audiorate;
        private bool isselected;
        private bool isconverted;
        private double cutStartPosition;
        private double cutStopPosition;

        /// <summary>
        /// scut, exposed as CutString, is text kept apart from the two cut positions, and setting
        /// the positions leaves it unchanged.
        /// </summary>
        private String scut;
        /// <summary>
        /// progressvalue is a double with no range applied here. Every assignment to ProgressValue
        /// raises a notification, so each update during a conversion refreshes its bindings.
        /// </summary>
        private double progressvalue;

        private String title;
        private String artist;
        private String album;
        private String comment;
        private String coverlink;

        /// <summary>
        /// The four per-item settings below are stored independently, and only SingleEnhanceValue
        /// raises a notification among them.
        /// </summary>
        private bool issingleselect;
        private int singleenhancevalue;
        private bool autocolorsingle;
        private bool hdrsingle;
        /// <summary>
        /// angle is an int and sangle, exposed as AngleString, is separate text, so setting Angle
        /// does not rewrite AngleString or the reverse.
        /// </summary>
        private int angle;
        private String sangle;

        /// <summary>
        /// fileDateLastChanged is a preformatted string kept apart from writetime, so updating
        /// WriteTime does not change it.
        /// </summary>
        private string fileDateLastChanged;
        private DateTime creationtime;
        private DateTime writetime;
        private DateTime accesstime;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoFileListItem()
        {
        }

        /// <summary>
        /// Sets the three fields directly, so no PropertyChanged is raised, and every other field
        /// keeps its default. No handler can be subscribed to a new object yet.
        /// </summary>
        public VideoFileListItem(String name, String path, String duration)
        {
            this.filename = name;
            this.filelink = path;
            this.fileduration = duration;
        }

        /// <summary>
        /// Requires FileName to be set, because it calls ToString on the field. The result is the
        /// name itself, which a WPF list shows for an item when no template is given.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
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
                // The event fires even when the value is unchanged. Its string must match the
                // property name exactly, so renaming a property means changing its string too.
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

        public String FileSize
        {
            get
            {
                return sfilesize;
            }

            set
            {
                sfilesize = value;
                this.OnPropertyChanged("FileSize");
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

        public String FileFormat
        {
            get
            {
                return fileformat;
            }

            set
            {
                fileformat = value;
                this.OnPropertyChanged("FileFormat");
            }
        }

        public String FileBitrate
        {
            get
            {
                return bitrate;
            }

            // FileBitrate, VideoRate, AudioRate, FileScreensize and FileFramerate only store the
            // value, so a bound view shows a change only when it reads the property again.
            set
            {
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

        public String FileChannels
        {
            get
            {
                return filechannels;
            }

            set
            {
                filechannels = value;
                this.OnPropertyChanged("FileChannels");
            }
        }

        public String FileSamplerate
        {
            get
            {
                return filesamplerate;
            }

            set
            {
                filesamplerate = value;
                this.OnPropertyChanged("FileSamplerate");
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
                // IsConverted and the two cut positions below store silently, unlike IsSelected
                // above, and the positions are doubles taken as given.
                isconverted = value;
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

        public double ProgressValue
        {
            get
            {
                return progressvalue;
            }

            set
            {
                progressvalue = value;
                this.OnPropertyChanged("ProgressValue");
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

        public String CutString
        {
            get
            {
                return scut;
            }

            set
            {
                // CutString notifies, so a view bound to it refreshes, while the cut positions it
                // sits beside do not.
                scut = value;
                this.OnPropertyChanged("CutString");
            }
        }

        public String AngleString
        {
            get
            {
                return sangle;
            }

            set
            {
                sangle = value;
                this.OnPropertyChanged("AngleString");
            }
        }

        public bool IsSingleSelect
        {
            get
            {
                return issingleselect;
            }

            set
            {
                issingleselect = value;
            }
        }

        public int SingleEnhanceValue
        {
            get
            {
                return singleenhancevalue;
            }

            set
            {
                singleenhancevalue = value;
                this.OnPropertyChanged("SingleEnhanceValue");
            }
        }

        public bool AutoColorSingle
        {
            get
            {
                return autocolorsingle;
            }

            set
            {
                autocolorsingle = value;
            }
        }

        public bool HDRSingle
        {
            get
            {
                return hdrsingle;
            }

            set
            {
                hdrsingle = value;
            }
        }


        public int Angle
        {
            get
            {
                return angle;
            }

            set
            {
                angle = value;
                this.OnPropertyChanged("Angle");
            }
        }

        /// <summary>
        /// Each time stamp notifies under its own name. They start at DateTime.MinValue, so a view
        /// bound to an item whose times were never set shows that value.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return creationtime;
            }

            set
            {
                creationtime = value;
                this.OnPropertyChanged("CreateTime");
            }
        }

        public DateTime WriteTime
        {
            get
            {
                return writetime;
            }

            set
            {
                writetime = value;
                this.OnPropertyChanged("WriteTime");
            }
        }

        public DateTime AccessTime
        {
            get
            {
                return accesstime;
            }

            set
            {
                accesstime = value;
                this.OnPropertyChanged("AccessTime");
            }
        }

        public string FileDateLastChanged
        {
            get
            {
                return fileDateLastChanged;
            }

            set
            {
                this.fileDateLastChanged = value;
                this.OnPropertyChanged("FileDateLastChanged");
            }
        }


        protected void OnPropertyChanged(string info)
        {
            // The handler is copied to a local before the null check, so a subscriber removing
            // itself on another thread cannot leave a null delegate to invoke between check and
            // call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// Adds nothing to ObservableCollection. Setting an item at an index is reported as a replace,
    /// while edits inside an item are not reported by the collection.
    /// </summary>
    public class VideoFileList : ObservableCollection<VideoFileListItem>
    {
        public VideoFileList()
        {

        }
    }
}
