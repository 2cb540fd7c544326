/*
 * Binds WinForms controls to a form's public fields, and to properties of objects held in those
 * fields, by each bound control's ObjectName/PropertyName pair. GetBoundValues copies field and
 * property values into the controls and then recolours the text boxes by their validation rules.
 * SetBoundValues goes the other way: it converts each control's value with ConvertValue and writes
 * it back, and when given a bound source control it also reloads every other control that shares
 * that control's key. Both directions walk the control tree recursively through
 * GetControlCollection. The static filling, _syncSource and _syncKey fields are shared by every
 * form that uses these methods and coordinate the two directions.
 */
using WelnoTix.Attributes;
using WelnoTix.ObjectExtensions;
using System.Linq.Expressions;
using System.Reflection;

namespace WelnoTix.WinForm.Controls
{
    public static class FormFunctions
    {

        /// <summary>
        /// Signal for filling the controls
        /// </summary>
        private static bool filling;
        public static MethodInfo FillBoundLists;

        /// <summary>
        /// Loads values into every bound control under the form and then validates its text boxes.
        /// The order matters: values are loaded before CompareFields runs, so validation judges the
        /// text just shown rather than the old text.
        /// </summary>
        public static void GetBoundValues(this Form frm)
        {
            // While filling is true, SetBoundValues returns without saving, so changes the loaders
            // make to controls below are not written back into the fields they came from.
            filling = true;
            //change sequence attention
            List<FieldInfo> fields = frm.GetType().GetFields().ToList();
            frm.GetAllValues(frm, fields);
            // Only text box kinds are collected, because those are the only controls CompareFields
            // checks.
            List<Control> controlList = GetAllControls(frm);
            frm.CompareFields(frm, controlList);
            frm.InitializeBoundControls(frm, fields);
            filling = false;
        }

        /// <summary>
        /// Same sequence for a container that is not a Form. GetControlCollection casts it to
        /// Control, so frm must be a Control. A type with no public fields loads and validates
        /// nothing.
        /// </summary>
        public static void GetBoundValues(this object frm)
        {
            filling = true;
            //change sequence attention
            List<FieldInfo> fields = frm.GetType().GetFields().ToList();
            if (fields.Count > 0)
            {
                frm.GetAllValues(frm, fields);
                List<Control> controlList = GetAllControls(frm);
                frm.CompareFields(frm, controlList);
                frm.InitializeBoundControls(frm, fields);
            }
            filling = false;
        }

        // ScenarioD: frm.SetBoundValues(frm) — sender == frm, source = null, no _SenderSync
        // ScenarioC: frm.SetBoundValues(frm, this) — sender == container, source set, no _SenderSync
        // ScenarioA/B: frm.SetBoundValues(frm, this, sender) — sender == control, source set, _SenderSync set

        public static void SetBoundValues(this Form frm, object? parent = null)
        {
            SetBoundValues(frm, parent, null);
        }

        /// <summary>
        /// Writes control values back into fields and objects under parent. With a bound source
        /// control, it then refreshes the other controls bound to the same object and property, so
        /// all views of that value agree.
        /// </summary>
        public static void SetBoundValues(this Form frm, object? parent, Control? source)
        {
            // filling is true during GetBoundValues and during the propagation step below, so
            // saves triggered while controls are being filled are dropped here.
            if (frm == null || filling)
            {
                return;
            }
            // parent only limits which subtree is written back. Field lookup and the propagation
            // step always use the whole form.
            if (parent == null) parent = frm;
            List<FieldInfo> fields = frm.GetType().GetFields().ToList();

            // Only a bound control yields a key. A null or unbound source takes the plain path.
            var senderInfo = source != null ? source.GetBoundControlInfo() : null;

            if (senderInfo == null)
            {
                // ScenarioD: no sync, ordinary SetAllValues
                frm.SetAllValues(parent, fields);
                return;
            }

            // ScenarioA/B/C: set sync key for SetAllValues guard
            _syncSource = source;
            // Example: a source bound to ObjectName "customer" and PropertyName "Name" gives the
            // key ("customer", "Name"). A null part becomes "", so a null part and an empty part
            // count as the same key.
            _syncKey = (senderInfo.Value.ObjectName ?? "", senderInfo.Value.PropertyName ?? "");
            try
            {
                // With the key set, SetAllValues skips every other control bound to the same key,
                // so their old text cannot overwrite the value the user just entered.
                frm.SetAllValues(parent, fields);
                // Now save the sender's own value explicitly (it was skipped in SetAllValues)
                var (objName, propName, senderType) = senderInfo.Value;
                // The source's value is written last, so it wins over any sibling sharing its key.
                // This write also covers a source that lies outside parent's subtree.
                if (!string.IsNullOrEmpty(objName))
                    SaveValueToObject(frm, source!, objName, propName!, fields, senderType);
                else if (!string.IsNullOrEmpty(propName))
                    SaveValueToProperty(frm, source!, propName, fields, senderType);
            }
            finally
            {
                // Only _syncSource is cleared. _syncKey keeps its value and is read by the loop
                // below; SetAllValues ignores it whenever _syncSource is null.
                _syncSource = null;
            }

            // Propagate updated values to other bound controls sharing the same object key
            // Use filling guard to skip Validated/Changed events on target controls
            bool savedFilling = filling;
            filling = true;
            try
            {
                // Scans the whole form rather than parent, so a control showing the same value in
                // another container is refreshed too.
                var boundControls = frm.CollectBoundControls();
                foreach (var ctrl in boundControls)
                {
                    if (ctrl == source) continue; // already saved
                    var ci = ctrl.GetBoundControlInfo();
                    if (ci == null) continue;
                    var (objName, propName, ctrlType) = ci.Value;
                    // Null parts are mapped to "" in the same way _syncKey was built, so the keys
                    // compare alike.
                    if ((objName ?? "") != _syncKey.ObjectName ||
                        (propName ?? "") != _syncKey.PropertyName) continue;
                    if (!string.IsNullOrEmpty(objName))
                        LoadValueFromObject(frm, ctrl, objName, propName!, fields, ctrlType);
                    else if (!string.IsNullOrEmpty(propName))
                        LoadValueFromProperty(frm, ctrl, propName, fields, ctrlType);
                }
            }
            finally
            {
                // Restores the value the flag had on entry instead of forcing it to false.
                filling = savedFilling;
            }
        }

        /// <summary>
        /// Yields bound controls depth-first, each control before its own descendants. Evaluation
        /// is lazy, so the tree is read while the caller iterates.
        /// </summary>
        private static IEnumerable<Control> CollectBoundControls(this Control parent)
        {
            foreach (Control ctrl in parent.Controls)
            {
                if (ctrl.GetBoundControlInfo() != null)
                    yield return ctrl;
                foreach (var nested in ctrl.CollectBoundControls())
                    yield return nested;
            }
        }

        /// <summary>
        /// Calls itself for each child of parent with the same frm and fields, so every descendant
        /// is visited. The recursion ends at controls that have no children.
        /// </summary>
        public static void InitializeBoundControls(this object frm, object parent, List<FieldInfo> fields)
        {
            foreach (var control in GetControlCollection(parent))
            {
                frm.InitializeBoundControls(control, fields);
            }
        }

        /// <summary>
        /// Fills the bound controls of one level first, then descends into each child. Containers
        /// are reached only by that second loop. A bound control naming a missing field or property
        /// makes the loaders throw, which ends the whole walk.
        /// </summary>
        public static void GetAllValues(this object frm, object parent, List<FieldInfo> fields)
        {
            var controlCollection = GetControlCollection(parent);
            // Process only the controls in this collection (not nested containers)
            foreach (Control control in controlCollection)
            {
                var boundInfo = GetBoundControlInfo(control);
                if (boundInfo.HasValue)
                {
                    var (objectName, propertyName, controlType) = boundInfo.Value;
                    if (!string.IsNullOrEmpty(objectName))
                    {
                        LoadValueFromObject(frm, control, objectName, propertyName, fields, controlType);
                    }
                    else if (!string.IsNullOrEmpty(propertyName))
                    {
                        LoadValueFromProperty(frm, control, propertyName, fields, controlType);
                    }
                }
            }
            // Recursively call GetAllValues on all child controls in the collection
            foreach (Control control in controlCollection)
            {
                GetAllValues(frm, control, fields);
            }
        }

        /// <summary>
        /// Looks up the public field named objectName, reads the object it holds, and shows that
        /// object's propertyName in the control. A missing field or property throws, but a field
        /// holding null only clears the control.
        /// </summary>
        private static void LoadValueFromObject(object frm, Control control, string objectName, string propertyName, List<FieldInfo> fields, Type controlType)
        {
            var fieldInfo = fields.FirstOrDefault(x => x.Name == objectName);
            if (fieldInfo == null)
            {
                throw new Exception(objectName + " does not exist.");
            }

            var objectInstance = fieldInfo.GetValue(frm);
            if (objectInstance != null)
            {
                var propertyInfo = objectInstance.GetType().GetProperty(propertyName);
                if (propertyInfo == null)
                {
                    throw new Exception(objectName + "." + propertyName + " does not exist.");
                }

                var value = propertyInfo.GetValue(objectInstance);
                // An ID property (compared case-insensitively) stays editable only while it is
                // empty and its object carries ManualID. Example: a new record with an empty ID
                // and ManualID is enabled, while any filled ID is disabled. Every other property
                // is enabled.
                if (propertyName.ToUpper() == "ID" && (!string.IsNullOrEmpty(value?.ToString()) || !ObjectExtender.HasAttribute(objectInstance, typeof(ManualID))))
                {
                    control.Enabled = false;
                }
                else
                {
                    control.Enabled = true;
                }
                SetControlValue(control, value, controlType);
            }
            else
            {
                SetControlValue(control, null, controlType);
            }
        }

        /// <summary>
        /// Shows the value of the form field named propertyName directly. A missing field throws.
        /// </summary>
        private static void LoadValueFromProperty(object frm, Control control, string propertyName, List<FieldInfo> fields, Type controlType)
        {
            var fieldInfo = fields.FirstOrDefault(x => x.Name == propertyName);
            if (fieldInfo == null)
            {
                throw new Exception(propertyName + " does not exist.");
            }

            var value = fieldInfo.GetValue(frm);
            SetControlValue(control, value, controlType);
        }

        // Statische Felder für ScenarioA/B: verhindert, dass das Ausgangscontrol SetValue bekommt
        private static Control? _syncSource = null;
        /// <summary>
        /// Both fields are static, so they are shared by every form for the duration of one
        /// SetBoundValues call. _syncSource is non-null only inside its try block.
        /// </summary>
        private static (string ObjectName, string PropertyName) _syncKey;

        /// <summary>
        /// Writes every bound control under parent into its field or object property, then recurses
        /// into each child. Controls that carry neither name are ignored.
        /// </summary>
        public static void SetAllValues(this Form frm, object parent, List<FieldInfo> fields)
        {
            var controlCollection = GetControlCollection(parent);
            foreach (Control control in controlCollection)
            {
                var boundInfo = control.GetBoundControlInfo();
                if (boundInfo != null)
                {
                    var (objectName, propertyName, controlType) = boundInfo.Value;

                    // Schutz ScenarioA/B: Ausgangscontrol nicht neu setzen (die LetzteR-gewinnt-Mechanik)
                    if (_syncSource != null && control != _syncSource
                        && (objectName ?? "") == _syncKey.ObjectName
                        && (propertyName ?? "") == _syncKey.PropertyName)
                    {
                        continue; // Skip controls with matching key (except source — saved separately)
                    }

                    if (!string.IsNullOrEmpty(objectName))
                    {
                        SaveValueToObject(frm, control, objectName, propertyName, fields, controlType);
                    }
                    else if (!string.IsNullOrEmpty(propertyName))
                    {
                        SaveValueToProperty(frm, control, propertyName, fields, controlType);
                    }
                }
            }
            // Example: a panel holding a bound text box is handled at the panel's level, and the
            // text box is saved when this loop recurses into the panel.
            foreach (Control control in controlCollection)
            {
                SetAllValues(frm, control, fields);
            }
        }

        /// <summary>
        /// Mirrors LoadValueFromObject but never throws. A missing field, a null object or a
        /// missing property just skips the control. Conversion or assignment failures are
        /// swallowed, so the property keeps its previous value.
        /// </summary>
        private static void SaveValueToObject(Form frm, Control control, string objectName, string propertyName, List<FieldInfo> fields, Type controlType)
        {
            var fieldInfo = fields.FirstOrDefault(x => x.Name == objectName);
            if (fieldInfo == null)
            {
                return;
            }

            var objectInstance = fieldInfo.GetValue(frm);
            if (objectInstance == null)
            {
                return; // Objekt ist noch nicht initialisiert
            }

            var propertyInfo = objectInstance.GetType().GetProperty(propertyName);
            if (propertyInfo == null)
            {
                return;
            }

            var value = GetControlValue(control, controlType);

            try
            {
                // Spezielle Behandlung für BoundComboBox mit Dictionary
                if (controlType == typeof(BoundComboBox))
                {
                    var boundCombo = (BoundComboBox)control;
                    // A dictionary-based combo saves its SelectedId rather than the displayed
                    // text, matching SetControlValue, which looks the value up in Ids.
                    if (boundCombo.IsFromDictionary)
                    {
                        // Bei Dictionary-basierten ComboBoxen die ID als Wert speichern
                        var idValue = ConvertValue(boundCombo.SelectedId, propertyInfo.PropertyType);
                        propertyInfo.SetValue(objectInstance, idValue);
                    }
                    else
                    {
                        var convertedValue = ConvertValue(value, propertyInfo.PropertyType);
                        propertyInfo.SetValue(objectInstance, convertedValue);
                    }
                }
                else
                {
                    var convertedValue = ConvertValue(value, propertyInfo.PropertyType);
                    propertyInfo.SetValue(objectInstance, convertedValue);
                }

                // The red/white colour is refreshed only after a successful save. Text longer than
                // MaxLength turns the box red.
                if (controlType == typeof(BoundTextBox))
                {
                    var boundCroup = (BoundTextBox)control;
                    boundCroup.BackColor = boundCroup.Text.Length > boundCroup.MaxLength ? System.Drawing.Color.Red : System.Drawing.Color.White;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the control's value into the form field named propertyName. A missing field
        /// throws, but a failed conversion is swallowed and the field keeps its value.
        /// </summary>
        private static void SaveValueToProperty(Form frm, Control control, string propertyName, List<FieldInfo> fields, Type controlType)
        {
            var fieldInfo = fields.FirstOrDefault(x => x.Name == propertyName);
            if (fieldInfo == null)
            {
                throw new Exception(propertyName + " is null.");
            }

            var value = GetControlValue(control, controlType);
            try
            {
                var convertedValue = ConvertValue(value, fieldInfo.FieldType);
                fieldInfo.SetValue(frm, convertedValue);
            }
            catch
            {
            }
        }

        // Hilfsmethoden für die Control-Typ-Erkennung und Wert-Zugriff
        private static (string ObjectName, string PropertyName, Type ControlType)? GetBoundControlInfo(this Control control)
        {
            // The first matching pattern decides. ControlType is the pattern's type rather than
            // the runtime type, so a subclass of a bound control still matches the exact type
            // checks in SetControlValue and GetControlValue. Any other control gets null and is
            // treated as unbound.
            return control switch
            {
                BoundTextBox btb => (btb.ObjectName, btb.PropertyName, typeof(BoundTextBox)),
                BoundCheckedTextBox bctb => (bctb.ObjectName, bctb.PropertyName, typeof(BoundCheckedTextBox)),
                BoundCheckBox bcb => (bcb.ObjectName, bcb.PropertyName, typeof(BoundCheckBox)),
                BoundComboBox bcomb => (bcomb.ObjectName, bcomb.PropertyName, typeof(BoundComboBox)),
                BoundDateTimePicker bdtp => (bdtp.ObjectName, bdtp.PropertyName, typeof(BoundDateTimePicker)),
                BoundWebView bwv => (bwv.ObjectName, bwv.PropertyName, typeof(BoundWebView)),
                BoundExtendedRichTextBox berb => (berb.ObjectName, berb.PropertyName, typeof(BoundExtendedRichTextBox)),
                TripleRadioBox trio => (trio.ObjectName, trio.PropertyName, typeof(TripleRadioBox)),
                _ => null
            };
        }

        /// <summary>
        /// Branches on the type from GetBoundControlInfo. A type with no branch is left unchanged.
        /// </summary>
        private static void SetControlValue(Control control, object? value, Type controlType)
        {
            if (controlType == typeof(BoundTextBox))
            {
                var textBox = (BoundTextBox)control;
                textBox.Text = FormatValue(value);
            }
            else if (controlType == typeof(BoundCheckedTextBox))
            {
                var checkedTextBox = (BoundCheckedTextBox)control;
                checkedTextBox.TextBox.Text = value?.ToString() ?? "";
            }
            else if (controlType == typeof(BoundDateTimePicker))
            {
                var dateTimePicker = (BoundDateTimePicker)control;
                try
                {
                    // A null value shows the current date. A value that is not a DateTime, or one
                    // outside the picker's allowed range, falls back to MinimumDateTime.
                    dateTimePicker.Value = value != null ? (DateTime)value : DateTime.Now;
                }
                catch
                {
                    dateTimePicker.Value = DateTimePicker.MinimumDateTime;
                }
            }
            else if (controlType == typeof(BoundCheckBox))
            {
                var checkBox = (BoundCheckBox)control;
                // Null unchecks the box. A boxed bool is required otherwise.
                checkBox.Checked = value != null && (bool)value;
            }
            else if (controlType == typeof(BoundComboBox))
            {
                var comboBox = (BoundComboBox)control;
                if (comboBox.IsFromDictionary)
                {
                    // Bei Dictionary-basierten ComboBoxen nach der ID suchen
                    var index = comboBox.Ids.IndexOf(value?.ToString() ?? "");
                    // Ids and AllListItems run in parallel. Example: a value "7" found at index 2
                    // shows AllListItems[2], while an unknown ID shows an empty text.
                    comboBox.Text = index != -1 ? comboBox.AllListItems[index]?.ToString() ?? "" : "";
                }
                else
                {
                    // Normale ComboBoxen
                    var targetValue = value?.ToString() ?? "";
                    var index = comboBox.IndexOfValue(targetValue);
                    // If no item matches, the raw string is shown as typed text.
                    comboBox.Text = index >= 0 ? comboBox.Items[index].ToString() : targetValue;
                }
            }
            else if (controlType == typeof(BoundExtendedRichTextBox))
            {
                var extRichTB = (BoundExtendedRichTextBox)control;
                extRichTB.textBox.Text = value?.ToString() ?? "";
            }
            else if (controlType == typeof(BoundWebView))
            {
                var webView = (BoundWebView)control;
                webView.SetHtmlSafe(value?.ToString() ?? "");
            }
            else if (controlType == typeof(TripleRadioBox))
            {
                var trioBox = (TripleRadioBox)control;
                // Accepts a decision, an int cast to the enum, or a bool (true becomes Yes, false
                // becomes No). Null and every other value become All.
                var dec = value switch
                {
                    TripleRadioDecision d => d,
                    int i => (TripleRadioDecision)i,
                    bool b => b ? TripleRadioDecision.Yes : TripleRadioDecision.No,
                    _ => TripleRadioDecision.All
                };
                trioBox.SetDecision(dec);
            }
        }

        /// <summary>
        /// Returns the raw control value, which ConvertValue adapts to the target type. Unknown
        /// types return null, which ConvertValue turns into the target's default.
        /// </summary>
        private static object? GetControlValue(Control control, Type controlType)
        {
            if (controlType == typeof(BoundTextBox))
            {
                var textBox = (BoundTextBox)control;
                return textBox.Text;
            }
            else if (controlType == typeof(BoundCheckedTextBox))
            {
                var checkedTextBox = (BoundCheckedTextBox)control;
                return checkedTextBox.TextBox.Text;
            }
            else if (controlType == typeof(BoundDateTimePicker))
            {
                var dateTimePicker = (BoundDateTimePicker)control;
                return dateTimePicker.Value;
            }
            else if (controlType == typeof(BoundCheckBox))
            {
                var checkBox = (BoundCheckBox)control;
                return checkBox.Checked;
            }
            else if (controlType == typeof(BoundComboBox))
            {
                var comboBox = (BoundComboBox)control;
                // Enum-backed combos pass their text through WithoutEnumNumber before it reaches
                // Enum.Parse in ConvertValue.
                if (comboBox.IsFromEnum)
                    return comboBox.Text.WithoutEnumNumber();
                else
                    return comboBox.Text;
            }
            else if (controlType == typeof(BoundExtendedRichTextBox))
            {
                var extRichTB = (BoundExtendedRichTextBox)control;
                return extRichTB.textBox.Text;
            }
            else if (controlType == typeof(BoundWebView))
            {
                var webView = (BoundWebView)control;
                return webView.Html;
            }
            else if (controlType == typeof(TripleRadioBox))
            {
                var trioBox = (TripleRadioBox)control;
                return trioBox.Decision;
            }
            return null;
        }

        /// <summary>
        /// Null becomes an empty string. The numeric and date cases format with the current
        /// culture, as the default ToString does.
        /// </summary>
        private static string FormatValue(object? value)
        {
            if (value == null) return "";

            return value switch
            {
                decimal dec => dec.ToString(),
                double dbl => dbl.ToString(),
                DateTime dt => dt.ToString(),
                _ => value.ToString() ?? ""
            };
        }

        /// <summary>
        /// Turns a control value into targetType. Nullable targets are unwrapped first, so an int?
        /// target is handled like int, except that empty text gives null. Parse failures throw, and
        /// both save methods swallow them.
        /// </summary>
        private static object? ConvertValue(object? value, Type targetType)
        {
            // Example: null for int gives 0, and null for int? or string gives null.
            if (value == null) return GetDefaultValue(targetType);

            // Bereits korrekter Typ?
            var underlyingType = Nullable.GetUnderlyingType(targetType);
            if (underlyingType != null)
                targetType = underlyingType;

            // TripleRadioDecision ↔ bool / Zahl direkt behandeln
            if (value is TripleRadioDecision decision)
            {
                // For a nullable bool target, All becomes null, Yes true and No false. A plain
                // bool target maps only Yes to true, and an int target gets the enum's number.
                if (targetType == typeof(bool?) || underlyingType == typeof(bool))
                    return decision == TripleRadioDecision.All ? (bool?)null : decision == TripleRadioDecision.Yes;
                if (targetType == typeof(bool))
                    return decision == TripleRadioDecision.Yes;
                if (targetType == typeof(int))
                    return (int)decision;
                if (targetType == typeof(TripleRadioDecision))
                    return decision;
            }

            // Already-matching values pass through unchanged. Example: a boxed DateTime from a
            // picker goes straight into a DateTime? property.
            if (value.GetType() == targetType) return value;
            if (value.GetType() == underlyingType) return value;

            var stringValue = value.ToString();

            // Enum-Behandlung
            if (targetType.IsEnum)
            {
                // Enum targets are parsed from the text before the empty-string checks. An empty
                // text therefore throws here, even for a nullable enum.
                return Enum.Parse(targetType, stringValue!);
            }

            // Leerer String für nullable Typen
            if (string.IsNullOrEmpty(stringValue) && underlyingType != null)
            {
                // Example: "" for an int? or decimal? property stores null.
                return null;
            }

            // Validierung für leere Strings bei Basistypen
            if (string.IsNullOrEmpty(stringValue))
            {
                if (targetType == typeof(int) || targetType == typeof(long) ||
                    targetType == typeof(decimal) || targetType == typeof(double))
                {
                    // Empty text for a non-nullable number becomes 0. Non-empty text is parsed by
                    // target type name with the current culture, and a type without a case returns
                    // the value as given.
                    stringValue = "0";
                }
            }

            // Type conversion logic
            return targetType.Name switch
            {
                "Int32" => int.Parse(stringValue!),
                "Int64" => long.Parse(stringValue!),
                "Decimal" => decimal.Parse(stringValue!),
                "Double" => double.Parse(stringValue!),
                "Boolean" => bool.Parse(stringValue!),
                "DateTime" => DateTime.Parse(stringValue!),
                "TimeSpan" => TimeSpan.Parse(stringValue!),
                _ => value
            };
        }

        /// <summary>
        /// Activator gives the zero value of a value type. Nullable types come back as null, and
        /// reference types are null.
        /// </summary>
        private static object? GetDefaultValue(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return null;
        }

        private static Control.ControlCollection GetControlCollection(object parent)
        {
            // Only the direct base type is checked. Both branches return the same Controls
            // collection for any Form, and a parent that is not a Control throws on the cast.
            if (parent.GetType().BaseType.Name == "Form")
            {
                return ((Form)parent).Controls;
            }
            else
            {
                return ((Control)parent).Controls;
            }
        }

        /// <summary>
        /// Collects BoundTextBox, BoundCheckedTextBox and BoundExtendedRichTextBox controls from
        /// the whole tree, parents before their descendants.
        /// </summary>
        public static List<Control> GetAllControls(object parent)
        {
            List<Control> returnList = new List<Control>();
            foreach (Control control in GetControlCollection(parent))
            {
                if (control is BoundTextBox || control is BoundCheckedTextBox || control is BoundExtendedRichTextBox)
                {
                    returnList.Add(control);
                }
                // Union drops duplicates while keeping order. The list is rebuilt for every child.
                returnList = returnList.Union(GetAllControls(control)).ToList();
            }
            return returnList;
        }

        /// <summary>
        /// Validates each BoundTextBox against the other BoundTextBoxes in the list, and each
        /// BoundCheckedTextBox against the other BoundCheckedTextBoxes. Rich text boxes are
        /// collected but not checked here.
        /// </summary>
        public static void CompareFields(this object frm, object parent, List<Control> controlList)
        {
            var btbList = controlList.OfType<BoundTextBox>();
            foreach (var btb in btbList)
            {
                ValidateBoundTextBox(btb, btbList);
            }
            var bctbList = controlList.OfType<BoundCheckedTextBox>();
            foreach (var bctb in bctbList)
            {
                ValidateBoundCheckedTextBox(bctb, bctbList);
            }
        }

        /// <summary>
        /// Each check can overwrite the colour set by the one before it, so the last match wins.
        /// Example: an empty box shows EmptyColor even after a failed MaxValue test, unless it
        /// belongs to a comparison group. A MaxValue of zero disables the range test.
        /// </summary>
        private static void ValidateBoundTextBox(BoundTextBox btb, IEnumerable<BoundTextBox> allTextBoxes)
        {
            // Basic validation
            btb.BackColor = btb.EqualColor;

            // Check max value
            if (btb.MaxValue != decimal.Zero && decimal.TryParse(btb.Text, out decimal value))
            {
                if (value > btb.MaxValue)
                {
                    btb.BackColor = btb.DifferingColor;
                }
            }

            // Check max length
            if (btb.Text.Length > btb.MaxLength)
            {
                btb.BackColor = System.Drawing.Color.Red;
            }

            // Check for empty values
            if (string.IsNullOrEmpty(btb.Text))
            {
                btb.BackColor = btb.EmptyColor;
            }

            // Check comparison group
            if (!string.IsNullOrEmpty(btb.ComparisonGroup))
            {
                // Group membership overrides all earlier results. The colour is reset to
                // EqualColor and turns DifferingColor if any other member's text differs.
                btb.BackColor = btb.EqualColor;
                var groupMembers = allTextBoxes
                    .Where(x => x.Name != btb.Name && x.ComparisonGroup == btb.ComparisonGroup);

                foreach (var groupMember in groupMembers)
                {
                    // Comparison ignores case, so "abc" and "ABC" count as equal. Members are told
                    // apart by Name, so a box is never compared with itself or with another box of
                    // the same Name.
                    if (!string.Equals(btb.Text, groupMember.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        btb.BackColor = btb.DifferingColor;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as for BoundTextBox, but the outer control holds the equal and max-value
        /// colours while the inner TextBox holds the empty and comparison colours. There is no
        /// max-length check.
        /// </summary>
        private static void ValidateBoundCheckedTextBox(BoundCheckedTextBox bctb, IEnumerable<BoundCheckedTextBox> allCheckedTextBoxes)
        {
            // Basic validation
            bctb.BackColor = bctb.EqualColor;

            // Check max value
            if (bctb.MaxValue != decimal.Zero && decimal.TryParse(bctb.Text, out decimal value))
            {
                if (value > bctb.MaxValue)
                {
                    bctb.BackColor = bctb.DifferingColor;
                }
            }

            // Check for empty values
            if (string.IsNullOrEmpty(bctb.Text))
            {
                bctb.TextBox.BackColor = bctb.TextBox.EmptyColor;
            }

            // Check comparison group
            if (!string.IsNullOrEmpty(bctb.ComparisonGroup))
            {
                bctb.TextBox.BackColor = bctb.TextBox.EqualColor;
                var groupMembers = allCheckedTextBoxes
                    .Where(x => x.Name != bctb.Name && x.ComparisonGroup == bctb.ComparisonGroup);

                foreach (var groupMember in groupMembers)
                {
                    if (!string.Equals(bctb.TextBox.Text, groupMember.TextBox.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        bctb.TextBox.BackColor = bctb.TextBox.DifferingColor;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the combo boxes directly inside frm, then recurses into every child, so each combo
        /// in the tree is filled once.
        /// </summary>
        public static void FillBoundControls(this Control frm)
        {
            foreach (BoundComboBox cb in frm.Controls.OfType<BoundComboBox>())
            {
                cb.Fill(true);
            }
            foreach (Control c in frm.Controls)
            {
                FillBoundControls(c);
            }
        }

        /// <summary>
        /// Creates one unplaced check box per enum value, in Enum.GetValues order. Each takes the
        /// value's name as its Text and its number as its Tag. The unboxing to int requires an enum
        /// whose underlying type is int.
        /// </summary>
        public static List<CheckBox> CreateCheckBoxesFromEnum<T>() where T : Enum
        {
            var checkBoxes = new List<CheckBox>();
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                var checkBox = new CheckBox
                {
                    Text = value.ToString(),
                    Tag = (int)value
                };
                checkBoxes.Add(checkBox);
            }
            return checkBoxes;
        }

        /// <summary>
        /// Works like CreateCheckBoxesFromEnum but produces buttons, with the same int requirement.
        /// </summary>
        public static List<Button> CreateButtonsFromEnum<T>() where T : Enum
        {
            var buttons = new List<Button>();
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                var button = new Button
                {
                    Text = value.ToString(),
                    Tag = (int)value
                };
                buttons.Add(button);
            }
            return buttons;
        }
    }
}
