using Avalonia.Controls;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Terminfenster: Ribbon, Adressfelder, Zeit- und Ortfeld,
/// Formatleiste, Nachrichtentext.
/// </summary>
public partial class AppointmentWindow : Window
{
}
