using System.Xml.Serialization;

namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// A file of an upload and its progress.
    /// </summary>
    public class TransferUploadFileInfoObj : ModelBase
    {
        private double _currentProgress;
        private long _kbPerSecond;

        public TransferUploadFileInfoObj()
        {
        }

        public TransferUploadFileInfoObj(string fileName, string filePath, double fileSize)
        {
            FileName = fileName;
            FilePath = filePath;
            FileSize = fileSize;
        }

        public string FileName { get; set; }
        public string FilePath { get; set; }
        public double FileSize { get; set; }

        public double CurrentProgress
        {
            get { return _currentProgress; }
            set
            {
                _currentProgress = value;
                OnPropertyChanged("CurrentProgress");
            }
        }

        [XmlIgnore]
        public double BytesUploaded { get; set; }

        [XmlIgnore]
        public long KbPerSecond
        {
            get { return _kbPerSecond; }
            set
            {
                _kbPerSecond = value;
                OnPropertyChanged("KbPerSecond");
            }
        }
    }
}
