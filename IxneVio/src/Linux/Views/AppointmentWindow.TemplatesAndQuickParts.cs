/*
 * Adds message templates, signatures and quick parts to the appointment editor, along with
 * keyboard shortcuts and a save prompt on close. Templates and quick parts are loaded from
 * Session.Items each time a menu opens. Their HTML goes through ResolveVariablesAsync, which fills
 * placeholders from _variables and _variableBlocks and keeps any new answers there, so later
 * inserts reuse them. A quick part matched from text before the caret carries a replace length
 * through to the editor. Closing is intercepted until _closeConfirmed is set or nothing needs
 * saving.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AppointmentWindow : Window
{
    /// <summary>
    /// Copies the whole file stream into a MemoryStream and returns its bytes; both streams are
    /// disposed when the method returns.
    /// </summary>
    private static async Task<byte[]> ReadAsync(Avalonia.Platform.Storage.IStorageFile file)
    {
        await using var stream = await file.OpenReadAsync();
        using var ms = new System.IO.MemoryStream();
        await stream.CopyToAsync(ms);
        return ms.ToArray();
    }

    private async Task ShowTemplateMenuAsync(Control anchor)
    {
        // Only Message-kind templates are listed, sorted by name without regard to case under the
        // current culture.
        var templates = (await Session.Items.GetTemplatesWithStorageAsync(TemplateKind.Message)).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        var flyout = new MenuFlyout();
        // With no templates, a disabled placeholder item is shown; the separator and manage entry
        // are still added below it.
        if (templates.Count == 0)
            flyout.Items.Add(new MenuItem { Header = L.T("Keine Vorlagen hinterlegt"), IsEnabled = false });
        foreach (var template in templates)
        {
            var item = new MenuItem { Header = template.Name };
            // Each handler captures its own template because a foreach variable is a new variable
            // in every iteration.
            item.Click += async (_, _) => await ApplyTemplateAsync(template);
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new Separator());
        var manage = new MenuItem { Header = L.T("Vorlagen verwalten...") };
        manage.Click += async (_, _) => await new TemplatesWindow(Session, TemplateKind.Message).ShowDialog(this);
        flyout.Items.Add(manage);
        flyout.ShowAt(anchor);
    }

    private async Task ApplyTemplateAsync(MailTemplateItem template)
    {
        // Stops without a message when RequireHtml returns false.
        if (!RequireHtml())
            return;
        try
        {
            var body = template.Html;
            var dropped = 0;
            // An attachment whose content ID is referenced as "cid:" in the body is inlined as a
            // base64 data URI, with angle brackets stripped: ContentId "<logo>" replaces
            // "cid:logo". Any other attachment, including one with an unreferenced ID, counts as
            // dropped.
            foreach (var att in template.Attachments)
            {
                if (!string.IsNullOrEmpty(att.ContentId) &&
                    body.Contains("cid:" + att.ContentId.Trim('<', '>'), StringComparison.OrdinalIgnoreCase))
                    body = body.Replace("cid:" + att.ContentId.Trim('<', '>'),
                        "data:" + (att.ContentType ?? "image/png") + ";base64," + Convert.ToBase64String(att.Content),
                        StringComparison.OrdinalIgnoreCase);
                else
                    dropped++;
            }
            // The template subject is used only when the subject box is blank after trimming;
            // otherwise an empty subject is passed, so an existing subject is never overwritten.
            var subjectEmpty = (SubjectBox.Text ?? string.Empty).Trim().Length == 0;
            var (subject, resolvedBody) = await ResolveVariablesAsync(subjectEmpty ? template.Subject : string.Empty, body);
            if (subjectEmpty && subject.Length > 0)
                SubjectBox.Text = subject;
            await Editor.InsertHtmlAsync(resolvedBody);
            // With two dropped attachments, the hint reports 2 instead of the template name.
            ShowHint(dropped > 0
                ? L.T("Termine haben keine Anhänge – {0} Anhang/Anhänge der Vorlage wurden nicht übernommen.", dropped)
                : L.T("Vorlage „{0}“ geladen.", template.Name));
        }
        catch (Exception ex)
        {
            // Any failure, including one during variable resolution or insertion, is shown in a
            // dialog instead of escaping the click handler.
            await Dialogs.ErrorAsync(this, L.T("Vorlage"), ex);
        }
    }

    private async Task<(string Subject, string Body)> ResolveVariablesAsync(string subject, string bodyHtml)
    {
        // Without placeholders in either string, the text returns unchanged and the cached answers
        // are left untouched.
        if (!TemplateVariables.HasVariables(subject) && !TemplateVariables.HasVariables(bodyHtml))
            return (subject, bodyHtml);
        // The first pass uses answers already given in this window, so the user is asked only for
        // what is still unknown.
        subject = TemplateVariables.Replace(subject, _variables, _variableBlocks, false);
        bodyHtml = TemplateVariables.Replace(bodyHtml, _variables, _variableBlocks, true);
        // FindMissing reports whatever placeholders survived the first pass.
        var (missingVars, missingBlocks) = TemplateVariables.FindMissing(subject, bodyHtml);
        if (missingVars.Count == 0 && missingBlocks.Count == 0)
            return (subject, bodyHtml);
        var result = await new MissingVariablesWindow(missingVars, missingBlocks).ShowDialog<MissingVariablesResult?>(this);
        // If the dialog is cancelled, the partly replaced text is returned and its remaining
        // placeholders stay in it.
        if (result is null)
            return (subject, bodyHtml);
        // New values overwrite cached ones by name, and each returned block replaces any cached
        // block with the same name, so the list holds one block per name.
        foreach (var (name, value) in result.Values)
            _variables[name] = value;
        foreach (var block in result.Blocks)
        {
            _variableBlocks.RemoveAll(b => b.Name == block.Name);
            _variableBlocks.Add(block);
        }
        // The second pass runs over the already partly replaced text, which now fills the
        // placeholders the user just answered.
        return (TemplateVariables.Replace(subject, _variables, _variableBlocks, false),
                TemplateVariables.Replace(bodyHtml, _variables, _variableBlocks, true));
    }

    private async Task ShowSignatureMenuAsync(Control anchor)
    {
        var signatures = (await Session.Items.GetSignaturesAsync()).OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        var flyout = new MenuFlyout();
        if (signatures.Count == 0)
            flyout.Items.Add(new MenuItem { Header = L.T("Keine Signatur hinterlegt"), IsEnabled = false });
        foreach (var signature in signatures)
        {
            // The HTML is copied into a local before the lambda captures it.
            var html = signature.Html;
            var item = new MenuItem { Header = signature.Name };
            item.Click += async (_, _) => await ReplaceSignatureAsync(html);
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new Separator());
        var manage = new MenuItem { Header = L.T("Signaturen verwalten...") };
        manage.Click += async (_, _) => await new SignaturesWindow(Session).ShowDialog(this);
        flyout.Items.Add(manage);
        flyout.ShowAt(anchor);
    }

    private async Task ReplaceSignatureAsync(string html)
    {
        if (!RequireHtml())
            return;
        // The previous signature HTML is passed to the editor along with the new one. The field is
        // updated before the await, so a later call passes this signature as the one to remove.
        var remove = _currentSignature;
        _currentSignature = html;
        await Editor.ReplaceSignatureAsync(_signatureId, remove, html);
    }

    /// <summary>
    /// Quick parts are Snippet templates reduced to name and HTML; they are reloaded on every use,
    /// so changes made in the manage window show up.
    /// </summary>
    private async Task<List<QuickPart>> LoadQuickPartsAsync() =>
        (await Session.Items.GetTemplatesAsync(TemplateKind.Snippet)).Select(t => new QuickPart(t.Name, t.Html)).ToList();

    private async Task<string> QuickPartHtmlAsync(QuickPart part)
    {
        // Parts without placeholders skip resolution; otherwise only the body is resolved, and
        // focus is returned to the editor after a possible dialog.
        if (!TemplateVariables.HasVariables(part.Html))
            return part.Html;
        var (_, body) = await ResolveVariablesAsync(string.Empty, part.Html);
        Editor.FocusEditor();
        return body;
    }

    private async Task ShowQuickPartsMenuAsync(Control anchor, string? filter)
    {
        var allParts = await LoadQuickPartsAsync();
        var replaceLength = 0;
        var shown = allParts;
        string? empty = null;
        // A null filter means every part is shown. A non-null filter narrows the list through
        // FilterQuickParts, which also returns how many typed characters an insert should replace.
        if (allParts.Count == 0)
            empty = L.T("Keine Schnellbausteine hinterlegt");
        else if (filter is not null)
        {
            (shown, replaceLength) = ComposeFormatting.FilterQuickParts(filter, allParts);
            if (shown.Count == 0)
                empty = L.T("Kein Schnellbaustein beginnt mit „{0}“", LastWord(filter));
        }
        var commands = new List<QuickPartsPopup.Command>
        {
            new(L.T("Schnellbausteine verwalten..."), async () =>
            {
                await new TemplatesWindow(Session, TemplateKind.Snippet).ShowDialog(this);
                Editor.FocusEditor();
            }),
            new(L.T("Auswahl als Schnellbaustein speichern…"), SaveQuickPartAsync)
        };
        // replaceLength is captured in the insert callback, so the chosen part replaces the
        // matched text; the last argument tells the popup whether a filter was applied.
        QuickPartsPopup.Show(anchor, commands, empty, shown,
            part => InsertQuickPartAsync(part, replaceLength), [], filter is not null);
    }

    private async Task InsertQuickPartAsync(QuickPart part, int replaceLength)
    {
        if (!RequireHtml())
            return;
        var html = await QuickPartHtmlAsync(part);
        // A length of zero falls back to a plain insert.
        if (replaceLength > 0)
            await Editor.ReplaceQuickPartAsync(replaceLength, html);
        else
            await Editor.InsertHtmlAsync(html);
        ShowHint(L.T("Schnellbaustein „{0}“ eingefügt.", part.Name));
    }

    private static string LastWord(string text)
    {
        // Walks back from the end to the nearest whitespace: "Hallo Sig" gives "Sig", text ending
        // in a space gives "", and text without whitespace is returned whole.
        var start = text.Length;
        while (start > 0 && !char.IsWhiteSpace(text[start - 1]))
            start--;
        return text[start..];
    }

    private async Task QuickPartAsync(string textBeforeCaret)
    {
        var parts = await LoadQuickPartsAsync();
        // MatchQuickPart picks at most one part; without one, an empty list only shows a hint, and
        // otherwise ribbon tab 2 opens with the popup filtered by the same text.
        var (part, replaceLength) = ComposeFormatting.MatchQuickPart(textBeforeCaret, parts);
        if (part is null)
        {
            if (parts.Count == 0)
            {
                ShowHint(L.T("Es sind keine Schnellbausteine hinterlegt."));
                return;
            }
            ShowHint(L.T("Kein eindeutiger Schnellbaustein zum Text vor der Einfügemarke – bitte auswählen."));
            RibbonTabs.SelectedIndex = 2;
            await ShowQuickPartsMenuAsync(QuickPartsButton, textBeforeCaret);
            return;
        }
        await InsertQuickPartAsync(part, replaceLength);
    }

    private async Task SaveQuickPartAsync()
    {
        var selectionHtml = await Editor.GetSelectionHtmlAsync();
        var html = selectionHtml;
        // A selection is rejected only when it has no visible text and no img tag, so a selection
        // holding only an image can still be saved.
        if (string.IsNullOrWhiteSpace(HtmlUtil.ToText(html)) &&
            !html.Contains("<img", StringComparison.OrdinalIgnoreCase))
        {
            ShowHint(L.T("Bitte zuerst den Text markieren, der als Schnellbaustein gespeichert werden soll."));
            return;
        }
        var name = await Dialogs.InputAsync(this, L.T("Auswahl als Schnellbaustein speichern"),
            L.T("Name des Schnellbausteins (Kürzel für F3):"), "");
        // A cancelled or blank name returns focus to the editor and saves nothing.
        name = name?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            Editor.FocusEditor();
            return;
        }
        try
        {
            // The name is compared the same way the menus sort, so "Gruss" finds "gruss".
            // Replacing an existing part needs confirmation, and reusing that object updates it
            // instead of adding a duplicate.
            var existing = (await Session.Items.GetTemplatesAsync(TemplateKind.Snippet))
                .FirstOrDefault(t => t.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            if (existing is not null && !await Dialogs.ConfirmAsync(this, L.T("Schnellbausteine"),
                    L.T("Es gibt bereits einen Schnellbaustein \"{0}\". Ersetzen?", name)))
            {
                Editor.FocusEditor();
                return;
            }
            var template = existing ?? new MailTemplateItem { Kind = TemplateKind.Snippet, Name = name };
            template.Html = html;
            await Session.Items.SaveTemplateAsync(template);
            ShowHint(L.T("Schnellbaustein „{0}“ gespeichert.", name));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Schnellbausteine"), ex);
        }
        // Focus returns to the editor after both a save and an error.
        Editor.FocusEditor();
    }

    private async void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Modifiers must match exactly, so Command+Shift+S does not trigger the save.
        if (e.Key == Key.S && e.KeyModifiers == PlatformKeys.Command)
        {
            e.Handled = true;
            await SaveAsync(false);
        }
        else if (e.Key == Key.P && e.KeyModifiers == PlatformKeys.Command)
        {
            e.Handled = true;
            Print();
        }
        else if (e.Key == Key.Q && e.KeyModifiers == KeyModifiers.Alt)
        {
            e.Handled = true;
            TellMeBox.Focus();
            TellMeBox.SelectAll();
        }
        else if (e.Key == Key.Escape && e.KeyModifiers == KeyModifiers.None)
        {
            e.Handled = true;
            if (TellMeBox.IsFocused)
            {
                TellMeBox.Text = string.Empty;
                Editor.FocusEditor();
            }
            else if (Editor.FormatPainterActive)
                Editor.StopFormatPainterAsync();
            else
                Close();
        }
    }

    private void CloseConfirmed()
    {
        // The flag is set before Close so that OnClosing lets this close through instead of asking
        // again.
        _closeConfirmed = true;
        Close();
    }

    private async void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // A confirmed close, a busy window or an unchanged appointment closes without a prompt.
        if (_closeConfirmed || _busy || !IsDirty)
            return;
        // Cancel must be set before the first await, because the close decision is taken once the
        // handler yields. A confirmed close is then started again through CloseConfirmed.
        e.Cancel = true;
        var answer = await new DialogWindow(Title ?? string.Empty, L.T("Möchten Sie die Änderungen speichern?"),
            [L.T("Speichern"), L.T("Nicht speichern"), L.T("Abbrechen")]).ShowDialog<int>(this);
        // Answer 0 closes only if saving succeeds, 1 discards the changes, and 2 or any other
        // result keeps the window open.
        if (answer == 0 && await SaveAsync(false))
            CloseConfirmed();
        else if (answer == 1)
            CloseConfirmed();
    }
}
