/*
 * A plain data holder that pairs a file path with a content ID. Both values stay settable after
 * construction.
 */
using System;
using System.IO;

namespace Brirotro.TelneVia.Custom.Main
{
    class EmbeddedAttachmentInfo
    {
        public String Path { get; set; }
        public String ContentId { get; set; }

        public EmbeddedAttachmentInfo(String path, String contentId)
        {
            this.Path = path;
            this.ContentId = contentId;
        }
    }
}
