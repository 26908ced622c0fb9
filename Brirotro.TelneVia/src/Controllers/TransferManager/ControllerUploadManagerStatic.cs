/*
 * Cancels uploads, reports running uploads, and filters the upload view by sender address.
 * StopUpload cancels the client transfer, marks the info object canceled, deletes the generated
 * encrypted message attachment, records the cancel id, and then drops the entry from the shared
 * upload-client dictionary keyed by draft message entry id. CheckForRunningUploads returns that
 * same dictionary. Filtering walks the visual tree under a ScrollViewer and shows or hides each
 * item by its bound data.
 */
using Cryptshare.API;
using NLog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Controllers.TransferManager
{
	//Description: Controller class for StaticClass UploadManagerStatic
	internal class ControllerUploadManagerStatic
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		public static void StopUpload(TransferUploadInfoObj transUplObj)
		{
			try
			{
				log.Trace("Start to stop upload...");
				log.Trace("Upload draft message entry id is: {0}", transUplObj.DraftMessageEntryID);

				transUplObj.ClientReference.CancelTransfer();
				transUplObj.Canceled = true;
				transUplObj.InProgress = false;
				transUplObj.CurrentProgress = 0;

				// Find searches a copy of the attachment list; the match, if any, is then removed
				// from the original list and its file deleted from disk.
				List<AttachmentObj> attachmentObjList = new List<AttachmentObj>(transUplObj.AttachmentList);
				AttachmentObj attObj = attachmentObjList.Find(x => x.FileName.EndsWith("encrypted_message.eml"));
				if (attObj != null)
				{
					log.Trace("Delete attachmentObj...");

					transUplObj.AttachmentList.Remove(attObj);
					if (File.Exists(attObj.FilePath))
					{
						File.Delete(attObj.FilePath);
					}
				}

				EmailDataHelper.AddCancelId(transUplObj.UploadID, transUplObj.DraftMessageEntryID);

				log.Trace("Finished to stop upload.");

				//remove item from transfer under upload list when successfully canceld transfer
				DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Remove(transUplObj.DraftMessageEntryID);
			}
			catch (Exception e)
			{
				// Exceptions are logged and swallowed; if one occurs before the last step, the
				// entry stays in the upload-client dictionary.
				log.Error(e, "Failed to stop upload!");
			}
		}

		public static Dictionary<string, Tuple<TransferUploadInfoObj, Client>> CheckForRunningUploads()
		{
			// Callers get null instead of an empty dictionary when nothing is uploading, so they
			// must check for null.
			if (DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Count <= 0)
				return null;

			return DynamicDataModelTransferManagerList.Instance.ListOfUploadClients;
		}

		public static void FilterUploadManagerByEmailAddress(string email, ScrollViewer scrollViewer)
		{
			log.Trace("Start to filter upload manager by email adress '" + email + "'...");

			ScrollContentPresenter scrollContentPresenter = UIHelper.FindChild<ScrollContentPresenter>(scrollViewer);
			if (scrollContentPresenter == null)
				return;

			Panel itemsPanel = UIHelper.FindChild<Panel>(scrollContentPresenter);
			if (itemsPanel == null)
				return;

			foreach (var item in itemsPanel.Children)
			{
				var itemDataContext = ((ContentPresenter)item).DataContext;
				string senderAddress = (itemDataContext as TransferUploadInfoObj).SenderSmtpAddress.ToLower();

				//set default visibility
				((UIElement)item).Visibility = Visibility.Visible;

				// "*" shows every item; any other value keeps only exact case-insensitive matches.
				if (!email.Equals("*"))
				{
					if (!senderAddress.Equals(email.ToLower()))
					{
						//not in filtered list, so let's hide it
						((UIElement)item).Visibility = Visibility.Collapsed;
						continue;
					}
					else
					{
						log.Trace("Found itemEmail '" + email + "' in datacontext. Set as visible.");
					}
				}
			}
		}
	}
}
