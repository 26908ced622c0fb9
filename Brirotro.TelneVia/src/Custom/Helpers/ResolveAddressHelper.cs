/*
 * Turns the recipients of an Outlook mail item into three lists of SMTP addresses (TO, CC and
 * BCC), deduplicated without regard to case, and gathers the SMTP address, names and labelled
 * phone numbers for a single address entry. Exchange user entries become SMTP addresses through
 * ExchangeUser or a newly resolved session recipient. Exchange groups are expanded recursively
 * through AddressEntry.Members, while personal distribution lists are expanded recursively through
 * the Redemption address book under two static locks. The contact summary asks the Exchange
 * directory first and the default Contacts folder second, then merges both into one
 * RecipientAddressResult. Each COM object is released with Marshal.ReleaseComObject once it has
 * been read.
 */
using Microsoft.Office.Interop.Outlook;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Custom.Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Runtime.InteropServices;
using Redemption;

namespace Brirotro.TelneVia.Custom.Helpers
{
  /// <summary>
  /// This helper class is meant to resolve a MailItem Recipients TO, CC and BCC.
  /// Because address could be addresses, one entry could become many addresses via groups or lists.
  /// </summary>
  internal class ResolveAddressHelper
  {
    /// <summary>
    /// Core instance of the NLog logger
    /// Initiate logger singleton from factory
    /// More information found at <see cref="https://github.com/NLog/NLog/wiki/Tutorial"/>
    /// </summary>
    private static Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Held by GetOutlookAddresslistMembers for a whole list expansion. Monitor locks are
    /// re-entrant on the same thread, so its recursive calls for nested lists enter again without
    /// blocking, while other threads wait until the outermost call finishes.
    /// </summary>
    private static readonly object _lockerResolveGroup = new object();
    /// <summary>
    /// Held by AddressBookResolveName around both ResolveName attempts. When it is reached from
    /// GetOutlookAddresslistMembers, it is taken while _lockerResolveGroup is already held, so on
    /// that path the lock order is group lock first, then this one.
    /// </summary>
    private static readonly object _lockerAddResolveRecipients = new object();

    /// <summary>
    /// This method can be used to resolve all the recipients of the given MailItem.
    /// </summary>
    /// <param name="olMailItem">A Outlook MailItem where you want to solve all recipients.</param>
    /// <returns>A RecipientTypeObj</returns>
    public static RecipientsTypeObj ResolveRecipients(MailItem olMailItem)
    {
      // An exception other than a per-recipient NullReferenceException ends the loop and goes to
      // the outer catch. The addresses gathered up to that point are still deduplicated and
      // returned, so callers get a partial result rather than an exception.
      _logger.Info("Resolving recipients of the given MailItem...");
      RecipientsTypeObj result = new RecipientsTypeObj();
      List<string> distributionGroups = new List<string>();
      try
      {
        Recipients recipients = null;
        AddressEntry olAddressEntry = null;

        if (olMailItem != null)
        {
          _logger.Debug("Trying to get Recipients out of the MailItem...");
          recipients = olMailItem.Recipients;

          if (recipients != null && recipients.Count > 0)
          {
            _logger.Trace("Resolving Recipients...");
            // ResolveAll runs before the loop so that each Recipient can supply an AddressEntry.
            // Its return value is not checked; recipients that stay unresolved are handled by the
            // null test and the type checks further down.
            recipients.ResolveAll();

            _logger.Trace("Iterating through all recipients...");
            // Each recipient is routed by AddressEntry.Type: "EX" for Exchange, "MAPIPDL" for
            // personal distribution lists and "SMTP" for plain internet addresses. Any other type
            // adds nothing. In every branch, a recipient whose Type is not TO, CC or BCC
            // contributes no address.
            foreach (Recipient r in recipients)
            {
              try
              {
                _logger.Trace("Trying to get AddressEntry out of the Recipient object...");
                olAddressEntry = r.AddressEntry;

                if (olAddressEntry == null)
                {
                  _logger.Warn("AddressEntry is null. Iteration will be skipped.");
                  continue;
                }

                if (olAddressEntry.Type == "EX")
                {
                  // Get SMTP address
                  _logger.Debug($"Address entry ({olAddressEntry.Address}) is of type Exchange.");

                  // A non-null Members collection marks the entry as an Exchange group. Its
                  // expanded members are appended with AddRange and no Contains check, so any
                  // duplicates are removed only by the Distinct pass at the end.
                  if (olAddressEntry.Members != null)
                  {
                    _logger.Trace($"Recipient type is {r.Type}.");
                    List<string> listResult = ResolveExchangeDistributionGroupRecursively(olAddressEntry);

                    // Assigning the results to the correct list property of the RecipientsTypeObj
                    if (r.Type == (int)OlMailRecipientType.olTo)
                    {
                      result.RecipientsTO.AddRange(listResult);
                    }
                    else if (r.Type == (int)OlMailRecipientType.olCC)
                    {
                      result.RecipientsCC.AddRange(listResult);
                    }
                    else if (r.Type == (int)OlMailRecipientType.olBCC)
                    {
                      result.RecipientsBCC.AddRange(listResult);
                    }

                    // The continue skips the shared release further down, so the group entry has
                    // to be released here.
                    _ = Marshal.ReleaseComObject(olAddressEntry);
                    continue;
                  }

                  string strAddr = olAddressEntry.Address;

                  // Determine which method to use to get an exchange user object out of the address entry
                  ExchangeUser exchangeUser = null;

                  exchangeUser = olAddressEntry.GetExchangeUser();

                  // When the entry's address is not in SMTP form and an ExchangeUser is available,
                  // that user's PrimarySmtpAddress is used. Otherwise, including when the address
                  // already validates as SMTP, the string is resolved again through a session
                  // recipient. That call returns the user's primary SMTP address, the input
                  // unchanged if the resolved recipient has no AddressEntry, or an empty string if
                  // nothing resolves.
                  if (!StringHelper.IsValidSmtpAddress(strAddr) && exchangeUser != null)
                  {
                    strAddr = exchangeUser.PrimarySmtpAddress;
                    Marshal.ReleaseComObject(exchangeUser);
                  }
                  else
                  {
                    if (exchangeUser != null) Marshal.ReleaseComObject(exchangeUser);
                    strAddr = GetSMTPAddressViaOutlookObjectModel(strAddr);
                  }

                  // If the given address is still null, try to get the SMTP address via MAPI
                  if (strAddr == "")
                  {
                    // An empty string is what GetSMTPAddressViaOutlookObjectModel returns when
                    // resolution fails, so the MAPI property read below is the last attempt for
                    // this recipient.
                    _logger.Debug("Because Address is empty, we try to get the SMTP address via MAPI.");
                    try
                    {
                      strAddr = olAddressEntry.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E");
                    }
                    catch (InvalidCastException ex)
                    {
                      // This exception occurs when the Exchange user couldn't be resolved. (Normal Exchange user and MAPI property access won't work)
                      string strFailedName = olAddressEntry.Name ?? "Unknown mailbox name";
                      // An InvalidCastException leaves no usable address, so the entry is released
                      // and the recipient is skipped without adding anything.
                      _logger.Warn(ex, $"Failed to determine valid SMTP address for '{strFailedName}'; skipping...");
                      _ = Marshal.ReleaseComObject(olAddressEntry);
                      continue;
                    }
                  }

                  if (r.Type == (int)OlMailRecipientType.olTo)
                  {
                    // The Contains checks here are case-sensitive; case variants of the same
                    // address are collapsed only by the final Distinct.
                    if (!result.RecipientsTO.Contains(strAddr))
                    {
                      result.RecipientsTO.Add(strAddr);
                    }
                  }
                  else if (r.Type == (int)OlMailRecipientType.olCC)
                  {
                    if (!result.RecipientsCC.Contains(strAddr))
                    {
                      result.RecipientsCC.Add(strAddr);
                    }
                  }
                  else if (r.Type == (int)OlMailRecipientType.olBCC)
                  {
                    if (!result.RecipientsBCC.Contains(strAddr))
                    {
                      result.RecipientsBCC.Add(strAddr);
                    }
                  }
                }
                else if (olAddressEntry.Type == "MAPIPDL")
                {
                  // Get MAPIPDL recipients
                  _logger.Debug($"Address entry ({olAddressEntry.Address}) is of type MAPIPDL.");
                  // Personal lists are looked up again in the Redemption address book by display
                  // name, not by address. The members come back already flattened across nested
                  // lists.
                  distributionGroups.Add(olAddressEntry.Name);
                  var addrlstmembers = GetOutlookAddresslistMembers(olAddressEntry.Name);

                  if (r.Type == (int)OlMailRecipientType.olTo)
                  {
                    foreach (string memAddr in addrlstmembers)
                    {
                      if (!result.RecipientsTO.Contains(memAddr))
                      {
                        result.RecipientsTO.Add(memAddr);
                      }
                    }
                  }
                  else if (r.Type == (int)OlMailRecipientType.olCC)
                  {
                    foreach (string memAddr in addrlstmembers)
                    {
                      if (!result.RecipientsCC.Contains(memAddr))
                      {
                        result.RecipientsCC.Add(memAddr);
                      }
                    }
                  }
                  else if (r.Type == (int)OlMailRecipientType.olBCC)
                  {
                    foreach (string memAddr in addrlstmembers)
                    {
                      if (!result.RecipientsBCC.Contains(memAddr))
                      {
                        result.RecipientsBCC.Add(memAddr);
                      }
                    }
                  }
                }
                else if (olAddressEntry.Type == "SMTP")
                {
                  // For the sake of completeness we also solve the SMTP address entries.
                  _logger.Debug($"Address entry ({olAddressEntry.Address}) is of type SMTP.");

                  // SMTP entries already carry their address, so it is added as it stands, with no
                  // format validation.
                  if (r.Type == (int)OlMailRecipientType.olTo)
                  {
                    if (!result.RecipientsTO.Contains(olAddressEntry.Address))
                    {
                      result.RecipientsTO.Add(olAddressEntry.Address);
                    }
                  }
                  else if (r.Type == (int)OlMailRecipientType.olCC)
                  {
                    if (!result.RecipientsCC.Contains(olAddressEntry.Address))
                    {
                      result.RecipientsCC.Add(olAddressEntry.Address);
                    }
                  }
                  else if (r.Type == (int)OlMailRecipientType.olBCC)
                  {
                    if (!result.RecipientsBCC.Contains(olAddressEntry.Address))
                    {
                      result.RecipientsBCC.Add(olAddressEntry.Address);
                    }
                  }
                }

                // The entry is released and cleared before the next pass. The
                // NullReferenceException path below skips this release.
                _ = Marshal.ReleaseComObject(olAddressEntry);
                olAddressEntry = null;
              }
              catch (NullReferenceException ex)
              {
                // A NullReferenceException for one recipient goes to the central handler, and the
                // loop continues with the next recipient.
                ControllerExceptionsStatic.ProcessException(ex);
              }
            }
            _ = Marshal.ReleaseComObject(recipients);
          }
          else
          {
            _logger.Warn("Recipients ist null or contains no recipients. No recipients can be solves.");
          }
          // The MailItem passed in by the caller is released here as well. ReleaseComObject
          // decrements the wrapper's count, and once that count reaches zero the caller's wrapper
          // can no longer be used.
          _ = Marshal.ReleaseComObject(olMailItem);
        }
        else
        {
          _logger.Warn("The MailItem is null. No recipients can be resolved.");
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "An error occurred while resolving the recipients address.");
        ControllerExceptionsStatic.ProcessException(ex);
      }

      // Remove possible duplicates
      result.RecipientsTO = result.RecipientsTO.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
      result.RecipientsCC = result.RecipientsCC.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
      result.RecipientsBCC = result.RecipientsBCC.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

      // Deduplication works within each list only, so an address that appears both in TO and in CC
      // stays in both.
      return result;
    }

    /// <summary>
    /// This methods tries to resolve the SMTP address via the Outlook Object Model (MAPI independent) for Outlook 2007 and above.
    /// </summary>
    /// <param name="exchangeAddress"></param>
    /// <returns></returns>
    public static string GetSMTPAddressViaOutlookObjectModel(string exchangeAddress)
    {
      // Creates a recipient from the given string, lets the session resolve it, and reads the
      // primary SMTP address of its Exchange user. The result is empty when nothing resolves or
      // when the resolved entry has no Exchange user, and it is the input itself when the resolved
      // recipient has no AddressEntry. This relies on AddinModule.CurrentInstance having a live
      // Outlook application.
      _logger.Info($"Trying to get SMTP address by using the Exchange address '{exchangeAddress}'...");
      string retVal = string.Empty;

      // Create recipient entry
      _logger.Debug("Creating an recipient with the given string (Session.CreateRecipient)...");
      Recipient rcpItem = AddinModule.CurrentInstance.OutlookApp.Session.CreateRecipient(exchangeAddress);

      // Resolve recipient
      _logger.Trace("Resolving recipient...");
      rcpItem.Resolve();

      if (rcpItem.Resolved)
      {
        // Get address entry
        _logger.Trace("Trying to get the AddressEntry from the created recipient...");
        AddressEntry olAddressEntry = rcpItem.AddressEntry;

        if (olAddressEntry == null)
        {
          _logger.Warn($"Because the olAddressEntry is null, the exchangeAddress ({exchangeAddress}) will be returned.");
          Marshal.ReleaseComObject(rcpItem);
          return exchangeAddress;
        }

        // Get SMTP address for exchange user
        _logger.Debug($"Trying to get the Exchange user from the recipient by accessing the AddressEntry.GetExchangeUser() method...");
        ExchangeUser exchangeUser = olAddressEntry.GetExchangeUser();
        // The entry is released as soon as the ExchangeUser has been taken from it, because only
        // the user is read after this point.
        Marshal.ReleaseComObject(olAddressEntry);

        if (exchangeUser != null)
        {
          retVal = exchangeUser.PrimarySmtpAddress;
          _logger.Debug($"User was found. SMTP address is {retVal}.");
          Marshal.ReleaseComObject(exchangeUser);
        }
        Marshal.ReleaseComObject(rcpItem);
      }
      else
      {
        _logger.Warn("Address could not be resolved. Return value will be an empty string.");
        Marshal.ReleaseComObject(rcpItem);
      }

      return retVal;
    }

    /// <summary>
    /// This method is used to resolve an Exchange distribution group recursively.
    /// </summary>
    /// <param name="olAddressEntry">An AddressEntry.</param>
    private static List<string> ResolveExchangeDistributionGroupRecursively(AddressEntry olAddressEntry)
    {
      // Walks the group depth-first: a member with a non-null Members collection is treated as a
      // nested group and expanded, and any other member is treated as a user. The Contains check
      // compares only against what this call has gathered so far, while nested results are
      // appended unchecked, so a user who belongs to two groups can appear twice until
      // ResolveRecipients applies Distinct.
      _logger.Info("Resolving Exchange Distribution Group recursively...");
      List<string> retVal = new List<string>();

      foreach (AddressEntry member in olAddressEntry.Members)
      {
        if (member != null)
        {
          // Determine whether the address entry is a DL or a user object
          if (member.Members != null)
          {
            // The address entry contains members and is therefor a DL
            retVal.AddRange(ResolveExchangeDistributionGroupRecursively(member));
          }
          else
          {
            // The address entry is not a DL and is therefor a user object
            string strAddress = member.Address;

            // If the SMTP address could not be resolved normally... resolve it via the Microsoft Outlook object model.
            if (string.IsNullOrEmpty(strAddress) || !StringHelper.IsValidSmtpAddress(strAddress))
            {
              // A member address that is empty or not in SMTP form falls back to the member's
              // Exchange user. A member without one ends up with a null address and is left out by
              // the check below.
              ExchangeUser exchangeUser = member.GetExchangeUser();
              strAddress = exchangeUser?.PrimarySmtpAddress;
              if (exchangeUser != null) Marshal.ReleaseComObject(exchangeUser);
            }

            // If the strCurrentMemberAddress is still empty, we don't want it in the result list; because it would lead to Cryptshare web site errors
            if (!string.IsNullOrEmpty(strAddress) && !retVal.Contains(strAddress))
            {
              _logger.Trace($"Adding '{strAddress}' to result list...");
              retVal.Add(strAddress);
            }
          }
          // Each member is released after use, and a nested group is released only after its
          // recursion has returned.
          _ = Marshal.ReleaseComObject(member);
        }
      }
      return retVal;
    }

    /// <summary>
    /// This method is used to get the list members of Outlook address lists recursively
    /// </summary>
    /// <param name="adrlistname">The adress entry to show the list members of.</param>
    /// <returns>A list of SMTP addresses</returns>
    private static List<string> GetOutlookAddresslistMembers(string adrlistname)
    {
      // Resolves the list by name through Redemption and walks its members. Nested lists are
      // expanded by name through recursion, and every other member contributes its SMTPAddress.
      // Nothing is deduplicated here; that is done by the caller's Contains checks and the final
      // Distinct. Any exception goes to the central handler, and the addresses gathered so far are
      // returned.
      _logger.Info("Trying to get Outlook address list members...");

      lock (_lockerResolveGroup)
      {
        RDOAddressEntry redAddressEntry = null;
        List<string> retVal = new List<string>();
        List<string> subresult = new List<string>();

        try
        {
          try
          {
            // A COMException from the lookup is reported and leaves redAddressEntry null, which
            // produces an empty list.
            redAddressEntry = ResolveAddressHelper.AddressBookResolveName(adrlistname);
          }
          catch (COMException ex)
          {
            ControllerExceptionsStatic.ProcessException(ex);
          }

          if (redAddressEntry != null)
          {
            RDOAddressEntries redMembers = null;
            redMembers = redAddressEntry.Members;

            // Count is read once, so the loop runs over the members as they were counted at this
            // point.
            int rdoAddrCount = redMembers.Count;
            RDOAddressEntry rdoAddr = null;

            // Note that the index starts at 1...
            for (int i = 1; i <= rdoAddrCount; i++)
            {
              rdoAddr = redMembers.Item(i);

              if (rdoAddr.Type == "MAPIPDL")
              {
                // This recursive call enters _lockerResolveGroup again on the same thread, which
                // the re-entrant lock allows.
                subresult = GetOutlookAddresslistMembers(rdoAddr.Name);

                if (subresult.Count > 0)
                {
                  _logger.Trace("Adding list ob sub results to the result list...");
                  retVal.AddRange(subresult);
                }
              }
              else
              {
                _logger.Trace($"Adding adding {rdoAddr.SMTPAddress} to the result list...");
                // The member's SMTPAddress is added exactly as Redemption reports it, with no
                // format or duplicate check.
                retVal.Add(rdoAddr.SMTPAddress);
              }

              _ = Marshal.ReleaseComObject(rdoAddr);
              rdoAddr = null;
            }
            if (redMembers != null)
            {
              _ = Marshal.ReleaseComObject(redMembers);
              redMembers = null;
            }
            _ = Marshal.ReleaseComObject(redAddressEntry);
            redAddressEntry = null;
          }
        }
        catch (Exception ex)
        {
          ControllerExceptionsStatic.ProcessException(ex);
        }
        return retVal;
      }
    }

    /// <summary>
    /// Tries ResolveName with false first. Only a COMException whose ErrorCode equals the value
    /// named in the inline comment switches the flag, which triggers a second attempt with true.
    /// Any other COMException leaves the result null. Exceptions from getting the session or from
    /// the second attempt are rethrown to the caller.
    /// </summary>
    internal static RDOAddressEntry AddressBookResolveName(string name)
    {
      _logger.Info($"Resolving name ({name}) via address book by Redemption...");

      lock (_lockerAddResolveRecipients)
      {
        RDOAddressEntry resolvedName = null;
        RDOSession rdoSession = null;
        bool blnResolveByIDsOnly = true;

        try
        {
          rdoSession = RedemptionHelper.GetRDOSession();
          try
          {
            _logger.Trace("Trying to resolve name...");
            resolvedName = rdoSession.AddressBook.ResolveName(name, false);
          }
          catch (COMException ex)
          {
            _logger.Warn(ex, "Mapi exception was fire!");

            //Test for 0x80040700, in this case the name is resolved again with the second argument set to true
            if (ex.ErrorCode == -2147219712)
            {
              blnResolveByIDsOnly = false;
            }
          }

          if (!blnResolveByIDsOnly)
          {
            resolvedName = rdoSession.AddressBook.ResolveName(name, true);
          }
        }
        catch (Exception)
        {
          throw;
        }

        return resolvedName;
      }
    }

    /// <summary>
    /// Queries the Exchange directory first and the local Contacts folder second, then merges them.
    /// Both lookups catch their own exceptions, so in practice the result is always their merge.
    /// The addressEntry must not be null, because its Type and Address are read for the log message
    /// before the try block.
    /// </summary>
    internal static RecipientAddressResult GetSummaryOfAllAddressBookEntriesBySmtpAddress(AddressEntry addressEntry)
    {
      _logger.Debug($"Trying to get all address book entries by the given SMTP {addressEntry.Type} - {addressEntry.Address}...");
      RecipientAddressResult recipientAddressResult = new RecipientAddressResult();

      try
      {
        // Try to get address book entries from Exchange server...
        RecipientAddressResult recipientAddressResultEx = GetAddressEntriesFromGlobalAddressListUserBySmtpAddress(addressEntry);

        // Try to get address book entries from local address book
        RecipientAddressResult recipientAddressResultLocal = GetAddressEntriesFromLocalAddressBookBySmtpAddress(addressEntry);

        _logger.Trace("Merging list results of Exchange and local address book...");
        // In the merge, the Exchange SMTP address is kept unless it is null, and names and numbers
        // from Exchange come before the local ones.
        recipientAddressResult = MergeRecipientAddressResult(recipientAddressResultEx, recipientAddressResultLocal);
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Failed to get summary of all address book entries by smtp address!");
      }
      return recipientAddressResult;
    }

    /// <summary>
    /// Only Exchange user and Exchange remote user entries are read. For a null entry or any other
    /// entry type, the result comes back with a null SmtpAddress and empty lists.
    /// </summary>
    internal static RecipientAddressResult GetAddressEntriesFromGlobalAddressListUserBySmtpAddress(AddressEntry addrEntry)
    {

      _logger.Info("Trying to get address entries from global address list...");
      RecipientAddressResult recipientAddressResult = new RecipientAddressResult();

      try
      {
        if (addrEntry == null)
        {
          _logger.Warn("Because the injected AddressEntry is null. The returned recipientAddressResult will not contain any useful information.");
          return recipientAddressResult;
        }

        if (addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry || addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
        {
          ExchangeUser exchangeUser = addrEntry?.GetExchangeUser();
          if (exchangeUser == null)
          {
            _logger.Warn("It was not possible to get the Exchange user by using GetExchangeUser of the given address entry. The returned recipientAddressResult will not contain any useful information.");
            return recipientAddressResult;
          }

          _logger.Debug("Trying to get the primary address of the Exchange user object (exchangeUser)...");
          recipientAddressResult.SmtpAddress = exchangeUser.PrimarySmtpAddress;
          _logger.Trace("Result is: " + recipientAddressResult.SmtpAddress);

          _logger.Debug("Trying to get the first name of the Exchange user object (exchangeUser)...");
          // First and last names are added even when they are null or empty, unlike the phone
          // numbers below, which are filtered out when empty.
          recipientAddressResult.ListFirstNames.Add(exchangeUser?.FirstName);
          _logger.Trace("Result is: " + exchangeUser?.FirstName);

          _logger.Debug("Trying to get the last name of the Exchange user object (exchangeUser)...");
          recipientAddressResult.ListLastNames.Add(exchangeUser?.LastName);
          _logger.Trace("Result is: " + exchangeUser?.LastName);

          if (!string.IsNullOrEmpty(exchangeUser.MobileTelephoneNumber))
          {
            _logger.Trace("Mobile phone number is: " + exchangeUser.MobileTelephoneNumber);
            recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("mobile", exchangeUser.MobileTelephoneNumber));
          }

          if (!string.IsNullOrEmpty(exchangeUser.BusinessTelephoneNumber))
          {
            _logger.Trace("Business phone number is: " + exchangeUser.BusinessTelephoneNumber);
            // The business number is labelled "business1" here, while the local contact lookup
            // labels the same field "business", so consumers see different labels depending on the
            // source.
            recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("business1", exchangeUser.BusinessTelephoneNumber));
          }

          _ = Marshal.ReleaseComObject(exchangeUser);
        }
      }
      catch (Exception ex)
      {
        // An exception returns whichever fields were filled before it was thrown.
        _logger.Warn(ex, "Failed to get address entries from exchange by smtp address!");
        return recipientAddressResult;
      }
      return recipientAddressResult;
    }

    /// <summary>
    /// Finds a contact in the default Contacts folder whose Email1, Email2 or Email3 address equals
    /// the entry's SMTP address, then copies the contact's non-empty names and each non-empty phone
    /// number under a fixed label. The SMTP address is set on the result even when no contact
    /// matches.
    /// </summary>
    internal static RecipientAddressResult GetAddressEntriesFromLocalAddressBookBySmtpAddress(AddressEntry olAddressEntry)
    {
      _logger.Info("Trying to get address entries from local address book...");
      Folder contactFolder = null;
      Items outlookItem = null;
      ContactItem myAddress = null;
      RecipientAddressResult recipientAddressResult = new RecipientAddressResult();

      try
      {
        contactFolder = AddinModule.CurrentInstance.OutlookApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
        if (contactFolder == null)
        {
          _logger.Warn("Contact folder is null. The returned recipientAddressResult will not contain any useful information.");
          return recipientAddressResult;
        }


        outlookItem = contactFolder.Items;
        if (outlookItem == null)
        {
          _logger.Warn("Contact item is null. The returned recipientAddressResult will not contain any useful information.");
          return recipientAddressResult;
        }


        string smtpAddr = olAddressEntry.Address;

        // Addresses not in SMTP form are converted first through the Exchange user's primary SMTP
        // address and otherwise through the session-recipient lookup, which may return an empty
        // string.
        if (!StringHelper.IsValidSmtpAddress(smtpAddr))
        {
          if (olAddressEntry != null && olAddressEntry.GetExchangeUser()?.PrimarySmtpAddress != null)
          {
            smtpAddr = olAddressEntry.GetExchangeUser().PrimarySmtpAddress;
          }
          else
          {
            smtpAddr = GetSMTPAddressViaOutlookObjectModel(smtpAddr);
          }
        }

        _logger.Debug("Trying to get the primary address of the local address book object (recipientAddressResult)...");
        recipientAddressResult.SmtpAddress = smtpAddr;
        _logger.Trace("Result is: " + recipientAddressResult.SmtpAddress);

        string filterAddr = smtpAddr?.Replace("'", "''");
        // Find returns the first matching contact or null, so only one contact contributes even
        // when several share the address.
        myAddress = outlookItem.Find($"[Email1Address]='{filterAddr}' Or [Email2Address]='{filterAddr}' Or [Email3Address]='{filterAddr}'");

        if (myAddress == null)
        {
          return recipientAddressResult;
        }

        if (!string.IsNullOrEmpty(myAddress.FirstName))
        {
          _logger.Debug("Trying to get the first name of the Exchange user object (recipientAddressResult)...");
          recipientAddressResult.ListFirstNames.Add(myAddress.FirstName);
          _logger.Trace("Result is: " + myAddress.FirstName);
        }

        if (!string.IsNullOrEmpty(myAddress.LastName))
        {
          _logger.Debug("Trying to get the last name of the Exchange user object (recipientAddressResult)...");
          recipientAddressResult.ListLastNames.Add(myAddress.LastName);
          _logger.Trace("Result is: " + myAddress.LastName);
        }


        _logger.Debug("Trying to extract all numbers out of the local address entry...");

        if (!string.IsNullOrEmpty(myAddress.MobileTelephoneNumber))
        {
          // Numbers are appended in this fixed order, each under its own label, and empty fields
          // are skipped.
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("mobile", myAddress.MobileTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.BusinessTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("business", myAddress.BusinessTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.Business2TelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("business 2", myAddress.Business2TelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.TelexNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("telex", myAddress.TelexNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.HomeTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("home", myAddress.HomeTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.Home2TelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("home 2", myAddress.Home2TelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.CarTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("car", myAddress.CarTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.PrimaryTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("primary", myAddress.PrimaryTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.OtherTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("other", myAddress.OtherTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.RadioTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("radio", myAddress.RadioTelephoneNumber));
        }

        if (!string.IsNullOrEmpty(myAddress.TTYTDDTelephoneNumber))
        {
          recipientAddressResult.ListOfTelephoneNumbers.Add(new Tuple<string, string>("TTY/TDD", myAddress.TTYTDDTelephoneNumber));
        }
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Failed to get address entries from local addressbook by smtp address!");
      }
      finally
      {
        // The finally block releases the contact, the Items collection and the folder on every
        // path, including the early returns above.
        if (myAddress != null)
        {
          _ = Marshal.ReleaseComObject(myAddress);
        }
        if (outlookItem != null)
        {
          _ = Marshal.ReleaseComObject(outlookItem);
        }
        if (contactFolder != null)
        {
          _ = Marshal.ReleaseComObject(contactFolder);
        }
      }

      return recipientAddressResult;
    }

    /// <summary>
    /// This methods simply unifies two RecipientAddressResults
    /// </summary>
    /// <param name="objectA">The first object.</param>
    /// <param name="objectB">The second object.</param>
    /// <returns>One RecipientAddressResult</returns>
    private static RecipientAddressResult MergeRecipientAddressResult(RecipientAddressResult objectA, RecipientAddressResult objectB)
    {
      _logger.Trace("Merging recipient address results...");
      objectA.SmtpAddress = objectA.SmtpAddress ?? objectB.SmtpAddress;
      objectA.ListFirstNames.AddRange(objectB.ListFirstNames);
      objectA.ListLastNames.AddRange(objectB.ListLastNames);
      objectA.ListOfTelephoneNumbers.AddRange(objectB.ListOfTelephoneNumbers);

      return objectA;
    }
  }

  /// <summary>
  /// Holds what the address-book lookups found for one address entry; MergeRecipientAddressResult
  /// combines two of these.
  /// </summary>
  public class RecipientAddressResult
  {
    /// <summary>
    /// Stays null until a lookup sets it, and the merge relies on null meaning that no address was
    /// found.
    /// </summary>
    public string SmtpAddress { get; set; }
    public List<string> ListFirstNames { get; set; }
    public List<string> ListLastNames { get; set; }
    /// <summary>
    /// Item1 is a label such as "mobile" and Item2 is the number itself.
    /// </summary>
    public List<Tuple<string, string>> ListOfTelephoneNumbers { get; set; }

    /// <summary>
    /// The lists are created up front so that the lookups and the merge can call Add and AddRange
    /// without null checks.
    /// </summary>
    public RecipientAddressResult()
    {
      ListFirstNames = new List<string>();
      ListLastNames = new List<string>();
      ListOfTelephoneNumbers = new List<Tuple<string, string>>();
    }
  }
}
