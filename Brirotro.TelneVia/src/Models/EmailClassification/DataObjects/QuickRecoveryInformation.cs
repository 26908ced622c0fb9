/*
 * Turns a client collection and per-culture admin contact texts into display-ready values. Each
 * client is copied into a QuickRecoveryClientInformation, one contact text is picked for the
 * user's UI language, and reads return that text wrapped in HTML markup.
 */
using Cryptshare.API;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Brirotro.TelneVia.Models.EmailClassification.DataObjects
{
    public class QuickRecoveryInformation
    {
        private string _adminContactDetails;
        public QuickRecoveryInformation(ICollection<ClientInformation> clientInformation, IDictionary<CultureInfo, string> adminContactDetails, int recoveryCodeLength)
        {
            // The collection is created only when at least one client exists, so with null or
            // empty input QuickEnabledClients stays null rather than empty.
            if(clientInformation != null && clientInformation.Count > 0 && QuickEnabledClients == null)
            {
                QuickEnabledClients = new ObservableCollection<QuickRecoveryClientInformation>();
            }

            if (clientInformation != null)
            {
                foreach(ClientInformation client in clientInformation)
                {
                    QuickRecoveryClientInformation clientInformationModel = new QuickRecoveryClientInformation(client.Name, client.Version, client.LastIpAddress, client.Platform, client.LastUse);
                    QuickEnabledClients.Add(clientInformationModel);
                }
            }

            CultureInfo currentUserLanguageCultureInfo = CultureInfo.GetCultureInfo(PersistentDataModelUserSettings.Instance.UILanguage);
            // A null dictionary or a null match both fall back to an empty string.
            AdminContactDetails = adminContactDetails?.GetClosestMatch(currentUserLanguageCultureInfo) ?? string.Empty;
            RecoveryCodeLength = recoveryCodeLength;
        }

        public ObservableCollection<QuickRecoveryClientInformation> QuickEnabledClients { get; private set; }
        public string AdminContactDetails
        {
            // Every read wraps the stored text in markup with a UTF-8 charset and a font style, so
            // even an empty text yields the wrapper.
            get => "<head><meta charset=\"utf-8\"/><style>*{font-family:Calibri,'Segoe UI',sans-serif;}</style><body>" + _adminContactDetails + "</body></head>";
            private set => _adminContactDetails = value;
        }
        public int RecoveryCodeLength { get; private set; }
    }
}
