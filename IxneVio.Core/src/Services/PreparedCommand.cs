/*
 * Bundles an external command with its subject, target and arguments; Display shows only the
 * target for URL commands or empty arguments, and otherwise target, space, arguments.
 */
using System.IO.Compression;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed class PreparedCommand
{
    public Model.ExternalCommand Command { get; init; } = new();
    public string Subject { get; init; } = string.Empty;
    public string Target { get; init; } = string.Empty;
    public string Arguments { get; init; } = string.Empty;
    public bool IsUrl => Command.Kind == Model.ExternalCommandKind.Url;
    public string Display => IsUrl || Arguments.Length == 0 ? Target : Target + " " + Arguments;
}
