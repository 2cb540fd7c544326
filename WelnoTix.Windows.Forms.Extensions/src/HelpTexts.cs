/*
 * Translates the help window's own German interface strings into one of six other languages,
 * chosen by HelpStore.Language, which is read again on every call and never cached. T looks a
 * German text up in the table by exact ordinal match and returns the translation for the current
 * language, or the German text itself. AllForms returns the German text together with all its
 * translations. Apply walks a control tree and passes each label, caption, placeholder and tooltip
 * through T, so it only has an effect while those texts still hold their German wording.
 */
namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// Texts of the help system itself: titles, buttons, labels and status texts,
/// written in German in the code and translated through the table below.
/// </summary>
internal static class HelpTexts
{
    /// <summary>
    /// Column order for every array in Texts: the position of a code here is used directly as the
    /// index into each translation array. So every array must list its translations in exactly this
    /// order and have six entries; a shorter array would throw when its language is chosen. German
    /// has no column because it is the dictionary key itself. Any code not in this list gets index
    /// -1 and falls back to German.
    /// </summary>
    private static readonly string[] Codes = ["en", "fr", "ru", "zh", "pl", "hu"];

    // german -> en, fr, ru, zh, pl, hu
    private static readonly Dictionary<string, string[]> Texts = new(StringComparer.Ordinal)
    {
        ["Hilfe"] = ["Help", "Aide", "Справка", "帮助", "Pomoc", "Súgó"],
        ["Hilfethemen"] = ["Help Topics", "Rubriques d'aide", "Разделы справки", "帮助主题", "Tematy pomocy", "Súgótémakörök"],
        ["Hilfe - {0}"] = ["Help - {0}", "Aide - {0}", "Справка - {0}", "帮助 - {0}", "Pomoc - {0}", "Súgó - {0}"],
        ["Hilfe updaten"] = ["Updating help", "Mise à jour de l'aide", "Обновление справки", "正在更新帮助", "Aktualizowanie pomocy", "Súgó frissítése"],
        ["Zu diesem Element gibt es noch keine Hilfe. Unten können Sie eigene Notizen erfassen."] =
            ["There is no help for this item yet. You can add your own notes below.", "Il n'existe pas encore d'aide pour cet élément. Vous pouvez saisir vos propres notes ci-dessous.", "Справки для этого элемента пока нет. Ниже вы можете добавить собственные заметки.", "此项目尚无帮助。您可以在下方添加自己的备注。", "Dla tego elementu nie ma jeszcze pomocy. Poniżej możesz dodać własne notatki.", "Ehhez az elemhez még nincs súgó. Alább saját jegyzeteket rögzíthet."],
        ["Hilfetext zum gewählten Thema (hier bearbeitbar)"] =
            ["Help text for the selected topic (editable here)", "Texte d'aide de la rubrique sélectionnée (modifiable ici)", "Текст справки по выбранной теме (можно редактировать)", "所选主题的帮助文本（可在此编辑）", "Tekst pomocy dla wybranego tematu (można go tu edytować)", "A kiválasztott témakör súgószövege (itt szerkeszthető)"],
        ["Name des Themas im Inhaltsverzeichnis (hier bearbeitbar)"] =
            ["Topic name in the table of contents (editable here)", "Nom de la rubrique dans le sommaire (modifiable ici)", "Название темы в оглавлении (можно редактировать)", "目录中的主题名称（可在此编辑）", "Nazwa tematu w spisie treści (można ją tu edytować)", "A témakör neve a tartalomjegyzékben (itt szerkeszthető)"],
        ["Hilfe (Autorenmodus: wird mit dem Programm ausgeliefert)"] =
            ["Help (author mode: shipped with the program)", "Aide (mode auteur : livrée avec le programme)", "Справка (режим автора: поставляется с программой)", "帮助（作者模式：随程序一起发布）", "Pomoc (tryb autora: dostarczana z programem)", "Súgó (szerzői mód: a programmal együtt kerül kiadásra)"],
        ["Hilfe (Administrator: gilt für diese Installation, ein Update mit neuerem Text überschreibt sie)"] =
            ["Help (administrator: applies to this installation; an update with newer text overwrites it)", "Aide (administrateur : s'applique à cette installation ; une mise à jour avec un texte plus récent la remplace)", "Справка (администратор: действует для этой установки; обновление с более новым текстом заменит её)", "帮助（管理员：适用于此安装，包含较新文本的更新会将其覆盖）", "Pomoc (administrator: dotyczy tej instalacji; aktualizacja z nowszym tekstem ją zastępuje)", "Súgó (rendszergazda: erre a telepítésre vonatkozik; egy újabb szöveget tartalmazó frissítés felülírja)"],
        ["Zur Hilfe der Form \"{0}\""] =
            ["Go to the help for the window \"{0}\"", "Aide de la fenêtre « {0} »", "К справке окна «{0}»", "转到窗口“{0}”的帮助", "Przejdź do pomocy okna „{0}”", "Ugrás a(z) „{0}” ablak súgójára"],
        ["Zur Hilfe von \"{0}\""] =
            ["Go to the help for \"{0}\"", "Aide de « {0} »", "К справке «{0}»", "转到“{0}”的帮助", "Przejdź do pomocy „{0}”", "Ugrás a(z) „{0}” súgójára"],
        ["Die Hilfe konnte nicht gespeichert werden:"] =
            ["The help could not be saved:", "Impossible d'enregistrer l'aide :", "Не удалось сохранить справку:", "无法保存帮助：", "Nie można zapisać pomocy:", "A súgót nem sikerült menteni:"],
        ["Der Bereich konnte nicht geöffnet werden:"] =
            ["The area could not be opened:", "Impossible d'ouvrir la zone :", "Не удалось открыть раздел:", "无法打开该区域：", "Nie można otworzyć obszaru:", "A területet nem sikerült megnyitni:"],
        ["Inhaltsverzeichnis: Themen nach Fenstern geordnet, darunter die Felder des Fensters"] =
            ["Contents: topics by window, with the window's fields below", "Sommaire : rubriques classées par fenêtre, avec les champs de chaque fenêtre en dessous", "Оглавление: темы по окнам, под ними поля окна", "目录：按窗口排列的主题，其下为该窗口的字段", "Spis treści: tematy uporządkowane według okien, pod nimi pola danego okna", "Tartalomjegyzék: ablakok szerint rendezett témakörök, alattuk az ablak mezői"],
        ["Suchen ..."] =
            ["Search ...", "Rechercher ...", "Поиск ...", "搜索 ...", "Szukaj ...", "Keresés ..."],
        ["Themen suchen (Name, Hilfetext und Notizen); Pfeil nach unten oder Enter springt in die Treffer, Esc leert die Suche"] =
            ["Search topics (name, help text and notes); Down arrow or Enter moves to the results, Esc clears the search", "Rechercher des rubriques (nom, texte d'aide et notes) ; Flèche bas ou Entrée passe aux résultats, Échap efface la recherche", "Поиск тем (название, текст справки и заметки); стрелка вниз или Enter — к результатам, Esc очищает поиск", "搜索主题（名称、帮助文本和备注）；按向下键或 Enter 跳到结果，按 Esc 清除搜索", "Wyszukaj tematy (nazwa, tekst pomocy i notatki); strzałka w dół lub Enter przechodzi do wyników, Esc czyści wyszukiwanie", "Témakörök keresése (név, súgószöveg és jegyzetek); a lefelé nyíl vagy az Enter a találatokra ugrik, az Esc törli a keresést"],
        ["So funktioniert die Hilfe (F1)"] =
            ["How the help works (F1)", "Fonctionnement de l'aide (F1)", "Как работает справка (F1)", "帮助的使用方法 (F1)", "Jak działa pomoc (F1)", "A súgó használata (F1)"],
        ["So funktioniert die Hilfe"] =
            ["How the help works", "Fonctionnement de l'aide", "Как работает справка", "帮助的使用方法", "Jak działa pomoc", "A súgó használata"],
        ["Bereich in der Anwendung öffnen"] =
            ["Open area in the application", "Ouvrir la zone dans l'application", "Открывать раздел в программе", "在应用程序中打开该区域", "Otwórz obszar w aplikacji", "Terület megnyitása az alkalmazásban"],
        ["Bei der Auswahl eines Themas den zugehörigen Bereich im Programm öffnen bzw. nach vorne holen"] =
            ["When a topic is selected, open the related area of the program or bring it to the front", "À la sélection d'une rubrique, ouvrir la zone correspondante du programme ou l'afficher au premier plan", "При выборе темы открывать соответствующий раздел программы или выводить его на передний план", "选择主题时，打开程序中的相应区域或将其置于前台", "Po wybraniu tematu otwórz powiązany obszar programu lub przenieś go na pierwszy plan", "Témakör kiválasztásakor a program kapcsolódó területének megnyitása vagy előtérbe hozása"],
        ["Hilfetext zum gewählten Thema"] =
            ["Help text for the selected topic", "Texte d'aide de la rubrique sélectionnée", "Текст справки по выбранной теме", "所选主题的帮助文本", "Tekst pomocy dla wybranego tematu", "A kiválasztott témakör súgószövege"],
        ["Eigene Notizen zum Thema; werden automatisch gespeichert und bleiben bei Updates erhalten"] =
            ["Your own notes on the topic; saved automatically and kept during updates", "Vos notes sur la rubrique ; enregistrées automatiquement et conservées lors des mises à jour", "Собственные заметки по теме; сохраняются автоматически и не теряются при обновлениях", "您对该主题的备注；自动保存，更新时保留", "Własne notatki do tematu; zapisywane automatycznie i zachowywane podczas aktualizacji", "Saját jegyzetek a témakörhöz; automatikusan mentődnek, és frissítéskor megmaradnak"],
        ["Eigene Notizen"] =
            ["My notes", "Mes notes", "Мои заметки", "我的备注", "Moje notatki", "Saját jegyzetek"],
        ["Markierten Text unterstreichen"] =
            ["Underline selected text", "Souligner le texte sélectionné", "Подчеркнуть выделенный текст", "为所选文本加下划线", "Podkreśl zaznaczony tekst", "Kijelölt szöveg aláhúzása"],
        ["Markierten Text fett"] =
            ["Make selected text bold", "Mettre le texte sélectionné en gras", "Выделенный текст полужирным", "将所选文本加粗", "Pogrub zaznaczony tekst", "Kijelölt szöveg félkövérré tétele"],
        ["Zur Hilfe der Form"] =
            ["Go to the window help", "Aide de la fenêtre", "К справке окна", "转到窗口帮助", "Przejdź do pomocy okna", "Ugrás az ablak súgójára"],
        ["Zur Hilfe des ganzen Fensters wechseln"] =
            ["Switch to the help for the whole window", "Passer à l'aide de la fenêtre entière", "Перейти к справке всего окна", "切换到整个窗口的帮助", "Przełącz na pomoc dla całego okna", "Váltás a teljes ablak súgójára"],
        ["Schlüssel des Themas (Fenster#Feld)"] =
            ["Topic key (window#field)", "Clé de la rubrique (fenêtre#champ)", "Ключ темы (окно#поле)", "主题键（窗口#字段）", "Klucz tematu (okno#pole)", "A témakör kulcsa (ablak#mező)"],
        ["Name des Themas im Inhaltsverzeichnis"] =
            ["Topic name in the table of contents", "Nom de la rubrique dans le sommaire", "Название темы в оглавлении", "目录中的主题名称", "Nazwa tematu w spisie treści", "A témakör neve a tartalomjegyzékben"],
        ["Schließen"] =
            ["Close", "Fermer", "Закрыть", "关闭", "Zamknij", "Bezárás"],
        ["Hilfe zum aktuellen Feld"] =
            ["Help for the current field", "Aide sur le champ actif", "Справка по текущему полю", "当前字段的帮助", "Pomoc dla bieżącego pola", "Súgó az aktuális mezőhöz"],
        ["Drücken Sie in einem Fenster F1: Die Hilfe zeigt das Thema zu dem Feld, in dem der Cursor steht. Steht er in keinem bestimmten Feld, erscheint die Hilfe zum Fenster selbst. Über das Menü \"?\" bzw. \"Hilfe\" eines Fensters öffnen Sie das Inhaltsverzeichnis."] =
            ["Press F1 in a window: the help shows the topic for the field containing the cursor. If it is not in a particular field, the help for the window itself appears. The \"?\" or \"Help\" menu of a window opens the table of contents.", "Appuyez sur F1 dans une fenêtre : l'aide affiche la rubrique du champ où se trouve le curseur. S'il n'est dans aucun champ particulier, l'aide de la fenêtre elle-même s'affiche. Le menu « ? » ou « Aide » d'une fenêtre ouvre le sommaire.", "Нажмите F1 в окне: справка покажет тему для поля, в котором находится курсор. Если курсор не находится в определённом поле, откроется справка по самому окну. Меню «?» или «Справка» окна открывает оглавление.", "在窗口中按 F1：帮助会显示光标所在字段的主题。如果光标不在任何特定字段中，则显示该窗口本身的帮助。通过窗口的“?”或“帮助”菜单可打开目录。", "Naciśnij F1 w oknie: pomoc pokaże temat dla pola, w którym znajduje się kursor. Jeśli kursor nie znajduje się w żadnym konkretnym polu, zostanie wyświetlona pomoc dla samego okna. Menu „?” lub „Pomoc” okna otwiera spis treści.", "Nyomja le az F1 billentyűt egy ablakban: a súgó annak a mezőnek a témakörét jeleníti meg, amelyben a kurzor áll. Ha a kurzor nem áll egy adott mezőben, az ablak saját súgója jelenik meg. Az ablak „?” vagy „Súgó” menüje megnyitja a tartalomjegyzéket."],
        ["Inhaltsverzeichnis und Suche"] =
            ["Contents and search", "Sommaire et recherche", "Оглавление и поиск", "目录和搜索", "Spis treści i wyszukiwanie", "Tartalomjegyzék és keresés"],
        ["Links stehen alle Themen, geordnet nach Fenstern; darunter die Felder des jeweiligen Fensters. Die Suche findet Themen, deren Name, Hilfetext oder Notizen alle eingegebenen Wörter enthalten. Mit Pfeil nach unten oder Enter springen Sie in die Treffer, Esc leert die Suche bzw. schließt die Hilfe."] =
            ["On the left are all topics, arranged by window, with the fields of each window below. The search finds topics whose name, help text or notes contain all the words entered. Down arrow or Enter moves to the results; Esc clears the search or closes the help.", "À gauche figurent toutes les rubriques, classées par fenêtre, avec les champs de chaque fenêtre en dessous. La recherche trouve les rubriques dont le nom, le texte d'aide ou les notes contiennent tous les mots saisis. Flèche bas ou Entrée passe aux résultats ; Échap efface la recherche ou ferme l'aide.", "Слева перечислены все темы, упорядоченные по окнам, под ними — поля каждого окна. Поиск находит темы, в названии, тексте справки или заметках которых есть все введённые слова. Стрелка вниз или Enter переходит к результатам, Esc очищает поиск или закрывает справку.", "左侧列出所有主题，按窗口排列，其下为各窗口的字段。搜索会找到名称、帮助文本或备注中包含所有输入词语的主题。按向下键或 Enter 跳到结果，按 Esc 清除搜索或关闭帮助。", "Po lewej stronie znajdują się wszystkie tematy uporządkowane według okien, a pod nimi pola danego okna. Wyszukiwanie znajduje tematy, których nazwa, tekst pomocy lub notatki zawierają wszystkie wprowadzone wyrazy. Strzałka w dół lub Enter przechodzi do wyników; Esc czyści wyszukiwanie lub zamyka pomoc.", "Bal oldalon az összes témakör látható ablakok szerint rendezve, alattuk az adott ablak mezői. A keresés azokat a témaköröket találja meg, amelyek nevében, súgószövegében vagy jegyzeteiben a beírt összes szó szerepel. A lefelé nyíl vagy az Enter a találatokra ugrik; az Esc törli a keresést, illetve bezárja a súgót."],
        ["Feld im Fenster zeigen"] =
            ["Show field in the window", "Afficher le champ dans la fenêtre", "Показ поля в окне", "在窗口中显示字段", "Pokazywanie pola w oknie", "Mező megjelenítése az ablakban"],
        ["Ist das Fenster eines Themas geöffnet, wird das Feld dort mit einem roten Rahmen markiert. Liegt es auf einem anderen Reiter, ist der Reiter umrahmt. Bei Feldern führt der Link unter dem Titel zur Hilfe des ganzen Fensters."] =
            ["If the window of a topic is open, the field is marked there with a red frame. If it is on another tab, the tab is framed. For fields, the link below the title leads to the help for the whole window.", "Si la fenêtre d'une rubrique est ouverte, le champ y est entouré d'un cadre rouge. S'il se trouve sur un autre onglet, c'est l'onglet qui est encadré. Pour les champs, le lien sous le titre mène à l'aide de la fenêtre entière.", "Если окно темы открыто, поле в нём выделяется красной рамкой. Если оно находится на другой вкладке, рамкой выделяется вкладка. Для полей ссылка под заголовком ведёт к справке всего окна.", "如果主题所属的窗口已打开，该字段会以红框标出。如果字段位于另一个选项卡上，则标出该选项卡。对于字段，标题下方的链接可转到整个窗口的帮助。", "Jeśli okno tematu jest otwarte, pole zostaje w nim oznaczone czerwoną ramką. Jeśli znajduje się na innej karcie, obramowana jest karta. W przypadku pól link pod tytułem prowadzi do pomocy dla całego okna.", "Ha egy témakör ablaka meg van nyitva, a mező piros kerettel jelölődik meg benne. Ha másik lapon található, a lap kap keretet. Mezőknél a cím alatti hivatkozás a teljes ablak súgójára vezet."],
        ["Ist das Häkchen unter dem Inhaltsverzeichnis gesetzt, öffnet die Auswahl eines Themas den zugehörigen Bereich im Programm bzw. holt das Fenster nach vorne. Fenster, die bestimmte Daten brauchen, lassen sich so nicht öffnen."] =
            ["If the check box below the table of contents is ticked, selecting a topic opens the related area of the program or brings the window to the front. Windows that need specific data cannot be opened this way.", "Si la case sous le sommaire est cochée, la sélection d'une rubrique ouvre la zone correspondante du programme ou affiche la fenêtre au premier plan. Les fenêtres qui nécessitent des données précises ne peuvent pas être ouvertes ainsi.", "Если флажок под оглавлением установлен, выбор темы открывает соответствующий раздел программы или выводит окно на передний план. Окна, которым нужны определённые данные, так открыть нельзя.", "如果勾选了目录下方的复选框，选择主题时会打开程序中的相应区域或将窗口置于前台。需要特定数据的窗口无法以此方式打开。", "Jeśli pole wyboru pod spisem treści jest zaznaczone, wybranie tematu otwiera powiązany obszar programu lub przenosi okno na pierwszy plan. Okien, które wymagają określonych danych, nie można otworzyć w ten sposób.", "Ha a tartalomjegyzék alatti jelölőnégyzet be van jelölve, egy témakör kiválasztása megnyitja a program kapcsolódó területét, illetve előtérbe hozza az ablakot. Az adott adatokat igénylő ablakok így nem nyithatók meg."],
        ["Im unteren Feld können Sie zu jedem Thema eigene Notizen erfassen, auch zu Feldern, für die es noch keine Hilfe gibt. Sie werden beim Wechsel des Themas und beim Schließen automatisch gespeichert und bleiben bei Programm-Updates erhalten. Die Knöpfe rechts oben setzen markierten Text fett bzw. unterstrichen; Internetadressen werden zu anklickbaren Links."] =
            ["In the lower field you can add your own notes on any topic, even for fields that have no help yet. They are saved automatically when you change topics or close the help and are kept during program updates. The buttons at the top right make selected text bold or underlined; web addresses become clickable links.", "Dans le champ inférieur, vous pouvez saisir vos propres notes sur chaque rubrique, même pour des champs qui n'ont pas encore d'aide. Elles sont enregistrées automatiquement lorsque vous changez de rubrique ou fermez l'aide et sont conservées lors des mises à jour du programme. Les boutons en haut à droite mettent le texte sélectionné en gras ou le soulignent ; les adresses Internet deviennent des liens cliquables.", "В нижнем поле можно добавлять собственные заметки к любой теме, даже к полям, для которых ещё нет справки. Они сохраняются автоматически при смене темы и закрытии справки и не теряются при обновлениях программы. Кнопки справа вверху делают выделенный текст полужирным или подчёркнутым; интернет-адреса становятся ссылками.", "您可以在下方字段中为任何主题添加自己的备注，即使是尚无帮助的字段也可以。切换主题或关闭帮助时会自动保存，程序更新时也会保留。右上角的按钮可将所选文本设为粗体或加下划线；网址会变成可点击的链接。", "W dolnym polu możesz dodawać własne notatki do każdego tematu, również do pól, dla których nie ma jeszcze pomocy. Są one zapisywane automatycznie przy zmianie tematu i zamykaniu pomocy oraz zachowywane podczas aktualizacji programu. Przyciski w prawym górnym rogu pogrubiają lub podkreślają zaznaczony tekst; adresy internetowe stają się klikalnymi linkami.", "Az alsó mezőben bármely témakörhöz rögzíthet saját jegyzeteket, olyan mezőkhöz is, amelyekhez még nincs súgó. Ezek a témakör váltásakor és a súgó bezárásakor automatikusan mentődnek, és a program frissítésekor megmaradnak. A jobb felső gombok félkövérré, illetve aláhúzottá teszik a kijelölt szöveget; az internetcímek kattintható hivatkozásokká válnak."],
        ["Autorenmodus"] =
            ["Author mode", "Mode auteur", "Режим автора", "作者模式", "Tryb autora", "Szerzői mód"],
        ["Sie bearbeiten die Hilfe, die mit dem Programm ausgeliefert wird: Hilfetext und Namen sind änderbar, unter dem Titel steht der Schlüssel (Fenster#Feld) des Themas."] =
            ["You are editing the help that is shipped with the program: help text and names can be changed, and the topic key (window#field) is shown below the title. You edit the language set in the program.", "Vous modifiez l'aide livrée avec le programme : le texte d'aide et les noms sont modifiables, et la clé de la rubrique (fenêtre#champ) figure sous le titre. Vous modifiez la langue définie dans le programme.", "Вы редактируете справку, поставляемую с программой: текст справки и названия можно менять, под заголовком указан ключ темы (окно#поле). Редактируется язык, установленный в программе.", "您正在编辑随程序发布的帮助：帮助文本和名称均可更改，标题下方显示主题键（窗口#字段）。您编辑的是程序中设置的语言。", "Edytujesz pomoc dostarczaną z programem: tekst pomocy i nazwy można zmieniać, a pod tytułem widnieje klucz tematu (okno#pole). Edytowany jest język ustawiony w programie.", "A programmal együtt kiadott súgót szerkeszti: a súgószöveg és a nevek módosíthatók, a cím alatt a témakör kulcsa (ablak#mező) látható. A programban beállított nyelvet szerkeszti."],
        ["Administrator"] =
            ["Administrator", "Administrateur", "Администратор", "管理员", "Administrator", "Rendszergazda"],
        ["Sie können Hilfetext und Namen für diese Installation ändern. Ein Programm-Update mit neuerem Hilfetext überschreibt Ihre Änderung; eigene Notizen bleiben erhalten."] =
            ["You can change help text and names for this installation. A program update with newer help text overwrites your change; your own notes are kept.", "Vous pouvez modifier le texte d'aide et les noms pour cette installation. Une mise à jour du programme avec un texte d'aide plus récent remplace votre modification ; vos notes sont conservées.", "Вы можете изменить текст справки и названия для этой установки. Обновление программы с более новым текстом справки заменит ваши изменения; собственные заметки сохранятся.", "您可以为此安装更改帮助文本和名称。包含较新帮助文本的程序更新会覆盖您的更改；您自己的备注会保留。", "Możesz zmienić tekst pomocy i nazwy dla tej instalacji. Aktualizacja programu z nowszym tekstem pomocy zastąpi Twoje zmiany; własne notatki zostaną zachowane.", "Erre a telepítésre vonatkozóan módosíthatja a súgószöveget és a neveket. Egy újabb súgószöveget tartalmazó programfrissítés felülírja a módosítását; a saját jegyzetek megmaradnak."],
    };

    /// <summary>
    /// The display text of a help text for the current language (German for
    /// de and unknown codes, which also covers untranslated texts).
    /// </summary>
    public static string T(string german)
    {
        // A null language counts as German. Lowercasing with the invariant culture lets "EN" or
        // "Fr" match the lowercase codes, and the result is the same whatever the current culture
        // is.
        var code = (HelpStore.Language ?? "de").ToLowerInvariant();
        // Anything longer than two characters is cut to its first two, so a region or script
        // suffix is dropped: "en-US" becomes "en", "zh-Hans" becomes "zh" and "pl-PL" becomes
        // "pl". "de", "de-AT", an empty string or an unlisted code such as "it" are not in Codes,
        // so IndexOf returns -1.
        var index = Array.IndexOf(Codes, code.Length > 2 ? code[..2] : code);
        // A translation is used only when both the language is known and the exact German string
        // is a key; the match is ordinal, so case, spacing and punctuation must be identical.
        // Otherwise the German input comes back unchanged, which also covers texts missing from
        // the table. Placeholders stay in place for the caller to fill: with "pl", "Hilfe - {0}"
        // yields "Pomoc - {0}", which is then formatted with the topic name.
        return index >= 0 && Texts.TryGetValue(german, out var translations)
            ? translations[index]
            : german;
    }

    /// <summary>
    /// The German text and its translations.
    /// </summary>
    public static IEnumerable<string> AllForms(string german)
        => Texts.TryGetValue(german, out var translations)
            ? translations.Prepend(german)
            : [german];

    /// <summary>
    /// Translates the visible texts in the help window: labels, buttons,
    /// search box, tooltips. Text boxes keep their contents.
    /// </summary>
    public static void Apply(Control root, ToolTip? toolTip)
    {
        // Only an exact "de", ignoring case, skips the walk. A null language or a variant such as
        // "de-CH" still walks the whole tree, but there T falls back to German, so every text is
        // written back unchanged.
        if (string.Equals(HelpStore.Language, "de", StringComparison.OrdinalIgnoreCase))
        {
            return;  // nothing to change: the German text is the basis
        }

        // TextBoxBase covers both TextBox and RichTextBox, whose Text is content such as the help
        // text or the user's notes rather than a label. Translating it could replace content that
        // happens to match a key, so only the Text of other controls is translated.
        if (root is not TextBoxBase)
        {
            // The root may be the help form itself, so its caption is translated too, for example
            // "Hilfe" becomes "Справка" for "ru". A text that is not a German key, such as one
            // already translated by an earlier call, comes back unchanged, so running Apply twice
            // changes nothing further.
            root.Text = T(root.Text);
        }
        // A TextBox is skipped for Text above but still has its placeholder translated, because
        // that hint is not user content: "Suchen ..." becomes "Search ..." for "en". An empty
        // placeholder is not a key, so it stays empty.
        if (root is TextBox box)
        {
            box.PlaceholderText = T(box.PlaceholderText);
        }
        // A null ToolTip is allowed; in that case tooltips are left alone for the whole tree,
        // since the same value is passed down to every child.
        if (toolTip is not null)
        {
            // GetToolTip returns the text currently registered for this control on this ToolTip
            // component; controls without a tooltip have none to translate.
            var tip = toolTip.GetToolTip(root);
            // Controls with no tooltip are skipped so that no empty tooltip entry is registered
            // for them.
            if (!string.IsNullOrEmpty(tip))
            {
                // SetToolTip replaces the existing entry for the control, so the German tooltip is
                // overwritten rather than added to. For example, with "hu", "Markierten Text fett"
                // becomes "Kijelölt szöveg félkövérré tétele".
                toolTip.SetToolTip(root, T(tip));
            }
        }
        // Depth-first: the parent is translated before its children, and nested panels, group
        // boxes and tab pages are reached through their own Controls collections. Items of a
        // ToolStrip or MenuStrip live in its Items collection, not Controls, so this walk does not
        // reach them.
        foreach (Control child in root.Controls)
        {
            // The language check at the top repeats for each child; the language is not expected
            // to change during one walk, so every control is treated the same way.
            Apply(child, toolTip);
        }
    }
}
