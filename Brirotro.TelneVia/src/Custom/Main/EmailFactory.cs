/*
 * Turns a saved compose mail into one notification mail per recipient for a finished upload, then
 * records a single sent-item copy and removes the original. StartEmailNotificationSending runs
 * under a process-wide lock. It loads the original Outlook mail, strips embedded attachments and
 * may replace the subject when encryption is on, then calls GenerateEmailsFromOriginal for each
 * To, CC and BCC address and stops at the first failure. On success SaveMailToSentFolder builds
 * the sent item: GetTargetSentFolder picks the folders, AddRecipientsToMailItem copies the
 * recipients, and PopulateSentItemToFolders stores the copies. Afterwards the original is deleted
 * and a send/receive may run. On failure the original goes back to Drafts and the transfer is
 * marked canceled.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using NLog;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.EmailTemplates.TransferRevocation;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Utils;
using Redemption;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Tomers.WPF.Localization;
using DelegationType = Brirotro.TelneVia.Custom.Helpers.DelegationType;
using Exception = System.Exception;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Brirotro.TelneVia.Custom.Main
{
    internal static class EmailFactory
    {
		private static Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// The placeholder is replaced at send time with the host major version plus ".0", so a
		/// HostMajorVersion of 16 reads the key under Office\16.0.
		/// </summary>
		private static readonly string RegistryKeyForSendImmediately = @"Software\Microsoft\Office\HOST_MAJOR_VERSION\Outlook\Options\Mail";
		private const string HOST_MAJOR_VERSION_PLACEHOLDER = "HOST_MAJOR_VERSION";
		/// <summary>
		/// Shared by every caller so that only one notification run at a time touches the original
		/// mail, the Outbox and the transfer history.
		/// </summary>
		private static readonly object s_startNotificationLockObj = new object();
		/// <summary>
		/// Created lazily on the first successful send and then reused by every later call.
		/// </summary>
		private static IRegistryService _registryService;

		/// <summary>
		/// Returns true when the run completes and false when any exception, including the
		/// MailboxException thrown here on purpose, is handed to ProcessException. The finally
		/// block runs on both paths and drops the upload client registered under
		/// DraftMessageEntryID.
		/// </summary>
		public static bool StartEmailNotificationSending(RecipientsTypeObj recipients, IDictionary<string, IDictionary<string, string>> urlMappings, DynamicDataModelTransferDialog dynModTransDia, TransferUploadInfoObj transUploadInfoObj, TransferSettingsObj transSettingsObj, AccountSettingsObj accSettingsObj, string mailItemId, ObservableCollection<AttachmentObj> attachments)
        {
            lock (s_startNotificationLockObj)
            {
                MailItem originalMailItem = null;
                RDOMail originalRdoMail = null;
                try
                {
                    _logger.Trace("Start to start email notification sending...");

                    originalMailItem = EmailDataHelper.GetMailItemById(mailItemId);
                    _logger.Trace("Get original mail by entry ID {0}", mailItemId);
                    // Captured before any subject encryption, so the sent item built later keeps
                    // the real subject even when the notification subject is replaced.
                    var originalSubject = originalMailItem?.Subject ?? "";

                    if (originalMailItem != null)
                    {
                        _logger.Trace("Original mail was found.");

                        // Saving through the Outlook object model first persists pending edits, so
                        // the Redemption wrapper created next reads the current content.
                        originalMailItem.Save();
                        originalRdoMail = RedemptionHelper.GetRDOmailFromOutlookMail(originalMailItem);
                        try
						{
                            // Needed for embedded images
                            originalRdoMail.Save();
						}
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Failed to save the RDOMail.");
                        }

						// The Outlook wrapper is released and nulled here so the finally block
						// does not release it a second time; all later work goes through
						// originalRdoMail.
						if (originalMailItem != null)
						{
							Marshal.ReleaseComObject(originalMailItem);
							originalMailItem = null;
						}
					}
					else
                    {
                        _logger.Warn("Original mail id could not be found. Send process won't be successful. Entry id: {0}", mailItemId);
                        // Thrown inside the try, so the outer catch reports it and the method
                        // returns false; the finally block still runs.
                        throw new MailboxException(string.Format(LanguageDictionary.Current.Translate<string>("ExceptionDescriptionMailNotFound", "Text"), mailItemId));
                    }

                    // Add "forbidden" check if error occurred for a file
                    var finalAttList = new ObservableCollection<AttachmentObj>(dynModTransDia.Attachments.Where(attachment => !transUploadInfoObj.ErrorStatus.ErroredFiles.Select(erroredFile => erroredFile.FileName).Contains(attachment.FileName)));

                    // finalAttList, built just above, keeps only attachments whose FileName
                    // matches no errored file name, so a file whose upload failed is left out of
                    // the templates and the sent item. embAttResultList stays null unless
                    // encryption is on and the original has attachments; SaveMailToSentFolder
                    // treats null and empty alike.
                    List<EmbeddedAttachmentInfo> embAttResultList = null;

					// With encryption on, the body goes into the encrypted PDF. The attachments
					// are first copied to disk so the sent item can get them back, and are then
					// cleared from the original before any notification is cloned from it.
					if (transSettingsObj.EncryptMessage)
					{
						_logger.Trace("Encrypted message is active.");

						// Move embedded attachments
						if (originalRdoMail.Attachments.Count > 0)
						{
                            embAttResultList = new List<EmbeddedAttachmentInfo>();
							// A fresh GUID gives every run its own temp folder, so same-named
							// files from different runs do not overwrite each other.
							var guid = Guid.NewGuid();
							var tempAttPath = $"{ApplicationPathController.GetAppDataLocalTempPathForEmbeddedAttachments()}{guid}";
							if (!Directory.Exists(tempAttPath))
							{
								Directory.CreateDirectory(tempAttPath);
							}

							// Each file is saved under its attachment FileName and paired with its
							// ContentID, so SaveMailToSentFolder can re-add it and keep cid
							// references in the HTML body pointing at the right image.
							foreach (RDOAttachment att in originalRdoMail.Attachments)
							{
								att.SaveAsFile(tempAttPath + @"\" + att.FileName);
								embAttResultList.Add(new EmbeddedAttachmentInfo(tempAttPath + @"\" + att.FileName, att.ContentID));
							}

						}

                        if (transSettingsObj.EncryptSubject)
                        {
							_logger.Trace("Encrypted subject is active.");
							try
							{
								// The translated subject is keyed by RecipientLang. Any exception
								// from the lookup, such as a missing language, drops to the fixed
								// English fallback, and in that case EncryptedSubject is left
								// untouched.
								string sub = ConstantsModel.TRANSLATION_ENCRYPTED_SUBJECT[transSettingsObj.RecipientLang];
								originalRdoMail.Subject = sub;
								// An empty translation is stored as null rather than as an empty
								// string.
								transUploadInfoObj.EncryptedSubject = string.IsNullOrEmpty(sub) ? null : sub;
							}
							catch (Exception)
							{
                                // If fallback is not yet existent it will be set
								originalRdoMail.Subject = "Confidential Message.";
								_logger.Trace("Failed to add encrypted subject! Using fallback: {0}", originalRdoMail.Subject);
							}
						}

                        // Always remove embedded attachments because they will be inside
                        // the pdf ecrypted body mail
						originalRdoMail.Attachments.Clear();
                    }

					_logger.Trace("Host application (Outlook) was found.");

                    if (originalRdoMail != null)
                    {
                        // Rich text is switched to HTML before the body is read, so a mail that
                        // started as rich text is read through HTMLBody and the RTF branch below
                        // is not reached for it.
                        if (originalRdoMail.BodyFormat == (int)rdoBodyFormat.olFormatRichText)
                        {
                            originalRdoMail.BodyFormat = (int)rdoBodyFormat.olFormatHTML;
                        }

                        // Stays empty for any body format other than plain, HTML or rich text.
                        var text = "";
                        if (originalRdoMail.BodyFormat == (int)rdoBodyFormat.olFormatPlain)
                        {
                            text = originalRdoMail.Body;
                        }
                        else if (originalRdoMail.BodyFormat == (int)rdoBodyFormat.olFormatHTML)
                        {
                            text = originalRdoMail.HTMLBody;
                        }
                        else if (originalRdoMail.BodyFormat == (int)rdoBodyFormat.olFormatRichText)
                        {
							text = originalRdoMail.RTFBody;
                        }

						// The result maps groups of recipient addresses to a body template.
						// GenerateRecipientTemplate picks one per address. A null result skips all
						// three recipient loops and leaves hasError false, so the run goes on to
						// the success path.
						IDictionary<ICollection<string>, string> templates = TemplateFactoryServer.PrepareEmailTemplateNotification(recipients, finalAttList, accSettingsObj, transSettingsObj, transUploadInfoObj, originalRdoMail.Subject, text, originalRdoMail.BodyFormat, dynModTransDia.QuickConnectionUserStates);

                        bool hasError = false;

                        if (templates != null)
                        {
                            // GenerateEmailsFromOriginal returns true on failure. The first
                            // failing To address stops this loop, and the CC and BCC loops below
                            // are skipped through hasError.
                            foreach (var recipient in recipients.RecipientsTO.ToArray())
                            {
                                if (GenerateEmailsFromOriginal(originalRdoMail, recipient, TemplateFactoryServer.GenerateRecipientTemplate(recipient, urlMappings, templates, originalRdoMail.BodyFormat, transUploadInfoObj), transSettingsObj, (int)rdoMailRecipientType.olTo, urlMappings, transUploadInfoObj))
                                {
                                    hasError = true;
                                    break;
                                }
                            }

                            if (!hasError)
                            {
                                // Runs only when every To notification succeeded; CC copies are
                                // sent with the CC recipient type.
                                foreach (var recipient in recipients.RecipientsCC.ToArray())
                                {
                                    if (GenerateEmailsFromOriginal(originalRdoMail, recipient, TemplateFactoryServer.GenerateRecipientTemplate(recipient, urlMappings, templates, originalRdoMail.BodyFormat, transUploadInfoObj), transSettingsObj, (int)rdoMailRecipientType.olCC, urlMappings, transUploadInfoObj))
                                    {
                                        hasError = true;
                                        break;
                                    }
                                }
                            }

                            if (!hasError)
                            {
                                // Runs only when every To and CC notification succeeded; BCC
                                // copies are sent with the BCC recipient type.
                                foreach (var recipient in recipients.RecipientsBCC.ToArray())
                                {
                                    if (GenerateEmailsFromOriginal(originalRdoMail, recipient, TemplateFactoryServer.GenerateRecipientTemplate(recipient, urlMappings, templates, originalRdoMail.BodyFormat, transUploadInfoObj), transSettingsObj, (int)rdoMailRecipientType.olBCC, urlMappings, transUploadInfoObj))
                                    {
                                        hasError = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Success path order: record the sent item, persist history, remove the
                        // temp folder keyed by the original's EntryID, then delete the original.
                        // Both reads of EntryID happen before the delete.
                        if (!hasError)
                        {
                            // May store null, because SaveMailToSentFolder reports its own
                            // exceptions and returns null instead of throwing.
                            transUploadInfoObj.SentMessageEntryID = SaveMailToSentFolder(originalRdoMail, recipients, transSettingsObj.DateRetentionPeriod, finalAttList, transSettingsObj.RecipientLang, transSettingsObj, accSettingsObj, transUploadInfoObj, embAttResultList, originalSubject);

                            ControllerSystemIOStatic.SaveTransferHistory();

                            ControllerSystemIOStatic.DeleteTempFolder(originalRdoMail.EntryID);

                            RedemptionHelper.DeleteMailItem(originalRdoMail.EntryID);

                            // Reads the Outlook "Send Mail Immediately" DWORD from the current
                            // user hive. A missing value or any registry error counts as 1, so
                            // only an explicit value other than 1 skips the send/receive.
                            int sendImmediately = 0;
                            string tmpRegKeyForSendImmediately = null;
                            try
                            {
                                tmpRegKeyForSendImmediately = RegistryKeyForSendImmediately.Replace(HOST_MAJOR_VERSION_PLACEHOLDER, string.Format("{0}.0", AddinModule.CurrentInstance.HostMajorVersion));
                                _registryService = _registryService ?? new RegistryService();
                                if (!_registryService.GetRegistryValue(RegistryHive.CurrentUser, tmpRegKeyForSendImmediately, "Send Mail Immediately", RegistryValueKind.DWord, out sendImmediately))
                                {
                                    sendImmediately = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn(ex, $"Registry key ({tmpRegKeyForSendImmediately}) could not be obtained. Result value will be set to 1.");
                                sendImmediately = 1;
                            }

                            if (sendImmediately == 1)
                            {
                                try
                                {
                                    NameSpace outlookNewNamespace = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                                    // Starts a send/receive without a progress dialog. A failure
                                    // here makes the whole call return false even though the
                                    // notifications are already queued and the original has been
                                    // deleted.
                                    outlookNewNamespace.SendAndReceive(false);

									if (outlookNewNamespace != null)
										Marshal.ReleaseComObject(outlookNewNamespace);
								}
                                catch (Exception ex)
                                {
                                    _logger.Warn(ex, "Failed to send or receive!");
                                    throw new MailboxException(LanguageDictionary.Current.Translate<string>("ExceptionDescriptionSendAndReceive", "Text"), ex);
                                }
                            }
                        }
                        else
                        {
                            // -------------------------------------------------------
                            // Copy mail with attachments to draft folder
                            // -------------------------------------------------------
                            _logger.Trace("Copy mail to draft.");
                            // Failure path: the original is copied into the sender's Drafts folder
                            // so the user keeps the message, and only then is the original
                            // deleted.
                            RDOMail copiedDraftMail = RedemptionHelper.CopyRdoMailItem(originalRdoMail, RedemptionHelper.GetDefaultFolderFromSmtpAddress(transUploadInfoObj.SenderSmtpAddress, rdoDefaultFolders.olFolderDrafts));
                            copiedDraftMail.Save();

                            RedemptionHelper.DeleteMailItem(originalRdoMail.EntryID);

                            _logger.Trace("Set transfer upload object to canceled.");
                            // These flags mark the transfer as canceled in the history, which is
                            // saved right after.
                            transUploadInfoObj.Canceled = true;
                            transUploadInfoObj.InProgress = false;
                            transUploadInfoObj.CurrentProgress = 0;
                            transUploadInfoObj.SuccessSent = false;

                            ControllerSystemIOStatic.SaveTransferHistory();

                            // -------------------------------------------------------
                            // Add UserProperties because they will also be stored
                            // when braking attachment refs in draft email
                            // -------------------------------------------------------
                            _logger.Trace("Save draft.");
                            RDOUserProperties droppedUserAttValues = null;
                            RDOUserProperty droppedUserAttValuesProp = null;
                            // Builds a semicolon-terminated list of every path in the attachments
                            // parameter, errored files included. For example, two files give
                            // "C:\a.txt;C:\b.txt;".
                            var sbDroppedList = new StringBuilder();
                            foreach (AttachmentObj att in attachments)
                            {
                                sbDroppedList.Append(att.FilePath + ";");
                            }

                            droppedUserAttValues = copiedDraftMail.UserProperties;
                            // Stored on the draft copy under CS4OPROPS as a text user property
                            // holding the path list built above.
                            droppedUserAttValuesProp = droppedUserAttValues.Add("CS4OPROPS", rdoUserPropertyType.olText, false, 1);
                            droppedUserAttValuesProp.Value = sbDroppedList.ToString();

                            copiedDraftMail.Save();
							// The property, its collection and then the draft are released once
							// the second save has persisted the value.
							if (droppedUserAttValuesProp != null)
								Marshal.ReleaseComObject(droppedUserAttValuesProp);

							if (droppedUserAttValues != null)
								Marshal.ReleaseComObject(droppedUserAttValues);

							Marshal.ReleaseComObject(copiedDraftMail);

							// Thrown after the draft is safely saved, so the outer catch reports
							// the failure and the method returns false.
							throw new MailboxException(LanguageDictionary.Current.Translate<string>("ExceptionDescriptionGenerateEmailsFromOriginal", "Text"));
                        }
                    }

                    _logger.Trace("Finished to start email notification sending.");
                    return true;
                }
                catch (Exception ex)
                {
                    // true or false -> it shouldn't be handled anywhere
                    ControllerExceptionsStatic.ProcessException(ex, null);
                    // Any failure, deliberate or not, is reported through ProcessException and
                    // ends as false; callers are not expected to act on the value.
                    return false;
                }
                finally
                {
                    // The upload client entry is removed only if it is present, on both the
                    // success and the failure path.
                    if (DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.ContainsKey(transUploadInfoObj.DraftMessageEntryID))
                    {
                        DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Remove(transUploadInfoObj.DraftMessageEntryID);
                    }

                    // Whichever COM wrappers are still held are released here; originalMailItem is
                    // normally already null.
                    if (originalRdoMail != null)
						Marshal.ReleaseComObject(originalRdoMail);

					if (originalMailItem != null)
						Marshal.ReleaseComObject(originalMailItem);
				}
            }
        }

        /// <summary>
        /// Returns false on success and true on failure, the reverse of the usual convention. It
        /// clones the original into the sender's Outbox, stamps the headers, puts in the
        /// recipient's template body and leaves exactly one recipient. Then it sends the copy, or
        /// saves it as a .msg file when the upload waits for user input.
        /// </summary>
        private static bool GenerateEmailsFromOriginal(RDOMail rdoMail, string recipient, string template, TransferSettingsObj transSettingsObj, int recipientType, IDictionary<string, IDictionary<string, string>> urlMappings, TransferUploadInfoObj transUplInfoObj)
        {
            RDOMail rdoMailCopy = null;
            RDOAccount rdoAccount = null;

            try
            {
                _logger.Trace("Started to generate email for recipient...");

                // Lowercasing makes the urlMappings and QuickEnabledRecipients lookups use
                // lowercase keys. A missing key makes the indexer throw, and the catch turns that
                // into a true (failure) result.
                recipient = recipient.ToLower();
                _logger.Trace("Started to generate email from original ({0})", recipient);

                var senderSmtpAddress = transUplInfoObj.SenderSmtpAddress;

                _logger.Trace("Sender SMTP address is {0}", senderSmtpAddress);

                rdoMailCopy = RedemptionHelper.CopyRdoMailItem(rdoMail, RedemptionHelper.GetDefaultFolderFromSmtpAddress(senderSmtpAddress, rdoDefaultFolders.olFolderOutbox));

                _logger.Trace("Write header information.");
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "cs-recipient", recipient);
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "cs-downloadurl", urlMappings[recipient]["url"]);
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "cs-transfersize", $"{transUplInfoObj.TotalSize}");
                // Two renderings of the same date: day.month.four-digit year for display, and the
                // RFC 1123 "r" pattern with weekday and "GMT" for machine parsing.
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "cs-availableuntil", $"{transUplInfoObj.AvailableToDate:dd.MM.yyyy}");
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "cs-expirationdate", $"{transUplInfoObj.AvailableToDate:r}");
                // to - for api 12 compatibility for only one header prefix supported
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "X-cs-recipient", recipient);
                // Each header is written both with and without the X- prefix, so readers that
                // accept only one prefix still find it.
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "X-cs-downloadurl", urlMappings[recipient]["url"]);
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "X-cs-transfersize", $"{transUplInfoObj.TotalSize}");
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "X-cs-availableuntil", $"{transUplInfoObj.AvailableToDate:dd.MM.yyyy}");
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "X-cs-expirationdate", $"{transUplInfoObj.AvailableToDate:r}");
                // Written as "false" when the recipient has no entry; otherwise the stored value
                // is written as text.
                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, "X-cs-quickenabled", transUplInfoObj.QuickEnabledRecipients.ContainsKey(recipient) ? $"{transUplInfoObj.QuickEnabledRecipients[recipient]}" : "false");

                RedemptionHelper.AddXHeaderToRdoMailItem(rdoMailCopy, TransferRevocationNotification.TrackingIdHeaderKey, transUplInfoObj.TrackingId);

                rdoAccount = RedemptionHelper.GetRdoAccountBySmtpAddress(senderSmtpAddress);
                // Setting the account makes the copy go out through the sender's own mail account
                // rather than the default one.
                rdoMailCopy.Account = rdoAccount;

                // The template replaces the body property that matches the copy's format; any
                // other format keeps the body copied from the original.
                if (rdoMailCopy.BodyFormat == (int)rdoBodyFormat.olFormatHTML)
                {
                    rdoMailCopy.HTMLBody = template;
                }
                else if (rdoMailCopy.BodyFormat == (int)rdoBodyFormat.olFormatPlain)
                {
                    rdoMailCopy.Body = template;
                }
                else if (rdoMailCopy.BodyFormat == (int)rdoBodyFormat.olFormatRichText)
                {
                    rdoMailCopy.RTFBody = template;
                }

                // The copied recipients are cleared so each notification reaches exactly one
                // address, with the To, CC or BCC type passed in by the caller.
                rdoMailCopy.Recipients.Clear();
                var rdoRecipient = rdoMailCopy.Recipients.Add(recipient);
                rdoRecipient.Type = recipientType;

                if (transSettingsObj.IsClassificationEnabled())
                {
                    // Every copy starts from the original's subject, so the classification prefix
                    // and suffix are applied once per copy and never pile up.
                    rdoMailCopy.Subject = transSettingsObj.TransferClassification.SubjectPrefix + rdoMailCopy.Subject + transSettingsObj.TransferClassification.SubjectSuffix;
                }

                // If resolving fails, a message box is shown and a MailboxException is thrown. The
                // catch below swallows it, deletes the copy and returns true.
                if (rdoMailCopy.Recipients.ResolveAll(true))
                {
                    _logger.Trace("Recipient were resolved successfully.");

                    // We handle this by deleting the draft mail ourself for performance reasons
                    rdoMailCopy["http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B"] = false;
                    rdoMailCopy.Save();

                    // Either the copy is tagged for later deletion through a CS4OPROPS property,
                    // or Outlook discards it itself after submission.
                    if (PersistentDataModelUserSettings.Instance.MarkSentItemForDeletion)
                    {
                        EmailDataHelper.AddCS4OPROPS(rdoMailCopy, "CS4OPROPS-ScheduledForDeletion", true);
                    }
                    else
                    {
                        rdoMailCopy.DeleteAfterSubmit = true;
                    }

                    if (transUplInfoObj.ErrorStatus.State != UploadErrorState.PendingUserInput)
                    {
                        rdoMailCopy.Send();
                    }
                    else
                    {
                        // While the upload waits for user input, nothing is sent. Each
                        // notification is saved as a .msg file under recipient-notifications and
                        // removed from the Outbox.
                        var pendingNotificationSendingLocation = Path.Combine(transUplInfoObj.PendingEmailLocation, "recipient-notifications");

                        Directory.CreateDirectory(pendingNotificationSendingLocation);
                        // The file name comes from the hash of the single recipient's SMTP
                        // address, so saving the same address again overwrites the earlier file.
                        string recipientNotificationPath = Path.Combine(pendingNotificationSendingLocation, $"{rdoMailCopy.Recipients.GetFirst().SMTPAddress.GetHashCode()}.msg");
                        rdoMailCopy.SaveAs(recipientNotificationPath);
                        rdoMailCopy.Delete();
                        transUplInfoObj.UpdateViews();
                    }
                }
                else
                {
                    MessageBox.Show("There is no such record in your address book.");
                    throw new MailboxException("There is no such record in your address book.");
                }

                _logger.Trace("Finished to generate email for recipient.");

                return false;
            }
            catch (Exception e)
            {
                // The half-built copy is deleted from its folder so no partly stamped notification
                // is left behind to be sent later.
                _logger.Error(e, "Failed to generate emails from original.");

                if (rdoMailCopy != null)
                {
                    RedemptionHelper.DeleteMailItem(rdoMailCopy.EntryID);
                }

                return true;
            }
            finally
            {
                // The account and copy wrappers are released on every path, including after a send
                // or delete.
                if (rdoAccount != null)
                {
					Marshal.ReleaseComObject(rdoAccount);
                }

                if (rdoMailCopy != null)
                {
					Marshal.ReleaseComObject(rdoMailCopy);
                }
            }
        }

        /// <summary>
        /// Builds a new message in Drafts that records what was sent, then copies it into the
        /// target Sent folders. It returns the EntryID of the last folder copy, the draft's EntryID
        /// if copying failed, an empty string when the upload waits for user input, or null after a
        /// reported exception.
        /// </summary>
        public static string SaveMailToSentFolder(RDOMail originalRdoMail, RecipientsTypeObj recipients, DateTime expirationDate, ObservableCollection<AttachmentObj> fileList, string recipientLanguage, TransferSettingsObj transSettingsObj, AccountSettingsObj accSetObj, TransferUploadInfoObj transUplInfoObj, List<EmbeddedAttachmentInfo> embedAttResultList, string subject)
        {
            RDOMail mailItem = null;
            RDORecipients oldRecipients = null;
            List<RDOFolder> targetList = null;

            try
            {
                _logger.Trace("Started to save email to sent folder...");

                // A configured responsible account takes precedence over the upload's sender when
                // choosing the sender address and the Sent folders.
                string senderMailAddress = string.IsNullOrEmpty(accSetObj.ResponsibleOutlookAccountSMTP) ? transUplInfoObj.SenderSmtpAddress : accSetObj.ResponsibleOutlookAccountSMTP;
                // Materialized so the finally block can release every folder wrapper it created.
                targetList = GetTargetSentFolder(originalRdoMail, accSetObj, senderMailAddress).ToList();

                // Create new RDOMail
                _logger.Trace("Create new RDOMail");
                RDOSession session = RedemptionHelper.GetRDOSession();
                RDOFolder currentFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);

                // The session wrapper is released once the Drafts folder has been obtained; the
                // folder is used next to create the new item.
                if (session != null)
					Marshal.ReleaseComObject(session);

				mailItem = currentFolder.Items.Add("IPM.Note");

                oldRecipients = originalRdoMail.Recipients;
                mailItem.Recipients.Clear();

                // Both timestamps are set to the moment of saving, so the record sorts as sent
                // now.
                mailItem.SentOn = DateTime.Now;
                mailItem.ReceivedTime = DateTime.Now;

                // The prefix is joined to the raw subject and the suffix to the result. For
                // example, "[S] ", "Report" and " (x)" give "[S] Report (x)".
                mailItem.Subject = subject ?? "";

                if (!string.IsNullOrEmpty(PersistentDataModelUserSettings.Instance.SentItemSubjectPrefix))
                {
                    mailItem.Subject = PersistentDataModelUserSettings.Instance.SentItemSubjectPrefix + subject;
                }

				if (!string.IsNullOrEmpty(PersistentDataModelUserSettings.Instance.SentItemSubjectSuffix))
				{
					mailItem.Subject = mailItem.Subject + PersistentDataModelUserSettings.Instance.SentItemSubjectSuffix;
				}

				// Each flag is set in its own try, so a failure to set UnRead or Sent is only
				// logged and the rest of the item is still built.
				try
                {
                    mailItem.UnRead = false;
                }
                catch (Exception e)
                {
					_logger.Warn(e, "Failed to set UnRead flag for RDOMail!");
				}

				try
                {
                    mailItem.Sent = true;
                }
                catch (Exception e)
				{
					_logger.Warn(e, "Failed to set Sent flag for RDOMail!");
				}

				mailItem.SenderName = accSetObj.FullName;
                // The sender name is also written to a raw MAPI string property, so both sender
                // display fields show the account's full name.
                mailItem["http://schemas.microsoft.com/mapi/proptag/0x0042001F"] = mailItem.SenderName;
                mailItem.SenderEmailAddress = senderMailAddress;

                // Add embedded attachments
                if (transSettingsObj.EncryptMessage)
                {
                    try
                    {
						if (embedAttResultList != null && embedAttResultList.Count > 0)
						{
							foreach (EmbeddedAttachmentInfo embAttInfo in embedAttResultList)
							{
								RDOAttachment embAttNew = mailItem.Attachments.Add(embAttInfo.Path);
								embAttNew.ContentID = embAttInfo.ContentId;
								embAttNew.Save();
							}
						}
					}
					catch (Exception e)
                    {
						_logger.Error(e, "Failed to attach embedded attachments to sent item.");
					}
                }

                _logger.Trace("SentOn: {0}", mailItem.SentOn.ToString());
                _logger.Trace("ReceivedTime: {0}", mailItem.ReceivedTime.ToString());
                _logger.Trace("Subject: {0}", subject ?? "subject is null");

                // Recipients are matched by address against the original's recipient objects, as
                // described in AddRecipientsToMailItem.
                AddRecipientsToMailItem(recipients, mailItem, oldRecipients);

                // For any format other than HTML, the plain Body text is passed to the template,
                // rich text included.
                var oldMessage = originalRdoMail.BodyFormat == (int)rdoBodyFormat.olFormatHTML ? originalRdoMail.HTMLBody : originalRdoMail.Body;
                var templates = TemplateFactoryServer.PrepareEmailTemplateSentItem(originalRdoMail.Subject, oldMessage, originalRdoMail.BodyFormat, accSetObj, fileList, transSettingsObj, transUplInfoObj);

                // Only the first template value is used for the sent item, placed in the body
                // property that matches its format.
                if (mailItem.BodyFormat == (int)rdoBodyFormat.olFormatHTML)
                {
                    mailItem.HTMLBody = templates.First().Value;
                }
                else if (mailItem.BodyFormat == (int)rdoBodyFormat.olFormatPlain)
                {
                    mailItem.Body = templates.First().Value;
                }
                else if (mailItem.BodyFormat == (int)rdoBodyFormat.olFormatRichText)
                {
                    mailItem.RTFBody = templates.First().Value;
                }

                // Without a delegation mailbox name, the active user account becomes the sender.
                // With one, the sender name is cleared and the delegation fields are set, using
                // SendOnBehalfOf when no delegation type is configured.
                if (string.IsNullOrEmpty(transUplInfoObj.DelegationMailboxSenderName))
                {
                    RedemptionHelper.SetSenderSmtpAddress(mailItem, PersistentDataModelUserSettings.Instance.ActiveUserAccount);
                }
                else
                {
                    mailItem.SenderName = "";

                    var delegationType = accSetObj.SendOnBehalfDelegationType ?? DelegationType.SendOnBehalfOf;
                    ConfidentialMessageHelper.SetDelegationFields(mailItem, delegationType, transUplInfoObj, PersistentDataModelUserSettings.Instance.UserAccounts);
                }

                // The sent item either carries the actual files or gets links to them in its body,
                // depending on this setting.
                if (transSettingsObj.AddAttachmentToSentItem)
                {
                    RedemptionHelper.AddEmailAttachments(mailItem, fileList);
                }
                else
                {
                    // Add link(s) to files on Cryptshare server
                    EmailDataHelper.AddFileLinkToEmail(mailItem.EntryID, fileList.Select(x => x.FilePath).ToList(), FileLinkInfoTextReplacementType.SentMail);
                }

                if (transSettingsObj.IsClassificationEnabled())
                {
                    // The helper receives ColorId minus one, so a configured ColorId of 3 is
                    // passed as 2.
                    RedemptionHelper.SetCategory(transSettingsObj.TransferClassification.Label, transSettingsObj.TransferClassification.ColorId - 1, mailItem);
                }

                string returnedEntryID = string.Empty;

                try
                {
                    if (transUplInfoObj.ErrorStatus.State != UploadErrorState.PendingUserInput)
                    {
                        // PopulateSentItemToFolders deletes and releases the draft, so the
                        // reference is cleared to keep the finally block from releasing it again.
                        returnedEntryID = PopulateSentItemToFolders(mailItem, targetList);
                        mailItem = null; // released by PopulateSentItemToFolders
                    }
                    else
                    {
                        // When the upload waits for user input, the record is saved as
                        // sender-notification.msg and the draft is deleted; returnedEntryID stays
                        // empty.
                        var pendingSentItemSaveLocation = Path.Combine(transUplInfoObj.PendingEmailLocation, "sent-items");

                        Directory.CreateDirectory(pendingSentItemSaveLocation);
                        string senderNotificationPath = Path.Combine(pendingSentItemSaveLocation, "sender-notification.msg");
                        mailItem.SaveAs(senderNotificationPath);
                        mailItem.Delete();
                    }
                }
                catch (Exception ex)
                {
                    // If placing the item fails, for example when no target folder was chosen, the
                    // draft is saved and its EntryID is returned so the record can still be found
                    // in Drafts.
                    _logger.Warn(ex, @"Something went wrong while trying to place the mail into the sent item folder. You will find the sent item in the draft folder.");
                    mailItem.Save();
                    returnedEntryID = mailItem.EntryID;
                }

                _logger.Trace("Finished to save email to sent folder.");
                return returnedEntryID;
            }
            catch (Exception e)
            {
                // Errors outside the folder placement are reported with a localized description
                // and end in a null return.
                ControllerExceptionsStatic.ProcessException(e, LanguageDictionary.Current.Translate<string>("ExceptionDescriptionSaveMailToSentFolder", "Text"));
                return null;
            }
            finally
            {
                // Releases every target folder wrapper, plus the original's recipient collection
                // and the draft when it was not handed off.
                if (targetList != null)
                {
                    foreach (RDOFolder folder in targetList)
                    {
                        if (folder != null)
						    Marshal.ReleaseComObject(folder);
				    }
                }

                if (oldRecipients != null)
					Marshal.ReleaseComObject(oldRecipients);

				if (mailItem != null)
					Marshal.ReleaseComObject(mailItem);
			}
        }

        /// <summary>
        /// Requires a non-null draft and at least one folder, otherwise it throws. For each folder
        /// it creates a new note, copies the draft into it, marks it sent and saves it. With two
        /// folders, the EntryID of the copy in the second folder is returned. The draft is then
        /// deleted and released.
        /// </summary>
        private static string PopulateSentItemToFolders(IRDOMail draftMail, IEnumerable<RDOFolder> targetList)
        {
            _logger.Info("Populating sent items to folders...");

            Args.AsRequired(draftMail, nameof(draftMail));
            Args.AsRequired(targetList, nameof(targetList));

            if (!targetList.Any())
            {
                throw new InvalidOperationException($"{nameof(targetList)} contains no elements.");
            }

            var targetEntryID = string.Empty;
            foreach (RDOFolder folder in targetList)
            {
                var mail = folder.Items.Add("IPM.Note");
                draftMail.CopyTo(mail);

                mail.Sent = true;
                mail.Save();

                targetEntryID = mail.EntryID;

                _logger.Debug("Mail enty id: " + targetEntryID);

				Marshal.ReleaseComObject(mail);
			}

            RedemptionHelper.DeleteMailItem(draftMail.EntryID);

			if (draftMail != null)
				Marshal.ReleaseComObject(draftMail);

			return targetEntryID;
        }

        /// <summary>
        /// With no send-on-behalf value and no responsible account, the sender's Sent folder is
        /// used. Otherwise two user settings decide whether the delegator's folder, the current
        /// user's folder or both are used. With both settings off the list is empty, and
        /// PopulateSentItemToFolders then throws.
        /// </summary>
        private static IEnumerable<RDOFolder> GetTargetSentFolder(RDOMail rdoMail, AccountSettingsObj accountSettingsObj, string senderEmailAddress)
        {
            _logger.Info("Getting target send folder for sent item...");

            Args.AsRequired(rdoMail, nameof(rdoMail));
            Args.AsRequired(accountSettingsObj, nameof(accountSettingsObj));
            Args.AsRequiredAndNotEmpty(senderEmailAddress, nameof(senderEmailAddress));

            var folders = new List<RDOFolder>();
            try
            {
				// store sent email in sender account if no delegate is configured otherwise
				if (rdoMail.SentOnBehalfOf == null && string.IsNullOrEmpty(accountSettingsObj.ResponsibleOutlookAccountSMTP))
				{
					folders.Add(RedemptionHelper.GetDefaultFolderFromSmtpAddress(senderEmailAddress, rdoDefaultFolders.olFolderSentMail));
				}
				else
				{
					string delegatorMailAddress;
					// The responsible account, when set, is treated as the delegating mailbox;
					// otherwise the sender address is.
					if (string.IsNullOrEmpty(accountSettingsObj.ResponsibleOutlookAccountSMTP))
                    {
                        delegatorMailAddress = senderEmailAddress;
					}
					else
                    {
                        delegatorMailAddress = accountSettingsObj.ResponsibleOutlookAccountSMTP;
					}

					// GetExchangeUser returns null for a non-Exchange current user. The resulting
					// exception lands in the catch and triggers the default-account fallback.
					ExchangeUser currentUser = AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser.AddressEntry.GetExchangeUser();
					string delegateeMailAddress = currentUser.PrimarySmtpAddress;

					if (PersistentDataModelUserSettings.Instance.PlaceSentItemIntoDelegateMailboxSentFolder)
					{
						folders.Add(RedemptionHelper.GetDefaultFolderFromSmtpAddress(delegatorMailAddress, rdoDefaultFolders.olFolderSentMail));
					}

					if (PersistentDataModelUserSettings.Instance.PlaceSentItemIntoDefaultMailboxSentFolder)
					{
						folders.Add(RedemptionHelper.GetDefaultFolderFromSmtpAddress(delegateeMailAddress, rdoDefaultFolders.olFolderSentMail));
					}
				}
			}
            catch (Exception e)
            {
				// Any failure discards folders that were already found and uses only the default
				// account's Sent folder.
				_logger.Warn(e, "GetTargetSentFolder faild. Fallback to default account to store sent item.");
                folders.Clear();
				folders.Add(RedemptionHelper.GetDefaultAccountFolder(rdoDefaultFolders.olFolderSentMail));
            }

            return folders;
        }

        /// <summary>
        /// For each recipient type, every address in that list is compared with each of the
        /// original's recipients. A match on SMTP address, ignoring case, reuses the original
        /// recipient object with the new type. An original recipient without an SMTP address makes
        /// the plain address string be added instead.
        /// </summary>
        private static void AddRecipientsToMailItem(RecipientsTypeObj recipients, RDOMail rdoMail, RDORecipients rdoRecipients)
        {
            // The fixed order To, CC, BCC decides which list and Redemption type are used in each
            // pass.
            var tmpOlListType = new List<OlMailRecipientType>();
            tmpOlListType.Add(OlMailRecipientType.olTo);
            tmpOlListType.Add(OlMailRecipientType.olCC);
            tmpOlListType.Add(OlMailRecipientType.olBCC);

            foreach (OlMailRecipientType olType in tmpOlListType)
            {
                _logger.Trace(string.Format("Recipient {0}:", olType));

                List<string> recipientsOfType;
                int olTypeID;

                if (olType == OlMailRecipientType.olTo)
                {
                    recipientsOfType = recipients.RecipientsTO;
                    olTypeID = (int)rdoMailRecipientType.olTo;
                }
                else if (olType == OlMailRecipientType.olCC)
                {
                    recipientsOfType = recipients.RecipientsCC;
                    olTypeID = (int)rdoMailRecipientType.olCC;
                }
                else
                {
                    recipientsOfType = recipients.RecipientsBCC;
                    olTypeID = (int)rdoMailRecipientType.olBCC;
                }

				// Lowercase addresses already added for this type. The set is rebuilt per type, so
				// the same address can still appear under both To and CC.
				var addedRecipients = new HashSet<string>();
				foreach (var recipient in recipientsOfType)
                {
                    foreach (RDORecipient oldRecipient in rdoRecipients)
                    {
                        try
                        {
                            // The empty-address fallback adds the address string at most once per
                            // type, even when several original recipients lack an SMTP address.
                            if (string.IsNullOrEmpty(oldRecipient.SMTPAddress))
                            {
                                if (addedRecipients.Contains(recipient.ToLower()))
                                    continue;
                                _logger.Trace("recipient.SMTPAddress was null - using fallback");
                                var newRecipient = rdoMail.Recipients.Add(recipient);
                                newRecipient.Type = olTypeID;
                                _logger.Trace("New recipient item created.");
                                addedRecipients.Add(recipient.ToLower());
                            }
							else if (oldRecipient.SMTPAddress.ToLower().Equals(recipient.ToLower()) && !addedRecipients.Contains(recipient.ToLower()))
                            {
                                // Changing Type on the original's recipient object before adding
                                // it carries over its resolved address entry with the new type.
                                oldRecipient.Type = olTypeID;
                                rdoMail.Recipients.Add(oldRecipient);
                                _logger.Trace(oldRecipient.SMTPAddress + " - added.");
								addedRecipients.Add(recipient.ToLower());
							}
						}
						catch (Exception e)
                        {
                            // A failure for one pairing is only logged; the remaining original
                            // recipients and addresses are still processed.
                            _logger.Warn(e, $"Failed to add {olType} recipient to the sent item.");
                        }
                    }
                }
            }
        }
    }
}
