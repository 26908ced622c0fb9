using System.Collections.Generic;
using Cryptshare.API;

namespace Brirotro.TelneVia.EmailTemplates.TransferRevocation
{
    /// <summary>
    /// The replacements of the server's transfer revocation template for one transfer.
    /// </summary>
    public class TransferRevocationReplacement
    {
        public const string TemplateIdentifier = "transferRevocation";

        public string TrackingId { get; set; }

        public ICollection<TemplateReplacement> Replacements { get; set; } = new List<TemplateReplacement>();
    }
}
