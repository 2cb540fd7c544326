using WelnoTix.XmlDbFramework;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Diagnostics;
using Timer = System.Windows.Forms.Timer;

namespace WelnoTix.Windows.Forms.Extensions
{
    /// <summary>
    /// Statische Hilfsklasse zur Integration von Windows-Forms-Anwendungen in das .NET-Dependency-Injection-System.
    /// Stellt Methoden zur automatischen Registrierung aller Formulare im DI-Container sowie zur zentralisierten
    /// Verwaltung des Anwendungslebenszyklus (Start und Schließlogik) bereit.
    /// </summary>
    public static class WinFormExtender
    {
        // Globale Referenz auf den Service-Provider der Anwendung.
        // Wird benötigt, um Formulare zur Laufzeit über den DI-Container aufzulösen, ohne direkte Abhängigkeiten
        // zwischen den Controllern und den einzelnen Formular-Implementierungen herzustellen.
        private static IServiceProvider? _serviceProvider;

        // Steuert, ob ein Control Vergrößerungen durchführen darf
        private static bool _keepSizeIfBigger = true;

        // Formulare, an die die Kontexthilfe angebunden ist, und registrierte Formularklassen
        private static readonly HashSet<Form> helpForms = [];
        private static readonly Dictionary<string, Type> registeredFormTypes = new(StringComparer.OrdinalIgnoreCase);

        public static bool KeepSizeIfBigger
        {
            get => _keepSizeIfBigger;
            set => _keepSizeIfBigger = value;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private const int WM_SETREDRAW = 0x0B;

        public static void SuspendDrawing(this Control control)
        {
            // WM_SETREDRAW with 0 stops all painting of the window until it is turned back on with
            // 1. Without a handle there is nothing to send.
            if (control != null && !control.IsDisposed && control.IsHandleCreated)
            {
                try { SendMessage(control.Handle, WM_SETREDRAW, 0, 0); }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }
        }

        public static void ResumeDrawing(this Control control, bool refresh = true)
        {
            if (control != null && !control.IsDisposed && control.IsHandleCreated)
            {
                try
                {
                    // Turning redraw back on does not repaint by itself; Invalidate(true) includes
                    // the child windows.
                    SendMessage(control.Handle, WM_SETREDRAW, 1, 0);
                    if (refresh)
                    {
                        control.Invalidate(true);
                    }
                }
                catch
                {
                    // Ignorieren, wenn Control bereits disposed ist
                }
            }
        }

        #region Helpdialog   

        /// <summary>
        /// Sprache von Kontexthilfe und ?-Standardmenü.
        /// </summary>
        public static string HelpLanguage
        {
            get => HelpStore.Language;
            // Empty or blank values fall back to "de"; other values are trimmed and lowercased, so
            // "DE " and "de" count as the same language.
            set => HelpStore.Language = string.IsNullOrWhiteSpace(value) ? "de" : value.Trim().ToLowerInvariant();
        }

        private static string? _helpSettingsFile;
        private static bool _helpInitialized;
        private static IServiceProvider? _helpServiceProvider;
        private static HelpStore? _helpStore;
        private static ContextHelpOptions? _helpOptions;

        /// <summary>
        /// Optionale Einstellungsdatei der Kontexthilfe. Muss vor dem ersten Öffnen eines Fensters gesetzt werden.
        /// </summary>
        public static string? HelpSettingsFile
        {
            get => _helpSettingsFile;
            set
            {
                // After the first initialization the settings file can only be set again to the
                // same resolved path; a different path would not match the HelpStore already
                // loaded.
                if (_helpInitialized &&
                    !string.Equals(HelpStore.ResolveSettingsFile(value), HelpStore.ResolveSettingsFile(_helpSettingsFile), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Die Kontexthilfe wurde bereits mit " +
                        HelpStore.ResolveSettingsFile(_helpSettingsFile) + " geöffnet. Die Einstellungsdatei muss vor dem ersten Fenster angegeben werden.");
                }
                _helpSettingsFile = value;
            }
        }

        /// <summary>
        /// Gibt an, ob die Kontexthilfe verfügbar ist; lädt und prüft die Einträge beim ersten Zugriff.
        /// </summary>
        public static bool ContextHelpEnabled
        {
            get
            {
                InitializeContextHelp();
                return _helpStore != null;
            }
        }

        /// <summary>
        /// Registriert <see cref="frmHelp"/> vor Auswertung der Formularassemblies im DI-Container.
        /// </summary>
        private static void AddContextHelp(this IServiceCollection services, string? settingsFile)
        {
            if (settingsFile != null)
                HelpSettingsFile = settingsFile;
            // Repeated calls from AddAllForms or RegisterFormType register frmHelp only once.
            if (services.Any(s => s.ServiceType == typeof(frmHelp)))
                return;
            // The HelpStore is resolved only when requested; if the help is off, resolving frmHelp
            // fails with an exception.
            services.AddSingleton(_ => _helpStore ??
                throw new InvalidOperationException("Die Kontexthilfe ist ausgeschaltet."));
            RegisterFormTypeCore(services, typeof(frmHelp), false);
        }

        // Lädt die Hilfe einmalig und zeigt dabei den Fortschritt an.
        private static void InitializeContextHelp()
        {
            // The flag is set before loading, so a failed or empty load is not retried. Afterwards
            // the help stays off with _helpStore null.
            if (_helpInitialized) return;
            _helpInitialized = true;
            frmStatus? status = null;
            var lastUpdate = Stopwatch.StartNew();
            try
            {
                // The status window only appears on the first progress report. Further updates are
                // limited to one every 100 ms, except the final state with done equal to total.
                Action<int, int> progress = (done, total) =>
                {
                    if (status == null)
                    {
                        status = new frmStatus();
                        status.Text = HelpTexts.T("Hilfe updaten");
                        status.Show();
                        status.Refresh();
                    }
                    else if (done < total && lastUpdate.ElapsedMilliseconds < 100)
                    {
                        return;
                    }
                    status.SetStatus($"Datensatz {done} / {total}");
                    lastUpdate.Restart();
                };
                // Options from EnableContextHelp(options) take priority over the settings file.
                _helpStore = _helpOptions != null
                    ? HelpStore.FromOptions(_helpOptions, progress)
                    : HelpStore.FromAppSettings(_helpSettingsFile, progress);
            }
            finally
            {
                status?.Dispose();
            }
        }

        /// <summary>
        /// Schaltet die Kontexthilfe über DI und eigene Formulare aller geöffneten oder später geöffneten Forms ein.
        /// </summary>
        public static bool EnableContextHelp(ContextHelpOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            // Other options after initialization would be ignored, so this fails early; passing
            // the same instance again is allowed.
            if (_helpInitialized && !ReferenceEquals(_helpOptions, options))
                throw new InvalidOperationException("Die Kontexthilfe wurde bereits geöffnet. Die Optionen müssen vor dem ersten Fenster angegeben werden.");
            _helpOptions = options;
            return EnableContextHelp();
        }

        public static bool EnableContextHelp(string? settingsFile = null)
        {
            ToolTipOverview.Install();
            if (settingsFile != null)
                HelpSettingsFile = settingsFile;
            InitializeContextHelp();
            if (_helpStore == null)
                return false;
            // Its own container for frmHelp, so that the help also works in applications that do
            // not register the forms through AddAllForms.
            if (_helpServiceProvider == null)
            {
                var services = new ServiceCollection();
                services.AddSingleton(_helpStore);
                services.AddTransient<frmHelp>();
                _helpServiceProvider = services.BuildServiceProvider();
            }
            // Idle subscription happens only once; each idle pass then attaches the help to newly
            // opened forms as well.
            if (!_attachOpenForms)
            {
                _attachOpenForms = true;
                Application.Idle += Application_Idle;
                AttachOpenForms();
            }
            return true;
        }

        private static bool _attachOpenForms;
        private static void Application_Idle(object? sender, EventArgs e) => AttachOpenForms();

        private static void AttachOpenForms()
        {
            foreach (var openForm in Application.OpenForms.Cast<Form>())
            {
                // The help's own windows and status windows get no context help, so the help
                // cannot open itself recursively.
                if (openForm is frmHelp or frmHelpInfo or frmStatus or frmHighlight || openForm.IsDisposed)
                    continue;
                AttachContextHelp(openForm);
            }
        }

        /// <summary>
        /// Öffnet die Themenübersicht.
        /// </summary>
        public static void ShowHelpIndex()
        {
            if (!ContextHelpEnabled) return;
            ShowIndependent<frmHelp>(FormWindowState.Normal, false,
                help => help.ShowIndex());
        }

        /// <summary>
        /// Informiert Module über offene Forms, bevor eine eigene Hilfeanzeige geöffnet wird.
        /// </summary>
        public static event EventHandler<HelpTopicOpeningEventArgs>? HelpTopicOpening;

        internal static bool OpenHelpTopic(string areaName, string controlName)
        {
            var eventArgs = new HelpTopicOpeningEventArgs(areaName, controlName);
            // Subscribers can set Handled to open the topic themselves; the search for a form is
            // then skipped.
            HelpTopicOpening?.Invoke(null, eventArgs);
            if (eventArgs.Handled) return true;

            var openForms = GetHelpForms();

            // First an open form with a matching help name; otherwise an open form that contains a
            // matching UserControl.
            var openForm = openForms.FirstOrDefault(f => string.Equals(
                GetHelpName(f), areaName, StringComparison.OrdinalIgnoreCase))
                ?? openForms.FirstOrDefault(f => FindHelpArea(f, areaName) != null);
            if (openForm != null)
            {
                ActivateForm(openForm, FormWindowState.Normal);
                return true;
            }
            // The lookup uses the class name without case; if it is not found, a form is searched
            // whose fields have the area type.
            if (!registeredFormTypes.TryGetValue(areaName, out var formType))
                formType = FindRegisteredFormWithArea(areaName);
            if (formType == null) return false;
            // If there is an MDI container, the topic opens as a maximized MDI child; otherwise as
            // its own window.
            if (Application.OpenForms.Cast<Form>().Any(f => f.IsMdiContainer))
                ShowMdiChild(formType, FormWindowState.Maximized);
            else
                ShowIndependent(formType, FormWindowState.Normal);
            return true;
        }

        // Sucht eine registrierte Formularklasse, die ein Feld vom Typ des gesuchten Bereichs besitzt.
        private static Type? FindRegisteredFormWithArea(string areaName)
        {
            // Sorting by name makes the result deterministic when several forms contain the same
            // area.
            foreach (var registration in registeredFormTypes
                .OrderBy(r => r.Key, StringComparer.OrdinalIgnoreCase))
            {
                // The loop walks up the base classes to Form, so fields inherited from base forms
                // also count.
                for (var type = registration.Value; type != null && type != typeof(Form); type = type.BaseType!)
                {
                    var hasArea = type.GetFields(
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic)
                        .Any(f => typeof(Control).IsAssignableFrom(f.FieldType) &&
                            string.Equals(f.FieldType.Name, areaName, StringComparison.OrdinalIgnoreCase));
                    if (hasArea) return registration.Value;
                }
            }
            return null;
        }

        private static void AttachContextHelp(Form form)
        {
            // Add returns false for forms already attached; this stops menu entries and handlers
            // from being added twice.
            if (!helpForms.Add(form)) return;
            form.Disposed += HelpForm_Disposed;
            form.HelpRequested += Form_HelpRequested;
            AddHelpMenuItem(form);
        }

        /// <summary>
        /// Removes the form from the static set so that disposed forms are not kept alive.
        /// </summary>
        private static void HelpForm_Disposed(object? sender, EventArgs e)
        {
            if (sender is Form form)
            {
                form.Disposed -= HelpForm_Disposed;
                helpForms.Remove(form);
            }
        }

        private static void Form_HelpRequested(object? sender, HelpEventArgs hlpevent)
        {
            if (sender is not Form form) return;
            // Handled stops the default WinForms help handling for F1.
            hlpevent.Handled = true;
            ResolveHelpTarget(form, out var areaControl, out var controlUnderCursor);
            // Bestehende Assemblies bleiben gültig; Formular- und Controlnamen dürfen nicht geändert werden.
            var area = GetHelpName(areaControl);
            var areaTitle = GetAreaReadableName(areaControl);
            var id = HelpEntry.GetId(area, controlUnderCursor?.Name);
            var title = controlUnderCursor == null ? areaTitle : GetReadableName(controlUnderCursor);
            var fallbackIds = GetHelpFallbackIds(form, areaControl, controlUnderCursor);
            // A help window opened from a modal dialog must itself be modal; otherwise the dialog
            // would block it.
            var owner = form.TopLevelControl as Form;
            if (owner != null && owner.Modal)
                ShowAsDialog<frmHelp>(FormWindowState.Normal, false,
                    help => help.ShowTopic(id, title, areaTitle, form, fallbackIds));
            else
                ShowIndependent<frmHelp>(FormWindowState.Normal, false,
                    help => help.ShowTopic(id, title, areaTitle, form, fallbackIds));
        }

        // Typ einer WinForms-Untereinheit in der Hilfe.
        private enum HelpAreaMode
        {
            Area,
            Whole,
            Transparent
        }

        // Bestimmt, ob ein Control ein eigener Hilfebereich ist, als Ganzes gilt oder übersprungen wird.
        private static HelpAreaMode GetHelpAreaMode(Control control, Form form)
        {
            var type = control.GetType();
            // Attributes come first; otherwise controls from the form's own assembly count as
            // their own area, while foreign controls count as a whole if named, and as transparent
            // if unnamed.
            if (Attribute.IsDefined(type, typeof(HelpContainerAttribute), true))
                return HelpAreaMode.Area;
            if (Attribute.IsDefined(type, typeof(HelpAsWholeAttribute), true))
                return HelpAreaMode.Whole;
            if (control is Form || type.Assembly == form.GetType().Assembly)
                return HelpAreaMode.Area;
            return string.IsNullOrEmpty(control.Name) ? HelpAreaMode.Transparent : HelpAreaMode.Whole;
        }

        // Bestimmt rekursiv den Bereich und das Control. Transparente Container fehlen, ganze UserControls enden.
        private static void ResolveHelpTarget(Form form, out Control area, out Control? control)
        {
            area = form;
            control = null;
            // Follows the ActiveControl chain from the form down to the focused control. Each new
            // area resets the control found so far.
            for (var child = form.ActiveControl; child != null && child != form; )
            {
                if (child is UserControl or Form)
                {
                    var mode = GetHelpAreaMode(child, form);
                    if (mode == HelpAreaMode.Area)
                    {
                        area = child;
                        control = null;
                        // Area is only returned for UserControl or Form, both of which derive from
                        // ContainerControl, so this cast holds.
                        child = ((ContainerControl)child).ActiveControl;
                        continue;
                    }
                    if (mode == HelpAreaMode.Whole)
                    {
                        // A whole control ends the search; its inner controls are never reported
                        // separately.
                        if (!string.IsNullOrEmpty(child.Name)) control = child;
                        return;
                    }
                }
                if (!string.IsNullOrEmpty(child.Name)) control = child;
                child = (child as ContainerControl)?.ActiveControl;
            }
        }

        /// <summary>
        /// Typen, die ihre Größe beim automatischen Skalieren selbst verwalten.
        /// </summary>
        private static readonly HashSet<Type> selfManagedTypes = [
            typeof(DataGridView),
            typeof(PropertyGrid),
            typeof(UserControl)
            ];

        /// <summary>
        /// Liefert Form- oder UserControl-Namen als Rückfall-IDs.
        /// </summary>
        private static string[] GetHelpFallbackIds(Form form, Control area, Control? control)
        {
            var result = new List<string>();
            // Without a control the area itself is the target, so the search starts above it; with
            // a control the area is included. Duplicates are skipped without case.
            for (var parent = control != null ? area : area.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is Form || parent is UserControl umgebung && GetHelpAreaMode(umgebung, form) == HelpAreaMode.Area)
                {
                    var name = GetHelpName(parent);
                    if (!result.Contains(name, StringComparer.OrdinalIgnoreCase)) result.Add(name);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Forms use their designer name, or the class name if it is empty; other areas always use
        /// the type name.
        /// </summary>
        internal static string GetHelpName(Control area) =>
            area is Form form ? string.IsNullOrEmpty(form.Name) ? form.GetType().Name : form.Name : area.GetType().Name;

        internal static Control? FindHelpArea(Control root, string areaName)
        {
            foreach (Control child in root.Controls)
            {
                // Only UserControls count as areas; the search is depth-first and returns the
                // first match.
                if (child is UserControl &&
                    string.Equals(child.GetType().Name, areaName, StringComparison.OrdinalIgnoreCase))
                    return child;
                var found = FindHelpArea(child, areaName);
                if (found != null) return found;
            }
            return null;
        }

        internal static List<Form> GetHelpForms() =>
            Application.OpenForms.Cast<Form>().Where(f =>
                f is not frmHelp and not frmHelpInfo and not frmHighlight and not frmStatus && !f.IsDisposed && f.Visible).ToList();

        private static string GetReadableName(Form form)
        {
            var text = CleanCaption(form.Text);
            return text.Length > 0 ? text : GetHelpName(form);
        }

        private static string GetAreaReadableName(Control area)
        {
            if (area is Form areaForm) return GetReadableName(areaForm);
            if (!string.IsNullOrWhiteSpace(area.AccessibleName)) return area.AccessibleName!.Trim();
            var text = CleanCaption(area.Text);
            return text.Length > 0 ? text : area.GetType().Name;
        }

        private static string GetReadableName(Control control)
        {
            if (!string.IsNullOrWhiteSpace(control.AccessibleName)) return control.AccessibleName!.Trim();
            if (control is ButtonBase or GroupBox or TabPage)
            {
                var caption = CleanCaption(control.Text);
                if (caption.Length > 0) return caption;
            }
            // Without its own caption, the Label whose TabIndex is one less counts as the caption,
            // as in the usual label-field order in the designer.
            var label = control.Parent?.Controls.OfType<Label>().FirstOrDefault(l => l.TabIndex == control.TabIndex - 1);
            if (label != null)
            {
                var caption = CleanCaption(label.Text);
                if (caption.Length > 0) return caption;
            }
            return control.Name;
        }

        // Behandelt Menü- und Sprechtexte einheitlich.
        private static string CleanCaption(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return "";
            // "&&" becomes a literal "&" and single "&" accelerators are removed; the "\0" holds
            // the double marker in between. Trailing colons of labels go away too.
            return text.Replace("&&", "\0").Replace("&", "").Replace("\0", "&").Trim().TrimEnd(':').Trim();
        }

        /// <summary>
        /// Stabile Eigenschaft zur Suche und Prüfung des vorhandenen Eintrags.
        /// </summary>
        private const string HelpMenuItemName = "miContextHelpIndex";

        // Nutzt den vorhandenen "?"-Menübereich oder die dort schon benutzte Hilfe-Überschrift.
        private static void AddHelpMenuItem(Form form)
        {
            // MainMenuStrip is preferred; otherwise the first MenuStrip among the direct controls.
            // Forms without a menu get no entry.
            var menu = form.MainMenuStrip ?? form.Controls.OfType<MenuStrip>().FirstOrDefault();
            if (menu == null) return;
            ToolStripMenuItem? target = menu.Items.OfType<ToolStripMenuItem>()
                .FirstOrDefault(i => CleanCaption(i.Text) == "?");
            target ??= menu.Items.OfType<ToolStripMenuItem>()
                .FirstOrDefault(i => HelpTexts.AllForms("Hilfe").Any(h => string.Equals(CleanCaption(i.Text), h, StringComparison.OrdinalIgnoreCase)));
            // The fixed item name prevents a second entry if the same form is attached again.
            if (target == null || target.DropDownItems.ContainsKey(HelpMenuItemName)) return;

            // Das „?“-Menü wird zum Hilfe-Bereich. Sonstige Forms behalten ein klares „Hilfethemen“-Bereich.
            var text = CleanCaption(target.Text) == "?"
                ? HelpTexts.T("Hilfe") : HelpTexts.T("Hilfethemen");
            var item = new ToolStripMenuItem(text) { Name = HelpMenuItemName };
            item.Click += (_, _) => ShowHelpIndex();
            target.DropDownItems.Insert(0, item);
            // The separator only comes when other entries follow after the help entry.
            if (target.DropDownItems.Count > 1)
                target.DropDownItems.Insert(1, new ToolStripSeparator());
        }

        #endregion

        #region Alle Tooltips

        /// <summary>
        /// Kombinationsschlüssel des Anzeigebefehls "Alle Tooltips anzeigen". Standard: Strg + Alt + T.
        /// </summary>
        public static Keys ShowAllToolTipsKeys { get; set; } = Keys.Control | Keys.Alt | Keys.T;

        /// <summary>
        /// Anzeigedauer in Millisekunden pro Tooltip. Standard: 5000 ms = 5 Sekunden.
        /// </summary>
        public static int ShowAllToolTipsDuration { get; set; } = 5000;

        /// <summary>
        /// Aktiviert die Anzeige aller Tooltips.
        /// Diese Methode muss nur einmal aufgerufen werden, es reicht in jedem Formular die Tooltips zu definieren.
        /// </summary>
        public static void EnableShowAllToolTips() => ToolTipOverview.Install();

        #endregion

        #region Form-DI-Registrierung & Setup

        /// <summary>
        /// Registriert alle nicht abstrakten Formulare der Startassembly sowie die öffentlichen Formulare dieser Bibliothek im DI-Container.
        /// </summary>
        /// <param name="services">DI-Container.</param>
        /// <param name="config">Optionale Datenbankkonfiguration.</param>
        /// <param name="resizeControls">Aktiviert die automatische Skalierung der Steuerelemente.</param>
        /// <param name="keepSizeIfBigger">Verhindert Vergrößerungen über die Originalgröße hinaus.</param>
        /// <param name="settingsFile">Optionale Einstellungsdatei der Kontexthilfe.</param>
        public static IServiceCollection AddAllForms(this IServiceCollection services, XmlDbConfiguration? config = null, bool resizeControls = true, bool keepSizeIfBigger = true, string? settingsFile = null)
        {
            _keepSizeIfBigger = keepSizeIfBigger;
            AddContextHelp(services, settingsFile);
            // The entry assembly is required here; without one, for example in some hosts, this
            // call fails.
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly()!;
            var libraryAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            var formTypes = entryAssembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Form)) && !t.IsAbstract)
                .Concat(libraryAssembly.GetTypes()
                    .Where(t => t.IsSubclassOf(typeof(Form)) && !t.IsAbstract && t.IsPublic && t != typeof(frmHelp)))
                .Distinct()
                .ToList();
            foreach (var formType in formTypes)
            {
                RegisterFormTypeCore(services, formType, resizeControls);
            }
            return services;
        }

        /// <summary>
        /// Registriert eine einzelne Formularklasse im DI-Container.
        /// </summary>
        public static IServiceCollection RegisterFormType(this IServiceCollection services, Type formType, XmlDbConfiguration? config = null, bool resizeControls = true, string? settingsFile = null)
        {
            AddContextHelp(services, settingsFile);
            return RegisterFormTypeCore(services, formType, resizeControls);
        }

        private static IServiceCollection RegisterFormTypeCore(IServiceCollection services, Type formType, bool resizeControls)
        {
            if (!typeof(Form).IsAssignableFrom(formType))
                throw new ArgumentException(formType.Name + " ist keine Form");
            // frmHelp is not in the lookup so that a help topic can never open the help window
            // itself as its target.
            if (formType != typeof(frmHelp))
                registeredFormTypes[formType.Name] = formType;

            services.AddTransient(formType, provider =>
            {
                // The first resolved form supplies the provider, which allows later ShowXxx calls
                // without UseForms.
                _serviceProvider ??= provider;
                var form = (Form)ActivatorUtilities.CreateInstance(provider, formType);
                EnableDoubleBuffering(form);
                if (form is IInitializable initializable)
                {
                    initializable.InitializeControls();
                }
                if (resizeControls)
                {
                    SetupResizeHandling(form);
                }
                // MDI containers end the process on closing; other forms decide on closing and
                // dispose themselves after closing.
                if (form.IsMdiContainer)
                {
                    form.FormClosing += ParentClosing;
                }
                else
                {
                    form.FormClosing += ChildClosing;
                    form.FormClosed += ChildClosed;
                }
                // ContextHelpEnabled loads the help on first access; the first resolved form
                // therefore triggers that loading.
                if (form is not frmHelp && ContextHelpEnabled)
                {
                    AttachContextHelp(form);
                }
                ToolTipOverview.Install();
                return form;
            });
            return services;
        }

        /// <inheritdoc cref="RegisterFormType(IServiceCollection, Type, XmlDbConfiguration?, bool, string?)"/>
        public static IServiceCollection RegisterFormType<TForm>(this IServiceCollection services, XmlDbConfiguration? config = null, bool resizeControls = true, string? settingsFile = null)
            where TForm : Form
        {
            return RegisterFormType(services, typeof(TForm), config, resizeControls, settingsFile);
        }

        private static void EnableDoubleBuffering(Form form)
        {
            // DoubleBuffered and SetStyle are protected and can only be set from outside through
            // reflection.
            typeof(Control).GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?
                .SetValue(form, true, null);
            var setStyle = typeof(Control).GetMethod("SetStyle",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            setStyle?.Invoke(form, new object[]
            {
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint,
                true
            });
            EnableDoubleBufferingRecursive(form);
        }

        private static void EnableDoubleBufferingRecursive(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                // Only these container types get double buffering; other controls keep their own
                // drawing behaviour.
                if (control is Panel || control is GroupBox || control is TabControl || control is TabPage || control is SplitContainer || control is ListView)
                {
                    typeof(Control).GetProperty("DoubleBuffered",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?
                        .SetValue(control, true, null);
                }
                if (control.Controls.Count > 0)
                {
                    EnableDoubleBufferingRecursive(control);
                }
            }
        }

        private static void SetupResizeHandling(Form form)
        {
            bool initialized = false;
            Size? lastSize = null;
            var lastWindowState = form.WindowState;

            Action handleResize = () =>
            {
                // Before the first measurement on Shown, every Resize is ignored, because the form
                // does not yet have its final size.
                if (!initialized) return;
                // A minimized window has a client size near zero; scaling would shrink the
                // controls to their minimum size. Only the state is recorded, so restoring the
                // window counts as a state change.
                if (form.WindowState == FormWindowState.Minimized)
                {
                    lastWindowState = FormWindowState.Minimized;
                    return;
                }

                var stateChanged = form.WindowState != lastWindowState;
                lastWindowState = form.WindowState;
                // Resize and SizeChanged both fire for the same change; the comparison with the
                // last client size prevents scaling twice.
                if (!stateChanged && lastSize.HasValue && lastSize.Value == form.ClientSize) return;
                lastSize = form.ClientSize;

                // Beim Maximieren zuerst die Originalgrößen wiederherstellen
                var restoreOriginalFirst = stateChanged && form.WindowState == FormWindowState.Maximized;
                AdjustControlSizesOptimized(form, restoreOriginalFirst);
            };

            // MDI containers are measured right away because their child area does not depend on
            // Shown.
            if (form.IsMdiContainer)
            {
                InitializeControlSizes(form);
                initialized = true;
            }
            else
            {
                form.Shown += (s, e) =>
                {
                    if (initialized) return;
                    // BeginInvoke delays the measurement until after Shown, when the layout and
                    // any automatic DPI scaling are finished.
                    form.BeginInvoke(new Action(() =>
                    {
                        InitializeControlSizes(form);
                        lastSize = form.ClientSize;
                        lastWindowState = form.WindowState;
                        initialized = true;
                    }));
                };
                // When an MDI child is activated, its layout is applied again to the size set by
                // the MDI parent.
                form.MdiChildActivate += (s, e) =>
                {
                    if (initialized && form.MdiParent != null)
                    {
                        AdjustControlSizesOptimized(form, false);
                    }
                };
            }

            form.Resize += (s, e) => handleResize();
            form.SizeChanged += (s, e) => handleResize();
        }

        /// <summary>
        /// Skaliert die Steuerelemente mit unterdrücktem Neuzeichnen, bei Bedarf nach Wiederherstellung der Originalgrößen.
        /// </summary>
        /// <param name="parent">Zu skalierender Container.</param>
        /// <param name="restoreOriginalFirst">Stellt vor dem Skalieren die Originalgrößen wieder her.</param>
        public static void AdjustControlSizesOptimized(this Control parent, bool restoreOriginalFirst = false)
        {
            if (parent == null || parent.IsDisposed)
                return;
            if (!parent.IsHandleCreated)
                return;

            // Calls from other threads are marshalled to the UI thread; if the control is already
            // gone, the call is dropped.
            if (parent.InvokeRequired)
            {
                try
                {
                    parent.BeginInvoke(new Action(() => AdjustControlSizesOptimized(parent, restoreOriginalFirst)));
                }
                catch
                {
                    // Ignorieren, wenn das Control inzwischen nicht mehr verfügbar ist
                }
                return;
            }

            var form = parent as Form ?? parent.FindForm();
            bool drawingSuspended = false;
            try
            {
                // Redraw is only suppressed for visible, non-minimized forms, and drawingSuspended
                // records whether it must be turned back on.
                if (form != null && !form.IsDisposed && form.IsHandleCreated &&
                    form.WindowState != FormWindowState.Minimized && form.Visible)
                {
                    SuspendDrawing(form);
                    drawingSuspended = true;
                }

                parent.SuspendLayout();
                if (restoreOriginalFirst)
                {
                    RestoreOriginalControlSizes(parent);
                }
                AdjustControlSizes(parent);
            }
            catch
            {
                // Fehler beim Skalieren ignorieren
            }
            finally
            {
                try
                {
                    parent.ResumeLayout(true);
                }
                catch
                {
                    // Ignore layout errors
                }

                // ResumeDrawing runs only if SuspendDrawing actually happened; otherwise the form
                // would get redraw events it never paused.
                if (drawingSuspended && form != null)
                {
                    try
                    {
                        ResumeDrawing(form, true);
                    }
                    catch
                    {
                        // Ignorieren, wenn Form bereits disposed ist
                    }
                }
            }
        }

        /// <summary>
        /// Liefert das nächste übergeordnete Formular des Steuerelements.
        /// </summary>
        /// <param name="ct">Steuerelement.</param>
        public static Form? GetParentForm(this Control ct)
        {
            for (var parent = ct.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is Form form)
                    return form;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Setzt den Service-Provider, über den die Formulare aufgelöst werden.
        /// </summary>
        /// <param name="serviceProvider">Service Provider.</param>
        /// <returns>Den übergebenen Service Provider.</returns>
        public static IServiceProvider UseForms(this IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            return serviceProvider;
        }

        #region Form-Anzeigemethoden

        /// <summary>
        /// Zeigt ein neues, vom <see cref="IServiceProvider"/> gelöstes MDI-Child-Formular an.
        /// </summary>
        /// <typeparam name="TForm">Formularklasse.</typeparam>
        /// <param name="state">Startzustand. Standard: Maximiert innerhalb des MDI-Containers.</param>
        /// <param name="allowMultiple">Erlaubt mehrere Instanzen desselben Formularnamens.</param>
        /// <param name="beforeShow">Initialisiert das Formular vor dem Aufruf von Show.</param>
        public static TForm ShowMdiChild<TForm>(FormWindowState state = FormWindowState.Maximized, bool allowMultiple = false, Action<TForm>? beforeShow = null)
            where TForm : Form
        {
            return (TForm)ShowMdiChild(typeof(TForm), state, allowMultiple, AsFormAction(beforeShow));
        }

        /// <inheritdoc cref="ShowMdiChild{TForm}"/>
        public static Form ShowMdiChild(Type formType, FormWindowState state = FormWindowState.Maximized, bool allowMultiple = false, Action<Form>? beforeShow = null)
        {
            return ShowForm(formType, state, allowMultiple, beforeShow, child =>
            {
                var parent = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsMdiContainer);
                if (parent != null)
                {
                    child.MdiParent = parent;
                }

                child.WindowState = state;
                child.Show();
                child.BringToFront();
            });
        }

        /// <summary>
        /// Zeigt ein neues, vom <see cref="IServiceProvider"/> gelöstes unabhängiges Formular an.
        /// </summary>
        /// <typeparam name="TForm">Formularklasse.</typeparam>
        /// <param name="state">Startzustand. Standard: Normal.</param>
        /// <param name="allowMultiple">Erlaubt mehrere Instanzen desselben Formularnamens.</param>
        /// <param name="beforeShow">Initialisiert das Formular vor dem Aufruf von Show.</param>
        public static TForm ShowIndependent<TForm>(FormWindowState state = FormWindowState.Normal, bool allowMultiple = false, Action<TForm>? beforeShow = null)
            where TForm : Form
        {
            return (TForm)ShowIndependent(typeof(TForm), state, allowMultiple, AsFormAction(beforeShow));
        }

        /// <inheritdoc cref="ShowIndependent{TForm}"/>
        public static Form ShowIndependent(Type formType, FormWindowState state = FormWindowState.Normal, bool allowMultiple = false, Action<Form>? beforeShow = null)
        {
            return ShowForm(formType, state, allowMultiple, beforeShow, form =>
            {
                form.MdiParent = null;
                form.WindowState = state;
                form.Show();
            });
        }

        /// <summary>
        /// Zeigt ein unabhängiges Formular auf einem anderen Monitor an, sofern mehrere Monitore vorhanden sind.
        /// </summary>
        /// <typeparam name="TForm">Formularklasse.</typeparam>
        public static TForm ShowOnOtherScreen<TForm>(FormWindowState state = FormWindowState.Normal, bool allowMultiple = false, Action<TForm>? beforeShow = null)
            where TForm : Form
        {
            return (TForm)ShowOnOtherScreen(typeof(TForm), state, allowMultiple, AsFormAction(beforeShow));
        }

        /// <inheritdoc cref="ShowOnOtherScreen{TForm}"/>
        public static Form ShowOnOtherScreen(Type formType, FormWindowState state = FormWindowState.Normal, bool allowMultiple = false, Action<Form>? beforeShow = null)
        {
            // Merkt sich das aktive Formular für die Bestimmung des anderen Monitors.
            var callerForm = Form.ActiveForm;
            return ShowForm(formType, state, allowMultiple, beforeShow, form =>
            {
                form.MdiParent = null;
                form.WindowState = state;
                // Without a second screen or an active calling form, the form opens at its default
                // position. It is centered on the first screen other than the caller's.
                if (Screen.AllScreens.Length > 1 && callerForm != null)
                {
                    var callerScreen = Screen.FromControl(callerForm);
                    var other = Screen.AllScreens.FirstOrDefault(s => s.DeviceName != callerScreen.DeviceName);
                    if (other != null)
                    {
                        var area = other.WorkingArea;
                        form.StartPosition = FormStartPosition.Manual;
                        // Example: a working area from 1920 to 3840 and a form 800 wide gives Left
                        // = 1920 + (1920 - 800) / 2 = 2480.
                        form.Left = area.Left + (area.Width - form.Width) / 2;
                        form.Top = area.Top + (area.Height - form.Height) / 2;
                    }
                }
                form.Show();
            });
        }

        /// <summary>
        /// Zeigt ein neues, vom <see cref="IServiceProvider"/> gelöstes Formular modal als Dialog an.
        /// </summary>
        /// <typeparam name="TForm">Formularklasse.</typeparam>
        /// <param name="state">Startzustand. Standard: Normal.</param>
        /// <param name="allowMultiple">Erlaubt mehrere Instanzen desselben Formularnamens.</param>
        /// <param name="beforeShow">Initialisiert den Dialog vor dem Aufruf von ShowDialog.</param>
        /// <param name="onClosed">Wird nach dem Dialog ausgeführt und erhält das Dialogergebnis.</param>
        public static DialogResult ShowAsDialog<TForm>(FormWindowState state = FormWindowState.Normal, bool allowMultiple = false, Action<TForm>? beforeShow = null, Action<TForm, DialogResult>? onClosed = null)
            where TForm : Form
        {
            return ShowAsDialog(typeof(TForm), state, allowMultiple, AsFormAction(beforeShow),
                onClosed == null ? null : (form, result) => onClosed((TForm)form, result));
        }

        /// <inheritdoc cref="ShowAsDialog{TForm}"/>
        public static DialogResult ShowAsDialog(Type formType, FormWindowState state = FormWindowState.Normal, bool allowMultiple = false, Action<Form>? beforeShow = null, Action<Form, DialogResult>? onClosed = null)
        {
            var form = GetForm(formType, allowMultiple, out var created);
            // An existing modal instance is only activated; otherwise it is hidden and shown again
            // as a dialog, because ShowDialog refuses visible forms.
            if (!created)
            {
                if (form.Modal)
                {
                    ActivateForm(form, state);
                    return DialogResult.None;
                }

                form.Hide();
            }
            try
            {
                form.MdiParent = null;
                form.WindowState = state;
                beforeShow?.Invoke(form);
                var result = form.ShowDialog();
                onClosed?.Invoke(form, result);
                return result;
            }
            finally
            {
                // Dialogs are always disposed after closing, including reused instances; onClosed
                // runs before that.
                form.Dispose();
            }
        }


        /// <summary>
        /// Zeigt ein neues, vom <see cref="IServiceProvider"/> gelöstes Formular in einem Panel an.
        /// </summary>
        /// <typeparam name="TForm">Formularklasse.</typeparam>
        /// <param name="panel">Fester Zielcontainer.</param>
        /// <param name="allowMultiple">Erlaubt mehrere Instanzen desselben Formularnamens.</param>
        /// <param name="beforeShow">Initialisiert das Formular vor der Anzeige.</param>
        public static TForm ShowInPanel<TForm>(this Panel panel, bool allowMultiple = false, Action<TForm>? beforeShow = null)
            where TForm : Form
        {
            return (TForm)ShowInPanel(panel, typeof(TForm), allowMultiple, AsFormAction(beforeShow));
        }

        /// <inheritdoc cref="ShowInPanel{TForm}"/>
        public static Form ShowInPanel(this Panel panel, Type formType, bool allowMultiple = false, Action<Form>? beforeShow = null)
        {
            var form = GetForm(formType, allowMultiple, out var created);
            try
            {
                beforeShow?.Invoke(form);
                // The same instance already in this panel is only brought forward; beforeShow has
                // already run.
                if (!created && form.Parent == panel)
                {
                    form.BringToFront();
                    return form;
                }
                // Bisher im Panel angezeigte Formulare schließen
                foreach (var child in panel.Controls.OfType<Form>().ToList())
                {
                    child.Close();
                }

                panel.Controls.Clear();
                form.MdiParent = null;
                // A form can only be placed in a panel with TopLevel false; a border would
                // otherwise show inside the panel.
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
                panel.AutoScroll = false;
                panel.Controls.Add(form);
                form.Show();
            }
            catch
            {
                // Only newly created forms are disposed; a reused instance stays with its owner.
                if (created) form.Dispose();
                throw;
            }
            return form;
        }

        private static Form GetForm(Type formType, bool allowMultiple, out bool created)
        {
            if (formType == null) throw new ArgumentNullException(nameof(formType));
            if (!typeof(Form).IsAssignableFrom(formType)) throw new ArgumentException(formType.Name + " ist keine Form");
            if (!allowMultiple)
            {
                var shown = FindShownForm(formType);
                if (shown != null)
                {
                    created = false;
                    return shown;
                }
            }
            // frmHelp comes from the help container if EnableContextHelp created one; everything
            // else from the application provider.
            var provider = formType == typeof(frmHelp) && _helpServiceProvider != null
                ? _helpServiceProvider : _serviceProvider;
            if (provider == null)
                throw new InvalidOperationException("Kein ServiceProvider bekannt. Das Hauptformular über den DI-Container auflösen " +
                    "oder serviceProvider.UseForms() aufrufen.");

            // Jede Form kann eigene scoped Dienste besitzen und wird beim Dispose wieder freigegeben.
            var scope = provider.CreateScope();
            Form? form;
            try
            {
                form = (Form)scope.ServiceProvider.GetRequiredService(formType);
            }
            catch
            {
                scope.Dispose();
                throw;
            }

            shownForms[form] = formType;
            EventHandler? disposed = null;
            disposed = (_, _) => {
                form.Disposed -= disposed;
                shownForms.Remove(form);
                scope.Dispose();
            };
            form.Disposed += disposed;
            created = true;
            return form;
        }

        // Sucht zuerst unter den von dieser Bibliothek angezeigten Formularen, dann unter allen offenen Formularen.
        private static Form? FindShownForm(Type formType)
        {
            // Forms shown through this library are found first, then any open instance of the
            // exact type; subclasses do not count.
            foreach (var item in shownForms)
            {
                if (item.Value == formType && !item.Key.IsDisposed)
                    return item.Key;
            }
            return Application.OpenForms.Cast<Form>().
                FirstOrDefault(f => f.GetType() == formType && !f.IsDisposed);
        }

        // Liefert verwaltete Anzeigeformen an den gemeinsamen Ablauf.
        private static Action<Form>? AsFormAction<TForm>(Action<TForm>? action) where TForm : Form => 
            action == null ? null : form => action((TForm)form);

        private static Form ShowForm(Type formType, FormWindowState state, bool allowMultiple, Action<Form>? beforeShow, Action<Form> show)
        {
            var form = GetForm(formType, allowMultiple, out var created);
            // An existing instance is only brought forward; beforeShow still runs, but the display
            // method is skipped.
            if (!created)
            {
                beforeShow?.Invoke(form);
                ActivateForm(form, state);
                return form;
            }

            try
            {
                beforeShow?.Invoke(form);
                show(form);
            }
            catch
            {
                form.Dispose();
                throw;
            }
            return form;
        }

        private static void ActivateForm(Form form, FormWindowState state)
        {
            if (form.WindowState == FormWindowState.Minimized)
            {
                form.WindowState = state;
            }
            if (!form.Visible)
            {
                form.Show();
            }
            form.BringToFront();
            form.Activate();
        }

        #endregion

        #region Lebenszyklus-Methoden (Close)

        /// <summary>
        /// Behandelt das Schließen eines untergeordneten Formulars innerhalb einer MDI-Anwendung.
        /// </summary>
        /// <param name="sender">Das schließende Formular.</param>
        /// <param name="e">Ereignisdaten, die das Schließen abbrechen können.</param>
        public static void ChildClosing(object? sender, FormClosingEventArgs e)
        {
            var frm = sender as Form;
            // Modale Dialoge werden von WinForms selbst abgewickelt und dürfen
            // nicht als letztes Fenster den gesamten Prozess beenden.
            if (frm!.Modal) return;
            if (frm.IsMdiContainer)
            {
                Application.Exit();
                return;
            }

            // Closing the last visible form ends the application; highlight windows do not keep it
            // open.
            var visibleForms = Application.OpenForms.Cast<Form>()
                .Where(f => f != frm && f.Visible && f is not frmHighlight)
                .ToList();
            if (visibleForms.Count == 0)
            {
                Application.Exit();
            }
        }

        private static void ChildClosed(object? sender, FormClosedEventArgs e)
        {
            var frm = (Form)sender!;
            shownForms.Remove(frm);
            // The scaling originals are removed on closing so that the static dictionary releases
            // the form.
            ResetControlSizes(frm);
            if (frm.Modal) return;
            // Dispose is posted so that it runs after the FormClosed handling; disposing during
            // the event would affect the rest of the handlers.
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => {
                    if (!frm.IsDisposed) frm.Dispose();
                }, null);
            }
            else
            {
                frm.Dispose();
            }
        }

        private static void ParentClosing(object? sender, FormClosingEventArgs e)
        {
            var mdiParent = (Form)sender!;
            // A close cancelled by an earlier handler keeps the application running.
            if (e.Cancel) return;
            if (mdiParent.IsMdiContainer && mdiParent.MdiChildren != null)
            {
                foreach (var child in mdiParent.MdiChildren)
                {
                    // The children's closing handlers are removed first so that ChildClosing does
                    // not call Application.Exit while the process is ending.
                    child.FormClosing -= ChildClosing;
                }
            }

            // Environment.Exit ends the process at once with code 0; later closing events and
            // finally blocks no longer run.
            Environment.Exit(0);
        }

        #endregion

        #region Control-Positions-Methoden

        /// <summary>
        /// Zentriert das Steuerelement horizontal innerhalb seines übergeordneten Containers.
        /// </summary>
        /// <param name="ctrl">Zu zentrierendes Steuerelement.</param>
        public static void CenterInParentHorizontal(this Control ctrl)
        {
            if (ctrl.Parent == null) return;
            // Integer division; with an odd difference the control sits one pixel to the left. A
            // wider control gets a negative Left.
            ctrl.Left = (ctrl.Parent.Width - ctrl.Width) / 2;
        }

        /// <summary>
        /// Zentriert das Steuerelement vertikal innerhalb seines übergeordneten Containers.
        /// </summary>
        /// <param name="ctrl">Zu zentrierendes Steuerelement.</param>
        public static void CenterInParentVertical(this Control ctrl)
        {
            if (ctrl.Parent == null) return;
            ctrl.Top = (ctrl.Parent.Height - ctrl.Height) / 2;
        }

        /// <summary>
        /// Zentriert das Steuerelement horizontal und vertikal innerhalb seines übergeordneten Containers.
        /// </summary>
        /// <param name="ctrl">Zu zentrierendes Steuerelement.</param>
        public static void CenterInParent(this Control ctrl)
        {
            if (ctrl.Parent == null) return;
            CenterInParentHorizontal(ctrl);
            CenterInParentVertical(ctrl);
        }

        /// <summary>
        /// Richtet das Steuerelement am linken Rand des übergeordneten Containers aus.
        /// </summary>
        /// <param name="ctrl">Zu positionierendes Steuerelement.</param>
        /// <param name="distance">Abstand zum linken Rand.</param>
        public static void AlignLeftInParent(this Control ctrl, int distance = 50)
        {
            if (ctrl.Parent == null) return;
            ctrl.Left = distance;
        }

        /// <summary>
        /// Richtet das Steuerelement am rechten Rand des übergeordneten Containers aus.
        /// </summary>
        /// <param name="ctrl">Zu positionierendes Steuerelement.</param>
        /// <param name="distance">Abstand zum rechten Rand.</param>
        public static void AlignRightInParent(this Control ctrl, int distance = 50)
        {
            if (ctrl.Parent == null) return;
            ctrl.Left = ctrl.Parent.Width - ctrl.Width - distance;
        }

        /// <summary>
        /// Skaliert das Steuerelement so, dass es den kompletten Bereich innerhalb des übergeordneten Containers
        /// (nach Abzug der Ränder) ausfüllt.
        /// </summary>
        /// <param name="ctrl">Zu skalierendes Steuerelement.</param>
        /// <param name="distance">Freibereich am rechten und unteren Rand.</param>
        /// <param name="initialTop">Der 'Top'-Wert, den das Steuerelement besitzt, wenn es zur Anpassung der Größe kommt.</param>
        /// <param name="initielLeft">Der 'Left'-Wert, den das Steuerelement besitzt, wenn es zur Anpassung der Größe kommt.</param>
        public static void AdjustSizeToParent(this Control ctrl, int distance = 50, int initialTop = 0, int initielLeft = 0)
        {
            if (ctrl.Parent == null) return;
            AdjustWidthToParent(ctrl, distance, initielLeft);
            AdjustHeightToParent(ctrl, distance, initialTop);
        }

        /// <summary>
        /// Passt die Höhe des Steuerelements so an, dass es bis zum unteren Rand des übergeordneten Containers reicht.
        /// </summary>
        /// <param name="ctrl">Zu skalierendes Steuerelement.</param>
        /// <param name="distance">Freibereich am unteren Rand.</param>
        /// <param name="initialTop">Der 'Top'-Wert, den das Steuerelement besitzt, wenn es zur Anpassung der Höhe kommt.</param>
        public static void AdjustHeightToParent(this Control ctrl, int distance = 50, int initialTop = 0)
        {
            if (ctrl.Parent == null) return;
            // initialTop is added back. Example: parent 600, Top 100, distance 50 and initialTop 0
            // gives height 450.
            ctrl.Height = ctrl.Parent.Height - ctrl.Top - distance + initialTop;
            ctrl.InvokeResizeEventIfExists();
        }

        /// <summary>
        /// Passt die Breite des Steuerelements so an, dass es bis zum rechten Rand des übergeordneten Containers reicht.
        /// </summary>
        /// <param name="ctrl">Zu skalierendes Steuerelement.</param>
        /// <param name="distance">Freibereich am rechten Rand.</param>
        /// <param name="initielLeft">Der 'Left'-Wert, den das Steuerelement besitzt, wenn es zur Anpassung der Breite kommt.</param>
        public static void AdjustWidthToParent(this Control ctrl, int distance = 50, int initielLeft = 0)
        {
            if (ctrl.Parent == null) return;
            ctrl.Width = ctrl.Parent.Width - ctrl.Left - distance + initielLeft;
            ctrl.InvokeResizeEventIfExists();
        }
 
        /// <summary>
        /// Ruft die OnResize-Methode des Steuerelements auf, sofern sie existiert (geschützt).
        /// </summary>
        /// <param name="control">Steuerelement, dessen OnResize-Methode aufgerufen werden soll.</param>
        public static void InvokeResizeEventIfExists(this Control control)
        {
            // OnResize is protected and can only be called from outside through reflection; it
            // raises the control's Resize event.
            var method = typeof(Control).GetMethod(
                "OnResize",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if (method != null)
            {
                method.Invoke(control, new object[] { EventArgs.Empty });
            }
        }

        /// <summary>
        /// Passt die Höhe der TextBox an den tatsächlich benötigten Platz für den Text an.
        /// Um genaue Ergebnisse zu erzielen, stelle sicher:
        /// - Die TextBox ist bereits geladen oder zumindest an ihrem endgültigen Platz.  
        /// - Die TextBox ist nicht im Read-Only-Modus               
        /// - Wenn sie nicht multiline ist, wird sie temporär auf Multiline = true gesetzt.
        /// </summary>
        /// <param name="textbox">Die anzupassende TextBox.</param>
        /// <exception cref="ArgumentNullException">Wird geworfen, wenn TextBox null ist.</exception>
        public static void AdjustHeightToContent(this TextBox textbox)
        {
            if (textbox == null)
                throw new ArgumentNullException(nameof(textbox));

            // Temporär Multiline aktivieren, falls nötig
            bool originalMultiline = textbox.Multiline;
            if (!originalMultiline)
                textbox.Multiline = true;

            try
            {
                // Maximale Breite für Textberechnung (berücksichtigt Padding der TextBox)
                var proposedSize = new Size(textbox.ClientSize.Width - 2, int.MaxValue);

                // Flags für genaue Berechnung (TextBox-Darstellung, Wortumbruch)
                var flags = TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;

                // Berechnen der benötigten Höhe für den Text
                var size = TextRenderer.MeasureText(textbox.Text, textbox.Font, proposedSize, flags);

                // Höhe anpassen, inkl. kleiner Reserve (+4)
                int calculatedHeight = size.Height + 4;

                // Mindesthöhe = eine Zeile + Padding
                int minHeight = textbox.Font.Height + 4;
                if (calculatedHeight < minHeight)
                    calculatedHeight = minHeight;

                textbox.Height = calculatedHeight;
            }
            finally
            {
                // Ursprünglichen Multiline-Status wiederherstellen
                if (!originalMultiline)
                    textbox.Multiline = false;
            }
        }

        #endregion

        #region Time-bomb

        /// <summary>
        /// Zeitbombe für Formulare. Kontrolliert Zeit und Datei.
        /// </summary>
        /// <param name="form">Formular, welches die Zeitbombe beinhaltet.</param>
        /// <param name="interval">In <b>Sekunden</b>, wie oft der Timer der Zeitbombe kontrolliert wird.</param>
        /// <param name="time">Uhrzeit (in Stunden), in der das Programm geschlossen wird.</param>
        /// <param name="killFile">Datei, die erstellt werden muss, um das Programm zu schließen</param>
        /// <param name="countdownSeconds">Countdown vor dem Schließen per <i>killFile</i>, ohne Countdown 0 angeben.</param>
        /// <exception cref="ArgumentNullException">Wenn das Formular nicht angegeben wird.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Wenn die angegebene Zeit keine Stunden sind.</exception>
        public static void InitializeTimeBomb(this Form form, int interval, int time, string killFile = "fo.txt", int countdownSeconds = 30)
        {
            if (form == null)
                throw new ArgumentNullException(nameof(form));

            // Only whole hours 0 to 23 are allowed; the check in Tick compares only the hour.
            if (time < 0 || time > 23)
                throw new ArgumentOutOfRangeException(nameof(time), 
                    "Die Stunde muss zwischen 0 und 23 liegen.");

            // In Visual Studio nichts tun, um ungewolltes Beenden zu vermeiden
            if (IsRunningInVisualStudio())
                return;

            // Intervall absichern
            if (interval <= 0) interval = 60;
            if (interval > 86400) interval = 86400;

            // Bestehende Zeitbombe des Formulars zuerst entfernen
            StopTimeBomb(form);

            // Neue Zeitbombe erstellen
            var timer = new Timer
            {
                Interval = interval * 1000
            };

            // Prüfung des Timers erfolgt anonym, aber steuerbar
            timer.Tick += (s, e) =>
            {
                // 1. Zeitprüfung
                int now = DateTime.Now.Hour;

                // The same as now == time; the application closes on the first tick within this
                // hour.
                if (now >= time && now < time + 1)
                {
                    // Timer sauber anhalten und Timer-Objekt freigeben
                    StopTimeBomb(form);

                    // Anwendung schließen - ohne Countdown
                    Application.Exit();
                }
                // 2. Dateiprüfung
                else if (KillFileExists(killFile))
                {
                    // Eine weiter ausgeführte Contdown-Messagebox wäre sonst
                    // vor dem eigentlichen Form verfügbar!
                    StopTimeBomb(form);

                    // Modaler Countdown, solange die Anwendung noch erreichbar ist
                    ShowShutdownCountdown(form, countdownSeconds);

                    // killFile löschen
                    DeleteKillFile(killFile);

                    // Anwendung schließen - mit Countdown
                    Application.Exit();
                }
            };

            // Aufräumen, falls das Formular unabhängig vom Timer geschlossen wird
            form.FormClosed += (s, e) => StopTimeBomb(form);

            timeBombs[form] = timer;
            timer.Start();
        }

        #endregion

        /// <summary>
        /// Prüft, ob Visual Studio/Debugger/Designer aktiv ist.
        /// </summary>
        public static bool IsRunningInVisualStudio()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;

            if (Debugger.IsAttached)
                return true;

            try
            {
                using var proc = Process.GetCurrentProcess();
                // A process named like devenv also counts as a development environment.
                return proc.ProcessName.ToLowerInvariant().Contains("devenv");
            }
            catch
            {
                return false;
            }
        }

        private static void ShowShutdownCountdown(Form? owner, int seconds)
        {
            // Zero or fewer seconds means closing without a countdown.
            if (seconds <= 0) return;

            var dialog = new Form
            {
                Text = GetApplicationName(),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ControlBox = false,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(440, 90)
            };

            try
            {
                var label = new Label
                {
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Text = GetCountdownText(seconds)
                };
                dialog.Controls.Add(label);

                var remaining = seconds;
                var countdown = new Timer { Interval = 1000 };
                try
                {
                    countdown.Tick += (s, e) =>
                    {
                        // Example: 30 seconds gives 29 ticks with a new text and closes on the
                        // 30th tick.
                        remaining--;
                        if (remaining <= 0)
                        {
                            countdown.Stop();
                            dialog.Close();
                        }
                        else
                        {
                            label.Text = GetCountdownText(remaining);
                        }
                    };
                    countdown.Start();

                    // Modalität ohne manuelle Message-Loop: ShowDialog liefert erst
                    // nach dem Schließen des Dialogs zurück.
                    if (owner != null && !owner.IsDisposed && owner.Visible)
                        dialog.ShowDialog(owner);
                    else
                        dialog.ShowDialog();
                }
                finally
                {
                    countdown.Stop();
                    countdown.Dispose();
                }
            }
            finally
            {
                dialog.Dispose();
            }
        }

        private static string GetApplicationName()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Application.ProductName))
                    return Application.ProductName!;
                var name = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
                if (!string.IsNullOrWhiteSpace(name))
                    return name;
            }
            catch
            {
                // Fallback unten verwenden.
            }
            // The title is used when neither product name nor executable name can be found.
            return "Programm wird beendet";
        }

        private static string GetCountdownText(int seconds)
        {
            var unit = seconds == 1 ? "Sekunde" : "Sekunden";
            return "Programm wird in " + seconds + " " + unit + " geschlossen.\r\n" +
                   "Bitte speichern Sie Ihre Arbeit.";
        }

        private static bool KillFileExists(string killFile)
        {
            return GetKillFilePath(killFile) != null;
        }

        private static void DeleteKillFile(string killFile)
        {
            var path = GetKillFilePath(killFile);
            if (path == null) return;
            try { File.Delete(path); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private static string? GetKillFilePath(string killFile)
        {
            if (string.IsNullOrWhiteSpace(killFile)) return null;
            try
            {
                // The kill file is always searched relative to the program folder; an invalid name
                // counts as not present.
                var path = Path.Combine(Application.StartupPath, killFile);
                return File.Exists(path) ? path : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Stoppt eine Zeitbombe für das angegebene Formular.
        /// </summary>
        /// <param name="form">Formular.</param>
        public static void StopTimeBomb(this Form form)
        {
            if (form == null) return;
            if (timeBombs.TryGetValue(form, out var timer))
            {
                // The entry is removed before Dispose, so repeated calls from FormClosed and Tick
                // do nothing.
                timeBombs.Remove(form);
                timer.Stop();
                timer.Dispose();
            }
        }

        #region Resize-Auto-Controls

        // Über diese Bibliothek angezeigte Formulare und aktive Zeitbomben je Formular.
        private static readonly Dictionary<Form, Type> shownForms = [];
        private static readonly Dictionary<Form, Timer> timeBombs = [];

        /// <summary>
        /// Reference values per container: client size at initialization, positions and fonts of
        /// the direct children, kept apart for self-managed controls.
        /// </summary>
        private class OriginalBoundsData
        {
            public Size ParentSize { get; set; }
            public Dictionary<Control, Rectangle> ChildBounds { get; } = [];
            public Dictionary<Control, Rectangle> SelfManagedChildBounds { get; } = [];
            public Dictionary<Control, Font?> ChildFonts { get; } = [];
        }

        private static readonly Dictionary<Control, OriginalBoundsData> originalBounds = [];

        private static bool IsSelfManagedControl(Control control)
        {
            var controlType = control.GetType();

            if (selfManagedTypes.Contains(controlType))
                return true;

            // Subclasses of the listed types count too, so derived grids are not scaled.
            if (selfManagedTypes.Any(t => controlType.IsSubclassOf(t)))
                return true;

            if (control is UserControl)
                return true;

            return false;
        }

        public static void InitializeControlSizes(this Control parent)
        {
            if (parent == null || parent.Controls.Count == 0)
                return;

            // If already initialized, reset first
            if (originalBounds.ContainsKey(parent))
            {
                ResetControlSizes(parent);
            }

            // Temporär WindowState ändern, wenn notwendig (nicht bei MDI-Childs)
            FormWindowState? originalState = null;
            // The originals must be measured in the Normal state; otherwise the maximized size
            // would become the reference and later scaling would be wrong. MDI children are
            // excluded because their state follows the MDI parent.
            if (parent is Form form && form.WindowState == FormWindowState.Maximized && form.MdiParent == null)
            {
                originalState = form.WindowState;
                form.WindowState = FormWindowState.Normal;
            }

            // Ensure handle is created for accurate measurements
            if (!parent.IsHandleCreated)
            {
                // Reading Handle forces the handle to be created, so that ClientSize and fonts are
                // measured on the real window.
                _ = parent.Handle;
            }

            // Reset scroll position
            ResetScrollPosition(parent);

            // Create new storage for this parent
            var boundsData = new OriginalBoundsData
            {
                ParentSize = parent.ClientSize
            };

            // Store self-managed controls first
            foreach (Control control in parent.Controls)
            {
                // Ensure handle for self-managed controls
                if (!control.IsHandleCreated)
                {
                    try { _ = control.Handle; } catch { }
                }

                // Only set Anchor if it's currently None (default)
                if (control.Anchor == AnchorStyles.None)
                {
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }

                if (IsSelfManagedControl(control))
                {
                    boundsData.SelfManagedChildBounds[control] = new Rectangle(
                        control.Location, control.Size);
                    continue;
                }

                // Store regular control bounds
                boundsData.ChildBounds[control] = new Rectangle(
                    control.Location, control.Size);

                // Store font info only for regular controls and only if handle is created
                if (control.Font != null && control.IsHandleCreated)
                {
                    try
                    {
                        // A separate font copy is stored so that later font changes do not alter
                        // the reference value for scaling.
                        boundsData.ChildFonts[control] = new Font(
                            control.Font.FontFamily,
                            control.Font.Size,
                            control.Font.Style,
                            control.Font.Unit);
                    }
                    catch
                    {
                        // Skip font if we can't clone it
                    }
                }
            }

            // The entry is stored before the recursion so that each container has exactly one
            // reference set, even when nested containers register their own.
            originalBounds[parent] = boundsData;

            // Recursively initialize children
            foreach (Control control in parent.Controls)
            {
                if (IsSelfManagedControl(control))
                    continue;

                if (!control.IsHandleCreated)
                {
                    try { _ = control.Handle; } catch { }
                }

                if (control.Controls.Count > 0)
                    InitializeControlSizes(control);
            }

            // FormWindowState wieder herstellen (falls geändert)
            if (originalState.HasValue && parent is Form f)
            {
                f.WindowState = originalState.Value;
            }
        }

        /// <summary>
        /// Skaliert <b>alle</b> Steuerelemente innerhalb des übergeordneten Containers
        /// <b>proportional zur aktuellen Clientgröße</b> im Vergleich zu dessen Originalgröße.
        /// </summary>
        /// <param name="parent">Zu skalierender Werte im Bezug zur Clientgröße der Form, MDI-Child, DockPanel.</param>
        public static void AdjustControlSizes(this Control parent)
        {
            if (parent == null || parent.Controls.Count == 0)
                return;

            // Sicherstellen, dass Initialisierung stattgefunden hat
            if (!originalBounds.ContainsKey(parent))
            {
                InitializeControlSizes(parent);
                if (!originalBounds.ContainsKey(parent))
                    return;
            }

            var boundsData = originalBounds[parent];

            // A zero stored client size, for example from a form that was minimized at
            // initialization, would cause division by zero, so scaling is skipped.
            if (boundsData.ParentSize.Width <= 0 || boundsData.ParentSize.Height <= 0)
                return;

            // Scale is current client size over the size stored at initialization. Example: stored
            // width 800 and current width 1200 gives scaleX 1.5; with KeepSizeIfBigger it is
            // capped to 1.0, so controls shrink but never grow.
            float scaleX = parent.ClientSize.Width / (float)boundsData.ParentSize.Width;
            float scaleY = parent.ClientSize.Height / (float)boundsData.ParentSize.Height;

            // Nicht über die Originalgröße hinaus vergrößern
            if (_keepSizeIfBigger)
            {
                scaleX = Math.Min(scaleX, 1.0f);
                scaleY = Math.Min(scaleY, 1.0f);
            }

            // Fonts use the mean of both axes. Example: scaleX 0.8 and scaleY 0.6 give fontScale
            // 0.7, so a 10 pt font becomes 7 pt, but never less than 6 pt.
            float fontScale = (scaleX + scaleY) / 2;
            parent.SuspendLayout();

            try
            {
                int maxRight = 0;
                int maxBottom = 0;

                foreach (Control control in parent.Controls)
                {
                    if (control.IsDisposed) // Skip disposed controls
                        continue;

                    try
                    {
                        // Handle self-managed controls first - nur Positionierung, keine Größenanpassung außer [AutoAdjustSize]
                        if (IsSelfManagedControl(control) &&
                            boundsData.SelfManagedChildBounds.ContainsKey(control))
                        {
                            var originalBound = boundsData.SelfManagedChildBounds[control];

                            int newLeft = (int)Math.Round(originalBound.X * scaleX);

                            if (HasAutoAdjustSize(control))
                            {
                                int newTop = (int)Math.Round(originalBound.Y * scaleY);
                                int newWidth = (int)Math.Round(originalBound.Width * scaleX);
                                int newHeight = (int)Math.Round(originalBound.Height * scaleY);

                                newWidth = Math.Max(newWidth, 10);
                                newHeight = Math.Max(newHeight, 10);
                                control.SetBounds(newLeft, newTop, newWidth, newHeight);
                            }
                            else
                            {
                                control.Left = newLeft;
                            }

                            maxRight = Math.Max(maxRight, control.Right);
                            maxBottom = Math.Max(maxBottom, control.Bottom);
                            continue;
                        }

                        // Handle regular controls
                        if (!boundsData.ChildBounds.ContainsKey(control))
                        {
                            continue;
                        }

                        // Skip if control was disposed between enumeration and processing
                        if (control.IsDisposed)
                        {
                            continue;
                        }

                        var originalBoundsRect = boundsData.ChildBounds[control];

                        // Calculate new bounds with rounding for better precision
                        int newLeftPos = (int)Math.Round(originalBoundsRect.X * scaleX);
                        int newTopPos = (int)Math.Round(originalBoundsRect.Y * scaleY);
                        int newWidthVal = (int)Math.Round(originalBoundsRect.Width * scaleX);
                        int newHeightVal = (int)Math.Round(originalBoundsRect.Height * scaleY);

                        // Ensure minimum size (but only if scaling down would make it too small)
                        newWidthVal = Math.Max(newWidthVal, 10);
                        newHeightVal = Math.Max(newHeightVal, 10);

                        // Update control bounds
                        control.SetBounds(newLeftPos, newTopPos, newWidthVal, newHeightVal);

                        // Track maximum extents
                        maxRight = Math.Max(maxRight, control.Right);
                        maxBottom = Math.Max(maxBottom, control.Bottom);

                        // Scale font if available and if control handle is created and control not disposed
                        if (boundsData.ChildFonts.ContainsKey(control) &&
                            !control.IsDisposed &&
                            control.IsHandleCreated)
                        {
                            try
                            {
                                var originalFont = boundsData.ChildFonts[control];
                                float newFontSize = originalFont!.Size * fontScale;

                                // Unterer Grenzwert für Schrift (sollte immer da sein!)
                                newFontSize = Math.Max(newFontSize, 6f);

                                // Create new font instance
                                var newFont = new Font(
                                    originalFont.FontFamily,
                                    newFontSize,
                                    originalFont.Style,
                                    originalFont.Unit);

                                control.Font = newFont;
                            }
                            catch
                            {
                                // Skip font scaling if anything goes wrong
                            }
                        }

                        // Recursively handle child controls
                        if (control is Panel || control is GroupBox || control is TabControl || control is TabPage || control is SplitContainer)
                        {
                            AdjustControlSizes(control);
                        }
                    }
                    catch
                    {
                        // Skip this control if anything goes wrong
                        // z.B. Access violation
                    }
                }

                // Scrollbalken für Formulare, falls nötig
                if (parent is Form containerForm)
                {
                    // Angedocktes MDI-Child benötigt keine Scrollbalken
                    if (containerForm.MdiParent != null && containerForm.Dock == DockStyle.Fill)
                    {
                        containerForm.AutoScroll = false;
                        containerForm.AutoScrollMinSize = Size.Empty;
                        return;
                    }

                    // maxRight and maxBottom come from the scaled children; if they exceed the
                    // client area, the form scrolls with a 10-pixel margin instead of clipping
                    // controls.
                    bool needsHorizontalScroll = maxRight > containerForm.ClientSize.Width;
                    bool needsVerticalScroll = maxBottom > containerForm.ClientSize.Height;

                    if (needsHorizontalScroll || needsVerticalScroll)
                    {
                        containerForm.AutoScroll = true;

                        // Set AutoScrollMinSize to accommodate all controls
                        containerForm.AutoScrollMinSize = new Size(
                            needsHorizontalScroll ? maxRight + 10 : 0,
                            needsVerticalScroll ? maxBottom + 10 : 0);
                    }
                    else
                    {
                        containerForm.AutoScroll = false;
                        containerForm.AutoScrollMinSize = Size.Empty;
                    }
                }
            }
            finally
            {
                parent.ResumeLayout(false);
            }
        }

        /// <summary>
        /// Prüft, ob das Steuerelement als <see cref="AutoAdjustSizeAttribute"/> markiert wurde.
        /// </summary>
        /// <param name="control">Zu prüfendes Steuerelement.</param>
        private static bool HasAutoAdjustSize(Control control)
        {
            var type = control.GetType();
            return type.IsDefined(typeof(AutoAdjustSizeAttribute), inherit: true);
        }

        private static void ResetScrollPosition(Control control)
        {
            if (control is ScrollableControl scrollable && scrollable.AutoScroll)
            {
                try
                {
                    scrollable.AutoScrollPosition = new Point(0, 0);
                }
                catch
                {
                    // Ignore if scroll position can't be reset
                }
            }
        }

        /// <summary>
        /// Sets all stored bounds and fonts back to the values from the initialization.
        /// Self-managed controls without AutoAdjustSize only get their Left back, to match the
        /// scaling.
        /// </summary>
        public static void RestoreOriginalControlSizes(this Control parent)
        {
            if (parent == null || parent.IsDisposed)
                return;

            if (!originalBounds.TryGetValue(parent, out var boundsData))
                return;

            // Suspend layout to prevent flickering
            parent.SuspendLayout();

            try
            {
                // Reset scroll position
                ResetScrollPosition(parent);

                // Restore self-managed controls first
                foreach (var item in boundsData.SelfManagedChildBounds)
                {
                    var control = item.Key;
                    if (control == null || control.IsDisposed)
                        continue;

                    try
                    {
                        var originalBound = item.Value;

                        if (HasAutoAdjustSize(control))
                        {
                            control.SetBounds(
                                originalBound.X,
                                originalBound.Y,
                                originalBound.Width,
                                originalBound.Height);
                        }
                        else
                        {
                            control.Left = originalBound.X;
                        }
                    }
                    catch
                    {
                        // Skip if restoration fails
                    }
                }

                // Restore regular control bounds
                foreach (var item in boundsData.ChildBounds)
                {
                    var control = item.Key;
                    if (control == null || control.IsDisposed)
                        continue;

                    try
                    {
                        // Restore original bounds
                        var originalBound = item.Value;
                        control.SetBounds(
                            originalBound.X,
                            originalBound.Y,
                            originalBound.Width,
                            originalBound.Height);

                        // Restore original font if available
                        if (boundsData.ChildFonts.TryGetValue(control, out var originalFont) &&
                            originalFont != null &&
                            control.IsHandleCreated)
                        {
                            control.Font = new Font(
                                originalFont.FontFamily,
                                originalFont.Size,
                                originalFont.Style,
                                originalFont.Unit);
                        }
                    }
                    catch
                    {
                        // Skip if restoration fails
                    }
                }

                // Reset scroll properties for parent if it's a Form
                if (parent is Form parentForm)
                {
                    parentForm.AutoScroll = false;
                    parentForm.AutoScrollMinSize = Size.Empty;
                }
            }
            catch
            {
                // Ignore any errors during restoration
            }
            finally
            {
                try
                {
                    parent.ResumeLayout(false);
                }
                catch
                {
                    // Ignore layout errors
                }
            }

            // Recursively restore children
            foreach (Control child in parent.Controls)
            {
                if (child == null || child.IsDisposed)
                    continue;

                // Only children with their own stored originals are restored; self-managed
                // controls never have an entry.
                if (child.Controls.Count > 0 && originalBounds.ContainsKey(child))
                {
                    RestoreOriginalControlSizes(child);
                }
            }
        }

            // Neue hilfreiche Methoden:

        public static void ResetToOriginalState(this Control parent)
        {
            AdjustControlSizesOptimized(parent, restoreOriginalFirst: true);
        }

        /// <summary>
        /// Removes only the stored originals for this control and its nested containers; the
        /// controls keep their current scaled bounds and fonts. ChildClosed calls this so closed
        /// forms do not stay referenced by the static dictionary.
        /// </summary>
        public static void ResetControlSizes(this Control parent)
        {
            // Remove from dictionary
            if (originalBounds.ContainsKey(parent))
            {
                originalBounds.Remove(parent);
            }

            // Recursively reset children
            foreach (Control control in parent.Controls)
            {
                if (control.Controls.Count > 0)
                {
                    ResetControlSizes(control);
                }
            }
        }

        // Optional: Method to force re-initialization
        public static void ReinitializeControlSizes(this Control parent)
        {
            ResetControlSizes(parent);
            InitializeControlSizes(parent);
        }
        #endregion
    }
}
