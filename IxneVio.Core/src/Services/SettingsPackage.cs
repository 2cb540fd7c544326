using System;
using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Services
{
    /// <summary>
    /// Das Einstellungs-Paket in der reinen Datenform : genau das, was in
    /// der Export-Datei steht. Hier kommt nichts Geheimes vor (keine
    /// Kennwörter, keine Schlüssel) - jedes Konto wird darum beim Import
    /// neu angemeldet.
    /// </summary>
    public sealed class SettingsPackage
    {
        /// <summary>
        /// Starts at 1 for a new package; a file that carries its own value overwrites it when
        /// read.
        /// </summary>
        public int Version { get; set; } = 1;

        /// <summary>Welche Teile dieses Pakets mitgenommen worden sind.</summary>
        public SettingsParts Parts { get; set; }

        /// <summary>
        /// Set to the current UTC time when the object is created, so a package built for export is
        /// stamped without further code.
        /// </summary>
        public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

        /// <summary>Auf welchem Rechner / als welcher Nutzer exportiert.</summary>
        public string Machine { get; set; } = string.Empty;

        public string Language { get; set; } = string.Empty;

        /// <summary>
        /// Holds no passwords or keys, so each account imported from here has to be signed in
        /// again.
        /// </summary>
        public List<ExportAccount> Accounts { get; set; } = new();

        public List<WelnoTix.MailClient.IxneVio.Model.SignatureItem> Signatures { get; set; } = new();

        public List<WelnoTix.MailClient.IxneVio.Model.MailTemplateItem> Templates { get; set; } = new();

        public List<ExportRule> Rules { get; set; } = new();

        public List<WelnoTix.MailClient.IxneVio.Model.CategoryItem> Categories { get; set; } = new();

        public List<WelnoTix.MailClient.IxneVio.Model.SalutationItem> Salutations { get; set; } = new();

        /// <summary>
        /// Allgemeine Programm-Einstellungen, die auf anderem Rechner
        /// sonst jedesmal neu zu setzen waeren.
        /// </summary>
        public Dictionary<string, string> Settings { get; set; } = new();
    }

    /// <summary>
    /// Zählt, was der Import angelegt oder umgeschrieben hat - damit der
    /// Aufrufer eine verständliche Zusammenfassung melden kann.
    /// </summary>
    public sealed class SettingsImportResult
    {
        /// <summary>
        /// Added and updated are counted apart, so the summary can tell new accounts from ones
        /// already present.
        /// </summary>
        public int AccountsAdded { get; set; }
        public int AccountsUpdated { get; set; }
        public int Signatures { get; set; }
        public int Templates { get; set; }
        public int Rules { get; set; }

        /// <summary>
        /// Regeln, deren Zielordner es hier nicht gibt.
        /// </summary>
        public int RulesWithoutFolder { get; set; }

        public int Categories { get; set; }
        public int Salutations { get; set; }
        public bool OptionsApplied { get; set; }

        /// <summary>
        /// Konten, die nach dem Import angemeldet werden müssen.
        /// </summary>
        public int NeedLogin { get; set; }
    }

    /// <summary>
    /// Derives from IOException, so a caller catching IOException around reading the package also
    /// catches a wrong password unless it tests for this type first.
    /// </summary>
    public sealed class WrongSettingsPasswordException : System.IO.IOException
    {
        /// <summary>
        /// The message text goes through L.T before it reaches the base exception.
        /// </summary>
        public WrongSettingsPasswordException()
            : base(WelnoTix.Localization.L.T("Das Kennwort stimmt nicht."))
        {
        }
    }
}
