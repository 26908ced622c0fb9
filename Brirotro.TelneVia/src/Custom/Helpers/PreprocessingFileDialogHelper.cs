/*
 * Handles a transfer whose uploaded files were partly or fully removed during preprocessing. A
 * dialog offers to continue or cancel. Continuing imports the saved sender notification into the
 * sender's Sent Items, sends each saved recipient notification through the Outbox and then deletes
 * the pending mail folder. Cancelling deletes that folder and revokes the transfer on the server.
 * Both paths update transferUploadInfoObj.ErrorState. The pending folder is expected to contain
 * "sent-items/sender-notification.msg" and a "recipient-notifications" directory of .msg files.
 */
using System;
using System.IO;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Windows;
using Redemption;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal static class PreprocessingFileDialogHelper
  {
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();

    internal static void ShowPreprocessingRemovedFilesDialog(
      TransferUploadInfoObj transferUploadInfoObj,
      Cryptshare.API.Client client)
    {
      // The resumed flag is derived from ErrorStatus.State, while the callbacks read and set the
      // separate ErrorState property.
      WindowPreProcessingResult preProcessingResult = new WindowPreProcessingResult(transferUploadInfoObj, transferUploadInfoObj.ErrorStatus.ErroredFiles, transferUploadInfoObj.ErrorStatus.AllFilesRemoved, transferUploadInfoObj.ErrorStatus.State == UploadErrorState.Resumed, () => PreprocessingFileDialogHelper.CancelDeferredTransferMails(transferUploadInfoObj, client), null, () => PreprocessingFileDialogHelper.ProcessDeferredTransferMails(transferUploadInfoObj));
      preProcessingResult.ShowDialog();
    }

    private static void ProcessDeferredTransferMails(TransferUploadInfoObj transferUploadInfoObj)
    {
      PreprocessingFileDialogHelper.log.Info("Processing deferred transfer mails...");
      try
      {
        // The sender copy is imported first so that SentMessageEntryID is set before any recipient
        // mail is sent. If sending fails, the catch below uses that ID to remove the imported
        // copy.
        PreprocessingFileDialogHelper.ImportSenderNotification(transferUploadInfoObj);
        PreprocessingFileDialogHelper.SendDeferredTransferMails(transferUploadInfoObj);
        // Set only after both steps succeed; any failure instead marks the transfer Canceled.
        transferUploadInfoObj.ErrorState = UploadErrorState.Resumed;
      }
      catch (Exception ex)
      {
        transferUploadInfoObj.ErrorState = UploadErrorState.Canceled;
        RedemptionHelper.DeleteMailItem(transferUploadInfoObj.SentMessageEntryID);
        ControllerExceptionsStatic.ProcessException(ex, "Failed to process notification emails for resumed transfer. The transfer has been cancelled.");
      }
      finally
      {
        // The pending files are deleted whether sending succeeded or failed, so a failed resume
        // cannot be retried from them.
        PreprocessingFileDialogHelper.DeleteTemporaryMailFiles(transferUploadInfoObj);
      }
    }

    private static void SendDeferredTransferMails(TransferUploadInfoObj transferUploadInfoObj)
    {
      PreprocessingFileDialogHelper.log.Debug("Sending deferred transfer emails...");
      RDOMail rdoMail = null;
      RDOFolder folder = null;
      Microsoft.Office.Interop.Outlook.NameSpace nameSpace = null;
      try
      {
        folder = RedemptionHelper.GetRDOSession().GetDefaultFolder(rdoDefaultFolders.olFolderOutbox);
        DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(transferUploadInfoObj.PendingEmailLocation, "recipient-notifications"));
        // This checks all files, but the loop below sends only *.msg files, so a folder holding
        // only other files sends nothing and does not throw.
        if (directoryInfo.GetFiles().Length == 0)
          throw new FileNotFoundException("No notification messages to be sent were found.");
        // Each file is imported into a new Outbox item and sent in turn; a failure partway leaves
        // the earlier mails already sent.
        foreach (FileInfo file in directoryInfo.GetFiles("*.msg"))
        {
          PreprocessingFileDialogHelper.log.Trace("Preparing to send out " + file.Name + "...");
          rdoMail = folder.Items.Add("IPM.Note");
          rdoMail.Import(file.FullName);
          rdoMail.Send();
          // The item is released and nulled in each pass so that the finally block releases only
          // an item left over from a failed pass.
          System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoMail);
          rdoMail = null;
        }
        nameSpace = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
        // Triggers a send/receive so the Outbox items go out without waiting for the next
        // scheduled sync.
        nameSpace.SendAndReceive(false);
      }
      catch (Exception ex)
      {
        PreprocessingFileDialogHelper.log.Error(ex, "Failed to send the deferred transfer emails.");
        throw;
      }
      finally
      {
        if (nameSpace != null)
          System.Runtime.InteropServices.Marshal.ReleaseComObject(nameSpace);
        if (folder != null)
          System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
        if (rdoMail != null)
          System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoMail);
      }
    }

    private static void ImportSenderNotification(TransferUploadInfoObj transferUploadInfoObj)
    {
      PreprocessingFileDialogHelper.log.Debug("Importing sender notification into the sender's sent items...");
      RDOMail rdoMail = null;
      RDOFolder folder = null;
      try
      {
        // A missing file aborts before any folder or item is created.
        string path = Path.Combine(transferUploadInfoObj.PendingEmailLocation, "sent-items", "sender-notification.msg");
        if (!File.Exists(path))
          throw new FileNotFoundException("No sender notification was found.");
        folder = RedemptionHelper.GetDefaultFolderFromSmtpAddress(transferUploadInfoObj.SenderSmtpAddress, rdoDefaultFolders.olFolderSentMail);
        rdoMail = folder.Items.Add("IPM.Note");
        rdoMail.Import(path);
        rdoMail.Save();
        // The EntryID is recorded for the rollback in ProcessDeferredTransferMails.
        transferUploadInfoObj.SentMessageEntryID = rdoMail.EntryID;
      }
      catch (Exception ex)
      {
        // Removes the half-imported item before rethrowing.
        if (rdoMail != null)
          RedemptionHelper.DeleteMailItem(rdoMail.EntryID);
        PreprocessingFileDialogHelper.log.Error(ex, "Failed to import the sender notification.");
        throw;
      }
      finally
      {
        if (folder != null)
          System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
        if (rdoMail != null)
          System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoMail);
      }
    }

    private static void CancelDeferredTransferMails(
      TransferUploadInfoObj transferUploadInfoObj,
      Cryptshare.API.Client client)
    {
      // The cancel callback acts only while the transfer is waiting for user input, so a call
      // after it was resumed or cancelled does nothing.
      if (transferUploadInfoObj.ErrorState != UploadErrorState.PendingUserInput)
        return;
      transferUploadInfoObj.ErrorState = UploadErrorState.Canceled;
      try
      {
        PreprocessingFileDialogHelper.DeleteTemporaryMailFiles(transferUploadInfoObj);
      }
      catch (Exception ex)
      {
        PreprocessingFileDialogHelper.log.Warn(ex, "Failed to delete the pending transfer's temporary mail files.");
      }
      // Each cleanup step has its own try, so a failed file deletion still lets the revoke be
      // attempted, and neither failure reaches the caller.
      try
      {
        client.RevokeTransfer(transferUploadInfoObj.TrackingId, false, false);
      }
      catch (Exception ex)
      {
        PreprocessingFileDialogHelper.log.Warn(ex, "Failed to revoke pending transfer - transfer files may still reside on the server.");
      }
    }

    private static void DeleteTemporaryMailFiles(TransferUploadInfoObj transferUploadInfoObj)
    {
      if (!Directory.Exists(transferUploadInfoObj.PendingEmailLocation))
        return;
      // The recursive delete removes both notification subfolders along with their files.
      Directory.Delete(transferUploadInfoObj.PendingEmailLocation, true);
    }
  }
}
