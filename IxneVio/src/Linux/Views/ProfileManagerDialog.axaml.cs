/*
 * Immutable profile row; the default profile displays semibold.
 */
using Avalonia.Media;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed record ProfileRow(string Name, string Storage, bool IsDefault)
{
    /// <summary>
    /// Recomputed from IsDefault on every read.
    /// </summary>
    public FontWeight Weight => IsDefault ? FontWeight.SemiBold : FontWeight.Normal;
}
