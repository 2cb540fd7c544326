using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Kleiner Ordner-Auswahldialog für Mail-, Termin-, Aufgaben-… Ordner,
/// gruppiert nach Konten und „Für Sie freigegeben“. Doppelklick und OK liefern ihn zurück.</summary>
public partial class FolderPickerDialog : Form
{
   private readonly ImageList _images = new();
   private ProfileSession? _session;
   private FolderKind _kind;
   private List<MailAccount> _accounts = new();
   private TreeNode? _toSelect;

   public FolderPickerDialog()
   {
      InitializeComponent();
      Localizer.Apply(this);
      Icon = IxneVioAppContext.WindowIcon;
   }

   public FolderPickerDialog(ProfileSession session, FolderKind kind, string title) : this()
   {
      _session = session;
      _kind = kind;
      Text = title;
   }

   /// <summary>Optional: Ordner, der beim Öffnen vorausgewählt wird (z. B. der aktuelle).</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public string? InitialFolderId { get; set; }

   /// <summary>Darf statt eines Ordners auch ein Konto gewählt werden?</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public bool AllowAccount { get; set; }

   /// <summary>Gewählter Ordner – null wenn nichts Gültiges ausgewählt wurde.</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public FolderItem? SelectedFolder
   {
      get
      {
         var folder = treeFolders.SelectedNode?.Tag as FolderItem;
         // Shared roots only group the folders shared with the user and are not folders to pick,
         // so selecting one counts as no selection. The OK button and double-click use the same
         // rule.
         return folder is null || MailFolderTree.IsSharedRoot(folder) ? null : folder;
      }
   }

   /// <summary>Markiertes Konto – null wenn nichts ausgewählt.</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public MailAccount? SelectedAccount =>
      treeFolders.SelectedNode == null ? null : AccountOf(treeFolders.SelectedNode);

   /// <summary>Soll beim Öffnen ein bestimmtes Konto markiert sein (z. B. das gerade verwendete)?</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public string? InitialAccountId { get; set; }

   /// <summary>Optionale Checkbox unter dem Ordnerbaum (z. B. „E-Mails in Ordner kopieren“).
   /// Standardmäßig ausgeblendet – wird ein Text gesetzt, erscheint sie.</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public string? OptionText
   {
      get => chkOption.Text;
      set
      {
         chkOption.Text = value ?? "";
         chkOption.Visible = !string.IsNullOrEmpty(value);
      }
   }

   /// <summary>Wert der optionalen Checkbox.</summary>
   [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public bool OptionChecked => chkOption.Checked;

   /// <summary>Ordner gewählt oder (mit <see cref="AllowAccount"/>) ein Konto – also OK gültig?</summary>
   private bool CanAccept =>
      SelectedFolder is not null ||
      (AllowAccount && treeFolders.SelectedNode?.Tag is MailAccount);

   /// <summary>Convenience: zeigt den Dialog zentriert über <paramref name="owner"/> – null wenn abgebrochen.</summary>
   public static FolderItem? Pick(IWin32Window owner, ProfileSession session, FolderKind kind, string title)
   {
      using var dialog = new FolderPickerDialog(session, kind, title);
      // With no owner there is no parent to center on, so the dialog is centered on the screen
      // instead.
      if (owner is null) dialog.StartPosition = FormStartPosition.CenterScreen;
      return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedFolder : null;
   }

   protected override async void OnLoad(EventArgs e)
   {
      base.OnLoad(e);
      // OK stays disabled until a valid node is selected. Without a session, it stays disabled and
      // the tree stays empty.
      btnOk.Enabled = false;
      if (_session is null) return;
      // The icon size follows the display scaling, for example 16 logical units become 24 pixels
      // at 150 percent.
      int s = LogicalToDeviceUnits(16);
      _images.ColorDepth = ColorDepth.Depth32Bit;
      _images.ImageSize = new Size(s, s);
      // Each image is stored under its enum name, which is the same string the nodes use as
      // ImageKey.
      foreach (var icon in new[]
      {
         AppIcon.Account, AppIcon.Folder, AppIcon.Inbox, AppIcon.Sent, AppIcon.Drafts,
         AppIcon.Outbox, AppIcon.Trash, AppIcon.Junk, AppIcon.Archive, AppIcon.Calendar,
         AppIcon.Contacts, AppIcon.Tasks, AppIcon.Notes, AppIcon.Database, AppIcon.People
      })
         _images.Images.Add(icon.ToString(), AppIcons.Get(icon, s, Theme.AccentDark));
      treeFolders.ImageList = _images;
      try { await LoadTreeAsync(InitialFolderId); }
      catch (Exception ex) { Program.ShowError(L.T("Ordner laden"), ex); }
   }

   protected override void OnFormClosed(FormClosedEventArgs e)
   {
      base.OnFormClosed(e);
      // The tree is detached from the image list before the list is disposed, so it no longer
      // refers to disposed images.
      treeFolders.ImageList = null;
      _images.Dispose();
   }

   /// <summary>Lädt Ordner aller passenden Konten und füllt den Baum (Konten-Gruppen oben); <paramref name="selectId"/> wird markiert.</summary>
   private async Task LoadTreeAsync(string? selectId)
   {
      var session = _session!;
      var accountsAll = await session.Accounts.GetAllAsync();
      var accounts = accountsAll
         .OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0)
         .ThenBy(a => a.SortOrder).ThenBy(a => a.DisplayName).ToList();
      var folders = await session.Items.GetFoldersAsync(_kind);
      // The dialog can be closed while the account and folder queries are still running. Without
      // this check, the code after the await would touch controls that are already disposed.
      if (IsDisposed) return;

      _accounts = accounts;
      // This is reset before every load, so that after creating a folder a node from the previous
      // tree is never selected.
      _toSelect = null;
      treeFolders.BeginUpdate();
      try
      {
         treeFolders.Nodes.Clear();
         foreach (var account in accounts)
         {
            var ours = folders.Where(f => f.AccountId == account.Id).ToList();
            // Accounts with no folder of the requested kind get no node at all.
            if (ours.Count == 0) continue;
            string accIcon = account.Kind == AccountKind.Local ? AppIcon.Database.ToString() : AppIcon.Account.ToString();
            var accountNode = new TreeNode(account.DisplayName) { Tag = account, ImageKey = accIcon, SelectedImageKey = accIcon };
            // An account is preselected only when no folder id was given. A matching folder found
            // later in AddChildren overrides it anyway.
            if (selectId == null && account.Id == InitialAccountId) _toSelect = accountNode;
            var ids = ours.Select(f => f.Id).ToHashSet();
            // A folder is top level in its account if it has no parent, or if its parent is not
            // among this account's folders of this kind, so orphaned folders still appear. Shared
            // roots are left out here because each gets its own top-level node below.
            AddChildren(accountNode.Nodes, ours,
               f => (string.IsNullOrEmpty(f.ParentId) || !ids.Contains(f.ParentId)) && !MailFolderTree.IsSharedRoot(f), selectId);
            treeFolders.Nodes.Add(accountNode);
            // „Für Sie freigegeben“-Wurzeln des Kontos als eigene Knoten auf oberster Ebene.
            foreach (var root in ours.Where(MailFolderTree.IsSharedRoot).OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
            {
               string roIcon = AppIcon.People.ToString();
               var rootNode = new TreeNode(root.Name) { Tag = root, ImageKey = roIcon, SelectedImageKey = roIcon };
               AddChildren(rootNode.Nodes, ours, f => f.ParentId == root.Id, selectId);
               treeFolders.Nodes.Add(rootNode);
            }
         }
      }
      finally { treeFolders.EndUpdate(); }

      if (_toSelect != null) { treeFolders.SelectedNode = _toSelect; _toSelect.EnsureVisible(); }
      UpdateButtons();
   }

   /// <summary>Fügt Ordner-Unterknoten hinzu; <paramref name="selectId"/> merken.</summary>
   private void AddChildren(TreeNodeCollection nodes, List<FolderItem> all,
                            Func<FolderItem, bool> filter, string? selectId)
   {
      // System folders come before normal ones, ordered by FolderNames.Order. After that come
      // SortOrder and the name, ignoring case.
      foreach (var folder in all.Where(filter)
                  .OrderBy(f => f.Special == SpecialFolder.None ? 1 : 0)
                  .ThenBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.SortOrder)
                  .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
      {
         string folderIcon = IconOf(folder).ToString();
         var node = new TreeNode(folder.Name) { Tag = folder, ImageKey = folderIcon, SelectedImageKey = folderIcon };
         nodes.Add(node);
         // If several folders have the same id, the last node added wins.
         if (folder.Id == selectId) _toSelect = node;
         AddChildren(node.Nodes, all, f => f.ParentId == folder.Id, selectId);
      }
   }

   /// <summary>Icon nach Ordner-Art (Mail, Kalender, Kontakte, …) und Systemordner.</summary>
   private static AppIcon IconOf(FolderItem folder) => folder.Kind switch
   {
      FolderKind.Calendar => AppIcon.Calendar,
      FolderKind.Contacts => AppIcon.Contacts,
      FolderKind.Tasks => AppIcon.Tasks,
      FolderKind.Notes => AppIcon.Notes,
      _ => folder.Special switch
      {
         SpecialFolder.Inbox => AppIcon.Inbox,
         SpecialFolder.Sent => AppIcon.Sent,
         SpecialFolder.Drafts => AppIcon.Drafts,
         SpecialFolder.Outbox => AppIcon.Outbox,
         SpecialFolder.Trash => AppIcon.Trash,
         SpecialFolder.Junk => AppIcon.Junk,
         SpecialFolder.Archive => AppIcon.Archive,
         _ => AppIcon.Folder
      }
   };

   /// <summary>Konto eines Knotens – nach oben bis zur Wurzel.</summary>
   private MailAccount? AccountOf(TreeNode node)
   {
      while (node.Parent != null) node = node.Parent;
      // Top-level nodes tagged with a folder are shared roots. Their account is found through
      // AccountId and must be in the loaded _accounts list, otherwise the result is null.
      if (node.Tag is FolderItem root)
         return _accounts.FirstOrDefault(a => a.Id == root.AccountId);
      return node.Tag as MailAccount;
   }

   /// <summary>OK-Button nach Ordner- oder Konto-Markierung aktivieren.</summary>
   private void UpdateButtons()
   {
      btnOk.Enabled = CanAccept;
      btnNewFolder.Enabled = treeFolders.SelectedNode != null;
   }

   private void treeFolders_AfterSelect(object? sender, TreeViewEventArgs e) => UpdateButtons();

   /// <summary>Doppelklick auf einen Ordner übernimmt ihn wie OK – oder (mit <see cref="AllowAccount"/>) auf ein Konto.</summary>
   private void treeFolders_NodeMouseDoubleClick(object? sender, TreeNodeMouseClickEventArgs e)
   {
      var node = e.Node;
      var folder = node?.Tag as FolderItem;
      // This must accept the same selections as CanAccept, so that double-click and OK agree.
      if ((folder is not null && !MailFolderTree.IsSharedRoot(folder))
          || (AllowAccount && node?.Tag is MailAccount))
         DialogResult = DialogResult.OK;
   }

   private void btnOk_Click(object? sender, EventArgs e)
   {
      // OK is also the AcceptButton, so pressing Enter comes here as well. An invalid selection
      // leaves the dialog open.
      if (CanAccept) DialogResult = DialogResult.OK;
      // sonst: kein DialogResult – Dialog bleibt offen, man wählt bewusst neu
   }

   /// <summary>Fragt nach Name und legt den Ordner im markierten Ordner bzw. dessen Konto an – markiert ihn danach.</summary>
   private async void btnNewFolder_Click(object? sender, EventArgs e)
   {
      var node = treeFolders.SelectedNode;
      // The session is null only when the parameterless constructor was used, for example by the
      // designer.
      if (_session is null || node is null) return;
      var account = AccountOf(node);
      if (account is null) return;
      var name = TextInputDialog.Ask(this, L.T("Neuer Ordner"), L.T("Name des neuen Ordners in „{0}“:", node.Text), "");
      if (string.IsNullOrWhiteSpace(name)) return;
      try
      {
         UseWaitCursor = true;
         // When an account node is selected, the tag is not a FolderItem, so null is passed as the
         // parent and the folder is created at the account's top level.
         var created = await _session.Mail.CreateFolderAsync(account, node.Tag as FolderItem, name, _kind);
         // The whole tree is rebuilt so the new folder appears in the right place, and its id is
         // passed on so it ends up selected.
         await LoadTreeAsync(created.Id);
      }
      catch (Exception ex) { Program.ShowError(WelnoTix.Localization.L.T("Ordner anlegen"), ex); }
      finally { UseWaitCursor = false; }
   }

}
