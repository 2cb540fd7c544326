using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using MimeKit;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// Recipient field in the Outlook style: every recipient is a tile (chip) that can be removed on its
/// own (the x, Backspace twice or Delete). Typed text becomes tiles at a separator (semicolon, comma,
/// line break), with Enter, on leaving the field or through <see cref="CommitPendingText"/>, either as
/// a valid address or as the single match of the <see cref="SuggestionProvider"/>; a group stands for
/// its members. What cannot be resolved stays as text (<see cref="PendingText"/>).
/// </summary>
[ToolboxItem(true)]
public class RecipientBox : UserControl
{
    private static readonly Regex NameWithAddressInParentheses =
        new(@"^(?<name>.*?)\s*\((?<address>[^()\s]+@[^()\s]+)\)\s*$", RegexOptions.Compiled);

    private readonly FlowLayoutPanel _panel;
    private readonly TextBox _input;
    private readonly ListBox _suggestions;
    private readonly ToolStripDropDown _popup;
    private readonly ToolTip _toolTip = new();
    private readonly List<EmailContact> _items = [];
    private List<EmailContact> _hits = [];
    private int _marked = -1;
    private bool _updating;

    public RecipientBox()
    {
        BackColor = MailTheme.Surface;
        Font = MailTheme.UiFont;

        _input = new TextBox
        {
            BorderStyle = BorderStyle.None,
            Width = 160,
            Margin = new Padding(2, 5, 2, 2),
            BackColor = MailTheme.Surface,
            ForeColor = MailTheme.Text,
        };
        _panel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            WrapContents = true,
            AutoScroll = true,
            Padding = new Padding(2, 1, 2, 1),
            BackColor = MailTheme.Surface,
        };
        _panel.Controls.Add(_input);
        _panel.Click += (_, _) => _input.Focus();
        _panel.Resize += (_, _) => SizeInput();
        Controls.Add(_panel);

        _suggestions = new ListBox
        {
            BorderStyle = BorderStyle.None,
            IntegralHeight = false,
            Width = 360,
            Height = 160,
            Font = MailTheme.UiFont,
        };
        _suggestions.MouseClick += (_, _) => TakeSuggestion();
        var host = new ToolStripControlHost(_suggestions) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = _suggestions.Size };
        _popup = new ToolStripDropDown { AutoClose = false, Padding = Padding.Empty };
        _popup.Items.Add(host);

        _input.TextChanged += (_, _) => InputChanged();
        _input.KeyDown += InputKeyDown;
        _input.PreviewKeyDown += (_, e) =>
        {
            // Tab takes a suggestion instead of moving on while the list is open.
            if (e.KeyCode == Keys.Tab && _popup.Visible && _hits.Count > 0)
                e.IsInputKey = true;
        };
        _input.Leave += (_, _) =>
        {
            CommitPendingText();
            _popup.Close();
        };
    }

    /// <summary>Suggestions (contacts and groups) for the text typed so far.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<string, IEnumerable<EmailContact>>? SuggestionProvider { get; set; }

    /// <summary>Text shown in the empty field.</summary>
    [DefaultValue("")]
    public string Placeholder
    {
        get => _placeholder;
        set
        {
            _placeholder = value ?? string.Empty;
            _input.PlaceholderText = _items.Count == 0 ? _placeholder : string.Empty;
        }
    }

    private string _placeholder = string.Empty;

    /// <summary>Raised whenever the recipients change.</summary>
    public event EventHandler? RecipientsChanged;

    /// <summary>
    /// Raised when the user wants to edit a tile (double-click or "Bearbeiten…"). The handler may
    /// replace <see cref="RecipientEditEventArgs.Contact"/> or cancel. Without a handler the tile goes
    /// back into the text field.
    /// </summary>
    public event EventHandler<RecipientEditEventArgs>? RecipientEditRequested;

    /// <summary>The recipients as tiles (typed text not yet committed is not among them).</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<EmailContact> Recipients => _items.ToList();

    /// <summary>Typed text that is not a tile yet.</summary>
    [Browsable(false)]
    public string PendingText => _input.Text ?? string.Empty;

    /// <summary>Whether a tile holds an address that is not well-formed.</summary>
    [Browsable(false)]
    public bool HasInvalidRecipients => _items.Any(i => !IsValidAddress(i.Email));

    /// <summary>Whether <paramref name="address"/> is a plain, well-formed e-mail address.</summary>
    public static bool IsValidAddress(string? address)
        => !string.IsNullOrWhiteSpace(address) && address.Contains('@') && !address.Any(char.IsWhiteSpace)
           && MailboxAddress.TryParse(address, out var parsed) && parsed.Address == address;

    /// <summary>
    /// The addresses in a text such as "Name &lt;a@b.de&gt;; c@d.de" or "Konto (a@b.de)"; group members
    /// count one by one. Empty when the text holds no address.
    /// </summary>
    public static IEnumerable<EmailContact> ParseAddresses(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return [];
        text = text.Trim();
        var parentheses = NameWithAddressInParentheses.Match(text);
        if (parentheses.Success && IsValidAddress(parentheses.Groups["address"].Value))
            return [Contact(parentheses.Groups["name"].Value.Trim(), parentheses.Groups["address"].Value)];
        if (!InternetAddressList.TryParse(text, out var list))
            return [];
        return list.Mailboxes
            .Where(m => !string.IsNullOrEmpty(m.Address))
            .Select(m => Contact(m.Name, m.Address))
            .ToList();
    }

    /// <summary>Replaces all recipients; the typed text is cleared. Entries without an address are left out.</summary>
    public void SetRecipients(IEnumerable<EmailContact>? contacts)
    {
        _items.Clear();
        _items.AddRange((contacts ?? []).Where(c => c != null && !string.IsNullOrWhiteSpace(c.Email)));
        _marked = -1;
        SetInput(string.Empty);
        Render();
        OnRecipientsChanged();
    }

    /// <summary>Adds a recipient (a group: its members) unless its address is already there.</summary>
    public void AddRecipient(EmailContact? contact)
    {
        if (contact == null)
            return;
        if (AddContacts(contact is EmailContactGroup group ? group.Members : [contact]))
        {
            Render();
            OnRecipientsChanged();
        }
    }

    /// <summary>Removes the recipients with this address.</summary>
    public void RemoveRecipient(string? email)
    {
        if (_items.RemoveAll(i => string.Equals(i.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase)) == 0)
            return;
        _marked = -1;
        Render();
        OnRecipientsChanged();
    }

    /// <summary>Removes all recipients and the typed text.</summary>
    public void Clear()
    {
        if (_items.Count == 0 && PendingText.Length == 0)
            return;
        _items.Clear();
        _marked = -1;
        SetInput(string.Empty);
        Render();
        OnRecipientsChanged();
    }

    /// <summary>Turns the typed text into tiles; what cannot be resolved stays as text.</summary>
    public void CommitPendingText()
    {
        string text = PendingText;
        if (text.Trim().Length == 0)
            return;

        var parts = Split(text);
        var rejected = parts.Where(part => !AddText(part)).Select(part => part.Trim()).ToList();
        SetInput(string.Join("; ", rejected));
        _popup.Close();
        Render();
        OnRecipientsChanged();
    }

    /// <summary>Replaces tiles whose address is not valid by the single matching contact or group, where there is one.</summary>
    public void ResolveNames()
    {
        bool changed = false;
        for (int i = 0; i < _items.Count; i++)
        {
            var item = _items[i];
            if (IsValidAddress(item.Email))
                continue;
            var resolved = Resolve(string.IsNullOrWhiteSpace(item.Name) ? item.Email : item.Name);
            if (resolved == null)
                continue;
            _items.RemoveAt(i);
            foreach (var contact in resolved.Where(r => !Contains(r.Email)))
                _items.Insert(i++, contact);
            // The loop's increment moves past the inserted contacts; the decrement keeps index i,
            // which now holds the next item, from being skipped.
            i--;
            changed = true;
        }
        if (!changed)
            return;
        Render();
        OnRecipientsChanged();
    }

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        _input.Focus();
    }

    protected override void OnEnter(EventArgs e)
    {
        base.OnEnter(e);
        ActiveControl = _input;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(ContainsFocus ? MailTheme.Accent : MailTheme.Border);
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        _panel.Bounds = new Rectangle(1, 1, Math.Max(0, Width - 2), Math.Max(0, Height - 2));
        base.OnLayout(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _popup.Dispose();
            _toolTip.Dispose();
        }
        base.Dispose(disposing);
    }

    private void OnRecipientsChanged() => RecipientsChanged?.Invoke(this, EventArgs.Empty);

    private static EmailContact Contact(string? name, string address)
        => new() { Email = address.Trim(), Name = string.IsNullOrWhiteSpace(name) ? null : name.Trim() };

    private bool Contains(string email) => _items.Any(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase));

    private bool AddContacts(IEnumerable<EmailContact> contacts)
    {
        bool added = false;
        // _items grows inside the loop, so duplicates within one batch are dropped too.
        foreach (var contact in contacts.Where(c => c != null && !string.IsNullOrWhiteSpace(c.Email)))
        {
            if (Contains(contact.Email))
                continue;
            _items.Add(contact);
            added = true;
        }
        return added;
    }

    /// <summary>
    /// Splits typed text at semicolons and line breaks; commas separate too, unless the text is a
    /// single "Last, First" name (no @ and no quote in its first part).
    /// </summary>
    private static List<string> Split(string text)
    {
        if (text.IndexOfAny([';', '\n', '\r']) >= 0)
            return text.Split([';', '\n', '\r']).ToList();
        var commaParts = text.Split(',');
        if (commaParts.Length > 1 && !commaParts[0].Contains('@') && !commaParts[0].Trim().StartsWith('"'))
            return [text];
        return commaParts.ToList();
    }

    /// <summary>Adds the tiles for one typed entry; false when it cannot be resolved.</summary>
    private bool AddText(string text)
    {
        text = text.Trim();
        // Blank segments, such as between two separators, count as accepted and vanish.
        if (text.Length == 0)
            return true;
        List<EmailContact>? resolved;
        if (MailboxAddress.TryParse(text, out var parsed) && IsValidAddress(parsed.Address))
            resolved = [Contact(parsed.Name, parsed.Address)];
        else
            resolved = Resolve(text);
        if (resolved == null)
            return false;
        AddContacts(resolved);
        return true;
    }

    /// <summary>
    /// The addresses for a name: the one exact name match, else the single contact or group among the
    /// suggestions (a group gives its members); null when there is none or more than one.
    /// </summary>
    private List<EmailContact>? Resolve(string text)
    {
        text = text.Trim();
        if (IsValidAddress(text))
            return [Contact(null, text)];
        if (SuggestionProvider == null || text.Length < 2)
            return null;

        var hits = SuggestionProvider(text)?.Where(h => h != null).ToList() ?? [];
        var exact = hits.Where(h => string.Equals(h.Name, text, StringComparison.CurrentCultureIgnoreCase)).ToList();
        var candidates = exact.Count == 1 ? exact : hits;
        var groups = candidates.OfType<EmailContactGroup>().ToList();
        var addresses = candidates
            .Where(h => h is not EmailContactGroup && IsValidAddress(h.Email))
            .GroupBy(h => h.Email, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
        if (groups.Count + addresses.Count != 1)
            return null;
        return groups.Count == 1 ? groups[0].Members.ToList() : addresses;
    }

    private void InputChanged()
    {
        // Text written by the control itself is not parsed again.
        if (_updating)
            return;
        _marked = -1;
        string text = PendingText;
        if (text.IndexOfAny([';', '\n', '\r']) >= 0 || (text.Contains(',') && Split(text).Count > 1))
        {
            var parts = Split(text);
            string rest = parts[^1];
            var rejected = parts.Take(parts.Count - 1).Where(part => !AddText(part)).Select(part => part.Trim()).ToList();
            SetInput(string.Join("; ", rejected.Append(rest.TrimStart()).Where(p => p.Length > 0)));
            Render();
            OnRecipientsChanged();
            return;
        }
        Suggest(text.Trim());
    }

    private void SetInput(string text)
    {
        _updating = true;
        _input.Text = text;
        _input.SelectionStart = text.Length;
        _updating = false;
    }

    private void Suggest(string token)
    {
        // At least two characters, at most eight hits; addresses already present are hidden, groups always show.
        _hits = token.Length < 2 || SuggestionProvider == null
            ? []
            : (SuggestionProvider(token) ?? [])
                .Where(h => h != null && (h is EmailContactGroup || !Contains(h.Email)))
                .Take(8)
                .ToList();
        if (_hits.Count == 0)
        {
            _popup.Close();
            return;
        }
        _suggestions.BeginUpdate();
        _suggestions.Items.Clear();
        foreach (var hit in _hits)
        {
            _suggestions.Items.Add(hit is EmailContactGroup group
                ? $"{group.Name}  ({L.T("Gruppe, {0} Mitglieder", group.Members.Count)})"
                : !string.IsNullOrWhiteSpace(hit.Name) && hit.Name != hit.Email ? $"{hit.Name} <{hit.Email}>" : hit.Email);
        }
        _suggestions.EndUpdate();
        _suggestions.SelectedIndex = 0;
        if (!_popup.Visible)
        {
            _popup.Show(this, new Point(0, Height));
            // Typing goes on in the field; the list is worked with the arrow keys, Enter and Tab.
            _input.Focus();
        }
    }

    private void TakeSuggestion()
    {
        int index = _suggestions.SelectedIndex;
        if (index < 0 || index >= _hits.Count)
            return;
        var hit = _hits[index];
        AddContacts(hit is EmailContactGroup group ? group.Members : [hit]);
        SetInput(string.Empty);
        _popup.Close();
        Render();
        OnRecipientsChanged();
        _input.Focus();
    }

    private void InputKeyDown(object? sender, KeyEventArgs e)
    {
        string text = PendingText;
        switch (e.KeyCode)
        {
            case Keys.Down when _popup.Visible:
                _suggestions.SelectedIndex = Math.Min(_suggestions.Items.Count - 1, _suggestions.SelectedIndex + 1);
                e.Handled = e.SuppressKeyPress = true;
                break;
            case Keys.Up when _popup.Visible:
                _suggestions.SelectedIndex = Math.Max(0, _suggestions.SelectedIndex - 1);
                e.Handled = e.SuppressKeyPress = true;
                break;
            // Backspace in an empty field works in two steps: the first press marks the last tile,
            // the second removes it.
            case Keys.Back when text.Length == 0 && _items.Count > 0:
                e.Handled = e.SuppressKeyPress = true;
                if (_marked == _items.Count - 1)
                {
                    _items.RemoveAt(_marked);
                    _marked = -1;
                    Render();
                    OnRecipientsChanged();
                }
                else
                {
                    _marked = _items.Count - 1;
                    UpdateMarks();
                }
                break;
            case Keys.Delete when _marked >= 0 && _marked < _items.Count:
                e.Handled = e.SuppressKeyPress = true;
                _items.RemoveAt(_marked);
                _marked = -1;
                Render();
                OnRecipientsChanged();
                break;
            case Keys.Tab when _popup.Visible && _hits.Count > 0:
            case Keys.Enter when _popup.Visible && _hits.Count > 0:
                e.Handled = e.SuppressKeyPress = true;
                TakeSuggestion();
                break;
            case Keys.Enter when text.Trim().Length > 0:
                e.Handled = e.SuppressKeyPress = true;
                CommitPendingText();
                break;
            case Keys.Escape when _popup.Visible:
                e.Handled = e.SuppressKeyPress = true;
                _popup.Close();
                break;
        }
    }

    private void Render()
    {
        _panel.SuspendLayout();
        foreach (var chip in _panel.Controls.OfType<RecipientChip>().ToList())
        {
            _panel.Controls.Remove(chip);
            chip.Dispose();
        }
        for (int i = 0; i < _items.Count; i++)
        {
            var chip = new RecipientChip(this, _items[i], i == _marked);
            _panel.Controls.Add(chip);
            _panel.Controls.SetChildIndex(chip, i);
            _toolTip.SetToolTip(chip, IsValidAddress(_items[i].Email)
                ? FormatContact(_items[i])
                : L.T("„{0}“ ist keine gültige E-Mail-Adresse.", _items[i].Email));
        }
        _input.PlaceholderText = _items.Count == 0 ? _placeholder : string.Empty;
        _panel.ResumeLayout();
        SizeInput();
        Invalidate();
    }

    /// <summary>The input takes the rest of its row, at least 120 pixels.</summary>
    private void SizeInput()
    {
        int right = _panel.ClientSize.Width - _panel.Padding.Right - _input.Margin.Horizontal - 2;
        int left = _input.Left > 0 ? _input.Left : _panel.Padding.Left;
        _input.Width = Math.Max(120, right - left);
    }

    private static string FormatContact(EmailContact contact)
        => string.IsNullOrWhiteSpace(contact.Name) || contact.Name == contact.Email
            ? contact.Email
            : $"{contact.Name} <{contact.Email}>";

    private void MarkChip(EmailContact contact)
    {
        _marked = _items.IndexOf(contact);
        UpdateMarks();
        _input.Focus();
    }

    /// <summary>Shows the marked tile without building the tiles anew (a click on a tile must not dispose it).</summary>
    private void UpdateMarks()
    {
        foreach (var chip in _panel.Controls.OfType<RecipientChip>())
            chip.Marked = _items.IndexOf(chip.Contact) == _marked;
    }

    private void RemoveChip(EmailContact contact)
    {
        if (!_items.Remove(contact))
            return;
        _marked = -1;
        Render();
        OnRecipientsChanged();
        _input.Focus();
    }

    private void EditChip(EmailContact contact)
    {
        int index = _items.IndexOf(contact);
        if (index < 0)
            return;
        if (RecipientEditRequested != null)
        {
            var args = new RecipientEditEventArgs(contact);
            RecipientEditRequested(this, args);
            if (args.Cancel || args.Contact == null || string.IsNullOrWhiteSpace(args.Contact.Email))
                return;
            _items[index] = args.Contact;
            // An edit that turned into an address already present removes the tile.
            if (_items.Where((c, i) => i != index && string.Equals(c.Email, args.Contact.Email, StringComparison.OrdinalIgnoreCase)).Any())
                _items.RemoveAt(index);
            Render();
            OnRecipientsChanged();
            return;
        }
        // Without a handler the tile goes back into the text field; pending text is committed first.
        _items.RemoveAt(index);
        CommitPendingText();
        SetInput(FormatContact(contact));
        Render();
        OnRecipientsChanged();
        _input.Focus();
    }

    /// <summary>One recipient tile: name (red when the address is invalid) and an x to remove it.</summary>
    private sealed class RecipientChip : Control
    {
        private readonly RecipientBox _owner;
        private readonly EmailContact _contact;
        private readonly bool _valid;
        private bool _marked;
        private bool _hoverClose;

        public RecipientChip(RecipientBox owner, EmailContact contact, bool marked)
        {
            _owner = owner;
            _contact = contact;
            _marked = marked;
            _valid = IsValidAddress(contact.Email);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                     | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Font = MailTheme.UiFont;
            Cursor = Cursors.Default;
            Margin = new Padding(0, 2, 4, 2);
            Size = new Size(TextRenderer.MeasureText(Caption, Font).Width + 30, 22);

            var menu = new ContextMenuStrip();
            MailTheme.Apply(menu);
            // Editing and removing build the tiles anew, so they run after the menu's own event.
            menu.Items.Add(L.T("Bearbeiten..."), null, (_, _) => _owner.BeginInvoke(() => _owner.EditChip(_contact)));
            menu.Items.Add(L.T("Adresse kopieren"), null, (_, _) => Clipboard.SetText(_contact.Email));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(L.T("Entfernen"), null, (_, _) => _owner.BeginInvoke(() => _owner.RemoveChip(_contact)));
            ContextMenuStrip = menu;
        }

        public EmailContact Contact => _contact;

        public bool Marked
        {
            get => _marked;
            set
            {
                if (_marked == value)
                    return;
                _marked = value;
                Invalidate();
            }
        }

        private string Caption => !string.IsNullOrWhiteSpace(_contact.Name) && _contact.Name != _contact.Email ? _contact.Name : _contact.Email;

        private Rectangle CloseBounds => new(Width - 20, (Height - 14) / 2, 14, 14);

        protected override void OnPaint(PaintEventArgs e)
        {
            var fill = _marked ? Color.FromArgb(160, 200, 240)
                : _valid ? Color.FromArgb(222, 236, 249) : Color.FromArgb(253, 231, 233);
            MailTheme.FillRounded(e.Graphics, new Rectangle(0, 0, Width - 1, Height - 1), 10, fill);
            var textBounds = new Rectangle(9, 0, Width - 30, Height);
            var font = _valid ? Font : new Font(Font, FontStyle.Underline);
            TextRenderer.DrawText(e.Graphics, Caption, font, textBounds, _valid ? MailTheme.Text : MailTheme.Danger,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            if (!ReferenceEquals(font, Font))
                font.Dispose();
            MailIcons.Draw(e.Graphics, MailIcon.Remove, CloseBounds, _hoverClose ? MailTheme.Danger : MailTheme.TextMuted);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool hover = CloseBounds.Contains(e.Location);
            if (hover == _hoverClose)
                return;
            _hoverClose = hover;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hoverClose = false;
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left)
                return;
            if (CloseBounds.Contains(e.Location))
                _owner.BeginInvoke(() => _owner.RemoveChip(_contact));
            else
                _owner.MarkChip(_contact);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left && !CloseBounds.Contains(e.Location))
                _owner.BeginInvoke(() => _owner.EditChip(_contact));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ContextMenuStrip?.Dispose();
            base.Dispose(disposing);
        }
    }
}
