using Microsoft.Office.Interop.Outlook;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Windows;
using System.Collections.Generic;



namespace Brirotro.TelneVia.Models.TransferDialog
{
    /// <summary>
    /// Class that contains a list of all assignments of a TransferDialog (key) to the currently
    /// associated Inspector (value).
    /// </summary>
    internal class DynamicModelInspectorAssignement
    {
        /// <summary>
        /// Static instance as singleton
        /// </summary>
        public static DynamicModelInspectorAssignement Instance { get; } = new DynamicModelInspectorAssignement();

        /// <summary>
        /// Holds a list of all open transfer dialogs.
        /// </summary>
        public List<WindowTransferDialog> TransferDialogList { get; set; } =
            new List<WindowTransferDialog>();

        /// <summary>
        /// Terms of use windows list
        /// </summary>
        public List<WindowTermsOfUseOverlay> TermsOfUseWindowList { get; set; } =
            new List<WindowTermsOfUseOverlay>();

        /// <summary>
        /// Condition windows list
        /// </summary>
        public List<WindowConditionDialog> ConditionDialogList { get; set; } = new List<WindowConditionDialog>();

        /// <summary>
        /// Holds all in UI selected classification for a mail item and its inspector
        /// </summary>
        public ClassificationDictionary<Inspector, EmailClassificationSettingsObj> SelectedClassificationList { get; set; }
            = new ClassificationDictionary<Inspector, EmailClassificationSettingsObj>();
    }
}
