/*
 * Builds Windows Forms input forms inside a Panel and reads the entered values back. FromObject
 * reflects over an object's public instance properties, creates a label and a typed control for
 * each, stacks them vertically, then resizes the panel and attaches key filters to numeric and
 * time text boxes. FromVariables does the same for a list of Variable entries, with one text box
 * or font combo box per entry. GetVariableValues and GetVariables read the values back by
 * collecting controls whose Tag holds the entry name as a string. The only shared state is the
 * static WebSafeFonts list.
 */
using WelnoTix.Attributes;
using WelnoTix.ObjectExtensions;
using WelnoTix.Windows.Forms.Extensions;
using HTMLEditor;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WelnoTix.WinForm.Controls;

public static class PropertyBinder
{
    /// <summary>
    /// Font names offered when FromVariables is called with onlyWebFonts; this list is handed to
    /// ComboBoxFunctions.FromStringList as it is, without building a new list.
    /// </summary>
    static readonly List<string> WebSafeFonts = new()
    {
        "",
        "Arial",
        "Arial Black",
        "Comic Sans MS",
        "Courier New",
        "Georgia",
        "Impact",
        "Tahoma",
        "Times New Roman",
        "Trebuchet MS",
        "Verdana"
    };

    // Numerische Eingaben validieren
    static void Decimal_KeyPress(object? sender, KeyPressEventArgs e)
    {
        // Nur Zahlen, Komma, Punkt, Minus und Backspace zulassen
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != ',' && e.KeyChar != '.' && e.KeyChar != '-')
        {
            // Marking the event handled suppresses the key; the later checks can only set Handled
            // to true, never back to false, so one rejecting rule is enough.
            e.Handled = true;
        }

        // Nur ein Komma oder einen Punkt zulassen
        if ((e.KeyChar == ',' || e.KeyChar == '.'))
        {
            // Comma and period count as the same decimal separator, so only one of them may
            // appear; for example "3,5" rejects a further '.' or ','.
            if ((sender as TextBox).Text.Contains(',') || (sender as TextBox).Text.Contains('.'))
            {
                e.Handled = true;
            }
        }

        // Negatives Vorzeichen nur am Anfang erlauben
        if (e.KeyChar == '-')
        {
            TextBox textBox = sender as TextBox;
            // A minus is accepted only while the caret is at position 0 and the text has no minus
            // yet, so "-12" can be typed but "1-2" cannot.
            if (textBox.SelectionStart != 0 || textBox.Text.Contains('-'))
            {
                e.Handled = true;
            }
        }

        // Konvertieren den Punkt in ein Komma, falls erforderlich
        if (e.KeyChar == '.')
        {
            // Typed periods become commas, so an accepted separator always ends up as a comma;
            // this also runs when the key was already rejected above, which is harmless because
            // the key stays suppressed.
            e.KeyChar = ',';
        }
    }

    /// <summary>
    /// Same filter as Decimal_KeyPress without the separator rules, so only digits, control keys
    /// and one leading minus get through.
    /// </summary>
    static void Integer_KeyPress(object? sender, KeyPressEventArgs e)
    {
        // Nur Zahlen, Minus und Backspace zulassen
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-')
        {
            e.Handled = true;
        }

        // Negatives Vorzeichen nur am Anfang erlauben
        if (e.KeyChar == '-')
        {
            TextBox textBox = sender as TextBox;
            if (textBox.SelectionStart != 0 || textBox.Text.Contains('-'))
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Filters keystrokes only; whether the text forms a valid hh:mm:ss time is checked later by
    /// the Validating handler added in AttachNumericKeyPressHandlers.
    /// </summary>
    static void TimeSpan_KeyPress(object? sender, KeyPressEventArgs e)
    {
        // Nur Zahlen und Doppelpunkt zulassen
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != ':')
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Generiert dynamisch Label- und Control-Paare basierend auf den Eigenschaften des gegebenen Objekts.
    /// </summary>
    /// <param name="panel">Das Panel, in das die Controls hinzugefügt werden.</param>
    /// <param name="obj">Das Objekt, dessen Eigenschaften verwendet werden.</param>
    public static void FromObject(this Panel panel, object obj, string objectName, bool AutoSave, bool showID = true)
    {
        // Works in two passes: the first selects the properties and measures their label widths,
        // and the second creates the label and control pairs using the widest label as the left
        // edge of the control column.
        panel.Controls.Clear();

        int maxLabelWidth = 0;
        List<PropertyInfo> properties = new();

        PropertyInfo[] allProperties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

        // The ID property is matched by name regardless of case, so "Id", "ID" and "id" are all
        // treated the same.
        PropertyInfo? idProp = allProperties.FirstOrDefault(p => p.Name.ToUpper() == "ID");
        // When shown, the ID goes first in the list and is measured with the fixed caption "Id".
        // It is added before the loop below runs, so the ExcludeFromBoundPanel check in that loop
        // is not applied to it.
        if (showID && idProp != null)
        {
            using (Graphics g = panel.CreateGraphics())
            {
                SizeF size = g.MeasureString("Id", panel.Font);
                int width = (int)Math.Ceiling(size.Width);
                if (width > maxLabelWidth)
                {
                    maxLabelWidth = width;
                }
            }
            properties.Add(idProp);
        }

        foreach (var prop in allProperties)
        {
            // Properties marked with ExcludeFromBoundPanel get no row and do not count toward the
            // label width.
            if(obj.HasAttribute(prop.Name, typeof(ExcludeFromBoundPanel)))
            {
                continue;
            }

            // Überspringe die ID, da sie bereits hinzugefügt wurde
            if (prop.Name.ToUpper() == "ID")
            {
                continue;
            }

            // Uses the PanelLabelText caption when that attribute is present and the property name
            // otherwise; the second pass repeats this rule so the measured text matches the shown
            // text.
            string labelText = prop.GetCustomAttributes(typeof(PanelLabelText), true).Any() ? (prop.GetCustomAttributes(typeof(PanelLabelText), true).FirstOrDefault() as PanelLabelText).Captíon : prop.Name;

            // Verschachtelte Listen werden übersprungen
            if (typeof(IList).IsAssignableFrom(prop.PropertyType))
            {
                // Properties assignable to IList are skipped before measuring, so a long name on a
                // list property does not widen the label column.
                continue;
            }
            else
            {
                using (Graphics g = panel.CreateGraphics())
                {
                    SizeF size = g.MeasureString(labelText, panel.Font);
                    int width = (int)Math.Ceiling(size.Width);
                    if (width > maxLabelWidth)
                    {
                        maxLabelWidth = width;
                    }
                }
                properties.Add(prop);
            }
        }
        // The control column starts 10 px after the widest label, which itself starts at 10 px;
        // for example a widest label of 85 px puts every control at x = 105.
        int leftControlAlignmentMargin = 10 + maxLabelWidth + 10;
        int initialTop = 10;
        int panelControlRightMax = 0;
        // Maps each added control to its property and whether that property has MaxControlWidth;
        // the width adjustment and AttachNumericKeyPressHandlers look controls up here.
        Dictionary<Control, (PropertyInfo prop, bool HasMaxControlWidthAttribute)> controlPropertyMap = new();
        foreach (var prop in properties)
        {
            bool HasPasswordAttribute = prop.GetCustomAttributes(typeof(Password), true).Any();
            bool HasMaxControlWidthAttribute = prop.GetCustomAttributes(typeof(MaxControlWidth), true).Any();

            // Erstelle das Label für das Control
            string tpropName = "Id";
            if (prop != idProp)
            {
                tpropName = prop.GetCustomAttributes(typeof(PanelLabelText), true).Any() ? (prop.GetCustomAttributes(typeof(PanelLabelText), true).FirstOrDefault() as PanelLabelText).Captíon : prop.Name;
            }
            Label label = new()
            {
                Text = tpropName,
                Location = new Point(10, initialTop),
                AutoSize = true
            };
            panel.Controls.Add(label);

            // Controls are 200 px wide unless MaxControlWidth gives another width; the same
            // attribute also shields the control from the shrinking step further down.
            int maxWidth = 200;
            MaxControlWidth? attrMaxControlWidth = prop.GetCustomAttributes(typeof(MaxControlWidth), true).FirstOrDefault() as MaxControlWidth;
            if (attrMaxControlWidth is not null)
            {
                maxWidth = attrMaxControlWidth.Width;
            }

            // Erstelle das passende Control basierend auf dem Typ der Eigenschaft
            Control? control = CreateControlForProperty(prop, obj, objectName);

            // The password mask is applied only to text boxes; a Password attribute on a property
            // that yields another control type has no effect.
            if(control as BoundTextBox is not null && HasPasswordAttribute)
            {
                (control as BoundTextBox).PasswordChar = '*';
            }
            
            if (control != null)
            {
                int controlTop = initialTop;

                // Only single-line text boxes and date pickers are centered against their label.
                // Multiline text boxes and min/max container panels keep their top edge level with
                // the label.
                if (control is BoundTextBox textBox && !textBox.Multiline)
                {
                    // Ausrichtung für gleiche Mitten zwischen Label und TextBox
                    if (control.Height > label.Height)
                    {
                        // For example a 23 px control next to a 15 px label moves the label down
                        // by (23 - 15) / 2 = 4 px; in the opposite case the control moves down
                        // instead.
                        label.Top = initialTop + (control.Height - label.Height) / 2;
                    }
                    else
                    {
                        controlTop += (label.Height - control.Height) / 2;
                    }
                }
                else if (control is BoundDateTimePicker dateTimePicker)
                {
                    // Ausrichtung für DateTimePicker
                    if (control.Height > label.Height)
                    {
                        label.Top = initialTop + (control.Height - label.Height) / 2;
                    }
                    else
                    {
                        controlTop += (label.Height - control.Height) / 2;
                    }
                }

                // Setting Width on a min/max container panel fires its SizeChanged handler, which
                // lays out the picker and the buttons again.
                control.Location = new Point(leftControlAlignmentMargin, controlTop);
                control.Width = maxWidth;
                panel.Controls.Add(control);
                
                // Speichere Mapping für später
                controlPropertyMap[control] = (prop, HasMaxControlWidthAttribute);

                // Passe die Position für das nächste Label/Control an
                int cb = control.Bottom;
                int lb = label.Bottom;
                // The next row begins 10 px below whichever of label and control ends lower, so
                // rows never overlap.
                initialTop = Math.Max(cb, lb) + 10; // 10 Pixel Margin zwischen Label/Control

                if (panelControlRightMax < control.Width + control.Left)
                {
                    panelControlRightMax = control.Width + control.Left;
                }
                panel.AutoScroll = true;
            }
        }

        // Setze die Höhe des Panels entsprechend der Gesamthöhe der Controls + Margin unten
        panel.Height = initialTop + 10; // 10 Pixel Margin am unteren Ende
        // The panel width follows the rightmost control edge plus 10 px. Afterwards every
        // BoundComboBox added above gets Fill(true), and controls without MaxControlWidth whose
        // right edge lies past panel.Right are narrowed to panel.Width minus their Left minus 40.
        panel.Width = panelControlRightMax + 10;

        // ComboBox-Controls mit Daten füllen
        foreach (Control ctrl in panel.Controls.OfType<BoundComboBox>())
        {
            (ctrl as BoundComboBox).Fill(true);
        }

        // Alle Controls horizontal anpassen, sodass sie bis zum rechten Rand des Panels (abzüglich Padding) reichen
        foreach (Control ctrl in panel.Controls)
        {
            if (ctrl is not Label)
            {
                // Prüfe, ob das Control ein MaxControlWidth-Attribut hat
                bool hasMaxControlWidthAttribute = controlPropertyMap.ContainsKey(ctrl) && controlPropertyMap[ctrl].HasMaxControlWidthAttribute;

                if (!hasMaxControlWidthAttribute)
                {
                    if (ctrl.Right > panel.Right)
                    {
                        ctrl.Width = panel.Width - ctrl.Left - 40; // - 20 für Scrollbar, 20 Rand
                    }
                }
            }
        }

        // Event-Handler für numerische Eingaben anhängen
        AttachNumericKeyPressHandlers(panel.Controls, controlPropertyMap);

        // Auto-Save Event-Handler anhängen, wenn AutoSave aktiv ist
        if (AutoSave)
        {
            // BoundPanel finden (das Parent-Panel sollte ein BoundPanel sein)
            if (panel.Parent is BoundPanel boundPanel)
            {
                // Auto-save handlers are attached only when AutoSave is set and the panel sits
                // directly inside a BoundPanel; otherwise this step is skipped without notice.
                foreach (Control ctrl in panel.Controls)
                {
                    AttachAutoSaveHandler(ctrl, boundPanel);
                }
            }
        }
    }

    /// <summary>
    /// Hängt Event-Handler für numerische und TimeSpan-Eingaben an.
    /// </summary>
    private static void AttachNumericKeyPressHandlers(Control.ControlCollection controls, Dictionary<Control, (PropertyInfo prop, bool HasMaxControlWidthAttribute)> controlPropertyMap)
    {
        // Only BoundTextBox controls that are recorded in the property map are handled; date
        // pickers, combo boxes, check boxes and container panels are left as they are.
        foreach (Control ctrl in controls)
        {
            if (ctrl is BoundTextBox textBox && controlPropertyMap.ContainsKey(ctrl))
            {
                PropertyInfo prop = controlPropertyMap[ctrl].prop;
                Type propType = prop.PropertyType;
                // Nullable types are unwrapped, so int? gets the same handler and right alignment
                // as int.
                Type actualType = Nullable.GetUnderlyingType(propType) ?? propType;

                if (actualType == typeof(TimeSpan))
                {
                    textBox.KeyPress += TimeSpan_KeyPress;
                    textBox.TextAlign = HorizontalAlignment.Left;
                    // The handler closes over propType, which lets an empty box stay empty for
                    // TimeSpan? while a non-nullable TimeSpan is filled with "00:00:00" before the
                    // format check.
                    textBox.Validating += (sender, e) =>
                    {
                        BoundTextBox tb = (BoundTextBox)sender;

                        // Wenn TextBox leer ist
                        if (string.IsNullOrWhiteSpace(tb.Text))
                        {
                            // Nullable TimeSpan darf leer bleiben
                            if (propType == typeof(TimeSpan?))
                            {
                                return;
                            }
                            else
                            {
                                tb.Text = "00:00:00";
                            }
                        }

                        // Validierung des Formats hh:mm:ss
                        Regex regex = new Regex(@"^([0-1]?[0-9]|2[0-3]):([0-5][0-9]):([0-5][0-9])$");
                        // Hours may have one or two digits from 0 to 23, and minutes and seconds
                        // must have two digits; for example "7:05:00" and "23:59:59" pass, while
                        // "24:00:00" and "7:5:00" fail.
                        if (!regex.IsMatch(tb.Text))
                        {
                            MessageBox.Show("Ungültiges Zeitformat. Bitte verwenden Sie das Format hh:mm:ss (z.B. 14:30:45)", "Validierungsfehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            tb.Text = "00:00:00";
                            // Cancelling validation keeps focus in the box after its text has been
                            // reset to "00:00:00".
                            e.Cancel = true;
                        }
                    };
                }
                else if (actualType == typeof(int) || actualType == typeof(long) ||
                         actualType == typeof(short) || actualType == typeof(byte) ||
                         actualType == typeof(uint) || actualType == typeof(ulong) ||
                         actualType == typeof(ushort) || actualType == typeof(sbyte))
                {
                    textBox.KeyPress += Integer_KeyPress;
                    textBox.TextAlign = HorizontalAlignment.Right;
                }
                else if (actualType == typeof(decimal) || actualType == typeof(float) || actualType == typeof(double))
                {
                    textBox.KeyPress += Decimal_KeyPress;
                    textBox.TextAlign = HorizontalAlignment.Right;
                }
            }
        }
    }

    private static void AttachAutoSaveHandler(Control ctrl, BoundPanel boundPanel)
    {
    }

    /// <summary>
    /// Picks the control by checking these cases in order: DateTime, TimeSpan, enum, non-nullable
    /// bool, ListSource, DictionarySource, and a text box for everything else. The first matching
    /// case wins, so an enum property with a ListSource attribute still gets the enum combo box.
    /// </summary>
    private static Control CreateControlForProperty(PropertyInfo property, object obj, string objectName)
    {
        var propType = property.PropertyType;
        var actualType = Nullable.GetUnderlyingType(propType) ?? propType;

        // Für DateTime und DateTime?
        if (actualType == typeof(DateTime))
        {
            bool HasMinMaxButton = property.GetCustomAttributes(typeof(MinMaxButton), true).Any();
            BoundDateTimePicker dateTimePicker = new()
            {
                ObjectName = objectName,
                PropertyName = property.Name,
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "dd.MM.yyyy HH:mm:ss",
                Tag = $"dateTimePicker_{property.Name}", // Tag setzen für die Identifizierung
            };
            // A nullable DateTime gets a check box that starts unchecked; the min and max buttons
            // set Checked to true when they assign a value.
            if (propType == typeof(DateTime?))
            {
                dateTimePicker.ShowCheckBox = true;
                dateTimePicker.Checked = false;
            }
            
            // With MinMaxButton the method returns a Panel that holds the picker and two buttons,
            // not the picker itself, so the caller's alignment and type checks treat it as a plain
            // control.
            if(HasMinMaxButton)
            {
                Panel containerPanel = new()
                {
                    AutoSize = false,
                    Height = dateTimePicker.Height,
                    BackColor = Color.Transparent,
                    Padding = Padding.Empty,
                    Margin = Padding.Empty,
                };
                
                // DateTimePicker vorbereiten
                dateTimePicker.Location = new Point(0, 0);
                dateTimePicker.Width = 150; // Breite definieren
                containerPanel.Controls.Add(dateTimePicker);
                
                // Buttons: min + max
                Button minButton = new()
                {
                    Text = "min",
                    Width = 40,
                    Height = dateTimePicker.Height,
                    Cursor = Cursors.Hand,
                    Tag = dateTimePicker
                };
                Button maxButton = new()
                {
                    Text = "max",
                    Width = 40,
                    Height = dateTimePicker.Height,
                    Cursor = Cursors.Hand,
                    Tag = dateTimePicker
                };
                
                // min-Button: 1900-01-01 00:00:00
                minButton.Click += (sender, e) =>
                {
                    // The picker is read back from the button's Tag; the lambda could also use the
                    // captured dateTimePicker, and both refer to the same instance.
                    BoundDateTimePicker? dtp = (minButton.Tag as BoundDateTimePicker);
                    if(dtp is not null)
                    {
                        dtp.Value = new DateTime(1900, 1, 1, 0, 0, 0);
                        dtp.Checked = true;
                    }
                };
                
                // max-Button: 2999-12-31 23:59:59
                maxButton.Click += (sender, e) =>
                {
                    BoundDateTimePicker? dtp = (maxButton.Tag as BoundDateTimePicker);
                    if (dtp is not null)
                    {
                        dtp.Value = new DateTime(2999, 12, 31, 23, 59, 59);
                        dtp.Checked = true;
                    }
                };
                
                // Controls zur Containers hinzufügen
                containerPanel.Controls.Add(minButton);
                containerPanel.Controls.Add(maxButton);
                
                // Layout im SizeChanged anpassen
                containerPanel.SizeChanged += (s, e) =>
                {
                    // With the default width of 200 px set by FromObject, the buttons need 4 + 40
                    // + 4 + 40 + 4 = 92 px, which leaves 108 px. The picker is kept at its 150 px
                    // minimum, and the panel widens to 242 px. That raises SizeChanged once more,
                    // which computes 242 again, so the handler settles.
                    int buttonsWidth = 4 + minButton.Width + 4 + maxButton.Width + 4; // je 4px Abstand
                    int availableWidth = containerPanel.Width - buttonsWidth;
                    
                    dateTimePicker.Width = Math.Max(availableWidth, 150); // min 150px
                    minButton.Left = dateTimePicker.Width + 4;
                    minButton.Top = 0;
                    maxButton.Left = minButton.Left + minButton.Width + 4;
                    maxButton.Top = 0;
                    
                    containerPanel.Width = dateTimePicker.Width + buttonsWidth;
                };
                
                // 150 px for the picker plus 92 px for the buttons and gaps gives 242 px, the same
                // width the SizeChanged handler keeps as its minimum.
                int pWidth = 150 + 4 + 40 + 4 + 40 + 4; // default width
                containerPanel.Width = pWidth;
                return containerPanel;
            }
            else
            {
                return dateTimePicker;
            }
        }
        // Für TimeSpan und TimeSpan?
        else if (actualType == typeof(TimeSpan))
        {
            // MaxLength of 8 matches the longest accepted text, "hh:mm:ss".
            var timeTextBox = new BoundTextBox
            {
                ObjectName = objectName,
                PropertyName = property.Name,
                Text = "00:00:00",
                MaxLength = 8
            };
            // A ReadOnly attribute makes the time box read-only but leaves it enabled, unlike the
            // generic text box below, which is disabled.
            if (obj.HasAttribute(property.Name, typeof(ReadOnlyAttribute)))
            {
                timeTextBox.ReadOnly = true;
            }
            return timeTextBox;
        }
        else if (actualType.IsEnum)
        {
            // ComboBox für Enums
            var comboBox = new BoundComboBox
            {
                ObjectName = objectName,
                PropertyName = property.Name,
                EnumSource = actualType
            };
            return comboBox;
        }
        else if (propType == typeof(bool))
        {
            // CheckBox für bool
            var checkBox = new BoundCheckBox
            {
                ObjectName = objectName,
                PropertyName = property.Name,
                Text = ""
            };
            // The bool branch compares the declared type rather than the unwrapped one, so a bool?
            // property does not get a check box and falls through to the attribute and text box
            // cases.
            return checkBox;
        }
        else if (obj.HasAttribute(property.Name, typeof(ListSource)))
        {
            // The combo box receives the ListSource attribute's value as a string via
            // AttributeValueString; DictionarySource below follows the same pattern.
            var comboBox = new BoundComboBox
            {
                ObjectName = objectName,
                PropertyName = property.Name,
                ListSource = obj.AttributeValueString(property.Name, typeof(ListSource)),
            };
            return comboBox;
        }
        else if (obj.HasAttribute(property.Name, typeof(DictionarySource)))
        {
            var comboBox = new BoundComboBox
            {
                ObjectName = objectName,
                PropertyName = property.Name,
                DictionarySource = obj.AttributeValueString(property.Name, typeof(DictionarySource)),
            };
            return comboBox;
        }
        else
        {
            // TextBox für andere Typen
            var textBox = new BoundTextBox
            {
                ObjectName = objectName,
                PropertyName = property.Name
            };

            // An ID property is disabled unless the object reports a ManualID attribute; other
            // properties are disabled only by ReadOnlyAttribute.
            if (obj.HasAttribute(property.Name, typeof(ReadOnlyAttribute)) || 
                (property.Name.ToUpper() == "ID" && !obj.HasAttribute(typeof(ManualID))))
            {
                textBox.Enabled = false;
            }

            if (obj.HasAttribute(property.Name, typeof(TextBoxHeight)))
            {
                // A TextBoxHeight attribute turns the box into a multiline box of that pixel
                // height, which FromObject then does not center against its label.
                int height = obj.AttributeValueInt(property.Name, typeof(TextBoxHeight));
                textBox.Multiline = true;
                textBox.Height = height;
            }

            return textBox;
        }
    }

    /// <summary>
    /// Collects text keyed by the string Tag of each BoundTextBox directly inside the panel; when
    /// two boxes share a name, the first one wins. Font combo boxes are not included.
    /// </summary>
    public static Dictionary<string, string> GetVariableValues(this Panel panel)
    {
        Dictionary<string, string> values = new Dictionary<string, string>();

        foreach (BoundTextBox t in panel.Controls.OfType<BoundTextBox>())
        {
            if (t.Tag != null)
            {
                if (t.Tag is string name)
                {
                    if (!values.ContainsKey(name))
                    {
                        values.Add(name, t.Text ?? string.Empty);
                    }
                }
            }
        }
        return values;
    }

    /// <summary>
    /// Builds one row per Variable, labelled with its name, and stores the name in the control's
    /// Tag so that GetVariableValues and GetVariables can find it again. Layout is suspended for
    /// the whole rebuild.
    /// </summary>
    public static void FromVariables(this Panel panel, List<Variable> vars, bool onlyWebFonts, bool preserveOrder)
    {
        panel.SuspendLayout();
        panel.Controls.Clear();

        // The early return also resumes layout, so the cleared panel is never left suspended.
        if (vars == null || vars.Count == 0)
        {
            panel.ResumeLayout();
            return;
        }

        // Sortiere semantisch, aber nur wenn preserveOrder=false
        if (!preserveOrder)
        {
            // List.Sort reorders the caller's own list, so after this call vars is in
            // case-insensitive name order.
            vars.Sort((v1, v2) => string.Compare(v1.Name, v2.Name, StringComparison.OrdinalIgnoreCase));
        }

        // Stelle sicher, dass das Panel die volle Breite nutzt und AutoScroll aktiv ist
        panel.AutoScroll = true;

        // Berücksichtige die Breite der vertikalen Scrollbar
        int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;

        // Berücksichtige Rahmenbreite basierend auf BorderStyle
        int borderWidth = 0;
        // The space left for controls is the client width minus both borders and the vertical
        // scroll bar width; for example a 400 px panel with a FixedSingle border of 1 px per side
        // and a 17 px scroll bar leaves 400 - 2 - 17 = 381 px.
        switch (panel.BorderStyle)
        {
            case BorderStyle.FixedSingle:
                borderWidth = SystemInformation.BorderSize.Width * 2; // Links und Rechts
                break;
            case BorderStyle.Fixed3D:
                borderWidth = SystemInformation.Border3DSize.Width * 2; // Links und Rechts
                break;
                // Für BorderStyle.None ist borderWidth = 0
        }

        // Panel-Breite abzüglich Rand und Scrollbar
        int availableWidth = panel.ClientSize.Width - borderWidth - scrollBarWidth;

        // Ermittle die maximale Breite aller Label-Texte
        List<Label> tempLabels = new List<Label>();

        // Temporäre Labels, um die Breite zu messen
        using (var g = panel.CreateGraphics())
        {
            foreach (var v in vars)
            {
                var lb = new Label
                {
                    Text = v.Name,
                    AutoSize = true,
                    TextAlign = ContentAlignment.MiddleLeft
                };
                tempLabels.Add(lb);
            }
        }

        // Each label is measured with 5 px of slack; the labels created above are reused as the
        // rows' labels in the same order as vars.
        int maxLabelWidth = 0;
        foreach (var lb in tempLabels)
        {
            using (var g = panel.CreateGraphics())
            {
                SizeF size = g.MeasureString(lb.Text, lb.Font);
                int width = (int)Math.Ceiling(size.Width) + 5; // Kleiner Puffer
                if (width > maxLabelWidth)
                {
                    maxLabelWidth = width;
                }
            }
        }

        // Festlegen der Haupt-Positionen
        int labelLeft = 10;
        // A 20 px gap separates labels from inputs; with a widest measured label of 85 px, inputs
        // start at x = 115 and, at 381 px available, default to 381 - 115 - 10 = 256 px wide.
        int textBoxLeft = labelLeft + maxLabelWidth + 20;
        int topMargin = 10;

        // Temp-Liste für alle TextBoxen, die ein Menü erhalten
        var codeBoxControls = new List<BoundTextBox>();

        // currentLogicalTop: aktuelle Position für Input/Label
        int currentLogicalTop = topMargin;
        // Dieser Wert repräsentiert die gesamte Bottom-Position für das AutoScroll
        int totalScrollHeight = topMargin;

        for (int i = 0; i < vars.Count; i++)
        {
            var v = vars[i];

            // Label erstellen
            Label lbl = tempLabels[i];
            lbl.Location = new Point(labelLeft, currentLogicalTop);
            panel.Controls.Add(lbl);

            // TextBox erstellen
            Control? ctrl = null;
            // ContentType is compared in lower case; "font" gives a combo box, and any other
            // value, including none, gives a text box.
            switch (v.ContentType?.ToLower() ?? "")
            {
                case "font":
                    BoundComboBox wfp = new BoundComboBox();
                    List<string> items;
                    // With onlyWebFonts the fixed list is used; otherwise every installed font
                    // family name is offered in alphabetical order. The stored value is put into
                    // Text, so it shows even when it is not in the list.
                    if (onlyWebFonts)
                    {
                        items = WebSafeFonts;
                    }
                    else
                    {
                        items = System.Drawing.FontFamily.Families
                                .Select(f => f.Name)
                                .OrderBy(name => name)
                                .ToList();
                    }
                    ComboBoxFunctions.FromStringList(wfp, items, addEmptyItem: false);
                    wfp.Tag = v.Name;
                    wfp.Text = v.Value;
                    // Inputs sit 3 px above the row's logical top; the label is centered on the
                    // input afterwards, so this offset moves the whole row.
                    wfp.Location = new Point(textBoxLeft, currentLogicalTop - 3);
                    ctrl = wfp;
                    break;
                default:
                    var tb = new BoundTextBox
                    {
                        Tag = v.Name,
                        Text = v.Value,
                        Location = new Point(textBoxLeft, currentLogicalTop - 3)
                    };
                    // "color" and "file" are stored in canonical capitalisation; any other
                    // non-blank type is kept as written. All such boxes are queued for InitMenu,
                    // while boxes with no type get no menu.
                    switch (v.ContentType?.ToLower() ?? "")
                    {
                        case "color": tb.ContentType = "Color"; codeBoxControls.Add(tb); break;
                        case "file": tb.ContentType = "File"; codeBoxControls.Add(tb); break;
                        default:
                            if (!string.IsNullOrWhiteSpace(v.ContentType))
                            {
                                tb.ContentType = v.ContentType;
                                codeBoxControls.Add(tb);
                            }
                            break;
                    }

                    // Height counts lines; for example a font height of 15 px and 3 lines give 15
                    // * 3 + 6 = 51 px. A missing, zero or negative value gives a single-line box
                    // at its preferred height.
                    if (v.Height.HasValue)
                    {
                        if (v.Height.Value > 0)
                        {
                            tb.Multiline = true;
                            tb.Height = (tb.Font.Height * v.Height.Value) + 6;
                            tb.ScrollBars = ScrollBars.Vertical;
                        }
                        else
                        {
                            tb.Multiline = false;
                            tb.Height = tb.PreferredHeight;
                        }
                    }
                    else
                    {
                        tb.Multiline = false;
                        tb.Height = tb.PreferredHeight;
                    }

                    ctrl = tb;
                    break;
            }

            if (v.Width.HasValue)
            {
                // A positive width fixes the control's size; zero, a negative value or no value
                // stretches it to the right edge and anchors it on the right so it follows panel
                // resizes.
                if(v.Width.Value > 0)
                {
                    ctrl.Width = v.Width.Value;
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                }
                else
                {
                    ctrl.Width = availableWidth - textBoxLeft - 10; // Rechten Puffer
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                }
            }
            else
            {
                ctrl.Width = availableWidth - textBoxLeft - 10; // Rechten Puffer
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            }

            // Control hinzufügen
            panel.Controls.Add(ctrl);

            // Ausrichtung für gleiche Mitten
            lbl.Top = ctrl.Top + ((ctrl.Height - lbl.Height) / 2);

            // Neue logische Position
            int maxCtrlLblHeight = Math.Max(lbl.Height, ctrl.Height);
            // Rows advance by the taller of label and input plus 8 px; this running value becomes
            // the scroll height.
            currentLogicalTop += maxCtrlLblHeight + 8; // Spacing
            totalScrollHeight = currentLogicalTop;
        }

        // Menüs für alle TextBox-Controls erstellen
        foreach (var ctrl in codeBoxControls)
        {
            // Menus are created only after all rows have been added to the panel, in a separate
            // pass over the queued boxes.
            ctrl.InitMenu();
        }

        // Setze AutoScrollMinSize
        panel.AutoScrollMinSize = new Size(0, totalScrollHeight + 10);

        // Setting AutoScrollMinSize with a width of 0 requests vertical scrolling only, 10 px past
        // the last row.
        panel.ResumeLayout();
    }

    /// <summary>
    /// Returns the text boxes first and the font combo boxes after them, so the result's order can
    /// differ from the order of the rows in the panel.
    /// </summary>
    public static List<Variable> GetVariables(this Panel panel)
    {
        List<Variable> variables = new List<Variable>();

        foreach (BoundTextBox ctrl in panel.Controls.OfType<BoundTextBox>())
        {
            if (ctrl.Tag != null)
            {
                if (ctrl.Tag is string name)
                {
                    // Width is always recorded as the current pixel width, so a stretched box
                    // comes back as a fixed width when passed to FromVariables. Height is turned
                    // back into lines by rounding; for example 51 / 15 = 3.4 gives 3.
                    variables.Add(new Variable
                    {
                        Name = name,
                        Value = ctrl.Text ?? string.Empty,
                        ContentType = ctrl.ContentType,
                        Width = ctrl.Width > 0 ? ctrl.Width : null,
                        Height = ctrl.Multiline ? (int)Math.Round((decimal)ctrl.Height / (decimal)ctrl.Font.Height) : null
                    });
                }
            }
        }
        // Font combo boxes are reported with ContentType "Font" and no Height, which FromVariables
        // reads again as a font row.
        foreach (BoundComboBox ctrl in panel.Controls.OfType<BoundComboBox>())
        {
            if (ctrl.Tag != null)
            {
                if (ctrl.Tag is string name)
                {
                    // Schriften unterstützen derzeit nur Zeilen-Variablen
                    variables.Add(new Variable
                    {
                        Name = name,
                        Value = ctrl.Text ?? string.Empty,
                        ContentType = "Font",
                        Width = ctrl.Width > 0 ? ctrl.Width : null,
                    });
                }
            }
        }
        return variables;
    }
}
