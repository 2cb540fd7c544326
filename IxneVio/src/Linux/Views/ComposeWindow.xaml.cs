/*
 * Declares only the private state of a partial Avalonia window: a readonly session, optional
 * helpers, flags, counters and cached values.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using System;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow : Window
{
    /// <summary>
    /// Readonly, so only a constructor or field initializer of this class can assign it.
    /// </summary>
    private readonly ProfileSession _session;
    private SignatureChooser? _chooser;
    private AddressBook? _addressBook;
    private bool _reply;
    private bool _signatureChosen;
    /// <summary>
    /// Has no initializer, so it starts at zero, like the other int fields.
    /// </summary>
    private int _signatureRequest;
    private AddressInfo? _replyTo;
    private bool _readReceipt;
    private bool _deliveryReceipt;
    private bool _dirty;
    private bool _sending;
    private bool _closeConfirmed;
    private bool _ready;
    private bool _fromChosenByUser;
    private bool _settingFrom;
    private string? _senderRecipients;
    private int _senderRequest;
    private bool _focusBody;
    private bool _greetingsEnabled;
    private bool _greetingsDetached;
    private int _greetingVersion;
    /// <summary>
    /// Starts at DateTime.MinValue, the earliest value a DateTime can hold.
    /// </summary>
    private DateTime _painterClick = DateTime.MinValue;
    private string? _quoteSender;
    private bool _quoteHasImages;
    private bool _updatingFont;
}
