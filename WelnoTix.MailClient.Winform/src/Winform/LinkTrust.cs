namespace WelnoTix.MailClient.Winform;

/// <summary>How far the links of a scheme are trusted (<see cref="LinkConfirmDialog.Choice"/>).</summary>
public enum LinkTrust
{
    /// <summary>Zero is the default, so an unset trust falls back to asking.</summary>
    Ask = 0,
    Session = 1,
    Always = 2,
}
