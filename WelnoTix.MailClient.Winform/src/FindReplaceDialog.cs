/*
 * Non-modal find-and-replace window that forwards each search to an ITextFindTarget and shows the
 * outcome in a status line. Open reuses the owner's open dialog or creates, places and shows a new
 * one, then seeds the search box from the target's selection. Every find and replace action goes
 * through RunAsync, which blocks overlapping calls and turns exceptions into status text. OnLoad
 * records the laid-out positions once, and ApplyMode shifts the lower controls from those saved
 * values, so SetMode works before or after loading.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Winform;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelnoTix.MailClient
{
  /// <summary>
  /// Non-modal find window for <see cref="Winform.ITextFindTarget"/>: one instance per owner window,
  /// reused for every call so the last search text stays available.
  /// </summary>
  public partial class FindReplaceDialog : Form
  {
    #region Declarations

    /// <summary>
    /// Null when the dialog is built with the parameterless constructor; then selection seeding and
    /// every find or replace action do nothing.
    /// </summary>
    private readonly ITextFindTarget _target;
    private bool _replaceMode;
    /// <summary>
    /// True while a target call is awaited, so further clicks or F3 presses during that call are
    /// ignored.
    /// </summary>
    private bool _busy;
    private bool _loaded;
    /// <summary>
    /// Captured in OnLoad with the replace row visible. ApplyMode always offsets from these values,
    /// so toggling the mode repeatedly does not add up shifts.
    /// </summary>
    private int _chkMatchCaseTop;
    private int _chkWholeWordTop;
    private int _lblStatusTop;
    private int _btnCloseTop;
    private int _clientHeight;

    #endregion


    #region Constructors

    public FindReplaceDialog()
    {
      InitializeComponent();
      Localizer.Apply(this);
      Font = MailTheme.UiFont;
    }

    public FindReplaceDialog(ITextFindTarget target)
      : this()
    {
      _target = target;
    }

    #endregion

    #region Public static methods

    /// <summary>
    /// Shows the dialog near <paramref name="owner"/> – or brings an already open one for the same
    /// owner to the front – with <paramref name="target"/> as its target, and seeds the search text.
    /// </summary>
    public static void Open(Form owner, ITextFindTarget target, bool replace)
    {
      // An already open dialog keeps the target it was created with; only its mode is recomputed
      // from the target passed here.
      var existing = owner.OwnedForms.OfType<FindReplaceDialog>().FirstOrDefault(dialog => !dialog.IsDisposed);
      if (existing == null)
      {
        existing = new FindReplaceDialog(target);
        existing.SetMode(replace && target.CanReplace);
        existing.PlaceNear(owner);
        existing.Show(owner);
      }
      else
      {
        existing.SetMode(replace && target.CanReplace);
        existing.Activate();
      }

      // Not awaited: Open returns before the selection arrives, and the search box is filled and
      // focused later.
      existing.TakeSelectionAsync();
    }

    #endregion

    #region Private methods

    private void PlaceNear(Form owner)
    {
      var workingArea = Screen.FromControl(owner).WorkingArea;
      // Places the dialog 24 pixels inside the owner's right edge, but not past the working area.
      // For example, owner Right 1200 and Width 540 give a left edge of 636.
      var left = Math.Min(owner.Right - Width - 24, workingArea.Right - Width);
      // Drops by half the spare height, capped at 140. An owner 800 high and a dialog 213 high
      // give min(140, 293) = 140.
      var top = owner.Top + Math.Min(140, Math.Max(0, owner.Height - Height) / 2);
      Location = new Point(Math.Max(workingArea.Left, left), Math.Max(workingArea.Top, Math.Min(top, workingArea.Bottom - Height)));
    }

    private void SetMode(bool replace)
    {
      _replaceMode = replace;
      if (_loaded) ApplyMode();
    }

    /// <summary>
    /// Shows or hides the replace part and reflows the controls below it.
    /// </summary>
    private void ApplyMode()
    {
      lblReplace.Visible = txtReplace.Visible = btnReplace.Visible = btnReplaceAll.Visible = _replaceMode;
      Text = _replaceMode ? L.T("Suchen und Ersetzen") : L.T("Suchen");

      // With the designer positions the gap is 43 − 12 = 31 pixels, so in find-only mode the
      // options, the status line and the window height all shrink upward by that row.
      var offset = _replaceMode ? 0 : txtReplace.Top - txtFind.Top;
      chkMatchCase.Top = _chkMatchCaseTop - offset;
      chkWholeWord.Top = _chkWholeWordTop - offset;
      lblStatus.Top = _lblStatusTop - offset;
      // In find-only mode, Close takes the slot of the hidden Replace button.
      btnClose.Top = _replaceMode ? _btnCloseTop : btnReplace.Top;
      ClientSize = new Size(ClientSize.Width, _clientHeight - offset);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      _chkMatchCaseTop = chkMatchCase.Top;
      _chkWholeWordTop = chkWholeWord.Top;
      _lblStatusTop = lblStatus.Top;
      _btnCloseTop = btnClose.Top;
      _clientHeight = ClientSize.Height;
      _loaded = true;
      ApplyMode();
      UpdateButtons();
    }

    /// <summary>
    /// A short single-line selection becomes the search text; a multi-line or empty selection
    /// keeps the previous search text.
    /// </summary>
    private async Task TakeSelectionAsync()
    {
      if (_target == null) return;

      string selected;
      try
      {
        selected = await _target.GetSelectedTextAsync();
      }
      catch (Exception)
      {
        // A failing selection call is treated like an empty selection, so the previous search text
        // stays.
        selected = string.Empty;
      }

      selected = selected.Trim();
      if (selected.Length > 0 && selected.Length <= 200 && selected.IndexOfAny(new[] { '\r', '\n' }) < 0)
        txtFind.Text = selected;

      txtFind.Focus();
      txtFind.SelectAll();
    }

    private FindRequest Request()
    {
      return new FindRequest(txtFind.Text, chkMatchCase.Checked, chkWholeWord.Checked);
    }

    private void UpdateButtons()
    {
      var hasText = txtFind.TextLength > 0;
      btnFindNext.Enabled = btnFindPrevious.Enabled = btnReplace.Enabled = btnReplaceAll.Enabled = hasText;
    }

    private void ShowOutcome(FindOutcome outcome, bool backwards)
    {
      if (!outcome.Found)
      {
        lblStatus.Text = L.T("„{0}“ wurde nicht gefunden.", txtFind.Text);
        return;
      }

      // Index is zero-based: Index 2 with Count 5 reads as hit 3 of 5.
      var status = L.T("Treffer {0} von {1}", outcome.Index + 1, outcome.Count);
      if (outcome.Wrapped)
        status += " – " + (backwards ? L.T("am Ende fortgesetzt") : L.T("am Anfang fortgesetzt"));
      lblStatus.Text = status;
    }

    private async Task RunAsync(Func<ITextFindTarget, Task> action)
    {
      // Empty search text is checked here too, because F3 reaches this path even while the buttons
      // are disabled.
      if (_target == null || _busy || txtFind.TextLength == 0) return;

      _busy = true;
      try
      {
        await action(_target);
      }
      catch (Exception exception)
      {
        // Errors stay in the status line instead of escaping into the async void handlers.
        lblStatus.Text = exception.Message;
      }
      finally
      {
        _busy = false;
      }
    }

    private Task FindAsync(bool backwards)
    {
      return RunAsync(async target =>
      {
        var outcome = await target.FindAsync(Request(), backwards);
        ShowOutcome(outcome, backwards);
      });
    }
    #endregion

    #region Event handlers

    private async void btnFindNext_Click(object sender, EventArgs e)
    {
      await FindAsync(false);
    }

    private async void btnFindPrevious_Click(object sender, EventArgs e)
    {
      await FindAsync(true);
    }

    private async void btnReplace_Click(object sender, EventArgs e)
    {
      await RunAsync(async target =>
      {
        var outcome = await target.ReplaceAsync(Request(), txtReplace.Text);
        ShowOutcome(outcome, false);
      });
    }

    private async void btnReplaceAll_Click(object sender, EventArgs e)
    {
      await RunAsync(async target =>
      {
        var replaced = await target.ReplaceAllAsync(Request(), txtReplace.Text);
        // One replacement gets the singular text, any other non-zero count gets the plural with
        // the number, and zero gets the not-found text.
        lblStatus.Text =
          replaced == 1 ? L.T("1 Stelle ersetzt.") :
          replaced != 0 ? L.T("{0} Stellen ersetzt.", replaced) :
          L.T("„{0}“ wurde nicht gefunden.", txtFind.Text);
      });
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void txtFind_TextChanged(object sender, EventArgs e)
    {
      lblStatus.Text = string.Empty;
      UpdateButtons();
    }

    private void option_CheckedChanged(object sender, EventArgs e)
    {
      // New options can change the matches, so an old hit count is cleared.
      lblStatus.Text = string.Empty;
    }

    private void FindReplaceDialog_Shown(object sender, EventArgs e)
    {
      txtFind.Focus();
      txtFind.SelectAll();
    }

    /// <summary>
    /// F3 finds the next match, Shift+F3 the previous one.
    /// </summary>
    private async void FindReplaceDialog_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode != Keys.F3) return;
      // Ctrl, Alt or combined modifiers are ignored. KeyPreview lets the form see F3 before the
      // focused control does.
      if (e.Modifiers != Keys.None && e.Modifiers != Keys.Shift) return;

      e.Handled = e.SuppressKeyPress = true;
      await FindAsync(e.Shift);
    }

    private void FindReplaceDialog_FormClosed(object sender, FormClosedEventArgs e)
    {
      // The target's clear call is not awaited. Activating the owner hands focus back to it.
      _target?.ClearFindAsync();
      Owner?.Activate();
    }
    #endregion
  }
}
