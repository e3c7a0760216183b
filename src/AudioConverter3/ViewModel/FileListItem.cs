using VideoFileListData;

namespace AudioConverter3.ViewModel
{
    /// <summary>
    /// A row of the file list with the FileData it was read from and the image loaded for it.
    /// </summary>
    class FileListItem : VideoFileListItem
    {
        private object m_Image;

        public FileData Data { get; set; }

        /// <summary>
        /// The BitmapSource that FileUt's OnImageLoaded brings; typed object so that the row
        /// loads where WPF is missing.
        /// </summary>
        public object Image
        {
            get
            {
                return m_Image;
            }
            set
            {
                m_Image = value;
                this.OnPropertyChanged("Image");
            }
        }
    }
}
