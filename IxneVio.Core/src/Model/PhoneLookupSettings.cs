using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// Einstellungen für die Telefonnummern-Suche. Der Nutzer beschreibt die eigene
/// Landes- und Netzvorwahl sowie die internationalen Präfixe; die Zuordnung
/// „Ort → Ortsvorwahl“ pflegt er als eigene Tabelle. Die Quellen werden
/// aus dem Konto abgeleitet (Kontakte + Kalender).
/// </summary>
public class PhoneLookupSettings
{
    /// <summary>Landesvorwahl des Nutzers ohne führendes Plus (z. B. 43).</summary>
    public string CountryCode { get; set; } = "43";
    /// <summary>Eigene Netzvorwahl als Rückfall (z. B. 1, 316).</summary>
    public string AreaCode { get; set; } = string.Empty;
    /// <summary>Internationaler Präfix (z. B. 00 oder 011).</summary>
    public string InternationalPrefix { get; set; } = "00";
    /// <summary>Trunk-Präfix (z. B. 0 oder 08).</summary>
    public string TrunkPrefix { get; set; } = "0";
    /// <summary>Durchwahlen (E, Ext) mit übernehmen.</summary>
    public bool MatchExtensions { get; set; } = true;

    /// <summary>Zuordnung Postleitzahl/Ort → Ortsvorwahl (ohne Vorwahl-0), eine Zeile je Zuordnung.</summary>
    public string AreaCodes { get; set; } =
        "# Postleitzahl oder Ort = Ortsvorwahl (ohne 0). Gilt für Nummern ohne Vorwahl in Quellen mit „Spalten für PLZ/Ort“.\n"
        + "1010-1239 = 1\nWien = 1\n"
        + "8010, 8020, 8036, 8041, 8042, 8043, 8045, 8051, 8052, 8053, 8054, 8055 = 316\nGraz = 316\n"
        + "4020, 4030, 4040 = 732\nLinz = 732\n"
        + "5020, 5023, 5026 = 662\nSalzburg = 662\n"
        + "6020, 6080 = 512\nInnsbruck = 512\n"
        + "9020 = 463\nKlagenfurt, Klagenfurt am Wörthersee = 463\n"
        + "9500 = 4242\nVillach = 4242\n"
        + "3100 = 2742\nSt. Pölten, Sankt Pölten = 2742\n"
        + "4600 = 7242\nWels = 7242\n"
        + "4400 = 7252\nSteyr = 7252\n"
        + "2700 = 2622\nWiener Neustadt = 2622\n"
        + "7000 = 2682\nEisenstadt = 2682\n"
        + "6900 = 5574\nBregenz = 5574\n"
        + "6850 = 5572\nDornbirn = 5572\n"
        + "6800 = 5522\nFeldkirch = 5522\n"
        + "8700 = 3842\nLeoben = 3842\n"
        + "3500 = 2732\nKrems, Krems an der Donau = 2732\n"
        + "2500 = 2252\nBaden = 2252\n"
        + "2340 = 2236\nMödling = 2236\n"
        + "3300 = 7472\nAmstetten = 7472\n"
        + "6330 = 5372\nKufstein = 5372";

    /// <summary>Je Konto abgeleitete Quellen (Kontakte, Kalender …) mit Spaltenzuweisung.</summary>
    public List<PhoneSource> Sources { get; set; } = new();
}
