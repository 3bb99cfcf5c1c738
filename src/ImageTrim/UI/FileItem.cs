/*
 * Holds one file's row for data binding. Path, Name, OriginalText and DestPath are plain
 * properties, while ResultText and StatusText raise PropertyChanged on every set, so a bound view
 * refreshes only when those two change.
 */
using System.ComponentModel;

namespace ImageTrim.UI
{
    public sealed class FileItem : INotifyPropertyChanged
    {
        private string _resultText;
        private string _statusText;

        public string Path { get; set; }
        public string Name { get; set; }
        public string OriginalText { get; set; }
        public string DestPath { get; set; }

        public string ResultText
        {
            get { return _resultText; }
            set { _resultText = value; Raise("ResultText"); }
        }

        public string StatusText
        {
            get { return _statusText; }
            set { _statusText = value; Raise("StatusText"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler into a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation. It raises the event even when the new value
        /// equals the old one.
        /// </summary>
        private void Raise(string name)
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }
    }
}
