using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// Darstellung eines externen Befehls in der Befehlsliste: Name, Ort, Geltungsbereich, ob eine
    /// eigene Schaltfläche angeboten wird, und der Schalter „Aktiv“.
    /// </summary>
    public sealed class ExternalCommandRow
    {
        public ExternalCommandRow(ExternalCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Name, Target, Scope and Button are computed on every read, so they follow later changes
        /// to this command.
        /// </summary>
        public ExternalCommand Command { get; }

        /// <summary>Anzeigename des Befehls.</summary>
        public string Name => Command.Name;

        /// <summary>Ort des Befehls.</summary>
        public string Target => ExternalCommands.Describe(Command);

        /// <summary>Geltungsbereich in Kurzform.</summary>
        public string Scope => ExternalCommands.ScopeShortText(Command.Scope);

        /// <summary>Ob der Befehl eine eigene Schaltfläche bekommt, als Wort.</summary>
        public string Button => Command.ShowButton ? L.T("Ja") : string.Empty;

        /// <summary>Schalter „Aktiv“ der Liste.</summary>
        public bool Enabled
        {
            get => Command.Enabled;
            // Writes straight into the command, so toggling the row changes the command itself.
            set => Command.Enabled = value;
        }
    }
}
