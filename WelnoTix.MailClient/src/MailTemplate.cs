using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Eine E-Mail-Vorlage mit Betreff, Text und den Empfängern, die ein Template mitbringt.
    /// </summary>
    [ManualID]
    public class MailTemplate : MongoEntity<string>
    {
        /// <summary>
        /// Refers to the ID of a MailLayout; this text does not check that it exists.
        /// </summary>
        [DictionarySource("LayoutDictionary")]
        public string? LayoutId { get; set; }

        public string? Description { get; set; }
        public string? Subject { get; set; }

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public string? Html { get; set; }
        public string? SystemVariables { get; set; }

        /// <summary>
        /// Systemvariablen (mit Semikolon getrennt), die zum Befüllen der Vorlage ausgefüllt werden müssen.
        /// </summary>
        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public List<string> SystemVariablesList => SystemVariables?.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList() ?? [];

        /// <summary>
        /// Erlaubt den manuellen Versand der Vorlage.
        /// </summary>
        [PanelLabelText("Für manuellen Versand nutzbar")]
        public bool ManualSending { get; set; }

        /// <summary>
        /// Absender als "Anzeigename &lt;Adresse&gt;" oder nur Adresse.
        /// </summary>
        [PanelLabelText("Von")]
        [MaxControlWidth(400)]
        public string? From { get; set; }

        [PanelLabelText("Cc")]
        [ExcludeFromListView]
        public string? Cc { get; set; }

        [PanelLabelText("Bcc")]
        [ExcludeFromListView]
        public string? Bcc { get; set; }

        [PanelLabelText("Benutzer")]
        [MaxControlWidth(400)]
        public string? Users { get; set; }

        [PanelLabelText("Anhänge")]
        [MaxControlWidth(400)]
        [TextBoxHeight(90)]
        [ExcludeFromListView]
        public string? Attachments { get; set; }

        [PanelLabelText("History-Eintrag")]
        [MaxControlWidth(400)]
        [ExcludeFromListView]
        public string? HistoryText { get; set; }

        [PanelLabelText("Todo")]
        [MaxControlWidth(400)]
        [ExcludeFromListView]
        public string? ToDoText { get; set; }

        [PanelLabelText("nach Tagen")]
        [MaxControlWidth(50)]
        [ExcludeFromListView]
        public int ToDoAfterDays { get; set; }

        /// <summary>
        /// Der Absender als zerlegte E-Mail-Adresse in <see cref="From"/>, null wenn er leer oder ungültig ist.
        /// </summary>
        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public EmailContact? FromContact => ParseContact(From);

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public List<string> CcList => SplitList(Cc);

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public List<string> BccList => SplitList(Bcc);

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public List<string> UsersList => SplitList(Users);

        [ExcludeFromListView]
        [ExcludeFromBoundPanel]
        public List<string> AttachmentsList => SplitList(Attachments);

        /// <summary>
        /// Prüft, ob eine Vorlage für den Benutzer sichtbar ist. Enthält die Vorlage keine Benutzer ist sie für alle sichtbar.
        /// </summary>
        /// <param name="userName">Der Name des Benutzers, ohne Domänennamen.</param>
        /// <param name="domainName">Der Name der Domäne, der mit einem Backslash vor dem Benutzernamen steht, null oder leer wenn keine Domäne genutzt wird.</param>
        public bool IsVisibleFor(string userName, string? domainName = null)
        {
            // An empty user list means visible to all, not to none.
            List<string> users = UsersList;
            if (users.Count == 0)
            {
                return true;
            }

            string? qualified = string.IsNullOrEmpty(domainName) ? null : domainName + "\\" + userName;
            return users.Any(u => string.Equals(u, userName, StringComparison.OrdinalIgnoreCase) || (qualified != null && string.Equals(u, qualified, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Zerlegt "Anzeigename &lt;Adresse&gt;" oder eine nackte Adresse, null wenn es keine Adresse gibt.
        /// </summary>
        public static EmailContact? ParseContact(string? value)
        {
            string? trimmed = value?.Trim();
            // Invalid addresses give null instead of throwing, so bad template data does not break
            // a send.
            if (string.IsNullOrEmpty(trimmed) || !MailAddress.TryCreate(trimmed, out MailAddress? address))
            {
                return null;
            }

            return new EmailContact
            {
                Email = address.Address,
                Name = string.IsNullOrWhiteSpace(address.DisplayName) ? null : address.DisplayName
            };
        }

        /// <summary>
        /// Splits on semicolons, trims and drops empty entries: " a; ;b " gives two items.
        /// </summary>
        private static List<string> SplitList(string? value)
        {
            return value?.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList() ?? [];
        }
    }
}
