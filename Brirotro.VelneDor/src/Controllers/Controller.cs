/*
 * Turns command-line arguments into a list of file paths and opens a new Outlook mail draft that
 * stores those paths in a text user property. ProcessArguments splits the arguments into a cleanup
 * flag and paths, expanding folders into their files through AddFilePathOrFolderContent.
 * CreateMail then gets an Outlook Application from GetOutlookApplicationObject, which attaches to
 * a running Outlook or starts one and logs on. The flag lives in the static _cleanUp, so
 * ProcessArguments must run before CreateMail; when it is set, CreateMail writes a hidden marker
 * file named after the draft's EntryID.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Exception = System.Exception;

namespace Brirotro.VelneDor.Controllers
{
    public class Controller
    {
        /// <summary>
        /// Joined between the folder path and the EntryID to form the marker file name, e.g.
        /// "C:\docs\" and "00AB" give "C:\docs\#CS4O#00AB".
        /// </summary>
        internal const string ENTRYID_MAPPING_PREFIX = "#CS4O#";
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Written by ProcessArguments and read later by CreateMail; with several boolean
        /// arguments, the last one wins.
        /// </summary>
        private static bool _cleanUp = false;

        internal static void CreateMail(List<string> pathList)
        {
            log.Trace("CreateMail START");

            Microsoft.Office.Interop.Outlook.Application outlookApp = null;
            MailItem newMail = null;
            UserProperty userProp = null;
            try
            {
                outlookApp = GetOutlookApplicationObject();

                if (outlookApp != null)
                {
                    newMail = outlookApp.CreateItem(OlItemType.olMailItem) as MailItem;
                    if (newMail != null)
                    {
                        // Saving first gives the draft an EntryID, which the marker file name
                        // below depends on.
                        newMail.Save();
                        if (_cleanUp)
                            SaveMappingIdIntoTmpFolder(Path.GetDirectoryName(pathList[0]) + @"\", newMail.EntryID);
                        // Adds a text property that is not added to folder fields; each path is
                        // appended below.
                        userProp = newMail.UserProperties.Add(@"CS4OPROPS", OlUserPropertyType.olText, false, 1);
                        foreach (var path in pathList)
                        {
                            // Each path gets a trailing semicolon, so "a.txt" and "b.txt" become
                            // "a.txt;b.txt;".
                            userProp.Value += (path + ";");
                        }
                        log.Info("Added USERPROPS to mail item: {0}", userProp.Value.ToString());
                        newMail.Display(Type.Missing);
                    }
                }
                else
                    throw new Exception("Outlook application was not found.");
            }
            finally
            {
                // Releases the COM wrappers in reverse order of acquisition, even when a step
                // above throws.
                if (userProp != null)
                    Marshal.ReleaseComObject(userProp);
                if (newMail != null)
                    Marshal.ReleaseComObject(newMail);
                if (outlookApp != null)
                    Marshal.ReleaseComObject(outlookApp);
            }

            log.Trace("CreateMail STOP");
        }

        /// <summary>
        /// Returns the cleanup flag and the expanded paths. A missing or unreadable path expands to
        /// nothing rather than failing.
        /// </summary>
        internal static Tuple<bool, List<string>> ProcessArguments(string[] args)
        {
            log.Trace("ProcessArguments START");

            List<string> pathList = new List<string>();

            if (args.Length == 0)
                throw new ArgumentException("No arguments were found.");

            // With exactly one argument, a boolean alone is not enough: ["true"] reaches the throw
            // below, while ["C:\a.txt"] returns ([C:\a.txt], false).
            if (args.Length <= 1)
            {
                try
                {
                    _cleanUp = Convert.ToBoolean(args[0]);
                }
                catch (Exception) /// When first argument is not a boolean, thow it as a filepath
                {
                    _cleanUp = false;
                    if (!string.IsNullOrEmpty(args[0]))
                    {
                        pathList.AddRange(AddFilePathOrFolderContent(args[0]));
                        log.Info("Result list add item: {0}", args[0]);
                    }
                    // Returns early, so the cleanup log line at the end is skipped on this path.
                    return new Tuple<bool, List<string>>(_cleanUp, pathList);
                }
                throw new ArgumentException("Path argument or overwrite argument is missing.");
            }
            else
            {
                // Every argument that converts to a bool overwrites the flag, and all others are
                // paths, e.g. ["false", "C:\dir", "true"] gives true plus the files of C:\dir.
                foreach (string arg in args)
                {
                    try
                    {
                        _cleanUp = Convert.ToBoolean(arg);
                        continue;
                    }
                    catch
                    {
                        log.Warn("Expected item to be boolean, but got '" + arg + "'.");
                    }
                    if (!string.IsNullOrEmpty(arg))
                    {
                        pathList.AddRange(AddFilePathOrFolderContent(arg));
                        log.Info("Result list add item: {0}", arg);
                    }
                }
                // Also throws when every argument was a boolean or every path failed to expand.
                if (!(pathList.Count > 0))
                    throw new ArgumentException("Empty strings will are no valid arguments.");
            }
            log.Info("Cleanup result: {0}", _cleanUp);
            log.Trace("ProcessArguments STOP");
            return new Tuple<bool, List<string>>(_cleanUp, pathList);
        }

        /// <summary>
        /// A directory yields its top-level files only, and a file yields itself. Any error, such
        /// as a missing path, is logged and yields an empty list.
        /// </summary>
        private static List<string> AddFilePathOrFolderContent(string input)
        {
            List<string> tmpPathList = new List<string>();

            try
            {
                // Get attributes of file system entry or throw 
                FileAttributes attr = System.IO.File.GetAttributes(input);

                //detect whether its a directory or file
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    var files = System.IO.Directory.GetFiles(input);
                    tmpPathList.AddRange(files);
                }
                else
                {
                    tmpPathList.Add(input);
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Add File Path Or Folder Content Exception");
            }
            return tmpPathList;
        }

        private static void StartOutlook()
        {
            log.Trace("StartOutlook START");
            var oStart = new ProcessStartInfo("Outlook.exe");
            oStart.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(oStart);
            // Polls every 500 ms until an OUTLOOK process appears or 60000 ms have passed (at most
            // 120 polls), then returns either way without signalling a timeout.
            for (var waited = 0; !Process.GetProcessesByName( "OUTLOOK").Any() && waited < 60000; waited += 500)
                Thread.Sleep( 500);
            log.Trace("StartOutlook STOP");
        }

        /// <summary>
        /// The caller owns the returned object and must release it, as CreateMail does.
        /// </summary>
        internal static Microsoft.Office.Interop.Outlook.Application GetOutlookApplicationObject()
        {
            log.Trace("GetOutlookApplicationObject START");

            Microsoft.Office.Interop.Outlook.Application app = null;
            NameSpace olNameSpace;

            if (Process.GetProcessesByName("OUTLOOK").Any())
            {
                try
                {
                    // Attaches to the instance in the running object table. If that fails, control
                    // falls through to start Outlook, and the wait loop there ends at once because
                    // a process already exists.
                    app = Marshal.GetActiveObject( @"Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
                    return app;
                }
                catch (Exception ex)
                {
                    log.Info(ex, "No active Outlook process found; launching Outlook...");
                }
            }

            // If not, start it
            StartOutlook();
            // Creates the Application through COM after the launch, then logs on to MAPI with the
            // default profile and no dialog or new-session choice.
            app = new Microsoft.Office.Interop.Outlook.Application();
            olNameSpace = app.GetNamespace( @"MAPI");
            // Need to sign in, even though we don't do anything other than create a mailitem
            olNameSpace.Logon( @"", @"", System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            olNameSpace = null;

            log.Trace("GetOutlookApplicationObject STOP");
            return app;
        }

        /// <summary>
        /// tempPath must already end with a separator because it is concatenated directly. An
        /// existing marker file is left untouched and the same path is returned.
        /// </summary>
        internal static string SaveMappingIdIntoTmpFolder(string tempPath, string entryId)
        {
            log.Trace("SaveMappingIdIntoTmpFolder START");
            var tempFilePath = tempPath + ENTRYID_MAPPING_PREFIX + entryId;
            var tempDir = tempPath;

            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
                log.Info("Create directory: {0}", tempDir);
            }
            if (File.Exists(tempFilePath) == false)
            {
                log.Info("Create file START: {0}", tempFilePath);
                FileStream fs = File.Create(tempFilePath);
                // The file is created empty and only marked hidden; its name alone carries the
                // EntryID.
                File.SetAttributes(tempFilePath, System.IO.FileAttributes.Hidden);
                fs.Close();
                log.Info("Create file STOP");
            }
            log.Trace("SaveMappingIdIntoTmpFolder STOP");
            return tempFilePath;
        }
    }
}
