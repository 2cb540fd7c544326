using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Ein Bereich des Hauptfensters (E-Mail, Kalender, Kontakte, Aufgaben, Notizen): das Hauptfenster
/// schaltet zwischen ihnen um und reicht Suche, Neu, Tasten und Änderungen an den aktiven weiter.
/// </summary>
public interface IModuleView
{
    /// <summary>Der Bereich, den diese Ansicht zeigt.</summary>
    AppModule Module { get; }

    /// <summary>Einmal nach dem Öffnen des Hauptfensters.</summary>
    void Initialize(MainForm host);

    /// <summary>Der Bereich wird sichtbar.</summary>
    void OnActivated();

    /// <summary>Änderungen aus dem Speicher oder der Synchronisation.</summary>
    void OnChanges(IReadOnlyList<ChangeEntry> changes);

    /// <summary>Tastenkürzel des Bereichs; <c>true</c>, wenn er sie behandelt hat.</summary>
    bool HandleKey(Keys keyData);

    /// <summary>Ein Element des Bereichs zeigen.</summary>
    void ShowItem(string itemId);

    /// <summary>Suche aus dem Suchfeld des Hauptfensters.</summary>
    void Search(string text);

    /// <summary>Neues Element dieses Bereichs.</summary>
    void NewItem();

    /// <summary>Die wählbaren Suchbereiche.</summary>
    string[] SearchScopeNames { get; }

    /// <summary>Der gewählte Suchbereich.</summary>
    int SearchScopeIndex { get; }

    /// <summary>Der Suchbereich hat sich im Bereich selbst geändert.</summary>
    event EventHandler? SearchScopeChanged;

    void SetSearchScopeIndex(int index);

    /// <summary>Die an- und abwählbaren Suchfelder, je eines pro Bit in <see cref="SearchFields"/>.</summary>
    string[] SearchFieldNames { get; }

    int SearchFields { get; }

    void SetSearchFields(int fields);
}
