namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the settings for sending transfer passwords by SMS.
    /// </summary>
    public class SmsGatewaySettings
    {
        public bool ActivateSmsGatewayFeature { get; set; }
        public bool ForceSmsNumberSelection { get; set; }
    }
}
