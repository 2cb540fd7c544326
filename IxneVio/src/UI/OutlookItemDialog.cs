using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Der Übergang von Outlook hierher — wie Outlook lässt die Datei-Seite eines E-Mails „Element einfügen…"
/// zu (Fund 157). Gewählt wird eine Nachricht, ein Kontakt oder ein Termin; das gewählte Element wird als
/// Anlage oder als Text in die Nachricht eingefügt.
/// </summary>
public partial class OutlookItemDialog : Form
{
    private readonly ProfileSession? _session;
    private readonly OutlookItemKind _kind;
    private int _loadId;

    /// <summary>Nur für den Designer.</summary>
    public OutlookItemDialog()
    {
        InitializeComponent();
        Localization.WinForms.Localizer.Apply(this);
    }

    public OutlookItemDialog(ProfileSession session, OutlookItemKind kind) : this()
    {
        _session = session;
        _kind = kind;

        Text = OutlookItems.Title(kind);
        txtSearch.PlaceholderText = kind switch
        {
            OutlookItemKind.Mail => L.T("Betreff, Absender oder Text"),
            OutlookItemKind.Contact => L.T("Name, E-Mail-Adresse oder Firma"),
            _ => L.T("Suchbegriff")
        };

        rdoAttachment.Text = kind switch
        {
            OutlookItemKind.Mail => L.T("Anlage (.eml)"),
            OutlookItemKind.Contact => L.T("Anlage (.vcf)"),
            OutlookItemKind.Event => L.T("Anlage (.ics)"),
            _ => L.T("Anlage (.txt)")
        };
    }

    /// <summary>Das gewählte Element.</summary>
    public OutlookItemRow? SelectedRow { get; private set; }

    /// <summary>Einfügen als Anlage — andernfalls als Text (der Schalter des Outlook-Dialogs).</summary>
    public bool AsAttachment => rdoAttachment.Checked;

    private async void OutlookItemDialog_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;

        btnOK.Enabled = false;   // kein Element gewählt
        // Without a session the designer constructor was used, so there is nothing to load.
        if (DesignMode || _session is null) return;

        await LoadAsync();
        txtSearch.Focus();
    }

    private async Task LoadAsync()
    {
        // Each call takes a new id; a search that finishes after a newer one has started sees a
        // different _loadId and drops its rows, so only the latest search fills the list.
        int id = ++_loadId;

        try
        {
            UseWaitCursor = true;
            var rows = await OutlookItems.LoadAsync(_session!, _kind, txtSearch.Text);
            // The await can finish after the dialog was closed; a disposed list must not be
            // touched.
            if (id != _loadId || IsDisposed) return;

            listItems.BeginUpdate();
            listItems.Items.Clear();
            foreach (var row in rows)
            {
                var item = new ListViewItem([row.Title, row.Detail, row.Folder]) { Tag = row };
                listItems.Items.Add(item);
            }

            // Ein gefundenes Element vorwählen — dann ist „Suchen · Einfügen" ein Doppelklick.
            if (listItems.Items.Count > 0 && txtSearch.Text.Trim().Length > 0)
                listItems.Items[0].Selected = true;

            listItems.EndUpdate();

            // Set after EndUpdate so it reflects the selection made above; an empty result
            // disables OK.
            btnOK.Enabled = listItems.SelectedItems.Count > 0;
        }
        catch (Exception ex) { Program.ShowError(L.T("Elemente laden"), ex); }
        finally { UseWaitCursor = false; }
    }

    private void txtSearch_TextChanged(object? sender, EventArgs e)
    {
        // Beim Tippen wird nicht bei jedem Zeichen neu geladen, sondern kurz nach der letzten Eingabe.
        tmrSearch.Stop();
        // Restarting the 300 ms timer on every keystroke means the search runs only once typing
        // pauses.
        tmrSearch.Start();
    }

    private async void tmrSearch_Tick(object? sender, EventArgs e)
    {
        // Stopped first so the tick fires once per pause and not again while the search is still
        // awaited.
        tmrSearch.Stop();
        await LoadAsync();
    }

    private void listItems_SelectedIndexChanged(object? sender, EventArgs e)
    {
        btnOK.Enabled = listItems.SelectedItems.Count > 0;
    }

    private void listItems_ItemActivate(object? sender, EventArgs e)
    {
        // Double-click or Enter on a row takes the same path as the OK button.
        btnOK_Click(sender, e);
    }

    private void btnOK_Click(object? sender, EventArgs e)
    {
        if (listItems.SelectedItems.Count == 0) return;

        // The Tag always holds the OutlookItemRow set when the list was filled.
        SelectedRow = (OutlookItemRow?)listItems.SelectedItems[0].Tag;
        DialogResult = DialogResult.OK;
        Close();
    }
}
