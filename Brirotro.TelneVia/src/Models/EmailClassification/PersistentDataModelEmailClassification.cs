/*
 * Process-wide holder for classification data. A replaceable static instance keeps the named
 * classification sets, which XML serialization writes, and runtime selection state, which it
 * skips.
 */
using Brirotro.TelneVia.Models.Main;
using System.Xml.Serialization;

namespace Brirotro.TelneVia.Models.EmailClassification
{
    public class PersistentDataModelEmailClassification
    {
        private static PersistentDataModelEmailClassification instance = new PersistentDataModelEmailClassification();

        public static PersistentDataModelEmailClassification Instance
        {
            get => instance;
            // The setter lets a loaded copy replace the default instance. Code that still holds
            // the old reference keeps seeing the old data.
            set => instance = value;
        }

        private SerializableDictionary<string, DataObjects.EmailClassificationObj> _listOfClassificationSets = new SerializableDictionary<string, DataObjects.EmailClassificationObj>();

        public SerializableDictionary<string, DataObjects.EmailClassificationObj> ListOfClassificationSets
        {
            get => _listOfClassificationSets;
            set => _listOfClassificationSets = value;
        }

        /// <summary>
        /// XmlIgnore keeps these three out of the XML, so after a load they are null or false until
        /// code sets them again.
        /// </summary>
        [XmlIgnore]
        public DataObjects.EmailClassificationObj ActiveClassificationObjectList { get; set; }
        [XmlIgnore]
        public DataObjects.EmailClassificationSettingsObj SelectedClassification { get; set; }
        [XmlIgnore]
        public bool IsClassificationFeatureActive { get; set; }
    }
}
