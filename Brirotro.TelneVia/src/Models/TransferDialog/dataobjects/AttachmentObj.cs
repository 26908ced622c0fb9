/*
 * Describes one file attachment for binding: the path constructor reads name and byte size from
 * disk, and IsActive drives Opacity so inactive entries show at half strength, each change
 * notified through OnPropertyChanged.
 */
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using System.IO;


namespace Brirotro.TelneVia.Models.TransferDialog.dataobjects
{
    public class AttachmentObj : ModelBase
    {
        private bool _isActive;
        private bool _isSelected;
        private double _opacity;

        public string FileName { get; set; }
        public double FileSize { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Recomputed from FileSize on every read and never notified, so a later FileSize change is
        /// not pushed to bindings.
        /// </summary>
        public string FileSizeString
        {
            get { return FileDetailsHelper.GetFileSizeAsStringWithUnit(FileSize); }
        }

        /// <summary>
        /// Leaves Opacity at 0 and IsActive false, because the IsActive setter never runs here.
        /// </summary>
        public AttachmentObj()
        {

        }

        public AttachmentObj(string filePath)
        {
            // FileInfo.Length throws when the path names no existing file.
            var fileInfo = new FileInfo(filePath);
            FilePath = filePath;
            FileSize = fileInfo.Length;
            FileName = fileInfo.Name;
            IsActive = true;
            IsSelected = false;
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                // Opacity is notified before IsActive.
                if (value)
                {
                    Opacity = 1;
                }
                else
                {
                    Opacity = 0.5;
                }

                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
    }
}
