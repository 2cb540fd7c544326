namespace WelnoTix.Localization.WinForms;

/// <summary>
/// A control that holds texts of its own beyond <see cref="System.Windows.Forms.Control.Text"/>
/// (tab names, captions it draws itself) and translates them when <see cref="Localizer.Apply"/> reaches it.
/// </summary>
public interface ILocalizable
{
    /// <summary>Translates the control's own texts with <paramref name="translate"/> (German text in, shown text out).</summary>
    void Localize(Func<string, string> translate);
}
