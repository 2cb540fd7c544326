using WelnoTix.Attributes;
using WelnoTix.ObjectExtensions;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using OfficeOpenXml;
using System.IO;
using System.Diagnostics;
using System.Text.Json;
using System.Reflection;
using System.Linq;
using OfficeOpenXml.Style;
using System;

namespace WelnoTix.WinForm.Controls
{
	public static class ListViewFunctions
    {
        private static List<string> emptyStringList = new();

        /// <summary>
        /// Pro ColumnHeader-Objekt der Tooltip-Text des Spaltenkopfes, unabhängig
        /// davon ob er aus einem ListViewHeader-Attribut stammt oder
        /// manuell am Header gesetzt wurde.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.Forms.ColumnHeader, string> columnToolTips = new();

        /// <summary>
        /// Liefert den Tooltip dieses Spalten-Titels.
        /// <see langword="null"/>, wenn keiner gesetzt ist.
        /// </summary>
        public static string? GetToolTip(this System.Windows.Forms.ColumnHeader? column)
            => column != null && columnToolTips.TryGetValue(column, out var text) ? text : null;

        /// <summary>
        /// Setzt oder löscht (<see langword="null"/> oder leer) den Tooltip
        /// dieses Spalten-Titels.
        /// </summary>
        public static void SetToolTip(this System.Windows.Forms.ColumnHeader? column, string? text)
        {
            if (column == null)
                return;
            columnToolTips.Remove(column);
            if (!string.IsNullOrEmpty(text))
                columnToolTips.Add(column, text);
        }

        /// <summary>
        /// Liest den Wert der Eigenschaft <c>ToolTip</c> des <see cref="ListViewHeader"/>-Attributs,
        /// sofern vorhanden.
        /// </summary>
        private static string? GetHeaderToolTip(ListViewHeader? header)
            => header?.GetType().GetProperty("ToolTip")?.GetValue(header) as string;

        public static void DeselectAll(this System.Windows.Forms.ListView lv)
        {
            foreach (System.Windows.Forms.ListViewItem item in lv.Items)
            {
                item.Selected = false;
            }
        }

        public static void Clear(this SearchableListView lv)
        {
            lv.lvData.Clear();
        }

        // Fill our listview with a single column from a stringlist.
        public static void FromStringList(this System.Windows.Forms.ListView lv, List<string> lines)
        {
            lv.View = System.Windows.Forms.View.Details;
            lv.Items.Clear();
            lv.Columns.Clear();
            lv.HideSelection = false;
            lv.FullRowSelect = true;
            lv.Columns.Add(new System.Windows.Forms.ColumnHeader());
            foreach (string line in lines)
            {
                lv.Items.Add(new System.Windows.Forms.ListViewItem(line));
            }

        }

        /// <summary>
        /// Breitenlimit für Spalten, wenn kein maxColWidth angegeben ist.
        /// </summary>
        public const int DefaultMaxColWidth = 300;

        /// <summary>
        /// Pixel-Abstand zwischen dem Spalten-Text und dem Spaltenrand,
        /// der hinzuzurechnen ist, wenn man von einem Text-Mass auf eine
        /// Spaltenbreite kommt.
        /// </summary>
        private const int ColumnPadding = 20;

        /// <summary>
        /// Pro Spalte werden höchstens so viele der längsten Texte
        /// für die Breitenmessung vorgehalten.
        /// </summary>
        private const int MeasureCandidatesPerColumn = 25;

        /// <summary>
        /// Lädt ein bereits sortiertes <see cref="IOrderedEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">Datentyp der Zeilen</typeparam>
        /// <param name="lv">ListView-Objekt, in das die Daten geladen werden.</param>
        /// <param name="lines">Zeilen; werden zu einer Liste umgewandelt.</param>
        /// <param name="maxColWidth">Maximale Spaltenbreite in px, 0 für <see cref="DefaultMaxColWidth"/></param>
        /// <param name="captions">Bei Angabe werden keine Spalten aus den Eigenschaften angelegt.</param>
        /// <param name="autoSize">Breite des ListView automatisch entsprechend der Spaltenbreite anpassen</param>
        /// <param name="IdIsTag">Id-Spalte als Datenkennung setzen</param>
        /// <param name="ShowLineFinder">Jede zweite Zeile einfärben</param>
        /// <param name="shownFields">Namen der anzuzeigenden Eigenschaften, idealerweise anhand von <c>nameof(XYZ.SomeProperty)</c>; leer für alle</param>
        /// <param name="showId">Ohne Wirkung; die Id-Spalte bleibt ausgenommen.</param>
        public static void FromObjectList<T>(this System.Windows.Forms.ListView lv, IOrderedEnumerable<T> lines, int maxColWidth = 0, List<string>? captions = null, bool autoSize = false, bool IdIsTag = true, bool ShowLineFinder = false, List<string>? shownFields = null, bool showId = false)
            => FromObjectList(lv, lines.ToList(), maxColWidth, captions, autoSize, IdIsTag, ShowLineFinder, shownFields ?? new(), false, null);

        /// <summary>
        /// Lädt ein <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">Datentyp der Zeilen</typeparam>
        /// <param name="lv">ListView-Objekt, in das die Daten geladen werden.</param>
        /// <param name="lines">Zeilen; werden zu einer Liste umgewandelt.</param>
        /// <param name="maxColWidth">Maximale Spaltenbreite in px, 0 für <see cref="DefaultMaxColWidth"/></param>
        /// <param name="captions">Bei Angabe werden keine Spalten aus den Eigenschaften angelegt.</param>
        /// <param name="autoSize">Breite des ListView automatisch entsprechend der Spaltenbreite anpassen</param>
        /// <param name="IdIsTag">Id-Spalte als Datenkennung setzen</param>
        /// <param name="ShowLineFinder">Jede zweite Zeile einfärben</param>
        /// <param name="shownFields">Namen der anzuzeigenden Eigenschaften, idealerweise anhand von <c>nameof(XYZ.SomeProperty)</c>; leer für alle</param>
        /// <param name="showId">Ohne Wirkung; die Id-Spalte bleibt ausgenommen.</param>
        public static void FromObjectList<T>(this System.Windows.Forms.ListView lv, IEnumerable<T> lines, int maxColWidth = 0, List<string>? captions = null, bool autoSize = false, bool IdIsTag = true, bool ShowLineFinder = false, List<string>? shownFields = null, bool showId = false)
            => FromObjectList(lv, lines.ToList(), maxColWidth, captions, autoSize, IdIsTag, ShowLineFinder, shownFields ?? new(), false, null);

        /// <summary>
        /// Füllt die ListView aus den öffentlichen Eigenschaften der Objekte. Die erste angezeigte Eigenschaft
        /// wird zum Item-Text, alle weiteren zu Sub-Items. Eigenschaften mit IsTag-Attribut (bzw. Id) werden zum Tag.
        /// Die Spalten werden aus dem ersten Objekt abgeleitet, sofern keine captions angegeben sind.
        /// </summary>
        /// <param name="progress">Erhält während des Ladens Fortschrittstexte.</param>
        public static void FromObjectList<T>(this System.Windows.Forms.ListView lv, List<T> lines, int maxColWidth = 0, List<string>? captions = null, bool autoSize = false, bool IdIsTag = true, bool ShowLineFinder = false, List<string>? shownFields = null, bool showId = false, Action<string>? progress = null)
        {
            shownFields ??= new();
            int width = 0;
            var progressWatch = Stopwatch.StartNew();

            void ReportProgress(string text, bool force = false)
            {
                // Reports without force are limited to one per 200 ms, so the per-row loop does
                // not flood the callback. Forced reports always go through and reset the timer.
                if (progress == null || !force && progressWatch.ElapsedMilliseconds < 200)
                    return;
                progressWatch.Restart();
                progress(text);
            }

            lv.BeginUpdate();
            lv.View = System.Windows.Forms.View.Details;
            lv.Items.Clear();
            lv.Columns.Clear();
            lv.HideSelection = false;
            lv.FullRowSelect = true;
            if (lines == null || lines.Count == 0)
            {
                lv.EndUpdate();
                return;
            }
            // The ShowDeletedInList check and the column headers come from the first row's runtime
            // type only. Later rows of other types get their own RowLayout, but their cells are
            // still placed under these headers.
            bool showDeleted = lines[0]!.GetType().GetCustomAttributes(typeof(ShowDeletedInList), true).Any();
            var layouts = new Dictionary<Type, RowLayout>();
            var firstLayout = RowLayout.Create(lines[0]!.GetType(), shownFields, IdIsTag, showId, showDeleted);
            layouts[lines[0]!.GetType()] = firstLayout;
            if (captions == null)
            {
                var columnFields = new List<PropertyInfo>();
                if (firstLayout.FirstColumn != null)
                    columnFields.Add(firstLayout.FirstColumn);
                columnFields.AddRange(firstLayout.SubItemFields.Select(x => x.Field));
                foreach (var field in columnFields)
                {
                    try
                    {
                        var column = new System.Windows.Forms.ColumnHeader();
                        var header = field.GetCustomAttributes(typeof(ListViewHeader), true).FirstOrDefault() as ListViewHeader;
                        column.Text = header != null ? header.Captíon : field.Name;
                        column.Tag = field.Name;
                        var toolTip = GetHeaderToolTip(header);
                        if (!string.IsNullOrEmpty(toolTip))
                            column.SetToolTip(toolTip);
                        // Alignment is taken from the first row's value. If that value is null,
                        // the column keeps the default left alignment even when later rows hold
                        // numbers.
                        var value = field.GetValue(lines[0]);
                        if (value != null)
                        {
                            var valueType = value.GetType();
                            if (valueType == typeof(decimal) || valueType == typeof(int) || valueType == typeof(float))
                                column.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
                            if (valueType == typeof(bool))
                                column.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                        }
                        lv.Columns.Add(column);
                    }
                    catch (Exception)
                    {
                        // Spalte wird ausgelassen
                    }
                }
            }
            var items = new List<System.Windows.Forms.ListViewItem>(lines.Count);
            foreach (var line in lines)
            {
                try
                {
                    var type = line!.GetType();
                    if (!layouts.TryGetValue(type, out var layout))
                    {
                        layout = RowLayout.Create(type, shownFields, IdIsTag, showId, showDeleted);
                        layouts[type] = layout;
                    }
                    var item = new System.Windows.Forms.ListViewItem();
                    // Tag is stored as text, even for an int Id, because ShowItem and
                    // GetSelectedTag compare and parse it as a string.
                    foreach (var tagField in layout.TagFields)
                        item.Tag = CellText(tagField.GetValue(line));
                    if (layout.FirstColumn != null)
                        item.Text = CellText(layout.FirstColumn.GetValue(line));
                    foreach (var (field, isPassword) in layout.SubItemFields)
                    {
                        try
                        {
                            item.SubItems.Add(isPassword ? "*********" : CellText(field.GetValue(line)));
                        }
                        catch (Exception)
                        {
                            // Zelle wird ausgelassen
                        }
                    }
                    // items.Count is the number of rows accepted so far, so skipped rows do not
                    // break the alternating shading. Rows 0, 2, 4 and so on are the ones shaded.
                    if (ShowLineFinder && items.Count % 2 == 0)
                    {
                        item.BackColor = System.Drawing.Color.LightGray;
                    }
                    items.Add(item);
                }
                catch (Exception)
                {
                    // Zeile wird ausgelassen
                }
                ReportProgress($"Bereite Zeilen vor: {items.Count} / {lines.Count}");
            }
            // Items are added in blocks of 10000 so progress can be reported between blocks. For
            // example, 25000 rows give three AddRange calls of 10000, 10000 and 5000.
            for (int start = 0; start < items.Count; start += 10000)
            {
                int count = Math.Min(10000, items.Count - start);
                lv.Items.AddRange(items.GetRange(start, count).ToArray());
                ReportProgress($"Füge Zeilen ein: {start + count} / {items.Count}", true);
            }
            // The move happens after the items exist, because MoveIdColumnToFirst rearranges both
            // the headers and the sub-items of every row.
            if (showId)
                lv.MoveIdColumnToFirst();
            // Column sizing runs after EndUpdate so the measured state matches what the control
            // will paint. If the handle does not exist yet or the list is hidden, the measurement
            // is deferred.
            lv.EndUpdate();
            ReportProgress("Berechne Spaltenbreiten ...", true);
            lv.AutoSizeColumns(items, maxColWidth);
            if (autoSize)
            {
                foreach (System.Windows.Forms.ColumnHeader col in lv.Columns)
                    width += col.Width;
                // The extra Columns.Count adds about one pixel per column divider, and
                // ColumnPadding leaves room for the border.
                lv.Width = width + lv.Columns.Count + ColumnPadding;
            }
            if (lv.IsHandleCreated && lv.Items.Count > 0)
                lv.Items[0].EnsureVisible();
        }

        /// <summary>
        /// Layout-Entscheidung für einen Laufzeit-Typ, abgeleitet aus den Attributen
        /// <see cref="WelnoTix.Attributes.ExcludeFromListView"/>, <see cref="WelnoTix.Attributes.IsTag"/>
        /// und <see cref="WelnoTix.Attributes.Password"/> sowie den Aufrufer-Argumenten.
        /// Wird pro Typ einmal erstellt, damit die Reflection nicht für jede Zeile erneut läuft.
        /// </summary>
        private sealed class RowLayout
        {
            public List<PropertyInfo> TagFields { get; } = new();
            public PropertyInfo? FirstColumn { get; private set; }
            public List<(PropertyInfo Field, bool IsPassword)> SubItemFields { get; } = new();

            public static RowLayout Create(Type type, List<string> shownFields, bool idIsTag, bool showId, bool showDeleted)
            {
                // The bitwise | binds tighter than &&, so each line reads "(name is not ID) or
                // showId". ID is hidden unless showId is set, and DELETED is hidden unless the row
                // type carries ShowDeletedInList.
                bool StandardShown(PropertyInfo field)
                    => field.Name.ToUpper() != "ID" | showId
                    && field.Name.ToUpper() != "DELETED" | showDeleted;

                var layout = new RowLayout();
                var properties = type.GetProperties();
                foreach (var field in properties)
                {
                    // Tag kommt aus dem IsTag-Attribut oder der Spalte Id
                    if (field.GetCustomAttributes(typeof(WelnoTix.Attributes.IsTag), true).Any() || idIsTag && field.Name.ToUpper() == "ID")
                        layout.TagFields.Add(field);
                }
                // First column and sub item columns are based
                // on public properties. If a shownFields list is given, the
                // columns for properties in the list are used. If not the properties
                // are used that are not tagged with the ExcludeFromListView.
                int firstStd = properties.Length;
                // The first property that passes the filter becomes the item text. Sub-items are
                // only searched after it, so column order follows GetProperties order, not the
                // order of shownFields.
                for (int i = 0; i < properties.Length; i++)
                {
                    var field = properties[i];
                    if
                    (
                        shownFields.Count > 0 && shownFields.Contains(field.Name)
                        || shownFields.Count == 0 && !field.GetCustomAttributes(typeof(ExcludeFromListView), true).Any() && StandardShown(field)
                    )
                    {
                        layout.FirstColumn = field;
                        firstStd = i;
                        break;
                    }
                }
                // If no property qualifies, firstStd stays at properties.Length, FirstColumn stays
                // null and this loop does not run, so the row gets no text columns.
                for (int i = firstStd + 1; i < properties.Length; i++)
                {
                    var field = properties[i];
                    if
                    (
                        shownFields.Count > 0 && shownFields.Contains(field.Name)
                        || shownFields.Count == 0 && field.GetCustomAttributes<ExcludeFromListView>(true).Any() == false && StandardShown(field)
                    )
                    {
                        layout.SubItemFields.Add((field, field.GetCustomAttributes(typeof(Password), true).Any()));
                    }
                }
                return layout;
            }
        }

        /// <summary>
        /// Zustand der Spaltenbreiten-Anpassung pro ListView.
        /// </summary>
        private sealed class ColumnSizingState
        {
            public int MaxColWidth;

            /// <summary>
            /// <c>true</c>, solange eine Messung nachgeholt werden muss, weil die ListView
            /// noch kein Handle hatte oder nicht sichtbar war.
            /// </summary>
            public bool Pending;

            /// <summary>
            /// <c>true</c>, solange bereits ein <c>BeginInvoke</c> für die Nachholung aussteht.
            /// </summary>
            public bool Scheduled;

            public bool Hooked;

            /// <summary>
            /// Liefert die Breite (px) für den Spaltenkopf,
            /// oder <c>-1</c>, wenn stattdessen die Textbreite des Titels gemessen werden soll.
            /// </summary>
            public Func<System.Windows.Forms.ColumnHeader, int>? HeaderWidth;

            /// <summary>
            /// Wird nach jeder angewendeten Spaltenbreiten-Messung aufgerufen.
            /// </summary>
            public Action? AfterAutoSize;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.Forms.ListView, ColumnSizingState> sizingStates = new();

        private static ColumnSizingState GetSizingState(System.Windows.Forms.ListView lv)
        {
            // The state is held weakly per ListView, so it is dropped together with the control.
            // The Hooked flag makes sure the event handlers are attached only once per control.
            var state = sizingStates.GetValue(lv, _ => new ColumnSizingState());
            if (!state.Hooked)
            {
                // Handle-Aufbau und Sichtbarkeitsänderung sind Gelegenheiten, eine ausstehende Messung nachzuholen.
                lv.HandleCreated += OnColumnSizingTrigger;
                lv.VisibleChanged += OnColumnSizingTrigger;
                state.Hooked = true;
            }
            return state;
        }

        internal static void SetColumnSizing(this System.Windows.Forms.ListView lv, Func<System.Windows.Forms.ColumnHeader, int>? headerWidth, Action? afterAutoSize)
        {
            var state = GetSizingState(lv);
            state.HeaderWidth = headerWidth;
            state.AfterAutoSize = afterAutoSize;
        }

        private static void OnColumnSizingTrigger(object? sender, EventArgs e)
        {
            if (sender is not System.Windows.Forms.ListView lv
                || !sizingStates.TryGetValue(lv, out var state))
                return;
            // Nur ausstehende Messungen werden hier nachgeholt.
            if (!state.Pending || state.Scheduled || !lv.IsHandleCreated || !lv.Visible || lv.Columns.Count == 0)
                return;
            state.Scheduled = true;
            lv.BeginInvoke(new Action(() =>
            {
                state.Scheduled = false;
                // Conditions are checked again inside the invoked call, because the list may have
                // been disposed, hidden or measured in the meantime.
                if (!state.Pending || lv.IsDisposed || !lv.Visible)
                    return;
                state.Pending = false;
                // A deferred measurement reads the current items instead of the ones passed
                // originally, so any rows added since then are included.
                ApplyColumnWidths(lv, CopyItems(lv), state);
            }));
        }

        /// <summary>
        /// Passt die Spaltenbreiten der ListView an den Inhalt an. Ist die ListView noch nicht
        /// sichtbar oder hat sie noch kein Handle, wird die Messung nachgeholt, sobald sie es ist.
        /// </summary>
        public static void AutoSizeColumns(this System.Windows.Forms.ListView lv, int? maxColWidth = null)
        {
            var state = GetSizingState(lv);
            if (maxColWidth.HasValue)
                state.MaxColWidth = maxColWidth.Value;
            AutoSizeColumns(lv, CopyItems(lv), state.MaxColWidth);
        }

        /// <summary>
        /// Misst die übergebenen Items und passt die Spaltenbreiten an. Merkt die Messung
        /// als ausstehend vor, wenn die ListView noch kein Handle hat oder nicht sichtbar ist.
        /// </summary>
        private static void AutoSizeColumns(this System.Windows.Forms.ListView lv, IReadOnlyList<System.Windows.Forms.ListViewItem> items,
            int maxColWidth)
        {
            var state = GetSizingState(lv);
            state.MaxColWidth = maxColWidth;
            // The widths are still applied right away. Pending only marks that they should be
            // measured again once the list has a handle and is visible, since measurements taken
            // before that may be off.
            state.Pending = !lv.IsHandleCreated || !lv.Visible;
            ApplyColumnWidths(lv, items, state);
        }

        private static System.Windows.Forms.ListViewItem[] CopyItems(System.Windows.Forms.ListView lv)
        {
            // This is a plain array copy, so measuring does not enumerate the live Items
            // collection.
            var snapshot = new System.Windows.Forms.ListViewItem[lv.Items.Count];
            for (int i = 0; i < snapshot.Length; i++)
                snapshot[i] = lv.Items[i];
            return snapshot;
        }

        private static void ApplyColumnWidths(System.Windows.Forms.ListView lv, IReadOnlyList<System.Windows.Forms.ListViewItem> items,
            ColumnSizingState state)
        {
            if (lv.Columns.Count == 0)
                return;
            var widths = ComputeColumnWidths(lv, items, state.MaxColWidth, state.HeaderWidth);
            lv.BeginUpdate();
            for (int i = 0; i < widths.Length && i < lv.Columns.Count; i++)
                if (lv.Columns[i].Width != widths[i])
                    lv.Columns[i].Width = widths[i];
            lv.EndUpdate();
            state.AfterAutoSize?.Invoke();
        }

        /// <summary>
        /// Ermittelt pro Spalte die Breite aus Kopfzeile und Zelltexten. Pro Spalte werden nur bis zu
        /// <see cref="MeasureCandidatesPerColumn"/> der längsten Texte in Fettschrift per
        /// <see cref="System.Windows.Forms.TextRenderer.MeasureText(string, System.Drawing.Font, System.Drawing.Size, System.Windows.Forms.TextFormatFlags)"/>
        /// gemessen. Das Ergebnis wird auf die maximale Spaltenbreite begrenzt.
        /// </summary>
        private static int[] ComputeColumnWidths(System.Windows.Forms.ListView lv, IReadOnlyList<System.Windows.Forms.ListViewItem> items,
            int MaxWidth, Func<System.Windows.Forms.ColumnHeader, int>? headerWidth)
        {
            var maxColWidth = MaxWidth > 0 ? MaxWidth : DefaultMaxColWidth;
            var columnCount = lv.Columns.Count;
            var widths = new int[columnCount];
            var unconstrained = new System.Drawing.Size(int.MaxValue, int.MaxValue);
            var flags = System.Windows.Forms.TextFormatFlags.NoPadding;

            for (int i = 0; i < columnCount; i++)
            {
                var column = lv.Columns[i];
                // A headerWidth callback can fix the header width. A negative result falls back to
                // measuring the caption text.
                var hw = headerWidth != null ? headerWidth(column) : -1;
                if (hw < 0)
                    hw = System.Windows.Forms.TextRenderer.MeasureText(column.Text ?? "", lv.Font, unconstrained, flags).Width + ColumnPadding;
                widths[i] = hw;
            }

            var candidates = new MeasureCandidates[columnCount];
            for (int i = 0; i < columnCount; i++)
                candidates[i] = new MeasureCandidates(MeasureCandidatesPerColumn);
            var baseListViewItemFont = lv.Font;
            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                var lvi = items[itemIndex];
                if (lvi == null)
                    continue;
                var subs = lvi.SubItems;
                var rowFont = lvi.Font;
                var useItemFont = lvi.UseItemStyleForSubItems;
                for (int colIdx = 0; colIdx < subs.Count && colIdx < columnCount; colIdx++)
                {
                    var sub = subs[colIdx];
                    // With UseItemStyleForSubItems the row font applies to all cells. Otherwise
                    // each sub-item's own font is used.
                    candidates[colIdx].Offer(sub.Text, useItemFont ? rowFont : sub.Font);
                }
            }

            // Gemessen wird in Fettschrift, damit auch fett dargestellte Texte Platz haben.
            var boldFontCache = new Dictionary<System.Drawing.Font, System.Drawing.Font>();
            try
            {
                for (int colIdx = 0; colIdx < columnCount; colIdx++)
                {
                    foreach (var (str, subFont) in candidates[colIdx].Entries())
                    {
                        // A null font falls back to the ListView font. Measuring in bold
                        // overestimates widths for regular text, which is intended.
                        var boldFont = GetBoldFont(subFont ?? baseListViewItemFont, boldFontCache);
                        var w = System.Windows.Forms.TextRenderer.MeasureText(str, boldFont, unconstrained, flags).Width + ColumnPadding;
                        if (w > widths[colIdx])
                            widths[colIdx] = w;
                    }
                }
            }
            finally
            {
                // Only bold fonts created here are disposed. Fonts that were already bold are
                // returned as-is by GetBoldFont and never enter the cache.
                foreach (var f in boldFontCache.Values)
                    f.Dispose();
            }

            if (columnCount > 0)
            {
                // The checkbox and the small icon are drawn inside column 0, so their widths plus
                // a 4 px gap are added before the cap is applied.
                if (lv.CheckBoxes)
                    widths[0] += System.Windows.Forms.SystemInformation.MenuCheckSize.Width + 4;
                if (lv.SmallImageList != null)
                    widths[0] += lv.SmallImageList.ImageSize.Width + 4;
            }

            // The cap also applies to header widths, so a long caption can be cut off. For
            // example, a header measured at 340 px with maxColWidth 0 becomes 300.
            for (int i = 0; i < columnCount; i++)
                widths[i] = System.Math.Min(widths[i], maxColWidth);

            return widths;
        }

        /// <summary>
        /// Liefert die fette Variante der Schrift; neu erzeugte Schriften werden im Cache gehalten.
        /// </summary>
        private static System.Drawing.Font GetBoldFont(System.Drawing.Font font,
            Dictionary<System.Drawing.Font, System.Drawing.Font> cache)
        {
            // Returning the font unchanged keeps it out of the cache, so the disposal loop never
            // disposes a caller's font.
            if (font.Bold)
                return font;
            if (!cache.TryGetValue(font, out var boldFont))
            {
                boldFont = new System.Drawing.Font(font, font.Style | System.Drawing.FontStyle.Bold);
                cache[font] = boldFont;
            }
            return boldFont;
        }

        public static void FromDynamicObjectList(this System.Windows.Forms.ListView lv, List<object> lines, int maxColWidth = 0, List<string>? captions = null, bool autoSize = false,
            bool IdIsTag = true, bool ShowLineFinder = false)
        {
            int width = 0;
            lv.BeginUpdate();
            lv.View = System.Windows.Forms.View.Details;
            lv.Items.Clear();
            lv.Columns.Clear();
            lv.HideSelection = false;
            lv.FullRowSelect = true;
            lv.View = System.Windows.Forms.View.Details;
            if (lines == null || lines.Count() == 0)
            {
                lv.EndUpdate();
                return;
            }
            if (captions == null)
            {
                object d = lines[0];
                var captionList = new List<string>();
                // Property names come from a JSON round trip of the first row, so only members
                // that System.Text.Json serializes appear, under their serialized names.
                foreach (var key in JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(d))!)
                {
                    string propertyName = key.Key;
                    captionList.Add(propertyName);
                }
                foreach (var name in captionList)
                {
                    var column = new System.Windows.Forms.ColumnHeader();
                    column.Text = name;
                    column.Tag = name;
                    var firstValue = JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(d))![name];
                    // After deserializing into object, values are JsonElement, so the numeric and
                    // bool checks do not match here and alignment stays at the default.
                    if (firstValue != null)
                    {
                        if (firstValue.GetType() == typeof(decimal) | firstValue.GetType() == typeof(int) | firstValue.GetType() == typeof(float))
                            column.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
                        if (firstValue.GetType() == typeof(bool))
                            column.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                    }
                    lv.Columns.Add(column);
                }
                // Prepare the items in a list, then add them to the ListView
                var items = new List<System.Windows.Forms.ListViewItem>(lines.Count);
                foreach (var l in lines)
                {
                    var proceededItem = new System.Windows.Forms.ListViewItem();
                    bool first = false;
                    dynamic row = l;
                    Dictionary<string, object> values = JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(row));
                    foreach (var name in captionList)
                    {
                        // The lookup uses names from the first row. A later row that lacks one of
                        // these names throws KeyNotFoundException.
                        object value = values[name];
                        if (first == false)
                        {
                            proceededItem.Text = value.ValueToString(true);
                            first = true;
                        }
                        else
                        {
                            proceededItem.SubItems.Add(value.ValueToString(true));
                        }
                    }
                    if (ShowLineFinder && items.Count % 2 == 0)
                    {
                        proceededItem.BackColor = System.Drawing.Color.LightGray;
                    }
                    items.Add(proceededItem);
                }
                lv.Items.AddRange(items.ToArray());
                lv.EndUpdate();
                lv.AutoSizeColumns(items, maxColWidth);
                if (autoSize)
                {
                    foreach (System.Windows.Forms.ColumnHeader col in lv.Columns)
                        width += col.Width;
                    lv.Width = width + lv.Columns.Count + ColumnPadding;
                }
            }
            else
            {
                lv.EndUpdate();
            }

            if (lv.IsHandleCreated && lv.Items.Count > 0)
                lv.Items[0].EnsureVisible();
        }

        public static void FromDataReader(this SearchableListView lv, SqlDataReader dr, int maxColWidth = 0, List<string>? captions = null, bool autoSize = false, bool IdIsTag = true, bool ShowLineFinder = false)
            => lv.lvData.FromDataReader(dr, maxColWidth, null, false, true, false);
        /// <summary>
        /// Lädt die Datensätze des übergebenen <see cref="SqlDataReader"/>.
        /// </summary>
        public static void FromDataReader(this System.Windows.Forms.ListView lv, SqlDataReader dr, int maxColWidth = 0, List<string>? captions = null, bool autoSize = false, bool IdIsTag = true, bool ShowLineFinder = false)
        {
            int width = 0;
            lv.View = System.Windows.Forms.View.Details;
            lv.Items.Clear();
            lv.Columns.Clear();
            lv.HideSelection = false;
            lv.FullRowSelect = true;
            if (captions == null)
            {
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    System.Windows.Forms.ColumnHeader col = new System.Windows.Forms.ColumnHeader();
                    col.Text = dr.GetName(i);
                    lv.Columns.Add(col);
                }
            }
            var items = new List<System.Windows.Forms.ListViewItem>();
            // All rows are read before the ListView is touched, so the BeginUpdate/EndUpdate block
            // only covers the bulk insert.
            while (dr.Read())
            {
                var lvi = new System.Windows.Forms.ListViewItem();
                // Column 0 becomes the item text and the rest become sub-items. DBNull.ToString()
                // yields an empty string, and no Tag is set.
                lvi.Text = dr[0].ToString();
                for (int i = 1; i < dr.FieldCount; i++)
                {
                    lvi.SubItems.Add(dr[i].ToString());
                }
                if (ShowLineFinder && items.Count % 2 == 0)
                {
                    lvi.BackColor = System.Drawing.Color.LightGray;
                }
                items.Add(lvi);
            }
            lv.BeginUpdate();
            lv.Items.AddRange(items.ToArray());
            lv.EndUpdate();
            lv.AutoSizeColumns(items, maxColWidth);
            if (autoSize)
            {
                foreach (System.Windows.Forms.ColumnHeader col in lv.Columns)
                    width += col.Width;
                lv.Width = width + lv.Columns.Count + ColumnPadding;
            }
        }

        /// <summary>
        /// Markiert die Zeilen, deren Tag dem Wert entspricht, und scrollt sie in den sichtbaren Bereich.
        /// </summary>
        /// <param name="lv">Quellliste</param>
        /// <param name="tag">Gesuchter Tag-Wert</param>
        public static void ShowItem(this SearchableListView lv, int tag)
            => lv.lvData.ShowItem(tag);
        /// <summary>
        /// Markiert die Zeilen, deren Tag dem Wert entspricht, und scrollt sie in den sichtbaren Bereich.
        /// </summary>
        /// <param name="lv">Quellliste</param>
        /// <param name="tag">Gesuchter Tag-Wert</param>
        public static void ShowItem(this SearchableListView lv, string tag)
            => lv.lvData.ShowItem(tag);
        /// <summary>
        /// Markiert die Zeilen, deren Tag dem Wert entspricht, und scrollt sie in den sichtbaren Bereich.
        /// </summary>
        /// <param name="lv">Quellliste</param>
        /// <param name="tag">Gesuchter Tag-Wert</param>
        public static void ShowItem(this System.Windows.Forms.ListView lv, int tag)
        {
            foreach (System.Windows.Forms.ListViewItem item in lv.Items)
            {
                // Every item's Tag is parsed, so an item with a null or non-numeric Tag throws.
                // All matching rows get selected, and the last one ends up scrolled into view.
                if (int.Parse(item.Tag.ToString()) == tag)
                {
                    item.Selected = true;
                    item.EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Markiert die Zeilen, deren Tag dem Wert entspricht, und scrollt sie in den sichtbaren Bereich.
        /// </summary>
        /// <param name="lv">Quellliste</param>
        /// <param name="tag">Gesuchter Tag-Wert</param>
        public static void ShowItem(this System.Windows.Forms.ListView lv, string tag)
        {
            foreach (System.Windows.Forms.ListViewItem item in lv.Items)
            {
                // A null Tag throws here. Matching is exact and case-sensitive, and earlier
                // selections are kept.
                if (item.Tag.ToString() == tag)
                {
                    item.Selected = true;
                    item.EnsureVisible();
                }
            }
        }

        // Export a listview to Excel and open the created file with default application (usually Excel)
        public static void To_Excel(this System.Windows.Forms.ListView lv, bool show = false, string fileName = "", bool lineFinder = false, List<string>? captions = null)
        {
            int i = 0;
            int j = 0;
            int k = 1;
            if (lv.Items.Count == 0)
                return;
            // EPPlus 4.5 (LGPL) needs no licence setting before use.
            string dir;
            if (fileName == "")
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // The loop picks the first WorkbookN.xlsx name not yet taken, starting at 1. For
                // example, with Workbook1 and Workbook2 present it writes Workbook3.xlsx.
                int j_ = 1; while (File.Exists(dir + "\\Workbook" + j_ + ".xlsx")) j_++;
                fileName = dir + "\\Workbook" + j_ + ".xlsx";
            }
            else
            {
                dir = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // An explicit file name overwrites an existing file.
                File.Delete(fileName);
            }
            var file = new FileInfo(fileName);
            var package = new ExcelPackage(file);
            package.Workbook.Worksheets.Add("Tabelle 1");
            var ws = package.Workbook.Worksheets[0];

            if (captions == null)
            {
                foreach (System.Windows.Forms.ColumnHeader h in lv.Columns)
                {
                    // Headers go to row 1. Without headers (captions given), row 1 stays empty and
                    // data still starts at row 2.
                    ws.Cells[i + k, j + 1].Value = h.Text;
                    j++;
                }
            }
            foreach (System.Windows.Forms.ListViewItem item in lv.Items)
            {
                i++;
                j = 0;
                for (int p = 0; p < item.SubItems.Count; p++)
                {
                    ws.Cells[i + k, j + 1].Value = item.SubItems[p].Text;
                    // The shading is keyed to the sheet row number, so even Excel rows are shaded.
                    // For each cell the fill range is widened through column j + 2, one column
                    // past that cell.
                    if (lineFinder && ((i + k) % 2 == 0))
                    {
                        var range = ws.Cells[i + k, 1, i + k, j + 2];
                        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
                    }

                    j++;
                }
            }
            package.Save();
            package.Dispose();
            if (!show)
                return;
            var p1 = new System.Diagnostics.Process();
            try
            {
                p1.StartInfo = new ProcessStartInfo(@fileName);
                p1.StartInfo.UseShellExecute = true;
                // UseShellExecute opens the file with the program associated with .xlsx.
                p1.Start();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Read Tag of selected item in the listview.
        /// </summary>
        public static string GetSelectedTag(this System.Windows.Forms.ListView lv)
        {
            if (lv.SelectedItems.Count == 0)
                return "";
            else
                return lv.SelectedItems[0].Tag?.ToString() ?? "";
        }


        /// <summary>
        /// Read tag of selected item in the listview as integer. Note that no error check happens. In case that the tag is not a valid integer, an error --- probably "Format" is thrown.
        /// </summary>
        public static int GetSelectedTagInt(this System.Windows.Forms.ListView lv)
        {
            var t = lv.GetSelectedTag();
            // An empty tag means nothing is selected and maps to -1. Any other non-numeric tag
            // throws FormatException from int.Parse.
            return (t == "") ? -1 : int.Parse(t);
        }

        /// <summary>
        /// Read Tag of selected item in the SearchableListView.
        /// </summary>
        public static string GetSelectedTag(this SearchableListView lv)
        {
            if (lv.SelectedItems.Count == 0)
                return "";
            else
                return lv.lvData.GetSelectedTag();
        }

        /// <summary>
        /// Read tag of selected item in the SearchableListView as integer. Note that no error check happens. In case that the tag is not a valid integer, an error --- probably "Format" is thrown.
        /// </summary>
        public static int GetSelectedTagInt(this SearchableListView lv)
        {
            return lv.lvData.GetSelectedTagInt();
        }

        private static string CellText(object? value)
            => value as string ?? value.ValueToString(true);

        public static void MoveIdColumnToFirst(this System.Windows.Forms.ListView listView)
        {
            int idIndex = -1;
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                // The ID column is found by caption, not by property name, so a header caption
                // such as "Kennung" on the Id property stops it from being found.
                if (listView.Columns[i].Text.ToUpper() == "ID")
                {
                    idIndex = i;
                    break;
                }
            }
            if (idIndex == -1 || idIndex == 0)
                return; // Es gibt keine "ID"-Spalte oder sie ist schon ganz links
            listView.BeginUpdate();
            // Headers are rebuilt from saved values rather than moved. A tooltip stored in
            // columnToolTips is keyed to the old ColumnHeader object and does not carry over to
            // the new one.
            var columnInfos = listView.Columns.Cast<System.Windows.Forms.ColumnHeader>().Select(ch =>
                new { ch.Text, ch.Width, ch.Tag, ch.TextAlign }).ToList();
            void AddColumn(int source)
            {
                listView.Columns.Add(new System.Windows.Forms.ColumnHeader
                {
                    Text = columnInfos[source].Text,
                    Tag = columnInfos[source].Tag,
                    TextAlign = columnInfos[source].TextAlign,
                    Width = columnInfos[source].Width
                });
            }
            listView.Columns.Clear();
            AddColumn(idIndex);
            for (int i = 0; i < columnInfos.Count; i++)
            {
                if (i != idIndex)
                    AddColumn(i);
            }
            for (int i = 0; i < listView.Items.Count; i++)
            {
                var item = listView.Items[i];
                // Rows with fewer sub-items than idIndex + 1 are left unchanged, so their cells
                // shift relative to the reordered headers.
                if (item?.SubItems.Count > idIndex)
                {
                    var idSub = item.SubItems[idIndex];
                    item.SubItems.RemoveAt(idIndex);
                    item.SubItems.Insert(0, idSub);
                }
            }
            listView.EndUpdate();
        }

        private sealed class MeasureCandidates
        {
            private readonly string[] texts;
            private readonly System.Drawing.Font[] fonts;
            private int count;
            private int shortestIndex;

            public MeasureCandidates(int capacity)
            {
                texts = new string[capacity];
                fonts = new System.Drawing.Font[capacity];
            }

            /// <summary>
            /// Keeps up to capacity of the longest non-empty texts seen so far, comparing by
            /// character count and not by rendered width. Once the buffer is full, a new text only
            /// replaces the current shortest if it is strictly longer, so on ties the earlier text
            /// stays.
            /// </summary>
            public void Offer(string? text, System.Drawing.Font font)
            {
                if (string.IsNullOrEmpty(text))
                    return;
                if (count < texts.Length)
                {
                    texts[count] = text;
                    fonts[count] = font;
                    count++;
                    // shortestIndex is only meaningful once the buffer is full, so it is computed
                    // at that point and again after each replacement.
                    if (count == texts.Length)
                        FindShortest();
                }
                else if (text.Length > texts[shortestIndex].Length)
                {
                    texts[shortestIndex] = text;
                    fonts[shortestIndex] = font;
                    FindShortest();
                }
            }

            private void FindShortest()
            {
                shortestIndex = 0;
                for (int i = 1; i < count; i++)
                    if (texts[i].Length < texts[shortestIndex].Length)
                        shortestIndex = i;
            }

            /// <summary>
            /// Entries come back in buffer order, not sorted by length. Callers measure all of them
            /// and take the maximum, so the order does not matter.
            /// </summary>
            public IEnumerable<(string Text, System.Drawing.Font Font)> Entries()
            {
                for (int i = 0; i < count; i++)
                    yield return (texts[i], fonts[i]);
            }
        }
    }
}
