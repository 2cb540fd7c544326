/*
 * A WinForms user control that shows one person as a contact card: a header with avatar, name,
 * subtitle and two buttons, and a tab control with an overview page and a contact page. ShowInfo
 * stores the given ContactCardInfo in _info and rebuilds both pages from its rows; the paint, menu
 * and click handlers all read that shared _info later. Mail, contact and salutation actions go to
 * the host through events that carry an AddressInfo, while phone and web rows are opened by the
 * shell. One context menu serves the header and the value controls, and its Opening handler
 * records the row it was opened on so that "copy value" knows what to copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI
{
   /// <summary>
   /// Digitale Kontaktkarte zu einer Person. Zeigt die vorhandenen Kontaktdaten – Verweise mit
   /// Aktion (E-Mail senden, Telefonnummer anrufen, Website öffnen).
   ///
   /// Auf Foto, Name, Untertitel und den Werten liegt ein gemeinsames Kontextmenü, das per
   /// Rechtsklick geöffnet wird – auch auf dem Namen (nicht nur auf der E-Mail-Adresse). Oben
   /// bietet die Schaltfläche „E-Mail senden“ das Schreiben einer E-Mail direkt an; die
   /// Schaltfläche „···“ die Aktionen zur angezeigten Adresse: Kontakt öffnen,
   /// kopieren und die Standardanrede ändern.
   /// </summary>
   public class PersonCard : UserControl
   {
      /// <summary>
      /// Starts as a fresh object so that Address, painting and the handlers have something to read
      /// before the first ShowInfo call replaces it.
      /// </summary>
      private ContactCardInfo _info = new ContactCardInfo();

      /// <summary>Zeile, auf der das Kontextmenü zuletzt geöffnet wurde (zum Kopieren).</summary>
      private ContactCardRow _menuRow;

      private IContainer components;
      private Button btnClose;
      private PictureBox picPhoto;
      private Label lblName;
      private Label lblSubtitle;
      private Button btnSendMail;
      private Button btnMore;
      private ContextMenuStrip ctxMore;
      private ToolStripMenuItem mnuOpenContact;
      private ToolStripMenuItem mnuAddContact;
      private ToolStripSeparator sepMore;
      private ToolStripMenuItem mnuCopyAddress;
      private ToolStripMenuItem mnuCopyName;
      private ToolStripMenuItem mnuCopyValue;
      private ToolStripSeparator sepSalutation;
      private ToolStripMenuItem mnuSalutation;
      private TabControl tabCard;
      private TabPage tabOverview;
      private FlowLayoutPanel flowOverview;
      private TabPage tabContact;
      private FlowLayoutPanel flowContact;
      private ToolTip toolTip;

      /// <summary>
      /// Localizer.Apply runs after InitializeComponent, so every control and its designer text
      /// already exists when it is handed over.
      /// </summary>
      public PersonCard()
      {
         InitializeComponent();
         Localizer.Apply( this );
      }

      /// <summary>Eine E-Mail an die dargestellte Person schreiben.</summary>
      public event EventHandler<AddressInfo> SendMailClicked;

      /// <summary>Den Kontakt zur Person öffnen (Anlegen, wenn er noch nicht besteht).</summary>
      public event EventHandler<AddressInfo> ContactClicked;

      /// <summary>Die Anrede zur Person ändern.</summary>
      public event EventHandler<AddressInfo> SalutationClicked;

      /// <summary>Die Karte wurde geschlossen (Schaltfläche „Schließen“ oder Escape).</summary>
      public event EventHandler CardClosed;

      /// <summary>Die im Kopf gerade angezeigte Adresse.</summary>
      public string Address
      {
         get
         {
            return _info.Address;
         }
      }

      /// <summary>Zeigt die gegebenen Informationen als digitale Visitenkarte an.</summary>
      public void ShowInfo(ContactCardInfo info)
      {
         // Must be stored first: AddContactLink and the avatar painting triggered below both read
         // _info rather than the parameter.
         _info = info ;

         lblName.Text = info.Name ;
         // The subtitle falls back to the address, but stays blank when the name is just the
         // address again (case ignored), so the same text never appears twice.
         lblSubtitle.Text =
            info.Subtitle.Length > 0
            ? info.Subtitle
            : ( info.Name.Equals( info.Address, StringComparison.OrdinalIgnoreCase ) ? String.Empty : info.Address ) ;

         // The icon is fetched only on the first call; later calls keep the image already
         // assigned.
         if ( btnSendMail.Image == null )
         {
            btnSendMail.Image = AppIcons.Get( AppIcon.NewMail, 16, Theme.AccentDark ) ;
         }

         // Die Schaltfläche „E-Mail senden“ passt ihre Breite an; die Schaltfläche daneben rückt nach.
         btnMore.Left = btnSendMail.Right + 4 ;

         // Exactly one of the two contact items is visible. "Copy name" is hidden when the name
         // equals the address, since "copy address" already covers that text.
         mnuOpenContact.Visible = ( info.Contact != null ) ;
         mnuAddContact.Visible = !( info.Contact != null ) ;
         mnuCopyName.Visible = !info.Name.Equals( info.Address , StringComparison.OrdinalIgnoreCase ) ;

         // Forces picPhoto_Paint to run again with the new _info.
         picPhoto.Invalidate( );

         // FillRows throws away the previous content, so repeated calls don't pile up rows.
         FillRows( flowOverview , L.T( "Kontaktinformationen" ) , info.Overview ) ;
         FillRows( flowContact , L.T( "Kontaktangaben" ) , info.Details ) ;

         if ( info.Contact == null )
         {
            AddContactLink( flowOverview ) ;
            flowContact.Controls.Add( NewLabel( L.T( "Zu dieser Adresse gibt es noch keinen Kontakt im Adressbuch." ) , Theme.TextMuted , new Padding( 0 , 6 , 0 , 2 ) ) ) ;
         }

         AddContactLink( flowContact ) ;
         // Each new person starts on the overview page.
         tabCard.SelectedTab = tabOverview ;
      }

      /// <summary>Füllt einen Bereich der Karte mit der Überschrift und den Wert-Zeilen.</summary>
      private void FillRows(
         FlowLayoutPanel flow ,
         string title ,
         IEnumerable<ContactCardRow> rows )
      {
         // Layout is suspended so the panel is arranged once after all rows are added, not after
         // each control.
         flow.SuspendLayout( );

         // The controls are copied first because disposing a control removes it from its parent's
         // collection, which would change the collection while it is being enumerated.
         Control[] old = new Control[ flow.Controls.Count ] ;
         flow.Controls.CopyTo( old , 0 ) ;

         foreach ( Control c in old )
         {
            c.Dispose( ) ;
         }

         flow.Controls.Clear( ) ;

         Label heading = NewLabel( title , Theme.Text , new Padding( 0 , 4 , 0 , 8 ) ) ;
         heading.Font = Theme.UiBold ;
         flow.Controls.Add( heading ) ;

         foreach ( ContactCardRow r in rows )
         {
            flow.Controls.Add( NewLabel( r.Label , Theme.TextMuted , new Padding( 0 , 4 , 0 , 0 ) ) ) ;

            // Only Text rows become plain labels; every other kind becomes a LinkLabel handled by
            // RowLink_LinkClicked. Tag carries the row for that handler and for ctxMore_Opening.
            if ( r.Kind == ContactCardRowKind.Text )
            {
               Label label = NewLabel( r.Value , Theme.Text , new Padding( 0 , 0 , 0 , 4 ) ) ;
               label.Tag = r ;
               label.ContextMenuStrip = ctxMore ;
               flow.Controls.Add( label ) ;
            }
            else
            {
               // A maximum height of 0 means no height limit, so long values wrap inside the row
               // width instead of being cut off.
               LinkLabel link = new LinkLabel
               {
                  Text = r.Value ,
                  AutoSize = true ,
                  MaximumSize = new Size( RowWidth( flow ) , 0 ) ,
                  Margin = new Padding( 0 , 0 , 0 , 4 ) ,
                  LinkColor = Theme.AccentDark ,
                  ActiveLinkColor = Theme.Accent ,
                  LinkBehavior = LinkBehavior.HoverUnderline,
                  Tag = r,
                  ContextMenuStrip = ctxMore,
               } ;

               link.LinkClicked += RowLink_LinkClicked ;
               flow.Controls.Add( link ) ;
            }
         }

         flow.ResumeLayout( ) ;
      }

      /// <summary>Schaltfläche zum Öffnen oder Anlegen des Kontakts ans Ende eines Bereichs hängen.</summary>
      private void AddContactLink(
         FlowLayoutPanel flow )
      {
         LinkLabel link = new LinkLabel
         {
            Text = _info.Contact != null ? L.T( "Kontakt öffnen" ) : L.T( "Zu Kontakten hinzufügen" ) ,
            AutoSize = true ,
            Margin = new Padding( 0 , 10 , 0 , 4 ) ,
            LinkColor = Theme.AccentDark ,
            ActiveLinkColor = Theme.Accent,
            LinkBehavior = LinkBehavior.HoverUnderline
         } ;

         // Only a left click acts; it goes through mnuContact_Click, the same path as the "open"
         // and "add" menu items.
         link.LinkClicked += ( object _ , LinkLabelLinkClickedEventArgs e ) =>
         {
            if ( e.Button == System.Windows.Forms.MouseButtons.Left )
            {
               mnuContact_Click( link , EventArgs.Empty ) ;
            }
         };

         flow.Controls.Add( link ) ;
      }

      /// <summary>Beschriftung, die innerhalb der Kartenfläche mit Rand untergebracht wird.</summary>
      private Label NewLabel(
         string text ,
         Color color ,
         Padding margin )
      {
         // The width always comes from flowOverview, including for labels placed on flowContact;
         // both panels have the same designer size. UseMnemonic is off so an "&" in a name shows
         // as written.
         return
            new Label
            {
               Text = text ,
               AutoSize = true ,
               MaximumSize = new Size( RowWidth( flowOverview ) , 0 ) ,
               ForeColor = color ,
               Margin = margin ,
               UseMnemonic = false
            } ;
      }

      /// <summary>Verfügbare Breite für Wert-Zeilen (rechtsbündig umbrechend).</summary>
      private static int RowWidth(
         FlowLayoutPanel flow )
      {
         // Example with the designer values: 402 client width minus 16 padding minus a 17-pixel
         // scroll bar gives 369. The 120 floor applies when the panel is narrow or not laid out
         // yet.
         return Math.Max(
            120 ,
            flow.ClientSize.Width - flow.Padding.Horizontal - SystemInformation.VerticalScrollBarWidth ) ;
      }

      /*************************************************************************************************
       *                                  System-Aktionen
       *************************************************************************************************/

      /// <summary>Öffnet die zur Wert-Zeile passende Aktion (Mail, Telefon, Web).</summary>
      private void RowLink_LinkClicked(
         object sender ,
         LinkLabelLinkClickedEventArgs e )
      {
         // Right clicks are ignored, as is any sender whose Tag isn't a ContactCardRow.
         if ( e.Button != System.Windows.Forms.MouseButtons.Left || sender is not Control { Tag: ContactCardRow row } )
         {
            return;
         }

         try
         {
            switch ( row.Kind )
            {
               case ContactCardRowKind.Email:
                  // Uses the clicked row's value as the address, not the header address. The name
                  // is the contact name when a contact exists, otherwise MessageName.
                  SendMailClicked?.Invoke(
                     this ,
                     new AddressInfo( _info.Contact != null ? _info.Name : _info.MessageName , row.Value ) ) ;
                  break ;

               case ContactCardRowKind.Phone:
                  // With UseShellExecute, the URI built by ContactCards is opened by whatever
                  // handler the system has registered for it.
                  Process.Start( new ProcessStartInfo( ContactCards.TelUri( row.Value ) ) { UseShellExecute = true } ) ;
                  break ;

               case ContactCardRowKind.Web:
                  Process.Start( new ProcessStartInfo( ContactCards.WebUri( row.Value ) ) { UseShellExecute = true } ) ;
                  break ;
            }
         }
         catch ( Exception ex )
         {
            // Catches failures from the shell launch and from SendMailClicked subscribers; the row
            // label identifies which action failed.
            Program.ShowError( row.Label , ex ) ;
         }
      }

      /// <summary>Zeichnet das Bild des Kontakts oder, ohne Kontakt, einen farbigen Kreis mit den Initialen.</summary>
      private void picPhoto_Paint(
         object sender ,
         PaintEventArgs e )
      {
         // One pixel smaller than the control so the ellipse's right and bottom edges aren't
         // clipped.
         Rectangle bounds = new Rectangle( 0 , 0 , picPhoto.Width - 1 , picPhoto.Height - 1 ) ;

         if ( _info.Contact != null )
         {
            ContactVisuals.DrawAvatar( e.Graphics , bounds , _info.Contact ) ;
            return ;
         }

         e.Graphics.SmoothingMode = SmoothingMode.AntiAlias ;

         // The circle's colour is derived from the name by ReadingPane.AvatarColor. The brush and
         // font are created and disposed on every paint.
         using ( SolidBrush brush = new SolidBrush( ReadingPane.AvatarColor( _info.Name ) ) )
         {
            e.Graphics.FillEllipse( brush , bounds ) ;

            using ( Font font = new Font( "Segoe UI Semilight" , 20f ) )
            {
               TextRenderer.DrawText(
                  e.Graphics ,
                  _info.Initials ,
                  font ,
                  bounds ,
                  Color.White ,
                  TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine ) ;
            }
         }
      }

      private void btnSendMail_Click(
         object sender ,
         EventArgs e )
      {
         // Unlike an email row, this always uses the header address.
         SendMailClicked?.Invoke(
            this ,
            new AddressInfo( _info.Contact != null ? _info.Name : _info.MessageName , _info.Address ) ) ;
      }

      private void btnMore_Click(
         object sender ,
         EventArgs e )
      {
         // Opens the menu just below the button, left-aligned. SourceControl is then btnMore,
         // which has no row Tag, so "copy value" stays hidden.
         ctxMore.Show( btnMore , new Point( 0 , btnMore.Height ) ) ;
      }

      private void mnuContact_Click(
         object sender ,
         EventArgs e )
      {
         // Always passes MessageName, even when a contact exists; the host decides whether to open
         // or create.
         ContactClicked?.Invoke( this , new AddressInfo( _info.MessageName , _info.Address ) ) ;
      }

      private void mnuCopyAddress_Click(
         object sender ,
         EventArgs e )
      {
         Clipboard.SetText( _info.Address ) ;
      }

      private void mnuCopyName_Click(
         object sender ,
         EventArgs e )
      {
         Clipboard.SetText( _info.Name ) ;
      }

      /// <summary>Bietet den angeklickten Wert zum Kopieren an, sofern er nicht Adresse oder Name ist.</summary>
      private void ctxMore_Opening(
         object sender ,
         CancelEventArgs e )
      {
         // SourceControl is the control the menu was opened on. Header controls and btnMore carry
         // no row, so _menuRow becomes null there.
         _menuRow = ctxMore.SourceControl?.Tag as ContactCardRow ;

         string value = _menuRow?.Value ?? String.Empty ;

         // Hidden when the value is empty or matches the address or name, because those already
         // have their own copy items.
         mnuCopyValue.Visible =
            value.Length > 0
            && !value.Equals( _info.Address , StringComparison.OrdinalIgnoreCase )
            && !value.Equals( _info.Name , StringComparison.OrdinalIgnoreCase ) ;

         if ( mnuCopyValue.Visible )
         {
            // Long values are shortened for the menu text: a 50-character value shows its first 40
            // characters followed by "…", though the full value is copied.
            mnuCopyValue.Text = L.T( "„{0}“ kopieren" , value.Length > 40 ? value.Substring( 0 , 40 ) + "…" : value ) ;
         }
      }

      private void mnuCopyValue_Click(
         object sender ,
         EventArgs e )
      {
         ContactCardRow row = _menuRow ;

         // Clipboard.SetText rejects null or empty text, so an empty value is skipped here.
         if ( row != null && !String.IsNullOrEmpty( row.Value ) )
         {
            Clipboard.SetText( row.Value ) ;
         }
      }

      private void mnuSalutation_Click(
         object sender ,
         EventArgs e )
      {
         SalutationClicked?.Invoke(
            this ,
            new AddressInfo( _info.Contact != null ? _info.Name : _info.MessageName , _info.Address ) ) ;
      }

      private void btnClose_Click(
         object sender ,
         EventArgs e )
      {
         // Hides the card before notifying, so subscribers already see it as closed.
         Visible = false ;
         CardClosed?.Invoke( this , EventArgs.Empty ) ;
      }

      protected override bool ProcessCmdKey(
         ref Message msg ,
         Keys keyData )
      {
         // Escape is taken only while the card is visible; returning true keeps the key from
         // reaching the containing form.
         if ( keyData == Keys.Escape && Visible )
         {
            btnClose_Click( this , EventArgs.Empty ) ;
            return true ;
         }

         return base.ProcessCmdKey( ref msg , keyData ) ;
      }

      protected override void Dispose(
         bool disposing )
      {
         // components owns ctxMore and toolTip. Child controls are disposed by the base class
         // through Controls.
         if ( disposing && components != null )
         {
            components.Dispose( ) ;
         }

         base.Dispose( disposing ) ;
      }

      /// <summary>
      /// Fixed header layout above y = 112, with the tab control anchored on all sides below it so
      /// it grows with the card. ShowInfo overwrites btnMore's position set here.
      /// </summary>
      private void InitializeComponent()
      {
         components = new Container( ) ;
         btnClose = new Button( ) ;
         picPhoto = new PictureBox( ) ;
         lblName = new Label( ) ;
         lblSubtitle = new Label( ) ;
         btnSendMail = new Button( ) ;
         btnMore = new Button( ) ;
         ctxMore = new ContextMenuStrip( components ) ;
         mnuOpenContact = new ToolStripMenuItem( ) ;
         mnuAddContact = new ToolStripMenuItem( ) ;
         sepMore = new ToolStripSeparator( ) ;
         mnuCopyAddress = new ToolStripMenuItem( ) ;
         mnuCopyName = new ToolStripMenuItem( ) ;
         mnuCopyValue = new ToolStripMenuItem( ) ;
         sepSalutation = new ToolStripSeparator( ) ;
         mnuSalutation = new ToolStripMenuItem( ) ;
         tabCard = new TabControl( ) ;
         tabOverview = new TabPage( ) ;
         flowOverview = new FlowLayoutPanel( ) ;
         tabContact = new TabPage( ) ;
         flowContact = new FlowLayoutPanel( ) ;
         toolTip = new ToolTip( components ) ;
         ( (ISupportInitialize) picPhoto ).BeginInit( ) ;
         ctxMore.SuspendLayout( ) ;
         tabCard.SuspendLayout( ) ;
         tabOverview.SuspendLayout( ) ;
         tabContact.SuspendLayout( ) ;
         SuspendLayout( ) ;
         //
         // btnClose
         //
         btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right ;
         btnClose.FlatAppearance.BorderSize = 0 ;
         btnClose.FlatStyle = FlatStyle.Flat ;
         btnClose.Font = new Font( "Segoe UI" , 10f , FontStyle.Regular , GraphicsUnit.Point ) ;
         btnClose.Location = new Point( 404 , 4 ) ;
         btnClose.Name = "btnClose" ;
         btnClose.Size = new Size( 30 , 28 ) ;
         btnClose.TabIndex = 5 ;
         btnClose.Text = "✕" ;
         toolTip.SetToolTip( btnClose , "Kontaktkarte schließen" ) ;
         btnClose.UseVisualStyleBackColor = true ;
         btnClose.Click += btnClose_Click ;
         //
         // picPhoto
         //
         picPhoto.Location = new Point( 20 , 20 ) ;
         picPhoto.ContextMenuStrip = ctxMore ;
         picPhoto.Name = "picPhoto" ;
         picPhoto.Size = new Size( 72 , 72 ) ;
         picPhoto.TabIndex = 0 ;
         picPhoto.TabStop = false ;
         picPhoto.Paint += picPhoto_Paint ;
         //
         // lblName
         //
         lblName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
         lblName.AutoEllipsis = true ;
         lblName.ContextMenuStrip = ctxMore ;
         lblName.Font = new Font( "Segoe UI Semilight" , 15.75f , FontStyle.Regular , GraphicsUnit.Point ) ;
         lblName.Location = new Point( 106 , 18 ) ;
         lblName.Name = "lblName" ;
         lblName.Size = new Size( 294 , 32 ) ;
         lblName.TabIndex = 1 ;
         lblName.Text = "Name" ;
         //
         // lblSubtitle
         //
         lblSubtitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ;
         lblSubtitle.AutoEllipsis = true ;
         lblSubtitle.ContextMenuStrip = ctxMore ;
         lblSubtitle.ForeColor = Color.FromArgb( 104 , 112 , 114 ) ;
         lblSubtitle.Location = new Point( 108 , 50 ) ;
         lblSubtitle.Name = "lblSubtitle" ;
         lblSubtitle.Size = new Size( 292 , 18 ) ;
         lblSubtitle.TabIndex = 2 ;
         //
         // btnSendMail
         //
         btnSendMail.AutoSize = true ;
         btnSendMail.FlatAppearance.BorderSize = 0 ;
         btnSendMail.FlatStyle = FlatStyle.Flat ;
         btnSendMail.ImageAlign = ContentAlignment.MiddleLeft ;
         btnSendMail.Location = new Point( 104 , 70 ) ;
         btnSendMail.Name = "btnSendMail" ;
         btnSendMail.Size = new Size( 120 , 28 ) ;
         btnSendMail.TabIndex = 3 ;
         btnSendMail.Text = "E-Mail senden" ;
         btnSendMail.TextImageRelation = TextImageRelation.ImageBeforeText ;
         btnSendMail.UseVisualStyleBackColor = true ;
         btnSendMail.Click += btnSendMail_Click ;
         toolTip.SetToolTip( btnSendMail , "Neue E-Mail an diese Person schreiben" ) ;
         //
         // btnMore
         //
         btnMore.FlatAppearance.BorderSize = 0 ;
         btnMore.FlatStyle = FlatStyle.Flat ;
         btnMore.Font = new Font( "Segoe UI" , 10f , FontStyle.Bold , GraphicsUnit.Point ) ;
         btnMore.Location = new Point( 230 , 70 ) ;
         btnMore.Name = "btnMore" ;
         btnMore.Size = new Size( 36 , 28 ) ;
         btnMore.TabIndex = 4 ;
         btnMore.Text = "···" ;
         toolTip.SetToolTip( btnMore , "Weitere Aktionen: Kontakt öffnen, Adresse kopieren, Standardanrede" ) ;
         btnMore.UseVisualStyleBackColor = true ;
         btnMore.Click += btnMore_Click ;
         //
         // ctxMore
         //
         ctxMore.Items.AddRange( new ToolStripItem[]
         {
            mnuOpenContact ,
            mnuAddContact ,
            sepMore ,
            mnuCopyAddress ,
            mnuCopyName ,
            mnuCopyValue ,
            sepSalutation ,
            mnuSalutation
         } ) ;
         ctxMore.Name = "ctxMore" ;
         ctxMore.Size = new Size( 211 , 148 ) ;
         ctxMore.Opening += ctxMore_Opening ;
         //
         // mnuOpenContact
         //
         mnuOpenContact.Name = "mnuOpenContact" ;
         mnuOpenContact.Size = new Size( 210 , 22 ) ;
         mnuOpenContact.Text = "Kontakt öffnen" ;
         mnuOpenContact.ToolTipText = "Kontakt dieser Person öffnen" ;
         mnuOpenContact.Click += mnuContact_Click ;
         //
         // mnuAddContact
         //
         mnuAddContact.Name = "mnuAddContact" ;
         mnuAddContact.Size = new Size( 210 , 22 ) ;
         mnuAddContact.Text = "Zu Kontakten hinzufügen" ;
         mnuAddContact.ToolTipText = "Diese Person als neuen Kontakt anlegen" ;
         mnuAddContact.Click += mnuContact_Click ;
         //
         // sepMore
         //
         sepMore.Name = "sepMore" ;
         sepMore.Size = new Size( 207 , 6 ) ;
         //
         // mnuCopyAddress
         //
         mnuCopyAddress.Name = "mnuCopyAddress" ;
         mnuCopyAddress.Size = new Size( 210 , 22 ) ;
         mnuCopyAddress.Text = "E-Mail-Adresse kopieren" ;
         mnuCopyAddress.ToolTipText = "E-Mail-Adresse in die Zwischenablage kopieren" ;
         mnuCopyAddress.Click += mnuCopyAddress_Click ;
         //
         // mnuCopyName
         //
         mnuCopyName.Name = "mnuCopyName" ;
         mnuCopyName.Size = new Size( 210 , 22 ) ;
         mnuCopyName.Text = "Namen kopieren" ;
         mnuCopyName.ToolTipText = "Namen in die Zwischenablage kopieren" ;
         mnuCopyName.Click += mnuCopyName_Click ;
         //
         // mnuCopyValue
         //
         mnuCopyValue.Name = "mnuCopyValue" ;
         mnuCopyValue.Size = new Size( 210 , 22 ) ;
         mnuCopyValue.Text = "Kopieren" ;
         mnuCopyValue.ToolTipText = "Angeklickten Wert in die Zwischenablage kopieren" ;
         mnuCopyValue.Click += mnuCopyValue_Click ;
         //
         // sepSalutation
         //
         sepSalutation.Name = "sepSalutation" ;
         sepSalutation.Size = new Size( 207 , 6 ) ;
         //
         // mnuSalutation
         //
         mnuSalutation.Name = "mnuSalutation" ;
         mnuSalutation.Size = new Size( 210 , 22 ) ;
         mnuSalutation.Text = "Standardanrede ändern…" ;
         mnuSalutation.ToolTipText = "Anrede für diese Adresse anzeigen, korrigieren und speichern" ;
         mnuSalutation.Click += mnuSalutation_Click ;
         //
         // tabCard
         //
         tabCard.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right ;
         tabCard.Controls.Add( tabOverview ) ;
         tabCard.Controls.Add( tabContact ) ;
         tabCard.Location = new Point( 12 , 112 ) ;
         tabCard.Name = "tabCard" ;
         tabCard.SelectedIndex = 0 ;
         tabCard.Size = new Size( 416 , 330 ) ;
         tabCard.TabIndex = 6 ;
         //
         // tabOverview
         //
         tabOverview.BackColor = Color.White ;
         tabOverview.Controls.Add( flowOverview ) ;
         tabOverview.Location = new Point( 4 , 24 ) ;
         tabOverview.Name = "tabOverview" ;
         tabOverview.Padding = new Padding( 3 ) ;
         tabOverview.Size = new Size( 408 , 302 ) ;
         tabOverview.TabIndex = 0 ;
         tabOverview.Text = "Übersicht" ;
         //
         // flowOverview
         //
         flowOverview.AutoScroll = true ;
         flowOverview.BackColor = Color.White ;
         flowOverview.Dock = DockStyle.Fill ;
         flowOverview.FlowDirection = FlowDirection.TopDown ;
         flowOverview.Location = new Point( 3 , 3 ) ;
         flowOverview.Name = "flowOverview" ;
         flowOverview.Padding = new Padding( 8 , 6 , 8 , 6 ) ;
         flowOverview.Size = new Size( 402 , 296 ) ;
         flowOverview.TabIndex = 0 ;
         flowOverview.WrapContents = false ;
         //
         // tabContact
         //
         tabContact.BackColor = Color.White ;
         tabContact.Controls.Add( flowContact ) ;
         tabContact.Location = new Point( 4 , 24 ) ;
         tabContact.Name = "tabContact" ;
         tabContact.Padding = new Padding( 3 ) ;
         tabContact.Size = new Size( 408 , 302 ) ;
         tabContact.TabIndex = 1 ;
         tabContact.Text = "Kontakt" ;
         //
         // flowContact
         //
         flowContact.AutoScroll = true ;
         flowContact.BackColor = Color.White ;
         flowContact.Dock = DockStyle.Fill ;
         flowContact.FlowDirection = FlowDirection.TopDown ;
         flowContact.Location = new Point( 3 , 3 ) ;
         flowContact.Name = "flowContact" ;
         flowContact.Padding = new Padding( 8 , 6 , 8 , 6 ) ;
         flowContact.Size = new Size( 402 , 296 ) ;
         flowContact.TabIndex = 0 ;
         flowContact.WrapContents = false ;
         //
         // PersonCard
         //
         AutoScaleDimensions = new SizeF( 7f , 15f ) ;
         AutoScaleMode = AutoScaleMode.Font ;
         BackColor = Color.White ;
         BorderStyle = BorderStyle.FixedSingle ;
         Controls.Add( btnClose ) ;
         Controls.Add( tabCard ) ;
         Controls.Add( btnMore ) ;
         Controls.Add( btnSendMail ) ;
         Controls.Add( lblSubtitle ) ;
         Controls.Add( lblName ) ;
         Controls.Add( picPhoto ) ;
         Font = new Font( "Segoe UI" , 9f , FontStyle.Regular , GraphicsUnit.Point ) ;
         Name = "PersonCard" ;
         Size = new Size( 440 , 456 ) ;
         ( (ISupportInitialize) picPhoto ).EndInit( ) ;
         ctxMore.ResumeLayout( false ) ;
         tabCard.ResumeLayout( false ) ;
         tabOverview.ResumeLayout( false ) ;
         tabContact.ResumeLayout( false ) ;
         ResumeLayout( false ) ;
         PerformLayout( ) ;
      }
   }
}
