using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace WelnoTix.Localization.WinForms;

/// <summary>
/// Translates the German designer texts of a form or control into the language set in <see cref="L"/>:
/// the texts of the control and all its children, their menu and tool strip items, list view column
/// headers, the tool tips of the form's tool tip components, and the own texts of every
/// <see cref="ILocalizable"/> control. Texts without a translation stay as they are.
/// </summary>
public static class Localizer
{
    public static void Apply(Control root)
    {
        ArgumentNullException.ThrowIfNull(root);
        var controls = new List<Control>();
        Collect(root, controls);

        foreach (Control control in controls)
        {
            // Text boxes hold what the user types, not a caption.
            if (control is not TextBoxBase && !String.IsNullOrEmpty(control.Text))
                control.Text = L.T(control.Text);
            if (control is ToolStrip strip)
                Apply(strip.Items);
            if (control.ContextMenuStrip is { } menu)
                Apply(menu.Items);
            if (control is ListView list)
                foreach (ColumnHeader column in list.Columns)
                    if (!String.IsNullOrEmpty(column.Text))
                        column.Text = L.T(column.Text);
            if (control is ILocalizable localizable)
                localizable.Localize(text => String.IsNullOrEmpty(text) ? text : L.T(text));
        }

        foreach (ToolTip toolTip in ToolTipsOf(root))
            foreach (Control control in controls)
            {
                string? tip = toolTip.GetToolTip(control);
                if (!String.IsNullOrEmpty(tip))
                    toolTip.SetToolTip(control, L.T(tip));
            }

        // Context menus that only the form holds as fields (opened from code) are not reachable
        // through the controls.
        foreach (ContextMenuStrip menu in ComponentsOf<ContextMenuStrip>(root))
            if (!controls.Any(c => c.ContextMenuStrip == menu))
                Apply(menu.Items);
    }

    private static void Collect(Control control, List<Control> into)
    {
        into.Add(control);
        foreach (Control child in control.Controls)
            Collect(child, into);
    }

    private static void Apply(ToolStripItemCollection items)
    {
        foreach (ToolStripItem item in items)
        {
            if (!String.IsNullOrEmpty(item.Text) && item is not ToolStripTextBox && item is not ToolStripComboBox)
                item.Text = L.T(item.Text);
            if (!String.IsNullOrEmpty(item.ToolTipText))
                item.ToolTipText = L.T(item.ToolTipText);
            if (item is ToolStripDropDownItem dropDown && dropDown.HasDropDownItems)
                Apply(dropDown.DropDownItems);
        }
    }

    private static IEnumerable<ToolTip> ToolTipsOf(Control root) => ComponentsOf<ToolTip>(root);

    /// <summary>The components of type <typeparamref name="T"/> that the form's fields and its components container hold.</summary>
    private static IEnumerable<T> ComponentsOf<T>(Control root) where T : class
    {
        var found = new HashSet<T>(ReferenceEqualityComparer.Instance);
        for (Type? type = root.GetType(); type != null && type.Assembly != typeof(Control).Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                object? value = field.GetValue(root);
                if (value is T component)
                    found.Add(component);
                else if (value is IContainer container)
                    foreach (IComponent item in container.Components)
                        if (item is T inner)
                            found.Add(inner);
            }
        }
        return found;
    }
}
