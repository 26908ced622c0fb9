/*
 * Static helpers for the transfer manager's upload and download views in the Outlook explorer
 * subpane. The static constructor sets up shared state: it subscribes CheckUndownloadedTransfers
 * to changes of the downloads list and prepares a one-shot timer that clears the Windows login
 * flag after 320 seconds. Other methods show the manager on a chosen page, and draw a segmented
 * progress bar with one segment per file of an upload. They also clear a copied password from the
 * clipboard after five minutes, show the credentials and cancel dialogs, and find an item by mail
 * entry ID or tracking ID to highlight, scroll to and expand it. Most of the state lives on
 * DynamicDataModelTransferManagerList.Instance and PersistentDataModelUserSettings.Instance.
 */
namespace Brirotro.TelneVia.Controllers.TransferManager
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;
    using AddinExpress.OL;
    using NLog;
    using Brirotro.TelneVia.Custom;
    using Brirotro.TelneVia.Custom.Helpers;
    using Brirotro.TelneVia.Custom.TransferManager.Upload;
    using Brirotro.TelneVia.Models.Main;
    using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
    using Brirotro.TelneVia.ViewModels;
    using Brirotro.TelneVia.Views.TransferManager;

    internal class ControllerTransferManagerStatic
    {
        /// <summary>
        /// Colors for the per-file progress segments, assigned in the static constructor.
        /// FillProgressBarPerFile cycles through them in order.
        /// </summary>
        private static string[] _colorArray;

        /// <summary>
        /// Created and wired in the static constructor but not started there. When its tick fires,
        /// it sets WindowsLoginCorrect to false and stops itself.
        /// </summary>
        public static DispatcherTimer HoldWindowsLogonTimer;

        /// <summary>
        /// Created on the first call of StartDeleteClipboardTimer and reused by every later call.
        /// </summary>
        private static DispatcherTimer _deleteClipboardTimer;

        private static Logger _logger;

        /// <summary>
        /// Five minutes after Start, clears the clipboard only if its text still equals
        /// CopiedPassword; any other clipboard content is left alone.
        /// </summary>
        public static void StartDeleteClipboardTimer()
        {
            if (_deleteClipboardTimer == null)
            {
                _deleteClipboardTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 5, 0) };
                _deleteClipboardTimer.Tick += (sender, e) =>
                {
                    try
                    {
                        // Clipboard access throws when the clipboard cannot be opened. That
                        // failure is caught and logged, and the tick still goes on to stop the
                        // timer.
                        if (Clipboard.GetText() == Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.CopiedPassword)
                        {
                            Clipboard.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to copy to clipboard!");
                    }

                    // Stopping inside the tick makes the timer fire once per Start instead of
                    // every five minutes.
                    _deleteClipboardTimer.Stop();
                };
            }

            _deleteClipboardTimer.Start();
        }

        //initialize
        static ControllerTransferManagerStatic()
        {
            ControllerTransferManagerStatic._colorArray = new string[] { "#2E5BBD", "#902EBD", "#2EBD90", "#53BDD5", "#84D0E1", "#BD2EA3", "#2EBD48", "#E19584", "#482EBD", "#D56B53", "#BD2E5B", "#5BBD2E", "#A3BD2E", "#BD902E", "#BD482E" };
            _logger = LogManager.GetCurrentClassLogger();

            // Every add, remove or reset on ListOfDownloads recounts the pending downloads. The
            // subscription is never removed.
            Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.ListOfDownloads.CollectionChanged += new NotifyCollectionChangedEventHandler(CheckUndownloadedTransfers);

            HoldWindowsLogonTimer = new DispatcherTimer();
            // 320 seconds, after which WindowsLoginCorrect falls back to false.
            HoldWindowsLogonTimer.Interval = TimeSpan.FromSeconds(320.0d);
            HoldWindowsLogonTimer.Tick += new EventHandler((sender, e) =>
            {
                Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.WindowsLoginCorrect = false;
                HoldWindowsLogonTimer.Stop();
            });
        }

        public static void ShowCredentialsDialog(WindowsCredentialsInput winCredInp)
        {
            // With SuppressUserCredentialsDialog set, the login is marked correct first. The
            // control is made visible in both branches below, and only the password plane depends
            // on WindowsLoginCorrect: it is visible when the flag is true and collapsed otherwise.
            if (PersistentDataModelUserSettings.Instance.SuppressUserCredentialsDialog)
            {
                Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.WindowsLoginCorrect = true;
            }

            if (Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.WindowsLoginCorrect)
            {
                winCredInp.Visibility = Visibility.Visible;
                winCredInp.passwordPlane.Visibility = Visibility.Visible;
            }
            else
            {
                winCredInp.Visibility = Visibility.Visible;
                winCredInp.passwordPlane.Visibility = Visibility.Collapsed;
            }
        }

        public static void ShowUploadProgressCancelDialog(UploadProgressCancelItem uploadProgCancelItem, TransferUploadInfoObj transferUploadInfoObj, UploadProgressItem uploadProgressItem)
        {
            // The cancel item is filled with the upload's data before it is opened; the parent
            // upload item's expander is opened as well.
            uploadProgCancelItem.PrepareUploadProgressCancelItem(transferUploadInfoObj);
            uploadProgCancelItem.OpenDialog();
            uploadProgressItem.Expander.IsExpanded = true;
        }

        /// <summary>
        /// Page 1 selects the upload view and any other number selects the download view. A
        /// negative page number additionally marks the manager as KeepInvisible.
        /// </summary>
        public static void ShowTransManager(int shownPageNo, bool forceStartup = false)
        {
            Microsoft.Office.Interop.Outlook.Explorer currentExplorer = null;

            try
            {
                // The method proceeds when it is forced, when automatic activation is not
                // suppressed, or when the manager is not kept invisible. Only suppression together
                // with KeepInvisible, without force, skips the whole body.
                if (forceStartup || !PersistentDataModelUserSettings.Instance.SuppressAutomaticDownloadManagerActivation || !Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.KeepInvisible)
                {
                    if (shownPageNo >= 0)
                    {
                        Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.KeepInvisible = false;
                    }
                    else
                    {
                        Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.KeepInvisible = true;
                    }

                    currentExplorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();

                    // Restricts the explorer form collection to mail folders, enables it and
                    // applies it to the active explorer, so the subpane host form can be retrieved
                    // by GetForm below.
                    AddinModule.CurrentInstance.adxOlFormsCollection_mailExplorer.ExplorerItemTypes = ADXOlExplorerItemTypes.olMail;
                    AddinModule.CurrentInstance.adxOlFormsCollection_mailExplorer.Enabled = true;
                    _logger.Trace("ApplyTo is about to be called.");
                    AddinModule.CurrentInstance.adxOlFormsCollection_mailExplorer.ApplyTo(currentExplorer);

                    ExplorerSubpaneHost host = AddinModule.CurrentInstance.adxOlFormsCollection_mailExplorer.GetForm(currentExplorer) as ExplorerSubpaneHost;
                    if (host == null)
                    {
                        // Without a host the method stops here, and LastTransferManagerView keeps
                        // its previous value.
                        return;
                    }

                    // Stored even when the page number is negative.
                    PersistentDataModelUserSettings.Instance.LastTransferManagerView = shownPageNo;

                    var viewModel = host.WPFSubpaneHostExplorer.DataContext as ViewModels.WPFSubpaneHostExplorerViewModel;
                    if (viewModel == null)
                    {
                        return;
                    }

                    // For example, 1 gives Upload, while 0 or -1 give Download.
                    viewModel.ShownTransferManagerType = shownPageNo == 1 ? ShownTransferManagerType.Upload : ShownTransferManagerType.Download;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to show trans manager!");
            }
            finally
            {
                if (currentExplorer != null)
                {
                    // Releases the explorer reference from ActiveExplorer in every case, including
                    // the early returns above.
                    Marshal.ReleaseComObject(currentExplorer);
                }
            }
        }

        public static void FillProgressBarPerFile(UploadProgressItem transProgItem)
        {
            // Adds one grid column and one ProgressBar per file, appended to whatever the grid
            // already holds. ActualWidth is 0 until the grid has been laid out, so every column
            // gets width 0 if this runs before layout.
            Style progressBarStyle = transProgItem.FindResource("ProgressBarStyleSingle") as Style;

            var viewModel = transProgItem.DataContext as TransferUploadInfoObj;

            int fileID = 0;
            int colorID = 0;

            // Example: TotalSize 200, a file of 50 and a grid 400 wide give a factor of 0.5,
            // percentSize 25 and a column width of 4 * 25 = 100.
            double factorSizeOnProgress = 100.0 / viewModel.TotalSize;

            //get total width
            double totalWidth = transProgItem.GridDynamicProgressBar.ActualWidth;

            foreach (var item in viewModel.FileList)
            {
                //calc size
                double percentSize = item.FileSize * factorSizeOnProgress;

                //create new column
                double tempWidth = (totalWidth / 100) * percentSize;

                var newColumn = new ColumnDefinition();
                newColumn.Width = new GridLength(tempWidth);
                transProgItem.GridDynamicProgressBar.ColumnDefinitions.Add(newColumn);

                //set opaque color for ProgressBar
                SolidColorBrush opaqueBrush = new SolidColorBrush();
                opaqueBrush.Opacity = 0.75;

                // The colors wrap around. After the fifteenth color, colorID 15 is reset to 0, so
                // the sixteenth file reuses the first color.
                if (colorID > _colorArray.Length - 1)
                {
                    colorID = 0;
                }

                opaqueBrush.Color = (Color)ColorConverter.ConvertFromString(_colorArray[colorID]);
                ++colorID;

                //new ProgressBar defined in a .cs
                ProgressBar pb = new ProgressBar();
                pb.Style = progressBarStyle;
                pb.Foreground = opaqueBrush;

                pb.Maximum = 100.0d;
                pb.Minimum = 0.0d;

                // fileID increases once per file, so bar n sits in column n, in the same order the
                // columns were added.
                Grid.SetColumn(pb, fileID++);

                Binding bindProgress = new Binding();
                //set this pb progress value to this description or fileID
                bindProgress.Path = new PropertyPath("CurrentProgress");
                //set this fileInfo fileID to this description or fileID
                bindProgress.Source = item;

                // This binding gets no Source of its own, so it resolves FileName against the
                // ProgressBar's DataContext, which is set to the same file item below.
                Binding bindTooltip = new Binding();
                //set this pb progress value to this description or fileID
                bindTooltip.Path = new PropertyPath("FileName");
                //set this fileInfo fileID to this description or fileID
                bindProgress.Source = item;

                //set tooltip of pb to filename
                pb.SetBinding(FrameworkElement.ToolTipProperty, bindTooltip);

                //set the value of the pb to the current progress
                pb.SetBinding(RangeBase.ValueProperty, bindProgress);

                // This DataContext is the source the tooltip binding resolves against.
                pb.DataContext = item;

                transProgItem.GridDynamicProgressBar.Children.Add(pb);
            }
        }

        /// <summary>
        /// Counts the downloads that are neither downloaded nor expired and passes the count on.
        /// The null defaults let the method serve as the CollectionChanged handler and also be
        /// called directly.
        /// </summary>
        public static void CheckUndownloadedTransfers(object sender = null, NotifyCollectionChangedEventArgs e = null)
        {
            _logger.Trace("Started to check undownloaded transfers ...");

            int unread = Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.ListOfDownloads
                .Where(x => x.DataDownloaded == false && x.DownloadExpired == false).ToList().Count;

            SetUnreadMessageCount(unread);

            _logger.Trace("Finished to check undownloaded transfers.");
        }

        private static void SetUnreadMessageCount(int count)
        {
        }

        internal static void StartDownloadByEntryId(string entryId, WPFSubpaneHostExplorer wpfSubpaneHost, Models.TrasnferManager.DynamicDataModelTransferManagerList dynModTransList = null)
        {
            try
            {
                _logger.Debug("Start Download by entry id " + entryId);

                if (dynModTransList == null)
                {
                    // A null list falls back to the shared instance. The search below always walks
                    // the items of wpfSubpaneHost's download view, whichever list is used here.
                    dynModTransList = Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance;
                }

                if (dynModTransList.ListOfDownloads.FirstOrDefault(x => x.ReceivedMessageEntryID.Equals(entryId)) == null)
                {
                    // When no download matches the entry ID yet, the ID is first handed to
                    // CheckIncomingMailForCryptshareDownload before the view is searched.
                    ControllerDownloadManagerStatic.CheckIncomingMailForCryptshareDownload(entryId);
                }

                ViewDownloadManager viewDownloadManager = wpfSubpaneHost.DownloadManager;

                ItemsControl downloadsItemsControl = viewDownloadManager.ItemsControlDownload;

                for (int i = 0; i < downloadsItemsControl.Items.Count; i++)
                {
                    UIElement itemsControlUi = (UIElement)downloadsItemsControl.ItemContainerGenerator.ContainerFromIndex(i);
                    var downloadProgressItem = UIHelper.FindChild<Custom.TransferManager.Download.DownloadProgressItem>(itemsControlUi);

                    if (downloadProgressItem != null)
                    {
                        var viewModel = downloadProgressItem.DataContext as DownloadProgressItemViewModel;
                        if (viewModel != null && viewModel.TransferDownloadInfoObj.ReceivedMessageEntryID.Equals(entryId))
                        {
                            downloadProgressItem.borderHighlight.Visibility = Visibility.Visible;
                            // The offset assumes every item has this item's height. Example: index
                            // 3 with ActualHeight 80 scrolls to 240.
                            viewDownloadManager.ScrollViewer.ScrollToVerticalOffset(i * downloadProgressItem.ActualHeight);
                            downloadProgressItem.Expander.IsExpanded = true;
                            // Only the first matching item is highlighted, expanded and started,
                            // because the loop breaks right after.
                            downloadProgressItem.TriggerDownloadFromExternal(null, null);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Failed to start download by entry id!");
            }
        }

        /// <summary>
        /// This methods opens/expands an UploadProgressItem of the UploadManager (WPFSubpaneHostExplorer) by its tracking ID.
        /// </summary>
        /// <param name="trackingId"></param>
        /// <param name="wpfSubpaneHostExplorer"></param>
        internal static void OpenUploadProgressItemByTransferId(string trackingId, WPFSubpaneHostExplorer wpfSubpaneHostExplorer)
        {
            _logger.Info($"Opening UploadProgressItem by tracking ID '{trackingId}'...");
            try
            {
                // An exception from these checks or from the search below ends in the warning log
                // at the end of the method and is not rethrown.
                Utils.Args.AsRequiredAndNotEmpty(trackingId, nameof(trackingId));
                Utils.Args.AsRequired<WPFSubpaneHostExplorer>(wpfSubpaneHostExplorer, nameof(wpfSubpaneHostExplorer));

                // Returns early when no upload in the model has this tracking ID, so the view is
                // searched only for known uploads.
                if (Models.TrasnferManager.DynamicDataModelTransferManagerList.Instance.ListOfUploads.FirstOrDefault(x => x.TrackingId.Equals(trackingId)) == null)
                {
                    _logger.Warn($"Could not find a TransferDownloadInfoObj with the tracking id '{trackingId}'. Process will be aborted.");
                    return;
                }

                var viewUploadManager = wpfSubpaneHostExplorer.UploadManager;
                var uploadItemsControl = viewUploadManager.ItemsControlDownload;

                for (int i = 0; i < uploadItemsControl.Items.Count; i++)
                {
                    UIElement itemsControlUi = (UIElement)uploadItemsControl.ItemContainerGenerator.ContainerFromIndex(i);
                    // ContainerFromIndex returns null for items whose container has not been
                    // generated, for example while the list is virtualized or not yet rendered.
                    // Such items are skipped.
                    if (itemsControlUi == null)
                    {
                        _logger.Debug("uiElement is null. Continue loop.");
                        continue;
                    }

                    var uploadProgressItem = UIHelper.FindChild<UploadProgressItem>(itemsControlUi);
                    if (uploadProgressItem == null)
                    {
                        _logger.Debug("uploadProgressItem is null. Continue loop.");
                        continue;
                    }


                    var viewModel = uploadProgressItem?.DataContext as UploadProgressItemViewModel;
                    if (viewModel != null && viewModel.TransferUploadInfoObj.TrackingId.Equals(trackingId))
                    {
                        _logger.Info($"UploadProgressItem was found and will be expanded.");
                        uploadProgressItem.borderHighlight.Visibility = Visibility.Visible;
                        // Scrolls and expands the item just as StartDownloadByEntryId does, but it
                        // does not start any transfer.
                        viewUploadManager.ScrollViewer.ScrollToVerticalOffset(i * uploadProgressItem.ActualHeight);
                        uploadProgressItem.Expander.IsExpanded = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "UploadProgressItem could not be expanded.");
            }
        }
    }
}
