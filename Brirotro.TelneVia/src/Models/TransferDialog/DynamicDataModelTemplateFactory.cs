/*
 * Shares one process-wide set of template dictionaries through a static instance, where each
 * string key maps to an inner string-to-string dictionary.
 */
namespace Brirotro.TelneVia.Models.TransferDialog
{
    using System.Collections.Generic;

    /// <summary>DynamicDataModelTemplateFactory dynamic model
    /// </summary>
     class DynamicDataModelTemplateFactory
    {
        //Singleton
        public static DynamicDataModelTemplateFactory Instance { get { return instance; } }
        /// <summary>
        /// Created by the static field initializer, so Instance never returns null.
        /// </summary>
        private static DynamicDataModelTemplateFactory instance = new DynamicDataModelTemplateFactory();

        // Templates
        private Dictionary<string, Dictionary<string,string>> _templateLanguageDictionarys = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, Dictionary<string, string>> TemplateLanguageDictionarys
        {
            get { return _templateLanguageDictionarys; }
            // Replacing the whole dictionary raises no notification.
            set { _templateLanguageDictionarys = value; }
        }
    }
}
