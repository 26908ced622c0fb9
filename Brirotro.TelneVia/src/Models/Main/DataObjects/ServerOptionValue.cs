using Cryptshare.API;

namespace Brirotro.TelneVia.Models.Main.DataObjects
{
    /// <summary>
    /// A client setting of an account as the Cryptshare server gives it.
    /// </summary>
    public class ServerOptionValue
    {
        public string Value { get; set; }
        public AddonOptionRestriction Restriction { get; set; }
        public AddonOptionType Type { get; set; }

        /// <summary>
        /// The value is still the default, not one from the server.
        /// </summary>
        public bool IsInitialValue { get; set; }
    }
}
