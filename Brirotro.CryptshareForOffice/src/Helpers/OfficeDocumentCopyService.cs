using System;
using System.IO;
using Brirotro.CryptshareForOffice.Controllers;

namespace Brirotro.CryptshareForOffice.Helpers
{
    public static class OfficeDocumentCopyService
    {
        /// <summary>
        /// Copies the document open in the host into a folder of its own in the temporary folder.
        /// </summary>
        /// <returns>The path of the copy, or an empty string when no saved document is open.</returns>
        public static string CopyOfficeDocument()
        {
            var addinModule = AddinModule.CurrentInstance;
            var documentPath = addinModule.WordApp?.ActiveDocument?.FullName
                               ?? addinModule.ExcelApp?.ActiveWorkbook?.FullName
                               ?? addinModule.PowerPointApp?.ActivePresentation?.FullName
                               ?? addinModule.AccessApp?.CurrentProject?.FullName;

            if (string.IsNullOrEmpty(documentPath) || !File.Exists(documentPath))
                return string.Empty;

            var copyDirectory = Path.Combine(ControllerSystemIOStatic.GetTempDirectory, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copyDirectory);
            var copyPath = Path.Combine(copyDirectory, Path.GetFileName(documentPath));
            File.Copy(documentPath, copyPath);
            return copyPath;
        }
    }
}
