/*
 * Lets the user edit a text list that maps postal codes or place names to area codes, and hands
 * the accepted text back through AreaCodes. Close(true) means accepted and Close(false) means
 * cancelled. The constructor that takes a string does all the wiring; the parameterless one only
 * loads the layout. The default button replaces the box contents, asking first if it holds text.
 * OK checks the text with PhoneAreaCodes.Parse and only stores it and closes when no line fails.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AreaCodesWindow : Window
{
    private const string DefaultListText =
        "# Postleitzahl oder Ort = Ortsvorwahl (ohne 0). Gilt für Nummern ohne Vorwahl in Quellen mit „Spalten für PLZ/Ort“.\n"
        + "1010-1239 = 1\n"
        + "Wien = 1\n"
        + "8010, 8020, 8036, 8041, 8042, 8043, 8045, 8051, 8052, 8053, 8054, 8055 = 316\n"
        + "Graz = 316\n"
        + "4020, 4030, 4040 = 732\n"
        + "Linz = 732\n"
        + "5020, 5023, 5026 = 662\n"
        + "Salzburg = 662\n"
        + "6020, 6080 = 512\n"
        + "Innsbruck = 512\n"
        + "9020 = 463\n"
        + "Klagenfurt, Klagenfurt am Wörthersee = 463\n"
        + "9500 = 4242\n"
        + "Villach = 4242\n"
        + "3100 = 2742\n"
        + "St. Pölten, Sankt Pölten = 2742\n"
        + "4600 = 7242\n"
        + "Wels = 7242\n"
        + "4400 = 7252\n"
        + "Steyr = 7252\n"
        + "2700 = 2622\n"
        + "Wiener Neustadt = 2622\n"
        + "7000 = 2682\n"
        + "Eisenstadt = 2682\n"
        + "6900 = 5574\n"
        + "Bregenz = 5574\n"
        + "6850 = 5572\n"
        + "Dornbirn = 5572\n"
        + "6800 = 5522\n"
        + "Feldkirch = 5522\n"
        + "8700 = 3842\n"
        + "Leoben = 3842\n"
        + "3500 = 2732\n"
        + "Krems, Krems an der Donau = 2732\n"
        + "2500 = 2252\n"
        + "Baden = 2252\n"
        + "2340 = 2236\n"
        + "Mödling = 2236\n"
        + "3300 = 7472\n"
        + "Amstetten = 7472\n"
        + "6330 = 5372\n"
        + "Kufstein = 5372";

    /// <summary>
    /// This is set only by the constructor and by a successful OK, so after a cancel it still holds
    /// the text that was passed in.
    /// </summary>
    public string AreaCodes { get; private set; } = string.Empty;

    public AreaCodesWindow()
    {
        InitializeComponent();
    }

    public AreaCodesWindow(string areaCodes) : this()
    {
        AreaCodes = areaCodes;
        UiText.Apply(this);
        // Line endings are normalized to "\n" so the box shows the same form that OK stores.
        AreaCodesBox.Text = areaCodes.Replace("\r\n", "\n");
        DefaultButton.Click += async (_, _) => await DefaultAsync();
        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);
        // Der Fokus soll oben anfangen, nicht am Ende einer langen Liste.
        Opened += (_, _) =>
        {
            AreaCodesBox.CaretIndex = 0;
            AreaCodesBox.Focus();
        };
    }

    private async Task DefaultAsync()
    {
        // Whitespace-only text counts as empty, so replacing it asks no question.
        var dirty = (AreaCodesBox.Text ?? string.Empty).Trim().Length > 0;
        if (dirty && !await Dialogs.ConfirmAsync(
                this, Title ?? string.Empty,
                L.T("Die Liste durch die Standardliste ersetzen? Eigene Einträge gehen dabei verloren.")))
            return;
        AreaCodesBox.Text = DefaultListText.Replace("\r\n", "\n");
    }

    private async Task OkAsync()
    {
        // Erst wenn alles stimmt, das Fenster schließen.
        var text = AreaCodesBox.Text ?? string.Empty;
        var parsed = PhoneAreaCodes.Parse(text);
        if (parsed.Errors.Count > 0)
        {
            // At most the first ten bad lines are shown to keep the dialog short. The window stays
            // open with focus back in the box.
            await Dialogs.InfoAsync(
                this, Title ?? string.Empty,
                L.T("Diese Zeilen werden nicht verstanden (Format „PLZ oder Ort = Vorwahl“):") + "\n"
                + string.Join("\n", parsed.Errors.Take(10)));
            AreaCodesBox.Focus();
            return;
        }
        // Only the end is trimmed, so leading blank lines or spaces are kept as typed.
        AreaCodes = text.Replace("\r\n", "\n").TrimEnd();
        Close(true);
    }
}
