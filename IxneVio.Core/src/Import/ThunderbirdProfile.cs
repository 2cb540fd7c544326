namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>One Thunderbird profile (from profiles.ini).</summary>
public sealed record ThunderbirdProfile(string Name, string Folder, bool IsDefault, int Root);
