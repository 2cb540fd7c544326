/*
 * Manages mail templates and layouts on two tabs, loading both collections from the MailDbContext
 * once, the first time the form becomes visible, and writing them back through Upsert when a bound
 * panel or web view asks to save. On the template tab, controls are moved into the bound panel's
 * "Canvas" as fields appear. A button goes beside the Users field, and the Attachments text box is
 * hidden and replaced by a list view with buttons. Every attachment edit runs through
 * SetAttachments, which rewrites Template.Attachments, mirrors it into the hidden text box and
 * rebuilds the list. The template preview is wrapped in its layout by GeneratePreview.
 */
using System.ComponentModel;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MongoDbFramework;
using WelnoTix.WinForm.Controls;
using Microsoft.Web.WebView2.WinForms;

namespace WelnoTix.MailClient
{
  public partial class MailTemplatesForm : Form
  {
    private readonly MailDbContext mailDbContext;

    public MailLayouts Layouts => mailDbContext.MailLayouts;

    public MailTemplates Templates => mailDbContext.MailTemplates;

    public MailLayout Layout = new();

    public MailTemplate Template = new();

    /// <summary>
    /// Maps layout Id to Description; ToDictionary throws if two layouts share an Id.
    /// </summary>
    public Dictionary<string, string> LayoutDictionary = [];

    /// <summary>
    /// Set on the first visible load so the collections are read only once, even if that load
    /// fails.
    /// </summary>
    private bool loaded;

    public MailTemplatesForm()
    {
      InitializeComponent();
      Localizer.Apply( this );
      // With no context, MailTemplatesForm_VisibleChanged returns early, so nothing is loaded.
      mailDbContext = null!;
    }

    public MailTemplatesForm( MailDbContext mailDbContext)
    {
      InitializeComponent();
      Localizer.Apply( this );

      this.mailDbContext = mailDbContext ?? throw new ArgumentNullException(nameof(mailDbContext));

      // The template web view calls GeneratePreview to build its preview HTML.
      wvTemplate.GenerateHtml = GeneratePreview;

      bpTemplate.SaveClick += SaveTemplate;
      // The panel's save button and the web view's own save both end in SaveTemplate.
      wvTemplate.OnSave += SaveTemplate;

      bpLayout.SaveClick += SaveLayout;
      wvLayout.OnSave += SaveLayout;

      // The canvas is looked up by name; if no control is called "Canvas", the Users button and
      // attachment list are never placed.
      Control? canvas = bpTemplate.Controls[ "Canvas" ];
      if (canvas != null)
      {
        canvas.ControlAdded += templateCanvas_ControlAdded;
      }
    }

    private void templateCanvas_ControlAdded(object? sender, ControlEventArgs e)
    {
      // Only bound text boxes with a non-null PropertyName matter; other added controls are
      // ignored.
      if (e.Control is not BoundTextBox { PropertyName: string propertyName } field)
      {
        return;
      }

      if (propertyName == "Users")
      {
        PlaceBeside(btnAddMe, field);
        return;
      }

      if (propertyName == "Attachments")
      {
        ShowAttachmentList( field );
      }
    }

    private static void PlaceBeside(Button button, Control field)
    {
      // Centres the button vertically on the field: a field at Top 10 with Height 23 and a button
      // of Height 25 gives 10 + (23 - 25) / 2 = 9.
      button.Location = new Point(field.Right + 6, field.Top + (field.Height - button.Height) / 2);
      field.Parent!.Controls.Add(button);
    }

    private void ShowAttachmentList(BoundTextBox field)
    {
      field.Visible = false;
      // The list keeps following the hidden field if the panel moves or resizes it.
      field.LocationChanged += ( _, _ ) => PlaceAttachmentList( field );
      field.SizeChanged += ( _, _ ) => PlaceAttachmentList( field );

      Control panel = field.Parent!;
      // Adding to the panel takes these controls off the tab page they were created on.
      panel.Controls.Add( lvAttachments );
      panel.Controls.Add( btnAddAttachment );
      panel.Controls.Add( btnViewAttachment );
      panel.Controls.Add( btnRemoveAttachment );

      PlaceAttachmentList( field );
      FillAttachmentList();
    }

    private void PlaceAttachmentList( Control field )
    {
      lvAttachments.Bounds = field.Bounds;

      // The folder column takes the remaining width, at least 60: with a client width of 400 and a
      // name column of 160 it gets 236.
      colAttachmentFolder.Width = Math.Max( 60, lvAttachments.ClientSize.Width - colAttachmentName.Width - 4 );

      int right = field.Right + 6;
      btnAddAttachment.Location = new Point( right, field.Top );
      btnViewAttachment.Location = new Point( right, btnAddAttachment.Bottom + 4 );
      btnRemoveAttachment.Location = new Point( right, btnViewAttachment.Bottom + 4 );
    }

    private void FillAttachmentList()
    {
      lvAttachments.BeginUpdate();
      try
      {
        lvAttachments.Items.Clear();
        // Each item's Tag holds the full path, which SelectedAttachments reads back.
        foreach (string file in Template.AttachmentsList)
        {
          ListViewItem item = new( Path.GetFileName( file ) ) { Tag = file };
          item.SubItems.Add( Path.GetDirectoryName( file ) ?? string.Empty );

          if (File.Exists( file ))
          {
            item.ToolTipText = file;
          }
          else
          {
            // Missing files stay listed but are greyed out.
            item.ForeColor = SystemColors.GrayText;
            item.ToolTipText = L.T( "{0}{1}Datei nicht gefunden – wird beim Versand übersprungen.", file, Environment.NewLine ) ;
          }

          lvAttachments.Items.Add( item );
        }
      }
      finally
      {
        lvAttachments.EndUpdate();
      }

      // Clearing the items drops the selection, so the buttons must be disabled again.
      UpdateAttachmentButtons();
    }

    private List<string> SelectedAttachments()
    {
      return lvAttachments.SelectedItems.Cast<ListViewItem>().Select( i => (string)i.Tag! ).ToList();
    }

    private void UpdateAttachmentButtons()
    {
      bool anySelected = lvAttachments.SelectedItems.Count > 0;
      btnViewAttachment.Enabled = anySelected;
      btnRemoveAttachment.Enabled = anySelected;
    }

    private void SetAttachments( List<string> files )
    {
      // Paths are stored as one string joined by "; ".
      Template.Attachments = string.Join( "; ", files );
      // Keeps the hidden Attachments text box in step with Template.
      ShowTemplateValue( "Attachments", Template.Attachments );
      FillAttachmentList();
    }

    private void AddAttachments( IEnumerable<string> newFiles )
    {
      List<string> files = Template.AttachmentsList;
      foreach (string file in newFiles)
      {
        // Case-insensitive, and files grows as it goes, so "C:\a.pdf" blocks both "c:\A.PDF" and
        // later repeats in the same drop.
        if (!files.Contains( file, StringComparer.OrdinalIgnoreCase ))
        {
          files.Add( file );
        }
      }

      SetAttachments( files );
    }

    private void lvAttachments_SelectedIndexChanged( object? sender, EventArgs e )
    {
      UpdateAttachmentButtons();
    }

    private void lvAttachments_DoubleClick( object? sender, EventArgs e )
    {
      ViewAttachments();
    }

    private void btnViewAttachment_Click( object? sender, EventArgs e )
    {
      ViewAttachments();
    }

    private void lvAttachments_KeyDown( object? sender, KeyEventArgs e )
    {
      // Delete removes the selected attachments; Enter opens them.
      if (e.KeyCode == Keys.Delete)
      {
        RemoveAttachments();
        e.Handled = true;
        return;
      }

      if (e.KeyCode == Keys.Enter)
      {
        ViewAttachments();
        e.Handled = true;
      }
    }

    private void cmsAttachments_Opening( object? sender, CancelEventArgs e )
    {
      // The menu still opens, with all entries disabled when nothing is selected.
      bool anySelected = lvAttachments.SelectedItems.Count > 0;
      mnuViewAttachment.Enabled = anySelected;
      mnuOpenAttachmentFolder.Enabled = anySelected;
      mnuRemoveAttachment.Enabled = anySelected;
    }

    private void ViewAttachments()
    {
      // Each selected file is opened in turn; a missing file or a failed start shows a warning and
      // the loop goes on.
      foreach (string file in SelectedAttachments())
      {
        if (!File.Exists( file ))
        {
          MessageBox.Show( this, L.T( "Die Datei wurde nicht gefunden:{0}{1}", Environment.NewLine, file ), L.T("Anhang ansehen"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
          continue;
        }

        try
        {
          System.Diagnostics.Process.Start( new System.Diagnostics.ProcessStartInfo( file ) { UseShellExecute = true } );
        }
        catch (Exception ex)
        {
          MessageBox.Show( this, L.T( "Die Datei konnte nicht geöffnet werden:{0}{1}{0}{2}", Environment.NewLine, file, ex.Message ), L.T("Anhang ansehen"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
        }
      }
    }

    private void mnuOpenAttachmentFolder_Click( object? sender, EventArgs e )
    {
      // Only the first selected attachment is used.
      string? file = SelectedAttachments().FirstOrDefault();
      if (file == null)
      {
        return;
      }

      try
      {
        if (File.Exists( file ))
        {
          // With /select, Explorer opens the folder and highlights the file.
          System.Diagnostics.Process.Start( "explorer.exe", $"/select,\"{file}\"" );
        }
        else if (Directory.Exists( Path.GetDirectoryName( file ) ))
        {
          System.Diagnostics.Process.Start( new System.Diagnostics.ProcessStartInfo( Path.GetDirectoryName( file )! ) { UseShellExecute = true } );
        }
        else
        {
          MessageBox.Show( this, L.T( "Der Ordner wurde nicht gefunden:{0}{1}", Environment.NewLine, Path.GetDirectoryName( file ) ), L.T("Ordner öffnen"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show( this, ex.Message, L.T( "Ordner öffnen" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
      }
    }

    private void btnRemoveAttachment_Click( object? sender, EventArgs e )
    {
      RemoveAttachments();
    }

    private void RemoveAttachments()
    {
      List<string> selected = SelectedAttachments();
      if (selected.Count == 0)
      {
        return;
      }

      // Drops every stored path matching any selected one, ignoring case.
      SetAttachments( Template.AttachmentsList.Where( f => !selected.Contains( f, StringComparer.OrdinalIgnoreCase ) ).ToList() );
    }

    private void lvAttachments_DragEnter( object? sender, DragEventArgs e )
    {
      // Only file drops are accepted, as copies.
      e.Effect = e.Data?.GetDataPresent( DataFormats.FileDrop ) == true ? DragDropEffects.Copy : DragDropEffects.None;
    }

    private void lvAttachments_DragDrop( object? sender, DragEventArgs e )
    {
      if (e.Data?.GetData( DataFormats.FileDrop ) is string[] droppedFiles)
      {
        // File.Exists is false for folders and missing paths, so only existing files are added.
        AddAttachments( droppedFiles.Where( File.Exists ) );
      }
    }

    private void btnAddMe_Click( object? sender, EventArgs e )
    {
      List<string> users = Template.UsersList;
      // When the list is empty the visibility check is skipped and the current user name is always
      // added.
      if (users.Count > 0 && Template.IsVisibleFor( Environment.UserName, Environment.UserDomainName ))
      {
        return; // Benutzer sieht die Vorlage bereits
      }

      users.Add( Environment.UserName );
      // Written back with the same "; " separator, then shown in the Users text box.
      Template.Users = string.Join( "; ", users );
      ShowTemplateValue( "Users", Template.Users );
    }

    private void btnAddAttachment_Click( object? sender, EventArgs e )
    {
      // The dialog allows several files; cancelling changes nothing.
      if (ofdAttachment.ShowDialog( this ) != DialogResult.OK)
      {
        return;
      }

      AddAttachments( ofdAttachment.FileNames );
    }

    private void ShowTemplateValue( string propertyName, string value )
    {
      // Nothing happens if the bound control is missing or not a TextBox.
      if ( bpTemplate.GetControlByPropertyName( propertyName ) is TextBox textBox )
      {
        textBox.Text = value;
      }
    }

    public string GeneratePreview( string currentHtml )
    {
      // Without a LayoutId, a found layout or layout HTML, the editor HTML is returned unchanged.
      if ( Template == null || string.IsNullOrEmpty( Template.LayoutId ) )
        return currentHtml;
      MailLayout? layout = Layouts.FindById( Template.LayoutId, false );
      if ( layout != null && !string.IsNullOrEmpty( layout.Html ) )
      {
        return EmailMessageExtensions.MergeIntoLayout( layout.Html, currentHtml );
      }
      return currentHtml;

    }

    private void MailTemplatesForm_VisibleChanged( object? sender, EventArgs e )
    {
      if (!Visible || loaded || mailDbContext == null)
      {
        return;
      }

      loaded = true;
      Cursor = Cursors.WaitCursor;
      try
      {
        // Both lists are sorted by Description before the panels are initialised.
        lvTemplates.FromObjectList( Templates.Find( t => true ).OrderBy( t => t.Description ).ToList() );
        lvLayouts.FromObjectList( Layouts.Find( l => true ).OrderBy( l => l.Description ).ToList() );
        LayoutDictionary = Layouts.Find( l => true ).ToDictionary( l => l.Id, l => l.Description );

        bpTemplate.Initialize();
        bpLayout.Initialize();
      }
      catch (Exception ex)
      {
        MessageBox.Show( this, L.T( "Die Vorlagen konnten nicht geladen werden:{0}{1}", Environment.NewLine, ex.Message ),
          L.T( "Vorlagen verwalten" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    private void SaveTemplate()
    {
      // The HTML lives in the web view, so it is copied into the object before Upsert.
      Template.Html = wvTemplate.Html;
      Templates.Upsert( Template );
    }

    private void SaveLayout()
    {
      Layout.Html = wvLayout.Html;
      Layouts.Upsert( Layout );
      // Rebuilt after each save so a new or renamed layout shows up in the Id-to-Description map.
      this.LayoutDictionary = Layouts.Find( l => true ).ToDictionary( l => l.Id, l => l.Description );
    }
  }
}
