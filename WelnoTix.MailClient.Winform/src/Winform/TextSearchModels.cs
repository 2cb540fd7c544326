namespace WelnoTix.MailClient.Winform;

/// <summary>Weitersuchen/-ersetzen geht auf einem Textfeld wie auf der Seite (s. <see cref="TextFind.FindAsync"/>).</summary>
public sealed record FindRequest(string Text, bool MatchCase, bool WholeWord);

/// <summary><c>Index</c> ist die Nummer des aktuellen Treffers, <c>-1</c> wenn keiner gefunden wurde.</summary>
public readonly record struct FindOutcome(int Index, int Count, bool Wrapped)
{
    /// <summary>
    /// Index -1 and count 0 mark that nothing was found. Found relies on this.
    /// </summary>
    public static FindOutcome None => new(-1, 0, false);

    public bool Found => Index >= 0;
}
