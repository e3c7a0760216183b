using System;
using System.Windows.Media.Imaging;

namespace AudioConverter3
{
    /// <summary>
    /// What FileUt's events carry; each event sets only the members it needs.
    /// </summary>
    internal class LoadFileEventArgs : EventArgs
    {
        public int Count { get; set; }
        public int Current { get; set; }
        public FileData File { get; set; }
        public bool Error { get; set; }
        public Exception Exeption { get; set; }
        public BitmapSource BitmapImage { get; set; }
    }
}
