/*
 * Sums the byte sizes of files, either every file under a directory tree or a given list of paths,
 * and formats a byte count as a KB, MB or GB string with two decimals. Errors are logged rather
 * than thrown, so callers always get a number back.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brirotro.TelneVia.Custom.Helpers
{
    class FileDetailsHelper
    {
        static Logger log = LogManager.GetCurrentClassLogger();

        public static long GetDirectorySize(string path)
        {
            long totalSize = 0;

            log.Trace("Get directory size for " + path);

            try
            {
                // If GetFiles itself fails, for example on a missing directory, the total stays 0;
                // a failure on a later file returns the sum gathered up to that point.
                foreach (var fileName in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
                {
                    FileInfo fi = new FileInfo(fileName);
                    totalSize += fi.Length;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to get directory size!");
            }

            return totalSize;
        }

        public static long GetFileSize(List<string> filePaths)
        {
            long sizeInBytes = 0;

            log.Trace("Get file size...");

            try
            {
                // An empty list gives 0, while a null list or a missing file ends in the catch and
                // returns the partial sum so far.
                foreach (var path in filePaths)
                {
                    FileInfo fi = new FileInfo(path);
                    sizeInBytes += fi.Length;

                }

            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to get file size!");
            }

            return sizeInBytes;
        }

        public static string GetFileSizeAsStringWithUnit(double size)
        {
            // Each unit divides by another 1024, so 512 gives "0.50 KB" and 5242880 gives "5.00
            // MB".
            if (size <= 1024) // 1KB
            {
                return $"{(size / 1024).ToString("0.00")} KB";
            }
            else if (size <= 1047527424) // 999 MB
            {
                return $"{(size / 1024 / 1024).ToString("0.00")} MB";
            }
            else
            {
                return $"{(size / 1024 / 1024 / 1024).ToString("0.00")} GB";
            }
        }
    }
}
