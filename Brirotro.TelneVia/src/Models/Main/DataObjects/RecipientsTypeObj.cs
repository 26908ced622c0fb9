/*
 * Keeps To, Cc and Bcc address lists, each starting empty, and offers a merged list without
 * duplicates.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brirotro.TelneVia.Models.Main.DataObjects
{
    public class RecipientsTypeObj
    {
        public RecipientsTypeObj()
        {
            RecipientsTO = new List<string>();
            RecipientsCC = new List<string>();
            RecipientsBCC = new List<string>();
        }

        public List<string> RecipientsTO { get; set; }
        public List<string> RecipientsCC { get; set; }
        public List<string> RecipientsBCC { get; set; }

        public List<string> AllRecipients
        {
            get
            {
                List<string> allRecipients = new List<string>();
                foreach (string recipient in RecipientsTO)
                {
                    allRecipients.Add(recipient);
                }
                foreach (string recipient in RecipientsCC)
                {
                    allRecipients.Add(recipient);
                }
                foreach (string recipient in RecipientsBCC)
                {
                    allRecipients.Add(recipient);
                }

                // A new list is built on each read, in To, Cc, Bcc order. Distinct keeps the first
                // spelling it sees, so To ["a"] and Cc ["A","b"] give ["a","b"]. Edits to the
                // result do not change the source lists.
                return allRecipients.Distinct(System.StringComparer.CurrentCultureIgnoreCase).ToList();
            }
        }
    }
}
