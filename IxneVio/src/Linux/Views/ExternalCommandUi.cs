using Avalonia.Controls;
using Avalonia.Input;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Menüeinträge und Schaltflächen der frei definierbaren Mailbefehle, die Bestätigung
/// noch nicht freigegebener Befehle und die Anzeige beim Ausführen.
/// </summary>
public static class ExternalCommandUi
{
    /// <summary>Das Symbol auf Menüeinträgen und Schaltflächen.</summary>
    public const Symbol Icon = Symbol.Receipt;

    /// <summary>Tritt ein, sobald die Liste der Befehle neu gebildet wurde.</summary>
    public static event EventHandler? Changed;

    /// <summary>Meldet, dass sich die Befehle geändert haben.</summary>
    public static void RaiseChanged() => Changed?.Invoke(null, EventArgs.Empty);

    /// <summary>
    /// Führt den Befehl getrennt an jeder Mail der Auswahl aus: Bei fünf Mails oder mehr fragt
    /// das Programm nach, ob der Befehl tatsächlich auf alle angewandt werden soll.
    /// </summary>
    public static async Task RunAsync(Window? owner, ProfileSession session, ExternalCommand command,
        IReadOnlyList<MailItem> items)
    {
        // An empty selection returns before any question is asked.
        if (items.Count == 0) return;
        // The confirmation starts at five mails, so four mails run without asking. Declining it
        // returns before the approval question.
        if (items.Count >= 5 && !await Dialogs.ConfirmAsync(owner, command.Name,
            ExternalCommands.ManyQuestion(command, items.Count))) return;
        if (!await EnsureApprovedAsync(owner, session, command)) return;

        // The previous cursor is restored in finally, even after an error.
        var cursor = owner!.Cursor;
        owner.Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            // The catch sits outside the loop, so the first failing mail stops the remaining ones
            // and a single error dialog is shown.
            foreach (var item in items)
                ExternalCommands.Launch(await ExternalCommands.PrepareAsync(session, command, item));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(owner, L.T("Externer Befehl „{0}“", command.Name), ex);
        }
        finally { owner.Cursor = cursor; }
    }

    /// <summary>
    /// Führt Befehle aus, die zur Auswahl bereits aufgelöst vorliegen. Die Freigabe wird je Befehl
    /// nur einmal erfragt, nicht je Mail.
    /// </summary>
    public static async Task RunPreparedAsync(Window? owner, ProfileSession session,
        IReadOnlyList<PreparedCommand> commands)
    {
        // Holds each command Id's approval answer, so a command is asked about once per run. A
        // refusal also skips its later entries without asking again.
        var decided = new Dictionary<string, bool>();
        foreach (var prepared in commands)
        {
            var command = prepared.Command;
            if (!decided.TryGetValue(command.Id, out var ok))
                decided[command.Id] = ok = await EnsureApprovedAsync(owner, session, command);
            if (!ok) continue;
            // One failed launch is only logged here and the remaining prepared commands still run.
            try { ExternalCommands.Launch(prepared); }
            catch (Exception ex) { Log.Error($"Externer Befehl „{command.Name}“ aus einer Regel", ex); }
        }
    }

    /// <summary>
    /// Noch nicht freigegebene Befehle müssen einmalig bestätigt werden; die Freigabe wird gespeichert.
    /// </summary>
    public static async Task<bool> EnsureApprovedAsync(Window? owner, ProfileSession session,
        ExternalCommand command)
    {
        if (command.IsApproved) return true;
        if (!await Dialogs.ConfirmAsync(owner, L.T("Externer Befehl"), ExternalCommands.ApprovalQuestion(command))) return false;
        await ExternalCommands.ApproveAsync(session.Store, command);
        // The stored approval changed, so subscribers of Changed are notified.
        RaiseChanged();
        return true;
    }

    /// <summary>Menüeinträge der Befehle; „items“ liefert die Mails, auf die sie angewandt werden.</summary>
    public static List<MenuItem> MenuItems(Window owner, ProfileSession session,
        IEnumerable<ExternalCommand> commands, Func<IReadOnlyList<MailItem>> items)
        => commands.Select(command =>
        {
            var item = new MenuItem { Header = command.Name, Icon = new SymbolIcon { Symbol = Icon, FontSize = 16 } };
            ToolTip.SetTip(item, ExternalCommands.Describe(command));
            // The selection is read when the entry is clicked, not when the menu is built.
            item.Click += async (_, _) => await RunAsync(owner, session, command, items());
            return item;
        }).ToList();

    /// <summary>Schaltflächen der aktiven Befehle, die als Schaltfläche gezeigt werden sollen.</summary>
    public static List<RibbonButton> Buttons(Window owner, ProfileSession session,
        IEnumerable<ExternalCommand> commands, Func<IReadOnlyList<MailItem>> items)
        => commands.Where(c => c.Enabled && c.ShowButton).Select(command =>
        {
            var button = new RibbonButton { Symbol = Icon, Text = command.Name, Tag = command };
            ToolTip.SetTip(button, command.Name + " – " + ExternalCommands.Describe(command));
            // The selection is read when the button is clicked, not when the buttons are built.
            button.Click += async (_, _) => await RunAsync(owner, session, command, items());
            return button;
        }).ToList();

    /// <summary>Gibt an, ob der Befehl auf jede Mail der Auswahl anwendbar ist.</summary>
    public static bool AppliesToAll(ExternalCommand command, IReadOnlyList<MailItem> items, Func<MailItem, bool> isSent)
        => items.Count > 0 && items.All(i => ExternalCommands.AppliesTo(command, isSent(i)));
}
