/*
 * Reports whether a transfer should be classified: the feature must be active globally and a
 * classification with a positive ColorId must be set.
 */
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal static class TransferSettingsObjectExtension
  {
    internal static bool IsClassificationEnabled(this TransferSettingsObj transferSettingsObj)
    {
      return PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive && transferSettingsObj.TransferClassification != null && transferSettingsObj.TransferClassification.ColorId > 0;
    }
  }
}
