/*
 * Wraps the application's server traffic. Plain HttpWebRequest calls check whether a server is
 * compatible and reachable, and process-wide settings choose the proxy and certificate validation.
 * A Cryptshare.API Client handles license, time zone, language packs, terms of use, mail
 * templates, transfer revocation and QUICK activation. Client-based methods take a Client such as
 * GenerateClient builds, which is null on bad input, and their null checks turn that into their
 * own failure value or exception. Proxy and validation settings go into WebRequest.DefaultWebProxy
 * and ServicePointManager, so they change later requests in the whole process, including the
 * availability checks here. Error handling differs by method: some log and return an empty or null
 * value, others log and rethrow.
 */
using Cryptshare.API;
using Cryptshare.API.Generic.Const;
using NLog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Custom.Password;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Controllers.Main
{
    //This class is used to facilitate server interactions.
    partial class ControllerServerIOStatic
    {
        /// <summary>
        /// NLog logger shared by every method here, named after this class through
        /// GetCurrentClassLogger.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Timer that restores certificate validation after DeactivateSslEncryptionForMinutes; its
        /// IsEnabled flag tells whether a relaxed period is running, and each new period replaces
        /// the instance.
        /// </summary>
        private static DispatcherTimer _deactivateSslForTime = new DispatcherTimer();

        //Locker for threads
        private static readonly object _locker = new object();
        private static readonly object s_getClientSettingsLock = new object();
        /// <summary>
        /// Serializes GetTermsOfUseFromServer so only one terms-of-use request runs at a time.
        /// </summary>
        private static readonly object s_getTermsOfUseLock = new object();

        /// <summary>
        /// Returns the license info of the server.
        /// </summary>
        public static LicenseInfo ValidateServerLicense(Cryptshare.API.Client client)
        {
            // Stays null when the server rejects the request with any code other than the one
            // handled below, so that case also returns null.
            LicenseInfo result = null;

            log.Info("Started to validate server license...");
            try
            {
                // A null client throws here and lands in the general catch, giving null; this is
                // how a failed GenerateClient shows up to callers.
                if (client == null)
                    throw new ArgumentNullException("client");
                result = client.RequestLicenseInfo();
            }
            catch (CryptshareServerException ex)
            {
                log.Warn(ex, "Failed to check server compatibility!");
                // For this code a LicenseInfo with null and false fields is returned instead of
                // null, so callers can tell it apart from a failed request.
                if (ex.Code == 10)
                {
                    return new LicenseInfo(null, null, false, null, null, false); // this is an old server
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to check server compatibility!");
                return null;
            }

            return result;
        }

        /// <summary>
        /// Updates the error state of a transfer on the server.
        /// </summary>
        /// <param name="transferErrorObject"></param>
        public static void UpdateTransferErrorObject(Cryptshare.API.Client client, TransferError transferErrorObject, string trackingID)
        {
            log.Info("Started to transfer error object...");
            try
            {
                if (client == null)
                    throw new ArgumentNullException("client");
                // Failures are only logged; the caller gets no sign of whether the server accepted
                // the update.
                client.UpdateTransferError(trackingID, transferErrorObject);
            }
            catch (CryptshareServerException ex)
            {
                log.Warn(ex, "Failed to update transfer error object!");
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to update transfer error object!");
            }
        }

        /// <summary>
        /// Returns true if server version is compatible. Note that it returns null if server version could not be determined.
        /// </summary>
        /// <returns></returns>
        public static bool? CheckServerCompatibility(string url)
        {
            String htmlPageContent = "";

            log.Info("Started to check server compatibility for: " + url);

            try
            {
                // Concat url with client version
                url += "/Compatibility?version=5.2.0.0&product=client.outlook";
                log.Trace("Complete request url: " + url);

                // Request returns true or false if the client type is compatible with the server
                var req = (HttpWebRequest)WebRequest.Create(url);
                // Redirects are not followed, so the body of the first response is the one that
                // gets checked.
                req.AllowAutoRedirect = false;
                using (var resp = req.GetResponse())
                {
                    // Reads the whole body as text; only its content decides the result, not the
                    // status code.
                    htmlPageContent = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                }

                // An empty body counts as unknown and gives null rather than false, as does any
                // exception below.
                if (string.IsNullOrEmpty(htmlPageContent))
                {
                    log.Trace("Request result is null or empty!");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to check server compatibility!");
                return null;
            }

            // Case-insensitive search for "true" anywhere in the body: a body of "True" gives
            // index 0 and so true, while "false" gives -1 and so false.
            return htmlPageContent.IndexOf("true", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns the server time zone.
        /// </summary>
        public static string GetServerTime(Cryptshare.API.Client client)
        {
            // The empty string is the failure value, returned when the client is null or the
            // request fails.
            string result = "";
            log.Info("Started to get server time...");
            try
            {
                if (client == null)
                    throw new ArgumentNullException("client");
                // Only the ServerTimeZone field of the server data is kept.
                result = client.RequestServerData().ServerTimeZone;
                log.Trace("Server time request result: {0}.", result);
            }
            catch (CryptshareServerException ex)
            {
                log.Warn(ex, "Failed to get server time zone difference!");
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to get server time zone difference!");
            }

            return result;
        }

        /// <summary>
        /// SSL Certificate is disabled for a certain timeperiod. This function checks the timeperiod and the property.
        /// </summary>
        /// <returns></returns>
        public static void DeactivateSslEncryptionForMinutes(TimeSpan interval)
        {
            log.Info(String.Format("Started to deactivate SSL encryption for minutes (timespan: {0})...", interval));

            // A second call while a period is running is ignored, so it neither extends nor
            // shortens the running interval.
            if (_deactivateSslForTime.IsEnabled == false)
            {
                // Validation is relaxed at once, before the timer is even started.
                ActivateSslEncryption(false);
                // DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so
                // this needs to run on a thread with a running dispatcher, such as the UI thread.
                _deactivateSslForTime = new DispatcherTimer();
                // Example: TimeSpan.FromMinutes(5) keeps the relaxed check for five minutes, after
                // which the first tick restores it.
                _deactivateSslForTime.Interval = interval;

                log.Trace("DispatcherTimer start now.");
                _deactivateSslForTime.Start();
                _deactivateSslForTime.Tick += (sender, e) => // this will called after timespan
                {
                    log.Trace("DispatcherTimer has reached end. Activate SSL Encryption again.");
                    // Stopping first lets the handler run once per period and sets IsEnabled back
                    // to false, so the next call can start a new period.
                    _deactivateSslForTime.Stop();
                    ActivateSslEncryption(true);
                };
            }
        }

        /// <summary>
        /// True restores the framework's default certificate check by clearing the process-wide
        /// callback; false adds a callback that also lets certificates with errors pass for the
        /// hosts of configured accounts, for every HttpWebRequest in the process.
        /// </summary>
        public static void ActivateSslEncryption(bool value)
        {
            log.Trace("Activated SSL encryption: {0}.", value);

            if (value)
            {
                // Assigning null removes all handlers, including every one added by earlier calls
                // with false.
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback((sender, cert, chain, sslPolicyErrors) =>
                {
                    // only the Cryptshare servers of the user accounts are accepted without a valid certificate
                    var request = sender as HttpWebRequest;
                    // Example: if an account's ServerUrl parses as an absolute URI with host H, a
                    // request to H in any letter case is accepted despite policy errors; other
                    // hosts, or senders that are not HttpWebRequest, pass only without errors.
                    // Accounts are read at validation time, so accounts added later count too.
                    return sslPolicyErrors == SslPolicyErrors.None || (request != null && PersistentDataModelUserSettings.Instance.UserAccounts.Any(account =>
                        Uri.TryCreate(account.ServerUrl, UriKind.Absolute, out var serverUri) && String.Equals(serverUri.Host, request.Address.Host, StringComparison.OrdinalIgnoreCase)));
                });
            }
        }

        /// <summary>
        /// Set the reachablility on a proxy server.
        /// </summary>
        public static void SetProxyServerReachability(ProxyTypes type, string proxyUrl, int port, string username, string password)
        {
            // Any error, such as a failed decryption, is logged and leaves the previous
            // DefaultWebProxy in place, because the assignment is the last step of each branch.
            try
            {
                log.Info(string.Format("Start to set proxy server reachability ProxyType: {0} proxyUrl: {1} port: {2}", type, proxyUrl, port));
                if (type == ProxyTypes.DefinedProxy)
                {
                    // Both stored credentials are decrypted with the same key hashed from
                    // AlphaNumericSequence and a fixed salt; the emptiness checks below test the
                    // encrypted inputs, not these results.
                    String passwordString = EncryptionHelper.DecryptMessage(password, EncryptionHelper.GenerateHashWithSalt(DynamicDataModelTransferManagerList.Instance.AlphaNumericSequence, "PROXY_CREDENTIAL_KEY_PLACEHOLDER"));
                    String usernameString = EncryptionHelper.DecryptMessage(username, EncryptionHelper.GenerateHashWithSalt(DynamicDataModelTransferManagerList.Instance.AlphaNumericSequence, "PROXY_CREDENTIAL_KEY_PLACEHOLDER"));
                    var proxy = new WebProxy(proxyUrl, port);

                    // Outcomes: username only gives that user with an empty password, both give
                    // both, and no username gives no credentials even when a password is set.
                    if (!String.IsNullOrEmpty(username) && String.IsNullOrEmpty(password))
                    {
                        proxy.Credentials = new NetworkCredential(usernameString, "");
                    }

                    if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                    {
                        proxy.Credentials = new NetworkCredential(usernameString, passwordString);
                    }

                    log.Debug("Set DefaultWebProxy to DefinedProxy");
                    // DefaultWebProxy applies to later WebRequest objects that don't set their own
                    // Proxy, including the ones in CheckServerCompatibility and
                    // CheckServerAvailabilitySync.
                    WebRequest.DefaultWebProxy = proxy;
                    return;
                }

                if (type == ProxyTypes.SystemProxy) // type == ProxyTypes.SystemProxy
                {
                    var loadedProxy = WebRequest.GetSystemWebProxy();
                    // Uses the system proxy settings with the logged-on user's default
                    // credentials.
                    loadedProxy.Credentials = System.Net.CredentialCache.DefaultCredentials; // now the app uses Windows credentials
                    if (loadedProxy.Credentials == null)
                    {
                        MessageBox.Show("ASK FOR CREDENTIALS");
                    }

                    log.Debug("Set DefaultWebProxy to SystemProxy");
                    WebRequest.DefaultWebProxy = loadedProxy;
                    return;
                }

                // type == ProxyTypes.NoProxy
                log.Debug("Set DefaultWebProxy to NoProxy");
                // A null DefaultWebProxy makes requests connect directly; any type other than the
                // two above ends here.
                WebRequest.DefaultWebProxy = null;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to set proxy server reachability!");
            }
        }

        /// <summary>
        /// Checks the server availability async.
        /// </summary>
        public static void CheckServerAvailabilityAsync(string host, int port, int timeout = 15000, Action<bool, bool?, bool, string, LicenseInfo> callback = null, AccountSettingsObj accSettingsObject = null)
        {
            //default value
            bool? isServerCompatible = true;
            // Both locals are written by DoWork on the worker thread and read in
            // RunWorkerCompleted, which is raised after DoWork finishes, so the callback sees
            // their final values.
            LicenseInfo licenseInfo = null;

            // The lock covers only URI validation and starting the worker; the network work runs
            // afterwards outside it, so several checks can still run in parallel.
            lock (_locker)
            {
                // An invalid URI returns silently: no worker starts and the callback is never
                // invoked.
                if (!StringHelper.IsValidUri(host))
                    return;

                var worker = new BackgroundWorker();

                worker.DoWork += (sender, e) =>
                {
                    // Compatibility, license and reachability are checked one after another, each
                    // as a blocking request on the worker thread.
                    isServerCompatible = CheckServerCompatibility(host);
                    // The license check builds a new client from the account's own ServerUrl, not
                    // from host; without account settings it is skipped and licenseInfo stays
                    // null.
                    if (accSettingsObject != null && !string.IsNullOrEmpty(accSettingsObject.ServerUrl))
                    {
                        licenseInfo = ValidateServerLicense(ControllerServerIOStatic.GenerateClient(accSettingsObject));
                    }
                    log.Trace("Started check server reachability ASYNC...");
                    // The CustomConnectionResult becomes e.Result for the completion handler.
                    e.Result = CheckServerAvailabilitySync(host, port, timeout);
                };

                // BackgroundWorker raises this on the synchronization context current at
                // RunWorkerAsync, so a call from the UI thread lets the callback touch the UI.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Cancelled)
                        log.Debug("RunWorkerCompleted: Canceled!");
                    else if (e.Error != null)
                    {
                        log.Error("Error in RunWorker: " + e.Error.Message);
                        callback?.Invoke((e.Result as CustomConnectionResult).Result, isServerCompatible, (e.Result as CustomConnectionResult).Redirected, e.Error.Message + "\n" + (e.Result as CustomConnectionResult).Msg, licenseInfo);
                    }
                    else
                    {
                        // Callback arguments in order: reachable, compatible (null when unknown),
                        // redirected from HTTP to HTTPS, status or error message, and license info
                        // (null when not checked or failed).
                        callback?.Invoke((e.Result as CustomConnectionResult).Result, isServerCompatible, (e.Result as CustomConnectionResult).Redirected, (e.Result as CustomConnectionResult).Msg, licenseInfo);
                        log.Trace("Finished to check server reachability ASYNC!");
                    }
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Checks the server availability.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static CustomConnectionResult CheckServerAvailabilitySync(string host, int port, int timeout = 15000, AccountSettingsObj accSettingsObj = null)
        {
            log.Info("Started to check server availability Sync...");
            // Always returned and never null; every path sets Result, Msg and the global
            // ServerAvailability flag.
            CustomConnectionResult resultClass = new CustomConnectionResult();

            try
            {
                // The request goes to the ClientServiceUrl that WebServiceUri derives from host,
                // not to host itself.
                var serviceUri = new WebServiceUri(host);
                var req = (HttpWebRequest)WebRequest.Create(serviceUri.ClientServiceUrl);
                // Timeout is in milliseconds: the default 15000 gives up after 15 seconds with a
                // WebException whose message becomes Msg.
                req.Timeout = timeout;
                // Redirects are followed so that the final scheme can be compared below.
                req.AllowAutoRedirect = true;
                req.Method = "GET";

                log.Trace("Start GetResponse()");
                using (var resp = (HttpWebResponse)req.GetResponse())
                {
                    // RequestUri keeps the original address while ResponseUri is where the
                    // redirects ended. Example: an http request ending at https sets Redirected,
                    // and the throw below is caught by the general catch, giving Result false with
                    // the translated text; http to http and https to https succeed.
                    if (req.RequestUri.Scheme.ToLower().Equals("http") && resp.ResponseUri.Scheme.ToLower().Equals("https")) // if your server is http and it redirects to https
                    {
                        log.Warn("Server availability URL redirect was detected!");
                        resultClass.Redirected = true;
                        throw new Exception(LanguageDictionary.Current.Translate<string>("ExceptionDescriptionRedirect", "Text"));
                    }
                    resultClass.Result = true;
                    resultClass.Msg = resp.StatusDescription;
                    // Global availability flag for the rest of the application, set on every
                    // outcome of this method.
                    DynamicDataModelSystemState.Instance.ServerAvailability = true;

                    log.Trace("Response is valid. CustomConnectionResult: " + resultClass.Msg + " ServerAvailability = true");

                    resp.Close();

                    return resultClass;
                }
            }
            catch (WebException ex)
            {
                log.Warn(ex, "Failed to check server availability Sync!");
                resultClass.Result = false;

                // Certificate failures get a translated message instead of the framework's text;
                // ActivateSslEncryption(false) lets configured hosts pass this check.
                if (ex.Status == WebExceptionStatus.TrustFailure)
                {
                    resultClass.Msg = LanguageDictionary.Current.Translate<string>("ExceptionDescriptionSslFailure", "Text");
                }
                else
                {
                    resultClass.Msg = ex.Message;
                }

                DynamicDataModelSystemState.Instance.ServerAvailability = false;
                log.Trace("Response is not valid (WebException). CustomConnectionResult: " + resultClass.Msg + " ServerAvailability = false");

                return resultClass;
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to check server availability Sync!");
                resultClass.Result = false;
                resultClass.Msg = ex.Message;
                DynamicDataModelSystemState.Instance.ServerAvailability = false;
                log.Trace("Response is not valid (Exception). CustomConnectionResult: " + resultClass.Msg + " ServerAvailability = false");
                return resultClass;
            }
        }

        /// <summary>
        /// Returns true if operation is suceded
        /// </summary>
        public static bool GetLanguagePacksFromServerSync()
        {
            // Collects languages seen on any account processed so far, so pruning for a later
            // account keeps languages offered by an earlier one.
            List<String> availableServerLangs = new List<string>();
            foreach (var account in PersistentDataModelUserSettings.Instance.UserAccounts)
            {
                try
                {
                    // Cleared first so the account's list holds only what this call finds, and
                    // stays empty when the request fails.
                    account.ServerLanguagePacks.Clear();
                    log.Trace("Start to get language packs from server sync...");
                    // Accounts without a server URL are skipped and keep an empty list.
                    if (!string.IsNullOrEmpty(account.ServerUrl))
                    {
                        Client client = null;
                        CS4OutlookConnection connection = new CS4OutlookConnection(new WebServiceUri(account.ServerUrl));
                        try
                        {
                            client = new Client(account.EMailAddress, connection, PersistentDataModelUserSettings.Instance.ClientStoreLocation, ProtectionScope.Machine);
                        }
                        catch (ClientException ex)
                        {
                            // If the client store cannot be opened, the store file is deleted and
                            // the client built once more; a second failure goes to the outer catch
                            // and the loop moves on.
                            log.Warn(ex, "An Cryptshare.API Client Exception was thrown. The client.store will be reinitiated.");
                            File.Delete(Path.Combine(PersistentDataModelUserSettings.Instance.ClientStoreLocation, "client.store"));
                            client = new Client(account.EMailAddress, connection, PersistentDataModelUserSettings.Instance.ClientStoreLocation, ProtectionScope.Machine);
                        }

                        // The trailing slash lets file paths be built by plain concatenation, so
                        // de-DE becomes languages/de-DE.xml under the app data folder.
                        string path = Path.Combine(controllers.ApplicationPathController.GetAppDataFolder(), "languages/");
                        log.Trace("Start to get available language packs from {0} ...", account.ServerUrl);
                        System.Collections.Generic.ICollection<LanguagePack> languagePacks = null;
                        try
                        {
                            languagePacks = client.RequestLanguagePacks();
                        }
                        catch (ClientException ex)
                        {
                            log.Warn(ex, "Failed to request language pack!");

                            // For these two codes the whole method returns false at once, skipping
                            // the remaining accounts and the pruning; other failures leave
                            // languagePacks null and skip only this account.
                            if (ex.Code == 330 || ex.Code == 5000)
                            {
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex, "Failed to request language pack!");
                            log.Trace("Did not found language packages on server {0} for version {1}!", account.ServerUrl, "21.0");
                        }
                        if (languagePacks != null)
                        {
                            foreach (var languagePack in languagePacks)
                            {
                                // The server timestamp as Unix seconds cast to int; it is compared
                                // with the stored TimeStamp to decide re-downloads.
                                int lastUpdate = (int)TimeHelper.ConvertToUnixTime(languagePack.LastUpdate);
                                log.Trace("Culture {0} || Update {1} || Version {2}", languagePack.Language, lastUpdate, languagePack.Version);
                                // A culture name such as "de-DE" serves as the key in
                                // AvailableGuiLanguages and as the file name.
                                string language = languagePack.Language.TextInfo.CultureName;

                                log.Trace("Add culture '{0}' to languagepacks ...", language);
                                account.ServerLanguagePacks.Add(language);
                                // Deduplicates across accounts; account.ServerLanguagePacks gets
                                // one entry per pack.
                                if (!availableServerLangs.Contains(language))
                                {
                                    availableServerLangs.Add(language);
                                }

                                // Three cases follow: a known language without a file is
                                // downloaded, a known one with a file only when newer, and an
                                // unknown one is added and downloaded.
                                if (PersistentDataModelUserSettings.Instance.AvailableGuiLanguages.ContainsKey(language))
                                {
                                    // With the file missing, the stored record is overwritten and
                                    // the file fetched, whatever the versions say.
                                    if (!File.Exists(path + language + ".xml"))
                                    {
                                        // Invariant number format reads "1.5" as 1.5 even under a
                                        // culture with a comma separator; a non-numeric version
                                        // throws FormatException, ending this account in the outer
                                        // catch.
                                        PersistentDataModelUserSettings.Instance.AvailableGuiLanguages[language] = new LangValuePair(float.Parse(languagePack.Version, CultureInfo.InvariantCulture.NumberFormat), lastUpdate);
                                        log.Trace("Start to request language pack file and save {0}...", languagePack.Language);

                                        try
                                        {
                                            byte[] xml = client.RequestLanguagePackFile("lang.xml", languagePack.Language);
                                            log.Trace("Write to disk: " + path + language + ".xml");
                                            File.WriteAllBytes(path + language + ".xml", xml);
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Warn(ex, "Failed to requesting language pack!");
                                        }

                                        log.Trace("Finished to request language pack file and save.", languagePack.Language);
                                    }
                                    else
                                    {
                                        // Example: stored 1.0 at 1000 and server 1.0 at 2000 give
                                        // 1.0 <= 1.0 and 1000 < 2000, so it is re-downloaded;
                                        // server 1.2 at 1000 is kept because the timestamp is not
                                        // newer. A stored version above the server's is never
                                        // replaced.
                                        if (PersistentDataModelUserSettings.Instance.AvailableGuiLanguages[language].Version <= float.Parse(languagePack.Version, CultureInfo.InvariantCulture.NumberFormat) && PersistentDataModelUserSettings.Instance.AvailableGuiLanguages[language].TimeStamp < lastUpdate)
                                        {
                                            // The record is written before the download, so it
                                            // holds the server's version and timestamp even when
                                            // the download fails.
                                            PersistentDataModelUserSettings.Instance.AvailableGuiLanguages[language] = new LangValuePair(float.Parse(languagePack.Version, CultureInfo.InvariantCulture.NumberFormat), lastUpdate);
                                            log.Trace("Start to request language pack file and save {0}...", languagePack.Language);

                                            try
                                            {
                                                byte[] xml = client.RequestLanguagePackFile("lang.xml", languagePack.Language);
                                                log.Trace("Write to disk: " + path + language + ".xml");
                                                File.WriteAllBytes(path + language + ".xml", xml);
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Warn(ex, "Failed to requesting language pack!");
                                            }

                                            log.Trace("Finished to request language pack file and save.", languagePack.Language);
                                        }
                                    }
                                }
                                else
                                {
                                    // Add cannot hit a duplicate key here because ContainsKey
                                    // returned false.
                                    PersistentDataModelUserSettings.Instance.AvailableGuiLanguages.Add(language, new LangValuePair(float.Parse(languagePack.Version, CultureInfo.InvariantCulture.NumberFormat), lastUpdate));
                                    log.Trace("Started to request language pack file and save {0}...", languagePack.Language);

                                    try
                                    {
                                        byte[] xml = client.RequestLanguagePackFile("lang.xml", languagePack.Language);
                                        log.Trace("Write to disk: " + path + language + ".xml");
                                        File.WriteAllBytes(path + language + ".xml", xml);
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Warn(ex, "Failed to requesting language pack!");
                                    }

                                    log.Trace("Finished to request language pack file and save {0}!", languagePack.Language);
                                }
                            }

                            // Keys are collected first because removing from a Dictionary while
                            // enumerating it throws InvalidOperationException.
                            List<string> deleteLanguagesInList = new List<string>();
                            foreach (KeyValuePair<string, LangValuePair> entry in PersistentDataModelUserSettings.Instance.AvailableGuiLanguages)
                            {
                                // Only the GUI language entries are removed; files already written
                                // stay on disk.
                                if (!availableServerLangs.Contains(entry.Key))
                                {
                                    deleteLanguagesInList.Add(entry.Key);
                                }
                            }

                            foreach (string deleteLanguage in deleteLanguagesInList)
                            {
                                log.Trace("Remove culture " + deleteLanguage + " which were not found anymore via compare lists");
                                PersistentDataModelUserSettings.Instance.AvailableGuiLanguages.Remove(deleteLanguage);
                            }
                        }
                    }

                    log.Trace("Finished to get language packs from server sync!");
                }
                catch (Exception ex)
                {
                    // Logged per account; the loop continues and the method still returns true.
                    log.Error(ex, "Failed to get language packs from server!");
                }
            }
            // True on every path except the early return above; it does not mean each account
            // succeeded.
            return true;
        }

        /// <summary>
        /// Returns the terms of use as a string.
        /// </summary>
        public static String GetTermsOfUseFromServer(Cryptshare.API.Client client, String lang)
        {
            lock (s_getTermsOfUseLock)
            {
                // The empty string is returned when the client or lang is null, the culture name
                // is unknown (CultureNotFoundException), or the request fails.
                string result = "";

                try
                {
                    log.Trace("Start to get terms of use from server ...");
                    if (client == null)
                        throw new ArgumentNullException("client");

                    TermsOfUse termsOfUse = client.RequestTermsOfUse();
                    var culture = CultureInfo.GetCultureInfo(lang);
                    // GetClosestMatch picks the text for this culture from the server's
                    // per-language texts.
                    result = termsOfUse.TextByLanguage.GetClosestMatch(culture);
                    log.Trace("Finished to get terms of use from server.");
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Failed to get terms of use from server!");
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the template as a dict.
        /// </summary>
        public static IDictionary<System.Collections.Generic.ICollection<string>, string> GetMailTemplateFromServer(Cryptshare.API.Client client, string title, Cryptshare.API.EmailFormat type, string culture, IDictionary<ICollection<string>, ICollection<TemplateReplacement>> replacementsRequest)
        {
            IDictionary<System.Collections.Generic.ICollection<string>, string> dictResult = null;
            try
            {
                log.Info("Started to get template from {0} server ...", title);
                if (client == null)
                    throw new ArgumentNullException("client");

                // CreateSpecificCulture turns a neutral name such as "de" into a specific culture
                // such as "de-DE" before the request.
                CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture(culture);
                dictResult = client.RequestEmailTemplate(title, replacementsRequest, cultureInfo, type);
                log.Debug("Finished to get template from {0} server!", title);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to get mail template from server!");
                // Unlike the getters above, failures reach the caller after logging.
                throw;
            }
            return dictResult;
        }

        /// <summary>
        /// Revokes a transfer on the server
        /// </summary>
        public static bool RevokeTransfer(Cryptshare.API.Client client, string trackingId)
        {
            try
            {
                log.Info("Started to revoke transfer with tracking id '" + trackingId + "'...");

                Args.AsRequired(trackingId, "trackingId");
                Args.AsRequired(client, "client");

                // True comes back only on success; any failure, including bad arguments, is logged
                // and rethrown, so false is never returned.
                client.RevokeTransfer(trackingId, false, false, null);
                log.Debug("Finished to revoke transfer with tracking id '" + trackingId + "'.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to revoke transfer with tracking ID '" + trackingId + "'.");
                throw;
            }
        }

        /// <summary>
        /// Generetes a code for quick recovery.
        /// </summary>
        public static String GenerateQuickRecoveryCode(Cryptshare.API.Client client)
        {
            string quickCode = "";

            log.Info("Started to generate quick recovery code...");
            try
            {
                if (client == null)
                    throw new ArgumentNullException("client");
                // Non-server failures, including a null client, go to
                // ControllerExceptionsStatic.ProcessException instead of the caller, and the empty
                // string is returned.
                quickCode = client.GenerateQuickActivationCode();
            }
            catch (CryptshareServerException ex)
            {
                // Example: server code 42 gives the dictionary key "ServerException_42", whose
                // translated text is logged before rethrowing.
                string errorCode = "ServerException_" + ex.Code.ToString();

                log.Error(ex, LanguageDictionary.Current.Translate<string>(errorCode, "Text"));
                throw;
            }
            catch (Exception ex)
            {
                ControllerExceptionsStatic.ProcessException(ex, null);
            }

            return quickCode;
        }

        /// <summary>
        /// Regenerete a key with a code for quick recovery.
        /// </summary>
        public static bool ApplyQuickRecoveryCode(Cryptshare.API.Client client, string token)
        {
            // Only ever returned as true; every failure, including an empty token, is rethrown.
            bool result = false;
            log.Info("Started to apply quick recovery code...");
            try
            {
                if (client == null)
                    throw new ArgumentNullException("client");

                // This text is passed as the ArgumentNullException parameter name.
                if (String.IsNullOrEmpty(token))
                    throw new ArgumentNullException("QUICK activation code is null or empty.");

                client.ApplyQuickActivationCode(token);
                result = true;
            }
            catch (CryptshareServerException ex)
            {
                string errorCode = "ServerException_" + ex.Code.ToString();
                log.Error(ex, LanguageDictionary.Current.Translate<string>(errorCode, "Text"));
                throw;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to apply quick recovery code!");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns a dictionary containing the email addresses and states for a list of QUICK users.
        /// </summary>
        internal static IDictionary<string, Cryptshare.API.QuickConnectionState> CheckQuickConnectionStates(Cryptshare.API.Client client, List<String> userEmailAddresses)
        {
            log.Info("Started to check quick connection state...");
            IDictionary<string, QuickConnectionState> quickConnectionState = null;
            try
            {
                if (client == null)
                    throw new ArgumentNullException("client");

                // A null or empty list is rejected before any server request is made.
                if (userEmailAddresses == null || userEmailAddresses.Count <= 0)
                    throw new ArgumentException("The list of email addresses must not be null or empty.");

                quickConnectionState = client.RequestQuickConnectionStates(userEmailAddresses);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to check QUICK connection state!");
                throw;
            }

            return quickConnectionState;
        }

        /// <summary>
        /// Enables email address confirmation for QUICK registration
        /// </summary>
        internal static void EnableVerificationForQuick(Cryptshare.API.Client client)
        {
            log.Info("Started to enable verfication for quick...");
            try
            {
                // Errors are logged and rethrown so the caller decides how to react.
                client.EnableVerificationForQuick();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to enable verification for QUICK!");
                throw;
            }
        }

        /// <summary>
        /// Requests a reactivation key from the server to reactivate QUICK on the server, if the old key is lost (manual action).
        /// </summary>
        internal static void ResetQuickState(Cryptshare.API.Client client)
        {
            log.Info("Started to reset quick state...");
            try
            {
                // Same pattern: the server call's errors are logged and rethrown.
                client.ResetQuickState();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to reset QUICK state!");
                throw;
            }
        }

        /// <summary>
        /// Gets the CheckVerificationResult from Server
        /// </summary>
        internal static CheckVerificationResult GetVerificationState(Cryptshare.API.Client client)
        {
            log.Info("Started to get Verification State...");
            try
            {
                // The server's verification result is returned unchanged; errors are logged and
                // rethrown.
                return client.CheckVerification();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to get verification state!");
                throw;
            }
        }

        /// <summary>
        /// Requests the quick state of recipient (must not be owner or sender)
        /// </summary>
        internal static RecipientQuickState RequestRecipientQuickState(IClient client, string transferId)
        {
            log.Info("Started to request recipient quick state...");
            try
            {
                // Takes the IClient interface rather than the concrete Client used by the other
                // methods.
                return client.RequestRecipientQuickState(transferId);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to request recipient QUICK state!");
                throw;
            }
        }

        /// <summary>
        /// Gets the verification automatically timespan from server client settings
        /// </summary>
        internal static int GetVerificationTimeSpan(Cryptshare.API.Client client)
        {
            log.Info("Started to get verification time span...");
            try
            {
                var clientSettings = GetClientSettingsFromServer(client);

                // Convert.ToInt16 limits the setting to -32768..32767; a larger value throws
                // OverflowException, which is logged and rethrown, and the result is widened to
                // int.
                return Convert.ToInt16(clientSettings["automaticVerificationTimespan"].Value);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to request recipient QUICK state!");
                throw;
            }
        }

        /// <summary>
        /// Returns null rather than throwing for a null account, an empty e-mail address or server
        /// URL, or a failed construction, so callers must check for null.
        /// </summary>
        public static Cryptshare.API.Client GenerateClient(AccountSettingsObj accountSettingsObj)
        {
            Cryptshare.API.Client client = null;
            log.Info("Started to generate client...");
            try
            {
                if (accountSettingsObj == null)
                    throw new ArgumentNullException("accountSettingsObj");

                if (String.IsNullOrEmpty(accountSettingsObj.EMailAddress))
                    throw new ArgumentNullException("The email address may not be null or empty.");

                if (String.IsNullOrEmpty(accountSettingsObj.ServerUrl))
                    throw new ArgumentNullException("The server URL may not be null or empty.");

                CS4OutlookConnection connection = new CS4OutlookConnection(new WebServiceUri(accountSettingsObj.ServerUrl));
                // The client keeps its store at ClientStoreLocation with machine protection scope;
                // unlike GetLanguagePacksFromServerSync, a store failure is not retried here.
                client = new Client(accountSettingsObj.EMailAddress, connection, PersistentDataModelUserSettings.Instance.ClientStoreLocation, ProtectionScope.Machine);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to generate a client!");
            }

            return client;
        }

        /// <summary>
        /// Convenience overload; the inner overload already returns null on failure, so this catch
        /// only covers building the settings object.
        /// </summary>
        internal static Cryptshare.API.Client GenerateClient(String emailAddress, String serverUrl)
        {
            log.Info("Started to generate client for emailAdress: " + emailAddress + " serverUrl: " + serverUrl);
            try
            {
                var accountSettings = new AccountSettingsObj { EMailAddress = emailAddress, ServerUrl = serverUrl };
                return GenerateClient(accountSettings);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to generate a client!");
                return null;
            }
        }
    }
}
