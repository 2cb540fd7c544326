namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// Falsch geschriebenes Wort in einem geprüften Text; <see cref="Start"/> und <see cref="End"/>
/// sind Zeichenindizes im Text.
/// </summary>
/// <param name="Start">Startindex im geprüften Text.</param>
/// <param name="Length">Anzahl der gemeldeten Zeichen.</param>
/// <param name="Word">Fehlerhaftes Wort.</param>
/// <param name="Action">Vorgeschlagene Aktion (mit <paramref name="Replacement"/>).</param>
/// <param name="Replacement">Ersatz für das Wort, leer, wenn es keinen gibt.</param>
public readonly record struct SpellingIssue(
    int Start, int Length, string Word, SpellingAction Action, string Replacement)
{
    public int End => Start + Length;
}
