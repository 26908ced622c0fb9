/*
 * Stores and reads named text values as user properties on the mail item open in an Outlook
 * inspector. The setter works on the application's currently active inspector and saves the item
 * after writing. The getter works on whatever inspector the caller passes as context. Both release
 * every COM object they obtained in their finally blocks and log and swallow any error, so a
 * failed read yields null and a failed write leaves the item as it was unless Save had already
 * run.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Exception = System.Exception;

namespace Brirotro.TelneVia.Controllers.Main
{
    internal class ControllerInspectorUiStateStatic
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void SetStateProperty(string propName, string propValue)
        {
            _logger.Info("Settings state of property (" + propName + " : " + propValue + ") in active Inspector...");
            _Inspector currentActiveInspector = null;
            _MailItem currentMailItem         = null;
            UserProperties userProperties     = null;
            UserProperty userProperty         = null;

            try
            {
                currentActiveInspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                // The cast yields null when the open item is not a mail item, and then nothing is
                // written or saved.
                currentMailItem        = currentActiveInspector.CurrentItem as _MailItem;

                if (currentMailItem != null)
                {
                    userProperties = currentMailItem.UserProperties;
                    // Find returns null when no property of that name exists yet, which sends
                    // control to the branch that creates it.
                    userProperty   = userProperties.Find(propName, Type.Missing);

                    if (userProperty != null)
                    {
                        userProperty.Value = propValue;
                    }
                    else
                    {
                        // A missing property is created as a text property, so the same name can
                        // afterwards be found and overwritten on the next call.
                        userProperty       = userProperties.Add(propName, OlUserPropertyType.olText, Type.Missing, Type.Missing);
                        userProperty.Value = propValue;
                    }

                    // Save writes the item together with its changed or added user property, so
                    // the value is still present when the item is reopened.
                    currentMailItem.Save();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set state property!");
            }
            finally
            {
                // Objects are released in the reverse order they were obtained; each check guards
                // the case where an earlier step threw before the variable was set.
                if (userProperty != null)
                {
                    Marshal.ReleaseComObject(userProperty);
                }

                if (userProperties != null)
                {
                    Marshal.ReleaseComObject(userProperties);
                }

                if (currentMailItem != null)
                {
                    Marshal.ReleaseComObject(currentMailItem);
                }

                if (currentActiveInspector != null)
                {
                    Marshal.ReleaseComObject(currentActiveInspector);
                }
            }
        }

        public static string GetStateProperty(object context, string propName)
        {
            _logger.Info("Getting state of property (" + propName + ") from active Inspector...");
            string            result      = null;
            _Inspector        inspector   = null;
            _MailItem         mailItem    = null;
            UserProperties    userProps   = null;

            try
            {
                // The context must be an inspector; any other object leaves the result null
                // without touching Outlook.
                inspector = context as _Inspector;

                if (inspector != null)
                {
                    mailItem = inspector.CurrentItem as _MailItem;

                    if (mailItem != null)
                    {
                        UserProperty userProp = null;

                        userProps = mailItem.UserProperties;
                        userProp  = userProps.Find(propName, Type.Missing);

                        if (userProp != null)
                        {
                            // The stored value is returned as its string form, so a value written
                            // by SetStateProperty comes back unchanged.
                            result = userProp.Value.ToString();
                            // The property is released right away because it is declared inside
                            // this block and the finally block cannot see it.
                            Marshal.ReleaseComObject(userProp);
                        }
                    }
                }

                // Returning here still runs the finally block, so the COM objects are released
                // before the caller receives the value.
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get state property!");
            }
            finally
            {
                if (userProps != null)
                {
                    Marshal.ReleaseComObject(userProps);
                }

                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }

                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }

            // Reached only after an exception, returning whatever the result held at that moment,
            // which is null if the failure came before the value was read.
            return result;
        }
    }
}
