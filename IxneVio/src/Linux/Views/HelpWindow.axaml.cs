/*
 * Shows help topics in one reusable tool window: ShowTopic creates the window only when none is
 * open, then asks it to select a topic. Construction turns the database topics into a two-level
 * tree of form nodes with topic children. Typing in the filter box swaps the tree's ItemsSource
 * for filtered copies of that tree. Selecting a node renders the topic's parsed RTF as text
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Hilfe: a tool window backed by the help database — a topic tree on the left (filterable), the topic
/// text on the right, and a button that opens the handbook.</summary>
public partial class HelpWindow : Window
{
    /// <summary>
    /// The single open instance, shared by every caller of ShowTopic; the Closed handler resets it
    /// so the next call builds a fresh window.
    /// </summary>
    private static HelpWindow? _current;
    private readonly HelpDatabase _db;

    /// <summary>
    /// The unfiltered root list built by BuildTree. Filtered views use new form nodes but reuse the
    /// child nodes from this list.
    /// </summary>
    private List<HelpNode> _all = [];

    public HelpWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to this() so the named controls exist before the tree is built and the handlers are
    /// wired.
    /// </summary>
    private HelpWindow(HelpDatabase db) : this()
    {
        _db = db;
        UiText.Apply(this);
        BuildTree();
        TopicTree.SelectionChanged += (_, _) =>
        {
            if (TopicTree.SelectedItem is HelpNode node)
                ShowText(node);
        };
        FilterBox.TextChanged += (_, _) => ApplyFilter();
        HandbookButton.Click += async (_, _) => await HelpFiles.OpenHandbookAsync(this);
        CloseButton.Click += (_, _) => Close();
        Closed += (_, _) => _current = null;
    }

    /// <summary>Shows the help window and selects the given topic id (or the main-window topic).</summary>
    public static void ShowTopic(Window owner, string? id)
    {
        var db = HelpContext.Database;
        if (db is null)
        {
            // The dialog task is discarded, so ShowTopic returns without waiting for the user to
            // close it.
            _ = Dialogs.InfoAsync(owner, L.T("Hilfe"), L.T("Die Hilfe wurde nicht mitinstalliert."));
            return;
        }
        if (_current is null)
        {
            _current = new HelpWindow(db);
            _current.Show(owner);
        }
        // A null id falls back to the main-window topic, which BuildTree also sorts to the top.
        _current.Select(id ?? "MainForm");
        _current.Activate();
    }

    private void BuildTree()
    {
        var byId = new Dictionary<string, HelpNode>(StringComparer.OrdinalIgnoreCase);
        // Form topics become root nodes keyed case-insensitively; a repeated id keeps only the
        // last form's node.
        foreach (var form in _db.Topics.Where(t => t.IsForm))
        {
            byId[form.Id] = new HelpNode(form.Id, form.Name);
        }
        // Unlisted topics are parented under their form id — a (placeholder) form folder is created when absent.
        foreach (var topic in _db.Topics.Where(t => !t.IsForm))
        {
            if (!byId.TryGetValue(topic.FormId, out var form))
                byId[topic.FormId] = form = new HelpNode(topic.FormId, topic.FormId);
            form.Children.Add(new HelpNode(topic.Id, topic.Name));
        }
        foreach (var node in byId.Values)
            node.Children.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
        // Orders MainForm first, then the other forms by name, so roots "Zeta", "MainForm",
        // "Alpha" become MainForm, Alpha, Zeta.
        _all = byId.Values.OrderBy(f => f.Id == "MainForm" ? 0 : 1)
            .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        TopicTree.ItemsSource = _all;
    }

    private void ApplyFilter()
    {
        var filter = (FilterBox.Text ?? string.Empty).Trim();
        if (filter.Length == 0)
        {
            TopicTree.ItemsSource = _all;
            return;
        }
        var result = new List<HelpNode>();
        foreach (var form in _all)
        {
            // A matching form name keeps all of its children; otherwise only the children whose
            // names match are kept, and a form with neither is dropped.
            var formHit = form.Name.Contains(filter, StringComparison.CurrentCultureIgnoreCase);
            var children = form.Children.Where(c => formHit || c.Name.Contains(filter, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (!formHit && children.Count == 0)
                continue;
            // A new form node is built so that filtering never changes the Children lists held in
            // _all.
            var node = new HelpNode(form.Id, form.Name);
            node.Children.AddRange(children);
            result.Add(node);
        }
        TopicTree.ItemsSource = result;
    }

    /// <summary>Selects and shows the topic with the given id. An id of the form "form#name" selects that topic
    /// below its form and expands the form.</summary>
    private void Select(string id)
    {
        // Clearing the filter restores the full tree, so the lookups below always find nodes from
        // _all.
        FilterBox.Text = string.Empty;
        TopicTree.ItemsSource = _all;
        // For "Options#Proxy", formId is "Options", and the child is matched against the full id
        // "Options#Proxy".
        var formId = id.Contains('#') ? id[..id.IndexOf('#')] : id;
        var formNode = _all.FirstOrDefault(f => string.Equals(f.Id, formId, StringComparison.OrdinalIgnoreCase));
        var target = string.Equals(formId, id, StringComparison.OrdinalIgnoreCase)
            ? formNode
            : formNode?.Children.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));
        if (target is null)
            return;
        // The form is expanded only when the tree has a TreeViewItem container for it; otherwise
        // the selection proceeds without expanding.
        if (!ReferenceEquals(target, formNode) && TopicTree.ContainerFromItem(formNode) is TreeViewItem item)
            item.IsExpanded = true;
        // Assigning the already selected item would not change the selection, so the text is shown
        // directly instead.
        if (ReferenceEquals(TopicTree.SelectedItem, target))
            ShowText(target);
        else
            TopicTree.SelectedItem = target;
    }

    private void ShowText(HelpNode node)
    {
        TopicTitle.Text = node.Name;
        TopicBody.Children.Clear();
        // Each parsed paragraph becomes one wrapping, selectable block of runs in the current
        // language.
        foreach (var paragraph in HelpRtf.Parse(_db.GetRtf(node.Id, L.Language)))
        {
            var block = new SelectableTextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
            if (paragraph.Bullet)
            {
                // Bullet paragraphs are indented by 18 and start with a bullet run.
                block.Margin = new Avalonia.Thickness(18, 0, 0, 0);
                block.Inlines!.Add(new Avalonia.Controls.Documents.Run("•  "));
            }
            foreach (var run in paragraph.Runs)
            {
                block.Inlines!.Add(new Avalonia.Controls.Documents.Run(run.Text)
                {
                    FontWeight = run.Bold ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal,
                    FontStyle = run.Italic ? Avalonia.Media.FontStyle.Italic : Avalonia.Media.FontStyle.Normal
                });
            }
            TopicBody.Children.Add(block);
        }
        // When the RTF yields no paragraphs, a dimmed placeholder text is shown instead.
        if (TopicBody.Children.Count == 0)
        {
            TopicBody.Children.Add(new TextBlock { Text = L.T("Zu diesem Thema gibt es noch keinen Hilfetext."), Opacity = 0.6 });
        }
    }
}

