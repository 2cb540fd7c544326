/*
 * Wraps a settable list of external commands, starting empty rather than null.
 */
using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Model;

public class ExternalCommandList
{
    public List<ExternalCommand> Commands { get; set; } = new();
}
