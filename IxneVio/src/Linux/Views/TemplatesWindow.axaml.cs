/*
 * Lets the user edit the stored mail templates of one kind (snippets or message templates) and
 * saves the changes only when OK is pressed. LoadAsync fetches the items, and FillList shows them
 * sorted by name. ShowSelectedAsync first writes the edits of the previously shown item back
 * through CaptureAsync, then loads the newly selected item into the fields and the HTML editor.
 * The _loading flag stops selection and text events raised by the code itself from marking items
 * dirty. SaveAsync deletes removed items from storage and saves only the items whose ids are in
 * _dirty; Cancel closes without writing anything.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class TemplatesWindow : Window
{
	private readonly ProfileSession _session;
	private readonly TemplateKind _kind;
	private List<MailTemplateItem> _items = [];
	private readonly List<MailTemplateItem> _deleted = [];
	/// <summary>
	/// Holds the ids of items whose fields were edited or that were newly created; SaveAsync writes
	/// only these items.
	/// </summary>
	private readonly HashSet<string> _dirty = [];
	private MailTemplateItem? _shown;
	/// <summary>
	/// Starts as true so that events raised during construction and the first fill neither mark
	/// anything dirty nor trigger ShowSelectedAsync before LoadAsync has finished.
	/// </summary>
	private bool _loading = true;

	// Nur für den Designer
	public TemplatesWindow() => InitializeComponent();

	public TemplatesWindow(ProfileSession session, TemplateKind kind) : this()
	{
		_session = session;
		_kind = kind;
		UiText.Apply(this);
		Title = kind == TemplateKind.Snippet ? L.T("Schnellbausteine") : L.T("Vorlagen");
		// The subject field applies only to message templates, and the questions field only to
		// snippets.
		SubjectCaption.IsVisible = SubjectBox.IsVisible =
			kind == TemplateKind.Message;
		QuestionsCaption.IsVisible = QuestionsBox.IsVisible =
			kind == TemplateKind.Snippet;

		ItemList.SelectionChanged += async (_, _) => await ShowSelectedAsync();
		NewButton.Click += async (_, _) => await NewAsync();
		DeleteButton.Click += async (_, _) => await DeleteAsync();
		NameBox.TextChanged += (_, _) => MarkDirty();
		SubjectBox.TextChanged += (_, _) => MarkDirty();
		QuestionsBox.TextChanged += (_, _) => MarkDirty();
		Editor.ContentChanged += (_, _) => MarkDirty();
		EditorTools.Wire(this, Editor, BoldButton, ItalicButton, UnderlineButton,
			ColorButton, LeftButton, CenterButton, LinkButton, ImageButton, TableButton,
			ClearButton, SourceButton);
		OkButton.Click += async (_, _) => await SaveAsync();
		CancelButton.Click += (_, _) => Close();
		// Loading waits for Opened, because the editor is initialized asynchronously before the
		// first item is shown.
		Opened += async (_, _) => await LoadAsync();
	}

	private ProfileSession Session => _session ?? throw new InvalidOperationException();

	private void MarkDirty()
	{
		if (!_loading && _shown is not null)
			_dirty.Add(_shown.Id);
	}

	private async Task LoadAsync()
	{
		await Editor.InitializeAsync();
		_items = await Session.Items.GetTemplatesWithStorageAsync(_kind);
		// Selects the alphabetically first item, or nothing when the list is empty (its id is
		// null, so the index becomes -1).
		FillList(_items.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).FirstOrDefault()?.Id);
		_loading = false;
		await ShowSelectedAsync();
	}

	private void FillList(string? selectId)
	{
		// Set while the list is filled, as LoadAsync does, so the SelectionChanged it raises returns early; the callers
		// show the selected entry themselves.
		var wasLoading = _loading;
		_loading = true;
		var sorted = _items.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
		ItemList.ItemsSource = sorted.Select(i => i.Name).ToList();
		// Tag keeps the sorted items parallel to the displayed names, so Selected can map an index
		// back to its item even when two items share a name.
		ItemList.Tag = sorted;
		ItemList.SelectedIndex = selectId is null ? -1 : sorted.FindIndex(i => i.Id == selectId);
		_loading = wasLoading;
	}

	private MailTemplateItem? Selected =>
		ItemList.Tag is List<MailTemplateItem> list
			&& ItemList.SelectedIndex >= 0 && ItemList.SelectedIndex < list.Count
			? list[ItemList.SelectedIndex] : null;

	/// <summary>Übernimmt die Oberfläche in den gezeigten Eintrag.</summary>
	private async Task CaptureAsync()
	{
		// Items that were not edited are skipped, so their HTML never goes through the editor.
		if (_shown is null || !_dirty.Contains(_shown.Id)) return;
		_shown.Name = (NameBox.Text ?? string.Empty).Trim();
		_shown.Subject = (SubjectBox.Text ?? string.Empty).Trim();
		_shown.Questions = (QuestionsBox.Text ?? string.Empty).Replace("\r\n", "\n").Trim();
		_shown.Html = await Editor.GetHtmlAsync();
	}

	private async Task ShowSelectedAsync()
	{
		if (_loading) return;
		// This must run before _shown is switched; otherwise the pending edits would be written
		// into the newly selected item.
		await CaptureAsync();
		_shown = Selected;
		_loading = true;
		NameBox.Text = _shown?.Name ?? string.Empty;
		SubjectBox.Text = _shown?.Subject ?? string.Empty;
		QuestionsBox.Text = _shown?.Questions ?? string.Empty;

		// eingebettete Anhänge als data:-URIs
		var html = _shown?.Html ?? string.Empty;
		// Only attachments that have a content id are inlined. For example, ContentId "<img1>"
		// turns "cid:img1" into "data:<type>;base64,…", with the match ignoring case.
		foreach (var att in _shown?.Attachments.Where(a => !string.IsNullOrEmpty(a.ContentId))
					 ?? Enumerable.Empty<TemplateAttachment>())
			html = html.Replace("cid:" + att.ContentId.Trim('<', '>'),
				$"data:{att.ContentType};base64,{Convert.ToBase64String(att.Content)}",
				StringComparison.OrdinalIgnoreCase);
		await Editor.SetHtmlAsync(html);
		// The text boxes (the editor's too) raise TextChanged through the dispatcher, and the web document's change
		// message comes after setHtml, so _loading is cleared only once the editor has answered again and the
		// dispatcher's pending work has run.
		await Editor.GetHtmlAsync();
		await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
		_loading = false;
		// All fields stay disabled while nothing is selected, for example when the list is empty.
		NameBox.IsEnabled = SubjectBox.IsEnabled = QuestionsBox.IsEnabled =
			Editor.IsEnabled = DeleteButton.IsEnabled = _shown is not null;
	}

	private async Task NewAsync()
	{
		var name = await Dialogs.InputAsync(this, Title ?? string.Empty,
			_kind == TemplateKind.Snippet ? L.T("Name des Schnellbausteins:") : L.T("Name der Vorlage:"));
		if (string.IsNullOrWhiteSpace(name)) return;
		// Edits are captured before _shown is cleared, so the previous item keeps its changes and
		// the new item is not captured with stale fields.
		await CaptureAsync();
		var item = new MailTemplateItem { Kind = _kind, Name = name.Trim() };
		_items.Add(item);
		// The new item is marked dirty right away, so it is saved even if it is never edited.
		_dirty.Add(item.Id);
		_shown = null;
		FillList(item.Id);
		await ShowSelectedAsync();
		Editor.FocusEditor();
	}

	private async Task DeleteAsync()
	{
		if (Selected is not { } item
			|| !await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
				L.T("„{0}“ löschen?", item.Name))) return;
		_items.Remove(item);
		_deleted.Add(item);
		// Removing the id here stops SaveAsync from writing the deleted item back to storage.
		_dirty.Remove(item.Id);
		_shown = null;
		FillList(_items.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase)
			.FirstOrDefault()?.Id);
		await ShowSelectedAsync();
	}

	private async Task SaveAsync()
	{
		OkButton.IsEnabled = false;
		try
		{
			await CaptureAsync();
			// Deletions run before any saves.
			foreach (var d in _deleted)
				await Session.Items.DeleteTemplateFromStorageAsync(d);
			foreach (var item in _items.Where(i => _dirty.Contains(i.Id)))
			{
				// Bilder stehen als data:-URIs im HTML, die eingebetteten Anhänge entfallen
				if (item.Html.Contains("data:", StringComparison.OrdinalIgnoreCase))
					item.Attachments.RemoveAll(a => !string.IsNullOrEmpty(a.ContentId));
				// A name that is empty after trimming is replaced by a placeholder.
				if (item.Name.Length == 0) item.Name = L.T("(ohne Namen)");
				await Session.Items.SaveTemplateToStorageAsync(item);
			}
			Close();
		}
		catch (Exception ex)
		{
			// On any failure the window stays open and OK becomes clickable again, so the user can
			// retry.
			OkButton.IsEnabled = true;
			await Dialogs.ErrorAsync(this, Title ?? string.Empty, ex);
		}
	}
}
