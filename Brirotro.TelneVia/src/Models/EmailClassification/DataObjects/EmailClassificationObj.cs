/*
 * Groups a preselection id, a force-selection flag and a list of classification settings; the list
 * property has no setter and is created on first read.
 */
using System;
using System.Collections.Generic;

namespace Brirotro.TelneVia.Models.EmailClassification.DataObjects
{
    [Serializable]
    public class EmailClassificationObj
    {
        public string PreselectionId { get; set; }
        public bool ForceSelection { get; set; }
        private List<EmailClassificationSettingsObj> _classificationSettingsList;
        public List<EmailClassificationSettingsObj> ClassificationSettingsList
        {
            get
            {
                // Lazy creation means callers never get null here, and later reads return the same
                // list instance.
                if (_classificationSettingsList == null)
                {
                    _classificationSettingsList = new List<EmailClassificationSettingsObj>();
                }
                return _classificationSettingsList;
            }
        }
    }
}
