/*
 * Supplies two static templates shared by all TasksView instances: a horizontal panel with 2-pixel
 * spacing, and an 8-pixel circle whose fill is the data item itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using WelnoTix.MailClient.IxneVio.Core;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class TasksView : UserControl, IModuleView
{
    // Horizontal strip that lays out the colour dots side by side.
    private static readonly ITemplate<Panel?> ColorDotsPanelTemplate =
        new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // Template priority lets values set locally on the panel override these defaults.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            panel.SetValue(StackPanel.SpacingProperty, 2d, BindingPriority.Template);
            return panel;
        });

    // Small round dot filled with the bound brush.
    private static readonly IDataTemplate ColorDotTemplate =
        new FuncDataTemplate<object>((_, _) =>
        {
            var dot = new Ellipse
            {
                Width = 8d,
                Height = 8d,
            };
            // A binding with no path uses the whole data item as the fill, so each item must be a
            // brush or convertible to one.
            dot.Bind(Shape.FillProperty, new Binding());
            return dot;
        });
}
