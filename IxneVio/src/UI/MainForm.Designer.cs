#nullable disable

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class MainForm
{
    /// <summary>
    ///     Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.MenuStrip menuStrip;
    private System.Windows.Forms.ToolStripMenuItem mnuFile;
    private System.Windows.Forms.ToolStripMenuItem mnuNewWindow;
    private System.Windows.Forms.ToolStripMenuItem mnuNewMail;
    private System.Windows.Forms.ToolStripMenuItem mnuNewItem;
    private System.Windows.Forms.ToolStripMenuItem mnuNewAppointment;
    private System.Windows.Forms.ToolStripMenuItem mnuNewContact;
    private System.Windows.Forms.ToolStripMenuItem mnuNewTask;
    private System.Windows.Forms.ToolStripMenuItem mnuNewNote;
    private System.Windows.Forms.ToolStripSeparator sepFile1;
    private System.Windows.Forms.ToolStripMenuItem mnuOpenProfile;
    private System.Windows.Forms.ToolStripMenuItem mnuSwitchProfile;
    private System.Windows.Forms.ToolStripMenuItem mnuImportOutlook;
    private System.Windows.Forms.ToolStripMenuItem mnuImportPst;
    private System.Windows.Forms.ToolStripMenuItem mnuExportSettings;
    private System.Windows.Forms.ToolStripMenuItem mnuImportSettings;
    private System.Windows.Forms.ToolStripMenuItem mnuDefaultApp;
    private System.Windows.Forms.ToolStripSeparator sepFile2;
    private System.Windows.Forms.ToolStripMenuItem mnuAccounts;
    private System.Windows.Forms.ToolStripMenuItem mnuAutoReply;
    private System.Windows.Forms.ToolStripMenuItem mnuRules;
    private System.Windows.Forms.ToolStripMenuItem mnuExternalCommands;
    private System.Windows.Forms.ToolStripMenuItem mnuCategories;
    private System.Windows.Forms.ToolStripMenuItem mnuSignatures;
    private System.Windows.Forms.ToolStripMenuItem mnuSalutations;
    private System.Windows.Forms.ToolStripMenuItem mnuResetSalutationData;
    private System.Windows.Forms.ToolStripMenuItem mnuDemo;
    private System.Windows.Forms.ToolStripMenuItem mnuLicense;
    private System.Windows.Forms.ToolStripMenuItem mnuSuggestion;
    private System.Windows.Forms.ToolStripMenuItem mnuMySuggestions;
    private System.Windows.Forms.ToolStripMenuItem mnuVotes;
    private System.Windows.Forms.ToolStripMenuItem mnuSupport;
    private System.Windows.Forms.ToolStripMenuItem mnuMySupport;
    private System.Windows.Forms.ToolStripMenuItem mnuCheckUpdates;
    private System.Windows.Forms.ToolStripMenuItem mnuTemplates;
    private System.Windows.Forms.ToolStripMenuItem mnuBooking;
    private System.Windows.Forms.ToolStripMenuItem mnuBookingRequests;
    private System.Windows.Forms.ToolStripMenuItem mnuOptions;
    private System.Windows.Forms.ToolStripMenuItem mnuLanguage;
    private System.Windows.Forms.ToolStripSeparator sepFile3;
    private System.Windows.Forms.ToolStripMenuItem mnuCompact;
    private System.Windows.Forms.ToolStripSeparator sepFile4;
    private System.Windows.Forms.ToolStripMenuItem mnuExit;
    private System.Windows.Forms.ToolStripMenuItem mnuView;
    private System.Windows.Forms.ToolStripMenuItem mnuViewMail;
    private System.Windows.Forms.ToolStripMenuItem mnuViewCalendar;
    private System.Windows.Forms.ToolStripMenuItem mnuViewContacts;
    private System.Windows.Forms.ToolStripMenuItem mnuViewTasks;
    private System.Windows.Forms.ToolStripMenuItem mnuViewNotes;
    private System.Windows.Forms.ToolStripSeparator sepView1;
    private System.Windows.Forms.ToolStripMenuItem mnuReadingPane;
    private System.Windows.Forms.ToolStripMenuItem mnuReadingRight;
    private System.Windows.Forms.ToolStripMenuItem mnuReadingBottom;
    private System.Windows.Forms.ToolStripMenuItem mnuReadingOff;
    private System.Windows.Forms.ToolStripMenuItem mnuListView;
    private System.Windows.Forms.ToolStripMenuItem mnuSendReceive;
    private System.Windows.Forms.ToolStripMenuItem mnuSyncAll;
    private System.Windows.Forms.ToolStripMenuItem mnuSyncStatus;
    private System.Windows.Forms.ToolStripMenuItem mnuHelp;
    private System.Windows.Forms.ToolStripMenuItem mnuHandbook;
    private System.Windows.Forms.ToolStripMenuItem mnuFirstSteps;
    private System.Windows.Forms.ToolStripMenuItem mnuLogFolder;
    private System.Windows.Forms.ToolStripMenuItem mnuDataFolder;
    private System.Windows.Forms.ToolStripSeparator sepHelp1;
    private System.Windows.Forms.ToolStripMenuItem mnuAbout;
    private System.Windows.Forms.Panel panelTop;
    private System.Windows.Forms.Label lblProfile;
    private System.Windows.Forms.ComboBox txtSearch;
    private System.Windows.Forms.Button btnClearSearch;
    private System.Windows.Forms.ComboBox cboSearchScope;
    private System.Windows.Forms.Button btnSearchFields;
    private System.Windows.Forms.Label lblTitle;
    private NavigationBar navBar;
    private System.Windows.Forms.Panel panelContent;

    // Module
    private MailModuleView mailModule;
    private CalendarModuleView calendarModule;
    private ContactsModuleView contactsModule;
    private TasksModuleView tasksModule;
    private NotesModuleView notesModule;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.ToolStripStatusLabel lblItems;
    private System.Windows.Forms.ToolStripStatusLabel lblSpring;
    private System.Windows.Forms.ToolStripStatusLabel lblLogin;
    private System.Windows.Forms.ToolStripStatusLabel lblUpdate;
    private System.Windows.Forms.ToolStripStatusLabel lblSync;
    private System.Windows.Forms.ToolStripStatusLabel lblSyncOwner;
    private System.Windows.Forms.ToolTip toolTip;

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null) components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new System.Windows.Forms.ToolTip(components);
        this.menuStrip = new System.Windows.Forms.MenuStrip();
        this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewWindow = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewMail = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewItem = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewAppointment = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewContact = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewTask = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuNewNote = new System.Windows.Forms.ToolStripMenuItem();
        this.sepFile1 = new System.Windows.Forms.ToolStripSeparator();
        this.mnuOpenProfile = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSwitchProfile = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuImportOutlook = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuImportPst = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuExportSettings = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuImportSettings = new System.Windows.Forms.ToolStripMenuItem();
        this.sepFile2 = new System.Windows.Forms.ToolStripSeparator();
        this.mnuAccounts = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuAutoReply = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuRules = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuExternalCommands = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuCategories = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSignatures = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSalutations = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuResetSalutationData = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuTemplates = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuBooking = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuBookingRequests = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuOptions = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuLanguage = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuDefaultApp = new System.Windows.Forms.ToolStripMenuItem();
        this.sepFile3 = new System.Windows.Forms.ToolStripSeparator();
        this.mnuCompact = new System.Windows.Forms.ToolStripMenuItem();
        this.sepFile4 = new System.Windows.Forms.ToolStripSeparator();
        this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuView = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuViewMail = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuViewCalendar = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuViewContacts = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuViewTasks = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuViewNotes = new System.Windows.Forms.ToolStripMenuItem();
        this.sepView1 = new System.Windows.Forms.ToolStripSeparator();
        this.mnuReadingPane = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuReadingRight = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuReadingBottom = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuReadingOff = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuListView = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSendReceive = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSyncAll = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSyncStatus = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuHandbook = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuFirstSteps = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuLogFolder = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuDataFolder = new System.Windows.Forms.ToolStripMenuItem();
        this.sepHelp1 = new System.Windows.Forms.ToolStripSeparator();
        this.mnuDemo = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuLicense = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSuggestion = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuMySuggestions = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuVotes = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuSupport = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuMySupport = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuCheckUpdates = new System.Windows.Forms.ToolStripMenuItem();
        this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
        this.panelTop = new System.Windows.Forms.Panel();
        this.lblProfile = new System.Windows.Forms.Label();
        this.cboSearchScope = new System.Windows.Forms.ComboBox();
        this.btnSearchFields = new System.Windows.Forms.Button();
        this.txtSearch = new System.Windows.Forms.ComboBox();
        this.btnClearSearch = new System.Windows.Forms.Button();
        this.lblTitle = new System.Windows.Forms.Label();
        this.navBar = new WelnoTix.MailClient.IxneVio.UI.NavigationBar();
        this.panelContent = new System.Windows.Forms.Panel();
        this.mailModule = new WelnoTix.MailClient.IxneVio.UI.MailModuleView();
        this.calendarModule = new WelnoTix.MailClient.IxneVio.UI.CalendarModuleView();
        this.contactsModule = new WelnoTix.MailClient.IxneVio.UI.ContactsModuleView();
        this.tasksModule = new WelnoTix.MailClient.IxneVio.UI.TasksModuleView();
        this.notesModule = new WelnoTix.MailClient.IxneVio.UI.NotesModuleView();
        this.statusStrip = new System.Windows.Forms.StatusStrip();
        this.lblItems = new System.Windows.Forms.ToolStripStatusLabel();
        this.lblSpring = new System.Windows.Forms.ToolStripStatusLabel();
        this.lblLogin = new System.Windows.Forms.ToolStripStatusLabel();
        this.lblUpdate = new System.Windows.Forms.ToolStripStatusLabel();
        this.lblSync = new System.Windows.Forms.ToolStripStatusLabel();
        this.lblSyncOwner = new System.Windows.Forms.ToolStripStatusLabel();
        this.menuStrip.SuspendLayout();
        this.panelTop.SuspendLayout();
        this.panelContent.SuspendLayout();
        this.statusStrip.SuspendLayout();
        this.SuspendLayout();
        // 
        // menuStrip
        // 
        this.menuStrip.BackColor = System.Drawing.Color.White;
        this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuFile, this.mnuView, this.mnuSendReceive, this.mnuHelp });
        this.menuStrip.Location = new System.Drawing.Point(0, 0);
        this.menuStrip.Name = "menuStrip";
        this.menuStrip.Size = new System.Drawing.Size(1280, 24);
        this.menuStrip.TabIndex = 0;
        // 
        // mnuFile
        // 
        this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuNewWindow, this.mnuNewMail, this.mnuNewItem, this.sepFile1, this.mnuOpenProfile, this.mnuSwitchProfile, this.mnuImportOutlook, this.mnuImportPst, this.mnuExportSettings, this.mnuImportSettings, this.sepFile2, this.mnuAccounts, this.mnuAutoReply, this.mnuRules, this.mnuExternalCommands, this.mnuCategories, this.mnuSignatures, this.mnuSalutations, this.mnuResetSalutationData, this.mnuTemplates, this.mnuBooking, this.mnuBookingRequests, this.mnuOptions, this.mnuLanguage, this.mnuDefaultApp, this.sepFile3, this.mnuCompact, this.sepFile4, this.mnuExit });
        this.mnuFile.Name = "mnuFile";
        this.mnuFile.Size = new System.Drawing.Size(46, 20);
        this.mnuFile.Text = "&Datei";
        this.mnuFile.DropDownOpening += new System.EventHandler(this.mnuFile_DropDownOpening);
        // 
        // mnuNewWindow
        // 
        this.mnuNewWindow.Name = "mnuNewWindow";
        this.mnuNewWindow.ShortcutKeyDisplayString = "Strg+Umschalt+F";
        this.mnuNewWindow.Size = new System.Drawing.Size(346, 22);
        this.mnuNewWindow.Text = "Neues &Fenster";
        this.mnuNewWindow.ToolTipText = "Weiteres Hauptfenster öffnen (Strg+Umschalt+F)";
        this.mnuNewWindow.Click += new System.EventHandler(this.mnuNewWindow_Click);
        // 
        // mnuNewMail
        // 
        this.mnuNewMail.Name = "mnuNewMail";
        this.mnuNewMail.ShortcutKeyDisplayString = "Strg+Umschalt+M";
        this.mnuNewMail.Size = new System.Drawing.Size(346, 22);
        this.mnuNewMail.Text = "Neue &E-Mail";
        this.mnuNewMail.ToolTipText = "Neue E-Mail verfassen (Strg+Umschalt+M)";
        this.mnuNewMail.Click += new System.EventHandler(this.mnuNewMail_Click);
        // 
        // mnuNewItem
        // 
        this.mnuNewItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuNewAppointment, this.mnuNewContact, this.mnuNewTask, this.mnuNewNote });
        this.mnuNewItem.Name = "mnuNewItem";
        this.mnuNewItem.Size = new System.Drawing.Size(346, 22);
        this.mnuNewItem.Text = "&Neues Element";
        this.mnuNewItem.ToolTipText = "Termin, Kontakt, Aufgabe oder Notiz neu anlegen";
        // 
        // mnuNewAppointment
        // 
        this.mnuNewAppointment.Name = "mnuNewAppointment";
        this.mnuNewAppointment.ShortcutKeyDisplayString = "Strg+Umschalt+A";
        this.mnuNewAppointment.Size = new System.Drawing.Size(220, 22);
        this.mnuNewAppointment.Text = "&Termin";
        this.mnuNewAppointment.ToolTipText = "Neuen Termin anlegen (Strg+Umschalt+A)";
        this.mnuNewAppointment.Click += new System.EventHandler(this.mnuNewAppointment_Click);
        // 
        // mnuNewContact
        // 
        this.mnuNewContact.Name = "mnuNewContact";
        this.mnuNewContact.ShortcutKeyDisplayString = "Strg+Umschalt+C";
        this.mnuNewContact.Size = new System.Drawing.Size(220, 22);
        this.mnuNewContact.Text = "&Kontakt";
        this.mnuNewContact.ToolTipText = "Neuen Kontakt anlegen (Strg+Umschalt+C)";
        this.mnuNewContact.Click += new System.EventHandler(this.mnuNewContact_Click);
        // 
        // mnuNewTask
        // 
        this.mnuNewTask.Name = "mnuNewTask";
        this.mnuNewTask.ShortcutKeyDisplayString = "Strg+Umschalt+K";
        this.mnuNewTask.Size = new System.Drawing.Size(220, 22);
        this.mnuNewTask.Text = "&Aufgabe";
        this.mnuNewTask.ToolTipText = "Neue Aufgabe anlegen (Strg+Umschalt+K)";
        this.mnuNewTask.Click += new System.EventHandler(this.mnuNewTask_Click);
        // 
        // mnuNewNote
        // 
        this.mnuNewNote.Name = "mnuNewNote";
        this.mnuNewNote.ShortcutKeyDisplayString = "Strg+Umschalt+N";
        this.mnuNewNote.Size = new System.Drawing.Size(220, 22);
        this.mnuNewNote.Text = "&Notiz";
        this.mnuNewNote.ToolTipText = "Neue Notiz anlegen (Strg+Umschalt+N)";
        this.mnuNewNote.Click += new System.EventHandler(this.mnuNewNote_Click);
        // 
        // sepFile1
        // 
        this.sepFile1.Name = "sepFile1";
        this.sepFile1.Size = new System.Drawing.Size(343, 6);
        // 
        // mnuOpenProfile
        // 
        this.mnuOpenProfile.Name = "mnuOpenProfile";
        this.mnuOpenProfile.Size = new System.Drawing.Size(346, 22);
        this.mnuOpenProfile.Text = "Anderes &Profil zusätzlich öffnen…";
        this.mnuOpenProfile.ToolTipText = "Weiteres Profil in einem eigenen Fenster öffnen";
        this.mnuOpenProfile.Click += new System.EventHandler(this.mnuOpenProfile_Click);
        // 
        // mnuSwitchProfile
        // 
        this.mnuSwitchProfile.Name = "mnuSwitchProfile";
        this.mnuSwitchProfile.Size = new System.Drawing.Size(346, 22);
        this.mnuSwitchProfile.Text = "Profile verwalten / &wechseln…";
        this.mnuSwitchProfile.ToolTipText = "Profile anlegen, bearbeiten oder zu einem anderen wechseln";
        this.mnuSwitchProfile.Click += new System.EventHandler(this.mnuSwitchProfile_Click);
        // 
        // mnuImportOutlook
        // 
        this.mnuImportOutlook.Name = "mnuImportOutlook";
        this.mnuImportOutlook.Size = new System.Drawing.Size(346, 22);
        this.mnuImportOutlook.Text = "I&mportieren (Outlook, Thunderbird, eM Client)…";
        this.mnuImportOutlook.ToolTipText = "Konten, Signaturen, Regeln und mehr aus einem anderen Mailprogramm übernehmen";
        this.mnuImportOutlook.Click += new System.EventHandler(this.mnuImportOutlook_Click);
        // 
        // mnuImportPst
        // 
        this.mnuImportPst.Name = "mnuImportPst";
        this.mnuImportPst.Size = new System.Drawing.Size(346, 22);
        this.mnuImportPst.Text = "E-Mails aus Outlook-&Datendatei (.pst) importieren…";
        this.mnuImportPst.ToolTipText = "E-Mails samt Ordnern aus einer .pst-Datei übernehmen";
        this.mnuImportPst.Click += new System.EventHandler(this.mnuImportPst_Click);
        // 
        // mnuExportSettings
        // 
        this.mnuExportSettings.Name = "mnuExportSettings";
        this.mnuExportSettings.Size = new System.Drawing.Size(346, 22);
        this.mnuExportSettings.Text = "Einstellungen e&xportieren…";
        this.mnuExportSettings.ToolTipText = "Konten, Signaturen und Optionen in eine verschlüsselte Datei schreiben";
        this.mnuExportSettings.Click += new System.EventHandler(this.mnuExportSettings_Click);
        // 
        // mnuImportSettings
        // 
        this.mnuImportSettings.Name = "mnuImportSettings";
        this.mnuImportSettings.Size = new System.Drawing.Size(346, 22);
        this.mnuImportSettings.Text = "Einstellungen imp&ortieren…";
        this.mnuImportSettings.ToolTipText = "Einstellungen aus einer exportierten Datei übernehmen";
        this.mnuImportSettings.Click += new System.EventHandler(this.mnuImportSettings_Click);
        // 
        // sepFile2
        // 
        this.sepFile2.Name = "sepFile2";
        this.sepFile2.Size = new System.Drawing.Size(343, 6);
        // 
        // mnuAccounts
        // 
        this.mnuAccounts.Name = "mnuAccounts";
        this.mnuAccounts.Size = new System.Drawing.Size(346, 22);
        this.mnuAccounts.Text = "&Kontoeinstellungen…";
        this.mnuAccounts.ToolTipText = "E-Mail-Konten anlegen und bearbeiten";
        this.mnuAccounts.Click += new System.EventHandler(this.mnuAccounts_Click);
        // 
        // mnuAutoReply
        // 
        this.mnuAutoReply.Name = "mnuAutoReply";
        this.mnuAutoReply.Size = new System.Drawing.Size(346, 22);
        this.mnuAutoReply.Text = "&Automatische Antworten…";
        this.mnuAutoReply.ToolTipText = "Abwesenheitsnotiz ein- oder ausschalten";
        this.mnuAutoReply.Click += new System.EventHandler(this.mnuAutoReply_Click);
        // 
        // mnuRules
        // 
        this.mnuRules.Name = "mnuRules";
        this.mnuRules.Size = new System.Drawing.Size(346, 22);
        this.mnuRules.Text = "&Regeln…";
        this.mnuRules.ToolTipText = "Regeln für eingehende Nachrichten verwalten";
        this.mnuRules.Click += new System.EventHandler(this.mnuRules_Click);
        // 
        // mnuExternalCommands
        // 
        this.mnuExternalCommands.Name = "mnuExternalCommands";
        this.mnuExternalCommands.Size = new System.Drawing.Size(346, 22);
        this.mnuExternalCommands.Text = "Externe Befe&hle…";
        this.mnuExternalCommands.ToolTipText = "Programme und Webseiten festlegen, die mit Mail-Daten aufgerufen werden";
        this.mnuExternalCommands.Click += new System.EventHandler(this.mnuExternalCommands_Click);
        // 
        // mnuCategories
        // 
        this.mnuCategories.Name = "mnuCategories";
        this.mnuCategories.Size = new System.Drawing.Size(346, 22);
        this.mnuCategories.Text = "Kate&gorien…";
        this.mnuCategories.ToolTipText = "Kategorien und ihre Farben verwalten";
        this.mnuCategories.Click += new System.EventHandler(this.mnuCategories_Click);
        // 
        // mnuSignatures
        // 
        this.mnuSignatures.Name = "mnuSignatures";
        this.mnuSignatures.Size = new System.Drawing.Size(346, 22);
        this.mnuSignatures.Text = "&Signaturen…";
        this.mnuSignatures.ToolTipText = "Signaturen anlegen und je Konto festlegen";
        this.mnuSignatures.Click += new System.EventHandler(this.mnuSignatures_Click);
        // 
        // mnuSalutations
        // 
        this.mnuSalutations.Name = "mnuSalutations";
        this.mnuSalutations.Size = new System.Drawing.Size(346, 22);
        this.mnuSalutations.Text = "An&reden: Vornamen und Titel…";
        this.mnuSalutations.ToolTipText = "Vornamen, Titel und Vorlagen für die Standardanrede bearbeiten";
        this.mnuSalutations.Click += new System.EventHandler(this.mnuSalutations_Click);
        // 
        // mnuResetSalutationData
        // 
        this.mnuResetSalutationData.Name = "mnuResetSalutationData";
        this.mnuResetSalutationData.Size = new System.Drawing.Size(346, 22);
        this.mnuResetSalutationData.Text = "Anrede- und Signaturdaten löschen (Testmodus)…";
        this.mnuResetSalutationData.ToolTipText = "Gespeicherte Anreden und Signaturdaten zum Testen löschen";
        this.mnuResetSalutationData.Visible = false;
        this.mnuResetSalutationData.Click += new System.EventHandler(this.mnuResetSalutationData_Click);
        // 
        // mnuTemplates
        // 
        this.mnuTemplates.Name = "mnuTemplates";
        this.mnuTemplates.Size = new System.Drawing.Size(346, 22);
        this.mnuTemplates.Text = "&Vorlagen…";
        this.mnuTemplates.ToolTipText = "Vorlagen und Layouts für Nachrichten verwalten";
        this.mnuTemplates.Click += new System.EventHandler(this.mnuTemplates_Click);
        // 
        // mnuBooking
        // 
        this.mnuBooking.Name = "mnuBooking";
        this.mnuBooking.Size = new System.Drawing.Size(346, 22);
        this.mnuBooking.Text = "&Terminvereinbarung…";
        this.mnuBooking.ToolTipText = "Buchungsseite einrichten, über die andere Termine bei Ihnen buchen";
        this.mnuBooking.Click += new System.EventHandler(this.mnuBooking_Click);
        // 
        // mnuBookingRequests
        // 
        this.mnuBookingRequests.Name = "mnuBookingRequests";
        this.mnuBookingRequests.Size = new System.Drawing.Size(346, 22);
        this.mnuBookingRequests.Text = "Term&inanfragen…";
        this.mnuBookingRequests.ToolTipText = "Eingegangene Terminanfragen anzeigen und beantworten";
        this.mnuBookingRequests.Click += new System.EventHandler(this.mnuBookingRequests_Click);
        // 
        // mnuOptions
        // 
        this.mnuOptions.Name = "mnuOptions";
        this.mnuOptions.Size = new System.Drawing.Size(346, 22);
        this.mnuOptions.Text = "&Optionen…";
        this.mnuOptions.ToolTipText = "Einstellungen des Programms öffnen (Strg+,)";
        this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
        // 
        // mnuLanguage
        // 
        this.mnuLanguage.Name = "mnuLanguage";
        this.mnuLanguage.Size = new System.Drawing.Size(346, 22);
        this.mnuLanguage.Text = "Sprache / &Language";
        this.mnuLanguage.ToolTipText = "Sprache der Benutzeroberfläche wählen";
        this.mnuLanguage.DropDownOpening += new System.EventHandler(this.mnuLanguage_DropDownOpening);
        // 
        // mnuDefaultApp
        // 
        this.mnuDefaultApp.Name = "mnuDefaultApp";
        this.mnuDefaultApp.Size = new System.Drawing.Size(346, 22);
        this.mnuDefaultApp.Text = "Als Standard-E-Mail-Programm &festlegen…";
        this.mnuDefaultApp.ToolTipText = "IxneVio als Standard-Mailprogramm von Windows festlegen";
        this.mnuDefaultApp.Click += new System.EventHandler(this.mnuDefaultApp_Click);
        // 
        // sepFile3
        // 
        this.sepFile3.Name = "sepFile3";
        this.sepFile3.Size = new System.Drawing.Size(343, 6);
        // 
        // mnuCompact
        // 
        this.mnuCompact.Name = "mnuCompact";
        this.mnuCompact.Size = new System.Drawing.Size(346, 22);
        this.mnuCompact.Text = "Datendatei &komprimieren";
        this.mnuCompact.ToolTipText = "Datendatei verkleinern, indem ungenutzter Platz freigegeben wird";
        this.mnuCompact.Click += new System.EventHandler(this.mnuCompact_Click);
        // 
        // sepFile4
        // 
        this.sepFile4.Name = "sepFile4";
        this.sepFile4.Size = new System.Drawing.Size(343, 6);
        // 
        // mnuExit
        // 
        this.mnuExit.Name = "mnuExit";
        this.mnuExit.Size = new System.Drawing.Size(346, 22);
        this.mnuExit.Text = "&Beenden";
        this.mnuExit.ToolTipText = "Programm beenden";
        this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
        // 
        // mnuView
        // 
        this.mnuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuViewMail, this.mnuViewCalendar, this.mnuViewContacts, this.mnuViewTasks, this.mnuViewNotes, this.sepView1, this.mnuReadingPane, this.mnuListView });
        this.mnuView.Name = "mnuView";
        this.mnuView.Size = new System.Drawing.Size(59, 20);
        this.mnuView.Text = "&Ansicht";
        // 
        // mnuViewMail
        // 
        this.mnuViewMail.Name = "mnuViewMail";
        this.mnuViewMail.ShortcutKeyDisplayString = "Strg+1";
        this.mnuViewMail.Size = new System.Drawing.Size(168, 22);
        this.mnuViewMail.Text = "&E-Mail";
        this.mnuViewMail.ToolTipText = "Zu E-Mail wechseln (Strg+1)";
        this.mnuViewMail.Click += new System.EventHandler(this.mnuViewMail_Click);
        // 
        // mnuViewCalendar
        // 
        this.mnuViewCalendar.Name = "mnuViewCalendar";
        this.mnuViewCalendar.ShortcutKeyDisplayString = "Strg+2";
        this.mnuViewCalendar.Size = new System.Drawing.Size(168, 22);
        this.mnuViewCalendar.Text = "&Kalender";
        this.mnuViewCalendar.ToolTipText = "Zum Kalender wechseln (Strg+2)";
        this.mnuViewCalendar.Click += new System.EventHandler(this.mnuViewCalendar_Click);
        // 
        // mnuViewContacts
        // 
        this.mnuViewContacts.Name = "mnuViewContacts";
        this.mnuViewContacts.ShortcutKeyDisplayString = "Strg+3";
        this.mnuViewContacts.Size = new System.Drawing.Size(168, 22);
        this.mnuViewContacts.Text = "K&ontakte";
        this.mnuViewContacts.ToolTipText = "Zu den Kontakten wechseln (Strg+3)";
        this.mnuViewContacts.Click += new System.EventHandler(this.mnuViewContacts_Click);
        // 
        // mnuViewTasks
        // 
        this.mnuViewTasks.Name = "mnuViewTasks";
        this.mnuViewTasks.ShortcutKeyDisplayString = "Strg+4";
        this.mnuViewTasks.Size = new System.Drawing.Size(168, 22);
        this.mnuViewTasks.Text = "&Aufgaben";
        this.mnuViewTasks.ToolTipText = "Zu den Aufgaben wechseln (Strg+4)";
        this.mnuViewTasks.Click += new System.EventHandler(this.mnuViewTasks_Click);
        // 
        // mnuViewNotes
        // 
        this.mnuViewNotes.Name = "mnuViewNotes";
        this.mnuViewNotes.ShortcutKeyDisplayString = "Strg+5";
        this.mnuViewNotes.Size = new System.Drawing.Size(168, 22);
        this.mnuViewNotes.Text = "&Notizen";
        this.mnuViewNotes.ToolTipText = "Zu den Notizen wechseln (Strg+5)";
        this.mnuViewNotes.Click += new System.EventHandler(this.mnuViewNotes_Click);
        // 
        // sepView1
        // 
        this.sepView1.Name = "sepView1";
        this.sepView1.Size = new System.Drawing.Size(165, 6);
        // 
        // mnuReadingPane
        // 
        this.mnuReadingPane.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuReadingRight, this.mnuReadingBottom, this.mnuReadingOff });
        this.mnuReadingPane.Name = "mnuReadingPane";
        this.mnuReadingPane.Size = new System.Drawing.Size(168, 22);
        this.mnuReadingPane.Text = "&Lesebereich";
        this.mnuReadingPane.ToolTipText = "Position des Lesebereichs festlegen";
        // 
        // mnuReadingRight
        // 
        this.mnuReadingRight.Name = "mnuReadingRight";
        this.mnuReadingRight.Size = new System.Drawing.Size(109, 22);
        this.mnuReadingRight.Text = "&Rechts";
        this.mnuReadingRight.ToolTipText = "Lesebereich rechts neben der Liste anzeigen";
        this.mnuReadingRight.Click += new System.EventHandler(this.mnuReadingRight_Click);
        // 
        // mnuReadingBottom
        // 
        this.mnuReadingBottom.Name = "mnuReadingBottom";
        this.mnuReadingBottom.Size = new System.Drawing.Size(109, 22);
        this.mnuReadingBottom.Text = "&Unten";
        this.mnuReadingBottom.ToolTipText = "Lesebereich unter der Liste anzeigen";
        this.mnuReadingBottom.Click += new System.EventHandler(this.mnuReadingBottom_Click);
        // 
        // mnuReadingOff
        // 
        this.mnuReadingOff.Name = "mnuReadingOff";
        this.mnuReadingOff.Size = new System.Drawing.Size(109, 22);
        this.mnuReadingOff.Text = "&Aus";
        this.mnuReadingOff.ToolTipText = "Lesebereich ausblenden";
        this.mnuReadingOff.Click += new System.EventHandler(this.mnuReadingOff_Click);
        // 
        // mnuListView
        // 
        this.mnuListView.Name = "mnuListView";
        this.mnuListView.Size = new System.Drawing.Size(168, 22);
        this.mnuListView.Text = "Ansicht a&npassen …";
        this.mnuListView.ToolTipText = "Spalten, Sortierung und Gruppierung der Liste festlegen";
        this.mnuListView.Click += new System.EventHandler(this.mnuListView_Click);
        // 
        // mnuSendReceive
        // 
        this.mnuSendReceive.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuSyncAll, this.mnuSyncStatus });
        this.mnuSendReceive.Name = "mnuSendReceive";
        this.mnuSendReceive.Size = new System.Drawing.Size(124, 20);
        this.mnuSendReceive.Text = "&Senden/Empfangen";
        // 
        // mnuSyncAll
        // 
        this.mnuSyncAll.Name = "mnuSyncAll";
        this.mnuSyncAll.ShortcutKeyDisplayString = "F9";
        this.mnuSyncAll.Size = new System.Drawing.Size(260, 22);
        this.mnuSyncAll.Text = "&Alle Ordner senden/empfangen";
        this.mnuSyncAll.ToolTipText = "Alle Konten jetzt senden und empfangen (F9)";
        this.mnuSyncAll.Click += new System.EventHandler(this.mnuSyncAll_Click);
        // 
        // mnuSyncStatus
        // 
        this.mnuSyncStatus.Name = "mnuSyncStatus";
        this.mnuSyncStatus.Size = new System.Drawing.Size(260, 22);
        this.mnuSyncStatus.Text = "Synchronisierungs&status…";
        this.mnuSyncStatus.ToolTipText = "Stand der Synchronisierung je Konto anzeigen";
        this.mnuSyncStatus.Click += new System.EventHandler(this.mnuSyncStatus_Click);
        // 
        // mnuHelp
        // 
        this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuHandbook, this.mnuFirstSteps, this.mnuLogFolder, this.mnuDataFolder, this.sepHelp1, this.mnuDemo, this.mnuLicense, this.mnuSuggestion, this.mnuMySuggestions, this.mnuVotes, this.mnuSupport, this.mnuMySupport, this.mnuCheckUpdates, this.mnuAbout });
        this.mnuHelp.Name = "mnuHelp";
        this.mnuHelp.Size = new System.Drawing.Size(44, 20);
        this.mnuHelp.Text = "&Hilfe";
        // 
        // mnuHandbook
        // 
        this.mnuHandbook.Name = "mnuHandbook";
        this.mnuHandbook.ShortcutKeyDisplayString = "F1";
        this.mnuHandbook.Size = new System.Drawing.Size(261, 22);
        this.mnuHandbook.Text = "&Handbuch";
        this.mnuHandbook.ToolTipText = "Handbuch öffnen (F1)";
        this.mnuHandbook.Click += new System.EventHandler(this.mnuHandbook_Click);
        // 
        // mnuFirstSteps
        // 
        this.mnuFirstSteps.Name = "mnuFirstSteps";
        this.mnuFirstSteps.Size = new System.Drawing.Size(261, 22);
        this.mnuFirstSteps.Text = "&Erste Schritte (First Steps)";
        this.mnuFirstSteps.ToolTipText = "Kurzanleitung für den Einstieg öffnen";
        this.mnuFirstSteps.Click += new System.EventHandler(this.mnuFirstSteps_Click);
        // 
        // mnuLogFolder
        // 
        this.mnuLogFolder.Name = "mnuLogFolder";
        this.mnuLogFolder.Size = new System.Drawing.Size(261, 22);
        this.mnuLogFolder.Text = "&Protokollordner öffnen";
        this.mnuLogFolder.ToolTipText = "Ordner mit den Protokolldateien öffnen";
        this.mnuLogFolder.Click += new System.EventHandler(this.mnuLogFolder_Click);
        // 
        // mnuDataFolder
        // 
        this.mnuDataFolder.Name = "mnuDataFolder";
        this.mnuDataFolder.Size = new System.Drawing.Size(261, 22);
        this.mnuDataFolder.Text = "&Datenordner öffnen";
        this.mnuDataFolder.ToolTipText = "Ordner mit den Programmdaten öffnen";
        this.mnuDataFolder.Click += new System.EventHandler(this.mnuDataFolder_Click);
        // 
        // sepHelp1
        // 
        this.sepHelp1.Name = "sepHelp1";
        this.sepHelp1.Size = new System.Drawing.Size(258, 6);
        // 
        // mnuDemo
        // 
        this.mnuDemo.Name = "mnuDemo";
        this.mnuDemo.Size = new System.Drawing.Size(261, 22);
        this.mnuDemo.Text = "D&emo starten…";
        this.mnuDemo.ToolTipText = "Geführte Vorführung des Programms starten";
        this.mnuDemo.Visible = false;
        this.mnuDemo.Click += new System.EventHandler(this.mnuDemo_Click);
        // 
        // mnuLicense
        // 
        this.mnuLicense.Name = "mnuLicense";
        this.mnuLicense.Size = new System.Drawing.Size(261, 22);
        this.mnuLicense.Text = "&Lizenz…";
        this.mnuLicense.ToolTipText = "Lizenz anzeigen oder Lizenzschlüssel eingeben";
        this.mnuLicense.Click += new System.EventHandler(this.mnuLicense_Click);
        // 
        // mnuSuggestion
        // 
        this.mnuSuggestion.Name = "mnuSuggestion";
        this.mnuSuggestion.Size = new System.Drawing.Size(261, 22);
        this.mnuSuggestion.Text = "&Vorschlag senden / Fehler melden…";
        this.mnuSuggestion.ToolTipText = "Verbesserungsvorschlag oder Fehlermeldung an WelnoTix.at senden";
        this.mnuSuggestion.Click += new System.EventHandler(this.mnuSuggestion_Click);
        // 
        // mnuMySuggestions
        // 
        this.mnuMySuggestions.Name = "mnuMySuggestions";
        this.mnuMySuggestions.Size = new System.Drawing.Size(261, 22);
        this.mnuMySuggestions.Text = "&Meine Vorschläge…";
        this.mnuMySuggestions.ToolTipText = "Ihre bisherigen Vorschläge und die Antworten darauf anzeigen";
        this.mnuMySuggestions.Click += new System.EventHandler(this.mnuMySuggestions_Click);
        // 
        // mnuVotes
        // 
        this.mnuVotes.Name = "mnuVotes";
        this.mnuVotes.Size = new System.Drawing.Size(261, 22);
        this.mnuVotes.Text = "&Abstimmungen…";
        this.mnuVotes.ToolTipText = "Über Vorschläge anderer Benutzer abstimmen";
        this.mnuVotes.Visible = false;
        this.mnuVotes.Click += new System.EventHandler(this.mnuVotes_Click);
        // 
        // mnuSupport
        // 
        this.mnuSupport.Name = "mnuSupport";
        this.mnuSupport.Size = new System.Drawing.Size(261, 22);
        this.mnuSupport.Text = "&Supportanfrage stellen…";
        this.mnuSupport.ToolTipText = "Supportanfrage an WelnoTix.at senden";
        this.mnuSupport.Click += new System.EventHandler(this.mnuSupport_Click);
        // 
        // mnuMySupport
        // 
        this.mnuMySupport.Name = "mnuMySupport";
        this.mnuMySupport.Size = new System.Drawing.Size(261, 22);
        this.mnuMySupport.Text = "Meine Supportan&fragen…";
        this.mnuMySupport.ToolTipText = "Ihre Supportanfragen und die Antworten darauf anzeigen";
        this.mnuMySupport.Click += new System.EventHandler(this.mnuMySupport_Click);
        // 
        // mnuCheckUpdates
        // 
        this.mnuCheckUpdates.Name = "mnuCheckUpdates";
        this.mnuCheckUpdates.Size = new System.Drawing.Size(261, 22);
        this.mnuCheckUpdates.Text = "Nach &Updates suchen…";
        this.mnuCheckUpdates.ToolTipText = "Am Lizenzserver nach einer neuen Version suchen";
        this.mnuCheckUpdates.Click += new System.EventHandler(this.mnuCheckUpdates_Click);
        // 
        // mnuAbout
        // 
        this.mnuAbout.Name = "mnuAbout";
        this.mnuAbout.Size = new System.Drawing.Size(261, 22);
        this.mnuAbout.Text = "&Info über IxneVio…";
        this.mnuAbout.ToolTipText = "Version, Lizenz und Hersteller anzeigen";
        this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
        // 
        // panelTop
        // 
        this.panelTop.BackColor = System.Drawing.Color.FromArgb(18, 52, 56);
        this.panelTop.Controls.Add(this.lblProfile);
        this.panelTop.Controls.Add(this.cboSearchScope);
        this.panelTop.Controls.Add(this.btnSearchFields);
        this.panelTop.Controls.Add(this.txtSearch);
        this.panelTop.Controls.Add(this.btnClearSearch);
        this.panelTop.Controls.Add(this.lblTitle);
        this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.panelTop.Location = new System.Drawing.Point(0, 24);
        this.panelTop.Name = "panelTop";
        this.panelTop.Size = new System.Drawing.Size(1280, 42);
        this.panelTop.TabIndex = 1;
        // 
        // lblProfile
        // 
        this.lblProfile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.lblProfile.ForeColor = System.Drawing.Color.FromArgb(220, 236, 234);
        this.lblProfile.Location = new System.Drawing.Point(980, 12);
        this.lblProfile.Name = "lblProfile";
        this.lblProfile.Size = new System.Drawing.Size(288, 18);
        this.lblProfile.TabIndex = 2;
        this.lblProfile.Text = "Profil";
        this.lblProfile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // cboSearchScope
        // 
        this.cboSearchScope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboSearchScope.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.cboSearchScope.FormattingEnabled = true;
        this.cboSearchScope.Items.AddRange(new object[] { "Aktueller Ordner", "Dieser Ordner und Unterordner", "Aktuelles Postfach", "Alle Postfächer" });
        this.cboSearchScope.Location = new System.Drawing.Point(300, 9);
        this.cboSearchScope.Name = "cboSearchScope";
        this.cboSearchScope.Size = new System.Drawing.Size(152, 23);
        this.cboSearchScope.TabIndex = 3;
        this.cboSearchScope.SelectedIndexChanged += new System.EventHandler(this.cboSearchScope_SelectedIndexChanged);
        this.toolTip.SetToolTip(this.cboSearchScope, "Bereich, in dem gesucht wird");
        // 
        // btnSearchFields
        // 
        this.btnSearchFields.AccessibleName = "Suchfelder";
        this.btnSearchFields.BackColor = System.Drawing.Color.White;
        this.btnSearchFields.Cursor = System.Windows.Forms.Cursors.Hand;
        this.btnSearchFields.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(218, 224, 224);
        this.btnSearchFields.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.btnSearchFields.ForeColor = System.Drawing.Color.FromArgb(32, 40, 42);
        this.btnSearchFields.Location = new System.Drawing.Point(458, 9);
        this.btnSearchFields.Name = "btnSearchFields";
        this.btnSearchFields.Size = new System.Drawing.Size(136, 23);
        this.btnSearchFields.TabIndex = 5;
        this.btnSearchFields.Text = "Alles";
        this.btnSearchFields.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.btnSearchFields.UseVisualStyleBackColor = false;
        this.btnSearchFields.Visible = false;
        this.btnSearchFields.Click += new System.EventHandler(this.btnSearchFields_Click);
        this.toolTip.SetToolTip(this.btnSearchFields, "Felder wählen, in denen gesucht wird");
        // 
        // txtSearch
        // 
        this.txtSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.txtSearch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
        this.txtSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.txtSearch.FormattingEnabled = true;
        this.txtSearch.Location = new System.Drawing.Point(600, 9);
        this.txtSearch.MaxDropDownItems = 20;
        this.txtSearch.Name = "txtSearch";
        this.txtSearch.Size = new System.Drawing.Size(332, 23);
        this.txtSearch.TabIndex = 1;
        this.txtSearch.SelectionChangeCommitted += new System.EventHandler(this.txtSearch_SelectionChangeCommitted);
        this.txtSearch.Leave += new System.EventHandler(this.txtSearch_Leave);
        this.txtSearch.TextChanged += new System.EventHandler(this.txtSearch_TextChanged);
        this.txtSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSearch_KeyDown);
        this.toolTip.SetToolTip(this.txtSearch, "Im aktuellen Bereich suchen (Strg+E)");
        // 
        // btnClearSearch
        // 
        this.btnClearSearch.AccessibleName = "Suche löschen";
        this.btnClearSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.btnClearSearch.BackColor = System.Drawing.Color.White;
        this.btnClearSearch.Cursor = System.Windows.Forms.Cursors.Hand;
        this.btnClearSearch.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(218, 224, 224);
        this.btnClearSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.btnClearSearch.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
        this.btnClearSearch.Location = new System.Drawing.Point(934, 9);
        this.btnClearSearch.Name = "btnClearSearch";
        this.btnClearSearch.Size = new System.Drawing.Size(26, 23);
        this.btnClearSearch.TabIndex = 4;
        this.btnClearSearch.TabStop = false;
        this.btnClearSearch.Text = "✕";
        this.btnClearSearch.UseVisualStyleBackColor = false;
        this.btnClearSearch.Visible = false;
        this.btnClearSearch.Click += new System.EventHandler(this.btnClearSearch_Click);
        this.toolTip.SetToolTip(this.btnClearSearch, "Suche löschen und wieder alles anzeigen");
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Segoe UI Semibold", 11.25F);
        this.lblTitle.ForeColor = System.Drawing.Color.White;
        this.lblTitle.Location = new System.Drawing.Point(14, 10);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(103, 20);
        this.lblTitle.TabIndex = 0;
        this.lblTitle.Text = "IxneVio";
        // 
        // navBar
        // 
        this.navBar.BackColor = System.Drawing.Color.FromArgb(18, 52, 56);
        this.navBar.Dock = System.Windows.Forms.DockStyle.Left;
        this.navBar.ForeColor = System.Drawing.Color.FromArgb(220, 236, 234);
        this.navBar.Location = new System.Drawing.Point(0, 66);
        this.navBar.Name = "navBar";
        this.navBar.Size = new System.Drawing.Size(68, 660);
        this.navBar.TabIndex = 2;
        this.navBar.ModuleSelected += new System.EventHandler<WelnoTix.MailClient.IxneVio.Model.AppModule>(this.navBar_ModuleSelected);
        this.navBar.SettingsClicked += new System.EventHandler(this.navBar_SettingsClicked);
        // 
        // panelContent
        // 
        this.panelContent.BackColor = System.Drawing.Color.White;
        this.panelContent.Controls.Add(this.mailModule);
        this.panelContent.Controls.Add(this.calendarModule);
        this.panelContent.Controls.Add(this.contactsModule);
        this.panelContent.Controls.Add(this.tasksModule);
        this.panelContent.Controls.Add(this.notesModule);
        this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panelContent.Location = new System.Drawing.Point(68, 66);
        this.panelContent.Name = "panelContent";
        this.panelContent.Size = new System.Drawing.Size(1212, 660);
        this.panelContent.TabIndex = 3;
        // 
        // mailModule
        // 
        this.mailModule.BackColor = System.Drawing.Color.White;
        this.mailModule.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mailModule.Location = new System.Drawing.Point(0, 0);
        this.mailModule.Name = "mailModule";
        this.mailModule.Size = new System.Drawing.Size(1212, 660);
        this.mailModule.TabIndex = 0;
        // 
        // calendarModule
        // 
        this.calendarModule.BackColor = System.Drawing.Color.White;
        this.calendarModule.Dock = System.Windows.Forms.DockStyle.Fill;
        this.calendarModule.Location = new System.Drawing.Point(0, 0);
        this.calendarModule.Name = "calendarModule";
        this.calendarModule.Size = new System.Drawing.Size(1212, 660);
        this.calendarModule.TabIndex = 1;
        this.calendarModule.Visible = false;
        // 
        // contactsModule
        // 
        this.contactsModule.BackColor = System.Drawing.Color.White;
        this.contactsModule.Dock = System.Windows.Forms.DockStyle.Fill;
        this.contactsModule.Location = new System.Drawing.Point(0, 0);
        this.contactsModule.Name = "contactsModule";
        this.contactsModule.Size = new System.Drawing.Size(1212, 660);
        this.contactsModule.TabIndex = 2;
        this.contactsModule.Visible = false;
        // 
        // tasksModule
        // 
        this.tasksModule.BackColor = System.Drawing.Color.White;
        this.tasksModule.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tasksModule.Location = new System.Drawing.Point(0, 0);
        this.tasksModule.Name = "tasksModule";
        this.tasksModule.Size = new System.Drawing.Size(1212, 660);
        this.tasksModule.TabIndex = 3;
        this.tasksModule.Visible = false;
        // 
        // notesModule
        // 
        this.notesModule.BackColor = System.Drawing.Color.White;
        this.notesModule.Dock = System.Windows.Forms.DockStyle.Fill;
        this.notesModule.Location = new System.Drawing.Point(0, 0);
        this.notesModule.Name = "notesModule";
        this.notesModule.Size = new System.Drawing.Size(1212, 660);
        this.notesModule.TabIndex = 4;
        this.notesModule.Visible = false;
        // 
        // statusStrip
        // 
        this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lblItems, this.lblSpring, this.lblLogin, this.lblUpdate, this.lblSync, this.lblSyncOwner });
        this.statusStrip.Location = new System.Drawing.Point(0, 726);
        this.statusStrip.Name = "statusStrip";
        this.statusStrip.Size = new System.Drawing.Size(1280, 22);
        this.statusStrip.TabIndex = 4;
        // 
        // lblItems
        // 
        this.lblItems.Name = "lblItems";
        this.lblItems.Size = new System.Drawing.Size(13, 17);
        this.lblItems.Text = "–";
        // 
        // lblSpring
        // 
        this.lblSpring.Name = "lblSpring";
        this.lblSpring.Size = new System.Drawing.Size(1186, 17);
        this.lblSpring.Spring = true;
        // 
        // lblLogin
        // 
        this.lblLogin.ForeColor = System.Drawing.Color.FromArgb(200, 52, 40);
        this.lblLogin.IsLink = true;
        this.lblLogin.Name = "lblLogin";
        this.lblLogin.Size = new System.Drawing.Size(134, 17);
        this.lblLogin.Text = "Anmeldung erforderlich";
        this.lblLogin.ToolTipText = "Klicken, um sich bei den betroffenen Konten anzumelden";
        this.lblLogin.Visible = false;
        this.lblLogin.Click += new System.EventHandler(this.lblLogin_Click);
        // 
        // lblUpdate
        // 
        this.lblUpdate.IsLink = true;
        this.lblUpdate.Name = "lblUpdate";
        this.lblUpdate.Size = new System.Drawing.Size(99, 17);
        this.lblUpdate.Text = "Update verfügbar";
        this.lblUpdate.Visible = false;
        this.lblUpdate.Click += new System.EventHandler(this.lblUpdate_Click);
        // 
        // lblSync
        // 
        this.lblSync.Name = "lblSync";
        this.lblSync.Size = new System.Drawing.Size(62, 17);
        this.lblSync.Text = "Verbinde…";
        this.lblSync.Click += new System.EventHandler(this.mnuSyncStatus_Click);
        // 
        // lblSyncOwner
        // 
        this.lblSyncOwner.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
        this.lblSyncOwner.Name = "lblSyncOwner";
        this.lblSyncOwner.Size = new System.Drawing.Size(4, 17);
        // 
        // MainForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.White;
        this.ClientSize = new System.Drawing.Size(1280, 748);
        this.Controls.Add(this.panelContent);
        this.Controls.Add(this.navBar);
        this.Controls.Add(this.panelTop);
        this.Controls.Add(this.statusStrip);
        this.Controls.Add(this.menuStrip);
        this.KeyPreview = true;
        this.MainMenuStrip = this.menuStrip;
        this.MinimumSize = new System.Drawing.Size(900, 560);
        this.Name = "MainForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = "IxneVio";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
        this.Shown += new System.EventHandler(this.MainForm_Shown);
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.panelTop.ResumeLayout(false);
        this.panelTop.PerformLayout();
        this.panelContent.ResumeLayout(false);
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
