namespace WelnoTix.MailClient.IxneVio.UI
{
partial class CalendarModuleView
{
	private System.ComponentModel.IContainer? components = null;

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Component Designer generated code
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.toolTip = new System.Windows.Forms.ToolTip(this.components);
		this.tsCommands = new System.Windows.Forms.ToolStrip();
		this.btnNewAppointment = new System.Windows.Forms.ToolStripButton();
		this.btnNewMeeting = new System.Windows.Forms.ToolStripButton();
		this.sep1 = new System.Windows.Forms.ToolStripSeparator();
		this.btnToday = new System.Windows.Forms.ToolStripButton();
		this.btnBack = new System.Windows.Forms.ToolStripButton();
		this.btnForward = new System.Windows.Forms.ToolStripButton();
		this.sep2 = new System.Windows.Forms.ToolStripSeparator();
		this.btnDay = new System.Windows.Forms.ToolStripButton();
		this.btnWorkWeek = new System.Windows.Forms.ToolStripButton();
		this.btnWeek = new System.Windows.Forms.ToolStripButton();
		this.btnMonth = new System.Windows.Forms.ToolStripButton();
		this.sep3 = new System.Windows.Forms.ToolStripSeparator();
		this.btnOpen = new System.Windows.Forms.ToolStripButton();
		this.btnDelete = new System.Windows.Forms.ToolStripButton();
		this.sep4 = new System.Windows.Forms.ToolStripSeparator();
		this.btnNewCalendar = new System.Windows.Forms.ToolStripButton();
		this.btnImport = new System.Windows.Forms.ToolStripButton();
		this.ddExport = new System.Windows.Forms.ToolStripDropDownButton();
		this.mnuExportCalendar = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuExportItem = new System.Windows.Forms.ToolStripMenuItem();
		this.sep5 = new System.Windows.Forms.ToolStripSeparator();
		this.sep6 = new System.Windows.Forms.ToolStripSeparator();
		this.btnProposals = new System.Windows.Forms.ToolStripButton();
		this.ddCategorize = new System.Windows.Forms.ToolStripDropDownButton();
		this.splitMain = new System.Windows.Forms.SplitContainer();
		this.lvCalendars = new System.Windows.Forms.ListView();
		this.colCalendarName = new System.Windows.Forms.ColumnHeader();
		this.cmsCalendars = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.mnuCalColor = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCalRename = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCalDelete = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCalSep = new System.Windows.Forms.ToolStripSeparator();
		this.mnuCalImport = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCalExport = new System.Windows.Forms.ToolStripMenuItem();
		this.imlCalendars = new System.Windows.Forms.ImageList(this.components);
		this.lblCalendars = new System.Windows.Forms.Label();
		this.cboCalendarScope = new System.Windows.Forms.ComboBox();
		this.pnlDate = new System.Windows.Forms.Panel();
		this.monthCalendar = new System.Windows.Forms.MonthCalendar();
		this.calendarView = new WelnoTix.MailClient.IxneVio.UI.CalendarView();
		this.cmsEvent = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuDelete = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuSep1 = new System.Windows.Forms.ToolStripSeparator();
		this.mnuCategorize = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCategorizeNone = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuShowAs = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuShowAsFree = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuShowAsTentative = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuShowAsBusy = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuShowAsOof = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuShowAsElsewhere = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuMoveTo = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuMoveToNone = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCopyTo = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCopyToNone = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuCopyItem = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuSep2 = new System.Windows.Forms.ToolStripSeparator();
		this.mnuNewAppointmentHere = new System.Windows.Forms.ToolStripMenuItem();
		this.mnuNewMeetingHere = new System.Windows.Forms.ToolStripMenuItem();
		this.lvSearch = new System.Windows.Forms.ListView();
		this.lnkServerSearch = new System.Windows.Forms.LinkLabel();
		this.colSubject = new System.Windows.Forms.ColumnHeader();
		this.colStart = new System.Windows.Forms.ColumnHeader();
		this.colLocation = new System.Windows.Forms.ColumnHeader();
		this.colCalendar = new System.Windows.Forms.ColumnHeader();
		this.pnlHeader = new System.Windows.Forms.Panel();
		this.lblRange = new System.Windows.Forms.Label();
		this.colorDialog = new System.Windows.Forms.ColorDialog();
		this.openIcsDialog = new System.Windows.Forms.OpenFileDialog();
		this.saveIcsDialog = new System.Windows.Forms.SaveFileDialog();
		this.reloadTimer = new System.Windows.Forms.Timer(this.components);
		this.timerPeriodicRefresh = new System.Windows.Forms.Timer(this.components);
		this.tsCommands.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
		this.splitMain.Panel1.SuspendLayout();
		this.splitMain.Panel2.SuspendLayout();
		this.splitMain.SuspendLayout();
		this.cmsCalendars.SuspendLayout();
		this.pnlDate.SuspendLayout();
		this.cmsEvent.SuspendLayout();
		this.pnlHeader.SuspendLayout();
		this.SuspendLayout();
		// 
		// tsCommands
		// 
		this.tsCommands.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		this.tsCommands.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnNewAppointment,
			this.btnNewMeeting,
			this.sep1,
			this.btnToday,
			this.btnBack,
			this.btnForward,
			this.sep2,
			this.btnDay,
			this.btnWorkWeek,
			this.btnWeek,
			this.btnMonth,
			this.sep3,
			this.btnOpen,
			this.btnDelete,
			this.sep4,
			this.btnNewCalendar,
			this.btnImport,
			this.ddExport,
			this.sep5,
			this.ddCategorize,
			this.sep6,
			this.btnProposals});
		this.tsCommands.Location = new System.Drawing.Point(0, 0);
		this.tsCommands.Name = "tsCommands";
		this.tsCommands.Padding = new System.Windows.Forms.Padding(6, 2, 6, 2);
		this.tsCommands.Size = new System.Drawing.Size(1000, 58);
		this.tsCommands.TabIndex = 0;
		// 
		// btnNewAppointment
		// 
		this.btnNewAppointment.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnNewAppointment.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnNewAppointment.Name = "btnNewAppointment";
		this.btnNewAppointment.Size = new System.Drawing.Size(82, 51);
		this.btnNewAppointment.Text = "Neuer Termin";
		this.btnNewAppointment.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnNewAppointment.ToolTipText = "Neuer Termin (Strg+N)";
		this.btnNewAppointment.Click += new System.EventHandler(this.btnNewAppointment_Click);
		// 
		// btnNewMeeting
		// 
		this.btnNewMeeting.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnNewMeeting.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnNewMeeting.Name = "btnNewMeeting";
		this.btnNewMeeting.Size = new System.Drawing.Size(104, 51);
		this.btnNewMeeting.Text = "Neue Besprechung";
		this.btnNewMeeting.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnNewMeeting.ToolTipText = "Neue Besprechung mit Teilnehmern anlegen";
		this.btnNewMeeting.Click += new System.EventHandler(this.btnNewMeeting_Click);
		// 
		// sep1
		// 
		this.sep1.Name = "sep1";
		this.sep1.Size = new System.Drawing.Size(6, 54);
		// 
		// btnToday
		// 
		this.btnToday.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnToday.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnToday.Name = "btnToday";
		this.btnToday.Size = new System.Drawing.Size(40, 51);
		this.btnToday.Text = "Heute";
		this.btnToday.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnToday.ToolTipText = "Zum heutigen Tag (T)";
		this.btnToday.Click += new System.EventHandler(this.btnToday_Click);
		// 
		// btnBack
		// 
		this.btnBack.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnBack.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnBack.Name = "btnBack";
		this.btnBack.Size = new System.Drawing.Size(44, 51);
		this.btnBack.Text = "Zurück";
		this.btnBack.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnBack.ToolTipText = "Vorheriger Zeitraum (Bild auf)";
		this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
		// 
		// btnForward
		// 
		this.btnForward.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnForward.Name = "btnForward";
		this.btnForward.Size = new System.Drawing.Size(36, 51);
		this.btnForward.Text = "Vor";
		this.btnForward.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnForward.ToolTipText = "Nächster Zeitraum (Bild ab)";
		this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
		// 
		// sep2
		// 
		this.sep2.Name = "sep2";
		this.sep2.Size = new System.Drawing.Size(6, 54);
		// 
		// btnDay
		// 
		this.btnDay.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnDay.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnDay.Name = "btnDay";
		this.btnDay.Size = new System.Drawing.Size(36, 51);
		this.btnDay.Text = "Tag";
		this.btnDay.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnDay.ToolTipText = "Tag (Strg+Alt+1)";
		this.btnDay.Click += new System.EventHandler(this.btnDay_Click);
		// 
		// btnWorkWeek
		// 
		this.btnWorkWeek.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnWorkWeek.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnWorkWeek.Name = "btnWorkWeek";
		this.btnWorkWeek.Size = new System.Drawing.Size(78, 51);
		this.btnWorkWeek.Text = "Arbeitswoche";
		this.btnWorkWeek.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnWorkWeek.ToolTipText = "Arbeitswoche (Strg+Alt+2)";
		this.btnWorkWeek.Click += new System.EventHandler(this.btnWorkWeek_Click);
		// 
		// btnWeek
		// 
		this.btnWeek.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnWeek.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnWeek.Name = "btnWeek";
		this.btnWeek.Size = new System.Drawing.Size(46, 51);
		this.btnWeek.Text = "Woche";
		this.btnWeek.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnWeek.ToolTipText = "Woche (Strg+Alt+3)";
		this.btnWeek.Click += new System.EventHandler(this.btnWeek_Click);
		// 
		// btnMonth
		// 
		this.btnMonth.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnMonth.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnMonth.Name = "btnMonth";
		this.btnMonth.Size = new System.Drawing.Size(44, 51);
		this.btnMonth.Text = "Monat";
		this.btnMonth.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnMonth.ToolTipText = "Monat (Strg+Alt+4)";
		this.btnMonth.Click += new System.EventHandler(this.btnMonth_Click);
		// 
		// sep3
		// 
		this.sep3.Name = "sep3";
		this.sep3.Size = new System.Drawing.Size(6, 54);
		// 
		// btnOpen
		// 
		this.btnOpen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnOpen.Name = "btnOpen";
		this.btnOpen.Size = new System.Drawing.Size(44, 51);
		this.btnOpen.Text = "Öffnen";
		this.btnOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnOpen.ToolTipText = "Termin öffnen (Eingabe)";
		this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
		// 
		// btnDelete
		// 
		this.btnDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnDelete.Name = "btnDelete";
		this.btnDelete.Size = new System.Drawing.Size(50, 51);
		this.btnDelete.Text = "Löschen";
		this.btnDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnDelete.ToolTipText = "Termin löschen (Entf)";
		this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
		// 
		// sep4
		// 
		this.sep4.Name = "sep4";
		this.sep4.Size = new System.Drawing.Size(6, 54);
		// 
		// btnNewCalendar
		// 
		this.btnNewCalendar.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnNewCalendar.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnNewCalendar.Name = "btnNewCalendar";
		this.btnNewCalendar.Size = new System.Drawing.Size(88, 51);
		this.btnNewCalendar.Text = "Neuer Kalender";
		this.btnNewCalendar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnNewCalendar.ToolTipText = "Neuen Kalender im gewählten Konto anlegen";
		this.btnNewCalendar.Click += new System.EventHandler(this.btnNewCalendar_Click);
		// 
		// btnImport
		// 
		this.btnImport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnImport.Name = "btnImport";
		this.btnImport.Size = new System.Drawing.Size(66, 51);
		this.btnImport.Text = "Importieren";
		this.btnImport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnImport.ToolTipText = "iCalendar-Datei (.ics) in den gewählten Kalender importieren";
		this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
		// 
		// ddExport
		// 
		this.ddExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuExportCalendar,
			this.mnuExportItem});
		this.ddExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.ddExport.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.ddExport.Name = "ddExport";
		this.ddExport.Size = new System.Drawing.Size(75, 51);
		this.ddExport.Text = "Exportieren";
		this.ddExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.ddExport.ToolTipText = "Kalender oder Termin als iCalendar-Datei (.ics) speichern";
		this.ddExport.DropDownOpening += new System.EventHandler(this.ddExport_DropDownOpening);
		// 
		// mnuExportCalendar
		// 
		this.mnuExportCalendar.Name = "mnuExportCalendar";
		this.mnuExportCalendar.Size = new System.Drawing.Size(260, 22);
		this.mnuExportCalendar.Text = "Gewählten Kalender exportieren…";
		this.mnuExportCalendar.ToolTipText = "Alle Termine des gewählten Kalenders als .ics-Datei speichern";
		this.mnuExportCalendar.Click += new System.EventHandler(this.mnuExportCalendar_Click);
		// 
		// mnuExportItem
		// 
		this.mnuExportItem.Name = "mnuExportItem";
		this.mnuExportItem.Size = new System.Drawing.Size(260, 22);
		this.mnuExportItem.Text = "Markierten Termin exportieren…";
		this.mnuExportItem.ToolTipText = "Den markierten Termin als .ics-Datei speichern";
		this.mnuExportItem.Click += new System.EventHandler(this.mnuExportItem_Click);
		// 
		// sep5
		// 
		this.sep5.Name = "sep5";
		this.sep5.Size = new System.Drawing.Size(6, 54);
		// 
		// sep6
		// 
		this.sep6.Name = "sep6";
		this.sep6.Size = new System.Drawing.Size(6, 54);
		// 
		// btnProposals
		// 
		this.btnProposals.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnProposals.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnProposals.Name = "btnProposals";
		this.btnProposals.Size = new System.Drawing.Size(140, 51);
		this.btnProposals.Text = "Offene Terminvorschläge";
		this.btnProposals.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.btnProposals.ToolTipText = "Gesendete Terminvorschläge bestätigen oder verwerfen";
		this.btnProposals.Click += new System.EventHandler(this.btnProposals_Click);
		// 
		// ddCategorize
		// 
		this.ddCategorize.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.ddCategorize.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.ddCategorize.Name = "ddCategorize";
		this.ddCategorize.Size = new System.Drawing.Size(88, 51);
		this.ddCategorize.Text = "Kategorisieren";
		this.ddCategorize.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
		this.ddCategorize.ToolTipText = "Kategorien des markierten Termins zuordnen oder entfernen";
		this.ddCategorize.DropDownOpening += new System.EventHandler(this.ddCategorize_DropDownOpening);
		// 
		// splitMain
		// 
		this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
		this.splitMain.Location = new System.Drawing.Point(0, 58);
		this.splitMain.Name = "splitMain";
		// 
		// splitMain.Panel1
		// 
		this.splitMain.Panel1.BackColor = System.Drawing.Color.FromArgb(247, 248, 248);
		this.splitMain.Panel1.Controls.Add(this.lvCalendars);
		this.splitMain.Panel1.Controls.Add(this.cboCalendarScope);
		this.splitMain.Panel1.Controls.Add(this.lblCalendars);
		this.splitMain.Panel1.Controls.Add(this.pnlDate);
		this.splitMain.Panel1MinSize = 200;
		// 
		// splitMain.Panel2
		// 
		this.splitMain.Panel2.Controls.Add(this.calendarView);
		this.splitMain.Panel2.Controls.Add(this.lvSearch);
		this.splitMain.Panel2.Controls.Add(this.lnkServerSearch);
		this.splitMain.Panel2.Controls.Add(this.pnlHeader);
		this.splitMain.Size = new System.Drawing.Size(1000, 582);
		this.splitMain.SplitterDistance = 250;
		this.splitMain.SplitterWidth = 3;
		this.splitMain.TabIndex = 1;
		// 
		// lvCalendars
		// 
		this.lvCalendars.BackColor = System.Drawing.Color.FromArgb(247, 248, 248);
		this.lvCalendars.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.lvCalendars.CheckBoxes = true;
		this.lvCalendars.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colCalendarName});
		this.lvCalendars.ContextMenuStrip = this.cmsCalendars;
		this.lvCalendars.Dock = System.Windows.Forms.DockStyle.Fill;
		this.lvCalendars.FullRowSelect = true;
		this.lvCalendars.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
		this.lvCalendars.HideSelection = false;
		this.lvCalendars.Location = new System.Drawing.Point(0, 222);
		this.lvCalendars.MultiSelect = false;
		this.lvCalendars.Name = "lvCalendars";
		this.lvCalendars.ShowItemToolTips = true;
		this.lvCalendars.Size = new System.Drawing.Size(250, 360);
		this.lvCalendars.SmallImageList = this.imlCalendars;
		this.lvCalendars.TabIndex = 2;
		this.lvCalendars.UseCompatibleStateImageBehavior = false;
		this.lvCalendars.View = System.Windows.Forms.View.Details;
		this.lvCalendars.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvCalendars_ItemChecked);
		this.lvCalendars.SelectedIndexChanged += new System.EventHandler(this.lvCalendars_SelectedIndexChanged);
		this.lvCalendars.Resize += new System.EventHandler(this.lvCalendars_Resize);
		this.lvCalendars.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvCalendars_MouseDown);
		// 
		// colCalendarName
		// 
		this.colCalendarName.Text = "Kalender";
		this.colCalendarName.Width = 226;
		// 
		// cmsCalendars
		// 
		this.cmsCalendars.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuCalColor,
			this.mnuCalRename,
			this.mnuCalDelete,
			this.mnuCalSep,
			this.mnuCalImport,
			this.mnuCalExport});
		this.cmsCalendars.Name = "cmsCalendars";
		this.cmsCalendars.Size = new System.Drawing.Size(200, 120);
		this.cmsCalendars.ShowItemToolTips = true;
		this.cmsCalendars.Opening += new System.ComponentModel.CancelEventHandler(this.cmsCalendars_Opening);
		// 
		// mnuCalColor
		// 
		this.mnuCalColor.Name = "mnuCalColor";
		this.mnuCalColor.Size = new System.Drawing.Size(199, 22);
		this.mnuCalColor.Text = "Farbe ändern…";
		this.mnuCalColor.ToolTipText = "Farbe ändern, in der der Kalender angezeigt wird";
		this.mnuCalColor.Click += new System.EventHandler(this.mnuCalColor_Click);
		// 
		// mnuCalRename
		// 
		this.mnuCalRename.Name = "mnuCalRename";
		this.mnuCalRename.Size = new System.Drawing.Size(199, 22);
		this.mnuCalRename.Text = "Umbenennen…";
		this.mnuCalRename.ToolTipText = "Kalender umbenennen";
		this.mnuCalRename.Click += new System.EventHandler(this.mnuCalRename_Click);
		// 
		// mnuCalDelete
		// 
		this.mnuCalDelete.Name = "mnuCalDelete";
		this.mnuCalDelete.Size = new System.Drawing.Size(199, 22);
		this.mnuCalDelete.Text = "Kalender löschen";
		this.mnuCalDelete.ToolTipText = "Kalender mit allen Terminen löschen";
		this.mnuCalDelete.Click += new System.EventHandler(this.mnuCalDelete_Click);
		// 
		// mnuCalSep
		// 
		this.mnuCalSep.Name = "mnuCalSep";
		this.mnuCalSep.Size = new System.Drawing.Size(196, 6);
		// 
		// mnuCalImport
		// 
		this.mnuCalImport.Name = "mnuCalImport";
		this.mnuCalImport.Size = new System.Drawing.Size(199, 22);
		this.mnuCalImport.Text = "Importieren (.ics)…";
		this.mnuCalImport.ToolTipText = "iCalendar-Datei (.ics) in den gewählten Kalender importieren";
		this.mnuCalImport.Click += new System.EventHandler(this.btnImport_Click);
		// 
		// mnuCalExport
		// 
		this.mnuCalExport.Name = "mnuCalExport";
		this.mnuCalExport.Size = new System.Drawing.Size(199, 22);
		this.mnuCalExport.Text = "Exportieren (.ics)…";
		this.mnuCalExport.ToolTipText = "Alle Termine des gewählten Kalenders als .ics-Datei speichern";
		this.mnuCalExport.Click += new System.EventHandler(this.mnuExportCalendar_Click);
		// 
		// imlCalendars
		// 
		this.imlCalendars.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
		this.imlCalendars.ImageSize = new System.Drawing.Size(16, 16);
		this.imlCalendars.TransparentColor = System.Drawing.Color.Transparent;
		// 
		// lblCalendars
		// 
		this.lblCalendars.Dock = System.Windows.Forms.DockStyle.Top;
		this.lblCalendars.Font = new System.Drawing.Font("Segoe UI Semibold", 9.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
		this.lblCalendars.ForeColor = System.Drawing.Color.FromArgb(0, 84, 78);
		this.lblCalendars.Location = new System.Drawing.Point(0, 194);
		this.lblCalendars.Name = "lblCalendars";
		this.lblCalendars.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
		this.lblCalendars.Size = new System.Drawing.Size(250, 28);
		this.lblCalendars.TabIndex = 1;
		this.lblCalendars.Text = "Meine Kalender";
		this.lblCalendars.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// cboCalendarScope
		// 
		this.cboCalendarScope.Dock = System.Windows.Forms.DockStyle.Top;
		this.cboCalendarScope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboCalendarScope.FormattingEnabled = true;
		this.cboCalendarScope.Location = new System.Drawing.Point(0, 222);
		this.cboCalendarScope.Name = "cboCalendarScope";
		this.cboCalendarScope.Size = new System.Drawing.Size(250, 23);
		this.cboCalendarScope.TabIndex = 3;
		this.toolTip.SetToolTip(this.cboCalendarScope, "Termine nur der angehakten oder aller Kalender anzeigen");
		this.cboCalendarScope.SelectedIndexChanged += new System.EventHandler(this.cboCalendarScope_SelectedIndexChanged);
		// 
		// pnlDate
		// 
		this.pnlDate.Controls.Add(this.monthCalendar);
		this.pnlDate.Dock = System.Windows.Forms.DockStyle.Top;
		this.pnlDate.Location = new System.Drawing.Point(0, 0);
		this.pnlDate.Name = "pnlDate";
		this.pnlDate.Size = new System.Drawing.Size(250, 194);
		this.pnlDate.TabIndex = 0;
		// 
		// monthCalendar
		// 
		this.monthCalendar.FirstDayOfWeek = System.Windows.Forms.Day.Monday;
		this.monthCalendar.Location = new System.Drawing.Point(9, 9);
		this.monthCalendar.MaxSelectionCount = 42;
		this.monthCalendar.Name = "monthCalendar";
		this.monthCalendar.ShowWeekNumbers = true;
		this.monthCalendar.TabIndex = 0;
		this.toolTip.SetToolTip(this.monthCalendar, "Tag oder Zeitraum wählen, der angezeigt wird");
		this.monthCalendar.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.monthCalendar_DateSelected);
		// 
		// calendarView
		// 
		this.calendarView.BackColor = System.Drawing.Color.White;
		this.calendarView.ContextMenuStrip = this.cmsEvent;
		this.calendarView.Dock = System.Windows.Forms.DockStyle.Fill;
		this.calendarView.ForeColor = System.Drawing.Color.FromArgb(30, 36, 38);
		this.calendarView.Location = new System.Drawing.Point(0, 44);
		this.calendarView.Name = "calendarView";
		this.calendarView.Size = new System.Drawing.Size(747, 538);
		this.calendarView.TabIndex = 1;
		this.calendarView.ViewMode = WelnoTix.MailClient.IxneVio.UI.CalendarViewMode.WorkWeek;
		this.calendarView.OccurrenceActivated += new System.EventHandler<WelnoTix.MailClient.IxneVio.UI.CalendarOccurrenceEventArgs>(this.calendarView_OccurrenceActivated);
		this.calendarView.NewAppointmentRequested += new System.EventHandler<WelnoTix.MailClient.IxneVio.UI.CalendarRangeEventArgs>(this.calendarView_NewAppointmentRequested);
		this.calendarView.OccurrenceMoved += new System.EventHandler<WelnoTix.MailClient.IxneVio.UI.OccurrenceMovedEventArgs>(this.calendarView_OccurrenceMoved);
		this.calendarView.SelectionChanged += new System.EventHandler(this.calendarView_SelectionChanged);
		this.calendarView.DateChanged += new System.EventHandler(this.calendarView_DateChanged);
		// 
		// cmsEvent
		// 
		this.cmsEvent.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuOpen,
			this.mnuDelete,
			this.mnuSep1,
			this.mnuCategorize,
			this.mnuShowAs,
			this.mnuMoveTo,
			this.mnuCopyTo,
			this.mnuCopyItem,
			this.mnuSep2,
			this.mnuNewAppointmentHere,
			this.mnuNewMeetingHere});
		this.cmsEvent.Name = "cmsEvent";
		this.cmsEvent.Size = new System.Drawing.Size(220, 148);
		this.cmsEvent.ShowItemToolTips = true;
		this.cmsEvent.Opening += new System.ComponentModel.CancelEventHandler(this.cmsEvent_Opening);
		// 
		// mnuOpen
		// 
		this.mnuOpen.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Bold);
		this.mnuOpen.Name = "mnuOpen";
		this.mnuOpen.Size = new System.Drawing.Size(219, 22);
		this.mnuOpen.Text = "Öffnen";
		this.mnuOpen.ToolTipText = "Termin öffnen (Eingabe)";
		this.mnuOpen.Click += new System.EventHandler(this.btnOpen_Click);
		// 
		// mnuDelete
		// 
		this.mnuDelete.Name = "mnuDelete";
		this.mnuDelete.ShortcutKeyDisplayString = "Entf";
		this.mnuDelete.Size = new System.Drawing.Size(219, 22);
		this.mnuDelete.Text = "Löschen";
		this.mnuDelete.ToolTipText = "Termin löschen (Entf)";
		this.mnuDelete.Click += new System.EventHandler(this.btnDelete_Click);
		// 
		// mnuSep1
		// 
		this.mnuSep1.Name = "mnuSep1";
		this.mnuSep1.Size = new System.Drawing.Size(216, 6);
		// 
		// mnuCategorize
		// 
		this.mnuCategorize.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuCategorizeNone});
		this.mnuCategorize.Name = "mnuCategorize";
		this.mnuCategorize.Size = new System.Drawing.Size(219, 22);
		this.mnuCategorize.Text = "Kategorisieren";
		this.mnuCategorize.ToolTipText = "Kategorien des Termins zuordnen oder entfernen";
		// 
		// mnuCategorizeNone
		// 
		this.mnuCategorizeNone.Enabled = false;
		this.mnuCategorizeNone.Name = "mnuCategorizeNone";
		this.mnuCategorizeNone.Size = new System.Drawing.Size(180, 22);
		this.mnuCategorizeNone.Text = "(keine Kategorien)";
		// 
		// mnuShowAs
		// 
		this.mnuShowAs.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuShowAsFree,
			this.mnuShowAsTentative,
			this.mnuShowAsBusy,
			this.mnuShowAsOof,
			this.mnuShowAsElsewhere});
		this.mnuShowAs.Name = "mnuShowAs";
		this.mnuShowAs.Size = new System.Drawing.Size(219, 22);
		this.mnuShowAs.Text = "Anzeigen als";
		this.mnuShowAs.ToolTipText = "Festlegen, wie die Zeit im Kalender angezeigt wird";
		// 
		// mnuShowAsFree
		// 
		this.mnuShowAsFree.Name = "mnuShowAsFree";
		this.mnuShowAsFree.Size = new System.Drawing.Size(190, 22);
		this.mnuShowAsFree.Text = "Frei";
		this.mnuShowAsFree.ToolTipText = "Zeit als frei anzeigen";
		this.mnuShowAsFree.Click += new System.EventHandler(this.mnuShowAs_Click);
		// 
		// mnuShowAsTentative
		// 
		this.mnuShowAsTentative.Name = "mnuShowAsTentative";
		this.mnuShowAsTentative.Size = new System.Drawing.Size(190, 22);
		this.mnuShowAsTentative.Text = "Mit Vorbehalt";
		this.mnuShowAsTentative.ToolTipText = "Zeit als „mit Vorbehalt“ anzeigen";
		this.mnuShowAsTentative.Click += new System.EventHandler(this.mnuShowAs_Click);
		// 
		// mnuShowAsBusy
		// 
		this.mnuShowAsBusy.Name = "mnuShowAsBusy";
		this.mnuShowAsBusy.Size = new System.Drawing.Size(190, 22);
		this.mnuShowAsBusy.Text = "Beschäftigt";
		this.mnuShowAsBusy.ToolTipText = "Zeit als beschäftigt anzeigen";
		this.mnuShowAsBusy.Click += new System.EventHandler(this.mnuShowAs_Click);
		// 
		// mnuShowAsOof
		// 
		this.mnuShowAsOof.Name = "mnuShowAsOof";
		this.mnuShowAsOof.Size = new System.Drawing.Size(190, 22);
		this.mnuShowAsOof.Text = "Abwesend";
		this.mnuShowAsOof.ToolTipText = "Zeit als abwesend anzeigen";
		this.mnuShowAsOof.Click += new System.EventHandler(this.mnuShowAs_Click);
		// 
		// mnuShowAsElsewhere
		// 
		this.mnuShowAsElsewhere.Name = "mnuShowAsElsewhere";
		this.mnuShowAsElsewhere.Size = new System.Drawing.Size(190, 22);
		this.mnuShowAsElsewhere.Text = "An anderem Ort tätig";
		this.mnuShowAsElsewhere.ToolTipText = "Zeit als „an anderem Ort tätig“ anzeigen";
		this.mnuShowAsElsewhere.Click += new System.EventHandler(this.mnuShowAs_Click);
		// 
		// mnuMoveTo
		// 
		this.mnuMoveTo.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuMoveToNone});
		this.mnuMoveTo.Name = "mnuMoveTo";
		this.mnuMoveTo.Size = new System.Drawing.Size(219, 22);
		this.mnuMoveTo.Text = "In Kalender verschieben";
		this.mnuMoveTo.ToolTipText = "Termin in einen anderen Kalender verschieben";
		// 
		// mnuMoveToNone
		// 
		this.mnuMoveToNone.Enabled = false;
		this.mnuMoveToNone.Name = "mnuMoveToNone";
		this.mnuMoveToNone.Size = new System.Drawing.Size(180, 22);
		this.mnuMoveToNone.Text = "(keine weiteren Kalender)";
		// 
		// mnuCopyTo
		// 
		this.mnuCopyTo.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuCopyToNone});
		this.mnuCopyTo.Name = "mnuCopyTo";
		this.mnuCopyTo.Size = new System.Drawing.Size(219, 22);
		this.mnuCopyTo.Text = "In Kalender kopieren";
		this.mnuCopyTo.ToolTipText = "Kopie des Termins in einem anderen Kalender anlegen";
		// 
		// mnuCopyToNone
		// 
		this.mnuCopyToNone.Enabled = false;
		this.mnuCopyToNone.Name = "mnuCopyToNone";
		this.mnuCopyToNone.Size = new System.Drawing.Size(180, 22);
		this.mnuCopyToNone.Text = "(keine weiteren Kalender)";
		// 
		// mnuCopyItem
		// 
		this.mnuCopyItem.Name = "mnuCopyItem";
		this.mnuCopyItem.ShortcutKeyDisplayString = "Strg+C";
		this.mnuCopyItem.Size = new System.Drawing.Size(219, 22);
		this.mnuCopyItem.Text = "&Kopieren";
		this.mnuCopyItem.ToolTipText = "Markierte Termine in die Zwischenablage kopieren (Strg+C)";
		this.mnuCopyItem.Click += new System.EventHandler(this.mnuCopyItem_Click);
		// 
		// mnuSep2
		// 
		this.mnuSep2.Name = "mnuSep2";
		this.mnuSep2.Size = new System.Drawing.Size(216, 6);
		// 
		// mnuNewAppointmentHere
		// 
		this.mnuNewAppointmentHere.Name = "mnuNewAppointmentHere";
		this.mnuNewAppointmentHere.Size = new System.Drawing.Size(219, 22);
		this.mnuNewAppointmentHere.Text = "Neuer Termin";
		this.mnuNewAppointmentHere.ToolTipText = "Neuen Termin zur gewählten Zeit anlegen";
		this.mnuNewAppointmentHere.Click += new System.EventHandler(this.btnNewAppointment_Click);
		// 
		// mnuNewMeetingHere
		// 
		this.mnuNewMeetingHere.Name = "mnuNewMeetingHere";
		this.mnuNewMeetingHere.Size = new System.Drawing.Size(219, 22);
		this.mnuNewMeetingHere.Text = "Neue Besprechung";
		this.mnuNewMeetingHere.ToolTipText = "Neue Besprechung zur gewählten Zeit anlegen";
		this.mnuNewMeetingHere.Click += new System.EventHandler(this.btnNewMeeting_Click);
		// 
		// lvSearch
		// 
		this.lvSearch.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.lvSearch.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colSubject,
			this.colStart,
			this.colLocation,
			this.colCalendar});
		this.lvSearch.ContextMenuStrip = this.cmsEvent;
		this.lvSearch.Dock = System.Windows.Forms.DockStyle.Fill;
		this.lvSearch.FullRowSelect = true;
		this.lvSearch.HideSelection = false;
		this.lvSearch.Location = new System.Drawing.Point(0, 44);
		this.lvSearch.MultiSelect = true;
		this.lvSearch.Name = "lvSearch";
		this.lvSearch.Size = new System.Drawing.Size(747, 538);
		this.lvSearch.TabIndex = 2;
		this.lvSearch.UseCompatibleStateImageBehavior = false;
		this.lvSearch.View = System.Windows.Forms.View.Details;
		this.lvSearch.Visible = false;
		this.lvSearch.DoubleClick += new System.EventHandler(this.lvSearch_DoubleClick);
		this.toolTip.SetToolTip(this.lvSearch, "Gefundene Termine – Doppelklick öffnet den Termin");
		// 
		// lnkServerSearch
		// 
		this.lnkServerSearch.BackColor = System.Drawing.Color.White;
		this.lnkServerSearch.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.lnkServerSearch.Location = new System.Drawing.Point(0, 552);
		this.lnkServerSearch.Name = "lnkServerSearch";
		this.lnkServerSearch.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
		this.lnkServerSearch.Size = new System.Drawing.Size(747, 30);
		this.lnkServerSearch.TabIndex = 3;
		this.lnkServerSearch.TabStop = true;
		this.lnkServerSearch.Text = "Auf dem Server suchen";
		this.lnkServerSearch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		this.lnkServerSearch.Visible = false;
		this.lnkServerSearch.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkServerSearch_LinkClicked);
		this.toolTip.SetToolTip(this.lnkServerSearch, "Termine zusätzlich auf dem Server suchen");
		// 
		// colSubject
		// 
		this.colSubject.Text = "Betreff";
		this.colSubject.Width = 280;
		// 
		// colStart
		// 
		this.colStart.Text = "Beginn";
		this.colStart.Width = 180;
		// 
		// colLocation
		// 
		this.colLocation.Text = "Ort";
		this.colLocation.Width = 150;
		// 
		// colCalendar
		// 
		this.colCalendar.Text = "Kalender";
		this.colCalendar.Width = 130;
		// 
		// pnlHeader
		// 
		this.pnlHeader.BackColor = System.Drawing.Color.White;
		this.pnlHeader.Controls.Add(this.lblRange);
		this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
		this.pnlHeader.Location = new System.Drawing.Point(0, 0);
		this.pnlHeader.Name = "pnlHeader";
		this.pnlHeader.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
		this.pnlHeader.Size = new System.Drawing.Size(747, 44);
		this.pnlHeader.TabIndex = 0;
		// 
		// lblRange
		// 
		this.lblRange.AutoEllipsis = true;
		this.lblRange.Dock = System.Windows.Forms.DockStyle.Fill;
		this.lblRange.Font = new System.Drawing.Font("Segoe UI Semilight", 14.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
		this.lblRange.ForeColor = System.Drawing.Color.FromArgb(30, 36, 38);
		this.lblRange.Location = new System.Drawing.Point(12, 0);
		this.lblRange.Name = "lblRange";
		this.lblRange.Size = new System.Drawing.Size(723, 44);
		this.lblRange.TabIndex = 0;
		this.lblRange.Text = "Zeitraum";
		this.lblRange.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// colorDialog
		// 
		this.colorDialog.AnyColor = true;
		this.colorDialog.FullOpen = true;
		// 
		// openIcsDialog
		// 
		this.openIcsDialog.DefaultExt = "ics";
		this.openIcsDialog.Filter = "iCalendar-Dateien (*.ics)|*.ics|Alle Dateien (*.*)|*.*";
		this.openIcsDialog.Title = "iCalendar-Datei importieren";
		// 
		// saveIcsDialog
		// 
		this.saveIcsDialog.DefaultExt = "ics";
		this.saveIcsDialog.Filter = "iCalendar-Dateien (*.ics)|*.ics";
		this.saveIcsDialog.Title = "Als iCalendar-Datei exportieren";
		// 
		// reloadTimer
		// 
		this.reloadTimer.Interval = 300;
		this.reloadTimer.Tick += new System.EventHandler(this.reloadTimer_Tick);
		// 
		// timerPeriodicRefresh
		// 
		this.timerPeriodicRefresh.Interval = 60000;
		this.timerPeriodicRefresh.Tick += new System.EventHandler(this.timerPeriodicRefresh_Tick);
		// 
		// CalendarModuleView
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.White;
		this.Controls.Add(this.splitMain);
		this.Controls.Add(this.tsCommands);
		this.Name = "CalendarModuleView";
		this.Size = new System.Drawing.Size(1000, 640);
		this.tsCommands.ResumeLayout(false);
		this.tsCommands.PerformLayout();
		this.splitMain.Panel1.ResumeLayout(false);
		this.splitMain.Panel2.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
		this.splitMain.ResumeLayout(false);
		this.cmsCalendars.ResumeLayout(false);
		this.pnlDate.ResumeLayout(false);
		this.cmsEvent.ResumeLayout(false);
		this.pnlHeader.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	private System.Windows.Forms.ToolStrip tsCommands;
	private System.Windows.Forms.ToolStripButton btnNewAppointment;
	private System.Windows.Forms.ToolStripButton btnNewMeeting;
	private System.Windows.Forms.ToolStripSeparator sep1;
	private System.Windows.Forms.ToolStripButton btnToday;
	private System.Windows.Forms.ToolStripButton btnBack;
	private System.Windows.Forms.ToolStripButton btnForward;
	private System.Windows.Forms.ToolStripSeparator sep2;
	private System.Windows.Forms.ToolStripButton btnDay;
	private System.Windows.Forms.ToolStripButton btnWorkWeek;
	private System.Windows.Forms.ToolStripButton btnWeek;
	private System.Windows.Forms.ToolStripButton btnMonth;
	private System.Windows.Forms.ToolStripSeparator sep3;
	private System.Windows.Forms.ToolStripButton btnOpen;
	private System.Windows.Forms.ToolStripButton btnDelete;
	private System.Windows.Forms.ToolStripSeparator sep4;
	private System.Windows.Forms.ToolStripButton btnNewCalendar;
	private System.Windows.Forms.ToolStripButton btnImport;
	private System.Windows.Forms.ToolStripDropDownButton ddExport;
	private System.Windows.Forms.ToolStripMenuItem mnuExportCalendar;
	private System.Windows.Forms.ToolStripMenuItem mnuExportItem;
	private System.Windows.Forms.ToolStripSeparator sep5;
	private System.Windows.Forms.ToolStripSeparator sep6;
	private System.Windows.Forms.ToolStripButton btnProposals;
	private System.Windows.Forms.ToolStripDropDownButton ddCategorize;
	private System.Windows.Forms.SplitContainer splitMain;
	private System.Windows.Forms.Panel pnlDate;
	private System.Windows.Forms.MonthCalendar monthCalendar;
	private System.Windows.Forms.Label lblCalendars;
	private System.Windows.Forms.ComboBox cboCalendarScope;
	private System.Windows.Forms.ListView lvCalendars;
	private System.Windows.Forms.ColumnHeader colCalendarName;
	private System.Windows.Forms.ImageList imlCalendars;
	private System.Windows.Forms.ContextMenuStrip cmsCalendars;
	private System.Windows.Forms.ToolStripMenuItem mnuCalColor;
	private System.Windows.Forms.ToolStripMenuItem mnuCalRename;
	private System.Windows.Forms.ToolStripMenuItem mnuCalDelete;
	private System.Windows.Forms.ToolStripSeparator mnuCalSep;
	private System.Windows.Forms.ToolStripMenuItem mnuCalImport;
	private System.Windows.Forms.ToolStripMenuItem mnuCalExport;
	private System.Windows.Forms.Panel pnlHeader;
	private System.Windows.Forms.Label lblRange;
	private CalendarView calendarView;
	private System.Windows.Forms.ListView lvSearch;
	private System.Windows.Forms.LinkLabel lnkServerSearch;
	private System.Windows.Forms.ColumnHeader colSubject;
	private System.Windows.Forms.ColumnHeader colStart;
	private System.Windows.Forms.ColumnHeader colLocation;
	private System.Windows.Forms.ColumnHeader colCalendar;
	private System.Windows.Forms.ContextMenuStrip cmsEvent;
	private System.Windows.Forms.ToolStripMenuItem mnuOpen;
	private System.Windows.Forms.ToolStripMenuItem mnuDelete;
	private System.Windows.Forms.ToolStripSeparator mnuSep1;
	private System.Windows.Forms.ToolStripMenuItem mnuCategorize;
	private System.Windows.Forms.ToolStripMenuItem mnuCategorizeNone;
	private System.Windows.Forms.ToolStripMenuItem mnuShowAs;
	private System.Windows.Forms.ToolStripMenuItem mnuShowAsFree;
	private System.Windows.Forms.ToolStripMenuItem mnuShowAsTentative;
	private System.Windows.Forms.ToolStripMenuItem mnuShowAsBusy;
	private System.Windows.Forms.ToolStripMenuItem mnuShowAsOof;
	private System.Windows.Forms.ToolStripMenuItem mnuShowAsElsewhere;
	private System.Windows.Forms.ToolStripMenuItem mnuMoveTo;
	private System.Windows.Forms.ToolStripMenuItem mnuMoveToNone;
	private System.Windows.Forms.ToolStripMenuItem mnuCopyTo;
	private System.Windows.Forms.ToolStripMenuItem mnuCopyToNone;
	private System.Windows.Forms.ToolStripSeparator mnuSep2;
	private System.Windows.Forms.ToolStripMenuItem mnuNewAppointmentHere;
	private System.Windows.Forms.ToolStripMenuItem mnuNewMeetingHere;
	private System.Windows.Forms.ToolStripMenuItem mnuCopyItem;
	private System.Windows.Forms.ColorDialog colorDialog;
	private System.Windows.Forms.OpenFileDialog openIcsDialog;
	private System.Windows.Forms.SaveFileDialog saveIcsDialog;
	private System.Windows.Forms.Timer reloadTimer;
	private System.Windows.Forms.Timer timerPeriodicRefresh;
	private System.Windows.Forms.ToolTip toolTip;
	#endregion
}
}
