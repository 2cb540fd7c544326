/*
 * Flags naming which settings parts an import overwrites; values combine bitwise, so one import
 * can replace several parts.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;
/// <summary>Which parts an import overwrites.</summary>
[Flags]
public enum SettingsParts
{
    None = 0,
    Accounts = 1,
    Signatures = 2,
    Templates = 4,
    Rules = 8,
    Categories = 16,
    Salutations = 32,
    Options = 64,
    /// <summary>
    /// 127 equals 1+2+4+8+16+32+64, so All sets every part's bit.
    /// </summary>
    All = 127
}
