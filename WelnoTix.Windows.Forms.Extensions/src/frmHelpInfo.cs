using System.Drawing;

namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// "So funktioniert die Hilfe": erklärt F1, Inhaltsverzeichnis, Markierung, eigene Notizen und,
/// je nach Hilfe-Datei, den Autoren- bzw. Administratormodus.
/// </summary>
public class frmHelpInfo : Form
{
    public frmHelpInfo(bool authorMode, bool isProjectFile)
    {
        Text = HelpTexts.T("So funktioniert die Hilfe");
        FormBorderStyle = FormBorderStyle.Sizable;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(560, 460);

        var text = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = SystemColors.Window };
        var btnClose = new Button { Text = HelpTexts.T("Schließen"), DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom, AutoSize = true };
        var pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
        btnClose.Location = new Point(pnlButtons.Width - btnClose.Width - 10, 8);
        pnlButtons.Controls.Add(btnClose);
        Controls.Add(text);
        Controls.Add(pnlButtons);
        AcceptButton = btnClose;
        CancelButton = btnClose;

        var sections = new List<(string Title, string Body)>
        {
            ("Hilfe zum aktuellen Feld", "Drücken Sie in einem Fenster F1: Die Hilfe zeigt das Thema zu dem Feld, in dem der Cursor steht. Steht er in keinem bestimmten Feld, erscheint die Hilfe zum Fenster selbst. Über das Menü \"?\" bzw. \"Hilfe\" eines Fensters öffnen Sie das Inhaltsverzeichnis."),
            ("Inhaltsverzeichnis und Suche", "Links stehen alle Themen, geordnet nach Fenstern; darunter die Felder des jeweiligen Fensters. Die Suche findet Themen, deren Name, Hilfetext oder Notizen alle eingegebenen Wörter enthalten. Mit Pfeil nach unten oder Enter springen Sie in die Treffer, Esc leert die Suche bzw. schließt die Hilfe."),
            ("Feld im Fenster zeigen", "Ist das Fenster eines Themas geöffnet, wird das Feld dort mit einem roten Rahmen markiert. Liegt es auf einem anderen Reiter, ist der Reiter umrahmt. Bei Feldern führt der Link unter dem Titel zur Hilfe des ganzen Fensters."),
            ("Bereich in der Anwendung öffnen", "Ist das Häkchen unter dem Inhaltsverzeichnis gesetzt, öffnet die Auswahl eines Themas den zugehörigen Bereich im Programm bzw. holt das Fenster nach vorne. Fenster, die bestimmte Daten brauchen, lassen sich so nicht öffnen."),
            ("Eigene Notizen", "Im unteren Feld können Sie zu jedem Thema eigene Notizen erfassen, auch zu Feldern, für die es noch keine Hilfe gibt. Sie werden beim Wechsel des Themas und beim Schließen automatisch gespeichert und bleiben bei Programm-Updates erhalten. Die Knöpfe rechts oben setzen markierten Text fett bzw. unterstrichen; Internetadressen werden zu anklickbaren Links."),
        };
        // The same distinction as in frmHelp: the project's own file is the shipped help, any other file in author
        // mode belongs to this installation.
        if (isProjectFile)
            sections.Add(("Autorenmodus", "Sie bearbeiten die Hilfe, die mit dem Programm ausgeliefert wird: Hilfetext und Namen sind änderbar, unter dem Titel steht der Schlüssel (Fenster#Feld) des Themas."));
        else if (authorMode)
            sections.Add(("Administrator", "Sie können Hilfetext und Namen für diese Installation ändern. Ein Programm-Update mit neuerem Hilfetext überschreibt Ihre Änderung; eigene Notizen bleiben erhalten."));

        using var bold = new Font(Font, FontStyle.Bold);
        foreach (var (title, body) in sections)
        {
            text.SelectionFont = bold;
            text.AppendText(HelpTexts.T(title) + Environment.NewLine);
            text.SelectionFont = Font;
            text.AppendText(HelpTexts.T(body) + Environment.NewLine + Environment.NewLine);
        }
    }
}
