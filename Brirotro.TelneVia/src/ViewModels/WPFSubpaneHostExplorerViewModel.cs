using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;

namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// View model of the transfer manager in the explorer: the download and the upload tab.
    /// </summary>
    public class WPFSubpaneHostExplorerViewModel : ModelBase
    {
        private ObservableCollection<TransferDownloadInfoObj> _downloadResourceList;
        private ShownTransferManagerType _shownTransferManagerType;
        private Visibility _showCircularProgressBarOnDownloadView = Visibility.Collapsed;
        private bool _hideCompletedDownloads;

        /// <param name="defaultTransferManagerListSize">Kept by the settings; the lists show all their entries.</param>
        /// <param name="lastTransferManagerView">0 download tab, 1 upload tab (as ControllerTransferManagerStatic.ShowTransManager).</param>
        public WPFSubpaneHostExplorerViewModel(ObservableCollection<TransferDownloadInfoObj> downloads, ObservableCollection<TransferUploadInfoObj> uploads,
            ObservableCollection<string> availableAccounts, int defaultTransferManagerListSize, bool hideCompletedDownloads, int lastTransferManagerView)
        {
            _downloadResourceList = downloads;
            UploadResourceList = uploads;
            AvailableAccounts = availableAccounts;
            _shownTransferManagerType = lastTransferManagerView == 1 ? ShownTransferManagerType.Upload : ShownTransferManagerType.Download;
            DeleteUploadListCommand = new ActionCommand(DeleteUploadList);

            HideCompletedDownloadsFromDownloadList(hideCompletedDownloads);
        }

        public ObservableCollection<TransferDownloadInfoObj> DownloadResourceList
        {
            get { return _downloadResourceList; }
        }

        public ObservableCollection<TransferUploadInfoObj> UploadResourceList { get; }

        /// <summary>
        /// Sender addresses to filter the upload list by.
        /// </summary>
        public ObservableCollection<string> AvailableAccounts { get; }

        public ICommand DeleteUploadListCommand { get; }

        public ShownTransferManagerType ShownTransferManagerType
        {
            get { return _shownTransferManagerType; }
            set
            {
                _shownTransferManagerType = value;
                OnPropertyChanged("ShownTransferManagerType");
                OnPropertyChanged("DownloadManagerSelected");
                OnPropertyChanged("UploadManagerSelected");
            }
        }

        /// <summary>
        /// The tabs of the transfer manager (download, upload).
        /// </summary>
        public bool DownloadManagerSelected
        {
            get { return ShownTransferManagerType == ShownTransferManagerType.Download; }
            set
            {
                if (value)
                {
                    ShownTransferManagerType = ShownTransferManagerType.Download;
                }
            }
        }

        public bool UploadManagerSelected
        {
            get { return ShownTransferManagerType == ShownTransferManagerType.Upload; }
            set
            {
                if (value)
                {
                    ShownTransferManagerType = ShownTransferManagerType.Upload;
                }
            }
        }

        /// <summary>
        /// Shown while the folders are searched for notification mails.
        /// </summary>
        public Visibility ShowCircularProgressBarOnDownloadView
        {
            get { return _showCircularProgressBarOnDownloadView; }
            set
            {
                _showCircularProgressBarOnDownloadView = value;
                OnPropertyChanged("ShowCircularProgressBarOnDownloadView");
            }
        }

        public void SetNewDownloadResourceList(ObservableCollection<TransferDownloadInfoObj> downloads)
        {
            _downloadResourceList = downloads;
            OnPropertyChanged("DownloadResourceList");
            HideCompletedDownloadsFromDownloadList(_hideCompletedDownloads);
        }

        public void HideCompletedDownloadsFromDownloadList(bool hide)
        {
            _hideCompletedDownloads = hide;
            CollectionViewSource.GetDefaultView(DownloadResourceList).Filter = hide ? (Predicate<object>)(x => !((TransferDownloadInfoObj)x).DataDownloaded) : null;
        }

        /// <summary>
        /// Clears the download history; running downloads stay.
        /// </summary>
        public void ClearResourceListDownload()
        {
            foreach (var download in DownloadResourceList.Where(x => !x.InProgress).ToList())
            {
                DownloadResourceList.Remove(download);
            }
        }

        /// <summary>
        /// Clears the upload history and saves it; running uploads stay.
        /// </summary>
        private void DeleteUploadList()
        {
            foreach (var upload in UploadResourceList.Where(x => !x.InProgress).ToList())
            {
                UploadResourceList.Remove(upload);
            }

            ControllerSystemIOStatic.SaveTransferHistory();
        }

        private class ActionCommand : ICommand
        {
            private readonly Action _action;

            public ActionCommand(Action action)
            {
                _action = action;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _action();
            }
        }
    }
}
