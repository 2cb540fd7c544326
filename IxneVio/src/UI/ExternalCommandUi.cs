/*
 * Builds WinForms menu items and toolbar buttons for user-defined external commands, and runs
 * those commands on mail items. Each entry reads the current selection through a delegate when it
 * is clicked and passes it to RunAsync. RunAsync asks for confirmation on large batches, checks
 * approval, then prepares and launches the command once per item while a wait cursor is shown.
 * RunPreparedAsync launches calls that were already prepared and asks for approval at most once
 * per command id. EnsureApprovedAsync prompts the user, stores the approval and raises the static
 * Changed event.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

// Menübefehle und Schaltflächen für die eigenen Symbolleisten.
internal static class ExternalCommandUi
{
  public const AppIcon Icon = AppIcon.NewWindow;

  public static event EventHandler? Changed;

  public static void RaiseChanged() => Changed?.Invoke(null, EventArgs.Empty);

  // Menüeinträge für mehrere Nachrichten – Klick löst den Befehl aus.
  public static ToolStripItem[] MenuItems(IWin32Window owner, ProfileSession session, IEnumerable<ExternalCommand> commands, Func<IReadOnlyList<MailItem>> items) =>
    commands.Select(command =>
    {
      // Ampersands are doubled so they show literally instead of marking a mnemonic key. Menu
      // items are built for every command passed in, without filtering on Enabled or ShowButton.
      ToolStripItem entry = new ToolStripMenuItem(command.Name.Replace("&", "&&"), AppIcons.Get(AppIcon.NewWindow)) { ToolTipText = ExternalCommands.Describe(command) };
      // items() is called at click time, so the command acts on the selection at that moment.
      entry.Click += async (_, _) => await RunAsync(owner, session, command, items());
      return entry;
    }).ToArray();

  // Vorformatierte Schaltflächen für eine eigene Symbolleiste.
  public static List<ToolStripButton> Buttons(IWin32Window owner, ProfileSession session, IEnumerable<ExternalCommand> commands, Func<IReadOnlyList<MailItem>> items) =>
    commands.Where(c => c.Enabled && c.ShowButton).Select(command =>
    {
      var button = new ToolStripButton(command.Name.Replace("&", "&&"), AppIcons.Large(AppIcon.NewWindow))
      {
        Tag = command, ImageScaling = ToolStripItemImageScaling.None,
        TextImageRelation = TextImageRelation.ImageAboveText, ToolTipText = command.Name + " – " + ExternalCommands.Describe(command),
      };
      button.Click += async (_, _) => await RunAsync(owner, session, command, items());
      return button;
    }).ToList();

  // Gilt der Befehl für alle ausgewählten Nachrichten?
  public static bool AppliesToAll(ExternalCommand command, IReadOnlyList<MailItem> items, Func<MailItem, bool> isSent) =>
    items.Count > 0 && items.All(i => ExternalCommands.AppliesTo(command, isSent(i)));

  // Führt einen Befehl für die ausgewählten Nachrichten aus; bei vielen
  // Nachrichten wird vorher nachgefragt.
  public static async Task RunAsync(IWin32Window owner, ProfileSession session, ExternalCommand command, IReadOnlyList<MailItem> items)
  {
    if (items.Count == 0) return;
    // Five or more items need confirmation, while four run directly. This prompt comes before
    // approval, so cancelling here never shows the approval dialog.
    if (items.Count >= 5 && !DialogHelper.Confirm(owner, ExternalCommands.ManyQuestion(command, items.Count), command.Name)) return;
    if (!await EnsureApprovedAsync(owner, session, command)) return;
    // Only owners that are a Control get the wait cursor.
    if (owner is Control control) control.UseWaitCursor = true;
    try
    {
      // Items run one after another. An exception stops the remaining items and shows a single
      // error.
      foreach (MailItem item in items)
      {
        PreparedCommand prepared = await ExternalCommands.PrepareAsync(session, command, item);
        ExternalCommands.Launch(prepared);
      }
    }
    catch (Exception ex)
    {
      Program.ShowError(L.T("Externer Befehl „{0}“", command.Name), ex);
    }
    finally
    {
      // The owner may have been disposed during the awaits, in which case the cursor reset is
      // skipped.
      if (owner is Control c && !c.IsDisposed) c.UseWaitCursor = false;
    }
  }

  // Startet vom Hintergrund vorbereitete Aufrufe (Schnellregeln). Die
  // Freigabe wird einmalig je Befehl abgefragt.
  public static async Task RunPreparedAsync(IWin32Window owner, ProfileSession session, IReadOnlyList<PreparedCommand> commands)
  {
    // A refusal is also stored under the command id, so a declined command is not asked about
    // again for the rest of this batch.
    var decided = new Dictionary<string, bool>();
    foreach (PreparedCommand prepared in commands)
    {
      ExternalCommand command = prepared.Command;
      if (!decided.TryGetValue(command.Id, out bool ok)) decided[command.Id] = ok = await EnsureApprovedAsync(owner, session, command);
      if (!ok) continue;
      // A failing launch is only logged, and the loop moves on to the next prepared call.
      try { ExternalCommands.Launch(prepared); }
      catch (Exception ex) { Log.Error("Externer Befehl „" + command.Name + "“ aus einer Regel", ex); }
    }
  }

  // Fragt nach, ob ein neuer Befehl ausgeführt werden darf; danach ist die
  // Freigabe gespeichert.
  public static async Task<bool> EnsureApprovedAsync(IWin32Window owner, ProfileSession session, ExternalCommand command)
  {
    if (command.IsApproved) return true;
    // Button2 (No) is the default, so pressing Enter declines.
    var dr = MessageBox.Show(owner, ExternalCommands.ApprovalQuestion(command), L.T("Externer Befehl"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
    if (dr != DialogResult.Yes) return false;
    await ExternalCommands.ApproveAsync(session.Store, command);
    // Subscribers are notified only after the approval has been stored. A declined prompt raises
    // nothing.
    RaiseChanged();
    return true;
  }
}
