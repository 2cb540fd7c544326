using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Ergebnis einer Auswahl: der gewählte Outlook-Eintrag und ob er
/// als Anhang übernommen wird.</summary>
public sealed record OutlookItemChoice(OutlookItemRow Row, bool AsAttachment);
