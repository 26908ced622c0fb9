/*
 * Builds the encrypted copy of an outgoing mail through Redemption. The original is copied into a
 * new note in the target folder, and the delegation fields are rewritten from the delegation type
 * and the configured accounts. The recipients are then replaced with the transfer's To and Cc
 * lists, the classification prefix and suffix are wrapped around the subject, and the item is
 * marked sent. SetDelegationFields works with the two private helpers, which turn an SMTP address
 * into a display name or a "name <address>" string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using NLog;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Utils;
using Redemption;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal class ConfidentialMessageHelper
  {
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The match is exact apart from case: the whole name must equal one entry of the configured
    /// list.
    /// </summary>
    internal static bool IsConfidentialMessage(string fileName)
    {
      return ConstantsModel.CONFIDENTIAL_MESSAGE_NAMING.Contains(fileName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Releases targetFolder and originalMail in its finally block, so callers must not use those
    /// two COM objects after this returns or throws. The new mail is returned unreleased and
    /// belongs to the caller.
    /// </summary>
    internal static RDOMail CreateConfidentialMessage(
      RDOFolder targetFolder,
      RDOMail originalMail,
      DelegationType type,
      TransferUploadInfoObj transferUploadInfoObj,
      TransferSettingsObj transferSettingsObj,
      Collection<AttachmentObj> attachments,
      ObservableCollection<AccountSettingsObj> userAccounts)
    {
      _logger.Info("Creating confidetial message...");
      _logger.Debug($"The type of the delegation is '{type}'.");
      RDOMail rdoMail = null;
      RDOItems rdoItems = null;
      try
      {
        // All inputs are checked before any item is created, so a bad argument leaves nothing
        // behind in the folder. userAccounts is not checked here.
        Args.AsRequired<RDOFolder>(targetFolder, nameof (targetFolder));
        Args.AsRequired<RDOMail>(originalMail, nameof (originalMail));
        Args.AsRequired<DelegationType>(type, nameof (type));
        Args.AsRequired<TransferUploadInfoObj>(transferUploadInfoObj, nameof (transferUploadInfoObj));
        Args.AsRequired<TransferSettingsObj>(transferSettingsObj, nameof (transferSettingsObj));
        Args.AsRequired<Collection<AttachmentObj>>(attachments, nameof (attachments));
        rdoItems = targetFolder.Items;
        rdoMail = rdoItems.Add("IPM.Note");
        // The first Save stores the copied content before the sender and recipient fields are
        // overwritten.
        originalMail.CopyTo(rdoMail);
        rdoMail.Save();
        _logger.Info($"The following delegation type was set for the confidential message: {type}");
        ConfidentialMessageHelper.SetDelegationFields(rdoMail, type, transferUploadInfoObj, userAccounts);
        // Clearing drops the recipients copied from the original, so the result carries only the
        // transfer's To and Cc lists.
        rdoMail.Recipients.Clear();
        foreach (string recipient in transferUploadInfoObj.RecipientsTO)
        {
          // Each add has its own try, so one address that fails is logged and skipped while the
          // others are still added.
          try
          {
            rdoMail.Recipients.Add(recipient).Type = (int) rdoMailRecipientType.olTo;
          }
          catch (Exception ex)
          {
            ConfidentialMessageHelper._logger.Warn(ex, "Something went wrong while trying to add the following recipient to the encrypted message: " + recipient);
          }
        }
        foreach (string recipient in transferUploadInfoObj.RecipientsCC)
        {
          try
          {
            rdoMail.Recipients.Add(recipient).Type = (int) rdoMailRecipientType.olCC;
          }
          catch (Exception ex)
          {
            ConfidentialMessageHelper._logger.Warn(ex, "Something went wrong while trying to add the following recipient to the encrypted message: " + recipient);
          }
        }
        // A missing classification or an empty prefix or suffix adds nothing. Example: prefix "[C]
        // " and subject "Report" with no suffix give "[C] Report".
        rdoMail.Subject = (string.IsNullOrEmpty(transferSettingsObj.TransferClassification?.SubjectPrefix) ? "" : transferSettingsObj.TransferClassification.SubjectPrefix) + rdoMail.Subject + (string.IsNullOrEmpty(transferSettingsObj.TransferClassification?.SubjectSuffix) ? "" : transferSettingsObj.TransferClassification.SubjectSuffix);
        // The flag is set and then saved a second time so that it is stored on the item.
        rdoMail.Sent = true;
        rdoMail.Save();
      }
      catch (System.Exception ex)
      {
        ConfidentialMessageHelper._logger.Warn(ex, "Something went wrong while trying to create the encrypted message. Send process will be aborted.");
        // The partly built item is deleted before rethrowing, so a failure leaves no orphan in the
        // target folder.
        rdoMail?.Delete();
        throw;
      }
      finally
      {
        if (rdoItems != null)
          Marshal.ReleaseComObject(rdoItems);
        if (originalMail != null)
          Marshal.ReleaseComObject(originalMail);
        if (targetFolder != null)
          Marshal.ReleaseComObject(targetFolder);
      }
      // Reached only when no exception was thrown, in which case rdoMail was already assigned by
      // Items.Add.
      if (rdoMail == null)
        throw new ArgumentNullException("The rdoMail is null. The confidential message could not be created. The send process will be aborted.");
      return rdoMail;
    }

    internal static void SetDelegationFields(
      RDOMail rdoMail,
      DelegationType type,
      TransferUploadInfoObj transferUploadInfoObj,
      ObservableCollection<AccountSettingsObj> userAccounts)
    {
      ConfidentialMessageHelper._logger.Info("Setting delegation fields for RDOMail...");
      ConfidentialMessageHelper._logger.Debug($"Delegation type is '{type}'.");
      // The sender address is always blanked. The on-behalf fields are kept only for
      // SendOnBehalfOf, the one type that fills them again below.
      rdoMail.SenderEmailAddress = string.Empty;
      if (type != DelegationType.SendOnBehalfOf)
      {
        rdoMail.SentOnBehalfOfName = string.Empty;
        rdoMail.SentOnBehalfOfEmailAddress = string.Empty;
      }
      switch (type)
      {
        case DelegationType.None:
          // An existing SenderName is kept only if it is a valid SMTP address. Because an unknown
          // account falls back to the address itself, an unmatched address A becomes "A <A>".
          if (string.IsNullOrEmpty(rdoMail.SenderName) || !StringHelper.IsValidSmtpAddress(rdoMail.SenderName))
          {
            string senderName = ConfidentialMessageHelper.GetSenderNameOutOfSettings(transferUploadInfoObj.SenderSmtpAddress, userAccounts);
            rdoMail.SenderName = ConfidentialMessageHelper.ConcatenateEmailAddress(senderName, transferUploadInfoObj.SenderSmtpAddress);
          }
          ConfidentialMessageHelper._logger.Debug("Setting SenderName of message to '" + rdoMail.SenderName + "'");
          break;
        case DelegationType.SendAs:
          // For SendAs the sender is built from the on-behalf address rather than the sender's own
          // address.
          if (string.IsNullOrEmpty(rdoMail.SenderName) || !StringHelper.IsValidSmtpAddress(rdoMail.SenderName))
          {
            string senderName = ConfidentialMessageHelper.GetSenderNameOutOfSettings(transferUploadInfoObj.SentOnBehalfSmtpAddress, userAccounts);
            rdoMail.SenderName = ConfidentialMessageHelper.ConcatenateEmailAddress(senderName, transferUploadInfoObj.SentOnBehalfSmtpAddress);
          }
          ConfidentialMessageHelper._logger.Debug("Setting SenderName of message to '" + rdoMail.SenderName + "'");
          break;
        case DelegationType.SendOnBehalfOf:
          if (string.IsNullOrEmpty(rdoMail.SenderName) || !StringHelper.IsValidSmtpAddress(rdoMail.SenderName))
          {
            // Here SenderName gets only the display name, with no address in angle brackets.
            rdoMail.SenderName = ConfidentialMessageHelper.GetSenderNameOutOfSettings(transferUploadInfoObj.SenderSmtpAddress, userAccounts);
          }
          if (string.IsNullOrEmpty(rdoMail.SentOnBehalfOfName))
          {
            rdoMail.SentOnBehalfOfName = ConfidentialMessageHelper.GetSenderNameOutOfSettings(transferUploadInfoObj.SentOnBehalfSmtpAddress, userAccounts);
          }
          if (string.IsNullOrEmpty(rdoMail.SentOnBehalfOfEmailAddress) || !StringHelper.IsValidSmtpAddress(rdoMail.SentOnBehalfOfEmailAddress))
            rdoMail.SentOnBehalfOfEmailAddress = transferUploadInfoObj.SentOnBehalfSmtpAddress;
          ConfidentialMessageHelper._logger.Debug("Setting SenderName of message to '" + rdoMail.SenderName + "'");
          ConfidentialMessageHelper._logger.Debug("Setting SentOnBehalfOfName of message to '" + rdoMail.SentOnBehalfOfName + "'");
          ConfidentialMessageHelper._logger.Debug("Setting SentOnBehalfOfEmailAddress of message to '" + rdoMail.SentOnBehalfOfEmailAddress + "'");
          break;
        default:
          throw new ArgumentOutOfRangeException("DelegationType", type, "Failed to map the delegation type!");
      }
    }

    /// <summary>
    /// Takes the FullName of the first account whose EMailAddress matches ignoring case. If no
    /// account matches, or its FullName is null, the address itself is returned.
    /// </summary>
    private static string GetSenderNameOutOfSettings(
      string emailAddress,
      IEnumerable<AccountSettingsObj> userAccounts)
    {
      return userAccounts.FirstOrDefault<AccountSettingsObj>(x => x.EMailAddress.Equals(emailAddress, StringComparison.OrdinalIgnoreCase))?.FullName ?? emailAddress;
    }

    private static string ConcatenateEmailAddress(string name, string smtpAddress)
    {
      // An empty name yields the bare address, not " <address>".
      if (string.IsNullOrEmpty(name))
        return smtpAddress;
      return name + " <" + smtpAddress + ">";
    }
  }
}
