namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// A mail account of Outlook (own or delegate mailbox).
    /// </summary>
    public class AccountListObj
    {
        public AccountListObj(string accountEmail)
        {
            AccountEmail = accountEmail;
        }

        public string AccountEmail { get; set; }

        public bool IsDelegateMailbox { get; set; }
        public string DelegateX500Address { get; set; }
        public string DelegateName { get; set; }
    }
}
