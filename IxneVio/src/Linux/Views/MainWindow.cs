/*
 * Declares the main window's private state: a session and command object assigned after
 * construction, flags and a counter, and cached display data for templates, aliases and mailbox
 * brushes.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// The null! initializer only silences nullable warnings, so this must be assigned before any
    /// member reads it.
    /// </summary>
    private ProfileSession _session = null!;
    private MailCommands _commands = null!;
    private bool _foldersDirty;
    private bool _messagesDirty;
    private bool _selectingFolder;
    private int _expansionSaveVersion;
    private IModuleView? _activeModule;
    private bool _votePromptDone;
    private bool _externalCommandsAttached;
    private bool _showingScope;
    private (MessageSort Sort, bool Ascending)? _collapsedFor;
    private Avalonia.Controls.Templates.IDataTemplate? _compactTemplate;
    private bool _singleLine;
    private IReadOnlyList<Model.MailAccount> _aliasAccounts = [];
    private Func<Model.MailItem, string>? _aliasName;
    private Dictionary<string, IBrush>? _mailboxBrushes;
    /// <summary>
    /// Static, so every MainWindow instance shares one callback.
    /// </summary>
    private static Action<object>? _postCallback;
}
