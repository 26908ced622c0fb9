/*
 * Supplies display strings for the Windows, Outlook and add-in versions and caches each one in a
 * static field after the first read. Every lookup failure is logged and turned into an "Unknown
 * ..." string instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using NLog;
using Microsoft.Win32;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal class VersionInfo
  {
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();
    private static string _windows;
    private static string _outlook;
    private static string _addIn;

    public static string Windows
    {
      get
      {
        if (string.IsNullOrEmpty(VersionInfo._windows))
        {
          // The fallback is stored before the read. A failure then leaves it in place, and because
          // it is non-empty the registry is not queried again.
          VersionInfo._windows = "Unknown Windows Version";
          try
          {
            // Registry.GetValue returns the fallback when the value is missing and returns null
            // when the key is missing; in that case ToString throws and the catch keeps the
            // fallback.
            VersionInfo._windows = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", VersionInfo._windows).ToString();
          }
          catch (Exception ex)
          {
            VersionInfo.log.Warn(ex, "Failed to get current version from windows registry!");
          }
        }
        return VersionInfo._windows;
      }
    }

    public static string Outlook
    {
      get
      {
        try
        {
          if (string.IsNullOrEmpty(VersionInfo._outlook))
          {
            string version = AddinModule.CurrentInstance.OutlookApp.Version;
            // Only major versions 14, 15 and 16 are mapped. Any other version returns the unknown
            // text without caching it, so the version is read again on the next call.
            if (version.StartsWith("16."))
              VersionInfo._outlook = "Outlook 2016 / 2019 / 365";
            else if (version.StartsWith("15."))
              VersionInfo._outlook = "Outlook 2013";
            else if (version.StartsWith("14."))
              VersionInfo._outlook = "Outlook 2010";
            else
              return "Unknown Outlook Version";
          }
        }
        catch (Exception ex)
        {
          // After an exception the unknown text is cached, so later calls do not retry.
          VersionInfo._outlook = "Unknown Outlook Version";
          VersionInfo.log.Warn(ex, "Failed to get current version of outlook!");
        }
        return VersionInfo._outlook;
      }
    }

    public static string Addin
    {
      get
      {
        if (string.IsNullOrEmpty(VersionInfo._addIn))
        {
          try
          {
            // Reads the file version of the assembly that contains this code, not the version of
            // the Outlook process.
            VersionInfo._addIn = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
          }
          catch (Exception ex)
          {
            VersionInfo._addIn = "Unknown Add-in Version";
            VersionInfo.log.Warn(ex, "Failed to get current version from the addin!");
          }
        }
        return VersionInfo._addIn;
      }
    }
  }
}
