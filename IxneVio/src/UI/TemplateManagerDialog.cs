/*
 * Mail templates and their layouts are edited here in memory and written to the template store
 * only when OK is pressed. On load the dialog checks that a storage location is configured
 * (offering to set one up), starts the rich editor and the two WebView2 previews, and then
 * LoadAllAsync reads every template and layout into _templates and _layouts. Change handlers add
 * an item's Id to a dirty set unless _loading is set, and delete buttons move Ids into deleted
 * sets. Selecting another list entry first copies the shown fields back into the old object
 * (CaptureTemplateAsync or CaptureLayout) and only then shows the new one. A template body lives
 * in _html: FlushBodyAsync pulls it from the tab being left and ShowBodyAsync pushes it into the
 * tab being entered.
 */
using System.ComponentModel;
using System.Linq;
using System.Net;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.Winform.Controls;
using Microsoft.Web.WebView2.WinForms;
using WebViewCore = Microsoft.Web.WebView2.Core;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>Verwaltung der Nachrichtenvorlagen und ihrer Layouts (Speicherort: Datei oder MongoDB).</summary>
    public partial class TemplateManagerDialog : Form
    {
        /// <summary>
        /// Size threshold for inserted images: 300 * 1024 = 307200 bytes. Files larger than this
        /// need an extra confirmation in tbImage_Click.
        /// </summary>
        private const long LargeImageBytes = 300 * 1024;
        /// <summary>
        /// Sample body merged into a layout's HTML on the layout preview tab, so the user can see
        /// where template text will land.
        /// </summary>
        private const string LayoutPreviewContent = "<p style=\"color:#687072\"><i>Hier steht der Text der Vorlage.</i></p>";

        /// <summary>
        /// Static, so it is shared by every instance of the dialog. The task is stored rather than
        /// its result, so the first dialog starts creating the environment and every later dialog
        /// awaits that same task.
        /// </summary>
        private static Task<WebViewCore.CoreWebView2Environment> _environment;

        private readonly ProfileSession _session;
        private readonly TemplateService _service;
        /// <summary>
        /// Working copies of the store's contents. Edits are written into these objects, and only
        /// Ids listed in the dirty sets are saved.
        /// </summary>
        private readonly List<MailTemplate> _templates = new List<MailTemplate>();
        private readonly List<MailLayout> _layouts = new List<MailLayout>();
        /// <summary>
        /// Ids of templates changed since loading or since the last successful save.
        /// CaptureTemplateAsync copies field values into a template only when its Id is in this
        /// set.
        /// </summary>
        private readonly HashSet<string> _dirtyTemplates = new HashSet<string>();
        private readonly HashSet<string> _dirtyLayouts = new HashSet<string>();
        /// <summary>
        /// Ids to delete from the store on OK. An Id is taken out again if a template with the same
        /// Id is added before saving.
        /// </summary>
        private readonly HashSet<string> _deletedTemplates = new HashSet<string>();
        private readonly HashSet<string> _deletedLayouts = new HashSet<string>();

        private IMailTemplateStore _store;
        private MailTemplate _currentTemplate;
        private MailLayout _currentLayout;
        /// <summary>
        /// True while code fills controls. The change and selection handlers check it so that
        /// programmatic updates neither mark items dirty nor trigger a capture.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Body of the current template as last flushed from a body tab. It is the single value
        /// that the editor tab, the HTML source tab and the preview all read from and write to.
        /// </summary>
        private string _html = string.Empty;
        /// <summary>
        /// Result of initializing the rich editor. When false, the Text tab is removed and every
        /// body is edited as HTML source.
        /// </summary>
        private bool _richEditor;
        /// <summary>
        /// HTML that the editor returned right after _html was loaded into it. FlushBodyAsync
        /// adopts editor output only when it differs from this, so the editor's rewriting of
        /// unchanged markup does not replace _html or mark the template dirty.
        /// </summary>
        private string _editorBaseline = string.Empty;
        /// <summary>
        /// Set only after both WebView2 controls are initialized. Until then ShowPreview does
        /// nothing.
        /// </summary>
        private bool _previewReady;
        /// <summary>
        /// Lets the second Close call in TemplateManagerDialog_FormClosing go through once the user
        /// has agreed to discard changes.
        /// </summary>
        private bool _closeConfirmed;
        /// <summary>
        /// Body tab whose content is currently shown. FlushBodyAsync reads from this tab rather
        /// than SelectedTab, because by the time SelectedIndexChanged fires the selection already
        /// points to the new tab.
        /// </summary>
        private TabPage _activeBodyTab;

        public TemplateManagerDialog()
        {
            // Also serves the designer. With this constructor alone, _session and _service stay
            // null and TemplateManagerDialog_Load returns at once.
            this.InitializeComponent();
            Localizer.Apply(this);
            this.Icon = IxneVioAppContext.WindowIcon;
        }

        public TemplateManagerDialog(ProfileSession session, TemplateService service)
            : this()
        {
            _session = session;
            _service = service;
        }

        /// <summary>
        /// Counts pending work only; it does not compare content. A field edited and then typed
        /// back to its old value still counts as a change.
        /// </summary>
        private bool HasChanges => _dirtyTemplates.Count > 0 || _dirtyLayouts.Count > 0 || _deletedTemplates.Count > 0 || _deletedLayouts.Count > 0;

        private async void TemplateManagerDialog_Load(object sender, EventArgs e)
        {
            // Without a session or service there is nothing to load, and the controls keep their
            // designer state.
            if (_session == null || _service == null)
                return;

            Theme.Apply(toolTpl);
            // Clears and disables the editing fields until data has been loaded.
            this.ShowTemplate(null);
            this.ShowLayout(null);

            // Ohne eingerichteten Speicherort direkt den Dialog zum Einrichten anbieten (Datei oder MongoDB).
            if (!_service.IsConfigured)
            {
                var setup = L.T("Für dieses Profil ist noch kein Speicherort für Vorlagen eingerichtet.") + Environment.NewLine
                          + L.T("Jetzt eine Vorlagendatei oder eine MongoDB-Datenbank (wie im CRM) einrichten?");
                // Confirm short-circuits the condition: if the user declines, EditStorage is never
                // called. The dialog closes when the user declines or when the storage setup does
                // not end in a valid configuration.
                if (!DialogHelper.Confirm(this, setup, L.T("Vorlagen")) || !this.EditStorage())
                {
                    this.Close();
                    return;
                }
            }

            _richEditor = await this.edtTemplate.InitializeAsync();
            // The dialog can be closed while the editor initializes, so nothing further may touch
            // its controls in that case.
            if (this.IsDisposed)
                return;

            // Without the Text tab, ShowTemplate always opens the HTML source tab.
            if (!_richEditor)
                this.tabTplBody.TabPages.Remove(this.tabTplEdit);

            await this.InitPreviewAsync();
            await this.LoadAllAsync();
        }

        /// <summary>
        /// Rebuilds the whole dialog state from the store and drops every unsaved change, so
        /// callers ask for confirmation before calling it.
        /// </summary>
        private async Task LoadAllAsync()
        {
            if (_service == null)
                return;

            this.lblStorage.Text = L.T("Speicherort: ") + _service.Description;

            _templates.Clear();
            _layouts.Clear();
            _dirtyTemplates.Clear();
            _dirtyLayouts.Clear();
            _deletedTemplates.Clear();
            _deletedLayouts.Clear();
            _currentTemplate = null;
            _currentLayout = null;

            // Buttons stay disabled while loading; afterwards they are enabled only if a store was
            // obtained.
            this.SetEnabled(false);
            this.UseWaitCursor = true;
            try
            {
                _store = await _service.GetStoreAsync();
                if (_store != null)
                {
                    var store = _store;
                    // The store calls run on a thread-pool thread with ConfigureAwait(false). The
                    // results are added to the lists after the outer await, back on the UI thread.
                    var (templates, layouts) = await Task.Run(async () =>
                    {
                        var t = await store.GetTemplatesAsync().ConfigureAwait(false);
                        var l = await store.GetLayoutsAsync().ConfigureAwait(false);
                        return (t, l);
                    });
                    _templates.AddRange(templates);
                    _layouts.AddRange(layouts);
                }
            }
            catch (Exception ex)
            {
                // A failed load leaves _store null, so the lists are filled empty and OK, New,
                // Copy and Delete stay disabled.
                _store = null;
                Program.ShowError(L.T("Vorlagen laden"), ex);
            }
            finally
            {
                if (!this.IsDisposed)
                    this.UseWaitCursor = false;
            }

            if (this.IsDisposed)
                return;

            this.SetEnabled(_store != null);
            // The combo must be filled before FillTemplateList selects its first item, because
            // showing that template calls SelectLayout, which adds a "not present" entry for any
            // Id missing from the combo.
            this.FillLayoutCombo();
            this.FillTemplateList(null);
            this.FillLayoutList(null);
        }

        /// <summary>
        /// Copy and Delete need both a store and a selected list entry. New and OK need only the
        /// store.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            this.btnTplNew.Enabled = this.btnLayNew.Enabled = this.btnOk.Enabled = enabled;
            this.btnTplCopy.Enabled = this.btnTplDelete.Enabled = enabled && this.lstTemplates.SelectedItems.Count > 0;
            this.btnLayDelete.Enabled = enabled && this.lstLayouts.SelectedItems.Count > 0;
        }

        /// <summary>Öffnet den Speicherort-Dialog und übernimmt die Einstellung ins Profil. Liefert true bei gültiger Konfiguration.</summary>
        private bool EditStorage()
        {
            if (_session == null || _service == null)
                return false;

            var profile = _session.Profile;
            // When the storage dialog reports false, the profile file is left alone and the
            // service is not reconfigured.
            if (!TemplateStorageDialog.Edit(this, profile))
                return false;

            try
            {
                // The profile list is reread from disk and only the template settings are copied
                // into the stored profile. The rest of the stored profile is written back as it
                // was loaded, not taken from the session's copy.
                var list = ProfileManager.Load();
                var fresh = list.Profiles.FirstOrDefault(p => p.Id == profile.Id);
                if (fresh != null)
                {
                    fresh.CopyTemplateSettingsFrom(profile);
                    ProfileManager.Save(list);
                }
            }
            catch (Exception ex)
            {
                // A failure to save the profile is shown, but the service is still reconfigured
                // below with the in-session profile.
                Program.ShowError(L.T("Profil speichern"), ex);
            }

            _service.Reconfigure();
            return _service.IsConfigured;
        }

        private async void btnStorage_Click(object sender, EventArgs e)
        {
            // Edits are captured first so that HasChanges also sees edits still sitting in the
            // fields.
            await this.CaptureTemplateAsync();
            this.CaptureLayout();
            if (this.HasChanges && !DialogHelper.Confirm(this, L.T("Die Änderungen an den Vorlagen sind noch nicht gespeichert und gehen beim Wechsel des Speicherorts verloren. Fortfahren?"), L.T("Speicherort")))
                return;

            if (!this.EditStorage())
            {
                // If the dialog was cancelled but the service is no longer configured, reloading
                // brings the dialog in line with that state. If the old configuration is still
                // valid, the current data is kept.
                if (!_service.IsConfigured)
                    await this.LoadAllAsync();
                return;
            }

            await this.LoadAllAsync();
        }

        #region Vorlagen

        private void FillTemplateList(string selectId)
        {
            // Items.Clear and Items.Add run under _loading, so the selection handler ignores them.
            _loading = true;
            try
            {
                this.lstTemplates.BeginUpdate();
                this.lstTemplates.Items.Clear();
                foreach (var template in _templates)
                {
                    // The first column shows the description, or the Id when the description is
                    // blank. The second column always shows the Id.
                    var item = new ListViewItem(string.IsNullOrWhiteSpace(template.Description) ? template.Id : template.Description);
                    item.SubItems.Add(template.Id);
                    item.Tag = template;
                    this.lstTemplates.Items.Add(item);
                }
                this.lstTemplates.EndUpdate();
            }
            finally
            {
                _loading = false;
            }

            // Ids are compared with ordinal equality here. A null or unknown selectId falls back
            // to the first item. Setting Selected fires lstTemplates_SelectedIndexChanged outside
            // _loading, which shows that template.
            var selected = this.lstTemplates.Items.Cast<ListViewItem>().FirstOrDefault(i => ((MailTemplate)i.Tag).Id == selectId)
                        ?? this.lstTemplates.Items.Cast<ListViewItem>().FirstOrDefault();
            if (selected != null)
            {
                selected.Selected = true;
                selected.EnsureVisible();
            }
            else
            {
                // If the list is empty, the fields are cleared and disabled.
                this.ShowTemplate(null);
            }

            this.SetEnabled(_store != null);
        }

        private async void lstTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs before the _loading check, so the button states follow the selection even while
            // the list is being refilled.
            this.SetEnabled(_store != null);
            if (_loading)
                return;

            var next = this.lstTemplates.SelectedItems.Count > 0 ? this.lstTemplates.SelectedItems[0].Tag as MailTemplate : null;
            // Deselecting, for example by clicking empty space, keeps the current template shown.
            // Reselecting the same template does nothing.
            if (next == null || ReferenceEquals(next, _currentTemplate))
                return;

            // The edits must be stored in the old template object before ShowTemplate overwrites
            // the fields with the new one.
            await this.CaptureTemplateAsync();
            this.ShowTemplate(next);
        }

        private bool TemplateExists(string id)
        {
            // The comparison ignores case, so "Angebot" and "angebot" count as the same template.
            return _templates.Any(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        private string AskTemplateId(string title, string initial)
        {
            // Returns null when the input is cancelled, blank after trimming, or already used by
            // another template.
            var id = TextInputDialog.Ask(this, title, L.T("Name der Vorlage (eindeutige Kennung, später nicht änderbar):"), initial)?.Trim();
            if (string.IsNullOrEmpty(id))
                return null;
            if (this.TemplateExists(id))
            {
                DialogHelper.Warn(this, L.T("Die Vorlage „{0}“ gibt es bereits.", id), null);
                return null;
            }
            return id;
        }

        private async void btnTplNew_Click(object sender, EventArgs e)
        {
            var id = this.AskTemplateId(L.T("Neue Vorlage"), string.Empty);
            if (id == null)
                return;

            // The current template is captured only after a valid Id was entered, so cancelling
            // the prompt leaves everything untouched.
            await this.CaptureTemplateAsync();
            // A new template starts with a single empty paragraph, its Id as description, and
            // manual sending turned on. AddTemplate marks it dirty right away.
            var template = new MailTemplate { Id = id, Description = id, ManualSending = true, Html = "<p><br></p>" };
            this.AddTemplate(template);
        }

        private async void btnTplCopy_Click(object sender, EventArgs e)
        {
            if (_currentTemplate == null)
                return;

            // Captured before cloning, so the copy includes edits to the source that have not been
            // saved yet.
            await this.CaptureTemplateAsync();
            var id = this.AskTemplateId(L.T("Vorlage kopieren"), _currentTemplate.Id + L.T(" Kopie"));
            if (id == null)
                return;

            // After cloning, Id and Description are replaced, Deleted is cleared, and Inserted is
            // reset to a fixed value. When the source has no description, the copy's description
            // is built from the source Id.
            var copy = DialogHelper.Clone(_currentTemplate);
            copy.Id = id;
            copy.Description = (_currentTemplate.Description ?? _currentTemplate.Id) + " (Kopie)";
            copy.Deleted = false;
            copy.Inserted = new DateTime(1900, 1, 1);
            this.AddTemplate(copy);
        }

        private void AddTemplate(MailTemplate template)
        {
            _templates.Add(template);
            _dirtyTemplates.Add(template.Id);
            _deletedTemplates.Remove(template.Id);
            // With the current template cleared, the selection handler started by FillTemplateList
            // skips the capture (which the callers already did) and always shows the new template.
            _currentTemplate = null;
            this.FillTemplateList(template.Id);
            // Focus moves to the description field with its text selected, so typing replaces the
            // default description, which is the Id.
            this.txtTplDescription.Focus();
            this.txtTplDescription.SelectAll();
        }

        private void btnTplDelete_Click(object sender, EventArgs e)
        {
            var template = _currentTemplate;
            if (template == null)
                return;
            if (!DialogHelper.Confirm(this, L.T("Vorlage „{0}“ löschen?", template.Description ?? template.Id), L.T("Vorlage löschen")))
                return;

            // The template is removed only from memory. The store delete happens on OK, and any
            // pending save for this Id is dropped.
            _templates.Remove(template);
            _dirtyTemplates.Remove(template.Id);
            _deletedTemplates.Add(template.Id);
            // Cleared so the selection handler does not capture the fields of the removed template
            // into its object.
            _currentTemplate = null;
            this.FillTemplateList(null);
        }

        private void ShowTemplate(MailTemplate template)
        {
            // Fields are filled under _loading, so their TextChanged and CheckedChanged events do
            // not mark the template dirty. A null template clears every field and disables the
            // editing controls.
            _loading = true;
            try
            {
                _currentTemplate = template;
                this.txtTplId.Text = template?.Id ?? string.Empty;
                this.txtTplDescription.Text = template?.Description ?? string.Empty;
                this.txtTplSubject.Text = template?.Subject ?? string.Empty;
                // If the template refers to a layout that no longer exists, this adds a "not
                // present" entry to the combo.
                this.SelectLayout(template?.LayoutId);
                this.chkTplManual.Checked = template?.ManualSending ?? false;
                this.txtTplCc.Text = template?.Cc ?? string.Empty;
                this.txtTplBcc.Text = template?.Bcc ?? string.Empty;
                this.txtTplUsers.Text = template?.Users ?? string.Empty;
                this.txtTplAttachments.Text = template?.Attachments ?? string.Empty;
                _html = template?.Html ?? string.Empty;

                var enabled = template != null;
                foreach (var control in new Control[] { this.txtTplDescription, this.txtTplSubject, this.cboTplLayout, this.chkTplManual, this.txtTplCc, this.txtTplBcc, this.txtTplUsers, this.btnTplAddMe, this.txtTplAttachments, this.btnTplAddAttachment, this.tabTplBody })
                    control.Enabled = enabled;

                // A body containing <html or <head is a full document, so it opens in the HTML
                // source tab instead of the rich editor. Every body does so when the editor is not
                // available.
                var hasDocumentMarkup = _html.Contains("<html", StringComparison.OrdinalIgnoreCase) || _html.Contains("<head", StringComparison.OrdinalIgnoreCase);
                var source = !_richEditor || hasDocumentMarkup ? this.tabTplSource : this.tabTplEdit;
                // Reset so that the flush triggered by the tab change does not copy the previous
                // template's editor or source content into _html, which already holds the new
                // body.
                _activeBodyTab = null;
                // Changing the tab raises tabTplBody_SelectedIndexChanged, which shows the body.
                // If the right tab is already selected no event fires, so ShowBodyAsync is started
                // directly without awaiting it.
                if (!ReferenceEquals(this.tabTplBody.SelectedTab, source))
                    this.tabTplBody.SelectedTab = source;
                else
                    _ = this.ShowBodyAsync();
            }
            finally
            {
                _loading = false;
            }
        }

        private async void tabTplBody_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The leaving tab is flushed before the new tab is filled, so an edit made in one tab
            // is visible in the next.
            await this.FlushBodyAsync();
            await this.ShowBodyAsync();
        }

        /// <summary>Übernimmt den aktuell bearbeiteten Inhalt ins Vorlagen-Objekt (noch nicht in die Datenbank).</summary>
        private async Task FlushBodyAsync()
        {
            // Only the Text and HTML source tabs hold editable content. Leaving the preview tab,
            // or having no active tab, flushes nothing.
            if (ReferenceEquals(_activeBodyTab, this.tabTplEdit) && _richEditor)
            {
                var html = await this.edtTemplate.GetHtmlAsync();
                // Output equal to the baseline means the user made no edit, and _html keeps its
                // exact text.
                if (html != _editorBaseline)
                {
                    _html = html;
                    _editorBaseline = html;
                }
            }
            else if (ReferenceEquals(_activeBodyTab, this.tabTplSource))
            {
                // The source box has no change handler. An edit there is noticed later, when
                // CaptureTemplateAsync compares _html with template.Html.
                _html = this.txtTplHtml.Text;
            }
        }

        private async Task ShowBodyAsync()
        {
            var tab = this.tabTplBody.SelectedTab;
            _activeBodyTab = tab;

            if (ReferenceEquals(tab, this.tabTplEdit) && _richEditor)
            {
                // The baseline is read back after loading, so it holds the editor's own form of
                // the HTML rather than _html.
                await this.edtTemplate.SetHtmlAsync(_html);
                _editorBaseline = await this.edtTemplate.GetHtmlAsync();
            }
            else if (ReferenceEquals(tab, this.tabTplSource))
            {
                this.txtTplHtml.Text = _html;
            }
            else if (ReferenceEquals(tab, this.tabTplPreview))
            {
                // The preview uses the layout chosen in the combo, even if that choice has not
                // been captured yet.
                this.ShowPreview(this.webTplPreview, this.PreviewTemplateHtml());
            }
        }

        private string PreviewTemplateHtml()
        {
            // Layout Ids are matched with ordinal equality. The "(kein Layout)" entry, a missing
            // layout, or a layout with empty HTML shows the bare body. It uses the layout object's
            // Html, which includes layout-tab edits only after CaptureLayout has run.
            var layout = _layouts.FirstOrDefault(l => l.Id == DialogHelper.SelectedValue<string>(this.cboTplLayout));
            if (layout != null && !string.IsNullOrEmpty(layout.Html))
                return EmailMessageExtensions.MergeIntoLayout(layout.Html, _html);
            return _html;
        }

        /// <summary>Übernimmt die Felder (und ggf. den bearbeiteten Inhalt) ins Vorlagen-Objekt.</summary>
        private async Task CaptureTemplateAsync()
        {
            // The template is kept in a local because FlushBodyAsync awaits the editor, and the
            // user may select another template in the meantime.
            var template = _currentTemplate;
            if (template == null)
                return;

            await this.FlushBodyAsync();
            if (!ReferenceEquals(template, _currentTemplate))
                return; // Die Auswahl hat sich inzwischen geändert.

            // A changed body marks the template dirty even when no field event fired.
            if (!string.Equals(template.Html ?? string.Empty, _html, StringComparison.Ordinal))
            {
                template.Html = _html;
                _dirtyTemplates.Add(template.Id);
            }

            // Templates that are not dirty keep their stored field values. The fields are copied
            // only when something changed.
            if (!_dirtyTemplates.Contains(template.Id))
                return;

            // Every text field except the subject is trimmed before storing.
            template.Description = this.txtTplDescription.Text.Trim();
            template.Subject = this.txtTplSubject.Text;
            // A missing selection is stored as an empty string, the same value as "(kein Layout)".
            template.LayoutId = DialogHelper.SelectedValue<string>(this.cboTplLayout) ?? string.Empty;
            template.ManualSending = this.chkTplManual.Checked;
            template.Cc = this.txtTplCc.Text.Trim();
            template.Bcc = this.txtTplBcc.Text.Trim();
            template.Users = this.txtTplUsers.Text.Trim();
            template.Attachments = this.txtTplAttachments.Text.Trim();

            UpdateListItem(this.lstTemplates, template, template.Description);
        }

        private static void UpdateListItem(ListView list, object tag, string description)
        {
            // The item is found by reference, because its Tag holds the object itself.
            var item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => ReferenceEquals(i.Tag, tag));
            // A blank description leaves the list text unchanged, so the entry keeps its previous
            // text.
            if (item != null && !string.IsNullOrWhiteSpace(description) && item.Text != description)
                item.Text = description;
        }

        private void TemplateField_Changed(object sender, EventArgs e)
        {
            // The current template's Id is marked dirty, so its fields are copied into it at the
            // next capture.
            if (!_loading && _currentTemplate != null)
                _dirtyTemplates.Add(_currentTemplate.Id);
        }

        private void cboTplLayout_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A layout change also counts as a template change, and the preview is refreshed if it
            // is visible.
            this.TemplateField_Changed(sender, e);
            if (!_loading && ReferenceEquals(this.tabTplBody.SelectedTab, this.tabTplPreview))
                this.ShowPreview(this.webTplPreview, this.PreviewTemplateHtml());
        }

        private void FillLayoutCombo()
        {
            // The selected value is restored after the combo is refilled. The caller's _loading
            // value is restored instead of being set to false, so a caller that is already loading
            // stays protected, and reselecting does not mark the current template dirty.
            var value = DialogHelper.SelectedValue<string>(this.cboTplLayout);
            var loading = _loading;
            _loading = true;
            try
            {
                this.cboTplLayout.Items.Clear();
                // The entry with an empty value stands for "no layout" and always comes first.
                this.cboTplLayout.Items.Add(new ComboEntry<string>(L.T("(kein Layout)"), string.Empty));
                // Layouts are sorted by description, falling back to the Id only when the
                // description is null, ignoring case under the current culture. The shown text
                // also falls back to the Id when the description is blank.
                foreach (var layout in _layouts.OrderBy(l => l.Description ?? l.Id, StringComparer.CurrentCultureIgnoreCase))
                    this.cboTplLayout.Items.Add(new ComboEntry<string>(string.IsNullOrWhiteSpace(layout.Description) ? layout.Id : layout.Description, layout.Id));

                this.SelectLayout(value);
            }
            finally
            {
                _loading = loading;
            }
        }

        private void SelectLayout(string layoutId)
        {
            layoutId = layoutId ?? string.Empty;
            // An Id not in the combo gets its own entry, so capturing the template keeps the
            // reference instead of losing it. Example: after layout "Brief" is deleted, a template
            // still using it shows "Brief (nicht vorhanden)".
            if (layoutId.Length > 0 && !this.cboTplLayout.Items.Cast<ComboEntry<string>>().Any(c => c.Value == layoutId))
                this.cboTplLayout.Items.Add(new ComboEntry<string>(layoutId + L.T(" (nicht vorhanden)"), layoutId));

            DialogHelper.SelectValue(this.cboTplLayout, layoutId);
        }

        private void btnTplAddMe_Click(object sender, EventArgs e)
        {
            if (_currentTemplate == null)
                return;

            // Entries are split on ';', trimmed, and empty ones dropped. Example: "anna;
            // DOM\bob;" gives "anna" and "DOM\bob". For the user "carl" the text becomes "anna;
            // DOM\bob; carl".
            var users = this.txtTplUsers.Text.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).Where(u => u.Length > 0).ToList();
            if (users.Count == 0)
            {
                this.txtTplUsers.Text = Environment.UserName;
                return;
            }

            var me = Environment.UserName;
            // The name counts as already present whether written as the bare user name or as
            // DOMAIN\name, ignoring case. In that case the text is not changed.
            if (users.Any(u => string.Equals(u, me, StringComparison.OrdinalIgnoreCase) || string.Equals(u, Environment.UserDomainName + "\\" + me, StringComparison.OrdinalIgnoreCase)))
                return;

            users.Add(me);
            // Setting the text fires TextChanged, which marks the template dirty.
            this.txtTplUsers.Text = string.Join("; ", users);
        }

        private void btnTplAddAttachment_Click(object sender, EventArgs e)
        {
            if (_currentTemplate == null || this.ofdAttachment.ShowDialog(this) != DialogResult.OK)
                return;

            // Existing paths are parsed the same way as the users list. Files picked again are
            // skipped, with paths compared ignoring case.
            var attachments = this.txtTplAttachments.Text.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
            foreach (var file in this.ofdAttachment.FileNames)
            {
                if (!attachments.Contains(file, StringComparer.OrdinalIgnoreCase))
                    attachments.Add(file);
            }
            this.txtTplAttachments.Text = string.Join("; ", attachments);
        }

        #endregion

        #region Editor-Symbolleiste

        private async Task ExecAsync(string command, string value = null)
        {
            // Does nothing without a template or without the rich editor. Focus is then handed
            // back to the editor so typing can continue in place.
            if (_currentTemplate == null || !_richEditor)
                return;

            await this.edtTemplate.ExecAsync(command, value);
            this.edtTemplate.FocusEditor();
        }

        private async void tbBold_Click(object sender, EventArgs e)
        {
            await this.ExecAsync("bold");
        }

        private async void tbItalic_Click(object sender, EventArgs e)
        {
            await this.ExecAsync("italic");
        }

        private async void tbUnderline_Click(object sender, EventArgs e)
        {
            await this.ExecAsync("underline");
        }

        private async void tbBullets_Click(object sender, EventArgs e)
        {
            await this.ExecAsync("insertUnorderedList");
        }

        private async void tbNumbers_Click(object sender, EventArgs e)
        {
            await this.ExecAsync("insertOrderedList");
        }

        private async void tbLink_Click(object sender, EventArgs e)
        {
            if (_currentTemplate == null)
                return;

            var url = TextInputDialog.Ask(this, L.T("Link einfügen"), "Adresse (z. B. https://www.example.com oder name@example.com):", "https://");
            if (string.IsNullOrWhiteSpace(url) || url == "https://")
                return;

            if (!url.Contains(':') && url.Contains('@'))
                url = "mailto:" + url;
            else if (!url.Contains(':'))
                url = "https://" + url;

            var selection = await this.edtTemplate.GetSelectionTextAsync();
            // Selected text is turned into the link. Without a selection, an anchor is inserted
            // that shows the address, minus the 7-character "mailto:" prefix. Both href and text
            // are HTML-encoded.
            if (selection.Length > 0)
                await this.ExecAsync("createLink", url);
            else
            {
                var text = url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
                await this.edtTemplate.InsertHtmlAsync($"<a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(text)}</a>");
            }
        }

        private async void tbImage_Click(object sender, EventArgs e)
        {
            if (_currentTemplate == null)
                return;

            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = L.T("Bild einfügen");
                dialog.Filter = L.T("Bilder (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|Alle Dateien (*.*)|*.*");
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                try
                {
                    var info = new FileInfo(dialog.FileName);
                    // KB is computed with integer division. Example: a 450000-byte file is
                    // reported as 439 KB. Only files above 307200 bytes ask for confirmation.
                    if (info.Length > LargeImageBytes && !DialogHelper.Confirm(this, L.T("Das Bild ist {0} KB groß. Große Bilder vergrößern jede Nachricht aus dieser Vorlage.{1}Trotzdem einfügen?", info.Length / 1024, Environment.NewLine), L.T("Bild einfügen")))
                        return;

                    var bytes = await File.ReadAllBytesAsync(dialog.FileName);
                    // The MIME type comes from the file extension. .jpg, .jpeg and any other
                    // extension are labelled image/jpeg.
                    var mime = info.Extension.ToLowerInvariant() switch
                    {
                        ".png" => "image/png",
                        ".gif" => "image/gif",
                        ".bmp" => "image/bmp",
                        _ => "image/jpeg",
                    };

                    // The image is embedded as a base64 data URI, so its bytes become part of the
                    // template HTML and of every message built from it.
                    var src = "data:" + mime + ";base64," + Convert.ToBase64String(bytes);
                    await this.edtTemplate.InsertHtmlAsync($"<img src=\"{src}\" alt=\"{WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(dialog.FileName))}\">");
                }
                catch (Exception ex)
                {
                    Program.ShowError(L.T("Bild einfügen"), ex);
                }
            }
        }

        private async void tbVariable_Click(object sender, EventArgs e)
        {
            if (_currentTemplate == null)
                return;

            var name = TextInputDialog.Ask(this, L.T("Platzhalter einfügen"), L.T("Name des Platzhalters (z. B. Anrede). Er wird beim Verfassen abgefragt:"), string.Empty)?.Trim();
            if (string.IsNullOrEmpty(name))
                return;

            // Inserted as encoded text, not markup. Example: "Anrede" becomes the text {{Anrede}}.
            await this.edtTemplate.InsertHtmlAsync(WebUtility.HtmlEncode("{{" + name + "}}"));
        }

        #endregion

        #region Layouts

        /// <summary>
        /// Works like FillTemplateList: selection is set outside _loading so
        /// lstLayouts_SelectedIndexChanged shows the layout, and an empty list clears the fields.
        /// </summary>
        private void FillLayoutList(string selectId)
        {
            _loading = true;
            try
            {
                this.lstLayouts.BeginUpdate();
                this.lstLayouts.Items.Clear();
                foreach (var layout in _layouts)
                {
                    var item = new ListViewItem(string.IsNullOrWhiteSpace(layout.Description) ? layout.Id : layout.Description);
                    item.SubItems.Add(layout.Id);
                    item.Tag = layout;
                    this.lstLayouts.Items.Add(item);
                }
                this.lstLayouts.EndUpdate();
            }
            finally
            {
                _loading = false;
            }

            var selected = this.lstLayouts.Items.Cast<ListViewItem>().FirstOrDefault(i => ((MailLayout)i.Tag).Id == selectId)
                        ?? this.lstLayouts.Items.Cast<ListViewItem>().FirstOrDefault();
            if (selected != null)
            {
                selected.Selected = true;
                selected.EnsureVisible();
            }
            else
            {
                this.ShowLayout(null);
            }

            this.SetEnabled(_store != null);
        }

        private void lstLayouts_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetEnabled(_store != null);
            if (_loading)
                return;

            var next = this.lstLayouts.SelectedItems.Count > 0 ? this.lstLayouts.SelectedItems[0].Tag as MailLayout : null;
            if (next == null || ReferenceEquals(next, _currentLayout))
                return;

            // Capture is synchronous here, because the layout HTML is read straight from the text
            // box.
            this.CaptureLayout();
            this.ShowLayout(next);
        }

        private void ShowLayout(MailLayout layout)
        {
            // Filled under _loading, so LayoutField_Changed does not mark the layout dirty. A
            // visible preview is refreshed for the newly shown layout.
            _loading = true;
            try
            {
                _currentLayout = layout;
                this.txtLayId.Text = layout?.Id ?? string.Empty;
                this.txtLayDescription.Text = layout?.Description ?? string.Empty;
                this.txtLayHtml.Text = layout?.Html ?? string.Empty;
                this.txtLayDescription.Enabled = this.tabLayBody.Enabled = layout != null;

                if (ReferenceEquals(this.tabLayBody.SelectedTab, this.tabLayPreview))
                    this.ShowPreview(this.webLayPreview, this.LayoutPreviewHtml());
            }
            finally
            {
                _loading = false;
            }
        }

        private string LayoutPreviewHtml()
        {
            // Merges the text box contents rather than layout.Html, so the preview shows edits
            // that have not been captured yet.
            return EmailMessageExtensions.MergeIntoLayout(this.txtLayHtml.Text, LayoutPreviewContent);
        }

        /// <summary>Übernimmt die Layout-Felder ins Layout-Objekt.</summary>
        private void CaptureLayout()
        {
            // Only dirty layouts are copied, so untouched layouts keep their loaded values.
            var layout = _currentLayout;
            if (layout == null || !_dirtyLayouts.Contains(layout.Id))
                return;

            layout.Description = this.txtLayDescription.Text.Trim();
            layout.Html = this.txtLayHtml.Text;
            UpdateListItem(this.lstLayouts, layout, layout.Description);
        }

        private void LayoutField_Changed(object sender, EventArgs e)
        {
            if (!_loading && _currentLayout != null)
                _dirtyLayouts.Add(_currentLayout.Id);
        }

        private void tabLayBody_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refreshed only when the preview tab is entered. Nothing needs flushing, because the
            // preview reads the text box directly.
            if (ReferenceEquals(this.tabLayBody.SelectedTab, this.tabLayPreview))
                this.ShowPreview(this.webLayPreview, this.LayoutPreviewHtml());
        }

        private void btnLayNew_Click(object sender, EventArgs e)
        {
            var id = TextInputDialog.Ask(this, L.T("Neues Layout"), L.T("Name des Layouts (eindeutige Kennung, später nicht änderbar):"), string.Empty)?.Trim();
            if (string.IsNullOrEmpty(id))
                return;
            // Duplicate Ids are checked ignoring case, as for templates.
            if (_layouts.Any(l => string.Equals(l.Id, id, StringComparison.OrdinalIgnoreCase)))
            {
                DialogHelper.Warn(this, L.T("Das Layout „{0}“ gibt es bereits.", id), null);
                return;
            }

            this.CaptureLayout();
            // A new layout starts as a minimal HTML document with the {{Inhalt}} placeholder in
            // its body.
            var layout = new MailLayout
            {
                Id = id,
                Description = id,
                Html = "<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\">\r\n</head>\r\n<body style=\"font-family:'Segoe UI',Arial,sans-serif;font-size:11pt\">\r\n{{Inhalt}}\r\n</body>\r\n</html>"
            };
            _layouts.Add(layout);
            _dirtyLayouts.Add(layout.Id);
            _deletedLayouts.Remove(layout.Id);
            _currentLayout = null;
            this.FillLayoutList(layout.Id);
            // The template combo is refilled so the new layout can be picked at once.
            this.FillLayoutCombo();
        }

        private void btnLayDelete_Click(object sender, EventArgs e)
        {
            var layout = _currentLayout;
            if (layout == null)
                return;

            // Counts the templates referring to this layout by ordinal Id equality. Those
            // templates keep their LayoutId, and the combo then lists it as not present.
            var used = _templates.Count(t => t.LayoutId == layout.Id);
            var message = L.T("Layout „{0}“ löschen?", layout.Description ?? layout.Id);
            if (used > 0)
                message += Environment.NewLine + L.T("Es wird von {0} Vorlage(n) verwendet; diese werden dann ohne Layout versendet.", used);
            if (!DialogHelper.Confirm(this, message, L.T("Layout löschen")))
                return;

            _layouts.Remove(layout);
            _dirtyLayouts.Remove(layout.Id);
            _deletedLayouts.Add(layout.Id);
            _currentLayout = null;
            this.FillLayoutList(null);
            // Refilled so the template combo no longer offers the deleted layout.
            this.FillLayoutCombo();
        }

        #endregion

        #region Vorschau (WebView2)

        private async Task InitPreviewAsync()
        {
            try
            {
                // Only the first dialog creates the environment, with its user data folder under
                // the profile data folder.
                if (_environment == null)
                {
                    var data = Path.Combine(ProfileManager.DataFolder, "WebView2");
                    _environment = WebViewCore.CoreWebView2Environment.CreateAsync(null, data, new WebViewCore.CoreWebView2EnvironmentOptions("--disable-features=msSmartScreenProtection"));
                }

                var environment = await _environment;
                foreach (var web in new[] { this.webTplPreview, this.webLayPreview })
                {
                    // Initialization awaits the browser engine, so the loop stops if the dialog
                    // was closed meanwhile.
                    if (this.IsDisposed)
                        return;

                    await web.EnsureCoreWebView2Async(environment);

                    var core = web.CoreWebView2;
                    // The previews only display content: scripts, dev tools, the status bar and
                    // default context menus are off. Marking new-window requests as handled keeps
                    // links from opening other windows.
                    core.Settings.AreDevToolsEnabled = false;
                    core.Settings.IsStatusBarEnabled = false;
                    core.Settings.IsScriptEnabled = false;
                    core.Settings.AreDefaultContextMenusEnabled = false;
                    core.NewWindowRequested += (_, args) => args.Handled = true;
                }
                _previewReady = true;
            }
            catch (Exception ex)
            {
                Log.Error("Vorlagen-Vorschau (WebView2)", ex);
                // On any failure both preview tabs are removed and _previewReady stays false, so
                // ShowPreview does nothing.
                this.tabTplBody.TabPages.Remove(this.tabTplPreview);
                this.tabLayBody.TabPages.Remove(this.tabLayPreview);
            }
        }

        private void ShowPreview(WebView2 web, string html)
        {
            if (!_previewReady)
                return;

            try
            {
                // Blank HTML is replaced by an empty document.
                web.CoreWebView2.NavigateToString(string.IsNullOrWhiteSpace(html) ? "<html><body></body></html>" : html);
            }
            catch (ArgumentException ex)
            {
                Log.Error("Vorlagen-Vorschau", ex);
                web.CoreWebView2.NavigateToString("<p style=\"font-family:'Segoe UI'\">Die Vorlage ist für die Vorschau zu groß.</p>");
            }
        }

        #endregion

        #region Speichern / Schließen

        private async void btnOk_Click(object sender, EventArgs e)
        {
            if (_store == null || _service == null)
                return;

            // Pending edits in the fields are captured first, so the lists built below include
            // them.
            await this.CaptureTemplateAsync();
            this.CaptureLayout();

            this.btnOk.Enabled = false;
            this.UseWaitCursor = true;
            try
            {
                var store = _store;
                // The work lists are snapshots taken on the UI thread, so the worker never reads
                // the live lists or sets.
                var saveTemplates = _templates.Where(t => _dirtyTemplates.Contains(t.Id)).ToList();
                var saveLayouts = _layouts.Where(l => _dirtyLayouts.Contains(l.Id)).ToList();
                var deleteTemplates = _deletedTemplates.ToList();
                var deleteLayouts = _deletedLayouts.ToList();

                await Task.Run(async () =>
                {
                    // Reihenfolge: erst überflüssiges entfernen, dann abhängige Layouts, dann die Vorlagen.
                    foreach (var id in deleteTemplates)
                        await store.DeleteTemplateAsync(id).ConfigureAwait(false);
                    // Because deletions run before saves, deleting "A" and then adding "a" removes
                    // the old entry before the new one is written.
                    foreach (var id in deleteLayouts)
                        await store.DeleteLayoutAsync(id).ConfigureAwait(false);
                    foreach (var layout in saveLayouts)
                        await store.SaveLayoutAsync(layout).ConfigureAwait(false);
                    foreach (var template in saveTemplates)
                        await store.SaveTemplateAsync(template).ConfigureAwait(false);
                });

                // The sets are cleared and Invalidate runs only after every store call succeeded.
                // Setting DialogResult closes the form, and FormClosing lets an OK result through.
                _dirtyTemplates.Clear();
                _dirtyLayouts.Clear();
                _deletedTemplates.Clear();
                _deletedLayouts.Clear();
                _service.Invalidate();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // If a store call failed, the earlier calls may already have taken effect. The
                // sets are kept, so pressing OK again repeats every call.
                Program.ShowError(L.T("Vorlagen speichern"), ex);
                if (!this.IsDisposed)
                {
                    this.btnOk.Enabled = true;
                    this.UseWaitCursor = false;
                }
            }
        }

        private async void TemplateManagerDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // OK results, a dialog without a store, and a close the user already confirmed go
            // through unchanged.
            if (this.DialogResult == DialogResult.OK || _store == null || _closeConfirmed)
                return;

            // An async handler cannot hold the close open while it awaits, so the close is always
            // cancelled first. It is repeated below once the user agrees.
            e.Cancel = true;
            await this.CaptureTemplateAsync();
            this.CaptureLayout();
            if (this.IsDisposed)
                return;

            // If the user declines, the close stays cancelled and the dialog remains open with its
            // edits.
            if (this.HasChanges && !DialogHelper.Confirm(this, L.T("Die Änderungen an den Vorlagen wurden noch nicht gespeichert. Verwerfen?"), L.T("Vorlagen")))
                return;

            // The flag lets the repeated Close pass the check at the top of this handler.
            _closeConfirmed = true;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion
    }
}
